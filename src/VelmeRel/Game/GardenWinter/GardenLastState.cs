/*
 * Plays a looping particle effect tinted with a state's particleColor, and hands it back to the
 * pool once the effect has played out. Init starts the loop; Remove ends the loop and lets the
 * particles already emitted finish before calling Destroy.
 */
using System.Collections;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenLastState : Poolable
    {
        [SerializeField] private ParticleSystem particles;

        public GardenLastState Init(GameGarden garden, GardenState state)
        {
            particles.Clear();
            ParticleSystem.MainModule main = particles.main;
            main.loop = true;
            ParticleSystem.ColorOverLifetimeModule col = particles.colorOverLifetime;
            Gradient g = new Gradient();
            // Colour goes from the state colour to white over each particle's lifetime. Alpha
            // rises from 0 to full over the first 20% and then stays full.
            g.SetKeys(
                new GradientColorKey[] { new GradientColorKey(state.particleColor, 0.0f), new GradientColorKey(Color.white, 1.0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(1.0f, 0.2f), new GradientAlphaKey(1.0f, 1.0f) }
            );
            col.color = g;
            particles.Play();
            return this;
        }

        public void Remove()
        {
            ParticleSystem.MainModule main = particles.main;
            main.loop = false;

            particles.Stop();

            StartCoroutine(DoRemove());
        }

        private IEnumerator DoRemove()
        {
            // Waits one emission cycle (main.duration) after Stop so the particles still alive can
            // fade out before cleanup.
            yield return new WaitForSeconds(particles.main.duration);

            Destroy();
        }

        override public void Destroy()
        {
            // Stopping coroutines keeps a pending DoRemove from calling Destroy a second time
            // after the object has gone back to the pool.
            StopAllCoroutines();
            particles.Stop();
            particles.Clear();
            base.Destroy();
        }
    }
}
