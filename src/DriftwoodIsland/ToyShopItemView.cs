/*
 * Shop entry for a toy item that shows a pooled character portrait, its title, description and
 * skills, and a track of progress toward affording it. Refresh rebuilds the cost/gain from the
 * model each time and sets canBuy by comparing the absolute cost with the held amount of the cost
 * resource. It then picks the button sprite, label and color to match. OnBuyClick pays through
 * ShopManager, logs the transaction and refreshes the whole shop, or shows the card pack view when
 * the cost can't be paid.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class ToyShopItemView : ShopItemView<ShopItem>
    {
        [Space, SerializeField] Button button;
        [SerializeField] Sprite buySprite;
        [SerializeField] Sprite unlockSprite;
        [SerializeField] TextMeshProUGUI priceText;
        [SerializeField] TextMeshProUGUI personName;
        [SerializeField] RectTransform    characterContainer;
        [SerializeField] RectTransform    sizeReference;
        [SerializeField] SkillListView    skillListView;
        [SerializeField] public RectTransform AnimationTarget;
        [SerializeField] TrackerStatView  essenceStatView;
        [Space, SerializeField]
        ComplexFontColor buyColor;
        [SerializeField] ComplexFontColor unlockColor;
        private          CharacterView    characterView;
        private bool canBuy;

        public bool CanBuy => canBuy;

        public override void Init()
        {
            base.Init();

            // The character view is spawned once and reused until Clear hands it back to the pool.
            if ( characterView == null )
            {
                characterView = PoolManager.Pools[ "views" ].Spawn( "CharacterView", characterContainer.transform ).GetComponent <CharacterView>();
                characterView.transform.localScale = Vector3.one;
                characterView.Init();
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            
            if ( characterView == null )
                Init();

            // A fresh cost/gain replaces the cached one on every Refresh, so purchase matching in
            // the base class compares against the newest instance.
            costGain = new ShopCostGain( model, model );
            var character = Collection.GetObject <Person>( costGain.gainId );
            characterView.Person = character;
            
            if ( characterView.Person != null )
            {
                // Scales the portrait so the character's height becomes half the reference image's
                // preferred height. For example, a preferred height of 200 and a rect height of
                // 400 give 100 / 400 = 0.25.
                var size = ( sizeReference.GetComponent <Image>().preferredHeight ) * 0.5f;
                var size2 = ( characterView.transform as RectTransform ).rect.height;
                var scale = size / size2;
                characterContainer.localScale = Vector2.one;
                characterContainer.localScale = new Vector2(scale, scale);
            }

            personName.text = $"{character.DescriptionInfo.Title}\n<font=\"title_10\"><size=10><color=#7C1B34FF>{character.DescriptionInfo.Description}</color></size></font>";
            skillListView.Person = character;

            // The cost is compared by absolute value, and Approximately also accepts amounts a
            // float rounding step away.
            var costSumAbs = System.Math.Abs( costGain.CostItemModifier.Current );
            var currentResourceCount = costGain.CostItemModifier.Item.Amount.Current;
            canBuy = ( costSumAbs <= currentResourceCount ) || Mathf.Approximately( costSumAbs, currentResourceCount ); //enough resources
            // Fill fraction for the progress track: full when affordable, otherwise held divided
            // by cost. For example, a cost of 50 with 20 held gives 0.4.
            var lockAmount = canBuy ? 1.0f : currentResourceCount / costSumAbs;

            if ( canBuy )
            {
                button.image.overrideSprite = unlockSprite;

                // The unlock label depends on whether the item names a dependency.
                if ( string.IsNullOrEmpty( costGain.ShopItem.Dependency ) )
                {
                    priceText.text = Localization.Get( 541 ).ToUpper();
                }
                else
                {
                    priceText.text = Localization.Get( 686 ).ToUpper();
                }

                priceText.color = FontManager.Data.GetShaderColor( unlockColor );
            }
            else
            {
                button.image.overrideSprite = buySprite;
                priceText.text = Localization.Get( 206 ).ToUpper();
                priceText.color = FontManager.Data.GetShaderColor( buyColor );
            }

            essenceStatView.UpdateTrack( lockAmount );
        }

        /// <summary>
        /// Despawns the portrait and nulls the field so the next Init spawns a new one.
        /// </summary>
        public override void Clear()
        {
            if ( characterView != null )
            {
                PoolManager.Pools[ "views" ].Despawn( characterView.transform );
                characterView.Init();
                characterView = null;
            }

            base.Clear();
        }

        #region OnChange

        public void OnBuyClick()
        {
            // Buying stays disabled on this view after a successful payment, so repeat taps are
            // ignored.
            if ( !EnableBuying )
                return;

            // When the cost can't be paid, the card pack view is shown instead.
            if ( ShopManager.instance.CanPay( CostGain ) )
            {
                EnableBuying = false;
                ShopManager.instance.TryToPay( CostGain, null, null );

                // Only costs paid in the "resource_gem" resource report a gem count to analytics;
                // any other resource reports 0.
                int gemCount = CostGain.CostItemModifier.Item.Id == "resource_gem" ? (int)CostGain.CostItemModifier.Current : 0;
                AnalyticsManager.EconomyTransaction( "Buy Survivor", $"{(int)CostGain.CostItemModifier.Current} {CostGain.CostItemModifier.Item.Id}, {"unlocks"} {costGain.gainId} ", gemCount, "Shop Screen - Survivors section" );

                // The whole shop is refreshed so other entries pick up the changed resources and
                // sealed state.
                Game.ShopView.Refresh();
            }
            else
            {
                CardPackView.instance.Show();
            }
        }

        #endregion
    }
}
