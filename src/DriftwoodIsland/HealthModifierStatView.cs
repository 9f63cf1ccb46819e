/*
 * Feeds a health modifier's change into ChangableStatView. Assigning HealthModifier refreshes at
 * once, and Refresh takes Current when it is nonzero, otherwise Max when that is nonzero, before
 * the base class draws it.
 */
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Shows the health changes on characters after a confirmed activity.
    /// </summary>
    public class HealthModifierStatView : ChangableStatView
    {
        protected HealthModifier healthModifier;
        public HealthModifier HealthModifier
        {
            set
            {
                healthModifier = value;
                Refresh();
            }
        }
        public override void Refresh()
        {
            // Example: Current 0 and Max 10 give a change of 10.
            if (healthModifier.Current != 0)
            {
                change = healthModifier.Current;
            }
            else if (healthModifier.Max != 0)
            {
                change = healthModifier.Max;
            }
            base.Refresh();
        }
    }
}
