/*
 * Shows one step of a chain: the state's sprite at native size with all three arrows hidden, plus
 * a pooled GardenTileIcon under the background for each transition that has an icon. Destroy
 * returns those icons to the pool before the item itself.
 */
using DG.Tweening;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenChainIcon : Poolable {

		[SerializeField]
		private Image icon;
		[SerializeField]
		private Image background;
		[SerializeField]
		public Image arrowLeft;
		[SerializeField]
		public Image arrowRight;
		[SerializeField]
		public Image arrowDown;
		

		List<GardenTileIcon> icons = new List<GardenTileIcon>();

		public GardenChainIcon Init(GardenState state) {
			gameObject.SetActive(true);
			icon.sprite = state.sprite;
			icon.SetNativeSize();

			arrowLeft.gameObject.SetActive(false);
			arrowRight.gameObject.SetActive(false);
			arrowDown.gameObject.SetActive(false);
			foreach (var transition in state.transitions) {
				// Transitions without an icon add nothing to the row.
				if(transition.icon == null) {
					continue;
				}
				GardenTileIcon item = Pooler.Spawn<GardenTileIcon>("GardenTileIcon", background.rectTransform);
				item.icon.sprite = transition.icon;
				item.icon.SetNativeSize();
				icons.Add(item);
				item.Show(null);
			}


			return this;
		}
		public override void Destroy() {
			foreach(var item in icons) {
				item.Destroy();
			}
			icons.Clear();

			base.Destroy();
		}
	}
}
