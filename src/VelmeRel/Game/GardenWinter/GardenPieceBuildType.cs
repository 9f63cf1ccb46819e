namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// How a new piece is made: from the level's odds, from saved data, or the tutorial's next piece.
    /// </summary>
    public enum GardenPieceBuildType
    {
        RANDOM,
        /// <summary>
        /// Build allocates no tiles for CUSTOM.
        /// </summary>
        CUSTOM,
        TUTORIAL
    }
}
