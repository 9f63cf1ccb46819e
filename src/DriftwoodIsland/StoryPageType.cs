namespace DriftwoodIsland
{
	/// <summary>
	/// A story page's kind: a page of text with choices, or the part shop shown after a search.
	/// </summary>
	public enum StoryPageType
	{
		Choice,
		/// <summary>
		/// Choice is 0, so an unset value means Choice.
		/// </summary>
		PartShop
	}
}
