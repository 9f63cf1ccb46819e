/*
 * Shows a Resource's icon, value text and bar through a StatAnimator. Refresh passes the model
 * amount to the animator. UpdateValues, subscribed to the animator's onUpdate, writes the animated
 * value, bar width and text color.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland {
	public class ResourceView : ContainerView<Resource> {
		[SerializeField] public Image icon;
		[SerializeField] TextMeshProUGUI statText;
		[SerializeField] RectTransform bar;
		[SerializeField] StatAnimator statAnimator;
		[SerializeField] ComplexFontColor textColor;
		[SerializeField] ComplexFontColor textColorFull;
		/// <summary>
		/// Exposes the icon's RectTransform so other code can target it.
		/// </summary>
		public RectTransform AnimationTarget { get { return icon.transform as RectTransform; } }

		protected override void OnEnable () {
			base.OnEnable ();
		}
		protected override void OnDisable () {
			base.OnDisable ();
		}

		public override void OnModelChange () {
			base.OnModelChange ();
			icon.sprite = Data.Collection.GetIcon (model.IconInfo.IconId, Data.Collection.IconType.Id);
			DisplayUtil.SetNativeSizeFromSprite (icon, icon.sprite);
		}

		public override void Init () {
			base.Init ();
			// Clearing onUpdate before subscribing leaves UpdateValues as the only handler, even
			// when Init runs again.
			statAnimator.onUpdate = null;
			statAnimator.onUpdate += UpdateValues;
			UpdateValues ();
		}

		public override void Refresh () {
			base.Refresh ();
			// Passes the amount to the animator, converted with ToParticle.
			statAnimator.Change = model.Amount.ToParticle ();
		}

		public void Delay (float delay) {
			statAnimator.Delay = delay;
		}

		private void UpdateValues () {
			statText.text = DisplayUtil.ToString (statAnimator.Current, 0f, true, false, false, true);
			// Progress drives the bar's anchorMax.x, and reaching 1 switches the text to the full
			// color.
			bar.anchorMax = new Vector2 (statAnimator.Progress, bar.anchorMax.y);
			statText.color = FontManager.Data.GetShaderColor (statAnimator.Progress >= 1f ? textColorFull : textColor);
		}
	}
}
