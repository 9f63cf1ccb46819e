namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Parts of the garden that unlock with the level.
    /// </summary>
    public enum GardenFeature
    {
        /// <summary>
        /// The only member, so storage is the one level-gated part listed.
        /// </summary>
        STORAGE
    }
}
