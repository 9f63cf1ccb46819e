using System;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden reward config.
    /// </summary>
    [Serializable]
    public class GardenRewardConfig
    {
        /// <summary>
        /// The unlock identifier.
        /// </summary>
        public string unlockId;
        /// <summary>
        /// The icon.
        /// </summary>
        public Sprite icon;
        /// <summary>
        /// The icon header.
        /// </summary>
        public Sprite iconHeader;
        /// <summary>
        /// The text of the level.
        /// </summary>
        public string levelText;
        /// <summary>
        /// The text of the level sub.
        /// </summary>
        public string levelTextSub;
        /// <summary>
        /// The level i18n.
        /// </summary>
        public int levelI18n;
        /// <summary>
        /// The level sub i18n.
        /// </summary>
        public int levelSubI18n;

        /// <summary>
        /// Gets the text of the level.
        /// </summary>
        public string LevelText{
            get
            {
                string result = null;
                // A levelI18n of -1 means there is no localization key. levelText is also used
                // when Localization.Get returns null.
                if (levelI18n != -1)
                {
                    result = Localization.Get(levelI18n);
                }
                return result == null ? levelText : result;
            }
        }

        /// <summary>
        /// Gets the text of the level sub.
        /// </summary>
        public string LevelTextSub
        {
            get
            {
                string result = null;
                // The sub text falls back on its own, so the main text can be localized while the
                // sub text uses the raw string, or the other way round.
                if (levelSubI18n != -1)
                {
                    result = Localization.Get(levelSubI18n);
                }
                return result == null ? levelTextSub : result;
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:VelmeRel.Game.GardenWinter.GardenRewardConfig"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:VelmeRel.Game.GardenWinter.GardenRewardConfig"/>.</returns>
        public override string ToString()
        {
            // This goes through the properties, so it may call Localization.Get and prints the
            // localized text rather than the raw fields.
            return string.Format("[GardenRewardConfig: UnlockId={0}, LevelText={1}, LevelTextSub={2}]", unlockId, LevelText, LevelTextSub);
        }
    }
}
