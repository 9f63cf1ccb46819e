// Stands in for DOTween's typed tweener (DG.Tweening.Core): getter, setter, start/end values and
// the interpolation between them for one value type.
using System;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    /// <summary>
    /// The start value is read from the getter once, the first time Evaluate runs past the delay.
    /// After that, each evaluation sets interpolate(start, end, eased progress), with the progress
    /// mirrored on odd Yoyo loops. ChangeValues and ChangeEndValue clear completion and move
    /// elapsed back to the delay without touching the target.
    /// </summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        /// <summary>Value at a progress (0..1, beyond for overshooting eases) between start and end.</summary>
        private readonly Func<T, T, float, T> interpolate;
        private T startValue;
        private T endValue;
        private bool startupDone;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.interpolate = interpolate;
            TweenManager.Add(this);
        }

        internal override void Evaluate(float time)
        {
            elapsed = time;
            if (!active || time < delay)
            {
                return;
            }
            if (!startupDone)
            {
                startValue = getter();
                startupDone = true;
            }
            Start();
            if (!active)
            {
                return;
            }

            int loopIndex;
            float position;
            bool complete = Locate(time - delay, out loopIndex, out position);
            float progress = duration > 0f ? position / duration : 1f;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
            {
                progress = 1f - progress;
            }
            setter(interpolate(startValue, endValue, EaseManager.Evaluate(ease, progress, overshootOrAmplitude)));
            Fire(onUpdate);
            if (!complete)
            {
                isComplete = false;
            }
            StepsCompleted(complete ? Math.Max(loops, 1) : loopIndex);
            if (complete && active)
            {
                Completed();
            }
        }

        internal override void RewindState()
        {
            if (startupDone && started)
            {
                setter(startValue);
            }
            started = false;
            isComplete = false;
            completedLoops = 0;
        }

        public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f)
        {
            startValue = (T)newStartValue;
            endValue = (T)newEndValue;
            startupDone = true;
            Restart(newDuration);
            return this;
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
        {
            endValue = (T)newEndValue;
            if (snapStartValue)
            {
                startValue = getter();
                startupDone = true;
            }
            Restart(newDuration);
            return this;
        }

        private void Restart(float newDuration)
        {
            if (newDuration > 0f)
            {
                duration = newDuration;
            }
            isComplete = false;
            completedLoops = 0;
            if (elapsed > delay)
            {
                elapsed = delay;
            }
        }
    }
}
