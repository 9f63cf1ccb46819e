// Stands in for DOTween's main class (DG.Tweening.DOTween): start-up, defaults, generic tweens,
// sequences, and control of tweens by target or id.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>Overshoot of the Back eases and amplitude of the Elastic eases for new tweens.</summary>
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;

        internal static Ease defaultEaseType = Ease.OutQuad;
        internal static LogBehaviour? logBehaviour;

        /// <summary>Starts the tween engine (its frame-loop hook). Tweens are never recycled here and
        /// always run in safe mode (a tween whose target is destroyed is dropped).</summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            DOTween.logBehaviour = logBehaviour;
            TweenManager.EnsureDriver();
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, Interpolation.Float);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(getter, setter, endValue, duration, Interpolation.Vector3);
        }

        public static Tweener To(DOGetter<RectOffset> getter, DOSetter<RectOffset> setter, RectOffset endValue, float duration)
        {
            return new TweenerCore<RectOffset>(getter, setter, endValue, duration, Interpolation.RectOffset);
        }

        /// <summary>Kills the live tweens whose target or id is the given object (or that are the given
        /// tween), completing them first when asked. Gives how many were killed.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Tweens)
            {
                if (t.active && Matches(t, targetOrId))
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        /// <summary>Whether a live tween has the given target or id (and, when asked, is playing).</summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (Tween t in TweenManager.Tweens)
            {
                if (t.active && Matches(t, targetOrId) && (!alsoCheckIfIsPlaying || t.isPlaying))
                {
                    return true;
                }
            }
            return false;
        }

        internal static int Complete(object targetOrId)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Tweens)
            {
                if (t.active && Matches(t, targetOrId))
                {
                    t.Complete();
                    count++;
                }
            }
            return count;
        }

        private static bool Matches(Tween t, object targetOrId)
        {
            // Matches only the tween itself or its target, by reference; tweens here carry no id,
            // unlike DOTween, where an id set with SetId also matches.
            return targetOrId != null && (ReferenceEquals(t, targetOrId) || ReferenceEquals(t.target, targetOrId));
        }
    }
}
