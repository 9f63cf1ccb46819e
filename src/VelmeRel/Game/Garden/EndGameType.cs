namespace VelmeRel.Game.Garden {
    /// <summary>
    /// State of the level after a move: over (won, out of moves, out of space) or going on (and why).
    /// </summary>
    public enum EndGameType {
        NONE,
        NO_END,
        WIN,
        NO_MOVES,
        NO_SPACE,
        NO_END_HAS_SPECIAL,
        NO_END_HAS_STORAGE,
        NO_END_STORAGE_EMPTY
    }
}
