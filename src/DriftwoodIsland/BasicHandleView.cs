/*
 * Shows one Location model in a handle that reacts to presses, forwarding each press through the
 * onDown delegate, which the dial view subscribes to. Assigning Model while IsBurning is true is
 * deferred by a coroutine until burning ends. On every model change, the rush button receives a
 * rush type from the CookBook override and OnCalculateRush and OnRush as callbacks. Update shows
 * the button only while the model is busy working. An occupied model that has no Work entry gets
 * its assignment added, rushed and ticked at once.
 */
using System.Collections;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DriftwoodIsland
{
    public class BasicHandleView<T> : ContainerView<T>, IPointerDownHandler
        where T : Location
    {
        /// <summary>
        /// Single delegate called by OnPointerDown; while it is null, presses are ignored.
        /// </summary>
        public UnityEngine.Events.UnityAction<PointerEventData> onDown;

        [Header("View")]
        protected RectTransform rectTransform;
        [SerializeField]
        protected Canvas canvas;
        [SerializeField]
        protected RectTransform statsContainer;
        /// <summary>
        /// Both are built on statsContainer in Init and emptied by Clear; they are null before the
        /// first Init, which Clear checks for.
        /// </summary>
        protected Stats mainStats;
        protected Stats changableStats;
        protected int numOfPeople;
        [SerializeField]
        protected PeopleStatView peopleView;
        [SerializeField]
        protected RectTransform peopleContainer;
        [SerializeField]
        public RushStatView rushButton;
        [Header("Empty Handle")]
        [SerializeField]
        protected EmptyHandleView emptyHandle;
        /// <summary>
        /// BounceBack uses these as the punch offset and its length in seconds.
        /// </summary>
        [Header("Bounceback")]
        [SerializeField]
        private float bounceBackDuration;
        [SerializeField]
        private Vector2 bounceBackDistance;
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (this.onDown != null)
            {
                this.onDown(eventData);
            }
        }
        public virtual EmptyHandleView EmptyHandle
        {
            get
            {
                return this.emptyHandle;
            }
        }
        public virtual RectTransform AnimationTarget
        {
            get
            {
                return this.transform as RectTransform;
            }
        }
        /// <summary>
        /// While true, Model assignments are queued instead of applied.
        /// </summary>
        protected bool isBurning = false;
        public bool IsBurning
        {
            get
            {
                return this.isBurning;
            }
            set
            {
                this.isBurning = value;
            }
        }

        /// <summary>
        /// While burning, only the last assigned model survives, because a pending deferral is
        /// stopped before a new one starts. Example: assigning A then B while burning applies only
        /// B, once IsBurning turns false. The getter keeps returning the old model until then.
        /// </summary>
        public override T Model
        {
            set
            {
                if (this.IsBurning)
                {
                    if (this._setModelCoroutine != null)
                    {
                        this.StopCoroutine(this._setModelCoroutine);
                        this._setModelCoroutine = null;
                    }
                    this.StartCoroutine(this._setModelCoroutine = this.SetModelAfterBurn(value));
                }
                else
                {
                    base.Model = value;
                }
            }
            get
            {
                return base.Model;
            }
        }

        private IEnumerator _setModelCoroutine;
        /// <summary>
        /// Re-enters the setter once burning ends, which then takes the direct base path.
        /// </summary>
        private IEnumerator SetModelAfterBurn(T targetModel)
        {
            yield return new WaitUntil(() => !this.IsBurning);
            this.Model = targetModel;
            yield return null;
        }

        public PeopleStatView PeopleStatView
        {
            get
            {
                return this.peopleView;
            }
        }

        /// <summary>
        /// Caches the RectTransform that BounceBack tweens.
        /// </summary>
        protected override void Awake()
        {
            this.rectTransform = this.transform as RectTransform;
        }
        /// <summary>
        /// Clear runs before the Stats are built, so on the first call it only clears the base. On
        /// later calls it empties the old Stats before they are replaced.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.Clear();

            this.mainStats = new Stats(this.statsContainer);
            this.changableStats = new Stats(this.statsContainer);
        }
        /// <summary>
        /// Keeps the rush button in step with IsBusyWorking every frame, calling Show or Hide only
        /// when the shown flag differs.
        /// </summary>
        protected virtual void Update()
        {
            if (this.model == null || this.rushButton == null)
            {
                return;
            }
            if (this.model.IsBusyWorking())
            {
                if (!this.rushButton.shown)
                {
                    this.rushButton.Show();
                }
            }
            else
            {
                if (this.rushButton.shown)
                {
                    this.rushButton.Hide();
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            if (this.mainStats != null)
            {
                this.mainStats.Clear();
            }

            if (this.changableStats != null)
            {
                this.changableStats.Clear();
            }
        }
        /// <summary>
        /// DOComplete first finishes any tween still running on the rect, so the new punch starts
        /// from the rest position; the punch then runs with vibrato 10.
        /// </summary>
        public virtual void BounceBack()
        {
            this.rectTransform.DOComplete();
            this.rectTransform.DOPunchAnchorPos(this.bounceBackDistance, this.bounceBackDuration, 10);
        }

        public virtual bool IsRushing()
        {
            return false;
        }

        /// <summary>
        /// Applies the modifier's change to the item amount, then rushes the model's work and
        /// reports gems as the floor of Add().current: 12.7 gives 12, and -12.5 gives -13, with
        /// GemsSpent receiving 13. Finally, every group Game lists for this model is refreshed,
        /// along with the resources view and the rush button.
        /// </summary>
        protected virtual void OnRush(ItemModifier itemModifier)
        {
            itemModifier.Item.Amount.Change(itemModifier.Add());
            Work.Rush(this.model);
            int gems = Mathf.FloorToInt(itemModifier.Add().current);
            AnalyticsManager.GemsSpent("rush", model.Id, Mathf.Abs(gems));
            AnalyticsManager.EconomyTransaction("Rush Button", gems + " resource_gem, + rush work on location", gems, "Rush Button");
            var views = Game.GetGroupsToBeRefreshed(new System.Collections.Generic.List<Base>() { this.model });
            foreach (var view in views)
            {
                view.Refresh();
            }
            Game.ResourcesView.Refresh();
            if (this.rushButton != null)
            {
                this.rushButton.Refresh();
            }
        }

        /// <summary>
        /// Half cost applies only to RELOADED under an active override (non-empty Tag and a
        /// VersionOverride). VANILA, ORIGINAL, any other value and the no-override case all use the
        /// full rush cost.
        /// </summary>
        private ItemModifier OnCalculateRush()
        {
            if (!string.IsNullOrEmpty(Collection.CookBook.Tag) && Collection.CookBook.VersionOverride != null)
            {
                switch (Collection.CookBook.VersionOverride.RushType)
                {
                    case RushType.VANILA:
                        return ShopManager.instance.CalculateRushCost(this.model);
                    case RushType.ORIGINAL:
                        return ShopManager.instance.CalculateRushCost(this.model);
                    case RushType.RELOADED:
                        return ShopManager.instance.CalculateHalfCost(this.model);
                }
            }
            return ShopManager.instance.CalculateRushCost(this.model);

        }
        /// <summary>
        /// The callbacks are re-bound on every change so the button acts on the current model; a
        /// missing button or a null model skips this.
        /// </summary>
        public override void OnModelChange()
        {
            base.OnModelChange();
            if (this.rushButton != null && this.model != null)
            {
                if (!string.IsNullOrEmpty(Collection.CookBook.Tag) && Collection.CookBook.VersionOverride != null)
                {
                    rushButton.rushType = Collection.CookBook.VersionOverride.RushType;
                }
                else
                {
                    rushButton.rushType = RushType.ORIGINAL;
                }
                this.rushButton.Rush = this.OnRush;
                this.rushButton.Calculate = this.OnCalculateRush;
                this.rushButton.Refresh();
            }
            // An occupied model missing from Work gets its assignment added, rushed and ticked
            // right away.
            if (this.model != null)
            {
                if (this.model.IsOccupied())
                {
                    var find = Work.Find(model);
                    if (find == null)
                    {
                        Work.Add(this.model.Assignment, true);
                        Work.Rush(this.model.Assignment);
                        Work.Tick();
                    }
                }
            }
        }

        public virtual void OnPersonCardHover(Person p)
        {
        }


        /// <summary>
        /// StartBurning and StopBurning only wait one frame in the base and do not change
        /// IsBurning.
        /// </summary>
        public virtual IEnumerator StartBurning()
        {
            yield return null;
        }
        public virtual IEnumerator StopBurning()
        {
            yield return null;
        }

    }
}
