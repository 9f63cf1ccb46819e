using System;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden produce config.
    /// </summary>
    [Serializable]
    public class GardenProduceConfig
    {
        /// <summary>
        /// The type.
        /// </summary>
        public GardenProduceType type;
        /// <summary>
        /// The icon.
        /// </summary>
        public Sprite icon;
        /// <summary>
        /// The icon mini.
        /// </summary>
        public Sprite iconMini;
        /// <summary>
        /// The text of the level.
        /// </summary>
        public string levelText;
        /// <summary>
        /// The level i18n.
        /// </summary>
        public int levelI18n;

        /// <summary>
        /// Gets the text of the level.
        /// </summary>
        public string LevelText{
            get
            {
                string result = null;
                // A levelI18n of -1 means there is no localization key. levelText is also used
                // when Localization.Get returns null for the key.
                if (levelI18n != -1)
                {
                    result = Localization.Get(levelI18n);
                }
                return result == null ? levelText : result;
            }
        }
    }
}
