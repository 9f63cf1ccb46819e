namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden piece occurance.
    /// </summary>
    public class GardenPieceOccurance
    {
        /// <summary>
        /// The type.
        /// </summary>
        public GardenPieceType type;
        /// <summary>
        /// The value.
        /// </summary>
        public int value;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelmeRel.Game.GardenWinter.GardenPieceOccurance"/> class.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="value">Value.</param>
        public GardenPieceOccurance(GardenPieceType type, int value)
        {
            // Pairs a piece type with its relative weight for GetRandomPiece.
            // GardenLevel.AddOccurance stores only weights above zero, but this constructor
            // accepts any value.
            this.type = type;
            this.value = value;
        }
    }
}
