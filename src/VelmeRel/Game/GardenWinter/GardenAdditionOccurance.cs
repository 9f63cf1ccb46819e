namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden addition occurance.
    /// </summary>
    public class GardenAdditionOccurance
    {
        /// <summary>
        /// The type.
        /// </summary>
        public GardenAdditionType type;
        /// <summary>
        /// The value.
        /// </summary>
        public int value;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelmeRel.Game.GardenWinter.GardenAdditionOccurance"/> class.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="value">Value.</param>
        public GardenAdditionOccurance(GardenAdditionType type, int value)
        {
            // Pairs an addition type with its relative weight for GetRandomAddition.
            // GardenLevel.AddOccurance stores only weights above zero, but this constructor
            // accepts any value.
            this.type = type;
            this.value = value;
        }


    }
}
