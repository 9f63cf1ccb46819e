/*
 * Shows the current garden level in the header: its number, reward icon, goal items and remaining
 * moves. Init subscribes to the model's level-update event, and each update rebuilds the goal
 * items from the pool. Each update also hooks the level's score-update event, which refreshes the
 * moves counter and punches it when the count changes. GetProduceTarget hands out the first goal
 * item for a produce type as an IBlinkable. Destroy returns the goal items to the pool and unhooks
 * both events.
 */
using System.Collections.Generic;
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden
{
	public class GardenHeader : BaseBehaviour
	{
		[SerializeField]
		private Image rewardImage;

		[SerializeField]
		private TMPro.TextMeshProUGUI levelText;

		[SerializeField]
		private TMPro.TextMeshProUGUI movesText;

		[SerializeField]
		private RectTransform goalHolder;

		[SerializeField]
		private GameObject movesObject;

		[SerializeField]
		private Sprite moveWarning;

		[SerializeField]
		private Image moveImage;

		[SerializeField]
		public RectTransform rewardGenieTarget;

		/// <summary>
		/// Move count at the last refresh; a punch animation plays only when the live count differs
		/// from it.
		/// </summary>
		private int prevMoves;

		private GameGarden garden;

		/// <summary>
		/// Goal items spawned for the current level; they are emptied back to the pool before each
		/// rebuild.
		/// </summary>
		private List<GardenGoalItem> goalItems = new List<GardenGoalItem>();

		public void Init(GameGarden garden)
		{
			this.garden = garden;
			garden.model.OnLevelUpdate.AddListener(OnLevelUpdate);
			// Called once directly so the header shows the level that already exists, not only
			// later changes.
			OnLevelUpdate();
		}

		private void OnLevelUpdate()
		{
			GardenLevel level = garden.model.level;
			// With no level the previous display stays as it was.
			if (level == null)
			{
				return;
			}
			GardenRewardConfig rewardConfig = garden.GetRewardConfig(garden.model.level.reward);
			// A missing reward config clears the override sprite, so the image falls back to its
			// base sprite.
			rewardImage.overrideSprite = ((rewardConfig == null) ? null : rewardConfig.icon);
			rewardImage.SetNativeSize();

			levelText.text = level.level.ToString();
			// Old goal items go back to the pool first so goals from a previous level never stay
			// in goalHolder.
			foreach (GardenGoalItem goalItem in goalItems)
			{
				goalItem.Destroy();
			}
			goalItems.Clear();
			for (int i = 0; i < level.goals.Count; i++)
			{
				// Point goals use their own prefab; every other produce type uses the generic goal
				// item.
				if (level.goals[i].produce == GardenProduceType.POINT)
				{
					goalItems.Add(Pooler.Spawn<GardenGoalPointItem>("GardenGoalPointItem", goalHolder).Init(garden, level.goals[i]));
					continue;
				}
				goalItems.Add(Pooler.Spawn<GardenGoalItem>("GardenGoalItem", goalHolder).Init(garden, level.goals[i]));
			}

			// Levels with movesMax of 0 or less have no move limit, so the counter is hidden.
			movesObject.SetActive(level.movesMax > 0);
			movesObject.transform.localScale = Vector3.one;
			movesObject.transform.DOKill();
			// Syncing prevMoves here makes the OnScoreUpdate call below refresh the text without a
			// punch.
			prevMoves = level.moves;

			level.OnScoreUpdate.AddListener(OnScoreUpdate);
			OnScoreUpdate();
		}

		public void CommitScore()
		{
			foreach (GardenGoalItem goalItem in goalItems)
			{
				goalItem.CommitScore();
			}
		}

		private void OnScoreUpdate()
		{
			// Negative move counts show as 0.
			movesText.text = Mathf.Max(0, garden.model.level.moves).ToString();
			// The warning sprite appears at 3 moves or fewer, e.g. 4 shows the normal image and 3
			// the warning.
			moveImage.overrideSprite = (garden.model.level.moves > 3 ? null : moveWarning);

			if (garden.model.level.moves != prevMoves)
			{
				if (movesObject.activeSelf)
				{
					// Scale is reset before killing the tween so a new punch always starts from
					// scale 1, not from mid-punch.
					movesObject.transform.localScale = Vector3.one;
					movesObject.transform.DOKill();
					movesObject.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f, 10, 1f);
				}
				prevMoves = garden.model.level.moves;
			}
		}

		/// <summary>
		/// Returns the first goal item whose produce matches, or null if the level has no such
		/// goal.
		/// </summary>
		public IBlinkable GetProduceTarget(GardenProduceType type)
		{
			foreach (GardenGoalItem goalItem in goalItems)
			{
				if (goalItem.Goal.produce == type)
				{
					return goalItem;
				}
			}
			return null;
		}

		public void Destroy()
		{
			foreach (GardenGoalItem goalItem in goalItems)
			{
				goalItem.Destroy();
			}
			goalItems.Clear();

			movesObject.transform.localScale = Vector3.one;
			movesObject.transform.DOKill();

			// Guards against Destroy being called before Init or twice; the score listener is
			// removed only from the level current at this point.
			if (garden != null)
			{
				if (garden.model.level != null)
				{
					garden.model.level.OnScoreUpdate.RemoveListener(OnScoreUpdate);
				}
				garden.model.OnLevelUpdate.RemoveListener(OnLevelUpdate);
			}
			garden = null;
		}
	}
}
