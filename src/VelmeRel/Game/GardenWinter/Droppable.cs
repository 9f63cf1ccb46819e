namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Whether a piece can be put down at a place.
    /// </summary>
    public enum Droppable
    {
        NO,
        YES,
        YES_WITH_VERMIN
    }
}
