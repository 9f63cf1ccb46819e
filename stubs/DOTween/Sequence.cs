// Stands in for DOTween's Sequence (DG.Tweening): tweens, intervals and callbacks placed on one
// timeline. Nested tweens take their start values when the sequence reaches them; each loop of the
// sequence plays its timeline from the start again (nested tweens are put back first). The sequence's
// own time runs linearly; each nested tween applies its own ease.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Entry> entries = new List<Entry>();
        /// <summary>Time where the last added tween, interval or callback starts (Join places there).</summary>
        private float lastStart;
        private float position;

        internal Sequence()
        {
            TweenManager.Add(this);
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastStart, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.isSequenced || !t.active)
            {
                return this;
            }
            t.isSequenced = true;
            t.isPlaying = false;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            TweenManager.Remove(t);
            Add(new Entry { time = atPosition, tween = t }, atPosition + t.FullSpan);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(new Entry { time = duration, callback = callback }, duration);
            return this;
        }

        private void Add(Entry entry, float end)
        {
            // Keep the timeline ordered by start time (stable), so a jump runs earlier parts first.
            int index = entries.Count;
            while (index > 0 && entries[index - 1].time > entry.time)
            {
                index--;
            }
            entries.Insert(index, entry);
            lastStart = entry.time;
            duration = Math.Max(duration, end);
        }

        internal override void Evaluate(float time)
        {
            elapsed = time;
            if (!active || time < delay)
            {
                return;
            }
            Start();
            if (!active)
            {
                return;
            }

            int loopIndex;
            float target;
            bool complete = Locate(time - delay, out loopIndex, out target);
            if (loopIndex < completedLoops || (loopIndex == completedLoops && target < position))
            {
                RewindState();
                Start();
            }
            while (completedLoops < loopIndex && active)
            {
                // Finish this loop, then start the timeline again for the next one.
                RunTo(duration);
                StepsCompleted(completedLoops + 1);
                if (!active)
                {
                    return;
                }
                // Each loop replays from the start whatever loopType is; DOTween plays a Yoyo
                // sequence backward on every other loop.
                RewindTimeline();
            }
            RunTo(target);
            if (!active)
            {
                return;
            }
            Fire(onUpdate);
            if (complete)
            {
                StepsCompleted(Math.Max(loops, 1));
                if (active)
                {
                    Completed();
                }
            }
        }

        private void RunTo(float to)
        {
            position = to;
            for (int i = 0; i < entries.Count && active; i++)
            {
                Entry entry = entries[i];
                if (entry.time > to)
                {
                    break;
                }
                if (entry.callback != null)
                {
                    if (!entry.fired)
                    {
                        entry.fired = true;
                        Fire(entry.callback);
                    }
                }
                else if (entry.tween.active && !entry.tween.isComplete)
                {
                    entry.tween.Evaluate(Math.Min(to - entry.time, entry.tween.FullSpan));
                }
            }
        }

        private void RewindTimeline()
        {
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                Entry entry = entries[i];
                entry.fired = false;
                if (entry.tween != null)
                {
                    entry.tween.RewindState();
                    entry.tween.elapsed = 0f;
                }
            }
            position = 0f;
        }

        internal override void RewindState()
        {
            RewindTimeline();
            started = false;
            isComplete = false;
            completedLoops = 0;
        }

        internal override void KillNested()
        {
            foreach (Entry entry in entries)
            {
                if (entry.tween != null)
                {
                    entry.tween.Kill(false);
                }
            }
        }
    }
}
