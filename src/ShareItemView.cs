/*
 * Share button that slides its image between a hidden and a shown position with DOTween. When
 * clicked, it raises onSharePlatform with its configured platform and download flag.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

/// <summary>
/// Concrete two-argument event type, so listeners receive the platform and the download flag.
/// </summary>
public class SharePlatformEvent:UnityEvent<GSharePlatformType,bool>
{

}

[System.Serializable,RequireComponent(typeof(UnityEngine.UI.Button))]
public class ShareItemView : MonoBehaviour {

	private Vector2 hiddenPosition;
	private Vector2 shownPosition;

	[SerializeField]
	private bool isDownload;

	[SerializeField]
	private GSharePlatformType sharePlatform;

	private UnityEngine.UI.Button button;

	public SharePlatformEvent onSharePlatform=new SharePlatformEvent();


	void Awake () {
		// The hidden position sits 50 units below the shown anchored position of (0, 0).
		hiddenPosition = new Vector2(0, -50);
		shownPosition = new Vector2(0, 0);

		button = GetComponent<UnityEngine.UI.Button>();
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(OnClick);
		// The button starts hidden until Show is called.
		button.image.rectTransform.anchoredPosition = hiddenPosition;
	}

	void OnClick()
	{
		onSharePlatform.Invoke(this.sharePlatform,this.isDownload);
	}

	public void Show(float duration, float delay, DG.Tweening.Ease ease)
	{
		// Killing running tweens first lets Show and Hide interrupt each other without two tweens
		// driving the position at once.
		button.image.rectTransform.DOKill();
		button.image.rectTransform.DOAnchorPos(shownPosition, duration).SetEase(ease).SetDelay(delay);
	}

	public void Hide(float duration, float delay, DG.Tweening.Ease ease)
	{
		button.image.rectTransform.DOKill();
		button.image.rectTransform.DOAnchorPos(hiddenPosition, duration).SetEase(ease).SetDelay(delay);

	}
}
