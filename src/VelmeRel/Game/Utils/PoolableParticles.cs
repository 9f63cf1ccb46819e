using System.Collections;
using UnityEngine;

namespace VelmeRel.Game.Utils {
    /// <summary>
    /// A pooled particle effect that plays once and goes back to its pool when done.
    /// </summary>
    public class PoolableParticles : Poolable {
        [SerializeField]
        private ParticleSystem particles;

        public PoolableParticles Init() {
            StopAllCoroutines();
            particles.Clear();
            particles.Play();
            StartCoroutine(DespawnWhenDone());
            return this;
        }

        private IEnumerator DespawnWhenDone() {
            yield return new WaitForSeconds(particles.main.duration);
            Destroy();
        }

        public override void Destroy() {
            StopAllCoroutines();
            particles.Stop();
            particles.Clear();
            base.Destroy();
        }
    }
}
