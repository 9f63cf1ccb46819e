/*
 * Three rarity grades numbered 0 to 2; COMMON is the default 0.
 */
namespace DriftwoodIsland.Data
{
	public enum RarityType
	{
		COMMON,
		RARE,
		EPIC
	}
}
