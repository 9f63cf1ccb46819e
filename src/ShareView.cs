/*
 * Drives an animated share menu: a Toggle button slides and resizes a content panel, while a list
 * of share items and a shadow image fade and stagger in or out. Two public flags feed the private
 * animation methods, which use DOTween: NavigationActive slides the button on or off screen, and
 * NavigationToggle opens or closes the menu. Callers receive the OnPrepareContent and OnAbort
 * callbacks as the state changes. Every animation method kills running tweens on its target first,
 * so repeated toggles restart the motion rather than stacking it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class ShareView : MonoBehaviour {

	public bool NavigationActive
	{
		get
		{
			return m_isActive;
		}

		set
		{
			// Turning this off also forces the Toggle off and raises OnAbort, in ToggleActive.
			m_isActive = value;
			ToggleActive(m_isActive);
		}
	}
					
	public bool NavigationToggle
	{
		get
		{
			return m_isOn;
		}

		set
		{
			// When the value differs from the Toggle, only the Toggle is updated and m_isOn is
			// left as it was. The state change and animation run only once a value that matches
			// the Toggle is assigned.
			if (value != navButton.isOn)
			{
				navButton.isOn = value;
				return;
			}

			m_isOn = value;
			ToggleOn(m_isOn);
		}
	}

	private void Awake()
	{
		rectTransform = transform as RectTransform;

		navActivatedPosition 	= new Vector2(-4f, 1f);
		navDeactivatedPosition 	= new Vector2(35f, 1f);

		navRectTransform = navButton.transform as RectTransform;
		navRectTransform.anchoredPosition = navDeactivatedPosition;

		navHiddenPosition 	= new Vector2(0f, 4f);
		navShownPosition  	= new Vector2(0f, 4f);
		// Raises the shown position by the spare content height. For example, a content height of
		// 100 and a button image height of 30 give y = 4 + 70 = 74.
		navShownPosition.y 	+= navContent.rect.height - navButton.image.rectTransform.rect.height;

		navShownSize 	= new Vector2(27f, 35f);
		navHiddenSize 	= new Vector2(32f, 35f);		
		
		foreach (var shareItem in shareItems)
		{
		}

		// The shadow starts fully transparent, and ShowChoices fades it in.
		shadow.color = new Color(1f, 1f, 1f, 0f);
	}

	private void Start()
	{
		// Setting the toggle first means the later deactivation also runs from a closed state.
		// Both calls can raise OnAbort during startup.
		NavigationToggle = false;
		NavigationActive = false;
	}

	private void ShareWith (GSharePlatformType sharePlatform, bool downloadInstead)
	{
		if (OnTryToShare != null)
		{
			Debug.Log ("Calling OnTryToShare");
		}
	}

	private void ShowChoices()
	{
		shadow.DOKill ();
		shadow.DOColor (new Color (1f, 1f, 1f, 1f), 0.3f).SetEase (Ease.OutSine);

		float delay = 0f;
		if (shareItems.Count > 0) {
			// Items animate in reverse list order, 0.05 s apart. With three items, the last starts
			// at once and the first starts after 0.1 s.
			for (int i = shareItems.Count - 1; i >= 0; i--) {
				var shareItem = shareItems [i];
				shareItem.Show (0.3f, delay, Ease.OutBack);
				delay += 0.05f;
			}
		}
	}

	private void HideChoices()
	{
		shadow.DOKill ();
		shadow.DOColor (new Color (1f, 1f, 1f, 0f), 0.3f).SetEase (Ease.OutSine);

		float delay = 0f;
		if (shareItems.Count > 0) {
			for (int i = shareItems.Count - 1; i >= 0; i--) {
				var shareItem = shareItems [i];
				shareItem.Hide (0.3f, delay, Ease.InBack);
				delay += 0.05f;
			}
		}
	}

	private void ShowButton()
	{
		navContent.DOKill();
		navContent.DOAnchorPos(navShownPosition, 0.3f).SetEase(Ease.OutBack);

		navRectTransform.DOKill();
		navRectTransform.DOSizeDelta(navShownSize, 0.3f).SetEase(Ease.OutBack);
	}

	private void HideButton()
	{
		navContent.DOKill();
		navContent.DOAnchorPos(navHiddenPosition, 0.3f).SetEase(Ease.OutBack);

		navRectTransform.DOKill();
		navRectTransform.DOSizeDelta(navHiddenSize, 0.3f).SetEase(Ease.OutBack);
	}

	private void ToggleOn(bool isOn)
	{
		if (isOn)
		{
			if (OnPrepareContent != null)
			{
				Debug.Log ("Calling OnPrepareContent");
				OnPrepareContent();
			}

			if (m_showChoices)
				ShowChoices();
			else
				HideChoices();

			// The position tween below comes after ShowButton and HideButton on purpose. Their
			// DOKill on navRectTransform would otherwise cancel it.
			ShowButton();
		}
		else
		{
			if (OnAbort != null)
			{
				Debug.Log ("Calling OnAbort");
				OnAbort();
			}

			HideButton();
			HideChoices();
		}

		if (m_isActive)
		{
			navRectTransform.DOAnchorPos(navActivatedPosition, 0.3f).SetEase (Ease.OutBack);
		}
		else
		{
			navRectTransform.DOAnchorPos(navDeactivatedPosition, 0.3f).SetEase (Ease.OutBack);
		}
	}

	private void ToggleActive(bool isActive)
	{
		// Cancels any size or position tween already running on the button before it slides.
		navRectTransform.DOKill();

		if (isActive)
		{
			navRectTransform.DOAnchorPos(navActivatedPosition, 0.3f).SetEase (Ease.OutBack);
		}
		else
		{
			navButton.isOn = false;
			navRectTransform.DOAnchorPos(navDeactivatedPosition, 0.3f).SetEase (Ease.OutBack);

			if (OnAbort != null)
			{
				Debug.Log ("Calling OnAbort");
				OnAbort();
			}
		}
	}

	private Vector2 navActivatedPosition;
	private Vector2 navDeactivatedPosition;

	private Vector2 navHiddenSize;
	private Vector2 navShownSize;

	private Vector2 navHiddenPosition;
	private Vector2 navShownPosition;

	[Header("Open/Close")]
	[SerializeField]
	private Toggle navButton;
	private RectTransform navRectTransform;
	[SerializeField]
	private RectTransform navContent;

	[Header("Share providers")]
	[SerializeField]
	private List<ShareItemView> shareItems;

	[Header("Shadow")]
	[SerializeField]
	private Image shadow;

	private bool m_isOn;
	private bool m_isActive;

	/// <summary>
	/// This is never changed here, so opening the menu always shows the choices.
	/// </summary>
	private bool m_showChoices = true;

	public Action OnPrepareContent;
	public Action OnTryToShare;

	public Action OnAbort;

	[HideInInspector]
	public RectTransform rectTransform;
}
