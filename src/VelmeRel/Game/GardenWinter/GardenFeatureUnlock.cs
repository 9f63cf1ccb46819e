using System;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden feature unlock.
    /// </summary>
    [Serializable]
    public class GardenFeatureUnlock
    {
        /// <summary>
        /// The feature.
        /// </summary>
        public GardenFeature feature;
        /// <summary>
        /// The unlock level.
        /// </summary>
        public int unlockLevel;
    }
}
