/*
 * Hands out billing products by sku from one shared instance, making a product the first time a
 * sku is asked for and returning that same object after.
 */
using System.Collections.Generic;

public class BillingManager
{
    public static readonly BillingManager instance = new BillingManager();

    private List<BillingProduct> products = new List<BillingProduct>();

    public BillingProduct GetProductWithSku(string sku)
    {
        // A null or empty sku gives null and adds nothing.
        if (string.IsNullOrEmpty(sku))
        {
            return null;
        }

        BillingProduct product = products.Find(p => p.sku == sku);
        if (product == null)
        {
            product = new BillingProduct { sku = sku, title = sku };
            products.Add(product);
        }
        return product;
    }
}
