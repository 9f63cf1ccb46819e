/*
 * Declares two stat kinds, Person and Bird; Person is zero.
 */
namespace DriftwoodIsland
{
	public enum PeopleStatType
	{
		Person,
		Bird
	}
}
