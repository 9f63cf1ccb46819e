/*
 * Pooled inline button row whose click plays the click sound and runs its callback at most once,
 * since the callback is cleared after the first click; Destroy also drops it before returning to
 * the pool.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupButton : Poolable {

		[SerializeField] private TextMeshProUGUI text;
		
		private UnityAction callback;

		public GardenPopupButton Init(GameGarden garden, string text, UnityAction callback) {
			this.text.text = text;
			this.callback = callback;
			return this;
		}

		public void OnClick() {
			AudioController.Play("button_click");
			if(callback != null) {
				callback();
			}
			callback = null;
		}

		public override void Destroy() {
			callback = null;
			base.Destroy();
		}
	}
}
