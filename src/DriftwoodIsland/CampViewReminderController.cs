using DG.Tweening;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The reminder that points the player to the camp when every person is out working: shown when
	/// the people view runs empty, hidden when people are back. It moves down with the location handles
	/// when they are hidden for the camp view, and up again when they come back.
	/// </summary>
	public class CampViewReminderController : MonoBehaviour
	{
		[SerializeField]
		private GameObject reminder;

		[SerializeField]
		private RectTransform container;

		[SerializeField]
		private float upPositionY = 0f;

		[SerializeField]
		private float downPositionY = -60f;

		[SerializeField]
		private float moveDuration = 0.3f;

		public void ShowReminder()
		{
			if (!reminder.activeSelf)
			{
				reminder.SetActive(true);
			}
		}

		public void HideReminder()
		{
			if (reminder.activeSelf)
			{
				reminder.SetActive(false);
			}
		}

		public void MoveUp()
		{
			Move(upPositionY);
		}

		public void MoveDown()
		{
			Move(downPositionY);
		}

		private void Move(float y)
		{
			container.DOKill(false);
			container.DOAnchorPos(new Vector2(container.anchoredPosition.x, y), moveDuration).SetEase(Ease.OutBack);
		}
	}
}
