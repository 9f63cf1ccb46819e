// Stands in for the Unity engine (part: UnityEngine.UI.ScrollRect: content, viewport and the scroll position they give).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		private Vector2 m_Velocity;
		private Vector2 dragStartPointer;
		private Vector2 dragStartContent;

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

		private RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

		// 0 at the bottom end, 1 at the top end: how far the content's rect lies past the view's rect.
		public float verticalNormalizedPosition
		{
			get => GetNormalized(1);
			set
			{
				if (m_Content == null) return;
				Bounds b = ContentBounds();
				float hidden = b.size.y - ViewRect.rect.height;
				float offset = ViewRect.rect.yMin - value * hidden - b.min.y;
				if (Math.Abs(offset) <= 0.01f) return;
				m_Content.anchoredPosition += new Vector2(0f, offset);
				m_Velocity.y = 0f;
				// Fires at once here; Unity's ScrollRect raises onValueChanged in its LateUpdate
				// after it sees the content moved.
				m_OnValueChanged.Invoke(NormalizedPosition);
			}
		}

		private Vector2 NormalizedPosition => new Vector2(GetNormalized(0), GetNormalized(1));

		private float GetNormalized(int axis)
		{
			if (m_Content == null) return 0f;
			Rect view = ViewRect.rect;
			Bounds b = ContentBounds();
			float hidden = b.size[axis] - view.size[axis];
			if (hidden <= 0f) return view.min[axis] > b.min[axis] ? 1f : 0f;
			return (view.min[axis] - b.min[axis]) / hidden;
		}

		// The content's rect in the view's space.
		private Bounds ContentBounds()
		{
			Vector3[] corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Bounds b = new Bounds(ViewRect.InverseTransformPoint(corners[0]), Vector3.zero);
			for (int i = 1; i < 4; i++) b.Encapsulate(ViewRect.InverseTransformPoint(corners[i]));
			return b;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			m_Velocity = Vector2.zero;
			dragStartPointer = eventData.position;
			dragStartContent = m_Content.anchoredPosition;
		}

		// The content follows the pointer (no elasticity or inertia: nothing moves it afterwards).
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			// Both axes follow the pointer here; Unity moves only the axes its horizontal and
			// vertical flags allow.
			Vector2 p = dragStartContent + (eventData.position - dragStartPointer);
			if (p == m_Content.anchoredPosition) return;
			m_Content.anchoredPosition = p;
			m_OnValueChanged.Invoke(NormalizedPosition);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
