namespace DriftwoodIsland
{
	/// <summary>
	/// What a person card's animation does: nothing yet, comes into the people view, or leaves it.
	/// </summary>
	public enum PersonAnimationType
	{
		None,
		Add,
		Remove
	}
}
