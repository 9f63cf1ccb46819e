/*
 * Shop screen that keeps one pooled entry view per shop item and sorts them into the gem and
 * resource pages and the person page's people, essence and toy containers. Reload syncs the model
 * list with ShopManager and removes views for items that disappeared. Add builds the view for each
 * item type, CreationChecker decides which items qualify, and ProcessViews toggles visibility from
 * a global hide list and the tutorial state. Open and Close slide the panel by tweening its height
 * against the canvas height minus notch offsets. They also add the panel to or remove it from the
 * navigation stack, whose back action closes it.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DriftwoodIsland
{
    public class ShopView : BasicGroupView<ShopItem, ShopItemView<ShopItem>>
    {
        [SerializeField] protected RectTransform canvasTransform;
        [SerializeField] protected ToggleGroup toggleGroup;
        [SerializeField] protected GemShopCategoryView gemCategory;
        [SerializeField] protected ResourceShopCategoryView resourceCategory;
        [SerializeField] public PersonShopCategoryView personCategory;
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected bool enableBuying;
        [SerializeField]
        public RectTransform closeButton;
        [SerializeField]
        private RectTransform MenuEmptyText;
        [SerializeField] public CounterView counterView;

        #region prop

        public bool EnableBuying
        {
            get { return enableBuying; }
            set { enableBuying = value; }
        }

        #endregion

        protected override void Awake()
        {
            base.Awake();
            // Subscribes to later screen changes and applies the current settings at once so the
            // offsets are ready before the first Open.
            ScreenDetector.OnScreenChanged.AddListener( OnScreenChanged );
            // The panel starts hidden; Open activates it.
            gameObject.SetActive( false );
            OnScreenChanged( ScreenDetector.DeviceScreenSettings );
        }
        
        /// <summary>
        /// Extra top and bottom room subtracted from the tweened panel height in Open and Close: 23
        /// and 7 once a notched screen is reported.
        /// </summary>
        private float offsetTop;
        private float offsetBottom;
        
        void OnScreenChanged(DeviceScreenSettings screenSettings)
        {
            // On notched screens the panel is also shifted down by 8 units; otherwise it sits at
            // the anchor.
            if ( screenSettings.hasBang )
            {
                offsetTop = 23f;
                offsetBottom = 7f;
                ( transform as RectTransform ).anchoredPosition = new Vector2( 0, -8f );
            }
            else
            {
                ( transform as RectTransform ).anchoredPosition = Vector2.zero;
            }
        }

        #region Inits

        public override void Init()
        {
            // The back-navigation handler is registered before base initialization.
            Game.Navigation.onBack.AddListener( OnNavigation );
            base.Init();
        }

        #endregion

        #region Update

        public override void Reload()
        {
            // Snapshots the current keys before swapping in the new model list, so the loop below
            // walks a copy while entries are removed from the dictionary.
            var removedModels = modelToViewDictionary.Keys.ToList();
            models = ShopManager.instance.ShopItems;

            foreach ( var model in removedModels )
            {
                // Items still offered by ShopManager keep their views.
                if ( models.Contains( model ) )
                    continue;

                ShopItemView<ShopItem> view = null;
                // Removes the view first (person entries may be delayed), then the model entry.
                if ( modelToViewDictionary.TryGetValue( model, out view ) )
                    Remove( view );

                Remove( model );
            }
        }

        #endregion

        protected override void Cleanup()
        {
            base.Cleanup();
        }

        protected void OnNavigation( GameObject view )
        {
            if ( view == gameObject )
                Close();
        }

        public void OnBackButton()
        {
            Game.Navigation.Back( gameObject );
        }

        #region Processing

        protected override void ProcessViews()
        {
            base.ProcessViews();

            // Without a running game instance, only the base processing happens.
            if ( Game.Instance == null )
                return;


            // Visibility is recomputed for every live view on each pass, so an entry can reappear
            // once the hide list or tutorial state changes.
            var isTutorial = Game.Instance.IsTutorialActive;
            foreach ( var v in modelToViewDictionary.Values )
            {
                if ( v == null )
                    continue;
                
                if ( null == v.Model )
                    continue;

                // Any item whose id is in the global hide list is hidden, whatever its type.
                v.gameObject.SetActive( !GlobalSettings.shopItemsHide.Contains( v.Model.Id ) );
                var personShopItemView = v as PersonShopItemView;
                // During the tutorial only the person entry with the id "person_shop_item_oliver"
                // stays visible; outside it, the hide list alone decides.
                if ( personShopItemView != null )
                    personShopItemView.gameObject.SetActive( !GlobalSettings.shopItemsHide.Contains( v.Model.Id ) && ( !isTutorial || personShopItemView.Model.Id == "person_shop_item_oliver" ) );
                var essenceView = v as EssenceShopItemView;
                if ( essenceView != null )
                {
                    // Essence entries are hidden for the whole tutorial.
                    essenceView.gameObject.SetActive( !GlobalSettings.shopItemsHide.Contains( v.Model.Id ) && !isTutorial );
                    // Each essence view writes the screen's counter as 1 when buyable or 0, so the
                    // value left is the one from the last essence view iterated.
                    counterView.UpdateCount( gameObject, essenceView.CanBuy ? 1 : 0 );
                }
            }
        }

        #endregion

        #region Add

        /// <summary>
        /// Spawns the prefab that matches the item type from the "views" pool under
        /// containerTransform. Items that already have a view and types without a case add nothing.
        /// </summary>
        public override void Add( ShopItem model )
        {
            // Every case follows the same order: enable buying, activate, Init, set Model, then
            // CostGain. CostGain must come after Model because changing the model discards the
            // cached cost/gain.
            switch ( model.Type )
            {
                case ShopItemType.Gem:
                    if ( !modelToViewDictionary.ContainsKey( model ) )
                    {
                        var gemView = PoolManager.Pools[ "views" ].Spawn( "GemShopItem", containerTransform ).GetComponent <GemShopItemView>();
                        gemView.EnableBuying = true;
                        gemView.gameObject.SetActive( true );
                        gemView.Init();
                        // Model before CostGain; the reverse order would have the Model setter
                        // drop the cost/gain just assigned.
                        gemView.Model = model;
                        gemView.CostGain = ShopManager.instance.Get( model );
                        // The object name is the item id, an underscore and the cost/gain sku,
                        // e.g. "itemId_sku".
                        gemView.name = gemView.Model.Id + "_" + gemView.CostGain.sku;

                        modelToViewDictionary.Add( model, gemView );
                    }
                    break;

                case ShopItemType.Resource:
                    if ( !modelToViewDictionary.ContainsKey( model ) )
                    {
                        var resourceView = PoolManager.Pools[ "views" ].Spawn( "ResourceShopItem", containerTransform ).GetComponent <ResourceShopItemView>();
                        resourceView.EnableBuying = true;
                        resourceView.gameObject.SetActive( true );
                        resourceView.Init();
                        resourceView.Model = model;
                        resourceView.CostGain = ShopManager.instance.Get( model );
                        resourceView.name = resourceView.Model.Id + "_" + resourceView.CostGain.sku;

                        modelToViewDictionary.Add( model, resourceView );
                    }
                    break;

                case ShopItemType.Person:
                    if ( !modelToViewDictionary.ContainsKey( model ) )
                    {
                        var personView = PoolManager.Pools[ "views" ].Spawn( "PersonShopItem", containerTransform ).GetComponent <PersonShopItemView>();
                        personView.EnableBuying = true;
                        personView.gameObject.SetActive( true );
                        personView.Init();
                        personView.Model = model;
                        personView.CostGain = ShopManager.instance.Get( model );
                        personView.name = personView.Model.Id + "_" + personView.CostGain.sku;

                        modelToViewDictionary.Add( model, personView );
                    }
                    break;
                case ShopItemType.Essence:
                    if ( !modelToViewDictionary.ContainsKey( model ) )
                    {
                        var essenceView = PoolManager.Pools[ "views" ].Spawn( "EssenceShopItem", containerTransform ).GetComponent <EssenceShopItemView>();
                        essenceView.EnableBuying = true;
                        essenceView.gameObject.SetActive( true );
                        essenceView.Init();
                        essenceView.Model = model;
                        essenceView.CostGain = ShopManager.instance.Get( model );
                        essenceView.name = essenceView.Model.Id + "_" + essenceView.CostGain.sku;

                        modelToViewDictionary.Add( model, essenceView );
                    }
                    break;
                case ShopItemType.Toy:
                    if ( !modelToViewDictionary.ContainsKey( model ) )
                    {
                        var toyView = PoolManager.Pools[ "views" ].Spawn( "ToyShopItem", containerTransform ).GetComponent <ToyShopItemView>();
                        toyView.EnableBuying = true;
                        toyView.gameObject.SetActive( true );
                        toyView.Init();
                        toyView.Model = model;
                        toyView.CostGain = ShopManager.instance.Get( model );
                        toyView.name = toyView.Model.Id + "_" + toyView.CostGain.sku;

                        modelToViewDictionary.Add( model, toyView );
                    }
                    break;
            }
        }

        #region Visibility

        /// <summary>
        /// Items are visible under the same rule that decides whether they are created.
        /// </summary>
        protected override bool VisibiltyChecker( ShopItem model )
        {
            return CreationChecker( model );
        }

        /// <summary>
        /// Person, essence and toy items qualify only while the person they grant is still sealed.
        /// Essence items also need world essence use turned on and, when they name a dependency, a
        /// dependency whose person is no longer sealed. For example, an essence item whose
        /// dependency grants a still-sealed person is rejected.
        /// </summary>
        protected override bool CreationChecker( ShopItem model )
        {
            if ( model.Type == ShopItemType.Person || model.Type == ShopItemType.Essence || model.Type == ShopItemType.Toy )
            {
                // Items without a cost/gain, or with an empty gain id, skip the sealed check.
                var shopCostGain = ShopManager.instance.Get( model );
                if ( shopCostGain != null )
                {
                    if ( !string.IsNullOrEmpty( shopCostGain.gainId ) )
                    {
                        var person = Collection.GetObject<Person>( shopCostGain.gainId );
                        // An already unsealed person means the item has nothing left to grant.
                        if ( !person.IsSealed() )
                            return false;
                    }
                }
            }
            if ( model.Type == ShopItemType.Essence )
            {
                // The world flag turns off every essence item.
                if ( !Collection.World.UseEssence )
                    return false;

                if ( !string.IsNullOrEmpty( model.Dependency ) )
                {
                    // The dependency id is resolved to its shop item, then to that item's
                    // cost/gain.
                    var dependency = ShopManager.instance.Get( model.Dependency );
                    var dependencyShopCostGain = ShopManager.instance.Get( dependency );
                    if ( dependencyShopCostGain != null )
                    {
                        if ( !string.IsNullOrEmpty( dependencyShopCostGain.gainId ) )
                        {
                            var person =
                                Collection.GetObject<Person>( dependencyShopCostGain.gainId );
                            // The essence stays unavailable until the dependency's person has been
                            // unsealed.
                            if ( person.IsSealed() )
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        #endregion

        #region Views

        /// <summary>
        /// Moves the view under the container for its type. Passing false to SetParent keeps the
        /// view's local layout values instead of preserving its world position.
        /// </summary>
        public override void Add( ShopItemView<ShopItem> view )
        {
            switch ( view.Model.Type )
            {
                case ShopItemType.Gem:
                    view.transform.SetParent( gemCategory.Content, false );
                    break;

                case ShopItemType.Resource:
                    view.transform.SetParent( resourceCategory.Content, false );
                    break;

                case ShopItemType.Person:
                    view.transform.SetParent( personCategory.peopleContainer, false );
                    // The container has just received a child, so a hidden person-tab container is
                    // turned back on here.
                    if ( !personCategory.peopleContainer.gameObject.activeSelf &&
                         personCategory.peopleContainer.transform.childCount > 0 )
                        personCategory.peopleContainer.gameObject.SetActive( true );
                    break;
                case ShopItemType.Essence:
                    view.transform.SetParent( personCategory.essenceContainer, false );
                    if ( !personCategory.essenceContainer.gameObject.activeSelf && personCategory.essenceContainer.transform.childCount > 0 )
                        personCategory.essenceContainer.gameObject.SetActive( true );
                    break;
                case ShopItemType.Toy:
                    view.transform.SetParent( personCategory.toyContainer, false );
                    if ( !personCategory.toyContainer.gameObject.activeSelf && personCategory.toyContainer.transform.childCount > 0 )
                        personCategory.toyContainer.gameObject.SetActive( true );
                    break;
            }

            // Guards against listing the same view twice when it is added again.
            if ( !viewList.Contains( view ) )
                viewList.Add( view );

            // Redraws the entry after it is moved into its container.
            view.Refresh();
        }

        /// <summary>
        /// The parent is captured before the base removal, which may detach the view. If that
        /// container is then empty and still active, it is hidden; e.g. removing the last toy hides
        /// the toy container.
        /// </summary>
        public override void Remove( ShopItem model )
        {
            var shopItemView = Get( model );
            Transform parent = null; 
            if ( shopItemView != null )
                parent = shopItemView.transform.parent;
            base.Remove( model );
            if ( parent != null && parent.gameObject.activeSelf && parent.childCount == 0 )
                parent.gameObject.SetActive( false );
        }
        /// <summary>
        /// Person views that are showing on an open shop are removed after a 1.5-second delay.
        /// Passing false makes the delay follow Time.timeScale, so a paused game holds the removal.
        /// </summary>
        public override void Remove( ShopItemView<ShopItem> view )
        {

            if ( view is PersonShopItemView )
            {
                if ( view.gameObject.activeSelf && gameObject.activeSelf )
                {
                    DOVirtual.DelayedCall( 1.5f, () => {
                        viewList.Remove( view );
                        view.Clear();
                        base.Remove( view );
                    }, false );
                }
                else
                {
                    viewList.Remove( view );
                    view.Clear();
                    base.Remove( view );
                }
            }
            else
            {
                // Every other view is removed at once: dropped from the list, cleared (which
                // unsubscribes it from purchases), then handed to the base removal.
                viewList.Remove( view ); 
                view.Clear(); 
                base.Remove( view );
            }
        }

        #endregion

        #region open/close

        /// <summary>
        /// Snaps to the open height, then shrinks to minus the canvas height with an InBack ease
        /// over half a second and deactivates when done. Example: canvas 1000 tall with a notch
        /// gives a start of -30 and an end of -1000 + 30 = -970. Navigation is updated immediately,
        /// not at the end of the tween.
        /// </summary>
        public override void Close()
        {
            var t = transform as RectTransform;
            t.DOKill();
            t.sizeDelta = new Vector2( 0f, -offsetTop - offsetBottom );
            t.DOSizeDelta( new Vector2( 0f, -( canvas.transform as RectTransform ).rect.height + offsetTop + offsetBottom ), 0.5f ).SetDelay( 0.0f ).SetEase( Ease.InBack ).OnComplete( () => {
                gameObject.SetActive( false );
            });
            
            Game.Navigation.Remove( gameObject );
            base.Close();
        }

        public override void Open()
        {
            // The tutorial can block opening under the "people" key; in that case nothing happens.
            if ( !Game.Instance.TutorialCanOpen( "people" ) )
                return;
            
            Game.Navigation.Add( gameObject );
            gameObject.SetActive( true );
            // Refresh runs before ProcessViews so visibility is applied to the up-to-date set of
            // views.
            Refresh();
            ProcessViews();
            var t = transform as RectTransform;
            t.DOKill();
            // Starts collapsed to minus the canvas height and grows to the full height minus the
            // offsets with an OutBack ease, keeping the current width.
            t.sizeDelta = new Vector2( t.sizeDelta.x, -( canvas.transform as RectTransform ).rect.height + offsetTop + offsetBottom );
            t.DOSizeDelta( new Vector2( t.sizeDelta.x, -offsetBottom - offsetTop ), 0.5f  ).SetDelay( 0.0f ).SetEase( Ease.OutBack );
        }

        public void Open( Toggle toggle )
        {
            if ( !Game.Instance.TutorialCanOpen( "people" ) )
                return;
            
            Open();
            Debug.Log("try to show empty text");
            // The empty-menu text shows only when the person tab is being opened and the people
            // container has no entries.
            MenuEmptyText.gameObject.SetActive(personCategory.peopleContainer.childCount == 0 && toggle == personCategory.Tab.Toggle);
            Debug.Log(personCategory.peopleContainer.childCount);
            Debug.Log(toggle);
            // Turning the toggle on fires its onValueChanged, and the matching category page shows
            // itself with its tab.
            toggle.isOn = true;
        }

        /// <summary>
        /// Only the gem, person and resource tabs can be opened this way; any other type does
        /// nothing.
        /// </summary>
        public void Open( ShopItemType type )
        {
            switch ( type )
            {
                case ShopItemType.Gem:
                    Open( gemCategory.Tab.Toggle );
                    break;

                case ShopItemType.Person:
                    Open( personCategory.Tab.Toggle );
                    break;

                case ShopItemType.Resource:
                    Open( resourceCategory.Tab.Toggle );
                    break;
            }
        }

        /// <summary>
        /// Reports the tab toggle state, not whether the panel itself is visible; types without a
        /// tab give false.
        /// </summary>
        public bool IsOpen( ShopItemType type )
        {
            switch ( type )
            {
                case ShopItemType.Gem:
                    return gemCategory.Tab.Toggle.isOn;

                case ShopItemType.Person:
                    return personCategory.Tab.Toggle.isOn;

                case ShopItemType.Resource:
                    return resourceCategory.Tab.Toggle.isOn;
            }

            return false;
        }

        /// <summary>
        /// True when any of the three category toggles is on.
        /// </summary>
        public bool IsOpen()
        {
            return resourceCategory.Tab.Toggle.isOn || gemCategory.Tab.Toggle.isOn || personCategory.Tab.Toggle.isOn;
        }

        #endregion
    }
}
