/*
 * Draws one item amount as a gain badge or a cost badge. Setting ItemAmount triggers Refresh.
 * Refresh loads the item's group icon and chooses the background sprite and colours from the
 * change type. For a cost, that choice also depends on whether the amount can be paid. It then
 * formats a signed number into the text. The icon and the text are reassigned only when they
 * differ from what is shown, so repeated refreshes skip native resizing and text rebuilds.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Stat view with a change penalty/gain
    /// </summary>
    public class ItemAmountStatView : StatView
    {
        [SerializeField]
        protected Color defaultInsideColor;

        [SerializeField]
        protected Color defaultOutsideColor;

        [SerializeField]
        protected Color costMissingColor = Color.white;

        [SerializeField]
        protected Color costHaveColor = Color.white;

        /// <summary>
        /// Set this through Type before assigning ItemAmount, because the ItemAmount setter
        /// refreshes at once with whatever type is stored.
        /// </summary>
        protected ChangeType type;

        private Sprite currentIconSprite;

        protected Color insideColor = Color.white;

        protected Color outlineColor = Color.white;

        [SerializeField]
        protected Sprite gainSprite;

        [SerializeField]
        protected Color gainColor;

        [SerializeField]
        protected Sprite costMissingSprite;

        [SerializeField]
        protected Sprite costHaveSprite;

        protected Sprite backgroundSprite;

        protected ItemAmount itemAmount;
        protected string changeStr = string.Empty;
        public ChangeType Type { set => type = value; }
        public ItemAmount ItemAmount
        {
            get => itemAmount;
            set
            {
                itemAmount = value;
                Refresh();
            }
        }

        public override void Init()
        {
            // Clearing the amount makes Refresh return early until a new amount is assigned.
            itemAmount = null;
            base.Init();
        }

        public override void Refresh()
        {
            if (itemAmount == null)
                return;

            currentIconSprite = Collection.GetIcon<string>(itemAmount.Item.IconInfo.GroupIconId, Collection.IconType.Id);
            if (iconImage.sprite != currentIconSprite)
            {
                iconImage.sprite = currentIconSprite;
                DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
            }

            var systemFloat = 0f;

            if (type == ChangeType.Gain)
            {
                systemFloat = itemAmount.Current;
                backgroundSprite = gainSprite;
                outlineColor = gainColor;
                insideColor = defaultInsideColor;
            }
            else
            {
                // A cost shows the negated Max, so Max 5 is formatted from -5, while a gain shows
                // Current as it is.
                systemFloat = -itemAmount.Max;
                
                outlineColor = defaultOutsideColor;
                if (itemAmount.CanPay())
                {
                    backgroundSprite = costHaveSprite;
                    insideColor = costHaveColor;
                }
                else
                {
                    backgroundSprite = costMissingSprite;
                    insideColor = costMissingColor;                    
                }
            }

            if (fullImage.sprite != backgroundSprite)
            {
                fullImage.sprite = backgroundSprite;
            }


            var checkStr = DisplayUtil.ToString(systemFloat, 0f, showCurrent, showMax, showSign, true, 2);

            // changeStr caches the last text, so an unchanged string does not reassign
            // statText.text.
            if ( checkStr != changeStr)
            {
                changeStr = checkStr;
                statText.text = changeStr;
            }
        }

    }
}
