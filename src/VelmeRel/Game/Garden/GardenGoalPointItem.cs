/*
 * Goal item variant whose Blink commits the staged score, restarts a frame animation from its own
 * sprites and punches the text scale.
 */
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenGoalPointItem : GardenGoalItem {

		[SerializeField]
		private ImageAnimate iconAnimate;
		[SerializeField]
		private Sprite[] sprites;

		public override void Blink() {
			CommitScore();

			iconAnimate.Destroy();
			iconAnimate.Init(sprites);
			iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.NONE, null, 0, 0, 30);

			text.transform.localScale = Vector3.one;
			// The negative punch vector briefly shrinks the text instead of enlarging it.
			text.transform.DOPunchScale(new Vector3(-0.3f, -0.3f, 1), 0.3f, 10, 1).OnComplete(() => {
				text.transform.localScale = Vector3.one;
			});

		}
		public override void Destroy() {

			iconAnimate.Destroy();

			base.Destroy();

		}

	}

}
