namespace DriftwoodIsland
{
	/// <summary>
	/// An empty stat row that keeps a gap between the stats of a handle.
	/// </summary>
	public class SpacerStatView : StatView
	{
	}
}
