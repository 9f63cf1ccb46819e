/*
 * Shows progress on one level goal as "amount / target" with the produce's icon and a completed
 * look. The score-update listener only prepares the new text; CommitScore puts it on screen, and
 * Blink calls CommitScore before its punch animation, so the number changes together with the
 * blink. Destroy removes the listener and resets the tweens before the item is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
	public class GardenGoalItem : Poolable, IBlinkable
	{
		[SerializeField]
		public Image back;
		[SerializeField]
		public Image icon;
		[SerializeField]
		public Image check;
		[SerializeField]
		public TextMeshProUGUI text;
		[SerializeField]
		public Sprite spriteCompleted;
		private GameGarden garden;
		private GardenLevelGoal goal;
		/// <summary>
		/// Text waiting to be shown; null means nothing is pending.
		/// </summary>
		private string targetScore = null;
		private bool targetCompleted;


		public GardenGoalItem Init(GameGarden garden, GardenLevelGoal goal)
		{
			this.garden = garden;
			this.goal = goal;

			// With a null goal the item shows "N/A" and never adds the listener, so OnScoreUpdate
			// cannot run without a goal.
			if (goal == null)
			{
				Debug.Log("Goal is null");
				text.text = "N/A";
				icon.sprite = null;
				return this;
			}

			icon.transform.localScale = Vector3.one;
			icon.sprite = garden.GetProduce(goal.produce).iconMini;
			icon.SetNativeSize();

			garden.model.level.OnScoreUpdate.AddListener(OnScoreUpdate);

			text.transform.localScale = Vector3.one;
			text.text = $"{goal.amount} / {goal.target}";
			targetCompleted = goal.amount >= goal.target;
			// back is optional; without it, reaching the target does not change the background,
			// the text or the check mark.
			if (back != null)
			{
				back.overrideSprite = targetCompleted ? spriteCompleted : null;
				text.gameObject.SetActive(!targetCompleted);
				check.gameObject.SetActive(targetCompleted);
			}
			targetScore = null;
			return this;
		}

		public GardenLevelGoal Goal => goal;

		public RectTransform BlinkTarget => icon.rectTransform;

		/// <summary>
		/// Applies any pending score, then punch-scales the icon and the text by up to 0.5 for 0.3
		/// seconds. The scale is reset before and after each punch so that overlapping blinks do
		/// not leave the icon or text a different size.
		/// </summary>
		public virtual void Blink()
		{
			CommitScore();
			icon.transform.localScale = Vector3.one;
			icon.transform.DOKill();
			icon.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.3f, 10, 1).OnComplete(() =>
			{
				icon.transform.localScale = Vector3.one;
			});

			text.transform.localScale = Vector3.one;
			text.transform.DOKill();
			text.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.3f, 10, 1).OnComplete(() =>
			{
				text.transform.localScale = Vector3.one;
			});
		}

		public void CommitScore()
		{
			// Does nothing unless a score update arrived since the last commit.
			if (targetScore == null) return;

			text.text = targetScore;
			targetScore = null;

			if (back != null)
			{
				back.overrideSprite = targetCompleted ? spriteCompleted : null;
				text.gameObject.SetActive(!targetCompleted);
				check.gameObject.SetActive(targetCompleted);
			}
		}

		/// <summary>
		/// Only records the new text and the completion flag; nothing visible changes until
		/// CommitScore.
		/// </summary>
		private void OnScoreUpdate()
		{
			targetScore = $"{goal.amount} / {goal.target}";
			targetCompleted = goal.amount >= goal.target;
		}

		public override void Destroy()
		{
			targetScore = null;
			icon.transform.DOKill();
			icon.transform.localScale = Vector3.one;

			text.transform.DOKill();
			text.transform.localScale = Vector3.one;

			// The level may already be gone when the item is torn down, so removing the listener
			// is skipped in that case.
			if (garden != null && garden.model != null && garden.model.level != null)
			{
				garden.model.level.OnScoreUpdate.RemoveListener(OnScoreUpdate);
			}
			goal = null;
			garden = null;
			base.Destroy();
		}
	}
}
