/*
 * Tutorial step that allows any selection and deployment, and any panel except people, settings
 * and shop. It ends once the person with the configured id has no energy left while not sealed.
 */
using DG.Tweening;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Tutorial
{
    public class KillPersonPart : TutorialPart
    {
        [UnityEngine.SerializeField]
        private string id = string.Empty;

        public override bool CanSelect(string ID)
        {
            return true;
        }

        public override bool CanOpen(string ID)
        {
            return ID != "people" && ID != "settings" && ID != "shop";
        }

        public override bool CanDeploy(Location location, Person person)
        {
            return true;
        }

        protected override bool CheckEndCondition()
        {
            var person = Collection.GetObject<Person>(id);

            // A sealed person never finishes the step, whatever its energy.
            if (person.IsSealed())
            {
                return false;
            }

            if (person.Energy.IsEmpty())
            {
                // Both views are refreshed just before completion is reported.
                Game.PeopleView.Refresh();
                Game.RehabView.Refresh();
                return true;
            }
            return false;
        }
    }
}
