using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// Logic for DriftwoodIsland.Data.Skill
    /// </summary>
    public static class SkillExtension
    {
        /// <summary>
        /// Obtains a int to identify absolute changes to a skill
        /// i.e. explore 1,2,3 buildtime 1,2 / forage 1 etc.
        /// </summary>
        /// <returns>The number representing how much work
        /// this skill can do / generate (ceiling)</returns>
        public static Change Work (this Skill skill)
        {
            // Only current carries the skill, rounded up by Mathf.Ceil: a Current of 2.1 gives 3.
            // Min and max always stay 0.
            return new Change()
            {
                min = 0,
                max = 0,
                current = Mathf.Ceil(skill.Current)
            };
        }
    }
}
