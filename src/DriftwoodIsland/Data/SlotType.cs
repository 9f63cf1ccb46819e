/*
 * Slot kinds numbered 0 to 4; None is 0, the default.
 */
namespace DriftwoodIsland.Data
{
	public enum SlotType
	{
		None,
		Camp,
		Explore,
		FriendExplore,
		HuntExplore
	}
}
