/*
 * Renders one labor entry as a horizontal handle. Refresh picks one of three paths by the labor's
 * type: resource production, bird cage or mech. Each path sizes the slot list to the model's slot
 * count and binds assigned people to slots. Clicking a filled slot unassigns that person and
 * refreshes the whole labor view. Each path also updates the people counter and reloads the icon.
 * Only the resource path builds production stat rows and runs the working animator, and only the
 * mech path keeps a confirm button for entering or exiting the mech.
 */
using System.Linq;
using DG.Tweening;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class LaborHandleView : HorizontalHandleView<Data.Labor>
    {
        /// <summary>
        /// Shown only while a resource labor has people assigned; the bird cage and mech paths
        /// always hide it.
        /// </summary>
        [SerializeField] private Animator laborAnimator;

        /// <summary>
        /// Stat rows are built lazily by RefreshResources, and a null value here is the signal to
        /// build them, so Clear nulls it to force a rebuild.
        /// </summary>
        protected LaborProductionStatView laborProductionStatView;
        protected GainTitleStatView gainTitleStatView;
        protected SpacerStatView spacerStatView;

        /// <summary>
        /// Animator playback speed picked in RefreshResources: 1.5 normally, 3 while the bottle
        /// effect is active.
        /// </summary>
        private float speed = 1.5f;

        /// <summary>
        /// Optional; every method that touches it returns early when it is null.
        /// </summary>
        [SerializeField] private TextMeshProUGUI handleTitle;

        /// <summary>
        /// Clear runs before base.Init so any cached production view reference is dropped. The
        /// title is parked at y 15 and hidden, and the animator stays hidden until a refresh
        /// decides otherwise.
        /// </summary>
        public override void Init()
        {
            Clear();
            base.Init();

            if (handleTitle != null)
            {
                handleTitle.rectTransform.anchoredPosition = new Vector2(0, 15);
                handleTitle.gameObject.SetActive(false);
            }

            laborAnimator.gameObject.SetActive(false);
        }

        public void ShowHandleTitle()
        {
            if (handleTitle == null) return;

            handleTitle.gameObject.SetActive(true);
            // Killing without completing keeps a pending hide tween's OnComplete from deactivating
            // the title after it has been shown again.
            handleTitle.rectTransform.DOKill();
            // Slides down to y -2 after a 0.7 second delay, overshooting slightly with OutBack.
            handleTitle.rectTransform.DOAnchorPosY(-2, 0.3f).SetDelay(0.7f).SetEase(Ease.OutBack);
        }

        public void HideHandleTitle()
        {
            if (handleTitle == null) return;

            handleTitle.rectTransform.DOKill();
            // The title stays active while it slides back up to y 15 and is deactivated only when
            // the tween finishes.
            handleTitle.rectTransform.DOAnchorPosY(15, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                handleTitle.gameObject.SetActive(false);
            });
        }

        private void RefreshResources()
        {
            // First call after Clear adds the rows in order: gain title, production, spacer; the
            // production view is set to show a signed current value without a maximum.
            if (laborProductionStatView == null)
            {
                gainTitleStatView = mainStats.Add<GainTitleStatView>();
                laborProductionStatView = mainStats.Add<LaborProductionStatView>();
                laborProductionStatView.Init();
                laborProductionStatView.ShowCurrent = true;
                laborProductionStatView.ShowMax = false;
                laborProductionStatView.ShowSign = true;
                spacerStatView = mainStats.Add<SpacerStatView>();
            }

            laborProductionStatView.gameObject.SetActive(true);
            gainTitleStatView.gameObject.SetActive(true);
            spacerStatView.gameObject.SetActive(true);
            // RefreshMech is the only path that adds a confirm button, so any one found here has
            // its listeners detached and is removed.
            var confirm = mainStats.Get<ConfirmStatView>();
            if (confirm != null)
            {
                confirm.button.onClick.RemoveAllListeners();
                mainStats.Remove(confirm);
            }

            var desiredCount = model.Slots;
            // Surplus slot views are removed from the front until the count matches Slots.
            while (changableStats.Count > desiredCount)
            {
                changableStats.Remove(0);
            }

            var currentCount = changableStats.Count;
            var useTimeName = Game.LaborView.ShowTime;
            // Indices below the existing count reuse views, and higher indices append new ones, so
            // the list ends with exactly Slots views.
            for (int i = 0; i < desiredCount; i += 1)
            {
                PersonSlotStatView statView = null;
                if (i >= currentCount)
                {
                    statView = changableStats.Add<PersonSlotStatView>();
                }
                else if (i < currentCount)
                {
                    statView = changableStats.Get<PersonSlotStatView>(i);
                }

                if (!statView.Interactable) statView.Interactable = true;
                statView.UseTime = true;
                statView.ShowTime = useTimeName;
                // Slot i is filled only if the assignment holds more than i people; filled slots
                // subscribe Remove so a click unassigns, and empty slots unsubscribe.
                if (model.Assignment.People != null && model.Assignment.People.Count > i)
                {
                    statView.OverrideText = null;
                    statView.Model = model.Assignment.People[i];
                    statView.onClick += Remove;
                }
                else
                {
                    statView.Model = null;
                    statView.onClick -= Remove;
                }
            }

            // The production figure comes from the model's calculation at the projected current
            // time.
            laborProductionStatView.ItemModifier = model.Calculate(Data.Hourglass.ProjectedNow);

            //Changing the animation speed according to bottle effect
            if (model.IsOccupied() && model.Assignment.People != null && model.Assignment.People.Count > 0)
            {
                if (!laborAnimator.gameObject.activeSelf)
                {
                    laborAnimator.gameObject.SetActive(true);
                }

                speed = Data.Collection.World.BottleEffect.IsActive() ? 3f : 1.5f;
                // Speed is written only when the animator is active and the value actually
                // differs.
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

            // oldCount is the count stored by the previous refresh. The punch plays only when that
            // was 0; for example, 0 to 2 punches, but 2 to 3 only updates the text.
            var oldCount = numOfPeople;
            if (model.IsOccupied())
            {
                if (model.Assignment.People != null)
                {
                    numOfPeople = model.Assignment.People.Count;
                    if (numOfPeople > 0)
                    {
                        peopleView.gameObject.SetActive(true);
                        peopleView.SetText(numOfPeople, PeopleStatType.Person);

                        if (oldCount == 0)
                        {
                            peopleView.transform.localScale = Vector3.one;
                            // Any running tween on the transform is killed and scale reset to 1,
                            // so the punch, a brief 40% shrink after 0.2 seconds, always starts
                            // from normal size.
                            if (DOTween.IsTweening(peopleView.transform))
                            {
                                DOTween.Kill(peopleView.transform);
                            }

                            peopleView.transform.localScale = Vector3.one;
                            peopleView.transform.DOPunchScale(new Vector3(-0.4f, -0.4f, -0.4f), 0.25f).SetDelay(0.2f);
                        }
                    }
                    else
                    {
                        peopleView.gameObject.SetActive(false);
                    }
                }
                else
                {
                    peopleView.gameObject.SetActive(false);
                }
            }
            else
            {
                peopleView.gameObject.SetActive(false);
            }

            // Icon and shadow share one sprite and are both resized to that sprite's native size.
            var iconShadowImage = iconShadow;
            var iconSprite = Data.Collection.GetIcon(model.IconInfo.IconId, Data.Collection.IconType.Id);
            icon.sprite = iconSprite;
            iconShadowImage.sprite = iconSprite;
            DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
            DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);
        }

        /// <summary>
        /// Same slot handling as the resource path, but with no production rows and no time
        /// display. The people counter uses the bird type, and the animator is hidden.
        /// </summary>
        private void RefreshBirdCage()
        {
            var desiredCount = model.Slots;

            var confirm = mainStats.Get<ConfirmStatView>();
            if (confirm != null)
            {
                confirm.button.onClick.RemoveAllListeners();
                mainStats.Remove(confirm);
            }

            while (changableStats.Count > desiredCount)
            {
                changableStats.Remove(0);
            }

            var currentCount = changableStats.Count;
            for (int i = 0; i < desiredCount; i += 1)
            {
                PersonSlotStatView statView = null;
                if (i >= currentCount)
                {
                    statView = changableStats.Add<PersonSlotStatView>();
                }
                else if (i < currentCount)
                {
                    statView = changableStats.Get<PersonSlotStatView>(i);
                }

                statView.OverrideText = null;
                statView.UseTime = false;
                if (model.Assignment.People != null && model.Assignment.People.Count > i)
                {
                    // Every filled slot shows the total against the limit; for example, 2 birds
                    // with a limit of 5 gives "2/5" on both filled slots.
                    statView.OverrideText = model.Assignment.People.Count + "/" + model.Limit;
                    statView.Model = model.Assignment.People[i];
                    statView.onClick += Remove;
                    statView.Interactable = true;
                }
                else
                {
                    statView.Model = null;
                    statView.onClick -= Remove;
                    statView.Interactable = true;
                }
            }

            var oldCount = numOfPeople;
            if (model.IsOccupied())
            {
                if (model.Assignment.People != null)
                {
                    numOfPeople = model.Assignment.People.Count;
                    if (numOfPeople > 0)
                    {
                        peopleView.gameObject.SetActive(true);
                        peopleView.SetText(numOfPeople, PeopleStatType.Bird);
                        peopleView.transform.localScale = Vector3.one;
                        if (oldCount == 0)
                        {
                            if (DOTween.IsTweening(peopleView.transform))
                            {
                                DOTween.Kill(peopleView.transform);
                            }

                            peopleView.transform.localScale = Vector3.one;
                            peopleView.transform.DOPunchScale(new Vector3(-0.4f, -0.4f, -0.4f), 0.25f).SetDelay(0.2f);
                        }
                    }
                    else
                    {
                        peopleView.gameObject.SetActive(false);
                    }
                }
                else
                {
                    peopleView.gameObject.SetActive(false);
                }
            }
            else
            {
                peopleView.gameObject.SetActive(false);
            }

            var iconShadowImage = iconShadow;
            var iconSprite = Data.Collection.GetIcon(model.IconInfo.IconId, Data.Collection.IconType.Id);
            icon.sprite = iconSprite;
            iconShadowImage.sprite = iconSprite;
            DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
            DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);

            if (laborAnimator.gameObject.activeSelf) laborAnimator.gameObject.SetActive(false);
        }

        private void RefreshMech()
        {
            // The mech id is the labor id with "labor_" removed; for example, "labor_mech_3" looks
            // up "mech_3". The result may be null, and later checks allow for that.
            var mech = Data.Collection.GetObject<Data.Mech>(model.Id.Replace("labor_", string.Empty));

            var desiredCount = model.Slots;
            while (changableStats.Count > desiredCount)
            {
                changableStats.Remove(0);
            }

            var currentCount = changableStats.Count;
            for (int i = 0; i < desiredCount; i += 1)
            {
                PersonSlotStatView statView = null;
                if (i >= currentCount)
                {
                    statView = changableStats.Add<PersonSlotStatView>();
                }
                else if (i < currentCount)
                {
                    statView = changableStats.Get<PersonSlotStatView>(i);
                }

                statView.OverrideText = null;
                statView.UseTime = false;
                if (model.Assignment.People != null && model.Assignment.People.Count > i)
                {
                    statView.OverrideText = null;
                    statView.Model = model.Assignment.People[i];
                    statView.onClick += Remove;

                    // A filled slot is clickable only if the mech exists, its crew count differs
                    // from Limit (or it has no crew list), and it is idle or healing. For example,
                    // with a limit of 3 and a crew of 3, filled slots are not clickable.
                    bool interactable = true;
                    interactable &= !ReferenceEquals(mech, null);
                    interactable &= !ReferenceEquals(mech, null) && (mech.Crew != null ? mech.Crew.Count != model.Limit : true);
                    interactable &= !ReferenceEquals(mech, null) && (!mech.IsBusy() || mech.IsHealing());

                    statView.Interactable = interactable;
                }
                else
                {
                    statView.Model = null;
                    statView.onClick -= Remove;
                    statView.Interactable = true;
                }
            }

            var oldCount = numOfPeople;
            if (model.IsOccupied())
            {
                if (model.Assignment.People != null)
                {
                    numOfPeople = model.Assignment.People.Count;
                    if (numOfPeople > 0)
                    {
                        peopleView.gameObject.SetActive(true);
                        peopleView.SetText(numOfPeople, PeopleStatType.Person);
                        peopleView.transform.localScale = Vector3.one;
                        if (oldCount == 0)
                        {
                            if (DOTween.IsTweening(peopleView.transform))
                            {
                                DOTween.Kill(peopleView.transform);
                            }

                            peopleView.transform.localScale = Vector3.one;
                            peopleView.transform.DOPunchScale(new Vector3(-0.4f, -0.4f, -0.4f), 0.25f).SetDelay(0.2f);
                        }
                    }
                    else
                    {
                        peopleView.gameObject.SetActive(false);
                    }
                }
                else
                {
                    peopleView.gameObject.SetActive(false);
                }
            }
            else
            {
                peopleView.gameObject.SetActive(false);
            }

            // Filled means the assignment holds exactly Limit people.
            bool filled = model.IsOccupied()
                && model.Assignment.People != null
                && model.Assignment.People.Count == model.Limit;
            // Entering needs a full assignment, a locked mech and an idle mech; exiting needs a
            // full assignment, an unlocked mech and an idle mech, so at most one holds.
            bool canEnter = filled && mech != null && mech.IsLocked() && !mech.IsBusy();
            bool canExit = filled && mech != null && !mech.IsLocked() && !mech.IsBusy ();

            var confirm = mainStats.Get<ConfirmStatView>();
            // A confirm view is made to exist first. The branches below then configure it as an
            // action, turn it into a disabled progress label, or remove it.
            if (confirm == null)
            {
                confirm = mainStats.Add<ConfirmStatView>();
            }

            if (canEnter || canExit)
            {
                // Listeners are cleared before the new action is added, so repeated refreshes
                // leave only one handler on the button.
                confirm.button.onClick.RemoveAllListeners();
                confirm.Interactable = true;
                if (canEnter)
                {
                    Debug.Log(mech.Id);
                    // Two specific mech ids use different localized labels from the other mechs.
                    if (mech.Id == "mech_8" || mech.Id == "mech_7")
                    {
                        confirm.SetText(Localization.Get(10379), false); 
                    }  else
                    {
                        confirm.SetText(Localization.Get(3901), false);
                    }    
                    confirm.button.onClick.AddListener(EnterMech);
                }
                else if (canExit)
                {
                    if (mech.Id == "mech_8" || mech.Id == "mech_7")
                    {
                        confirm.SetText(Localization.Get(4385), false);
                    } else
                    {
                        confirm.SetText(Localization.Get(6483), false);
                    }
                    confirm.button.onClick.AddListener(ExitMech);
                }
            }
            else if (mech != null && mech.IsLocked())
            {
                // A locked mech without a full crew shows a disabled button with progress; for
                // example, 1 person of limit 3 shows "1/3".
                if (confirm != null)
                {
                    confirm.button.onClick.RemoveAllListeners();
                    confirm.Interactable = false;

                    var desiredCount2 = model.Limit;
                    var currentCount2 = model.Assignment.People != null ? model.Assignment.People.Count : 0;
                    confirm.SetText(string.Format("{0}/{1}", currentCount2, desiredCount2), true);
                }
            }
            else if (confirm != null)
            {
                // Any other state, such as a missing mech or a busy one, drops the button.
                mainStats.Remove(confirm);
            }

            var iconShadowImage = iconShadow;
            var iconSprite = Data.Collection.GetIcon(model.IconInfo.IconId, Data.Collection.IconType.Id);
            icon.sprite = iconSprite;
            iconShadowImage.sprite = iconSprite;
            DisplayUtil.SetNativeSizeFromSprite(iconShadow, iconShadow.sprite);
            DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);

            if (laborAnimator.gameObject.activeSelf) laborAnimator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Cached stat references are cleared before the base handles the new model, so the
        /// resource rows are rebuilt for it.
        /// </summary>
        public override void OnModelChange()
        {
            Clear();
            base.OnModelChange();
        }

        /// <summary>
        /// A null or locked model only hides the people counter and leaves the slots untouched. A
        /// labor type outside the three handled cases does nothing.
        /// </summary>
        public override void Refresh()
        {
            if (model == null)
            {
                peopleView.gameObject.SetActive(false);
                return;
            }

            if (model.IsLocked())
            {
                peopleView.gameObject.SetActive(false);
                return;
            }

            switch (model.Type)
            {
                case Data.LaborType.Resources:
                    RefreshResources();
                    break;
                case Data.LaborType.Birdcage:
                    RefreshBirdCage();
                    break;
                case Data.LaborType.Mech:
                    RefreshMech();
                    break;
            }
        }

        private void EnterMech()
        {
            var mech = Data.Collection.GetObject<Data.Mech>(Model.Id.Replace("labor_", string.Empty));
            if (mech != null)
            {
                // The mech receives its own list built from the assigned people.
                mech.Enter(model.Assignment.People.ToList());
            }

            // The whole labor view is refreshed even when no mech was found.
            Game.LaborView.Refresh();
        }

        private void ExitMech()
        {
            var mech = Data.Collection.GetObject<Data.Mech>(Model.Id.Replace("labor_", string.Empty));
            if (mech != null)
            {
                mech.Exit();
            }

            Game.LaborView.Refresh();
        }

        /// <summary>
        /// Nulling first makes the next RefreshResources recreate the gain, production and spacer
        /// rows.
        /// </summary>
        public override void Clear()
        {
            laborProductionStatView = null;
            base.Clear();
        }

        /// <summary>
        /// Click handler for filled slots: unassigns the person from this labor, then refreshes the
        /// whole labor view.
        /// </summary>
        protected void Remove(Data.Person person)
        {
            Logic.Work.Remove(model, person);
            Game.LaborView.Refresh();
        }
    }
}
