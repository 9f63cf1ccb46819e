/*
 * Shows an item modifier's icon and its DisplayUtil text. Assigning ItemModifier refreshes the
 * base view first, then fills the icon and text only when a modifier is present.
 */
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
    public class LaborProductionStatView : StatView
    {
        protected ItemModifier itemModifier;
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
            base.Init();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (itemModifier == null)
                return;

            // The icon is reloaded and resized to the sprite's native size on every Refresh,
            // without comparing it to the current sprite.
            iconImage.sprite = Collection.GetIcon<string>(itemModifier.Item.IconInfo.GroupIconId, Collection.IconType.Id);
            DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);

            if (itemModifier != null)
            {
                statText.text = DisplayUtil.ToString(itemModifier);
            }

        }
    }
}
