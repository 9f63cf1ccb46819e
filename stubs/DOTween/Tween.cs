// Stands in for DOTween's Tween (DG.Tweening): the state every tween and sequence shares.
// A tween plays on the frame loop (TweenManager): after its delay it starts (OnStart), moves its
// value over its duration with its ease, loops as set (OnUpdate every step), and completes
// (OnComplete), after which it is killed unless it sits inside a Sequence.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        /// <summary>Called when the tween completes (all its loops).</summary>
        public TweenCallback onComplete;

        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        /// <summary>Called at the end of each loop (DOVirtual.DelayedCall's own callback).</summary>
        internal TweenCallback onStepComplete;

        public object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = DOTween.defaultEaseType;
        internal float overshootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal bool isIndependentUpdate;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isSequenced;
        internal bool started;
        internal bool isComplete;
        internal int completedLoops;
        /// <summary>Seconds played since the start, delay included.</summary>
        internal float elapsed;

        internal Tween()
        {
        }

        /// <summary>Length of one loop plus the delay, as a part of a Sequence counts it.</summary>
        internal float FullSpan
        {
            get { return delay + duration * Math.Max(loops, 1); }
        }

        /// <summary>Sets the tween at the given time since its start (delay included), firing callbacks.</summary>
        internal abstract void Evaluate(float time);

        /// <summary>Puts the tween back at its start (values back to their start values once taken).</summary>
        internal abstract void RewindState();

        /// <summary>Frame step of a playing tween that is not inside a Sequence.</summary>
        internal void Advance(float deltaTime)
        {
            if (target is UnityEngine.Object unityTarget && unityTarget == null)
            {
                // Target destroyed: the tween goes away silently, as in safe mode.
                Kill(false);
                return;
            }
            elapsed += deltaTime;
            Evaluate(elapsed);
        }

        /// <summary>Splits a time after the delay into the loop it falls in and the position inside it.</summary>
        internal bool Locate(float time, out int loopIndex, out float position)
        {
            if (duration <= 0f)
            {
                loopIndex = Math.Max(loops, 1) - 1;
                position = 0f;
                return true;
            }
            if (loops >= 0 && time >= duration * Math.Max(loops, 1))
            {
                loopIndex = Math.Max(loops, 1) - 1;
                position = duration;
                return true;
            }
            loopIndex = (int)Math.Floor(time / duration);
            position = time - loopIndex * duration;
            return false;
        }

        internal void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            Fire(onStart);
        }

        internal void StepsCompleted(int newCompletedLoops)
        {
            while (completedLoops < newCompletedLoops && active)
            {
                completedLoops++;
                Fire(onStepComplete);
            }
        }

        internal void Completed()
        {
            if (isComplete)
            {
                return;
            }
            isComplete = true;
            Fire(onComplete);
            if (!isSequenced && active)
            {
                Kill(false);
            }
        }

        internal void Complete()
        {
            if (!active || isComplete || loops < 0)
            {
                return;
            }
            elapsed = FullSpan;
            Evaluate(elapsed);
        }

        internal void Kill(bool complete)
        {
            if (!active)
            {
                return;
            }
            if (complete)
            {
                Complete();
                if (!active)
                {
                    return;
                }
            }
            active = false;
            isPlaying = false;
            KillNested();
        }

        internal virtual void KillNested()
        {
        }

        internal void Rewind(bool includeDelay)
        {
            RewindState();
            elapsed = includeDelay ? 0f : delay;
            isPlaying = false;
        }

        internal void Goto(float to, bool andPlay)
        {
            if (to < 0f)
            {
                to = 0f;
            }
            if (to < elapsed - delay)
            {
                RewindState();
            }
            elapsed = delay + to;
            Evaluate(elapsed);
            isPlaying = andPlay && active && !isComplete;
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
