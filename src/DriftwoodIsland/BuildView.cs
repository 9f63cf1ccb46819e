/*
 * Shows one buildable location in a dial list, with its cost, progress amount, timer, rush button
 * and a buy-now button. Init builds the stat views once per Clear and listens for language
 * changes. OnModelChange fills the title and description text. Refresh recomputes the cost, the
 * stats and the buy button, then runs the selection, state, resource and part updates. A press on
 * a gem-cost location starts a purchase, and a press on any other location selects and focuses it.
 * A tap shorter than 0.3 seconds closes the build view. Purchases pass through check, confirmation
 * or missing-resource views before the Commit methods pay and start the rush effects.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class BuildView : DialLocationView<Build>, 
        IPointerDownHandler,
        IPointerClickHandler,
        IHeapItem<BuildView>
    {
        /// <summary>
        /// Gets the same sprite as the icon in UpdateState and is tinted with iconShadowBuilt.
        /// </summary>
        [SerializeField] protected Image iconShadow;
        [SerializeField] protected Color iconShadowBuilt;
        
        /// <summary>
        /// Shown only while the location is occupied, and displays the number of assigned people.
        /// </summary>
        [SerializeField] protected PeopleStatView peopleStatView;
        
        [SerializeField] protected Image selectorImage;

        [SerializeField] protected TextMeshProUGUI tierText;
        [SerializeField] protected TextMeshProUGUI descriptionText;
        [SerializeField] protected LayoutElement layoutElement;
        [SerializeField] protected LocationPartsView partsView;
        /// <summary>
        /// UpdateState shows the medal only when the amount is full and there is no gem cost.
        /// </summary>
        [SerializeField] protected RectTransform medal;
        /// <summary>
        /// Hidden when the amount is full or the location has a gem cost.
        /// </summary>
        [SerializeField] protected RectTransform statsRectTransform;
        [SerializeField] protected RectTransform tagContainer;
        public RectTransform TagContainer => tagContainer;

        [Header("Buy")]
        [SerializeField] protected LayoutElement textLayout;
        [SerializeField] protected Button buyNow;
        [SerializeField] protected TextMeshProUGUI buyNowText;
        [SerializeField] protected TextMeshProUGUI buyNowPrice;
        [SerializeField] protected Sprite buyGemSprite;
        [SerializeField] protected Sprite buyResourceSprite;

        /// <summary>
        /// Each of these is resolved through FontManager into a shader color for the buy price and
        /// label. The gem pair is used for buildings and the resource pair for consumables.
        /// </summary>
        [SerializeField] private ComplexFontColor textGemColor;
        [SerializeField] private ComplexFontColor textResourcesColor;
        [SerializeField] private ComplexFontColor gemColor;
        [SerializeField] private ComplexFontColor resourcesColor;

        [Header("Info")]
        [SerializeField] protected Image toggleImage;
        [SerializeField] protected Sprite toggleOnSprite;
        [SerializeField] protected Sprite toggleOffSprite;
        [SerializeField] protected Toggle toggle;
        
        /// <summary>
        /// Set true by Refresh when no buy-now button may be shown, which makes EvalToggle keep the
        /// description visible and the button hidden whatever the toggle says.
        /// </summary>
        private bool _forceOff;

        /// <summary>
        /// Both times are read from Hourglass.ProjectedNow so that the gap between press and click
        /// can be measured.
        /// </summary>
        protected DateTime downTime;
        protected DateTime upTime;
        protected AmountStatView amountStatView;
        protected TimeStatView timeStatView;
        protected RushStatView rushButton;
        private CostTitleStatView title;

        [SerializeField] private ParticleSystem rushParticleSystem;
        [SerializeField] private ParticleSystem rushEndParticleSystem;

        /// <summary>
        /// Holds the index required by IHeapItem; this class only stores it through HeapIndex.
        /// </summary>
        private int heapIndex;

        public int HeapIndex
        {
            get => heapIndex;
            set => heapIndex = value;
        }

        /// <summary>
        /// Set in OnModelChange when model.Generated is non-empty. It picks the potion purchase
        /// flow and the resource-styled button over the building flow and the gem-styled button.
        /// </summary>
        private bool isConsumable;
        
        public virtual void OnPointerDown ( PointerEventData eventData )
        {
            // Recorded before the gem-cost branch so that OnPointerClick can measure the tap on
            // both paths.
            downTime = Hourglass.ProjectedNow;
            
            // Gem-cost locations are not selected; pressing them goes straight to the purchase.
            if ( model.ContainsGemCost() ) {
                OnBuyNow();

                return;
            }

            Game.BuildView.Select(model);
            Game.BuildView.Focus(model);
        }
        
        public virtual void OnPointerClick ( PointerEventData eventData ) {
            upTime = Hourglass.ProjectedNow;
            TimeSpan ts = upTime.Subtract ( downTime );

            // For example, a click 0.2 s after the press closes the build view, while a 0.5 s hold
            // leaves it open.
            if ( (float)ts.TotalSeconds < 0.3f ) {
                Game.BuildView.Close();
            }
        }
        
        public override void Init ()
        {
            // Clear nulls every stat view first, so each block below always adds a new view. It
            // also removes the language listener, so repeated Init calls register OnLanguageChange
            // only once.
            Clear();
            base.Init();
            
            if ( amountStatView == null ) {
                amountStatView = mainStats.Add<AmountStatView>();
                amountStatView.ShowCurrent = true;
                amountStatView.ShowMax = true;
                amountStatView.ShowSign = false;
                amountStatView.useDoneWhenFull = true;
                amountStatView.CanAnimate = true;
            }

            if ( timeStatView == null ) {
                timeStatView = mainStats.Add<TimeStatView>();
                timeStatView.CanAnimate = true;
                timeStatView.Init();
            }

            if ( rushButton == null ) {
                rushButton = mainStats.Add<RushStatView>();
                rushButton.Init();
            }

            if ( title == null ) {
                title = mainStats.Add<CostTitleStatView>();
            }

            if ( peopleStatView != null ) {
                peopleStatView.Init();
            }
            
            // A language switch re-runs OnModelChange so the localized title and description are
            // rebuilt.
            Localization.OnUpdate.AddListener ( this.OnLanguageChange );
        }

        private void EvalToggle(bool isOn, bool force)
        {
            // The value is true only when the toggle is off and nothing forces the description. In
            // that case the description is hidden, the text layout is allowed to shrink (-1), the
            // buy button is shown and the on sprite is used. In every other case the description
            // shows, flexibleHeight is 1 and the buy button is hidden, which overrides what
            // Refresh set just before.
            var false1 = isOn == false && force == false;
            if (!false1 != descriptionText.gameObject.activeSelf)
            {
                descriptionText.gameObject.SetActive(!false1);
                textLayout.flexibleHeight = false1 ? -1 : 1;
            }

            if (buyNow.gameObject.activeSelf != false1)
            {
                buyNow.gameObject.SetActive(false1);
            }
            
            toggleImage.overrideSprite = false1 ? toggleOnSprite : toggleOffSprite;       
        }

        public void OnToggleView(bool isOn)
        {
            if (model == null) return;
            // Saved on the model so the toggle state comes back when the view is bound to this
            // model again.
            model.Question = isOn;

            EvalToggle(isOn, _forceOff);
        }

        /// <summary>
        /// TextMeshPro format strings in which {0} is the amount and {1} is the sprite name of the
        /// cost item's icon.
        /// </summary>
        private const string STRING_GEMS = "{0}<b><i><sprite name=icons_diamond></i></b>";
        private const string STRING_RESOURCE = "{0}<b><i><sprite name={1}></i></b>";
        private string costText;
        /// <summary>
        /// Captured by OnBuyNow for buildings. BuyBuilding reads these, including when MissingView
        /// calls it back to retry.
        /// </summary>
        private MissingInfo info;
        private Queue<ItemModifier> purchaseQueue;

        
        public void OnBuyNow() {
            
            if (isConsumable)
            {
                BuyPotion();
            }
            else
            {
                info = ShopManager.instance.GetInstantBuyFull(model);
                purchaseQueue = ShopManager.instance.PurchaseQueue(info.cost);

                BuyBuilding();
            }
        }

        private void BuyPotion()
        {
            // Asks for a second confirmation first, and the purchase logic runs only inside the
            // callback. The json argument is not used.
            TwiceCheckView.instance.ShowWithCallback(
                756,
                (json) =>
                {
                    // Only the first cost entry is checked, so a consumable needs at least one
                    // cost.
                    var bcost = model.Cost[0].GetCostModifier();

                    if (ShopManager.instance.CanPay(bcost))
                    {
                        CommitInstaBuyPotion(true);
                    }
                    else
                    {
                        // When the cost can't be paid, MissingView is opened with BuyPotion as its
                        // callback so the whole flow restarts, and a toast is added if the missing
                        // amount can't be bought either.
                        var binfo = MissingManager.instance.Buy(bcost);
                        binfo.callback = BuyPotion;
                        MissingView.instance.Show(binfo);
                        if (!binfo.canBuy)
                        {
                            ToastView.instance.AddToast(Localization.Get(166), 2.5f);
                        }
                        return;
                    }
                },
                null
            );

        }

        private void BuyBuilding()
        {
            if ( ShopManager.instance.CanPay ( purchaseQueue ) )
            {
                // The code treats the sum as a negative spend. With threshold 50, a sum of -80.4
                // floors to -81, which is below -50, so a confirmation showing 81 appears. A sum
                // of -20 commits directly.
                int roundValue = Mathf.FloorToInt(info.sum.Add().current);

                if ( roundValue < -GlobalSettings.GetValue ( GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD ) ) {
                    ConfirmationView.instance.Show ( CommitInstaBuyBuilding, () => { return Mathf.Abs ( Mathf.FloorToInt ( info.sum.Add().current ) ); } );
                } else {
                    CommitInstaBuyBuilding (true);
                }
            } else {
                // If the purchase can't be paid, the missing view retries BuyBuilding afterwards
                // with the same stored info.
                var binfo = MissingManager.instance.Buy(info.sum);
                binfo.callback = BuyBuilding;
                MissingView.instance.Show ( binfo );
                
                return;
            }
        }

        private void CommitInstaBuyPotion( bool COMMIT)
        {
            // The flag comes from the confirmation; false means the player declined, and nothing
            // happens.
            if ( COMMIT == false ) {
                return;
            }

            if (!model.IsPayed())
            {
                model.Pay();
            }
            
            OnInstabuyRush();
            ShopManager.instance.BuyInstantly ( model );
        }

        private void CommitInstaBuyBuilding ( bool COMMIT )
        {
            if ( COMMIT == false ) {
                return;
            }


            // A location whose amount is already full is not bought again.
            if ( model != null && model.Amount != null && model.Amount.IsFull()) {
                return;
            }

            // The missing cost is recomputed at commit time instead of reusing the field captured
            // in OnBuyNow; the local queue hides the field of the same name.
            MissingInfo minfo = ShopManager.instance.GetInstantBuyMissing(model);
            Queue<ItemModifier> purchaseQueue = ShopManager.instance.PurchaseQueue(minfo.cost);
            ShopManager.instance.TryToPay ( purchaseQueue, "insta buy", "insta buy" );
            if ( !model.IsPayed() ) {
                model.Pay();
            }

            OnInstabuyRush();
            ShopManager.instance.BuyInstantly ( model );
        }
        
        public override void OnModelChange ()
        {
            // The base runs first; without a model or DescriptionInfo, the text and toggle are
            // left untouched.
            base.OnModelChange();
            
            if ( model == null ) {
                return;
            }
            
            if ( model.DescriptionInfo == null ) {
                return;
            }

            isConsumable = !string.IsNullOrEmpty(model.Generated);
            if (isConsumable)
            {
                // For the three potion kinds, the text is rebuilt from localization ids. For
                // example, "Heals" with a potion heal effect of 24.6 becomes "Heals 25{enT}". The
                // number always comes from the HealType.Potion effect.
                if (model.Generated == BuffHelper.HealType.Potion.ToString() ||
                    model.Generated == BuffHelper.HealType.PotionThree.ToString() ||
                    model.Generated == BuffHelper.HealType.PotionFive.ToString() )
                {
                    
                    // Ids of 0 or below keep the existing title or description.
                    if ( model.DescriptionInfo.TitleId > 0 ) {
                        model.DescriptionInfo.Title = string.Format ( "{0}", Localization.Get(model.DescriptionInfo.TitleId));
                    }

                    if ( model.DescriptionInfo.DescriptionId > 0 ) {
                        model.DescriptionInfo.Description = string.Format("{0} {1}{2}", 
                            Localization.Get( model.DescriptionInfo.DescriptionId),
                            Mathf.RoundToInt(BuffHelper.GetHealEffect(BuffHelper.HealType.Potion).Current),
                            "{enT}");
                    }
                }
            }
            
            if ( model.DescriptionInfo.Title != null ) {
                nameTxt.text = model.DescriptionInfo.Title.ToUpper ( );
            }

            if ( model.DescriptionInfo.Description != null ) {
                descriptionText.text = model.DescriptionInfo.Description.ReplaceWithIcons();
            }
            
            // Restores the stored toggle state and applies it to the layout through OnToggleView.
            toggle.isOn = model.Question;
            OnToggleView(model.Question);

        }

        public override void Refresh ()
        {
            base.Refresh();
            
            if ( model == null ) {
                return;
            }
            
            // Inactive views skip the rest of the work, which includes shop calculations.
            if ( !gameObject.activeSelf ) {
                return;
            }

            var canBuyBuilding = true;

            if (isConsumable)
            {
                canBuyBuilding = true;
                var amount = model.Cost[0].GetCostModifier();
                // The amount is shown as a positive whole number rounded up, e.g. a Current of
                // -12.3 gives "13" followed by the cost item's icon sprite.
                costText = string.Format(STRING_RESOURCE, Mathf.CeilToInt(Mathf.Abs(amount.Current)) ,amount.Item.IconInfo.IconId);
            }
            else
            {
                var instantBuy = ShopManager.instance.GetInstantBuyFull(model);
                // Cook and Tavern locations never get a buy-now button, even when the instant buy
                // is affordable.
                canBuyBuilding = instantBuy.canBuy && model.Tier.Category != BuildCategory.Cook && model.Tier.Category != BuildCategory.Tavern;
                costText = string.Format(STRING_RESOURCE,
                    Mathf.CeilToInt(Mathf.Abs(instantBuy.sum.Current)), instantBuy.sum.Item.IconInfo.IconId);
            }
            

            if ( model.IsOccupied() && model.Assignment.People != null ) {
                if ( !peopleStatView.gameObject.activeSelf ) {
                    peopleStatView.gameObject.SetActive ( true );
                }
                
                peopleStatView.SetText ( model.Assignment.People.Count, PeopleStatType.Person );
            } else if ( peopleStatView.gameObject.activeSelf ) {
                peopleStatView.gameObject.SetActive ( false );
            }

            amountStatView.Amount = model.Amount;
            // The future amount is the summed BUILD skill of the assigned people.
            amountStatView.SetFutureAmount(GetCurrentModelAssignmentBonus());
            amountStatView.useDoneWhenFull = true;
            amountStatView.FullSprite = Game.BuildView.FullSprite;
            amountStatView.DifSprite = Game.BuildView.DifSprite;
            amountStatView.IconSprite = Game.BuildView.IconSprite;

            timeStatView.FullSprite = Game.BuildView.FullSprite;
            // The third argument is true while either steam engine boost is active.
            timeStatView.SetTime ( model.ProjectedCountdown(), model.ProjectedDuration(), Collection.World.SteamEngineGems.IsActive() || Collection.World.SteamEngineAds.IsActive () );
            
            // The rush type comes from the cookbook's version override only when a tag is set;
            // otherwise VANILA is used.
            if (!string.IsNullOrEmpty(Collection.CookBook.Tag) && Collection.CookBook.VersionOverride != null)
            {
                rushButton.rushType = Collection.CookBook.VersionOverride.RushType;
            }
            else
            {
                rushButton.rushType = RushType.VANILA;
            }
            
            // Callbacks are reassigned on every refresh so they always point at this view's
            // current model.
            rushButton.Rush = this.OnRush;
            rushButton.Calculate = this.OnCalculateRush;
            rushButton.Refresh();

            // The rush button is visible only while the location is busy working.
            if ( model.IsBusyWorking() ) {
                if ( !rushButton.gameObject.activeSelf ) {
                    rushButton.Show();
                }
            } else if ( rushButton.gameObject.activeSelf ) {
                rushButton.Hide();
            }
            
            buyNowText.text = Localization.Get(652).ToUpper();

            if (isConsumable)
            {
                buyNow.image.overrideSprite = buyResourceSprite;
                buyNowPrice.text = costText;
                buyNowPrice.color = FontManager.Data.GetShaderColor(resourcesColor);
                buyNowText.color =  FontManager.Data.GetShaderColor(textResourcesColor);
                buyNow.gameObject.SetActive ( true );
                _forceOff = false;
                EvalToggle(model.Question, _forceOff);
            }
            
            else if (canBuyBuilding)
            {
                buyNow.image.overrideSprite = buyGemSprite;
                buyNowPrice.text = costText;
                buyNowPrice.color = FontManager.Data.GetShaderColor(gemColor);
                buyNowText.color =  FontManager.Data.GetShaderColor(textGemColor);
                buyNow.gameObject.SetActive ( true );
                _forceOff = false;
                EvalToggle(model.Question, _forceOff);
            }
            else
            {
                buyNow.gameObject.SetActive(false);
                // With no purchase possible, the button is hidden and _forceOff makes EvalToggle
                // keep it hidden and the description shown.
                _forceOff = true;
                EvalToggle(model.Question, _forceOff);
            }
            
            
            // These run last because UpdateResources and UpdateParts may unlock items the stats
            // above have already read.
            UpdateSelection();
            UpdateState();
            UpdateResources();
            UpdateParts();
        }
        

        private void OnRush ( ItemModifier itemModifier )
        {
            // Any missing piece makes the rush a no-op, so nothing is spent.
            if ( itemModifier == null ) {
                return;
            }

            if ( itemModifier.Item == null ) {
                return;
            }

            if ( model == null ) {
                return;
            }
            
            // Applies the rush cost to the item amount before the model is rushed.
            itemModifier.Item.Amount.Change ( itemModifier.Add() );
            
            model.Rush();
            
            // For example, a cost of -30.7 floors to -31. Gem analytics get 31, and the economy
            // transaction logs -31.
            int value = Mathf.FloorToInt(itemModifier.Add().current);
            AnalyticsManager.GemsSpent("rush", model.Id, Mathf.Abs(value));
            AnalyticsManager.EconomyTransaction ( "Rush Button", $"{value} resource_gem, + rush work on location", value, "Rush Button" );
            
            // Every view grouped with this model is refreshed, then the build and resource views,
            // so the spent gems and the new state show everywhere.
            List<BasicView> refreshGroup = Game.GetGroupsToBeRefreshed ( new List<Base> { model } );
            foreach ( var basicView in refreshGroup ) {
                basicView.Refresh();
            }
            Game.BuildView.Refresh();
            Game.ResourcesView.Refresh();
                
            if ( rushButton != null ) {
                rushButton.Refresh();
            }
        }
        

        /// <summary>
        /// RushEnded is subscribed before Rush starts so that the end effect fires. The emission
        /// stays on until RushEnded turns it off and plays the end burst.
        /// </summary>
        protected void OnInstabuyRush ( )
        {
            timeStatView.RushEnd += this.RushEnded;
            timeStatView.Rush();

            ParticleSystem.EmissionModule em = rushParticleSystem.emission;
            em.enabled = true;
            rushParticleSystem.Play();
        }

        protected void RushEnded ( ) {
            ParticleSystem.EmissionModule em = rushParticleSystem.emission;
            em.enabled = false;
            rushEndParticleSystem.Play();
        }

        private ItemModifier OnCalculateRush ( )
        {
            // Only RELOADED uses the half-cost calculation; every other type, and the case with no
            // override, uses the full rush cost.
            if (!string.IsNullOrEmpty(Collection.CookBook.Tag ) && Collection.CookBook.VersionOverride!=null)
            {
                var rushType = Collection.CookBook.VersionOverride.RushType;
                switch (rushType)
                {
                    case RushType.VANILA:
                        return ShopManager.instance.CalculateRushCost(model);
                    case RushType.ORIGINAL:
                        return ShopManager.instance.CalculateRushCost(model);
                    case RushType.RELOADED:
                        return ShopManager.instance.CalculateHalfCost ( model );
                    default:
                    {
                        return ShopManager.instance.CalculateRushCost(model);
                    }
                }
            }
            return ShopManager.instance.CalculateRushCost(model);
        }

        private void UpdateState()
        {
            // A full amount or a gem cost hides the stats. The medal appears only for the full
            // case, never for a gem cost.
            if ( model.Amount.IsFull() || model.ContainsGemCost() ) {
                if ( statsRectTransform.gameObject.activeSelf ) {
                    statsRectTransform.gameObject.SetActive ( false );
                }

                if ( !medal.gameObject.activeSelf && !model.ContainsGemCost() ) {
                    medal.gameObject.SetActive ( true );
                }
            } else {
                if ( !statsRectTransform.gameObject.activeSelf ) {
                    statsRectTransform.gameObject.SetActive ( true );
                }

                if ( medal.gameObject.activeSelf ) {
                    medal.gameObject.SetActive ( false );
                }
            }
            
            Sprite sprite = Collection.GetIcon ( model, Collection.IconType.Id );

            // The icon and its shadow are resized only when the sprite actually changes, not on
            // every refresh.
            if ( sprite != icon.sprite ) {
                icon.sprite = iconShadow.sprite = sprite;
                DisplayUtil.SetNativeSizeFromSprite ( icon, icon.sprite );
                iconShadow.color = iconShadowBuilt;
                DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
            }
        }

        private void UpdateResources ( )
        {
            // Cost rows are needed only while the cost is unpaid. Extra stat views are removed
            // from the front until the count fits. For example, 3 costs and 5 views leave 3 views
            // to reuse.
            int missingCount = model.Cost != null && !model.IsPayed ( ) ? model.Cost.Count : 0;

            while ( changableStats.Count > missingCount ) {
                changableStats.Remove ( 0 );
            }

            if ( title != null ) {
                // The cost title shows only for one or two cost rows.
                title.gameObject.SetActive ( missingCount > 0 && missingCount < 3);
            }

            // Because Cost is null or paid whenever missingCount is 0, the loops below run only
            // for an unpaid cost list.
            if ( missingCount == 0 ) {
                return;
            }

            int count = changableStats.Count;

            ItemAmountStatView itemAmountView = null;

            if ( !model.IsPayed ( ) ) {
                for ( int i = 0; i < missingCount; i++ ) {
                    if ( i >= count ) {
                        itemAmountView = changableStats.Add<ItemAmountStatView>();
                    } else if ( i < count ) {
                        // Existing views are reused by index and read as ItemAmountStatView, and
                        // new ones are appended past the current count.
                        itemAmountView = changableStats.Get<ItemAmountStatView>(i);
                    }

                    itemAmountView.Type = ChangeType.Cost;
                    itemAmountView.ItemAmount = model.Cost[i];
                }
            }

            for ( int i = 0; i < model.Cost.Count; i++ )  {
                // Cost items are unlocked once the location itself is unlocked.
                if ( !model.IsLocked ( ) ) {
                    if ( model.Cost[i].Item.IsLocked ( ) ) {
                        model.Cost[i].Item.Unlock ( );
                    }
                }
            }
        }

        private void UpdateParts()
        {
            // Parts are handed to partsView even when null, and null part items are skipped when
            // unlocking.
            partsView.Parts = model.Parts;

            if ( model.Parts == null ) {
                return;
            }
            
            for ( int i = 0; i < model.Parts.Count; i++ ) {
                if ( model.Parts[i].Item == null ) {
                    continue;
                }

                if ( !model.IsLocked ( ) ) {
                    if ( model.Parts[i].Item.IsLocked ( ) ) {
                        model.Parts[i].Item.Unlock ( );
                    }
                }
            }
        }

        private void UpdateSelection()
        {
            if ( selectorImage == null ) {
                return;
            }
            
            // The selector image simply follows the selected flag, and it is toggled only when it
            // differs.
            if ( !selected && selectorImage.gameObject.activeSelf ) {
                if ( selectorImage.gameObject.activeSelf ) {
                    selectorImage.gameObject.SetActive ( false );
                }
            } else if(selected && !selectorImage.gameObject.activeSelf) {
                if ( !selectorImage.gameObject.activeSelf ) {
                    selectorImage.gameObject.SetActive ( true );
                }
            } 
        }

        protected override void OnEnable()
        {
            UpdateSelection();
        }

        public override void Clear()
        {
            // Nulling the stat views makes the next Init add new ones, and the view is deselected.
            title = null;
            amountStatView = null;
            timeStatView = null;
            rushButton = null;

            selected = false;
            
            base.Clear();
            
            Localization.OnUpdate.RemoveListener ( this.OnLanguageChange );
        }
        
        private void OnLanguageChange()
        {
            OnModelChange();
        }

        /// <summary>
        /// Ordered by tier order. This never returns 0: orders 2 and 5 give -1, while equal orders
        /// give 1.
        /// </summary>
        public int CompareTo ( BuildView other )
        {
            return model.Tier.Order < other.model.Tier.Order ? -1 : 1;
        }


        private float GetCurrentModelAssignmentBonus()
        {
            // Returns 0 without a model or assignment; otherwise it adds each person's BUILD
            // skill, e.g. 1.5 and 2 give 3.5.
            float value = 0f;

            if (model == null)
            {
                return value;
            }

            if (model.Assignment == null)
            {
                return value;
            }

            if (model.Assignment != null && model.Assignment.People != null)
            {
                foreach (Person item in model.Assignment.People)
                {
                    var personEffect = item.FindSkill(SkillType.BUILD);
                    value += personEffect.Current;
                     
                }
            }

            return value;
        }
    }
}
