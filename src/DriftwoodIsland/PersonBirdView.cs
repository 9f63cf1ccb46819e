/*
 * Shows a bird person card by picking the corner sprites for the bird's rarity before the shared
 * person refresh. The top-right corner gets the big sprite of that rarity and both bottom corners
 * get the small one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace DriftwoodIsland
{
	// BIRDS
	public class PersonBirdView : PersonView
	{
		[Header("Corners"), SerializeField]
		Image cornerTR;
		[SerializeField]
		Image cornerBR;
		[SerializeField]
		Image cornerBL;
		[Space, SerializeField]
		Sprite cornerEpicBig;
		[SerializeField]
		Sprite cornerRareBig;
		[SerializeField]
		Sprite cornerCommonBig;
		[SerializeField]
		Sprite cornerEpicSmall;
		[SerializeField]
		Sprite cornerRareSmall;
		[SerializeField]
		Sprite cornerCommonSmall;

		public override void Refresh()
		{
			if (model == null)
			{
				return;
			}
			Data.Bird bird = model as Data.Bird;
			// A rarity other than the three listed leaves the corner sprites as they were, and the
			// base refresh still runs.
			switch (bird.Rarity)
			{
				case Data.RarityType.COMMON:
					cornerTR.overrideSprite = cornerCommonBig;
					cornerBR.overrideSprite = cornerCommonSmall;
					cornerBL.overrideSprite = cornerCommonSmall;
					break;
				case Data.RarityType.RARE:
					cornerTR.overrideSprite = cornerRareBig;
					cornerBR.overrideSprite = cornerRareSmall;
					cornerBL.overrideSprite = cornerRareSmall;
					break;
				case Data.RarityType.EPIC:
					cornerTR.overrideSprite = cornerEpicBig;
					cornerBR.overrideSprite = cornerEpicSmall;
					cornerBL.overrideSprite = cornerEpicSmall;
					break;
			}
			base.Refresh();
		}
	}
}
