using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

/// <summary>
/// Finds what the player lacks for a payment, prices it in gems and buys it.
/// Resources are priced by ShopManager's gem conversion, other items by the shop item that sells them;
/// an item that nothing sells can't be bought.
/// </summary>
public class MissingManager
{
    public static readonly MissingManager instance = new MissingManager();

    /// <summary>Sent when missing items were bought or the gem shop was opened instead.</summary>
    public MissingEvent OnChange = new MissingEvent();

    /// <summary>The gems that buy an amount of an item, or null when it can't be bought.</summary>
    public ItemModifier GemPrice(Item item, float amount)
    {
        if (item == null)
            return null;

        Resource resource = item as Resource;
        if (resource != null)
            return ShopManager.instance.CalculateCost(amount, resource);

        ShopCostGain costGain = ShopManager.instance.GetCostGainForObject(item);
        if (costGain == null || costGain.CostItemModifier == null || costGain.GainItemModifier == null)
            return null;

        if (costGain.CostItemModifier.Item == null || costGain.CostItemModifier.Item.Id != ShopManager.GEM_ID)
            return null;

        float unit = Mathf.Max(1f, costGain.GainItemModifier.Current);
        return new ItemModifier
        {
            Item = costGain.CostItemModifier.Item,
            Current = -Mathf.Ceil(Mathf.Abs(costGain.CostItemModifier.Current) * amount / unit)
        };
    }

    /// <summary>What is missing of these costs (item modifiers with a negative current).</summary>
    public MissingInfo Buy(IEnumerable<Modifier> costs)
    {
        MissingInfo info = new MissingInfo();
        Resource gem = Collection.GetObject<Resource>(ShopManager.GEM_ID);
        info.sum = new ItemModifier { Item = gem, Current = 0f };
        info.canBuy = true;

        Dictionary<Item, float> needed = new Dictionary<Item, float>();
        foreach (ItemModifier modifier in costs.OfType<ItemModifier>())
        {
            if (modifier.Item == null || modifier.Current >= 0f)
                continue;

            float current;
            needed.TryGetValue(modifier.Item, out current);
            needed[modifier.Item] = current - modifier.Current;
        }

        float gemsNeeded = 0f;
        float gemsRequired = 0f;
        if (gem != null)
            needed.TryGetValue(gem, out gemsRequired);

        foreach (KeyValuePair<Item, float> pair in needed)
        {
            float missing = pair.Value - pair.Key.Amount.Current;
            if (missing <= 0f)
                continue;

            if (pair.Key.Id == ShopManager.GEM_ID)
            {
                gemsNeeded += missing;
                info.prices.Add(new ItemModifier { Item = pair.Key, Current = -missing });
                continue;
            }

            ItemModifier price = GemPrice(pair.Key, missing);
            if (price == null)
            {
                info.canBuy = false;
                continue;
            }

            info.prices.Add(new ItemModifier { Item = pair.Key, Current = -missing });
            info.cost.Add(new ItemModifier { Item = pair.Key, Current = -missing });
            info.sum.Current += price.Current;
        }

        if (gemsNeeded > 0f)
        {
            // missing gems can only come from the gem shop
            info.sum.Current -= gemsNeeded;
            info.buyGems = true;
        }
        else
        {
            info.buyGems = gem != null && gem.Amount.Current < gemsRequired - info.sum.Current;
        }

        if (info.prices.Count == 0)
            info.canBuy = false;

        return info;
    }

    public MissingInfo Buy(Modifier cost)
    {
        return Buy(new List<Modifier> { cost });
    }

    public MissingInfo Buy(CostGain costGain)
    {
        if (costGain == null)
            return Buy(new List<Modifier>());

        // a shop item is sold at the price that its view asked for
        ShopCostGain shopCostGain = costGain as ShopCostGain;
        if (shopCostGain != null && shopCostGain.CostItemModifier != null)
            return Buy(shopCostGain.CostItemModifier);

        return Buy(costGain.Modifiers);
    }

    /// <summary>What is missing of the location's unpaid cost.</summary>
    public MissingInfo Buy(Location location)
    {
        List<Modifier> costs = new List<Modifier>();
        if (location != null && location.Cost != null)
        {
            foreach (ItemAmount itemAmount in location.Cost)
            {
                if (itemAmount == null || itemAmount.Item == null || itemAmount.IsPayed())
                    continue;

                costs.Add(itemAmount.GetCostModifier());
            }
        }
        return Buy(costs);
    }

    /// <summary>
    /// Buys what the info found missing with gems and calls its callback; with too few gems the gem shop is
    /// opened instead.
    /// </summary>
    public void Purchase(MissingInfo info)
    {
        if (info == null || !info.canBuy)
            return;

        if (info.buyGems || !ShopManager.instance.TryToPay(ShopManager.instance.PurchaseQueue(info.cost), "missing", "missing"))
        {
            OnChange.Invoke(info);
            Game.ShopView.Open(ShopItemType.Gem);
            return;
        }

        OnChange.Invoke(info);

        if (info.callback != null)
            info.callback();
    }
}
