/*
 * Shows a garden addition as a pooled UI image, using its mini or full sprite depending on the
 * small-icon flag. Changing SmallIcon re-applies the sprite only when the flag actually flips.
 */
using Image = UnityEngine.UI.Image;
using Color = UnityEngine.Color;

namespace VelmeRel.Game.Garden {
    public class GardenTileAddition : Utils.Poolable
    {
        [UnityEngine.SerializeField]
        private Image icon;
        [UnityEngine.SerializeField]
        public Image background;

        public GardenAddition addition { get; private set; }

        private bool smallIcon = false;
        public bool SmallIcon {
            set {
                if (value != smallIcon) {
                    smallIcon = value;
                    SetAddition(addition);
                }
            }
        }

        public GardenTileAddition Init(GameGarden garden, GardenAddition addition, bool smallIcon) {
            this.smallIcon = smallIcon;
            SetAddition(addition);
            return this;
        }

        /// <summary>
        /// Set the sprite and size of the addition.
        /// </summary>
        public void SetAddition(GardenAddition addition) {
            this.addition = addition;
            // addition must not be null here, since both sprite fields are read from it;
            // SetNativeSize then sizes the image to the chosen sprite.
            icon.overrideSprite = smallIcon ? addition.spriteMini : addition.sprite;
            icon.SetNativeSize();
            
        }

        public override void Destroy() {
            addition = null;
            base.Destroy();
        }
    }
}
