namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden level goal.
    /// </summary>
    public class GardenLevelGoal
    {
        /// <summary>
        /// The produce.
        /// </summary>
        public GardenProduceType produce;
        /// <summary>
        /// The amount.
        /// </summary>
        public int amount;
        /// <summary>
        /// The target.
        /// </summary>
        public int target;
    }
}
