/*
 * Renders one character slot. With no Person it shows an empty slot and disables the button. With
 * a Person it shows OverrideText or the title in upper case, and, depending on interactability and
 * UseTime, a mask bar that shrinks as work time runs out plus a clock or exit icon. Model,
 * Interactable and OnEnable all funnel into DoUpdate, which rebuilds the whole look from the
 * current fields. Setting UseTime, ShowTime or OverrideText has no visible effect until the next
 * DoUpdate.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Displays the character button on the island page. It has a loading effect if the character is on a mission.
    /// </summary>
    public class PersonSlotStatView : StatView
    {
        public UnityAction<Person> onClick;

        //Masking
        [SerializeField]
        private Image activeImage;

        [SerializeField]
        private RectMask2D mask;

        [Header("Slots")]
        [SerializeField]
        private Sprite EmptySlot;

        [SerializeField]
        private Sprite EmptyBackground;

        [SerializeField]
        private Sprite ActiveBackground;

        [SerializeField]
        private Sprite DisabledBackground;

        [SerializeField]
        private Button button;

        [Header("Icons")]
        [SerializeField]
        private Sprite ExitSprite;

        [SerializeField]
        private Sprite ClockSprite;

        private Person model;

        private bool useTime;

        private bool showTime;


        public bool UseTime
        {
            set => useTime = value;
        }

        public bool ShowTime
        {
            set => showTime = value;
        }

        public string OverrideText { get; set; }

        public bool Interactable
        {
            get => button.interactable;
            set { button.interactable = value; DoUpdate(); }
        }

        public void OnClick()
        {
            onClick?.Invoke(model);
        }

        public Person Model
        {
            get => model;
            set
            {
                model = value;
                onClick = null;//It'll be owner of this view's responsibility to register onClick
                DoUpdate();
            }
        }


        protected override void Awake()
        {
            base.Awake();
        }



        protected override void OnEnable()
        {
            // Only a slot with a model is redrawn here, so an empty slot keeps the look it had
            // when it was disabled.
            if (model != null)
                DoUpdate();
        }

        public void DoUpdate()
        {
            if (model == null)
            {
                button.enabled = false;
                statText.gameObject.SetActive(false);
                iconImage.gameObject.SetActive(false);
                fullImage.overrideSprite = EmptySlot;

                mask.gameObject.SetActive(false);
            }
            else
            {
                button.enabled = true;
                statText.gameObject.SetActive(true);
                iconImage.gameObject.SetActive(true);
                // A non-interactable button swaps both the base image and the active image to
                // DisabledBackground.
                fullImage.overrideSprite = button.interactable ? EmptyBackground : DisabledBackground;
                activeImage.overrideSprite = button.interactable ? ActiveBackground : DisabledBackground;

                var dataString = string.Empty;
                if (model != null && model.DescriptionInfo != null && !string.IsNullOrEmpty(model.DescriptionInfo.Title))
                {
                    dataString = model.DescriptionInfo.Title;
                }

                string str = null;

                // OverrideText takes priority over the model's title, and if both are empty the
                // label is an empty string.
                if (!string.IsNullOrEmpty(OverrideText))
                {
                    str = OverrideText.ToUpper();
                }
                else
                {
                    str = dataString.ToUpper();
                }

                // When the button is interactable and UseTime is set, the mask's right anchor
                // tracks the share of work time that is left.
                if (button.interactable && useTime)
                {
                    mask.gameObject.SetActive(true);

                    var start = model.WorkStart();
                    var end = model.WorkEnd();
                    var now = Hourglass.ProjectedNow;
                    var total = end - start;
                    var remaining = end - now;
                    var totalSeconds = total.TotalSeconds;
                    var remainingSeconds = remaining.TotalSeconds;
                    // Example: work runs from 10:00 to 11:00 and now is 10:15, so 2700 of 3600
                    // seconds remain and anchorMax.x becomes 0.75. Once now passes the end, the
                    // ratio is clamped to 0 and the bar is empty.
                    var remainingRatio = remainingSeconds <= 0 ? 0f : (float) (remainingSeconds / totalSeconds);
                    mask.rectTransform.anchorMax = new Vector2(remainingRatio, mask.rectTransform.anchorMax.y);
                    // Zeroing sizeDelta makes the mask's size follow its anchors alone, so the new
                    // anchorMax.x alone sets its width.
                    mask.rectTransform.sizeDelta = Vector2.zero;

                    iconImage.overrideSprite = showTime ? ClockSprite : ExitSprite;
                    DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.overrideSprite);
                    // With ShowTime the label shows the remaining time instead of the name, using
                    // the "en" font replacement.
                    if (showTime)
                    {
                        if (fontReplace != null)
                        {
                            fontReplace.Replace("en");
                        }

                        statText.text = DisplayUtil.ToString(remaining, false, true, true);
                    }
                    else
                    {
                        // The font replacement follows OverrideText: an override uses the "en"
                        // variant, and the model title uses the default Replace().
                        if (string.IsNullOrEmpty(OverrideText))
                        {
                            fontReplace.Replace();
                        }
                        else
                        {
                            fontReplace.Replace("en");
                        }

                        statText.text = str;
                    }
                }
                else if (button.interactable)
                {
                    // Without UseTime the mask is reset to full width, so a bar shortened in a
                    // timed state does not linger.
                    mask.gameObject.SetActive(true);
                    mask.rectTransform.anchorMax = new Vector2(1f, mask.rectTransform.anchorMax.y);
                    mask.rectTransform.sizeDelta = Vector2.zero;

                    if (fontReplace != null)
                    {
                        if (string.IsNullOrEmpty(OverrideText))
                        {
                            fontReplace.Replace();
                        }
                        else
                        {
                            fontReplace.Replace("en");
                        }
                    }

                    statText.text = str;
                }
                else if (!button.interactable)
                {
                    if (string.IsNullOrEmpty(OverrideText))
                    {
                        fontReplace.Replace();
                    }
                    else
                    {
                        fontReplace.Replace("en");
                    }

                    statText.text = str;
                }

            }
        }

        /// <summary>
        /// Clear leaves model and onClick untouched; those change only through Model.
        /// </summary>
        public override void Clear()
        {
            showTime = false;
            useTime = false;
            OverrideText = null;
            iconImage.overrideSprite = ExitSprite;
            base.Clear();
        }

        public override void Init()
        {
            base.Init();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Keeps activeImage the same size as fullImage after any layout change.
            activeImage.rectTransform.sizeDelta = fullImage.rectTransform.sizeDelta;
        }
    }
}
