/*
 * Lists refinement parts that are unlocked and have a non-empty amount, using the same test for
 * both creating and showing a view. Each added view is renamed to its part's id. One specific part
 * is moved to the top of its parent so it lists first. Automatic selection is turned off by
 * leaving that override empty.
 */
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland
{
    public class PartsListView : BasicGroupView<Data.Part, PartView>
    {
        public override void Add(PartView view)
        {
            base.Add(view);
            if (view != null)
            {
                view.gameObject.name = view.Model.Id;

                if (view.Model.Id == "part_damsel_marble")
                {
                    view.transform.SetAsFirstSibling();
                }
            }
        }

        protected override bool VisibiltyChecker(Data.Part model)
        {
            var result = true;
            result = !(model.IsLocked()) && !(model.Amount.IsEmpty()) && (model.Type == Data.PartType.Refinement);
            return result;
        }

        protected override bool CreationChecker(Data.Part model)
        {
            var result = true;
            result = !(model.IsLocked()) && !(model.Amount.IsEmpty()) && (model.Type == Data.PartType.Refinement);
            return result;
        }

        protected override void AutoSelect()
        {

        }

        public override void Refresh()
        {
            base.Refresh();
        }
    }
}
