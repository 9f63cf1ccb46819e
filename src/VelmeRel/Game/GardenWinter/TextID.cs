namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Localization keys of the winter garden's texts.
    /// </summary>
    public static class TextID
    {
        /// <summary>
        /// These are fixed keys. Changing a value makes the code point at a different text entry.
        /// </summary>
        public const int LEVEL = 536;
        public const int TO_DO = 543;
        public const int REWARD = 544;
    }
}
