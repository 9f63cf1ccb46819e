/*
 * Skill types numbered 0 to 7; NULL is 0, an unset field's value.
 */
namespace DriftwoodIsland.Data
{
	public enum SkillType
	{
		NULL,
		EXPLORE,
		FORAGE,
		BUILD,
		FIGHT,
		Vanilla,
		intelligence,
		max
	}
}
