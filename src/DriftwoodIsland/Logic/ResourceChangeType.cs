/*
 * Tags each item change with its kind, such as a forage gain or a shop cost or purchase.
 */
namespace DriftwoodIsland.Logic
{
	public enum ResourceChangeType
	{
		Gain,
		Cost,
		Buy,
		Used,
		Found
	}
}
