/*
 * A horizontal handle view for one exploration model that picks its layout from the model's
 * content and the active event. There is a fight layout when the model yields an enemy, a garden
 * layout, an ordinary search or discover layout, and the hunt and pirate variants driven by
 * manager state. Init builds the stat views once and subscribes to the hunt and pirate
 * state-change events. Refresh writes the name and sprites, then routes to SetState or SetDefault.
 * Update toggles the rush button and feeds the timer. OnRush and RushEnded pair up around the
 * timer's RushEnd event to run the rush particles and to refresh when a rush finishes.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class ExploreHandleView : HorizontalHandleView<Explore>
    {
        // STANDARD
        [Header("View")]
        [SerializeField] private LocationPartsView partsView;
        [SerializeField] private HuntScoreView huntScoreView;
        [SerializeField]
        private RectTransform nameView;
        [SerializeField]
        private TextMeshProUGUI nameText;
        /// <summary>
        /// Public field that is also exposed through the DisplayName property. Nothing else in this
        /// class reads it.
        /// </summary>
        public bool displayName = false;

        /// <summary>
        /// These stat views are created lazily in Init and reused on every later Init call.
        /// </summary>
        private AmountStatView amountView;
        protected TimeStatView timeStatView;
        protected ItemAmountStatView itemAmountView;
        private CostTitleStatView title;
        private RushStatView extraRushView;

        // ICON DISPLAY
        [Header("Icon Display")]
        [SerializeField]
        private RectTransform animationTarget;
        [SerializeField]
        private Image storyImage;
        [SerializeField]
        private RawImage thumbImage;
        [SerializeField]
        private Image thumbBackground;
        [SerializeField]
        private Image storyBackground;

        /// <summary>
        /// Cached from the model. They are looked up only when the model has at least one story and
        /// are reset to null otherwise.
        /// </summary>
        private Enemy enemy = null;
        private Garden garden = null;
        private int numOfStories = 0;

        [SerializeField] private TextMeshProUGUI handleTitle;
        [SerializeField] private TextMeshProUGUI subTitle;

        /// <summary>
        /// The rush system's emission is switched on for the length of a rush. The end system plays
        /// once when the rush finishes.
        /// </summary>
        [SerializeField] private ParticleSystem rushParticleSystem;
        [SerializeField] private ParticleSystem rushEndParticleSystem;

        public override RectTransform AnimationTarget
        {
            get
            {
                return animationTarget;
            }
        }

        /// <summary>
        /// Safe to call more than once: each view is created only when its field is null, but every
        /// view's Init runs on every call.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (amountView == null)
            {
                amountView = mainStats.Add<AmountStatView>();
                amountView.Init();
                amountView.ComplexColor = Game.ExploreView.ComplexColor;
                amountView.CanAnimate = true;
                amountView.ShowCurrent = true;
                amountView.ShowMax = true;
                amountView.ShowSign = false;
                amountView.useDoneWhenFull = true;
            }

            if (timeStatView == null)
            {
                timeStatView = mainStats.Add<TimeStatView>();
                timeStatView.ComplexColor = Game.ExploreView.ComplexColor;
            }

            if (title == null)
            {
                title = mainStats.Add<CostTitleStatView>();
            }

            if (itemAmountView == null)
            {
                itemAmountView = mainStats.Add<ItemAmountStatView>();
                itemAmountView.Type = ChangeType.Cost;
                itemAmountView.ShowCurrent = true;
                itemAmountView.ShowMax = false;
                itemAmountView.ShowSign = true;
                itemAmountView.gameObject.SetActive(false);
            }

            if (rushButton == null)
            {
                rushButton = mainStats.Add<RushStatView>();
                rushButton.Init();
            }

            if (extraRushView == null)
            {
                extraRushView = mainStats.Add<RushStatView>();
                extraRushView.Init();
            }

            amountView.Init();
            timeStatView.Init();
            itemAmountView.Init();
            rushButton.Init();
            extraRushView.Init();

            // Only the extra rush view is switched to the Jump type. The main rush button keeps
            // its default type.
            extraRushView.rushType = RushType.Jump;

            // The title is parked at y = 15 and hidden. ShowHandleTitle slides it down to -2 from
            // there.
            if (handleTitle != null)
            {
                handleTitle.rectTransform.anchoredPosition = new Vector2(0f, 15f);
                handleTitle.gameObject.SetActive(false);
            }

            // The listener is removed before it is added so that repeated Init calls never
            // register SetState twice. Each event picks the SetState overload that matches its
            // state type.
            HuntManager.onStateChange.RemoveListener(SetState);
            HuntManager.onStateChange.AddListener(SetState);

            PirateManager.onStateChange.RemoveListener(SetState);
            PirateManager.onStateChange.AddListener(SetState);
        }

        public void ShowHandleTitle()
        {
            if (handleTitle == null)
            {
                return;
            }
            // The object is activated before DOKill. DOKill cancels a hide tween that is still
            // running without completing it, so that tween's OnComplete cannot deactivate the
            // title again.
            handleTitle.gameObject.SetActive(true);
            handleTitle.rectTransform.DOKill();
            // The title waits 0.7 s, then takes 0.3 s to drop to y = -2 with an overshooting ease.
            handleTitle.rectTransform.DOAnchorPosY(-2f, 0.3f).SetDelay(0.7f).SetEase(Ease.OutBack);
        }

        public void HideHandleTitle()
        {
            if (handleTitle == null)
            {
                return;
            }
            handleTitle.rectTransform.DOKill();
            // The object is deactivated only once the slide back up finishes. A ShowHandleTitle
            // call made during the slide kills this tween, and its OnComplete never runs.
            handleTitle.rectTransform.DOAnchorPosY(15f, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
            {
                handleTitle.gameObject.SetActive(false);
            });
        }

        public bool DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        public override void OnModelChange()
        {
            // When the model is null, enemy, garden and numOfStories keep their previous values.
            if (model != null)
            {
                numOfStories = model.Stories != null ? model.Stories.Count : 0;
                if (numOfStories > 0)
                {
                    enemy = model.GetEnemy();
                    garden = model.GetGarden();
                }
                else
                {
                    enemy = null;
                    garden = null;
                }
            }

            if (timeStatView != null)
            {
                timeStatView.ResetTickTime();
                // A rush still running from the previous model is finished here, so its RushEnd
                // subscription and its particles are cleared.
                if (timeStatView.Rushing)
                {
                    RushEnded();
                }
            }

            base.OnModelChange();
        }

        /// <summary>
        /// No null check is made, so Init must have created timeStatView before this is called.
        /// </summary>
        public void ForceTimerTickReset()
        {
            timeStatView.ResetTickTime();
        }

        public override void Refresh()
        {
            if (model == null)
            {
                return;
            }

            // The "as" casts give null for other model types, and the branch below depends on
            // that.
            var huntModel = model as HuntExplore;
            var pirateModel = model as PirateExplore;
            // The upper-cased title, or an empty string when there is no description or no title.
            var name = (model.DescriptionInfo != null && model.DescriptionInfo.Title != null) ? model.DescriptionInfo.Title.ToUpper() : string.Empty;

            nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", name);

            amountView.useDoneWhenFull = true;
            amountView.FullSprite = Game.ExploreView.FullSprite;
            amountView.DifSprite = Game.ExploreView.DifSprite;
            amountView.IconSprite = Game.ExploreView.IconSprite;

            timeStatView.FullSprite = Game.ExploreView.FullSprite;
            // The amount view is moved to the front after the timer, so the order starts with
            // amount and then time.
            timeStatView.transform.SetAsFirstSibling();

            amountView.transform.SetAsFirstSibling();

            // A hunt model uses hunt state only while a HuntManager instance exists, and the same
            // holds for pirates. Without a manager, either kind falls through to the default
            // layout.
            if (HuntManager.instance != null && huntModel != null)
            {
                SetState(HuntManager.GetState());
            }
            else if (PirateManager.instance != null && pirateModel != null)
            {
                SetState(PirateManager.GetState());
            }
            else
            {
                SetDefault();
            }

            base.Refresh();
        }

        /// <summary>
        /// Picks one of three layouts. The enemy layout wins over the garden layout, and the plain
        /// explore layout is used when the model has neither.
        /// </summary>
        void SetDefault()
        {
            extraRushView.gameObject.SetActive(false);
            subTitle.gameObject.SetActive(false);

            huntScoreView.Tier = 0;

            var hasFight = false;
            var hasGarden = false;
            // Counts as searching only when the model is in search mode and still has parts
            // available.
            var isSearching = model.IsSearch() && model.HasAvailableParts();

            // The caches are computed again here, so the layout is right even if OnModelChange has
            // not run for the current model.
            numOfStories = model.Stories != null ? model.Stories.Count : 0;
            if (numOfStories > 0)
            {
                enemy = model.GetEnemy();
                garden = model.GetGarden();
            }
            else
            {
                enemy = null;
                garden = null;
            }

            hasGarden = garden != null;
            hasFight = enemy != null;

            if (hasFight)
            {
                // The dynamic stats are cleared first so that repeated refreshes do not stack
                // duplicate energy and skill views.
                changableStats.Clear();

                title.gameObject.SetActive(false);
                itemAmountView.gameObject.SetActive(false);
                timeStatView.gameObject.SetActive(false);
                amountView.gameObject.SetActive(false);

                partsView.Parts = null;

                ChangeIcon(Collection.GetIcon<Person>(enemy.person, Collection.IconType.Id));

                EnergyView energyView = changableStats.Add<EnergyView>();
                energyView.SetEnergy(enemy.energy, true);
                energyView.transform.SetAsLastSibling();

                SkillView diceRollView = changableStats.Add<SkillView>();
                // The ratio of the enemy's current skill to its maximum.
                diceRollView.RelativeSkill = enemy.skill.Current / enemy.skill.Max;
                diceRollView.Skill = enemy.skill;
                diceRollView.transform.SetAsLastSibling();

                handleTitle.text = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get(128));

            }
            else if (hasGarden)
            {
                changableStats.Clear();

                title.gameObject.SetActive(false);
                itemAmountView.gameObject.SetActive(false);
                timeStatView.gameObject.SetActive(false);
                amountView.gameObject.SetActive(false);

                partsView.Parts = null;

                ChangeIcon(Collection.GetIcon<string>("snowman_garden_icon", Collection.IconType.Id));

                handleTitle.text = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get(3983));
            }
            else
            {
                changableStats.Clear();

                // Called without a sprite, so the thumbnail images are shown instead of the story
                // image.
                ChangeIcon();

                timeStatView.gameObject.SetActive(true);
                amountView.gameObject.SetActive(true);

                // The parts list and the search amount appear only when searching in a world that
                // uses parts. Otherwise the discover amount is shown, with a preview that adds the
                // explore skill of the people assigned to the current model.
                if (isSearching && Collection.World.UseParts)
                {
                    partsView.Parts = model.Search.Parts;
                    amountView.Amount = model.Search.Amount;
                }
                else
                {
                    amountView.Amount = model.Discover.Amount;
                    amountView.SetFutureAmount(GetCurrentModelAssignmentBonus());
                    partsView.Parts = null;
                }

                itemAmountView.Type = ChangeType.Cost;

                // Only the first cost entry is shown. With no cost, itemAmountView keeps whatever
                // amount it showed last.
                if (model.Cost != null && model.Cost.Count > 0)
                {
                    itemAmountView.ItemAmount = model.Cost[0];
                }

                // Once the model is paid, the cost view is hidden. While it is unpaid, the view is
                // hidden only for a search in a world without parts and shown in every other case.
                var wantsCostView = true;
                if (!model.IsPayed())
                {
                    if (model.IsDiscover() || (model.IsSearch() && Collection.World.UseParts))
                    {
                        wantsCostView = true;
                    }
                    else if (model.IsSearch() && !Collection.World.UseParts)
                    {
                        wantsCostView = false;
                    }
                }
                else
                {
                    if (model.IsPayed() || (model.IsSearch() && !Collection.World.UseParts))
                    {
                        wantsCostView = false;
                    }
                }

                if (wantsCostView)
                {
                    // The title and the cost amount are always toggled together, and only when at
                    // least one of them differs from the wanted state.
                    if (!itemAmountView.gameObject.activeSelf || !title.gameObject.activeSelf)
                    {
                        title.gameObject.SetActive(true);
                        itemAmountView.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (itemAmountView.gameObject.activeSelf || title.gameObject.activeSelf)
                    {
                        title.gameObject.SetActive(false);
                        itemAmountView.gameObject.SetActive(false);
                    }
                }
                itemAmountView.transform.SetAsLastSibling();

                handleTitle.text = string.Format("<i><b><sprite name=exT></b></i><space=3>{0}", Localization.Get(139));
            }

            // In every layout the rush controls are moved to the end, with the extra rush view
            // placed last.
            if (rushButton)
            {
                rushButton.transform.SetAsLastSibling();
            }
            if (extraRushView)
            {
                extraRushView.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Sums the current EXPLORE skill of everyone assigned to Game.ExploreView.CurrentModel,
        /// which can be a different model from this handle's. Two people at 2 and 3 give 5. The
        /// result is 0 when there is no current model, no assignment or no people.
        /// </summary>
        private float GetCurrentModelAssignmentBonus()
        {
            var modifier = 0.0f;

            if (Game.ExploreView.CurrentModel == null)
            {
                return modifier;
            }

            if (Game.ExploreView.CurrentModel.Assignment == null)
            {
                return modifier;
            }

            if (Game.ExploreView.CurrentModel.Assignment != null && Game.ExploreView.CurrentModel.Assignment.People != null)
            {
                foreach (var person in Game.ExploreView.CurrentModel.Assignment.People)
                {
                    var searchSkill = person.FindSkill(SkillType.EXPLORE);
                    if (searchSkill != null)
                    {
                        modifier += searchSkill.Current;
                    }
                }
            }


            return modifier;
        }

        /// <summary>
        /// Called from Refresh and from the PirateManager event. Models that are not pirate models
        /// are left alone.
        /// </summary>
        private void SetState(PirateState state)
        {
            if (!(model is PirateExplore))
            {
                return;
            }

            // Without settings or data, this hides the timer and amount, writes the plain name and
            // stops there. The icon and the cost views are left as they were.
            if (state.Settings == null || state.Data == null)
            {
                timeStatView.gameObject.SetActive(false);
                amountView.gameObject.SetActive(false);
                var name = (model.DescriptionInfo != null && model.DescriptionInfo.Title != null) ? model.DescriptionInfo.Title.ToUpper() : string.Empty;
                nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", name);
                if (rushButton)
                {
                    rushButton.transform.SetAsLastSibling();
                }
                return;
            }

            if (model is PirateExplore)
            {
                enemy = model.GetEnemy();
                amountView.gameObject.SetActive(false);
                extraRushView.gameObject.SetActive(false);
                huntScoreView.Tier = 0;

                var challengeIndex = string.Empty;
                // Before the intro has been seen, or at challenge index 3, the label is a
                // localized word. Any other index is shown one-based, so index 1 becomes "2".
                if (state.Data.seenIntro)
                {
                    switch (state.Data.challengeIndex)
                    {
                        case 3:
                            {
                                challengeIndex = Localization.Get(683).ToUpper();
                                break;
                            }
                        default:
                            {
                                challengeIndex = (state.Data.challengeIndex + 1).ToString();
                                break;
                            }
                    }
                }
                else
                {
                    challengeIndex = Localization.Get(683).ToUpper();
                }

                var name = (model.DescriptionInfo != null && model.DescriptionInfo.Title != null) ? model.DescriptionInfo.Title.ToUpper() : string.Empty;

                // Same decorated name as Refresh, followed by " - " and the challenge label.
                nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0} - {1}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", name, challengeIndex);

                // With no enemy, this shows the ships icon, the timer and the cost view, using the
                // same paid and unpaid rules as SetDefault. The amount view stays hidden because
                // it was hidden above.
                if (enemy == null)
                {
                    var iconId = "foraging_ships";
                    changableStats.Clear();
                    ChangeIcon(Collection.GetIcon<string>(iconId, Collection.IconType.Id));

                    timeStatView.gameObject.SetActive(true);

                    partsView.Parts = null;

                    itemAmountView.Type = ChangeType.Cost;

                    if (model.Cost != null && model.Cost.Count > 0)
                    {
                        itemAmountView.ItemAmount = model.Cost[0];
                    }

                    var wantsCostView = true;
                    if (!model.IsPayed())
                    {
                        if (model.IsDiscover() || (model.IsSearch() && Collection.World.UseParts))
                        {
                            wantsCostView = true;
                        }
                        else if (model.IsSearch() && !Collection.World.UseParts)
                        {
                            wantsCostView = false;
                        }
                    }
                    else
                    {
                        if (model.IsPayed() || (model.IsSearch() && !Collection.World.UseParts))
                        {
                            wantsCostView = false;
                        }
                    }

                    if (wantsCostView)
                    {
                        if (!itemAmountView.gameObject.activeSelf || !title.gameObject.activeSelf)
                        {
                            title.gameObject.SetActive(true);
                            itemAmountView.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (itemAmountView.gameObject.activeSelf || title.gameObject.activeSelf)
                        {
                            title.gameObject.SetActive(false);
                            itemAmountView.gameObject.SetActive(false);
                        }
                    }
                    itemAmountView.transform.SetAsLastSibling();

                    handleTitle.text = string.Format("<i><b><sprite name=exT></b></i><space=3>{0}", Localization.Get(139));
                }
                else
                {
                    // With an enemy, this is the fight layout from SetDefault: energy and skill
                    // views replace the timer and the cost.
                    changableStats.Clear();

                    title.gameObject.SetActive(false);
                    itemAmountView.gameObject.SetActive(false);
                    timeStatView.gameObject.SetActive(false);

                    partsView.Parts = null;

                    ChangeIcon(Collection.GetIcon<Person>(enemy.person, Collection.IconType.Id));

                    EnergyView energyView = changableStats.Add<EnergyView>();
                    energyView.SetEnergy(enemy.energy, true);
                    energyView.transform.SetAsLastSibling();

                    SkillView diceRollView = changableStats.Add<SkillView>();
                    diceRollView.RelativeSkill = enemy.skill.Current / enemy.skill.Max;
                    diceRollView.Skill = enemy.skill;
                    diceRollView.transform.SetAsLastSibling();

                    handleTitle.text = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get(128));
                }

                if (rushButton)
                {
                    rushButton.transform.SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Previews the gain from the hovered person while the amount view is active. The preview
        /// is the assignment bonus plus the hovered person's EXPLORE skill, so 5 plus 2 gives 7. A
        /// null person, or one without the skill, adds 0 and turns the flicker off.
        /// </summary>
        public override void OnPersonCardHover(Person p)
        {
            if (amountView == null || !amountView.IsActive())
            {
                return;
            }

            float modifier = 0.0f;

            if (p != null)
            {
                var searchSkill = p.FindSkill(SkillType.EXPLORE);
                if (searchSkill != null)
                {
                    modifier = searchSkill.Current;
                }
            }

            amountView.SetFlickering(modifier != 0f);
            amountView.SetFutureAmount(GetCurrentModelAssignmentBonus() + modifier);
        }

        protected override void OnRush(ItemModifier itemModifier)
        {
            // RushEnded is subscribed before the timer starts, so it receives the end of this
            // rush. RushEnded unsubscribes itself.
            timeStatView.RushEnd += (RushEnded);
            timeStatView.Rush();
            var emission = rushParticleSystem.emission;
            emission.enabled = true;
            rushParticleSystem.Play();
            base.OnRush(itemModifier);
        }

        protected void RushEnded()
        {
            // Unsubscribing keeps each rush to one callback. This method also runs from
            // OnModelChange when the model changes during a rush.
            timeStatView.RushEnd -= (RushEnded);
            var emission = rushParticleSystem.emission;
            emission.enabled = false;
            rushEndParticleSystem.Play();
            // The layout is refreshed so that it shows the model after the rush.
            Refresh();
        }

        public override bool IsRushing()
        {
            return timeStatView.Rushing;
        }

        /// <summary>
        /// The settings and data check comes before the model type check. Only a hunt model that
        /// yields an enemy changes the layout, and any other case returns without touching it.
        /// </summary>
        void SetState(HuntState state)
        {
            if (state.Settings == null || state.Data == null)
            {
                return;
            }

            if (model is HuntExplore)
            {
                enemy = model.GetEnemy();

                if (enemy == null)
                {
                    return;
                }

                subTitle.gameObject.SetActive(false);
                extraRushView.gameObject.SetActive(true);
                extraRushView.Refresh();

                changableStats.Clear();

                title.gameObject.SetActive(false);
                itemAmountView.gameObject.SetActive(false);
                timeStatView.gameObject.SetActive(true);
                amountView.gameObject.SetActive(false);

                partsView.Parts = null;

                if (state.Data != null)
                {
                    huntScoreView.Tier = state.Data.Tier;
                }

                var titleText = string.Format("<i><b><sprite name=fiT></b></i><space=3>{0}", Localization.Get(128));
                handleTitle.text = titleText;

                // In the Active state this shows the enemy's energy, skill, name and icon, hides
                // the extra rush view and turns its actions into no-ops. Every other state hides
                // the enemy behind "???" and a shield icon and offers the extra rush for gems.
                switch (state.Type)
                {
                    case HuntStateType.Active:
                        {
                            EnergyView energyView = changableStats.Add<EnergyView>();
                            energyView.SetEnergy(enemy.energy, true);

                            SkillView diceRollView = changableStats.Add<SkillView>();
                            diceRollView.RelativeSkill = enemy.skill.Current / enemy.skill.Max;
                            diceRollView.Skill = enemy.skill;

                            timeStatView.transform.SetAsLastSibling();

                            nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", enemy.person.DescriptionInfo.Title.ToUpper());

                            ChangeIcon(Collection.GetIcon<Person>(enemy.person, Collection.IconType.Id));
                            extraRushView.transform.SetAsLastSibling();

                            if (extraRushView.shown)
                            {
                                extraRushView.Hide();
                            }
                            extraRushView.Calculate = () =>
                            {
                                return null;
                            };
                            extraRushView.Rush = (mod) =>
                            {

                            };
                            break;
                        }
                    default:
                        {
                            nameText.text = string.Format("<i><b><sprite name=general_scrollbar_detail2></i></b><space=4>{0}<space=4><i><b><sprite name=general_scrollbar_detail2></i></b>", "???");
                            ChangeIcon(Collection.GetIcon<string>("hunt_map_shield_ui", Collection.IconType.Id));

                            extraRushView.Calculate = () =>
                            {
                                var mod = new ItemModifier();
                                mod.Item = Collection.GetObject<Resource>("resource_gem");
                                // The cost is stored as a negative Current, so a rushCost of 10
                                // gives -10. Rush then applies the change to the item as a Cost
                                // and calls HuntManager.RushFull. The lambdas capture this call's
                                // state until SetState runs again.
                                mod.Current = -state.Settings.rushCost;
                                return mod;
                            };
                            extraRushView.Rush = (mod) =>
                            {
                                mod.Item.Change(mod.Add(), ResourceChangeType.Cost, "Hunt", "Hunt Rush");
                                HuntManager.RushFull(mod);
                            };
                            if (!extraRushView.shown)
                            {
                                extraRushView.Show();
                            }
                            break;
                        }
                }

                // Hunt timers take their time from the hunt state. Update returns early for hunt
                // models, so it does not overwrite this value.
                timeStatView.SetTime(state.TimeRemaining, state.TimeTotal, false);
            }
        }

        protected override void Update()
        {
            if (model == null || rushButton == null)
            {
                return;
            }

            // The rush button is shown only for a model without stories that is busy working. It
            // is hidden whenever the model has stories.
            if (!model.HasStories())
            {
                if (model.IsBusyWorking())
                {
                    if (!rushButton.shown)
                    {
                        rushButton.Show();
                    }
                }
                else
                {
                    if (rushButton.shown)
                    {
                        rushButton.Hide();
                    }
                }
            }
            else
            {
                if (rushButton.shown)
                {
                    rushButton.Hide();
                }
            }

            if (timeStatView != null)
            {
                // Hunt models return here because their timer is set by SetState(HuntState).
                if (model is HuntExplore)
                {
                    return;
                }

                // True when either steam engine boost is active. The flag is passed with the
                // projected countdown and duration.
                var isActive = Collection.World.SteamEngineGems.IsActive() || Collection.World.SteamEngineAds.IsActive();

                timeStatView.SetTime(model.ProjectedCountdown(), model.ProjectedDuration(), isActive);
            }
        }

        /// <summary>
        /// With a sprite, the story image and its background are shown and the thumbnail pair is
        /// hidden. With null, it is the other way round. Each SetActive call runs only when the
        /// state actually changes.
        /// </summary>
        private void ChangeIcon(Sprite sprite = null)
        {
            if (sprite != null)
            {
                storyImage.sprite = sprite;
                if (!storyImage.gameObject.activeSelf)
                {
                    storyImage.gameObject.SetActive(true);
                }
                if (!storyBackground.gameObject.activeSelf)
                {
                    storyBackground.gameObject.SetActive(true);
                }
                if (thumbImage.gameObject.activeSelf)
                {
                    thumbImage.gameObject.SetActive(false);
                }
                if (thumbBackground.gameObject.activeSelf)
                {
                    thumbBackground.gameObject.SetActive(false);
                }
            }
            else
            {
                if (storyImage.gameObject.activeSelf)
                {
                    storyImage.gameObject.SetActive(false);
                }
                if (storyBackground.gameObject.activeSelf)
                {
                    storyBackground.gameObject.SetActive(false);
                }
                if (!thumbImage.gameObject.activeSelf)
                {
                    thumbImage.gameObject.SetActive(true);
                }
                if (!thumbBackground.gameObject.activeSelf)
                {
                    thumbBackground.gameObject.SetActive(true);
                }
            }
        }
    }
}
