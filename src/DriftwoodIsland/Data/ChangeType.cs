/*
 * Two kinds of change: Gain is 0, Cost is 1.
 */
namespace DriftwoodIsland.Data
{
	public enum ChangeType
	{
		Gain,
		Cost
	}
}
