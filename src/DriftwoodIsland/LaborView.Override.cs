/*
 * Draws a labor location card in the side list. It shows one person slot per workplace slot, a
 * production line, and an animation that plays while people are working. Clicking the card asks
 * Game.LaborView to refresh, select and focus it. Clicking an occupied person slot removes that
 * person through Work.Remove and then refreshes the whole labor view. Refresh builds the
 * production stat once, resizes the slot stats to model.Slots, fills them from the assignment, and
 * then updates the selection art and the animator. Clear resets the state that Refresh relies on.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class LaborView : SideLocationView<Labor>
    {
        [SerializeField]
        private Animator laborAnimator;

        private LaborProductionStatView laborProductionStatView;

        protected Button button;

        /// <summary>
        /// Animator speed: 1.5 normally and 3 while the bottle effect is active. It is recomputed
        /// on each Refresh.
        /// </summary>
        private float speed = 1.5f;

        protected override void Awake()
        {
            base.Awake();

            // The Button must be on the same object. Init and Clear use it without a null check.
            button = GetComponent<Button>();
        }

        public override void Init()
        {
            // Clearing first lets a repeated Init start from scratch: it drops the old button
            // listeners and forces the production stat to be rebuilt.
            Clear();

            base.Init();

            button.onClick.AddListener(SelectThis);

            if (laborAnimator != null)
            {
                laborAnimator.gameObject.SetActive(false);
            }
        }

        protected void SelectThis()
        {
            Game.LaborView.Refresh();
            Game.LaborView.Select(this);
            Game.LaborView.Focus(this);
        }

        public override void OnModelChange()
        {
            // All three images get the model's icon. This happens before base.OnModelChange, so
            // SideLocationView's native-size pass uses the new sprites.
            iconShadowActive.sprite = iconShadowNormal.sprite = icon.sprite =
                Collection.GetIcon(model.IconInfo.IconId, Collection.IconType.Id);
            nameTxt.text = string.Format("<nobr><i><b><sprite name=\"general_scrollbar_detail2\"></b></i> </nobr>{0}<nobr> <i><b><sprite name=\"general_scrollbar_detail2\"></b></i></nobr>", model.DescriptionInfo.Title);

            base.OnModelChange();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Refresh returns early while the object is inactive, so the card catches up when it
            // is enabled.
            Refresh();
        }

        public override void Refresh()
        {
            // Base visuals are updated first. A null, locked or inactive card stops right after
            // and keeps only those.
            base.Refresh();

            if (model == null)
            {
                return;
            }

            if (model.IsLocked())
            {
                return;
            }

            if (!gameObject.activeSelf)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // A null laborProductionStatView means the main stats are not built yet. Clear sets it
            // back to null so they are rebuilt.
            if (laborProductionStatView == null)
            {
                mainStats.Add<GainTitleStatView>();

                laborProductionStatView = mainStats.Add<LaborProductionStatView>();
                laborProductionStatView.Init();
                laborProductionStatView.ShowCurrent = true;
                laborProductionStatView.ShowMax = false;
                laborProductionStatView.ShowSign = true;

                mainStats.Add<SpacerStatView>();
            }

            var slots = model.Slots;

            // Removes extra slot views from the front. For example, with 5 views and 3 slots,
            // index 0 is removed twice.
            while (changableStats.Count > slots)
            {
                changableStats.Remove(0);
            }

            var size = changableStats.Count;

            // Reuses existing views by index and appends the rest. For example, with 2 views and 4
            // slots, indexes 0–1 are reused and 2–3 are added.
            for (var i = 0; i < slots; i++)
            {
                PersonSlotStatView statView = null;

                if (i >= size)
                {
                    statView = changableStats.Add<PersonSlotStatView>();
                }
                else if (i < size)
                {
                    statView = changableStats.Get<PersonSlotStatView>(i);
                }

                statView.UseTime = true;

                statView.ShowTime = Game.LaborView.ShowTime;

                // An occupied slot removes its person when clicked. An empty slot unhooks Remove,
                // so clicking it does nothing.
                if (model.Assignment.People != null && model.Assignment.People.Count > i)
                {
                    statView.Model = model.Assignment.People[i];
                    statView.onClick += Remove;
                }
                else
                {
                    statView.Model = null;
                    statView.onClick -= Remove;
                }
            }

            // Production is computed for Hourglass.ProjectedNow.
            laborProductionStatView.ItemModifier = model.Calculate(Hourglass.ProjectedNow);

            if (selected)
            {
                iconShadowActive.enabled = true;
                iconShadowNormal.enabled = false;

                if (!backSelected.gameObject.activeSelf)
                {
                    backSelected.gameObject.SetActive(true);
                }

                if (backNormal.gameObject.activeSelf)
                {
                    backNormal.gameObject.SetActive(false);
                }
            }
            else
            {
                iconShadowActive.enabled = false;
                iconShadowNormal.enabled = true;

                if (backSelected.gameObject.activeSelf)
                {
                    backSelected.gameObject.SetActive(false);
                }
                if (!backNormal.gameObject.activeSelf)
                {
                    backNormal.gameObject.SetActive(true);
                }
            }

            // The work animation runs only when the location is occupied and has at least one
            // assigned person.
            if (model.IsOccupied() && model.Assignment.People != null && model.Assignment.People.Count > 0)
            {
                if (!laborAnimator.gameObject.activeSelf)
                {
                    laborAnimator.gameObject.SetActive(true);
                }

                speed = Collection.World.BottleEffect.IsActive() ? 3f : 1.5f;

                // Speed is written only when it differs and the animator is active and enabled.
                if (laborAnimator.isActiveAndEnabled && !Mathf.Approximately(laborAnimator.speed, speed))
                {
                    laborAnimator.speed = speed;
                }
            }
            else
            {
                if (laborAnimator.gameObject.activeSelf)
                {
                    laborAnimator.gameObject.SetActive(false);
                }
            }
        }

        protected virtual void Remove(Person person)
        {
            // Unassigns the person, then refreshes the whole labor view so every card reflects the
            // change.
            Work.Remove(model, person);

            Game.LaborView.Refresh();
        }

        public override void Clear()
        {
            button.onClick.RemoveAllListeners();

            base.Clear();

            // Dropping the reference makes the next Refresh add the main stats again. The card
            // also returns to unselected.
            laborProductionStatView = null;

            selected = false;
        }
    }
}
