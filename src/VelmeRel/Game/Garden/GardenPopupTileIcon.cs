/*
 * Pooled animated icon for a chain: Init joins the source transition's frames with those of each
 * following state's first transition and plays them looped. Disabling stops the animation and
 * enabling restarts it once initialised; Destroy clears that flag.
 */
using System.Collections.Generic;
using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupTileIcon : Poolable {

		[SerializeField] private ImageAnimate iconAnimate;

		private bool inited = false;
		
		public GardenPopupTileIcon Init(GardenChain chain) {
			var animation = new List<Sprite>();

			animation.AddRange(chain.sourceTransition.animation);
			var state = chain.GetState(chain.sourceTransition.state);
			// Follows transitions[0] until GetState returns null, so each visited state needs at
			// least one transition.
			while(state != null) {
				animation.AddRange(state.transitions[0].animation);
				state = chain.GetState(state.transitions[0].state);	
			}

			this.iconAnimate.Init(animation.ToArray());
			this.inited = true;
			Play();

			return this;
		}

		protected override void OnEnable() {
			if(this.inited) {
				Play();
			}
			base.OnEnable();
		}

		protected override void OnDisable() {
			this.iconAnimate.Stop(true);
			base.OnDisable();
		}

		public void Play() {
			this.iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.LOOP, null, 1, 2, 30);
		}

		public override void Destroy() {
			this.inited = false;
			this.iconAnimate.Destroy();
			base.Destroy();
		}
	}
}
