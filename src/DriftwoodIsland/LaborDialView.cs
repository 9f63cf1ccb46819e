/*
 * Runs the labor dial: it spawns a pooled view for each unlocked labor, orders the views by labor
 * type and produced resource, and restores the selection. It sets the slide distances used by
 * HorizontalDialView's animations. ProcessModels registers unlocked labors with Work, and
 * ProcessViews sorts the views and writes their order into the sibling indices that the base
 * scroll arithmetic reads. Handle presses are ignored while other dials are open or the tutorial
 * forbids "labor". Tick refreshes the handle so its people count stays current.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class LaborDialView : HorizontalDialView<Labor, LaborView>
    {
        [SerializeField]
        protected LaborHandleView handleView;
        
        protected BasicTagManager<LaborView> tagManager = new BasicTagManager<LaborView>();

        protected BasicTagManager<LaborView> handleTagManager = new BasicTagManager<LaborView>();
        
        public List<LaborType> Order;
        
        /// <summary>
        /// Alternates with the projected clock. Seconds 0, 2–3, 6–7… give true, and 1, 4–5, 8–9…
        /// give false.
        /// </summary>
        public bool ShowTime
        {
            get
            {
                int second = Hourglass.ProjectedNow.Second;

                return second == 0 || (second / 2) % 2 != 0;
            }
        }
        
        public override void Init()
        {
            base.Init();
            
            // The base negates these values. The handle rests at x 2, opens to x 8 and hides at x
            // 100, and the camera moves to x 130 when the dial opens.
            handleStartDistance = -2f;
            handleEndDistance = -8f;
            handleHiddenDistance = -100f;
            
            dialStartDistance = 0f;
            dialEndDistance = -130f;
            dialHiddenDistance = -130f;
        }

        private void OnBackButtonClick()
        {
            if (IsOpen)
            {
                Close();
            }
        }

        protected override bool VisibiltyChecker(Labor model)
        {
            return !model.IsLocked();
        }
        
        /// <summary>
        /// The base result holds only for unlocked labors. A locked labor never gets a view.
        /// </summary>
        protected override bool CreationChecker(Labor model)
        {
            bool visibility = base.CreationChecker(model);
            
            visibility = model.IsLocked() ? false : visibility;
            
            return visibility;
        }

        protected override void ProcessModels()
        {
            base.ProcessModels();

            // Unlocked labors are added to Work's permanent set and locked ones are removed, so
            // that set follows lock state each time models are processed.
            for (int i = 0; i < models.Count; i++)
            {
                if (models[i].IsLocked())
                {
                    Work.RemovePermanent(models[i]);
                }
                else
                {
                    Work.AddPermanent(models[i]);
                }
            }
        }

        protected override void ProcessViews()
        {
            // Does not call the base, so the sibling-index sort in HorizontalDialView is replaced
            // by the ordering below.
            if (viewList == null || viewList.Count == 0)
            {
                return;
            }

            int startIndex = 4; //Sibling index of the first view in the scroll view

            // Key = type position in Order × 1000 + the produced item's position in the resource
            // order. Example: a Character labor making the item at resource index 5 gets 1005, and
            // a Bird with no production gets 0. A type missing from Order gets -1000 and sorts
            // first.
            viewList = viewList.OrderBy(i => Order.IndexOf(i.Model.Type) * 1000 + (i.Model.HasProduction() ? Game.ResourcesView.Order.IndexOf(i.Model.ItemModifier.Item.Id) : 0)).ToList();
            
            for (int i = 0; i < viewList.Count; i++)
            {
                LaborView currentView = viewList[i];

                if (currentView.Model.HasProduction() && currentView.Model.ItemModifier.Item.IsLocked())
                {
                    // Showing a labor unlocks the item it produces.
                    currentView.Model.ItemModifier.Item.Unlock();
                }
                
                // Writing sibling indices in sorted order makes the layout, and the later
                // index-based position walk, match viewList.
                currentView.transform.SetSiblingIndex(i + startIndex);
            }
        }

        /// <summary>
        /// Spawns at most one view per model, using a prefab chosen by labor type. Bird and Mech
        /// prefabs carry subclasses of LaborView. A type outside the three cases spawns nothing and
        /// is not registered.
        /// </summary>
        public override void Add(Labor model)
        {
            //Check if view has been spawned, if not spawn it

            if (!modelToViewDictionary.ContainsKey(model))
            {
                LaborView view = null;

                switch (model.Type)
                {
                    case LaborType.Character:
                        view = PoolManager.Pools["views"].Spawn("LaborView", containerTransform).GetComponent<LaborView>();
                        
                        break;
                    case LaborType.Bird:
                        view = PoolManager.Pools["views"].Spawn("BirdCageView", containerTransform).GetComponent<BirdCageView>();
                        
                        break;
                    case LaborType.Mech:
                        view = PoolManager.Pools["views"].Spawn("MechAssemblyView", containerTransform).GetComponent<MechAssemblyView>();
                        
                        break;
                }

                if (view == null)
                {
                    return;
                }

                view.gameObject.SetActive(true);

                view.Init();

                view.Model = model;

                modelToViewDictionary.Add(model, view);
            }
        }

        /// <summary>
        /// Clears the view before it goes back to the pool and drops the mapping. Models that have
        /// no view are ignored.
        /// </summary>
        public override void Remove(Labor model)
        {
            LaborView view = null;

            if (modelToViewDictionary.TryGetValue(model, out view))
            {
                view.Clear();

                PoolManager.Pools["views"].Despawn(view.transform);

                modelToViewDictionary.Remove(model);
            }
        }

        /// <summary>
        /// These fields are set before base.Awake runs. Order fixes the type grouping used when
        /// views are sorted: Bird, then Character, then Mech.
        /// </summary>
        protected override void Awake()
        {
            zt = handleView;
            
            dialView = this;

            scrollRect = scrollTransform.GetComponent<ScrollRect>();
            
            Order = new List<LaborType> { LaborType.Bird, LaborType.Character, LaborType.Mech };
            
            base.Awake();
        }

        protected override void OnHandleDown(PointerEventData data)
        {
            // Handle presses do nothing while the forage, explore or build dial is open, or while
            // the tutorial does not allow "labor".
            if (Game.ForageView.IsOpen || Game.ExploreView.IsOpen || Game.BuildView.IsOpen)
            {
                return;
            }

            if (!Game.Instance.TutorialCanOpen("labor"))
            {
                return;
            }
            
            base.OnHandleDown(data);
        }

        protected override void AutoSelect()
        {
            base.AutoSelect();
            
            // If the restored selection has no assignment, the first view in sorted order is
            // selected and focused instead.
            if (CurrentView != null && CurrentView.Model.Assignment == null && viewList.Count > 0)
            {
                Select(viewList[0].Model);
                Focus(viewList[0]);
            }
        }

        protected override void Tick()
        {
            base.Tick();

            // The handle's people count is refreshed every tick, but only while the handle has a
            // model.
            if (handleView.Model != null)
            {
                handleView.Refresh();
            }
        }

        public override void Select(LaborView view)
        {
            base.Select(view);
        }

        public override void Select(Labor model)
        {
            base.Select(model);
        }

        public override IEnumerator SelectDelay(Labor model)
        {
            return base.SelectDelay(model);
        }

        public override void Refresh()
        {
            base.Refresh();
        }
        
        protected override IEnumerator OpenDialStart()
        {
            return base.OpenDialStart();
        }

        protected override IEnumerator CloseDialEnd()
        {
            return base.CloseDialEnd();
        }
    }
}
