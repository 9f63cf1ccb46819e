/*
 * The three states Assignment.State can take, numbered 0 to 2.
 */
namespace DriftwoodIsland.Data
{
	public enum AssignmentState
	{
		NEUTRAL,
		READY,
		WORK
	}
}
