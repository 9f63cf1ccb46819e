/*
 * Pooled text row; Destroy blanks the text so a reused row never shows its previous string.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupText : Poolable {
		
		[SerializeField] private TextMeshProUGUI textfield;

		public void Init(string text) {
			this.textfield.text = text;
		}

		public override void Destroy() {
			this.textfield.text = string.Empty;
			base.Destroy();
		}	
	}	
}
