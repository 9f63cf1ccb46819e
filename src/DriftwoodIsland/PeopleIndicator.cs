/*
 * Shows which person is selected as "current/total" between left and right arrow buttons. Button
 * clicks are forwarded to the OnNavigateLeft and OnNavigateRight events, and the indicator starts
 * hidden. Set stores the index and count, and Refresh animates the indicator shown or hidden
 * depending on whether the count is positive.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class PeopleIndicator : BasicView
    {
        protected string textStr;

        [SerializeField]
        protected TextMeshProUGUI peopleCountText;
        [SerializeField]
        protected RectTransform leftArrow;
        [SerializeField]
        protected RectTransform rightArrow;
        [SerializeField]
        protected Button left;
        [SerializeField]
        protected Button right;
        [SerializeField]
        protected RectTransform rectTransform;

        private int _current;
        private int _count;

        public UnityEvent OnNavigateLeft = new UnityEvent();
        public UnityEvent OnNavigateRight = new UnityEvent();

        protected override void Awake()
        {
            base.Awake();
            // Each button only raises its event; handling navigation is left to the event's
            // listeners.
            left.onClick.AddListener(OnNavigateLeft.Invoke);
            right.onClick.AddListener(OnNavigateRight.Invoke);
            Hide();
        }

        public void Set(int current, int count)
        {
            _current = current;
            _count = count;

            Refresh();
        }

        public override void Refresh()
        {
            // Killing the running tweens first keeps a quick Set call from racing a previous show
            // or hide animation.
            rectTransform.DOKill();
            leftArrow.DOKill();
            rightArrow.DOKill();

            if (_count > 0)
            {
                Show();
            }
            else
            {
                Hide();
            }

            // textStr is rebuilt only in Show, so while hidden the text keeps its last value.
            peopleCountText.text = textStr;
        }


        private void Show()
        {
            // The index is zero-based and shown one-based; for example, current 0 and count 3 give
            // "1/3".
            textStr = string.Format("{0}/{1}", _current + 1, _count);


            rectTransform.DOSizeDelta(new Vector2(46f, rectTransform.sizeDelta.y), 0.4f).SetEase(Ease.OutQuad);
            peopleCountText.rectTransform.DOScale(1, 0.2f).SetEase(Ease.InQuad);
            leftArrow.DOScale(1, 0.2f).SetEase(Ease.InQuad);
            rightArrow.DOScale(1, 0.2f).SetEase(Ease.InQuad);
        }
        private void Hide()
        {
            // Hiding sets the width to 86 and scales the text and arrows to zero, the reverse of
            // Show's 46 and scale one.
            rectTransform.DOSizeDelta(new Vector2(86f, rectTransform.sizeDelta.y), 0.4f).SetEase(Ease.OutQuad);
            peopleCountText.rectTransform.DOScale(0, 0.2f).SetEase(Ease.InQuad);
            leftArrow.DOScale(0, 0.2f).SetEase(Ease.InQuad);
            rightArrow.DOScale(0, 0.2f).SetEase(Ease.InQuad);
        }
    }
}
