using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Button that switches between two states: graphic is visible when on, graphicOff when off, and
/// the label alternates between text and textOff.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ButtonToggle : UnityEngine.UI.Selectable, IPointerClickHandler, ISubmitHandler, UnityEngine.UI.ICanvasElement
{
    public UnityEngine.UI.Graphic graphic;
    public UnityEngine.UI.Graphic graphicOff;
    [SerializeField]
    TextMeshProUGUI buttonText;
    [SerializeField]
    string text;
    [SerializeField]
    string textOff;
    [SerializeField]
    bool m_IsOn;

    public ToggleTransition toggleTransition = ToggleTransition.Fade;
    
    public ToggleEvent onValueChanged = new ToggleEvent();

    protected ButtonToggle()
    {
    }

    /// <summary>
    /// Usually called in response to the RectTransform or ParentRectTransform being driven. See ILayoutController.SetLayoutHorizontal for further information.
    /// </summary>
    public virtual void Rebuild(UnityEngine.UI.CanvasUpdate executing) {}

    /// <summary>
    /// Notification that this object is complete. This is recursively triggered on parent objects, all the way up to (but not including) the Canvas-containing object.
    /// </summary>
    public virtual void LayoutComplete() {}

    /// <summary>
    /// Notification that this object is complete. This is recursively triggered on parent objects, all the way up to (but not including) the Canvas-containing object.
    /// </summary>    
    public virtual void GraphicUpdateComplete() { }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Snaps the graphics to the current state with no fade whenever the button is enabled.
        PlayEffect(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void OnDidApplyAnimationProperties()
    {
        if (graphic != null)
        {
            // An animation that changes the graphic's alpha is read back as state. Any alpha not
            // approximately zero counts as on.
            bool oldValue = !Mathf.Approximately(graphic.canvasRenderer.GetColor().a, 0);
            if (m_IsOn != oldValue)
            {
                m_IsOn = oldValue;
                Set(!oldValue);
            }
        }
        base.OnDidApplyAnimationProperties();
    }

    public bool isOn { get { return m_IsOn; } set { Set(value); } }

    void Set(bool value)
    {
        Set(value, true);
    }

    void Set(bool value, bool sendCallback)
    {
        // Setting the current value returns here, so it never updates the label, plays an effect
        // or fires onValueChanged.
        if (m_IsOn == value)
            return;

        m_IsOn = value;

        // The label is only written when both strings are set; otherwise buttonText keeps its
        // previous text.
        if (buttonText != null && text != null && textOff != null)
        {
            buttonText.text = m_IsOn ? text : textOff;
        }

        // State changes fade over 0.1 s unless toggleTransition is None, which makes them instant.
        PlayEffect(toggleTransition == ToggleTransition.None);
        if (sendCallback)
            onValueChanged.Invoke(m_IsOn);
    }

    public void SetText(string ON, string OFF)
    {
        text = ON;
        textOff = OFF;

        if (buttonText != null && text != null && textOff != null)
        {
            buttonText.text = m_IsOn ? text : textOff;
        }
    }

    void PlayEffect(bool instant)
    {
        // Only graphic is checked, so graphicOff must be assigned whenever graphic is.
        if (graphic == null)
            return;

        // The final argument ignores time scale, so fades still complete while the game runs at a
        // time scale of 0.
        graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        graphicOff.CrossFadeAlpha(m_IsOn ? 0f : 1f, instant ? 0f : 0.1f, true);
    }

    protected override void Start()
    {
        PlayEffect(true);
    }

    private void InternalToggle()
    {
        // Clicks and submits do nothing while the button is inactive or not interactable.
        if (!this.IsActive() || !IsInteractable())
            return;

        isOn = !isOn;
    }

    /// <summary>
    /// Handling for when the input is Clicked. StandAlone Input Module sends a click event by default to classes which implement IPointerClickHandler.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
		// Only the left mouse button toggles; right and middle clicks are ignored.
		if (eventData.button != PointerEventData.InputButton.Left)
			return;

        InternalToggle();
    }

    /// <summary>
    /// Handling for when the input is Submitted. StandAlone Input Module sends a submit event by default to classes which implement ISubmitHandler.
    /// </summary>
    public virtual void OnSubmit(BaseEventData eventData)
    {
        InternalToggle();
    }

    /// <summary>
    /// Transform representing the corresponding ILayoutRebuilder transform.
    /// </summary>
    Transform UnityEngine.UI.ICanvasElement.transform
    {
        get { return transform; }
    }

    /// <summary>
    /// Queries if the registered element has been destroyed.
    /// </summary>
    bool UnityEngine.UI.ICanvasElement.IsDestroyed()
    {
        return this.IsDestroyed();
    }

    public enum ToggleTransition
    {
        None,
        Fade
    }

    /// <summary>
    /// UnityEvent callback for when a toggle is toggled.
    /// </summary>
    [System.Serializable]
    public class ToggleEvent : UnityEvent<bool> {}
}
