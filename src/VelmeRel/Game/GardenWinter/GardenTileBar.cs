using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden tile item.
    /// </summary>
    public class GardenTileBar : Poolable, IRemovable
    {
        /// <summary>
        /// The bar.
        /// </summary>
        [SerializeField]
        private Image bar;
        /// <summary>
        /// The text.
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI text;
        /// <summary>
        /// The canvas group.
        /// </summary>
        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="value">Value.</param>
        /// <param name="required">Required.</param>
        public GardenTileBar SetData(int value, int required)
        {
            bar.rectTransform.DOKill();
            // The label shows the remaining count: value 2 with required 5 shows "3". The count
            // goes negative when value exceeds required.
            text.text = (required - value) + "";
            // A required of zero or less gives an empty bar instead of a division by zero. 2 of 5
            // fills it to 0.4.
            float percent = required <= 0 ? 0f : Mathf.Clamp01((float)value / (float)required);
            bar.rectTransform.DOAnchorMax(new Vector2(percent, 1), 0.3f);
            // The fade-out waits 0.3 s, the length of the fill tween, so the full bar shows before
            // it fades.
            if (value >= required)
            {
                canvasGroup.DOKill();
                canvasGroup.DOFade(0, 0.2f).SetDelay(0.3f);
            }
            return this;
        }
        
        /// <summary>
        /// Show this instance.
        /// </summary>
        public GardenTileBar Show()
        {
            // Show always restarts from an empty, transparent bar, whatever state a pooled
            // instance was left in.
            bar.rectTransform.DOKill();
            bar.rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.anchoredPosition = new Vector2(0, 0);
            canvasGroup.alpha = 0;

            canvasGroup.DOFade(1, 0.5f);

            return this;
        }

        /// <summary>
        /// Remove this instance.
        /// </summary>
        public void Remove()
        {
            canvasGroup.DOKill();
            // Destroy runs only after the fade completes. DOKill first stops any fade already
            // running.
            canvasGroup.DOFade(0, 0.2f).OnComplete(Destroy);
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public override void Destroy()
        {
            bar.rectTransform.DOKill();
            canvasGroup.DOKill();
            // Alpha is restored to 1 before the instance goes back to the pool.
            canvasGroup.alpha = 1.0f;
            base.Destroy();
        }




    }
}
