namespace VelmeRel.Game.Garden {
    /// <summary>
    /// How a new piece is made: from the level's odds, from saved data, a shovel, or the tutorial's next piece.
    /// </summary>
    public enum GardenPieceBuildType {
        /// <summary>
        /// Values are implicit, starting at 0; reordering renumbers every member.
        /// </summary>
        RANDOM,
        CUSTOM,
        SHOVEL,
        TUTORIAL
    }
}
