/*
 * A tab that, beyond BasicTabView's shrink and expand, fades its text group and tweens the spacing
 * of the text's parent horizontal layout. Shrinking fades the text out and drives spacing to the
 * negative of the text's preferred width, so the text's slot closes up. Expanding fades the text
 * back in after a short delay and restores spacing to 5. Count reads and writes through the
 * counter view, keyed by this tab's game object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class BuildTabView: BasicTabView
    {
        [SerializeField] protected Image icon;
        [SerializeField] protected CanvasGroup textCanvasGroup;
        private HorizontalLayoutGroup textHorizontalView;
        private LayoutElement textLayoutElement;
        [SerializeField] protected CounterView counterView;

        protected Tweener textCanvasTweener;

        protected override void Awake()
        {
            if(textCanvasGroup != null)
            {
                // The layout parts are looked up from the text group and its parent. They stay
                // null without a text group, which is why Shrink and Expand test textCanvasGroup
                // before tweening.
                textHorizontalView = textCanvasGroup.gameObject.transform.parent.gameObject.GetComponent<HorizontalLayoutGroup>();
                textLayoutElement = textCanvasGroup.GetComponent<LayoutElement>();
            }
        }

        public int Count
        {
            get { return counterView.GetCount(gameObject); }
            set { counterView.UpdateCount(gameObject, value); }
        }

        public override void Shrink()
        {
            base.Shrink();

            if (textCanvasGroup)
            {
                textCanvasGroup.DOKill(textCanvasGroup);
                textCanvasGroup.DOFade(0, 0.15f).SetEase(Ease.InOutSine);

                // The previous spacing tween is killed first, so a shrink and an expand never
                // drive the same spacing value at once.
                if(textCanvasTweener != null)
                {
                    DOTween.Kill(textCanvasTweener, false);
                }

                // For example, with a preferred width of 40, spacing moves to -40 over 0.3 s.
                textCanvasTweener = DOTween.To(() => textHorizontalView.spacing,
                    x => textHorizontalView.spacing = x, -textLayoutElement.preferredWidth, 0.3f).SetEase(Ease.InOutSine);

            }
        }

        public override void Expand()
        {
            base.Expand();

            if (textCanvasGroup)
            {
                textCanvasGroup.DOKill(textCanvasGroup);
                // The fade-in waits 0.15 s, which matches the length of the fade-out in Shrink.
                textCanvasGroup.DOFade(1, 0.3f).SetEase(Ease.InOutSine).SetDelay(0.15f);

                if(textCanvasTweener != null)
                {
                    DOTween.Kill(textCanvasTweener, false);
                }

                textCanvasTweener = DOTween.To(() => textHorizontalView.spacing,
                    x => textHorizontalView.spacing = x, 5f, 0.3f).SetEase(Ease.InOutSine);
            }
        }


    }

}
