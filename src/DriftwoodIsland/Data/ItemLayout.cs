namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Where a character carries an item (read from the cookbook's "layout" attribute).
	/// </summary>
	public enum ItemLayout
	{
		NotSet,
		OnLeftHand,
		OnRightHand
	}
}
