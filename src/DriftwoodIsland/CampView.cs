/*
 * Lays out the camp screen with one pooled CampItemView per finished, visible Build that owns a
 * slot and is the highest finished level in its tier. It also toggles the steam engine, the
 * package and seasonal decorations. Load and Reload take the models from BuildManager, and Reload
 * also caches the Camp that CreationChecker reads. The top bar is offset when the screen settings
 * report hasBang, and is updated again whenever ScreenDetector signals a change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using PathologicalGames;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class CampView : BasicGroupView<Build, CampItemView>
    {
        bool animateBuildings;

        [SerializeField] protected RectTransform topRectTransform;
        [SerializeField] protected RectTransform campContentRectTransform;

        [SerializeField] private TimeMashineView steamEngine;
        [SerializeField] protected RectTransform container;

        [SerializeField] private RewardBottle bottle;
        [SerializeField] private RewardButton package;

        Camp camp;

        [SerializeField] private Image campBackImage;

        [Header("Flavor")]
        [SerializeField] private GameObject mainFlavor;
        [SerializeField] private GameObject halloweenFlavor;
        [SerializeField] private GameObject christmasFlavor;

        [SerializeField] private Sprite normalCampBase;
        [SerializeField] private Sprite winterCampBase;

        public bool AnimateBuildings
        {
            get {return animateBuildings;}
            set {animateBuildings = value;}
        }

        protected override void Awake()
        {
            base.Awake();

            ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);

            // The current settings are applied at once, since the listener only fires on later
            // changes.
            OnScreenChanged(ScreenDetector.DeviceScreenSettings);
        }

        private void OnScreenChanged(DeviceScreenSettings screenSettings)
        {
            if(screenSettings.hasBang){
                topRectTransform.anchoredPosition = new Vector2(0, -7);
            }
            else{
                topRectTransform.anchoredPosition = new Vector2(0, 0);
            }
        }

        public override void Load()
        {
            base.Load();

            models = BuildManager.Instance.Models;
        }
        
        public override void Reload()
        {
            models = BuildManager.Instance.Models;
            // CreationChecker reads camp.Tiers, and only Reload assigns camp.
            camp = Collection.CookBook.Camp;
            foreach (KeyValuePair<int, Slot> pair in camp.Slots)
            {
            }
        }

        protected override bool CreationChecker(Build model)
        {
            if (model == null)
            {
                return false;
            }

            if (model.Tier == null)
            {
                return false;
            }

            // Only builds in a visible tier with a full amount pass. Any other build returns false
            // before the tier's slots are checked.
            bool value = model.Tier.Visible && model.Amount.IsFull();

            if (!value)
            {
                return value;
            }

            List<Slot> slots = null;

            if (value &&
                camp.Tiers.TryGetValue(model.Tier.Id,
                out slots))
            {
                // Rejects this model if another finished build in the same tier has a higher
                // level. For example, with finished levels 1 and 2 in one tier, only level 2 gets
                // a view. A tier id missing from camp.Tiers leaves the model accepted.
                for (int i = slots.Count - 1; i >= 0; --i)
                {
                    Build b = Collection.GetObject<Build>(slots[i].Id);
                    if (b.Amount.IsFull() && b != model && b.Tier.Level > model.Tier.Level)
                    {
                        value = false;
                        break;
                    }
                }
            }

            return value;
        }

        protected override bool VisibiltyChecker(Build model)
        {
            // Visibility uses exactly the creation rule.
            return CreationChecker(model);
        }

        public override void Refresh()
        {
            if (models == null)
            {
                return;
            }

            base.Refresh();

            // This is set after base.Refresh. Each CampItemView copies the flag when it is spawned
            // in Add(Build).
            AnimateBuildings = true;

            // Active state is only written when it differs from the world setting.
            if(steamEngine.gameObject.activeSelf != Collection.World.UseSteamEngine){
                steamEngine.gameObject.SetActive(Collection.World.UseSteamEngine);
            }

            if(package.gameObject.activeSelf != Collection.World.UsePackage){
                package.gameObject.SetActive(Collection.World.UsePackage);
            }

            // Seasonal decoration is re-evaluated on every refresh, so a change of live event
            // flavor shows on the next refresh.
            CheckActiveFlavor();

          

        }

        public override void Add(Build model)
        {
            // A model that already has a view is ignored, so repeated adds spawn no duplicates. A
            // model without a slot from GetSlotByOwnerId gets no view.
            if (!modelToViewDictionary.ContainsKey(model))
            {
                if (!model.Tier.Visible)
                {
                    return;
                }

                Slot slot = model.GetSlotByOwnerId();


                if (slot != null)
                {
 
                    // Init runs before Model and Slot are assigned. The view is then keyed by its
                    // model so Remove(Build) can find it, and it is named after the model id.
                    CampItemView view = PoolManager.Pools["views"].Spawn(groupViewName, container.transform).GetComponent<CampItemView>();
                    view.Init();
                    view.canAnimate = animateBuildings;
                    view.Model = model;
                    view.Slot = slot;
                    modelToViewDictionary.Add(model, view);

                    view.name = string.Format("{0}", model.Id);
                }
            }
        }

        public override void Remove(Build model)
        {
            CampItemView view;

            if (modelToViewDictionary.TryGetValue(model, out view))
            {
                // The view is cleared, despawned to the "views" pool and unmapped, in that order.
                view.Clear();
                PoolManager.Pools["views"].Despawn(view.transform);
                modelToViewDictionary.Remove(model);
            }
        }

        public override void Add(CampItemView view)
        {
            // Adding a view already in viewList does nothing. Otherwise the view is activated
            // before being registered with the base group.
            if (viewList.Contains(view))
            {
                return;
            }

            if (!view.gameObject.activeSelf)
            {
                view.gameObject.SetActive(true);
            }

            viewList.Add(view);

            base.Add(view);
        }

        public override void Remove(CampItemView view)
        {
            // Removing a view not in viewList does nothing. Otherwise the view is deactivated,
            // dropped from viewList and then passed to the base group.
            if (!viewList.Contains(view))
            {
                return;
            }

            if (view.gameObject.activeSelf)
            {
                view.gameObject.SetActive(false);
            }

            viewList.Remove(view);

            base.Remove(view);
        }

        public override void Select(Build model)
        {
        }


        public void CheckActiveFlavor(){

            string flavor = LiveEventDispatcher.instance.CheckFlavor();
            // A null or empty flavor and "valentines" both restore the main decoration and the
            // normal base sprite, and hide both seasonal objects.
            if (string.IsNullOrEmpty(flavor) || flavor == "valentines"){
                
                if (!mainFlavor.activeSelf){
                    mainFlavor.SetActive(true);
                }
                if (campBackImage.sprite != normalCampBase){
                    campBackImage.sprite = normalCampBase;
                }
                if (halloweenFlavor.activeSelf){
                    halloweenFlavor.SetActive(false);
                }
                if (christmasFlavor.activeSelf){
                    christmasFlavor.SetActive(false);
                }
            }
            else
            {
                // Any other flavor hides the main decoration. A flavor not matched below shows no
                // replacement.
                if (mainFlavor.activeSelf){
                    mainFlavor.SetActive(false);
                }

                switch (flavor)
                {
                    case ("halloween"):

                        if (!halloweenFlavor.activeSelf)
                        {
                            halloweenFlavor.SetActive(true);
                        }

                        break;
                    case ("chr"):
                        // The winter base sprite is set only when the Christmas object is first
                        // switched on, not on later refreshes.
                        if (!christmasFlavor.activeSelf)
                        {
                            christmasFlavor.SetActive(true);
                            if (campBackImage.sprite != winterCampBase){
                                campBackImage.sprite = winterCampBase;
                            }
                        }
                        break;
                }
            }
        }

    }
}
