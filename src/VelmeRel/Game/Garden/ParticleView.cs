/*
 * Spawns pooled GardenParticle objects under holder, each carrying an icon from a source position
 * to a target position.
 */
using System;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.Garden {
	public class ParticleView : BaseBehaviour {
		[SerializeField] RectTransform holder;

		/// <summary>
		/// Passes on the transforms' world positions.
		/// </summary>
		public void AddParticles(RectTransform source, RectTransform target, Sprite icon, int count, IBlinkable blinkTarget = null)
		{
			AddParticles(source.position, target.position, icon, count, blinkTarget);
		}

		public void AddParticles(Vector2 source, Vector2 target, Sprite icon, int count, IBlinkable blinkTarget = null)
		{
			for (int i = 0; i < count; i++) {
				var particle = Pooler.Spawn<GardenParticle>("GardenParticle", holder);
				// Each particle gets a random vector, with x between -150 and 150 and y between
				// -150 and -50.
				particle.Init(icon, source, target, new Vector2(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-50f, -150f)), 0f, blinkTarget);
			}
		}
	}
}
