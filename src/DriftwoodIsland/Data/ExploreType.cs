/*
 * The kind held in Explore.Type; Default is 0, Gift is 4.
 */
namespace DriftwoodIsland.Data
{
	public enum ExploreType
	{
		Default,
		Friend,
		Hunt,
		Pirates,
		Gift
	}
}
