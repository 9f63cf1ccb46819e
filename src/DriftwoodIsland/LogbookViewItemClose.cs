/*
 * A closing row that slides in from the left and, when clicked, plays the button sound and hides
 * the whole logbook view; its label is set through the write-only text property.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
namespace DriftwoodIsland {
    public class LogbookViewItemClose : LogbookViewItem {
        [SerializeField] private LayoutGroup layout;

        [SerializeField] private TextMeshProUGUI textHolder;
        
        protected override void ShowAnimate(float DELAY) {
            
            var time = 0.4f;
            var delay = DELAY;

            // The padding starts at (38 − spacing, spacing) and tweens to (0, 38) over 0.4 s, then
            // calls OnShow.
            var spacing = Mathf.CeilToInt((view.transform as RectTransform).rect.width) + 1;
            
            layout.padding = new RectOffset(-spacing + 38, spacing, 0, 0);
            showTween = DOTween.To(() => layout.padding, R => layout.padding = R, new RectOffset(0, 38, 0, 0), time).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(OnShow);
        }
        
        
        public string text {
            set { textHolder.text = value; }
        }
        
        
        public void OnClick() {
            AudioController.Play("button_click");
            view.Hide();
        }

        public override void Destroy() {
            base.Destroy();
        }
    }
}
