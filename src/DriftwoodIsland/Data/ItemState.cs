/*
 * Three item states, numbered 0 to 2; HIDDEN is 0, the default.
 */
namespace DriftwoodIsland.Data
{
	public enum ItemState
	{
		HIDDEN,
		ANIMATING,
		DISPLAYED
	}
}
