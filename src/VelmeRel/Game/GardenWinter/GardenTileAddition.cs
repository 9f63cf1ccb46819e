using VelmeRel.Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Garden tile addition.
    /// </summary>
    public class GardenTileAddition : Poolable
    {
        /// <summary>
        /// The icon.
        /// </summary>
        [SerializeField]
        private Image icon;
        /// <summary>
        /// The background.
        /// </summary>
        [SerializeField]
        public Image background;
        /// <summary>
        /// The small icon flag.
        /// </summary>
        private bool smallIcon;

        /// <summary>
        /// Init the specified garden and addition.
        /// </summary>
        /// <param name="garden">Garden.</param>
        /// <param name="addition">Addition.</param>
        public GardenTileAddition Init(GameGarden garden, GardenAddition addition, bool smallIcon)
        {
            this.smallIcon = smallIcon;
            SetAddition(addition);
            return this;
        }

        /// <summary>
        /// This is write-only. The sprite is re-applied only when the value actually changes, and
        /// an addition must already be set.
        /// </summary>
        public bool SmallIcon{
            set{ 
                if(value != smallIcon)
                {
                    smallIcon = value;
                    SetAddition(addition);
                }
            }

        }

        /// <summary>
        /// Gets the addition.
        /// </summary>
        public GardenAddition addition { get; private set; }

        /// <summary>
        /// Sets the addition.
        /// </summary>
        public void SetAddition(GardenAddition addition)
        {
            this.addition = addition;
            // addition must not be null, because its sprites are read directly.
            icon.overrideSprite = smallIcon ? addition.spriteMini : addition.sprite;
            icon.SetNativeSize();
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        public override void Destroy()
        {
            addition = null;
            base.Destroy();
        }

    }
}
