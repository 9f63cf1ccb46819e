/*
 * Shows the resource bar: one view per resource listed in Order, in that order, with a shop
 * button. Views are spawned from the "views" pool, and the gem resource uses its own prefab.
 * Locked resources are hidden, and the canvas is nudged down on screens with a notch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;

namespace DriftwoodIsland
{
    public class ResourceListView : BasicGroupView<DriftwoodIsland.Data.Resource, ResourceView>
    {
        [SerializeField] protected RectTransform shopButton;
        [SerializeField] protected string groupViewNameGems;


        /// <summary>
        /// Resource ids, in display order. It decides both which resources get a view
        /// (CreationChecker) and their sibling order (ProcessViews).
        /// </summary>
        public List<string> Order;

        [SerializeField] protected RectTransform canvasRectTransform;

        protected override void Awake()
        {
            // Filled before base.Awake so the list is set by the time the base class's setup runs.
            Order = new List<string>()
            {
                "resource_food",
                "resource_wood",
                "resource_stone",
                "resource_rope",
                "resource_metal",
                "resource_coal",
                "resource_gem",
            };
            ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
            // Applied once with the current settings, so the offset is right before any
            // screen-change event.
            OnScreenChanged(ScreenDetector.DeviceScreenSettings);
            base.Awake();
        }

        private void OnScreenChanged(DeviceScreenSettings screenSettings)
        {
            if (screenSettings.hasBang)
            {
                // On screens where hasBang is set, the canvas is moved up 7 units from its default
                // position.
                canvasRectTransform.anchoredPosition = new Vector2(0, 7);
            }
            else
            {
                canvasRectTransform.anchoredPosition = new Vector2(0, 0);
            }
        }

        protected override bool CreationChecker(DriftwoodIsland.Data.Resource model)
        {
            // Resources whose id is not in Order never get a view.
            return Order.Contains(model.Id);
        }

        protected override bool VisibiltyChecker(DriftwoodIsland.Data.Resource model)
        {
            return !model.IsLocked();
        }

        /// <summary>
        /// Selecting a resource does nothing in this bar.
        /// </summary>
        public override void Select(DriftwoodIsland.Data.Resource model)
        {
        }


        public ResourceView GetView(DriftwoodIsland.Data.Resource model)
        {
            // Refreshes first so a view exists for a newly relevant model before the lookup;
            // returns null if the model has none.
            Refresh();
            ResourceView result = null;
            modelToViewDictionary.TryGetValue(model, out result);
            if (result != null)
            {
                // Calls Delay(2.5F) on the view found for the model.
                result.Delay(2.5F);
            }
            return result;
        }

        protected override void ProcessViews()
        {
            base.ProcessViews();

            if (viewList == null || viewList.Count == 0)
            {
                return;
            }

            int offset = 0;

            // Views are sorted by their position in Order. An id missing from Order would get
            // IndexOf -1 and sort first.
            viewList = viewList.OrderBy(a => Order.IndexOf(a.Model.Id)).ToList();



            viewList.ForEach(item =>
            {
                if (item.Model.IsLocked() == item.gameObject.activeSelf)
                {
                    item.gameObject.SetActive(item.Model.IsLocked());
                }
                // offset is always 0, so each view's sibling index equals its position in the
                // sorted list.
                int siblingID = viewList.IndexOf(item) + offset;
                item.transform.SetSiblingIndex(siblingID);
            });
            // With seven views the shop button is moved to sibling index 6.
            shopButton.SetSiblingIndex((viewList.Count - 1));

        }

        public override void Add(DriftwoodIsland.Data.Resource model)
        {
            // A model that already has a view is ignored, so Add is idempotent per model.
            if (!modelToViewDictionary.ContainsKey(model))
            {
                // "resource_gem" is spawned from the groupViewNameGems prefab; every other
                // resource uses groupViewName.
                ResourceView item = PoolManager.Pools["views"]
                                        .Spawn((model.Id == "resource_gem")
                                            ? groupViewNameGems : groupViewName, containerTransform)
                                        .GetComponent<ResourceView>();
                // Spawned inactive, then given Init and its model, then registered.
                item.gameObject.SetActive(false);
                item.Init();
                item.Model = model;
                modelToViewDictionary.Add(model, item);
            }
        }

        public override void Add(ResourceView view)
        {
            base.Add(view);
        }

        public override void Remove(ResourceView view)
        {
            base.Remove(view);
        }

        public override void Refresh(ResourceView view)
        {
            base.Refresh(view);
        }

        public void OnClick()
        {
            // Opens the shop on the resource tab.
            Game.ShopView.Open(ShopItemType.Resource);
        }

        override public void UpdateTags()
        {
        }

    }
}
