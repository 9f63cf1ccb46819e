/*
 * Shows a captured RenderTexture in a RawImage and dissolves it by tweening the material's
 * "_BurnProgress" from 0 to 1 while a sound plays. After that it releases the texture and returns
 * the object to the "views" pool. EffectsView fills it through the ITempTexture members Texture,
 * rectTransform and Visibility before BurnDelay is run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using PathologicalGames;

namespace DriftwoodIsland {

    [ExecuteInEditMode]
    public class BurnItemView : MonoBehaviour, ITempTexture {

        private RectTransform _rectTransform;

        [SerializeField] private RawImage rawImage;

        [SerializeField] protected AudioSource audioSource;


        private void Awake() {
            this._rectTransform = this.transform as RectTransform;
        }

        public RenderTexture Texture {
            get {
                return this.rawImage.texture as RenderTexture;
            }

            // Releases the previous texture before assigning, so each instance holds at most one
            // live RenderTexture.
            set {
                this.Clear();
                this.rawImage.texture = value;
            }
        }

        public RectTransform rectTransform {
            get {
                return this._rectTransform;
            }
        }

        public bool Visibility {
            get {
                return this.rawImage.enabled;
            }

            set {
                this.rawImage.enabled = value;
            }
        }

        /// <summary>
        /// With no texture set, this only leaves the texture null.
        /// </summary>
        public void Clear() {
            if (this.rawImage.texture != null) {
                var tex = this.rawImage.texture as RenderTexture;
                tex.DiscardContents();
                tex.Release();
            }

            this.rawImage.texture = null;
        }

        /// <summary>
        /// Plays the sound, waits for the burn and despawn, then clears once more.
        /// </summary>
        public IEnumerator BurnDelay(float duration = 0.5F) {

            this.audioSource.Play();

            yield return AnimateBurningDelay(duration);

            this.Clear();
        }

        //////////////////////////////////////////////////////////
        /////////////////////////////////////////////////////////
        private IEnumerator AnimateBurningDelay(float duration) {
            this.rawImage.material.SetFloat("_BurnProgress", 0);
            this.rawImage.material.DOFloat(1F, "_BurnProgress", duration).SetEase(Ease.InQuad);
            // The despawn waits for the audio clip's length, not duration; with a 0.5 s burn and a
            // 1.2 s clip, the fully burned image stays until 1.2 s.
            yield return DestroyCoroutine(this.audioSource.clip.length);
        }
        //////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////

        private IEnumerator DestroyCoroutine(float delay) {

            yield return new WaitForSeconds(delay);

            this.Clear();
            // Clear runs first, so the pooled object goes back without holding GPU memory.
            PathologicalGames.PoolManager.Pools["views"].Despawn(this.transform);

            yield return null;

        }

    }
}
