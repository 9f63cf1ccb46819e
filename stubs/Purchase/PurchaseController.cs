// Stand-in for the store SDK's purchase controller: logs in to the store channel and buys a SKU with real money.
// There is no store here: the login never succeeds and a purchase answers unpaid through its callback at once
// (paid only when a test marked it with PurchaseManager.MarkNextPurchasePaidForTest).
using System;

public class PurchaseController
{
    public void LoginGHome()
    {
        // The store's login server can't be reached: the player stays logged out.
    }

    public void Purchase(string sku, Action<bool> onResult)
    {
        bool paid = PurchaseManager.TakePaidForTest(sku);
        if (onResult != null)
        {
            onResult(paid);
        }
    }
}
