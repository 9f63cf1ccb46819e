using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;

/// <summary>
/// What the player lacks for a payment and what buying it costs (MissingManager.Buy, shown by MissingView).
/// </summary>
public class MissingInfo
{
    /// <summary>The missing items and amounts (negative).</summary>
    public List<ItemModifier> prices = new List<ItemModifier>();

    /// <summary>What the purchase pays for: the missing items and gem costs (ShopManager.PurchaseQueue turns it into payments).</summary>
    public List<ItemModifier> cost = new List<ItemModifier>();

    /// <summary>All of it in gems (negative).</summary>
    public ItemModifier sum;

    /// <summary>Everything missing can be bought with gems.</summary>
    public bool canBuy;

    /// <summary>The player has too few gems for it: the purchase opens the gem shop instead.</summary>
    public bool buyGems;

    /// <summary>Called after the missing items were bought (e.g. to retry the payment).</summary>
    public Action callback;
}
