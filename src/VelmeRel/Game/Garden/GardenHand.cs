/*
 * Pooled pointer that demonstrates a drag from one transform to another and back in an endless
 * loop, showing the pressed sprite on the way out.
 */
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenHand : Poolable {

		[SerializeField]
		public Image icon;
		[SerializeField]
		public Sprite handDown;

		private Sequence seq;


		public GardenHand Init(GameGarden garden) {
			icon.SetNativeSize();
			return this;
		}
		/// <summary>
		/// Kills any running loop first. Both positions are read once while the sequence is built,
		/// so later moves of FROM or TO are not followed; one cycle takes 3.0 s (0.3 wait, press,
		/// 0.5 wait, 1.0 out, release, 0.2 wait, 1.0 back).
		/// </summary>
		public void Animate(RectTransform FROM, RectTransform TO) {
			if (seq != null) {
				seq.Kill();
			}

			rectTransform.position = FROM.position;

			seq = DOTween.Sequence();
			seq.target = this;

			seq.AppendInterval(0.3f);
			seq.AppendCallback(() => {
				icon.overrideSprite = handDown;
				icon.SetNativeSize();
			});
			seq.AppendInterval(0.5f);
			seq.Append(rectTransform.DOMove(TO.position, 1.0f));
			seq.AppendCallback(() => {
				icon.overrideSprite = null;
				icon.SetNativeSize();
			});
			seq.AppendInterval(0.2f);
			seq.Append(rectTransform.DOMove(FROM.position, 1.0f));
			seq.SetLoops(-1);

			seq.Play();
		}
		public override void Destroy() {
			if (seq != null) {
				seq.Kill();
			}
			seq = null;

			base.Destroy();
		}
	}
}
