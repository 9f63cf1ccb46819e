/*
 * Skill change reasons numbered 0 to 3; NONE is the default 0.
 */
namespace DriftwoodIsland.Data
{
	public enum SkillChangeReason
	{
		NONE,
		TOOL,
		HAT,
		CONSUMABLE
	}
}
