/*
 * Shows a pooled state icon that fades in on Show and fades out on Remove before returning to the
 * pool. Destroy kills the fade tween and restores opaque white for reuse.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace VelmeRel.Game.Garden {
    public class GardenTileIcon : Utils.Poolable, IRemovable
    {
        [SerializeField]
        public Image icon;

        /// <summary>
        /// Transparent white: Show starts every icon from alpha 0 before fading it to 1.
        /// </summary>
        Color clr = new Color(1, 1, 1, 0);

        public GardenTileIcon SetSprite(Sprite sprite) {
            icon.sprite = sprite;
            icon.SetNativeSize();
            return this;
        }

        /// <summary>
        /// Show a state icon.
        /// </summary>
        public GardenTileIcon Show(Sprite sprite = null) {
            if (sprite != null) {
                SetSprite(sprite);
            }
            icon.color = clr;
            icon.DOFade(1, 0.5f);
            return this;
        }

        /// <summary>
        /// Remove a state icon.
        /// </summary>
        public void Remove() {
            icon.DOKill();
            icon.DOFade(0, 0.2f).OnComplete(Destroy);
        }

        public override void Destroy() {
            icon.DOKill();
            icon.color = Color.white;
            base.Destroy();
        }
    }
}
