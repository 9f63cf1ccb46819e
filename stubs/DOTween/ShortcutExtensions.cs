// Stands in for DOTween's shortcut extensions (DG.Tweening): tweens of a Transform's, RectTransform's,
// Graphic's, CanvasGroup's, LayoutElement's or Material's own values, targeted at that object (so
// DOKill/DOComplete and DOTween.Kill/IsTweening on it reach them).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Each shortcut hands Make a getter and a setter for the target's own value, the end value and
    /// an interpolation function, and Make builds the TweenerCore from them. Axis narrows a vector
    /// value to one component. Snap wraps the interpolation so it rounds each result. Punch
    /// replaces the interpolation with a shrinking sine swing around the start value. DOPath
    /// replaces it with a CatmullRomPath, which is built on the first interpolation call from the
    /// start value passed in then.
    /// </summary>
    public static class ShortcutExtensions
    {
        // ---- Transform ----

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position, x => target.position = x, endValue, duration, Snap(snapping, Interpolation.Vector3));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
        }

        /// <summary>Moves the position by the given amount, adding only its own change each step so
        /// that several such tweens on one target add up.</summary>
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 applied = new Vector3(0f, 0f, 0f);
            return Make(target, () => new Vector3(0f, 0f, 0f), x =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x + x.x - applied.x, p.y + x.y - applied.y, p.z + x.z - applied.z);
                applied = x;
            }, byValue, duration, Snap(snapping, Interpolation.Vector3));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, x => target.localScale = x, endValue, duration, Interpolation.Vector3);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration, false);
        }

        /// <summary>Tweens the Euler angles from the current ones to the given ones as numbers, so a
        /// value beyond 360 turns that many more times.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            return Make(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, Interpolation.Vector3);
        }

        /// <summary>Shakes the local scale in the punch's direction and back to where it started.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Make(target, () => target.localScale, x => target.localScale = x, punch, duration, Punch<Vector3>(vibrato, elasticity, Interpolation.Vector3));
        }

        /// <summary>Shakes the local position in the punch's direction and back to where it started.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Make(target, () => target.localPosition, x => target.localPosition = x, punch, duration, Snap(snapping, Punch<Vector3>(vibrato, elasticity, Interpolation.Vector3)));
        }

        /// <summary>Moves the position from where it is along a Catmull-Rom curve through the given
        /// points, at an even speed (the curve's length measured with the given resolution per part).</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution, Color? gizmoColor = null)
        {
            // The gizmoColor argument is ignored, so this stub draws nothing, unlike DOTween,
            // which shows the path in that color in the editor while the tween runs.
            Vector3[] pathCopy = (Vector3[])path.Clone();
            CatmullRomPath curve = null;
            return Make(target, () => target.position, x => target.position = x, pathCopy[pathCopy.Length - 1], duration, (start, end, t) =>
            {
                if (curve == null)
                {
                    curve = new CatmullRomPath(start, pathCopy, Math.Max(resolution, 1));
                }
                return curve.At(t);
            });
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOComplete(this Component target)
        {
            return DOTween.Complete(target);
        }

        /// <summary>Whether a live tween is targeted at this object.</summary>
        public static bool IsTweening(this Component target)
        {
            return DOTween.IsTweening(target);
        }

        // ---- RectTransform ----

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, Snap(snapping, Interpolation.Vector2));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.anchoredPosition, v => target.anchoredPosition = v, 0, endValue, duration, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.anchoredPosition, v => target.anchoredPosition = v, 1, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchorMin, x => target.anchorMin = x, endValue, duration, Snap(snapping, Interpolation.Vector2));
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration, Snap(snapping, Interpolation.Vector2));
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, Snap(snapping, Interpolation.Vector2));
        }

        /// <summary>Shakes the anchored position in the punch's direction and back to where it started.</summary>
        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition, x => target.anchoredPosition = x, punch, duration, Snap(snapping, Punch<Vector2>(vibrato, elasticity, Interpolation.Vector2)));
        }

        // ---- UI ----

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Make(target, () => target.color, x => target.color = x, endValue, duration, Interpolation.Color);
        }

        /// <summary>Tweens the alpha of the graphic's color, leaving red, green and blue as they are.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Make(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, Interpolation.Float);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Make(target, () => target.alpha, a => target.alpha = a, endValue, duration, Interpolation.Float);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => new Vector2(target.preferredWidth, target.preferredHeight), x =>
            {
                target.preferredWidth = x.x;
                target.preferredHeight = x.y;
            }, endValue, duration, Snap(snapping, Interpolation.Vector2));
        }

        public static Tweener DOFlexibleSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => new Vector2(target.flexibleWidth, target.flexibleHeight), x =>
            {
                target.flexibleWidth = x.x;
                target.flexibleHeight = x.y;
            }, endValue, duration, Snap(snapping, Interpolation.Vector2));
        }

        // ---- Material ----

        /// <summary>Tweens the named float property of the material.</summary>
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Make(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, Interpolation.Float);
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // ---- helpers ----

        private static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate)
        {
            TweenerCore<T> t = new TweenerCore<T>(getter, setter, endValue, duration, interpolate);
            t.target = target;
            return t;
        }

        /// <summary>Tweens one axis (0 x, 1 y) of a vector value, leaving the other axes as they are.</summary>
        private static Tweener Axis(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, bool snapping)
        {
            return Make(target, () => getter()[axis], x =>
            {
                Vector3 v = getter();
                v[axis] = x;
                setter(v);
            }, endValue, duration, Snap(snapping, Interpolation.Float));
        }

        /// <summary>Rounds each step's value to whole numbers when snapping is asked for.</summary>
        private static Func<float, float, float, float> Snap(bool snapping, Func<float, float, float, float> interpolate)
        {
            if (!snapping)
            {
                return interpolate;
            }
            return (a, b, t) => (float)Math.Round(interpolate(a, b, t));
        }

        private static Func<Vector2, Vector2, float, Vector2> Snap(bool snapping, Func<Vector2, Vector2, float, Vector2> interpolate)
        {
            if (!snapping)
            {
                return interpolate;
            }
            return (a, b, t) =>
            {
                Vector2 v = interpolate(a, b, t);
                return new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
            };
        }

        private static Func<Vector3, Vector3, float, Vector3> Snap(bool snapping, Func<Vector3, Vector3, float, Vector3> interpolate)
        {
            if (!snapping)
            {
                return interpolate;
            }
            return (a, b, t) =>
            {
                Vector3 v = interpolate(a, b, t);
                return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            };
        }

        /// <summary>A punch: from the start value towards start + punch and back, swinging
        /// <paramref name="vibrato"/> half-waves whose size falls to nothing at the end; the swings
        /// to the other side of the start are scaled by <paramref name="elasticity"/> (0..1).</summary>
        private static Func<T, T, float, T> Punch<T>(int vibrato, float elasticity, Func<T, T, float, T> interpolate)
        {
            int halfWaves = Math.Max(vibrato, 1);
            float back = Math.Max(0f, Math.Min(1f, elasticity));
            return (start, punch, t) =>
            {
                float wave = (float)Math.Sin(Math.PI * halfWaves * t);
                if (wave < 0f)
                {
                    wave *= back;
                }
                float amount = wave * (1f - t);
                return interpolate(start, Add(start, punch), amount);
            };
        }

        private static T Add<T>(T a, T b)
        {
            if (a is Vector3 a3 && b is Vector3 b3)
            {
                return (T)(object)new Vector3(a3.x + b3.x, a3.y + b3.y, a3.z + b3.z);
            }
            Vector2 a2 = (Vector2)(object)a;
            Vector2 b2 = (Vector2)(object)b;
            return (T)(object)new Vector2(a2.x + b2.x, a2.y + b2.y);
        }

        /// <summary>Catmull-Rom curve through a start point and the path's points, walked by length.</summary>
        private sealed class CatmullRomPath
        {
            private readonly List<Vector3> samples = new List<Vector3>();
            private readonly List<float> lengths = new List<float>();

            public CatmullRomPath(Vector3 start, Vector3[] path, int resolution)
            {
                List<Vector3> points = new List<Vector3> { start };
                points.AddRange(path);
                samples.Add(start);
                lengths.Add(0f);
                for (int i = 0; i < points.Count - 1; i++)
                {
                    Vector3 p0 = points[Math.Max(i - 1, 0)];
                    Vector3 p1 = points[i];
                    Vector3 p2 = points[i + 1];
                    Vector3 p3 = points[Math.Min(i + 2, points.Count - 1)];
                    for (int s = 1; s <= resolution; s++)
                    {
                        Vector3 point = Segment(p0, p1, p2, p3, (float)s / resolution);
                        Vector3 last = samples[samples.Count - 1];
                        float dx = point.x - last.x, dy = point.y - last.y, dz = point.z - last.z;
                        lengths.Add(lengths[lengths.Count - 1] + (float)Math.Sqrt(dx * dx + dy * dy + dz * dz));
                        samples.Add(point);
                    }
                }
            }

            public Vector3 At(float t)
            {
                float total = lengths[lengths.Count - 1];
                if (t <= 0f || total <= 0f)
                {
                    return t <= 0f ? samples[0] : samples[samples.Count - 1];
                }
                if (t >= 1f)
                {
                    return samples[samples.Count - 1];
                }
                float distance = t * total;
                int i = 1;
                while (i < lengths.Count - 1 && lengths[i] < distance)
                {
                    i++;
                }
                float part = lengths[i] - lengths[i - 1];
                float f = part > 0f ? (distance - lengths[i - 1]) / part : 1f;
                return Interpolation.Vector3(samples[i - 1], samples[i], f);
            }

            private static Vector3 Segment(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
            {
                float t2 = t * t, t3 = t2 * t;
                return new Vector3(
                    Blend(p0.x, p1.x, p2.x, p3.x, t, t2, t3),
                    Blend(p0.y, p1.y, p2.y, p3.y, t, t2, t3),
                    Blend(p0.z, p1.z, p2.z, p3.z, t, t2, t3));
            }

            private static float Blend(float p0, float p1, float p2, float p3, float t, float t2, float t3)
            {
                return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
            }
        }
    }
}
