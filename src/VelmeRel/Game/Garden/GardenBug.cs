/*
 * Animates a set of images that wander inside this object's rectangle. Each Bug holds a start
 * point, a target and a progress fraction. Update advances every bug by its own per-frame step and
 * picks a new random target on arrival, and Init randomizes all bugs and fades the group in.
 */
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace VelmeRel.Game.Garden {
	[System.Serializable]
	public class Bug {
		public Image image;


		[HideInInspector]
		public Vector2 target;
		[HideInInspector]
		public Vector2 source;
		[HideInInspector]
		public float process;
		[HideInInspector]
		public float speed = 0.01f;
	}

	public class GardenBug : Poolable {

		[SerializeField]
		private Bug[] bugs;
		[SerializeField]
		private CanvasGroup canvasGroup;


		public GardenBug Init(GameGarden garden) {
			foreach (var bug in bugs) {
				bug.target = RandomTarget();
				bug.source = RandomTarget();
				bug.source = RandomTarget();
				// Steps are per frame, not per second: a step of 0.02 reaches the target in about
				// 50 frames.
				bug.speed = UnityEngine.Random.Range(0.007f, 0.04f);
				bug.process = 0;
			}

			canvasGroup.DOKill();
			canvasGroup.alpha = 0;
			canvasGroup.DOFade(1, 0.3f);

			return this;
		}
		/// <summary>
		/// Picks a point within half the rect's width and height of zero on each axis, so a 200×100
		/// rect gives x in [-100, 100] and y in [-50, 50].
		/// </summary>
		private Vector2 RandomTarget() {
			return new Vector2(
				UnityEngine.Random.Range(-rectTransform.sizeDelta.x * 0.5f, rectTransform.sizeDelta.x * 0.5f),
				UnityEngine.Random.Range(-rectTransform.sizeDelta.y * 0.5f, rectTransform.sizeDelta.y * 0.5f)
			);
		}

		private void Update() {
			foreach (var bug in bugs) {
				// When the next step would reach 1, the bug snaps exactly onto the target so it
				// never overshoots, then starts a new leg.
				if (bug.process + bug.speed >= 1) {
					bug.image.rectTransform.anchoredPosition = bug.target;
					bug.source = bug.target;
					bug.target = RandomTarget();
					bug.process = 0;
					bug.speed = UnityEngine.Random.Range(0.01f, 0.1f);
				} else {
					bug.image.rectTransform.anchoredPosition = Vector2.Lerp(bug.source, bug.target, bug.process);
					bug.process += bug.speed;
				}

			}
		}
		public override void Destroy() {
			canvasGroup.DOKill();
			base.Destroy();
		}
	}
}
