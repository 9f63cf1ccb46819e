/*
 * Pooled looping particle effect tinted by a garden state's colour. Init restarts the system with
 * a colour-over-lifetime gradient, and Remove stops emission and returns the object to the pool
 * only after the particles already alive have had time to finish.
 */
using System.Collections;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.Garden
{
	public class GardenLastState : Poolable
	{
		[SerializeField]
		private ParticleSystem particles;

		public GardenLastState Init(GameGarden garden, GardenState state)
		{
			particles.Clear();
			ParticleSystem.MainModule main = particles.main;
			main.loop = true;
			ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.colorOverLifetime;
			Gradient gradient = new Gradient();
			// Particles shift from the state's colour to white over their life and fade in during
			// the first 20% of it.
			gradient.SetKeys(new GradientColorKey[]
			{
				new GradientColorKey(state.particleColor, 0f),
				new GradientColorKey(Color.white, 1f)
			}, new GradientAlphaKey[]
			{
				new GradientAlphaKey(0f, 0f),
				new GradientAlphaKey(1f, 0.2f),
				new GradientAlphaKey(1f, 1f)
			});
			colorOverLifetime.color = gradient;
			particles.Play();
			return this;
		}

		public void Remove()
		{
			ParticleSystem.MainModule main = particles.main;
			// Turning loop off before Stop lets live particles play out instead of being cut off.
			main.loop = false;
			particles.Stop();
			StartCoroutine(DoRemove());
		}

		private IEnumerator DoRemove()
		{
			// Waits one full system duration so the last emitted particles can die before pooling.
			yield return new WaitForSeconds(particles.main.duration);
			Destroy();
			yield break;
		}

		public override void Destroy()
		{
			// Stops a pending DoRemove so it cannot call Destroy again after the object is back in
			// the pool.
			StopAllCoroutines();
			particles.Stop();
			particles.Clear();
			base.Destroy();
		}
	}
}
