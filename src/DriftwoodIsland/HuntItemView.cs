/*
 * Shows a hunt entry as a marker on the exploration map and updates its look whenever HuntManager
 * raises a state change. Init subscribes SetState to that event and Clear removes it, so the two
 * calls must stay paired. OnModelChange resolves the map slot and resets the look to the offline
 * state. Refresh places the marker at the slot's rounded position and runs the selection pulse.
 * SetState swaps the sprites, flames, enemy portrait and timer text according to the hunt state
 * type. Pointer input only reaches the base view while Hourglass.IsEnforced is true.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class HuntItemView : ExploreView
    {
        private HuntExplore huntExplore;

        [Header("Hunt")]
        [SerializeField]
        private Image enemyImage;

        [SerializeField]
        private RushStatView rushStatView;

        [SerializeField]
        private TextMeshProUGUI timerText;

        [SerializeField]
        private Image timerIcon;

        [SerializeField]
        private FrameAnimation leftFlame;

        [SerializeField]
        private FrameAnimation rightFlame;

        /// <summary>
        /// Clicks are dropped unless Hourglass.IsEnforced is true, so the base click handling runs
        /// only in that case.
        /// </summary>
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!Hourglass.IsEnforced)
            {
                return;
            }

            base.OnPointerClick(eventData);
        }

        public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!Hourglass.IsEnforced)
            {
                return;
            }

            base.OnPointerDown(eventData);
        }

        /// <summary>
        /// Does not call base.Init. The listener added here stays attached until Clear removes it.
        /// </summary>
        public override void Init()
        {
            HuntManager.onStateChange.AddListener(SetState);
        }

        public override void OnModelChange()
        {
            base.OnModelChange();

            if (model == null)
            {
                return;
            }

            // If the model is not a HuntExplore, the cast gives null and Slot keeps its previous
            // value.
            huntExplore = model as HuntExplore;
            if (huntExplore != null)
            {
                Slot = huntExplore.GetSlotBySlotId();
            }

            // Shows the offline look until HuntManager raises its next state change.
            SetState(HuntState.Offline);
        }

        public override void Refresh()
        {
            // Resolves the slot lazily through the backing field. Without a slot, the method
            // returns before changing visibility or the selector.
            if (Slot == null)
            {
                slot = model.GetSlotBySlotId();
            }

            if (Slot != null)
            {
                // Rounds to whole units. For example, a slot at (12.6, -3.4) places the marker at
                // (13, -3).
                rectTransform.anchoredPosition = new Vector2(Mathf.Round(Slot.PosX), Mathf.Round(Slot.PosY));
            }
            else
            {
                return;
            }

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (selected)
            {
                // On first show, the selector snaps to 10×12. It then yo-yos to 16×18 over 0.4 s
                // without end. The IsTweening check keeps each Refresh from stacking another loop.
                if (!selector.gameObject.activeSelf)
                {
                    selector.gameObject.SetActive(true);
                    selector.sizeDelta = new Vector2(10f, 12f);
                }

                if (!DOTween.IsTweening(selector))
                {
                    selector.DOSizeDelta(new Vector2(16f, 18f), 0.4f, true).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
                }
            }
            else
            {
                // Kills the pulse tween before hiding the selector, so the tween does not keep
                // running on a hidden object.
                selector.DOKill();

                if (selector.gameObject.activeSelf)
                {
                    selector.gameObject.SetActive(false);
                }
            }
        }

        public void SetState(HuntState state)
        {
            // Sets the enemy portrait whenever the state carries data, whatever the state type is.
            if (state.Data != null)
            {
                enemyImage.sprite = DriftwoodIsland.Data.Collection.GetIcon(Collection.GetObject<Person>(state.Data.Enemy.Id), Collection.IconType.Id);
            }

            // The label uses the "cn" font set, and the countdown texts use "en".
            var font = timerText.GetComponent<FontReplace>();

            switch (state.Type)
            {
                // None: hides the flames, enemy and timer icon, shows the discover sprite and the
                // upper-cased localized text 677.
                case HuntStateType.None:

                    if (leftFlame.gameObject.activeSelf)
                    {
                        leftFlame.gameObject.SetActive(false);
                    }

                    if (rightFlame.gameObject.activeSelf)
                    {
                        rightFlame.gameObject.SetActive(false);
                    }

                    image.overrideSprite = discover;

                    if (enemyImage.gameObject.activeSelf)
                    {
                        enemyImage.gameObject.SetActive(false);
                    }

                    timerText.text = Localization.Get(677).ToUpper();
                    font.Replace("cn");

                    if (timerIcon.gameObject.activeSelf)
                    {
                        timerIcon.gameObject.SetActive(false);
                    }

                    break;

                // Waiting: same as None, except the timer icon is shown and the text is the
                // remaining time.
                case HuntStateType.Waiting:

                    if (leftFlame.gameObject.activeSelf)
                    {
                        leftFlame.gameObject.SetActive(false);
                    }

                    if (rightFlame.gameObject.activeSelf)
                    {
                        rightFlame.gameObject.SetActive(false);
                    }

                    image.overrideSprite = discover;

                    if (enemyImage.gameObject.activeSelf)
                    {
                        enemyImage.gameObject.SetActive(false);
                    }

                    if (!timerIcon.gameObject.activeSelf)
                    {
                        timerIcon.gameObject.SetActive(true);
                    }

                    font.Replace("en");
                    timerText.text = DisplayUtil.ToString(state.TimeRemaining, false, true, true);

                    break;

                // Active and Over look the same: flames and enemy shown, fight sprite, remaining
                // time. Any other type leaves the visuals unchanged.
                case HuntStateType.Active:
                case HuntStateType.Over:

                    if (!leftFlame.gameObject.activeSelf)
                    {
                        leftFlame.gameObject.SetActive(true);
                    }

                    if (!rightFlame.gameObject.activeSelf)
                    {
                        rightFlame.gameObject.SetActive(true);
                    }

                    image.overrideSprite = fight;

                    if (!enemyImage.gameObject.activeSelf)
                    {
                        enemyImage.gameObject.SetActive(true);
                    }

                    if (!timerIcon.gameObject.activeSelf)
                    {
                        timerIcon.gameObject.SetActive(true);
                    }

                    font.Replace("en");
                    timerText.text = DisplayUtil.ToString(state.TimeRemaining, false, true, true);

                    break;
            }
        }

        public override RectTransform GetTagParent()
        {
            return rectTransform;
        }

        /// <summary>
        /// Unsubscribes before base.Clear, so a cleared view no longer reacts to hunt state
        /// changes.
        /// </summary>
        public override void Clear()
        {
            HuntManager.onStateChange.RemoveListener(SetState);

            base.Clear();
        }
    }
}
