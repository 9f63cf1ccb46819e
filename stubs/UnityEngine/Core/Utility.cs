// Stands in for the Unity engine (part: RectTransformUtility, ColorUtility).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// Without a camera, screen points are world points (an overlay canvas); with one, the camera maps them.
		private static Vector3 ToWorld(Vector2 screenPoint, Camera cam) => cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(ToWorld(screenPoint, cam));
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
			=> rect.rect.Contains((Vector2)rect.InverseTransformPoint(ToWorld(screenPoint, cam)));

		// The bounds of child's rect (and its children's) in root's space.
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			Vector3[] corners = new Vector3[4];
			bool any = false;
			Bounds b = new Bounds(Vector3.zero, Vector3.zero);
			List<RectTransform> all = new List<RectTransform>();
			GameObject.Collect(child.gameObject, all, false);
			foreach (RectTransform t in all)
			{
				t.GetWorldCorners(corners);
				foreach (Vector3 c in corners)
				{
					Vector3 p = root.InverseTransformPoint(c);
					if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
					else b.Encapsulate(p);
				}
			}
			return b;
		}
	}

	public static class ColorUtility
	{
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}
	}
}
