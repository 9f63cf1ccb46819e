/*
 * Shows up to views.Length part slots for the explored item's search parts and lets the player buy
 * them. UpdateItem fills each slot from Data.Search.Parts and ShopManager prices. BuyItem either
 * pays at once, asks for confirmation above a threshold, or opens the missing-resources view with
 * a retry callback. CommitBuy pays, empties the part, and resets the explore and search amounts
 * once no parts remain.
 */
using UnityEngine;
using UnityEngine.UI;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class LogbookPartShopAddon : LogbookAddon<DriftwoodIsland.Data.Explore>
{
    [Header("Sprites")]
    [SerializeField]
    private Sprite noPartSprite;
    [SerializeField]
    private Sprite existsPartSprite;
    [SerializeField]
    private Sprite canBuyPartSprite;
    [SerializeField]
    private Sprite hasPartSprite;

    [Header("Views")]
    [SerializeField]
    private Image[] views;
    [SerializeField]
    private TMPro.TextMeshProUGUI[] texts;
    [SerializeField]
    private Image[] backs;
    [SerializeField]
    private Image[] images;
    [SerializeField]
    private Button[] buttons;
    [SerializeField]
    private TMPro.TextMeshProUGUI[] prices;

    const string STRING_FORMAT_SMALL = "{0} <b><i><sprite name=icons_diamond_min></i></b>";

    private ItemAmount itemAmount;
    private ItemModifier itemModifier;



    public override void UpdateAddon()
    {

        

        for (int i = 0; i < views.Length; i++)
        {
            UpdateItem(i);
        }

    }

    public void UpdateItem(int index)
    {

        // Slots beyond the number of parts keep only the frame with noPartSprite. Their back,
        // button and title are hidden.
        if (index >= Data.Search.Parts.Count)
        {
            backs[index].gameObject.SetActive(false);
            views[index].overrideSprite = noPartSprite;
            buttons[index].gameObject.SetActive(false);
            texts[index].gameObject.SetActive(false);
            
        } else
        {
            backs[index].gameObject.SetActive(true);
            buttons[index].gameObject.SetActive(true);
            texts[index].gameObject.SetActive(true);
            views[index].overrideSprite = existsPartSprite;

            ItemAmount itemAmount = Data.Search.Parts[index];
            texts[index].text = itemAmount.Item.DescriptionInfo.Title;
            images[index].overrideSprite = itemAmount.Item.IconInfo.GetIcon();
            // A full part gets the buyable back and a visible buy button. Any other part shows as
            // owned.
            backs[index].overrideSprite = itemAmount.IsFull() ? canBuyPartSprite : hasPartSprite;

            ShopCostGain costGain = ShopManager.instance.GetCostGainForObject(itemAmount.Item);
            ShopManager.instance.CanBuy(costGain);
            // The cost modifier's current value is shown as a positive number.
            prices[index].text = string.Format(STRING_FORMAT_SMALL, Mathf.Abs(costGain.CostItemModifier.Current).ToString());

            buttons[index].gameObject.SetActive(itemAmount.IsFull());
        }
    }

    public void BuyItem(int index)
    {
        // Kept in fields because CommitBuy may run later, as the confirmation callback.
        itemAmount = Data.Search.Parts[index];
        ShopCostGain costGain = ShopManager.instance.GetCostGainForObject(itemAmount.Item);
   
        itemModifier = costGain.CostItemModifier;
        
        if (ShopManager.instance.CanPay(costGain)) {
            int price = Mathf.FloorToInt(itemModifier.Add().current);
  
            
            // Prices are negative. If itemModifier.Add().current floors to -13 and the threshold
            // is 10, then -13 < -10, so confirmation is asked first.
            if (price < -GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD))
            {
                ConfirmationView.instance.Show(CommitBuy, delegate { return Mathf.Abs(Mathf.FloorToInt(itemModifier.Add().current)); });
            }
            else
            {
                CommitBuy(true);
            }

        } else  {
            // If the player cannot pay, the missing-resources view opens. Its callback retries the
            // same slot.
            MissingInfo info = MissingManager.instance.Buy(itemModifier);
            info.callback = delegate
            {
                BuyItem(index);
            };
            DriftwoodIsland.MissingView.instance.Show(info);
        }

        UpdateAddon();
    }

    void CommitBuy(bool COMMIT)
    {
        if (COMMIT) {
            ShopManager.instance.TryToPay(ShopManager.instance.GetCostGainForObject(itemAmount.Item));
            itemAmount.ChangeToEmpty();
                
            // After the last part is bought, the explore and its search are set to a single
            // limited amount of 1 with no cost.
            if (!Data.HasAvailableParts())
            {
                Data.Amount.RawCurrent = 1.00f;
                Data.Amount.Max = 1.00f;
                Data.Amount.Unlimited = false;
                Data.Cost = new System.Collections.Generic.List<ItemAmount>();
                Data.Search.Amount.RawCurrent = 1.00f;
                Data.Search.Amount.Max = 1.00f;
                Data.Search.Amount.Unlimited = false;
                Data.Search.Cost = new System.Collections.Generic.List<ItemAmount>();
            }
        }

        UpdateAddon();
    }

}
