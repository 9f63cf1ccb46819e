/*
 * Four rush kinds, numbered 0 to 3 in declaration order.
 */
namespace DriftwoodIsland.Data
{
	public enum RushType
	{
		VANILA,
		ORIGINAL,
		RELOADED,
		Jump
	}
}
