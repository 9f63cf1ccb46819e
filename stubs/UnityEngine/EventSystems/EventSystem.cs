// Stands in for the Unity engine (part: UnityEngine.EventSystems.EventSystem and EventTrigger).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static EventSystem instance;

		// The scene's event system; one is made (kept across scene loads) when the scenes have none.
		public static EventSystem current
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("EventSystem");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<EventSystem>();
				}
				return instance;
			}
		}

		protected override void OnEnable()
		{
			if (instance == null) instance = this;
		}

		protected override void OnDisable()
		{
			if (instance == this) instance = null;
		}
	}

	public enum EventTriggerType
	{
		PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6,
		Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12,
		BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
	}

	/// <summary>
	/// Only pointer down, up and click, begin drag, drag, end drag, drop and submit reach the
	/// entries in this stub; entries for enter, exit, scroll, select, deselect, move, cancel and
	/// the other types never fire, whereas Unity's EventTrigger handles every EventTriggerType.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler,
		IDragHandler, IEndDragHandler, IDropHandler, ISubmitHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] private List<Entry> m_Delegates;

		public List<Entry> triggers
		{
			get => m_Delegates ?? (m_Delegates = new List<Entry>());
			set => m_Delegates = value;
		}

		private void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry e in triggers.ToArray())
				if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
		}

		public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
		public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
		public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
		public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
		public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
		public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
		public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
		public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
	}
}
