/*
 * Shows an item modifier's icon, amount and background on a stat panel, styled either as a gain or
 * as a cost. Assigning ItemModifier stores it and calls Refresh, which picks the icon, the
 * background sprite and the colors from the change type and, for costs, from whether the shop says
 * the modifier can be paid, then writes the formatted amount. Set Type before ItemModifier,
 * because the setter's Refresh reads the type right away.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Stat view with a change penalty/gain
    /// </summary>
    public class ItemModifierStatView : StatView
    {
        [SerializeField]
        protected Color defaultInsideColor;

        [SerializeField]
        protected Color defaultOutsideColor;

        [SerializeField]
        protected Color costMissingColor = Color.white;

        [SerializeField]
        protected Color costHaveColor = Color.white;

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

        protected ItemModifier itemModifier;

        protected string changeStr = string.Empty;
        /// <summary>
        /// Setting the type doesn't refresh the view, so it only shows at the next Refresh.
        /// </summary>
        public ChangeType Type { set => type = value; }

        public ItemModifier ItemModifier
        {
            get => itemModifier;
            set
            {
                itemModifier = value;
                Refresh();
            }
        }

        public override void Init()
        {
            // Clearing the modifier makes Refresh return early until a new modifier is assigned.
            itemModifier = null;
            base.Init();
        }

        public override void Refresh()
        {
            if (itemModifier == null)
                return;

            currentIconSprite = Collection.GetIcon<string>(itemModifier.Item.IconInfo.GroupIconId, Collection.IconType.Id);
            // The sprite and native size are set only when the icon changes, so the image isn't
            // resized on every refresh.
            if (iconImage.sprite != currentIconSprite)
            {
                iconImage.sprite = currentIconSprite;
                DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
            }

            var systemFloat = 0f;

            // Any type other than Gain is treated as a cost.
            if (type == ChangeType.Gain)
            {
                systemFloat = itemModifier.Current;
                backgroundSprite = gainSprite;
                outlineColor = gainColor;
                insideColor = defaultInsideColor;
            }
            else
            {
                systemFloat = itemModifier.Current;

                outlineColor = defaultOutsideColor;
                // A cost shows the "have" or the "missing" sprite and color, depending on whether
                // ShopManager can pay the modifier.
                if (ShopManager.instance.CanPay(itemModifier))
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

            var check = DisplayUtil.ToString(systemFloat, 0f, showCurrent, showMax, showSign, true, 2);
            // changeStr caches the last text, so the label is written only when the formatted
            // string differs, and it starts empty.
            if( check != changeStr)
            {
                changeStr = check;
                statText.text = changeStr;
            }
        }

    }
}
