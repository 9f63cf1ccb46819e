namespace VelmeRel.Game.Garden {
    /// <summary>
    /// What a tile yields: points, a plant for the level goals, or a special effect.
    /// </summary>
    public enum GardenProduceType {
        /// <summary>
        /// POINT is 0, the value an unset field of this type holds.
        /// </summary>
        POINT,
        HIBISKUS,
        FERN,
        SUNFLOWER,
        LOTUS,
        CACTUS,
        ROSE,
        SPECIAL_RAIN,
        SPECIAL_SUN,
        SPECIAL_RAINBOW
    }
}
