// Stands in for DOTween's DOVirtual (DG.Tweening): tweens of a plain value handed to a callback,
// delayed calls, and one-off eased values.
namespace DG.Tweening
{
    public static class DOVirtual
    {
        /// <summary>Tweens a float from one value to another, handing each step's value to the callback.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration);
        }

        /// <summary>Calls back after the given seconds (of unscaled time unless told otherwise). The
        /// callback is the tween's own: OnComplete stays free for the caller.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            float unused = 0f;
            Tweener t = DOTween.To(() => unused, x => unused = x, 1f, delay);
            t.onStepComplete = callback;
            t.isIndependentUpdate = ignoreTimeScale;
            return t;
        }

        /// <summary>The value between from and to at the given part (0..1) of an eased run.</summary>
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
        {
            return from + (to - from) * EaseManager.Evaluate(easeType, lifetimePercentage, DOTween.defaultEaseOvershootOrAmplitude);
        }
    }
}
