/*
 * Drives an animated rush button that shows a diamond cost and pays it through the Rush callback.
 * Owners supply Calculate, which returns the current cost modifier or null, and Rush, which
 * performs the payment; Init resets both to no-ops and hides the view. While the object is
 * enabled, a coroutine re-runs Refresh every three seconds. Refresh hides the button when
 * Calculate returns null, records whether the shop can pay, and rewrites the cost text unless a
 * rush is underway. OnClick asks for confirmation above a global threshold, commits directly below
 * it, and opens the missing-resources flow when the cost cannot be paid.
 */
using System;
using System.Collections;
using DG.Tweening;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Shows action icon and cost, manages the appearance in rehab and forage pages.
    /// </summary>
    public class RushStatView : StatView
    {
        /// <summary>
        /// Rich-text templates: {0} receives the absolute cost, and the sprite tag adds a small or
        /// big diamond icon depending on smallText.
        /// </summary>
        private const string STRING_FORMAT_SMALL = "{0} <b><i><sprite name=icons_diamond_min></i></b>";

        private const string STRING_FORMAT_BIG = "{0} <b><i><sprite name=icons_diamond></i></b>";

        [SerializeField]
        public bool smallText;
        [SerializeField]
        private LayoutElement layout;

        [SerializeField]
        private RectTransform content;

        private ItemModifier itemModifier;

        private bool available = true;

        private bool _shown = true;
        /// <summary>
        /// Set when a rush is committed and cleared in Show and OnHide; while it is set, Refresh
        /// leaves the cost text alone.
        /// </summary>
        private bool _rushingInProgress;

        public bool shown => _shown;
        public bool payed => _payed;

        private bool _payed;

        public System.Action<ItemModifier> Rush = mod => { };

        public Func<ItemModifier> Calculate = () => null;

        public RushType rushType;

        private bool rehabRush = false;

        private WaitForSeconds _waitForSeconds = new WaitForSeconds(3f);
        private IEnumerator _coroutine;

        public void Show()
        {
            _shown = true;

            // _shown is set even when the tutorial blocks rush, so the view counts as shown
            // without being activated.
            if (canAnimate && !Game.Tutorial.CanUse("rush"))
                return;

            _rushingInProgress = false;
            gameObject.SetActive(true);

            if (canAnimate)
            {
                AudioController.Play("rush_button_show");

                content.DOKill();
                // Killing the running tweens first stops a half-finished Hide from deactivating
                // the object after this Show.
                content.localScale = Vector3.zero;
                content.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(0.2f).OnComplete(OnShow);

                if (!layout.ignoreLayout)
                {
                    layout.DOKill();
                    layout.preferredHeight = 0;
                    // The layout height grows from 0 to 23 along with the scale, so the
                    // surrounding layout opens gradually.
                    layout.DOPreferredSize(new Vector2(layout.preferredWidth, 23f), 0.4f).SetEase(Ease.OutBack);
                }

            }

        }

        public void Hide()
        {
            _shown = false;

            if (canAnimate)
            {
                content.DOKill();

                if (!layout.ignoreLayout)
                {
                    content.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);

                    layout.DOKill();
                    // The OnHide callback is attached to the last tween to finish: the height
                    // tween when the layout is used, otherwise the scale tween.
                    layout.DOPreferredSize(new Vector2(layout.preferredWidth, 0), 0.4f).SetEase(Ease.InBack).SetDelay(0.2f)
                        .OnComplete(OnHide);
                }
                else
                {
                    content.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(OnHide);
                }
            }
            else
            {
                OnHide();
            }
        }

        private void OnShow()
        {

        }

        private void OnHide()
        {
            // Deactivating the object also stops the UpdateCost coroutine, and OnEnable starts a
            // fresh one.
            gameObject.SetActive(false);
            _rushingInProgress = false;
        }

        public void OnClick()
        {
            if (!_shown)
                return;

            // On rehab pages a click is ignored while the rehab view reports tapping.
            if (rehabRush && Game.RehabView.tapping)
                return;

            AudioController.Play("rush_button_click");
            Refresh();
            if (available)
            {
                var diamondsToPay = Mathf.FloorToInt(itemModifier.Add().current);
                // Example: with a threshold of 10, a current of -12.4 floors to -13, which is
                // below -10, so confirmation is asked. A current of -9.6 floors to -10 and commits
                // directly.
                if ( diamondsToPay < -GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD) )
                {
                    
                    ConfirmationView.instance.Show(CommitRush, ()=>
                    {
                        // The amount shown in the popup is recomputed from the modifier when the
                        // popup asks for it, as a positive whole number.
                        return Mathf.Abs( Mathf.FloorToInt(itemModifier.Add().current) );
                    });
                }
                else
                {
                    CommitRush(true);
                }

            }
            else
            {
                var missing = MissingManager.instance.Buy(itemModifier);
                // The missing-resources flow gets OnClick as its callback, so invoking it runs the
                // whole click path again.
                missing.callback = OnClick;
                MissingView.instance.Show(missing);
            }
        }

        private void CommitRush(bool COMMIT)
        {
            // A declined confirmation arrives as false and does nothing.
            if (!COMMIT)
                return;

            // Marking the rush as in progress before calling Rush stops the periodic refreshes
            // from overwriting the text in the meantime.
            _rushingInProgress = true;

            Rush(itemModifier);
        }
        protected override void OnEnable()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }

            // Any previous coroutine is stopped first, so only one refresh loop runs per enable.
            StartCoroutine(_coroutine = UpdateCost());
        }

        protected override void OnDisable()
        {

        }

        private IEnumerator UpdateCost()
        {
            while (true)
            {
                Refresh();

                yield return _waitForSeconds;
            }
        }

        public override void Init()
        {
            Clear();
            base.Init();

            Rush = (mod) => { };
            Calculate = () => null;
            available = true;

            gameObject.SetActive(false);
            _shown = false;

            itemModifier = null;
            rushType = RushType.VANILA;
        }

        public void SetRushSettings()
        {
            rehabRush = true;
        }

        public override void Refresh()
        {
            base.Refresh();
            itemModifier = Calculate();

            //Hide if it is null
            if (itemModifier == null)
            {
                available = false;
                Hide();
                return;
            }

            available = ShopManager.instance.CanPay(itemModifier);

            // A cost of about zero shows the text from Localization.Get(651) with the default font
            // replacement instead of a price.
            var approximatelyZero = Mathf.Approximately(0, itemModifier.Current);

            if (!_rushingInProgress)
            {
                if (smallText && !approximatelyZero)
                {
                    if (fontReplace != null)
                    {
                        fontReplace.Replace("en");
                    }

                    statText.text = string.Format(STRING_FORMAT_SMALL, Mathf.Abs(itemModifier.Current));
                }
                else if (!approximatelyZero)
                {
                    if (fontReplace != null)
                    {
                        fontReplace.Replace("en");
                    }

                    statText.text = String.Format(STRING_FORMAT_BIG, Mathf.Abs(itemModifier.Current));
                }
                else
                {
                    if (fontReplace != null)
                    {
                        fontReplace.Replace();
                    }

                    statText.text = Localization.Get(651).ToString();
                }
            }

            // VANILA and ORIGINAL show the icon image, while RELOADED shows the full image
            // instead.
            switch (rushType)
            {
                case RushType.VANILA:
                    iconImage.gameObject.SetActive(true);
                    fullImage.gameObject.SetActive(false);
                    break;
                case RushType.ORIGINAL:
                    iconImage.gameObject.SetActive(true);
                    fullImage.gameObject.SetActive(false);
                    break;
                case RushType.RELOADED:
                    iconImage.gameObject.SetActive(false);
                    fullImage.gameObject.SetActive(true);
                    break;
            }
        }

        public override void Clear()
        {
            _shown = false;

            if (content != null)
            {
                content.DOKill();
            }

            if (layout != null)
            {
                layout.DOKill();
            }

            itemModifier = null;
            gameObject.SetActive(false);
            base.Clear();
        }

        protected override void Awake()
        {
            base.Awake();

            if (fontReplace != null)
            {
                // Registering Refresh as fontReplace's callback lets the view redraw its text
                // whenever that callback is invoked.
                fontReplace.callback = Refresh;
            }

            rehabRush = false;

        }


    }
}
