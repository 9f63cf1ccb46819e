/*
 * Draws a highlight frame over a UI element, sized to the parent rect plus padding, optionally
 * pulsing and with a pointer arrow on one side. SetSize, SetPadding, SetOffset, Text and Animate
 * each store a value and call Refresh, which recomputes size and position and starts, updates or
 * stops the size tween. Orientation picks which of the four arrow views stays active and
 * re-anchors the container. Clear and Init return the tag to a neutral state for pool reuse.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;

using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class Tag : BasicView
    {
        /// <summary>
        /// None by default; with None, the setter leaves selectedView and the container anchors
        /// untouched.
        /// </summary>
        [SerializeField] private GroupOrientation orientation = GroupOrientation.None;
        /// <summary>
        /// Endless yoyo tween on sizeDelta; non-null only while animating.
        /// </summary>
        protected Tweener sizeDeltaTweener;

        [SerializeField] protected RectTransform rectTransform;
        [SerializeField] protected RectTransform containerTransform;
        [SerializeField] protected TMPro.TextMeshProUGUI tagText;

        /// <summary>
        /// The four arrow views; only selectedView stays active while enabled.
        /// </summary>
        [SerializeField] protected RectTransform topView;
        [SerializeField] protected RectTransform bottomView;
        [SerializeField] protected RectTransform leftView;
        [SerializeField] protected RectTransform rightView;
        [SerializeField] protected RectTransform selectedView;

        private bool isAnimating;
        /// <summary>
        /// Added to the parent's rect size to get the smallest and largest frame size of the pulse.
        /// </summary>
        private Vector2 minPadding;
        private Vector2 maxPadding;
        private Vector2 offset;
        private Rect rect;

        public GroupOrientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                // Setting the same orientation does nothing, so layout rebuilds and view switching
                // happen only on real changes.
                if (orientation == value)
                {
                    return;
                }
                orientation = value;

                switch (Orientation)
                {
                    // The container's pivot is on the opposite edge from its anchor. For Top, its
                    // top-centre sits at the tag's bottom-centre, so the container hangs below the
                    // frame.
                    case GroupOrientation.Top:
                        selectedView = topView;
                        containerTransform.pivot = new Vector2(0.5F, 1.0F);
                        containerTransform.anchorMin = new Vector2(0.5F, 0.0F);
                        containerTransform.anchorMax = new Vector2(0.5F, 0.0F);
                        break;
                    case GroupOrientation.Bottom:
                        selectedView = bottomView;
                        containerTransform.pivot = new Vector2(0.5F, 0.0F);
                        containerTransform.anchorMin = new Vector2(0.5F, 1.0F);
                        containerTransform.anchorMax = new Vector2(0.5F, 1.0F);
                        break;
                    case GroupOrientation.Left:
                        selectedView = leftView;
                        containerTransform.pivot = new Vector2(0.0F, 0.5F);
                        containerTransform.anchorMin = new Vector2(1.0F, 0.5F);
                        containerTransform.anchorMax = new Vector2(1.0F, 0.5F);
                        break;
                    case GroupOrientation.Right:
                        selectedView = rightView;
                        containerTransform.pivot = new Vector2(1.0F, 0.5F);
                        containerTransform.anchorMin = new Vector2(0.0F, 0.5F);
                        containerTransform.anchorMax = new Vector2(0.0F, 0.5F);
                        break;
                }


                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

                // Re-runs OnEnable only when the tag is live in the scene, to switch the arrow
                // views for the new orientation.
                if (gameObject.activeSelf && gameObject.activeInHierarchy)
                {
                    OnEnable();
                }

            }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                tagText.text = text;
                // The text rect is rebuilt right away so its new size is known before Refresh.
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(tagText.rectTransform);
                Refresh();
            }
        }

        public void SetSize(RectTransform parent)
        {
            rect = parent.rect;
            Refresh();
        }

        public void SetPadding(float padding)
        {
            SetPadding(padding, padding);
        }

        public void SetPadding(float minPadding, float maxPadding)
        {
            // Setting a padding always turns the pulse animation on.
            isAnimating = true;
            this.minPadding = new Vector2(minPadding, minPadding);
            this.maxPadding = new Vector2(maxPadding, maxPadding);
            Refresh();
        }

        public void SetOffset(Vector2 offset)
        {
            this.offset = offset;
            Refresh();
        }

        public bool Animate
        {
            get
            {
                return isAnimating;
            }
            set
            {
                isAnimating = value;
                Refresh();
            }
        }

        override public void Refresh()
        {
            base.Refresh();

            // Example: a 100x40 rect with min 10 and max 20 gives from 110x50 and to 120x60.
            Vector2 from = minPadding + new Vector2(rect.width, rect.height);
            Vector2 to = maxPadding + new Vector2(rect.width, rect.height);

            rectTransform.anchoredPosition = offset;

            if (isAnimating && sizeDeltaTweener == null)
            {
                rectTransform.localScale = Vector2.one;
                rectTransform.sizeDelta = from;
                // Starts at from and grows to to over 0.5 s, then back, forever, with in-out sine
                // easing.
                sizeDeltaTweener = rectTransform.DOSizeDelta(to, 0.5F).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            }
            else if (isAnimating && sizeDeltaTweener != null)
            {
                // While already pulsing, the running tween's endpoints are updated in place
                // instead of starting a new one.
                sizeDeltaTweener.ChangeValues(from, to, -1);
            }
            else if (!isAnimating && sizeDeltaTweener != null)
            {
                // Stopping the animation kills the tween and snaps to the larger size.
                sizeDeltaTweener.Kill();
                sizeDeltaTweener = null;
                rectTransform.sizeDelta = to;
            }

            // Also covers a tag that never animated, so it always ends at the full padded size.
            if (!isAnimating)
            {
                rectTransform.localScale = Vector2.one;
                rectTransform.sizeDelta = to;
            }
        }

        private void ViewSwitch(GameObject target, GameObject selected)
        {
            // Hides any view other than the selected one and shows the selected one, changing
            // state only when needed.
            if (target.activeSelf && target != selected)
            {
                target.SetActive(false);
            }
            else if (!target.activeSelf && target == selected)
            {
                target.SetActive(true);
            }
        }

        private void ViewReset(GameObject target)
        {
            target.SetActive(true);
        }

        override protected void OnEnable()
        {
            base.OnEnable();
            // selectedView must already be assigned, because every switch dereferences it.
            ViewSwitch(topView.gameObject, selectedView.gameObject);
            ViewSwitch(bottomView.gameObject, selectedView.gameObject);
            ViewSwitch(leftView.gameObject, selectedView.gameObject);
            ViewSwitch(rightView.gameObject, selectedView.gameObject);
        }

        override public void Clear()
        {
            // All four arrow views are re-enabled, so a pooled tag starts with none hidden.
            ViewReset(topView.gameObject);
            ViewReset(bottomView.gameObject);
            ViewReset(leftView.gameObject);
            ViewReset(rightView.gameObject);
            if (sizeDeltaTweener != null)
            {
                sizeDeltaTweener.Kill();
                sizeDeltaTweener = null;
            }
        }

        override public void Init()
        {
            base.Init();
            // Resets scale on each Init, so a pooled tag does not keep a scale from earlier use.
            transform.localScale = Vector2.one;
        }
    }

}
