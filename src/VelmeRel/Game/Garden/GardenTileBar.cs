/*
 * Shows a pooled progress bar whose fill is the bar's anchorMax x, tweened by SetData. Show resets
 * the fill to empty and fades in, and Remove fades out and then calls Destroy. Destroy kills
 * tweens and restores full alpha so the pooled bar is ready for reuse.
 */
using Image = UnityEngine.UI.Image;
using TMPro;
using UnityEngine;
using DG.Tweening;

namespace VelmeRel.Game.Garden {
    public class GardenTileBar : Utils.Poolable, IRemovable
    {
        [SerializeField]
        private Image bar;
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private CanvasGroup canvasGroup;

        public GardenTileBar SetData(int value, int required) {
            bar.rectTransform.DOKill();
            text.text = value.ToString();
            // The fill is value / required, clamped to 0..1. Example: 1 of 3 gives 0.333, 5 of 3
            // gives 1, and a required of 0 or less gives 0 without dividing.
            var anchor = required <= 0 ? 0 : Mathf.Clamp01((value / (float)required));
            bar.rectTransform.DOAnchorMax(new Vector2(anchor, 1), 0.3f);
            
            return this;
        }

        public GardenTileBar Show() {
            bar.rectTransform.DOKill();
            bar.rectTransform.anchorMax = new Vector2(0, 1);

            rectTransform.anchoredPosition = new Vector2(3, 0);
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, 0.5f);

            return this;
        }

        public void Remove() {
            canvasGroup.DOKill();
            canvasGroup.DOFade(0, 0.2f).OnComplete(Destroy);
        }

        public override void Destroy() {
            bar.rectTransform.DOKill();
            canvasGroup.DOKill();
            canvasGroup.alpha = 1;

            base.Destroy();
        }
    }
}
