/*
 * Shows a sprite at its native pixel size. Assigning Sprite stores it and refreshes at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class MapImageView : BasicView
    {
        [SerializeField]
        protected Image image;

        protected Sprite sprite;

        public Sprite Sprite
        {
            get
            {
                return sprite;
            }
            set
            {
                sprite = value;
                Refresh();
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            image.sprite = sprite;

            // Sizes the image to the sprite's rect. For example, a 64×32 sprite gives a sizeDelta
            // of (64, 32).
            image.rectTransform.sizeDelta =
                new Vector2(image.sprite.rect.width, image.sprite.rect.height);
        }
    }
}
