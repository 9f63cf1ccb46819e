namespace DriftwoodIsland
{
	/// <summary>
	/// Where a dialog is in its show/hide cycle.
	/// </summary>
	public enum DialogState
	{
		CLOSED,
		OPENING,
		OPEN,
		CLOSING
	}
}
