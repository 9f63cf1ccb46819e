// Stands in for the Unity engine (part: RectTransform: anchors, pivot, size and the rect they give).
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		[SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_AnchoredPosition;
		[SerializeField] private float m_PositionZ;

		public RectTransform() { }

		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

		private Rect ParentRect => parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		// The point of the parent's rect that the anchored position is measured from.
		private Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 lo = pr.min + Vector2.Scale(pr.size, m_AnchorMin);
				Vector2 hi = pr.min + Vector2.Scale(pr.size, m_AnchorMax);
				return lo + Vector2.Scale(hi - lo, m_Pivot);
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 p = AnchorReference + m_AnchoredPosition;
				return new Vector3(p.x, p.y, m_PositionZ);
			}
			set
			{
				m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
				m_PositionZ = value.z;
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta + Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		/// <summary>
		/// Unity uses this to force its cached rect data to be recalculated; here the body is
		/// empty, because rect and localPosition are computed from the fields on every read.
		/// </summary>
		public void ForceUpdateRectTransforms() { }

		/// <summary>
		/// Unity logs an error and returns when the array is null or has fewer than four elements;
		/// this stub makes no such check, so such an array throws.
		/// </summary>
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}
}
