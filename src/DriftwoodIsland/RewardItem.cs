/*
 * A pooled reward row that shows a sprite at its native pixel size next to an amount, and despawns
 * back to the "views" pool when removed.
 */
using DriftwoodIsland.Data;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class RewardItem : UIBehaviour
    {
        [SerializeField] TextMeshProUGUI text;
        [SerializeField] Image icon;

        public RectTransform AnimationTarget { get { return icon.rectTransform; } }

        public void SetAmount(Sprite ICON, int AMOUNT)
        {
            icon.sprite = ICON;
            // Sizes the icon to the sprite's rect, so each sprite shows at its own pixel size.
            icon.rectTransform.sizeDelta = new Vector2(ICON.rect.width, ICON.rect.height);
            text.text = AMOUNT.ToString();
        }

        public void Remove()
        {
            PoolManager.Pools["views"].Despawn(transform);
        }
    }
}
