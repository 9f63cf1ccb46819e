// Stand-in for the store SDK's PurchaseManager, which holds the purchase controller of the current channel.
// The player is never logged in to the store and every purchase answers unpaid. Only a test may mark the next
// purchase of one SKU as paid, through MarkNextPurchasePaidForTest; nothing in the game calls it.
using System.Collections.Generic;

public class PurchaseManager
{
    private static readonly PurchaseManager instance = new PurchaseManager();

    private static readonly HashSet<string> paidForTest = new HashSet<string>();

    private readonly PurchaseController currentPurchaseController = new PurchaseController();

    public static PurchaseManager Instance
    {
        get { return instance; }
    }

    public PurchaseController CurrentPurchaseController
    {
        get { return currentPurchaseController; }
    }

    /// <summary>
    /// For tests only: the next purchase of this SKU answers paid (once).
    /// </summary>
    public static void MarkNextPurchasePaidForTest(string sku)
    {
        paidForTest.Add(sku);
    }

    internal static bool TakePaidForTest(string sku)
    {
        return sku != null && paidForTest.Remove(sku);
    }
}
