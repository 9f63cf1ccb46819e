using DG.Tweening;
using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden tile icon.
    /// </summary>
    public class GardenTileIcon : Poolable, IRemovable
    {
        /// <summary>
        /// The icon.
        /// </summary>
        [SerializeField]
        public Image icon;

        /// <summary>
        /// The clear color.
        /// </summary>
        private Color clr = new Color(1, 1, 1, 0);

        /// <summary>
        /// Sets the sprite.
        /// </summary>
        /// <returns>The sprite.</returns>
        /// <param name="sprite">Sprite.</param>
        public GardenTileIcon SetSprite(Sprite sprite)
        {
            // This sets sprite rather than overrideSprite, so it changes the Image's own sprite.
            icon.sprite = sprite;
            icon.SetNativeSize();
            return this;
        }

        /// <summary>
        /// Show this instance.
        /// </summary>
        public GardenTileIcon Show(Sprite sprite = null)
        {
            if (sprite != null)
            {
                SetSprite(sprite);
            }
            // The icon starts as transparent white so the fade-in begins from invisible.
            icon.color = clr;
            icon.DOFade(1, 0.5f);
            return this;
        }

        /// <summary>
        /// Remove this instance.
        /// </summary>
        public void Remove()
        {
            icon.DOKill();
            // DOKill stops a fade-in that is still running before the fade-out starts. Destroy
            // runs when the fade-out completes.
            icon.DOFade(0, 0.2f).OnComplete(Destroy);
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public override void Destroy()
        {
            icon.DOKill();
            // The color is reset to opaque white before the instance goes back to the pool.
            icon.color = Color.white;
            base.Destroy();
        }


    }
}
