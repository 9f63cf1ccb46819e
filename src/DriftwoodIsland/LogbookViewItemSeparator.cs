/*
 * A separator row whose bar grows vertically from zero to full scale in 0.1 s after the given
 * delay, then calls OnShow.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace DriftwoodIsland {
    public class LogbookViewItemSeparator : LogbookViewItem {

        [SerializeField] private RectTransform imageBar;
        
        protected override void ShowAnimate(float DELAY) {
            
            var time = 0.1f;
            var delay = DELAY;

            imageBar.localScale = new Vector2(1f, 0f);

            showTween = imageBar.DOScaleY(1f, time).SetDelay(delay).OnComplete(OnShow);
        }
    }
}
