namespace VelmeRel.Game.Garden {
    /// <summary>
    /// What a piece puts on a tile (saved as its number: NONE is an empty place).
    /// </summary>
    public enum GardenAdditionType {
        NONE,
        WATER,
        SUN,
        SHOVEL,
        HIBISKUS,
        FERN,
        SUNFLOWER,
        LOTUS,
        CACTUS,
        ROSE,
        CLICK,
        SPECIAL_RAIN,
        SPECIAL_SUN,
        SPECIAL_RAINBOW
    }
}
