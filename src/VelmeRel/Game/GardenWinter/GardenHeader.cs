/*
 * Drives the level header: the reward icon, the level counter, one goal widget per level goal and
 * the remaining-moves counter. Init stores the garden and subscribes to the model's level-change
 * event, then builds everything once by calling OnLevelUpdate. Each level change clears the goal
 * widgets, spawns new ones from the pool and subscribes OnScoreUpdate to that level's score event.
 * OnScoreUpdate refreshes the moves text and plays a punch on the counter when the count changes.
 * Destroy clears the widgets and unsubscribes from both events, so it must run while garden is
 * still set.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenHeader : BaseBehaviour
    {
        [SerializeField] private Image rewardImage;
        [SerializeField] private TextMeshProUGUI levelText;
        [SerializeField] private TextMeshProUGUI movesText;
        [SerializeField] private RectTransform goalHolder;
        [SerializeField] private GameObject movesObject;
        [SerializeField] private Sprite moveWarning;
        [SerializeField] private Image moveImage;
        [SerializeField] public RectTransform rewardGenieTarget;

        /// <summary>
        /// Rebuilt on each level change; GetProduceTarget and CommitScore work over this list.
        /// </summary>
        private List<GardenGoalItem> goalItems = new List<GardenGoalItem>();
        /// <summary>
        /// Last moves value shown, so OnScoreUpdate can tell a real change from a plain refresh.
        /// </summary>
        private int prevMoves;

        private GameGarden garden;

        public void Init(GameGarden garden)
        {
            this.garden = garden;
            garden.model.OnLevelUpdate.AddListener(OnLevelUpdate);
            OnLevelUpdate();
        }

        private void OnLevelUpdate()
        {
            GardenLevel level = garden.model.level;
            if (level == null)
            {
                return;
            }

            // The sprite is null when there is no reward config. The icon is shown only when a
            // config exists and its unlockId does not start with "C_U".
            GardenRewardConfig reward = garden.GetRewardConfig(garden.model.level.reward);
            rewardImage.overrideSprite = reward?.iconHeader;
            rewardImage.SetNativeSize();
            rewardImage.gameObject.SetActive(reward != null && !reward.unlockId.StartsWith("C_U"));

            // Levels in a group show as "position/total", for example "3/10"; other levels show
            // only their number.
            if (level.groupId != null)
            {
                levelText.text = string.Format("{0}/{1}", (object)level.LevelInGroup(), (object)level.TotalLevelsInGroup());
            }
            else
            {
                levelText.text = level.LevelInGroup().ToString();
            }

            foreach (var item in goalItems)
            {
                item.Destroy();
            }

            goalItems.Clear();

            for (int a = 0; a < level.goals.Count; a++)
            {
                if (level.goals[a].produce == GardenProduceType.POINT)
                {
                    goalItems.Add(Pooler.Spawn<GardenGoalPointItem>("GardenGoalPointItem", this.goalHolder).Init(this.garden, level.goals[a]));
                }
                else
                {
                    goalItems.Add(Pooler.Spawn<GardenGoalItem>("GardenGoalItem", this.goalHolder).Init(this.garden, level.goals[a]));
                }
            }

            // With a movesMax of 0 or less the counter is hidden. The scale reset and DOKill stop
            // a punch left over from the previous level.
            movesObject.SetActive(level.movesMax > 0);
            movesObject.transform.localScale = Vector3.one;
            movesObject.transform.DOKill();
            // Seeding prevMoves before the first OnScoreUpdate keeps a new level from starting
            // with a punch.
            this.prevMoves = level.moves;

            level.OnScoreUpdate.AddListener(OnScoreUpdate);
            OnScoreUpdate();
        }

        public void CommitScore()
        {
            foreach (var goal in goalItems)
            {
                goal.CommitScore();
            }
        }

        private void OnScoreUpdate()
        {
            // Negative move counts show as 0. At 3 moves or fewer the warning sprite replaces the
            // normal one.
            this.movesText.text = Mathf.Max(0, garden.model.level.moves).ToString();
            moveImage.overrideSprite = garden.model.level.moves > 3 ? null : moveWarning;

            if (garden.model.level.moves != prevMoves)
            {
                if (movesObject.activeSelf)
                {
                    // The scale reset and DOKill come before the new punch, so quick changes in a
                    // row don't add their offsets together.
                    movesObject.transform.localScale = Vector3.one;
                    movesObject.transform.DOKill();
                    movesObject.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f, 10, 1f);
                }

                prevMoves = garden.model.level.moves;
            }
        }

        public IBlinkable GetProduceTarget(GardenProduceType type)
        {
            // Returns the first goal whose produce type matches, or null when none does. The
            // result serves as the place for a flying item to blink.
            foreach (var goal in goalItems)
            {
                if (goal.Goal.produce == type)
                {
                    return goal;
                }
            }

            return null;
        }

        public void Destroy()
        {
            foreach (var goal in goalItems)
            {
                goal.Destroy();
            }

            goalItems.Clear();
            movesObject.transform.localScale = Vector3.one;
            movesObject.transform.DOKill();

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
