/*
 * Shows a skill modifier as an icon for its skill type plus a change value drawn by
 * ChangableStatView. Refresh maps each of the four SkillType values to an icon id, and swaps and
 * natively resizes the icon only when the sprite differs. It then takes Current as the change when
 * that is nonzero, otherwise Max when that is nonzero.
 */
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Shows the effect after an activity is confirmed
    /// </summary>
    public class SkillModifierStatView : ChangableStatView
    {
        [SerializeField]
        private ComplexFontColor colorExplore;
        [SerializeField]
        private ComplexFontColor colorForage;
        [SerializeField]
        private ComplexFontColor colorBuild;
        [SerializeField]
        private ComplexFontColor colorFight;
        protected SkillModifier skillModifier;
        public SkillModifier SkillModifier
        {
            get => skillModifier;
            set
            {
                skillModifier = value;
                Refresh();
            }
        }

        private Sprite currentIconSprite;

        public override void Refresh()
        {
            // A type outside the four cases leaves checkSprite null, which clears the icon if a
            // sprite was shown.
            Sprite checkSprite = null;
            switch (skillModifier.Type)
            {
                case SkillType.EXPLORE:
                    checkSprite = Collection.GetIcon<string>("exT", Collection.IconType.Id);
                    break;
                case SkillType.FORAGE:
                    checkSprite = Collection.GetIcon<string>("frT", Collection.IconType.Id);
                    break;
                case SkillType.BUILD:
                    checkSprite = Collection.GetIcon<string>("buT", Collection.IconType.Id);
                    break;
                case SkillType.FIGHT:
                    checkSprite = Collection.GetIcon<string>("fiT", Collection.IconType.Id);
                    break;

            }

            // Caching the last sprite avoids recalculating the native size on every refresh.
            if (checkSprite != currentIconSprite)
            {
                currentIconSprite = checkSprite;
                iconImage.sprite = currentIconSprite;
                DisplayUtil.SetNativeSizeFromSprite(iconImage, iconImage.sprite);
            }

            // Example: Current 0 and Max 2 give a change of 2.
            if (skillModifier.Current != 0)
            {
                change = skillModifier.Current;
            }
            else if (skillModifier.Max != 0)
            {
                change = skillModifier.Max;
            }

            base.Refresh();
        }
    }
}
