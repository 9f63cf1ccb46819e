// Stands in for the Unity engine (part: UnityEngine.UI selectables: Selectable, Button, Toggle, ToggleGroup, Slider, InputField).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		private bool m_Interactable = true;
		private Graphic m_TargetGraphic;

		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

		public Image image
		{
			get => m_TargetGraphic as Image;
			set => m_TargetGraphic = value;
		}

		// Without a target graphic set, the graphic on the same object is the target (as the editor sets it up).
		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		public virtual bool IsInteractable() => m_Interactable;

		// A press on a selectable is its own (the click that follows goes to it, not to a parent that takes presses).
		public virtual void OnPointerDown(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		private void Press()
		{
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		private bool m_IsOn;
		private ToggleEvent m_OnValueChanged = new ToggleEvent();
		private ToggleGroup m_Group;

		public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		// The group that a scene puts the toggle in: turning one on turns the others off; the one that is on stays on.
		public ToggleGroup group
		{
			get => m_Group;
			set
			{
				m_Group?.toggles.Remove(this);
				m_Group = value;
				m_Group?.toggles.Add(this);
			}
		}

		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (m_Group != null && IsActive())
				{
					if (!m_IsOn && !m_Group.allowSwitchOff && !m_Group.toggles.Exists(t => t.m_IsOn)) { m_IsOn = true; return; }
					if (m_IsOn) foreach (Toggle other in m_Group.toggles.ToArray()) if (other != this) other.isOn = false;
				}
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		private void InternalToggle()
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		internal readonly System.Collections.Generic.List<Toggle> toggles = new System.Collections.Generic.List<Toggle>();
	}

	public class Slider : Selectable
	{
		private float m_Value;

		// Between 0 and 1 (the default range).
		public float value
		{
			get => m_Value;
			set => m_Value = Mathf.Clamp01(value);
		}
	}

	public class InputField : Selectable
	{
		private string m_Text = string.Empty;

		public string text
		{
			get => m_Text;
			set => m_Text = value ?? string.Empty;
		}
	}
}
