/*
 * Shows one explore location on the map and lets the player select it. A press selects and focuses
 * the location in the shared explore panel, and a click within 0.3 seconds of the press closes
 * that panel. Refresh places the view from its slot and pulses a selector while the location is
 * selected. It then draws an enemy animation, a garden animation, or one of the discover, search
 * and completed sprites, and shows a people count when the location is occupied. Hide and
 * SetToNormal switch a shrunken dark look, and the hiding state survives refreshes until
 * PlayShowNewAnimation clears it.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland {
    public class ExploreView : BasicLocationView<Explore>, IPointerDownHandler, IPointerClickHandler {

        [SerializeField]
        protected Button button;

        [SerializeField]
        protected RectTransform
            container,
            selector;

        [SerializeField]
        protected Image image;

        [SerializeField]
        protected Sprite
            discover,
            search,
            fight,
            completed;
        
        [SerializeField]
        protected RectTransform tagHolder;

        /// <summary>
        /// Declared with new to hide the inherited member of the same name; PlayShowNewAnimation
        /// plays this one.
        /// </summary>
        [SerializeField]
        protected new Animation _animation;

        [SerializeField]
        protected PeopleStatView peopleStatView;

        /// <summary>
        /// downTime is stamped on press and upTime on click; the gap between them decides whether
        /// the click counts as a quick tap.
        /// </summary>
        protected DateTime downTime, upTime;
        protected Slot slot;
        protected bool isVisible = true;
        protected bool hiding = false;
        
        /// <summary>
        /// Enemy and garden data are looked up only when the model has stories. Each animation
        /// object is instantiated once and then reused across refreshes.
        /// </summary>
        protected Enemy enemy = null;
        protected EnemyAnimation enemyAnimation = null;

        protected Garden garden = null;
        protected GardenAnimation gardenAnimation = null;

        protected int numOfStories = 0;


        public Slot Slot {
            get => slot;

            set {
                slot = value;
            }
        }

        public void PlayShowNewAnimation() {
            hiding = false;
            
            if (_animation != null) {
                _animation.Play();
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) {
            if (!Game.Instance.TutorialCanSelect(model.Id)) {
                return;
            }

            // Read before Select and Focus, so any change those calls make does not affect the
            // closing decision.
            bool isTutorial = Game.Instance.IsTutorialActive;

            downTime = Hourglass.ProjectedNow;
            Game.ExploreView.Select(model);
            Game.ExploreView.Focus(this);

            if (isTutorial) {
                Game.ExploreView.Close();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            upTime = Hourglass.ProjectedNow;

            // Example: a press at 10.00 s and a click at 10.20 s give 0.2 s, which is under 0.3,
            // so the panel closes. A longer hold keeps it open.
            if ((float)upTime.Subtract(downTime).TotalSeconds < 0.3f) {
                Game.ExploreView.Close();
            }
        }

        public virtual RectTransform GetTagParent() {
            return tagHolder;
        }

        /// <summary>
        /// Only resets the look; the base Init is not called.
        /// </summary>
        public override void Init() {
            SetToNormal();
        }

        public override void OnModelChange() {
            base.OnModelChange();
            // Clearing the slot makes the next Refresh resolve it again from the new model.
            slot = null;
        }

        public override void Refresh() {
            base.Refresh();

            if (hiding) {
                Hide();
            } else {
                SetToNormal();
            }

            // A slot assigned through the Slot property is kept. Otherwise the slot is resolved
            // once from the model's slot id and then reused.
            if (Slot == null) {
                slot = model.GetSlotBySlotId();
            }

            if (Slot != null) {
                // Rounding keeps the view on whole pixels; a PosX of 120.6 becomes 121.
                rectTransform.anchoredPosition = new Vector2(
                    Mathf.Round(Slot.PosX),
                    Mathf.Round(Slot.PosY));
                rectTransform.sizeDelta = new Vector2(
                    Mathf.Round(Slot.SizeX),
                    Mathf.Round(Slot.SizeY));
            }

            if (selected) {
                if (!selector.gameObject.activeSelf) {
                    selector.gameObject.SetActive(true);
                    // The selector starts at 10x12 when first shown, then tweens to 16x18 and back
                    // every 0.4 s without end. The IsTweening check stops each refresh from
                    // stacking another loop.
                    selector.sizeDelta = new Vector2(10, 12);
                }

                if (!selector.IsTweening()) {
                    selector.DOSizeDelta(new Vector2(16, 18), 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
                }
            } else {
                // The endless tween is killed before the selector is hidden, so it does not keep
                // running.
                selector.DOKill();

                if (selector.gameObject.activeSelf) {
                    selector.gameObject.SetActive(false);
                }
            }

            var isEnemy = false;
            var isGarden = false;

            // A discover location shows this icon while its amount is not full, and always when
            // the amount is unlimited.
            var showDiscoverIcon = model.IsDiscover()
                && (!model.Discover.Amount.IsFull() && !model.Discover.Amount.Unlimited
                    || model.Discover.Amount.Unlimited);

            // && binds tighter than ||. This reads as (full discover location with no available
            // parts, in a world without parts) or (search location with available parts).
            var showSearchIcon = model.IsDiscover()
                && model.Discover.Amount.IsFull()
                && !model.HasAvailableParts()
                && !Collection.World.UseParts
                || model.IsSearch()
                && model.HasAvailableParts();

            // Completed means a full, limited discover location with no parts left, or a search
            // location with no parts left, in both cases only in a world that uses parts.
            var showCompleteIcon = model.IsDiscover()
                && model.Discover.Amount.IsFull()
                && !model.HasAvailableParts()
                && Collection.World.UseParts
                && !model.Discover.Amount.Unlimited
                || model.IsSearch()
                && !model.HasAvailableParts()
                && Collection.World.UseParts;

            numOfStories = model.Stories?.Count ?? 0;

            if (numOfStories > 0) {
                enemy = model.GetEnemy();
                garden = model.GetGarden();
            }
            else {
                enemy = null;
                garden = null;
            }

            // An enemy with a person, or any garden, suppresses all three sprites. When both are
            // present, the enemy branch below wins.
            if (enemy != null && enemy.person != null) {
                showDiscoverIcon =
                showSearchIcon =
                showCompleteIcon = false;

                isEnemy = true;
            } else {
                // The enemy is detached and the reference dropped, so the next enemy gets a
                // freshly instantiated animation.
                if (enemyAnimation != null) {
                    enemyAnimation.Enemy = null;
                    enemyAnimation = null;
                }

                enemy = null;
            }

            if (garden != null) {
                showDiscoverIcon =
                showSearchIcon =
                showCompleteIcon = false;

                isGarden = true;
            } else {
                // The garden animation object is only detached and its reference kept, so it is
                // reused when a garden returns.
                if (gardenAnimation != null) {
                    gardenAnimation.Garden = null;
                }

                garden = null;
            }
            
            // Starting from the current override leaves it unchanged in the enemy and garden
            // branches.
            var useSprite = image.overrideSprite;
            
            if (isEnemy) {
                
                if (image.gameObject.activeSelf) {
                    image.gameObject.SetActive(false);
                }

                if (enemyAnimation == null) {
                    var enemyPrefab = Instantiate(Resources.Load("EnemyAnimation")) as GameObject;
                    enemyAnimation = enemyPrefab.GetComponent<EnemyAnimation>();
                    // statsContainer comes from the base class; passing false keeps the prefab's
                    // local layout instead of its world position.
                    enemyAnimation.transform.SetParent(statsContainer, false);
                    (enemyAnimation.transform as RectTransform).anchoredPosition = Vector2.zero;
                }

                enemyAnimation.Enemy = enemy;
            } else if (isGarden) {
                if (image.gameObject.activeSelf) {
                    image.gameObject.SetActive(false);
                }

                if (gardenAnimation == null) {
                    var gardenPrefab = Instantiate(Resources.Load("GardenAnimation")) as GameObject;
                    gardenAnimation = gardenPrefab.GetComponent<GardenAnimation>();
                    gardenAnimation.transform.SetParent(statsContainer, false);
                    (gardenAnimation.transform as RectTransform).anchoredPosition = Vector2.zero;
                }

                gardenAnimation.Garden = garden;
            } else if(!isEnemy && !isGarden) {
                if (!image.gameObject.activeSelf) {
                    image.gameObject.SetActive(true);
                }

                // Reset to null so that the last true flag wins: completed beats search, and
                // search beats discover. With no flag set, the override is cleared and the Image
                // falls back to its own sprite.
                useSprite = null;

                if (showDiscoverIcon && useSprite != discover) {
                    useSprite = discover;
                }

                if (showSearchIcon && useSprite != search) {
                    useSprite = search;
                } else if (!showSearchIcon && useSprite == search) {
                    useSprite = null;
                }

                if (showCompleteIcon && useSprite != completed) {
                    useSprite = completed;
                } else if (!showCompleteIcon && useSprite == completed) {
                    useSprite = null;
                }
            }

            image.overrideSprite = useSprite;

            if (model.IsOccupied()) {
                if (!peopleStatView.gameObject.activeSelf) {
                    peopleStatView.gameObject.SetActive(true);
                }

                // Shows 0 when the assignment or its people list is missing.
                peopleStatView.SetText(model.Assignment != null && model.Assignment.People != null ? model.Assignment.People.Count : 0, PeopleStatType.Person);
            } else if (peopleStatView.gameObject.activeSelf) {
                peopleStatView.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shrinks the image to 30%, tints it black and fades out the tags. Because hiding stays
        /// set, every later Refresh reapplies this.
        /// </summary>
        public void Hide() {
            hiding = true;
            image.rectTransform.localScale = Vector3.one * 0.3f;
            image.color = Color.black;

            if (tagHolder != null) {
                tagHolder.GetComponent<CanvasGroup>().alpha = 0;
            }
        }

        public void SetToNormal() {
            image.rectTransform.localScale = Vector3.one;
            image.color = Color.white;

            if (tagHolder != null) {
                tagHolder.GetComponent<CanvasGroup>().alpha = 1;
            }
        }
    }
}
