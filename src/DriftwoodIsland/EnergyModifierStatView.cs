/*
 * Turns an energy modifier into the change value that ChangableStatView draws: the current amount
 * if it is nonzero, otherwise the max if that is nonzero, otherwise zero.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
    /// <summary>
    /// Description: Shows the energy change of an activity.
    /// </summary>
    public class EnergyModifierStatView : ChangableStatView
    {
        protected EnergyModifier energyModifier;
        public EnergyModifier EnergyModifier
        {
            set
            {
                energyModifier = value;
                Refresh();
            }
        }
        public override void Refresh()
        {
            // Example: Current 0 and Max -5 give a change of -5, while Current 3 gives 3 whatever
            // Max holds.
            if (energyModifier.Current != 0)
            {
                change = energyModifier.Current;
            }
            else if (energyModifier.Max != 0)
            {
                change = energyModifier.Max;
            }
            else
            {
                change = 0;
            }

            base.Refresh();
        }
    }
}
