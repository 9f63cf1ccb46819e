namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Number of tiles in a piece.
    /// </summary>
    public enum GardenPieceType
    {
        TILE_1,
        TILE_2,
        TILE_3,
        TILE_4
    }
}
