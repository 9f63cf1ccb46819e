namespace DriftwoodIsland
{
	/// <summary>
	/// The frame rate the game asks for: low while idle, high while a card is dragged.
	/// </summary>
	public enum TargetFPS
	{
		/// <summary>
		/// LOW is 0 and HIGH is 1, which matters wherever these values are stored or compared as
		/// ints.
		/// </summary>
		LOW,
		HIGH
	}
}
