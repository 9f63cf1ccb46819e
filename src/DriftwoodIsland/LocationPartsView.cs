/*
 * Shows the parts a location needs, as a single progress bar or as part slots. Assigning Parts
 * triggers Refresh. Refresh chooses bar mode only when exactly one part is listed and its rounded
 * Max exceeds 1; every other list goes to RefreshParts. When canAnimate is set, the view then
 * slides into place, or off to the left by its own width, depending on hasParts and the show
 * flags.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace DriftwoodIsland {
	public partial class LocationPartsView : BasicView {
		protected RectTransform rectTransform;

		protected List<ItemAmount> parts;
		public List<ItemAmount> Parts {
			get { return parts; }
			set {
				parts = value;
				Refresh ();
			}
		}

		[Header ("Part Slots")]
		[SerializeField] protected RectTransform partContainer;
		[SerializeField] protected Sprite noSprite;
		[SerializeField] protected Sprite hiddenSprite;
		[SerializeField] protected Sprite shownSprite;
		[SerializeField] protected Sprite unknownSprite;
		[SerializeField] protected bool canShowCost;
		[SerializeField] protected bool canShowUnknown;
		[SerializeField] protected bool canAnimate;
		[SerializeField] protected bool canShowPopups;
		/// <summary>
		/// RefreshBar sets this to true, and the slide in Refresh depends on it.
		/// </summary>
		protected bool hasParts;
		[SerializeField] protected List<Image> slotImages;
		[SerializeField] protected List<Button> slotButtons;

		[Header ("Part Bars")]
		[SerializeField] protected RectTransform barContainer;
		[SerializeField] protected Image bar;
		[SerializeField] protected TextMeshProUGUI leftText;
		[SerializeField] protected TextMeshProUGUI rightText;
		[SerializeField] ComplexFontColor missingColor;
		[SerializeField] ComplexFontColor fullColor;

		protected override void Awake () {
			rectTransform = transform as RectTransform;
		}

		protected void ShowPopup (int elementIndex) {
			
		}

		private void RefreshBar () {
			var itemAmount = parts[0];
			if (!barContainer.gameObject.activeSelf) {
				barContainer.gameObject.SetActive (true);
			}
			if (partContainer.gameObject.activeSelf) {
				partContainer.gameObject.SetActive (false);
			}
			// Fill is the current amount over Max, clamped to 0..1. For example, 3 of 5 gives 0.6
			// and 7 of 5 gives 1.
			bar.fillAmount = Mathf.Clamp (itemAmount.Item.Amount.Current / itemAmount.Max, 0f, 1f);
			// Capped at Max, so 7 of 5 displays "5" over "/5".
			leftText.text = Mathf.RoundToInt (Mathf.Min (itemAmount.Max, itemAmount.Item.Amount.Current)).ToString ();
			rightText.text = string.Format ("/{0}", Mathf.RoundToInt (itemAmount.Max).ToString ());
			// The left number takes the full color only when the bar is at 1.
			leftText.color = FontManager.Data.GetShaderColor (Mathf.Approximately (bar.fillAmount, 1f) ? fullColor : missingColor);
			rightText.color = FontManager.Data.GetShaderColor (fullColor);
			hasParts = true;
		}

		public override void Refresh () {
			base.Refresh ();

			// A single part with Max 1.4 rounds to 1 and uses the slots, while Max 2 uses the bar.
			if (parts != null && parts.Count == 1 && Mathf.RoundToInt (parts[0].Max) > 1) {
				RefreshBar ();
			} else {
				RefreshParts ();
			}


			if (canAnimate) {
				// Killing any running tween first keeps two slides from fighting over the
				// position.
				if (DOTween.IsTweening (rectTransform)) {
					rectTransform.DOKill ();
				}

				if (hasParts && (canShowUnknown || canShowCost)) {
					rectTransform.DOAnchorPosX (0f, 0.3f).SetEase (Ease.OutQuad);
				} else {
					rectTransform.DOAnchorPosX (-rectTransform.rect.width, 0.3f).SetEase (Ease.OutQuad);
				}
			}
		}
	}
}
