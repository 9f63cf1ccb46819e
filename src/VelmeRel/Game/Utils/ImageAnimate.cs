using UnityEngine;
using UnityEngine.Events;

namespace VelmeRel.Game.Utils {
    /// <summary>
    /// The mini-games' name for the sprite animation of an image (ImageAnimation):
    /// its own direction and loop names, and Init to set the frames.
    /// </summary>
    public class ImageAnimate : ImageAnimation {
        public enum ImageAnimatePlayDirection {
            FORWARD,
            REVERSE
        }

        public enum ImageAnimatePlayLoop {
            NONE,
            LOOP,
            YOYO
        }

        /// <summary>
        /// Set the frames of the animation.
        /// </summary>
        public void Init(Sprite[] sprites) {
            SetSprites(sprites);
        }

        public void Play(ImageAnimatePlayDirection direction, ImageAnimatePlayLoop loop, UnityAction callback, float delayStart = 0f, float delayLoop = 0f, int fps = 30) {
            Play((PlayDirection)direction, (PlayLoop)loop, callback, delayStart, delayLoop, fps);
        }
    }
}
