/*
 * Pooled score row; Init sets nothing and only returns the row for chaining.
 */
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupScore : Poolable {

		[SerializeField] private TextMeshProUGUI text;
		
		public GardenPopupScore Init(GameGarden garden) {
			return this;
		}

		public override void Destroy() {
			base.Destroy();
		}
	}	
}
