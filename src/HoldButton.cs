/*
 * Turns a UI image into a button that raises separate events on press, release and click, and
 * reports whether a pointer is currently holding it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HoldButton : MonoBehaviour , IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	private bool isPressed = false;
	
	public UnityEvent onClick = new UnityEvent();
	public UnityEvent onDown = new UnityEvent();
	public UnityEvent onUp = new UnityEvent();

	/// <summary>
	/// True from pointer down until pointer up.
	/// </summary>
	public bool IsPressed
	{
		get { return isPressed; }
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		isPressed = true;
		onDown.Invoke();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		isPressed = false;
		onUp.Invoke();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		onClick.Invoke();
	}
}
