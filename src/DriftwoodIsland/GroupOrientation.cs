namespace DriftwoodIsland
{
	/// <summary>
	/// The side a group of views (or a tag) opens towards.
	/// </summary>
	public enum GroupOrientation
	{
		None,
		Top,
		Bottom,
		Left,
		Right
	}
}
