/*
 * Describes a purchasable product with its per-store IDs and builds an analytics payload for a
 * purchase attempt.
 */
using UnityEngine;

using System.Collections.Generic;

public class BillingProduct
{
    public string title;
    public string sku = null;
    public int gems = 0;
    public float discount = 0;
    public float price;
    public string type = "StoreFront"; //(StoreFront, GemStore, etc).
    public string googleId;
    public string amazonId;
    public string appleId;

    public Dictionary<string, object> GetAnalyticsField(bool SUCCESS)
    {
        // Gems count as currency change only on success, so 100 gems with SUCCESS false reports 0;
        // the "type" key carries title, while the type field goes under context_of_offer.
        return new Dictionary<string, object> {
        {"hard_currency_change", SUCCESS ? gems : 0},
        {"type", title},
        {"discount_percent", discount},
        {"context_of_offer", type}
      };
    }
}
