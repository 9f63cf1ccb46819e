using DG.Tweening;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	/// <summary>
	/// The logbook's scroll view, which reads like a chat: new entries come in at the bottom and the
	/// view moves down to them, at once or scrolling over a time.
	/// </summary>
	public class ScrollRectChat : ScrollRect
	{
		private Tween scroll;

		public void MoveToBottom()
		{
			StopScroll();
			verticalNormalizedPosition = 0f;
		}

		public void ScrollToBottom(float duration)
		{
			StopScroll();
			if (duration <= 0f)
			{
				verticalNormalizedPosition = 0f;
				return;
			}
			scroll = DOTween.To(() => verticalNormalizedPosition, (x) => verticalNormalizedPosition = x, 0f, duration).SetEase(Ease.OutQuad);
		}

		private void StopScroll()
		{
			if (scroll != null)
			{
				scroll.Kill(false);
				scroll = null;
			}
		}
	}
}
