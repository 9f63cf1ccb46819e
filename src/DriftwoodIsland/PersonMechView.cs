/*
 * Calls Calculate on the model, cast to a mech, before the shared person refresh fills in the
 * card.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DriftwoodIsland.Logic;
namespace DriftwoodIsland
{
	// MECHS
	public class PersonMechView : PersonView
	{
		public override void Refresh()
		{
			if (model == null)
			{
				return;
			}
			Data.Mech mech = model as Data.Mech;
            mech.Calculate();
			base.Refresh();
		}
	
	}
}
