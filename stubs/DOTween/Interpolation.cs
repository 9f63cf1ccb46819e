// Stands in for DOTween's value plugins (DG.Tweening): unclamped interpolation between a start and
// an end value for each value type that is tweened (progress may leave 0..1 on overshooting eases).
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class Interpolation
    {
        internal static float Float(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Vector2 Vector2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        internal static Vector3 Vector3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        internal static Color Color(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        internal static RectOffset RectOffset(RectOffset a, RectOffset b, float t)
        {
            return new RectOffset(
                (int)Math.Round(a.left + (b.left - a.left) * t),
                (int)Math.Round(a.right + (b.right - a.right) * t),
                (int)Math.Round(a.top + (b.top - a.top) * t),
                (int)Math.Round(a.bottom + (b.bottom - a.bottom) * t));
        }
    }
}
