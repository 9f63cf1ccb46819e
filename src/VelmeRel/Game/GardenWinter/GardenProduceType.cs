namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// What a tile yields: points, a produce for the level goals, or a special effect.
    /// </summary>
    public enum GardenProduceType
    {
        /// <summary>
        /// POINT is the enum's zero value, and so the default.
        /// </summary>
        POINT,
        FISH,
        IGLOO,
        CAVEMAN,
        SNOWMAN,
        PINE,
        PENGUIN,
        SPECIAL_RAIN,
        SPECIAL_SUN,
        SPECIAL_RAINBOW
    }
}
