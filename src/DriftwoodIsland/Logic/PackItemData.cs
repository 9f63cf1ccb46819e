namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// One line of a value pack's content: title, optional description and icon (PackItemView).
	/// </summary>
	public class PackItemData
	{
		public string title;
		public string description;
		public string iconId;
	}
}
