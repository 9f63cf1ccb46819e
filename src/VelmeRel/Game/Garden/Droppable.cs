namespace VelmeRel.Game.Garden {
    /// <summary>
    /// Whether a piece can be put down at a place, and whether it would make vermin.
    /// </summary>
    public enum Droppable {
        NO,
        YES,
        YES_WITH_VERMIN
    }
}
