/*
 * Pooled cell showing an icon at its sprite's native size, a main text and a subtext; the subtext
 * object is hidden when its string is null or empty.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupLevelStartItem : Poolable {

		[SerializeField] private Image icon;
		[SerializeField] private TextMeshProUGUI text;
		[SerializeField] private TextMeshProUGUI textSub;

		public GardenPopupLevelStartItem Init(GameGarden garden, Sprite icon, string text, string textSub) {
			this.icon.sprite = icon;
			this.icon.SetNativeSize();
			this.text.text = text;
			this.textSub.gameObject.SetActive(!string.IsNullOrEmpty(textSub));
			this.textSub.text = textSub;
			return this;
		}

		public override void Destroy() {
			base.Destroy();
		}
	}	
}
