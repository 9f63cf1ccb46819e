namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden level state.
    /// </summary>
    public class GardenLevelState
    {
        /// <summary>
        /// The state.
        /// </summary>
        public string state;
        /// <summary>
        /// The amount.
        /// </summary>
        public int amount;
        /// <summary>
        /// The value.
        /// </summary>
        public int value;
        /// <summary>
        /// The position x.
        /// </summary>
        public int x = -1;
        /// <summary>
        /// The position y.
        /// </summary>
        public int y = -1;

    }
}
