namespace VelmeRel.Game.Garden {
    /// <summary>
    /// What a won level gives: essence, a bird of a kind, or an unlock.
    /// </summary>
    public enum GardenRewardType {
        /// <summary>
        /// ESSENCE is 0, the value an unset field of this type holds.
        /// </summary>
        ESSENCE,
        ROOSTER,
        PIGEON,
        KIWI,
        WOODPECKER,
        UNLOCK
    }
}
