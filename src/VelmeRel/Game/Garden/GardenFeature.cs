namespace VelmeRel.Game.Garden {
    /// <summary>
    /// Parts of the garden that unlock with the level.
    /// </summary>
    public enum GardenFeature {
        /// <summary>
        /// Each feature becomes available at the level given by its GardenFeatureUnlock entry.
        /// </summary>
        STORAGE,
        CARDPACK,
        SPECIAL_DISCARD,
        SPECIAL_BOMB,
        SPECIAL_MOVES
    }
}
