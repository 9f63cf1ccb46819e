/*
 * Pooled pack view that, while enabled and without a reward, swaps its images to random bird
 * sprites and its corners to random rarity sprites every third frame. Init fills the sprite pools,
 * SetReward halts the cycling and keeps OnEnable from restarting it, and Destroy clears the flag
 * so a reused pack cycles again.
 */
using System.Collections;
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupPack : Poolable {

		[SerializeField] private Image[] images;
		[SerializeField] private Image[] corners;

		[SerializeField] private Sprite spriteEpic;
		[SerializeField] private Sprite spriteRare;
		[SerializeField] private Sprite spriteCommon;

		[SerializeField] private Sprite spriteWoodpecker;
		[SerializeField] private Sprite spriteRooster;
		[SerializeField] private Sprite spriteKiwi;
		[SerializeField] private Sprite spritePigeon;
		[SerializeField] private Sprite spriteEssence;

		private bool hasReward;
		
		private Sprite[] sprites;
		private Sprite[] spritesCorner;
		
		public GardenPopupPack Init(GameGarden garden) {
			this.hasReward = false;
			this.sprites = new [] {spriteWoodpecker, spriteRooster, spriteKiwi, spritePigeon};
			// Ten slots weight the draw: epic 1 in 10, rare 3 in 10, common 6 in 10.
			this.spritesCorner = new[] {
				spriteEpic, 
				spriteRare, spriteRare, spriteRare, 
				spriteCommon, spriteCommon, spriteCommon, spriteCommon, spriteCommon, spriteCommon
			};
			return this;
		}

		public void SetReward() {
			this.hasReward = true;
			StopAllCoroutines();
		}

		private IEnumerator Animate() {
			while(true) {
				yield return null;
				yield return null;
				yield return null;
				foreach(Image image in this.images) {
					Sprite sprite = null;
					// Redraws until the sprite differs from the current one, so every swap changes
					// the image; a corner showing common is redrawn to epic or rare with odds 1 to
					// 3.
					do {
						sprite = this.sprites[Random.Range(0, this.sprites.Length)];
					} while(sprite == image.overrideSprite);
					image.overrideSprite = sprite;
					image.SetNativeSize();
				}
				foreach(Image image in this.corners) {
					Sprite sprite = null;
					do {
						sprite = this.spritesCorner[Random.Range(0, this.spritesCorner.Length)];
					} while(sprite == image.overrideSprite);
					image.overrideSprite = sprite;
				}
			}
		}

		protected override void OnEnable() {
			if(!this.hasReward) {
				StartCoroutine(Animate());
			}
			base.OnEnable();
		}

		protected override void OnDisable() {
			StopAllCoroutines();
			base.OnDisable();
		}

		public override void Destroy() {
			this.hasReward = false;
			StopAllCoroutines();
			base.Destroy();
		}
	}
}
