/*
 * The kind held in Assignment.Type: PRODUCTION is 0, LABOUR is 1.
 */
namespace DriftwoodIsland.Data
{
	public enum AssignmentType
	{
		PRODUCTION,
		LABOUR
	}
}
