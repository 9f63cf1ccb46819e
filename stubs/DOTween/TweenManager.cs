// Stands in for DOTween's engine (DG.Tweening): keeps the live tweens and advances them once a frame
// from a hidden GameObject whose Update runs on the frame loop (scaled time, or unscaled time for
// tweens set to ignore the time scale). Tweens created while tweens update start the next frame.
// When that object is destroyed (its world is reset), all tweens are dropped with it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static readonly List<Tween> updating = new List<Tween>();
        private static DOTweenComponent driver;

        internal static IEnumerable<Tween> Tweens
        {
            get { return tweens.ToArray(); }
        }

        internal static void Add(Tween t)
        {
            EnsureDriver();
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void EnsureDriver()
        {
            if (driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
        }

        /// <summary>Drops every tween without callbacks: the engine object went away with its world.</summary>
        internal static void Clear()
        {
            foreach (Tween t in tweens)
            {
                t.active = false;
                t.isPlaying = false;
            }
            tweens.Clear();
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            updating.Clear();
            updating.AddRange(tweens);
            foreach (Tween t in updating)
            {
                if (!t.active || !t.isPlaying || t.isSequenced)
                {
                    continue;
                }
                try
                {
                    t.Advance(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    // Safe mode: a tween whose target went away is dropped, the frame goes on.
                    if (DOTween.logBehaviour == LogBehaviour.Verbose)
                    {
                        Debug.LogWarning("DOTween: a tween was killed after an error in its update: " + e.Message);
                    }
                    t.Kill(false);
                }
            }
            updating.Clear();
            tweens.RemoveAll(t => !t.active);
        }
    }

    /// <summary>The hidden frame-loop hook that advances all tweens.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }

        private void OnDestroy()
        {
            TweenManager.Clear();
        }
    }
}
