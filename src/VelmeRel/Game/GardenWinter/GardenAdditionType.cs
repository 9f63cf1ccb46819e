namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// What a piece puts on a tile (saved as its number: NONE is an empty place).
    /// </summary>
    public enum GardenAdditionType
    {
        NONE,
        SUN,
        WATER,
        WORM,
        SNOWBALL,
        PINECONE,
        EGG,
        CLICK,
        SPECIAL_RAIN,
        SPECIAL_SUN,
        SPECIAL_RAINBOW
    }
}
