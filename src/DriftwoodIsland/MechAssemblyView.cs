/*
 * A labor card used for mechs. Its Refresh replaces LaborView's without calling it, so it only
 * swaps the selected and normal shadows and backgrounds: no stats, slots or animator. EnterMech
 * and ExitMech find the Mech whose id is the model id with "labor_" removed. They board the
 * assigned people or exit, then refresh the labor view either way.
 */
using System.Linq;
using UnityEngine;

using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class MechAssemblyView : LaborView
    {
        public override void Refresh()
        {
            if (selected)
            {
                iconShadowActive.enabled = true;
                iconShadowNormal.enabled = false;

                if (!backSelected.gameObject.activeSelf)
                {
                    backSelected.gameObject.SetActive(true);
                }

                if (backNormal.gameObject.activeSelf)
                {
                    backNormal.gameObject.SetActive(false);
                }
            }
            else
            {
                iconShadowActive.enabled = false;
                iconShadowNormal.enabled = true;

                if (backSelected.gameObject.activeSelf)
                {
                    backSelected.gameObject.SetActive(false);
                }
                if (!backNormal.gameObject.activeSelf)
                {
                    backNormal.gameObject.SetActive(true);
                }
            }
        }

        private void EnterMech()
        {
            // Removes every "labor_" occurrence. For example, "labor_a" looks up "a". If no mech
            // is found, the refresh still runs.
            var mech = Collection.GetObject<Mech>(Model.Id.Replace("labor_", string.Empty));

            if (mech != null)
            {
                // ToList passes a new list holding the assigned people.
                mech.Enter(model.Assignment.People.ToList());
            }

            Game.LaborView.Refresh();
        }

        private void ExitMech()
        {
            var mech = Collection.GetObject<Mech>(Model.Id.Replace("labor_", string.Empty));

            if (mech != null)
            {
                mech.Exit();
            }

            Game.LaborView.Refresh();
        }
    }
}
