/*
 * A dialog that lists every visible achievement as a pooled AchievementItem inside the scroll
 * content. Items are spawned when the dialog starts showing and despawned after it hides, and
 * achievements are saved at that point. Whenever an item raises OnComplete, the whole list is
 * rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using PathologicalGames;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class AchievementsView : DialogView
    {
        [SerializeField]
        ScrollRect scrollRect;

        List<AchievementItem> items = new List<AchievementItem>();

        public void ShowDelayed(float DELAY)
        {
            OnShowStart();

            // Stops any running size tween, collapses the height to 62, then grows it to 430 after
            // DELAY with an overshoot ease, and calls OnShowEnd when done.
            rectTransform.DOKill(false);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 62f);
            rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 430f), 0.5f).SetDelay(DELAY).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
        }

        protected override void OnShowStart()
        {
            AddItems();

            base.OnShowStart();
        }

        protected override void OnHideEnd()
        {
            base.OnHideEnd();

            ClearItems();
            AchievementManager.instance.Save();
        }

        void AddItems()
        {
            // Clearing first lets rebuilds after a completion replace the rows instead of
            // duplicating them.
            ClearItems();

            List<Achievement> achievements = AchievementManager.instance.achievements;

            for (int i = 0; i < achievements.Count; i++)
            {
                Achievement a = achievements[i];
                if (!a.IsVisible) continue;
                AchievementItem item = PoolManager.Pools["views"].Spawn("AchievementItem", scrollRect.content).GetComponent<AchievementItem>();
                item.OnComplete.AddListener(OnAchievementComplete);
                item.Init(a);
                items.Add(item);
            }

            SettingsButton.UpdateAchievementCounter();
        }

        void OnAchievementComplete()
        {
            AddItems();
        }

        void ClearItems()
        {
            foreach (AchievementItem item in items)
            {
                if (item == null) continue;
                // The listener is removed and the row unbound before despawning, so a pooled
                // instance keeps no links to this view or its achievement.
                item.OnComplete.RemoveListener(OnAchievementComplete);
                item.Destroy();
                PoolManager.Pools["views"].Despawn(item.transform);
            }

            items.Clear();
        }
    }
}
