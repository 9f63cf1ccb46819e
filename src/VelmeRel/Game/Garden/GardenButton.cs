/*
 * Sets up a purchase button from an amount, a price, an unlock level and two flags; the button is
 * clickable only when it is both unlocked and active, and it shows the disabled sprite otherwise.
 */
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenButton : BaseBehaviour {

		[SerializeField]
		private Sprite disabledButton;
		[SerializeField]
		private Button button;
		[SerializeField]
		private Image buttonImage;
		[SerializeField]
		private TMPro.TextMeshProUGUI text;
		[SerializeField]
		private TMPro.TextMeshProUGUI textPrice;
		[SerializeField]
		private TMPro.TextMeshProUGUI textLocked;
		[SerializeField]
		private Image iconReward;


		public void SetData(int amount, int price, int unlockLevel, bool unlocked, bool active) {
			iconReward.gameObject.SetActive(unlocked && amount == 0);
			textPrice.gameObject.SetActive(unlocked);
			textLocked.gameObject.SetActive(!unlocked);
			

			// A positive amount replaces the price, so amount 3 shows "3x"; with amount 0 the
			// price is shown and, if unlocked, the reward icon as well.
			if (amount > 0) {
				textPrice.text = string.Format("{0}x", amount.ToString());
			} else {
				textPrice.text = price.ToString();
			}

			textLocked.SetText(Localization.Get(570), (float)unlockLevel);

			buttonImage.overrideSprite = (!unlocked || !active) ? disabledButton : null;
			button.interactable = unlocked && active;
		}
	}
}
