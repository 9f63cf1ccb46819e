/*
 * Pooled row that lays out one icon per state along a chain and points arrows between neighbours.
 * Init spawns the source state's icon, then each state reached by the first non-null transition
 * whose loopTrigger is -1, stopping when a state has none; the arrow pass runs once, at the next
 * LateUpdate.
 */
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupTileIcons : Poolable {

		private List<GardenChainIcon> items = new List<GardenChainIcon>();
		private bool doupdate;

		public GardenPopupTileIcons Init(GameGarden garden, GardenChain chain) {
			items.Add(Pooler.Spawn<GardenChainIcon>("GardenChainIcon", transform).Init(garden.GetState(chain.sourceState)));

			GardenState state = chain.GetState(chain.sourceTransition.state);
			while(state != null) {
				items.Add(Pooler.Spawn<GardenChainIcon>("GardenChainIcon", transform).Init(state));

				GardenState current = state;
				state = null;
				foreach(GardenStateTransition t in current.transitions) {
					if(t != null && t.loopTrigger == -1) {
						state = chain.GetState(t.state);
						break;
					}
				}
			}
			doupdate = true;
			return this;
		}

		private void LateUpdate() {
			if(!doupdate) return;
			doupdate = false;

			for(var i=0;i<items.Count-1;i++) {
				GardenChainIcon current = items[i];
				GardenChainIcon following = items[i+1];

				var diff = (following.transform as RectTransform).anchoredPosition - (current.transform as RectTransform).anchoredPosition;
				
				// A gap over 1 unit picks the arrow: a next icon 120 to the right gets a right
				// arrow, one on the row below and 240 left gets a left arrow, and only a drop with
				// no sideways gap gets a down arrow.
				if(diff.x > 1) {
					current.arrowRight.gameObject.SetActive(true);
				} else if(diff.x < -1) {
					current.arrowLeft.gameObject.SetActive(true);
				} else if(diff.y < -1) {
					current.arrowDown.gameObject.SetActive(true);
				}
			}

		}

		public override void Destroy() {
			foreach(GardenChainIcon item in items) {
				item.Destroy();
			}
			items.Clear();
			base.Destroy();
		}	
	}	
}
