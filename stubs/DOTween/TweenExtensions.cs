// Stands in for DOTween's tween settings and control methods (DG.Tweening): ease, delay, loops and
// callbacks set on a tween, and play/pause/rewind/goto/kill/complete and the waits on it.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>Seconds to wait before the tween starts (once, not before each loop).</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>Number of loops (-1 for endless) and how each next loop plays.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>Called once when the tween starts playing, after its delay.</summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        /// <summary>Called each time the tween's value is updated.</summary>
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        /// <summary>Called when the tween has played all its loops.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.isComplete)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.isPlaying = false;
            return t;
        }

        /// <summary>Back to the start (values back to their start values), paused.</summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t.active)
            {
                t.Rewind(includeDelay);
            }
        }

        /// <summary>Jumps to the given time (delay left out, loops counted in) and plays on if asked.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t.active)
            {
                t.Goto(to, andPlay);
            }
        }

        /// <summary>Kills the tween, completing it first when asked.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            t.Kill(complete);
        }

        public static bool IsActive(this Tween t)
        {
            return t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.active && t.isPlaying;
        }

        /// <summary>Waits in a coroutine until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenWait(t, true);
        }

        /// <summary>Waits in a coroutine until the tween is killed.</summary>
        public static CustomYieldInstruction WaitForKill(this Tween t)
        {
            return new TweenWait(t, false);
        }

        private sealed class TweenWait : CustomYieldInstruction
        {
            private readonly Tween tween;
            private readonly bool untilComplete;

            public TweenWait(Tween tween, bool untilComplete)
            {
                this.tween = tween;
                this.untilComplete = untilComplete;
            }

            public override bool keepWaiting
            {
                get { return tween.active && !(untilComplete && tween.isComplete); }
            }
        }
    }
}
