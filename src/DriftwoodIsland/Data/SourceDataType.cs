namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Where the cookbook is loaded from: the bytes included with the game, or the xml at the source urls.
	/// </summary>
	public enum SourceDataType
	{
		Included,
		Url
	}
}
