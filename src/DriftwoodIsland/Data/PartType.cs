/*
 * Two part kinds; Default is 0, the value an unset field holds.
 */
namespace DriftwoodIsland.Data
{
	public enum PartType
	{
		Default,
		Refinement
	}
}
