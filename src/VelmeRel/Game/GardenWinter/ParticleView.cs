/*
 * Spawns pooled particles under one holder, each flying from a source position to a target with
 * the given icon and an optional blink target.
 */
using System;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter {
	public class ParticleView : BaseBehaviour {
		[SerializeField]
		private RectTransform holder;

		public void AddParticles(RectTransform source, RectTransform target, Sprite icon, int count, IBlinkable blinkTarget = null) {
			this.AddParticles((Vector2)source.position, (Vector2)target.position, icon, count, blinkTarget);
		}
		
		public void AddParticles(Vector2 source, Vector2 target, Sprite icon, int count, IBlinkable blinkTarget = null) {
			for (int i = 0; i < count; i++) {
				// Each particle gets a random vector with x in -150 to 150 and y in -150 to -50.
				Pooler.Spawn<GardenParticle>("GardenParticle", this.holder).Init(icon, source, target, new Vector2(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-50f, -150f)), 0f, blinkTarget);
			}
		}
	}
}
