using System;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden reward.
    /// </summary>
    public class GardenReward
    {
        /// <summary>
        /// The type.
        /// </summary>
        public GardenRewardType type;
        /// <summary>
        /// The rarity.
        /// </summary>
        public GardenRewardRarity rarity;
        /// <summary>
        /// The unlock identifier.
        /// </summary>
        public string unlockId;
        /// <summary>
        /// The amount.
        /// </summary>
        public int amount = 1;

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:VelmeRel.Game.GardenWinter.GardenReward"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:VelmeRel.Game.GardenWinter.GardenReward"/>.</returns>
        public override string ToString()
        {
            // Only unlockId is printed, so two rewards with the same unlockId but a different
            // type, rarity or amount print the same.
            return string.Format("[GardenReward unlockId={0}]", unlockId);
        }
    }
}
