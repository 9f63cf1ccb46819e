/*
 * Generic base view for Location models. It keeps two Stats sets built on the same stats
 * container, plus a selection flag whose setter triggers Refresh.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland {
	public class BasicLocationView<T> : ContainerView<T> where T : Location {
		[SerializeField] protected Sprite fullSprite;
		[SerializeField] protected RectTransform statsContainer;
		protected Stats mainStats;
		protected Stats changableStats;

		[SerializeField] protected bool selected;

		protected RectTransform rectTransform;

		/// <summary>
		/// Clear runs before the Stats exist on the first call, so Clear null-checks them.
		/// </summary>
		public override void Init () {
			Clear ();
			mainStats = new Stats (statsContainer);
            changableStats = new Stats(statsContainer);
        }

		protected override void Awake () {
			rectTransform = GetComponent<RectTransform> ();
		}

		public bool Selected {
			get { return selected; }
			set {
				selected = value;
				Refresh ();
			}
		}

		public override void Clear () {
			if (changableStats != null) {
				changableStats.Clear ();
			}

			if (mainStats != null) {
				mainStats.Clear ();
			}

			// Writes the field directly, so clearing does not call Refresh the way the Selected
			// setter does.
			selected = false;
		}
	}
}
