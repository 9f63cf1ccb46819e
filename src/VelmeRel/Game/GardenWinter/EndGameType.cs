namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// State of the level after a move: going on, or over (won, out of moves, out of space).
    /// </summary>
    public enum EndGameType
    {
        NO_END,
        WIN,
        NO_MOVES,
        NO_SPACE
    }
}
