/*
 * Yes/no confirmation dialog whose text shows a gem price, read again once per second through a
 * delegate the caller supplies. The caller's callback gets true on OK and false on cancel, shade
 * click or timeout; it is cleared after one use and again on hide.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class ConfirmationView:DialogView
{
	[SerializeField]
	private TextMeshProUGUI textDescription;
	public static ConfirmationView instance;
	public delegate int ConfirmationUpdatePriceDelegate();
	private UnityAction<bool> callback;
	private WaitForSeconds _wait = new WaitForSeconds(1.0f);

	protected override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public void Show(UnityAction<bool> CALLBACK, ConfirmationUpdatePriceDelegate UPDATE_PRICE)
	{
		// Uses the dialog camera whenever the explore or build view is open, and applies that at
		// once rather than after the show animation.
		useDialogCamera = DriftwoodIsland.Game.ExploreView.IsOpen || DriftwoodIsland.Game.BuildView.IsOpen;
		dialogCanvas.SetDialogCamera(useDialogCamera, disableUICamera);
		callback = CALLBACK;
		Show();
		StopAllCoroutines();
		StartCoroutine(UpdatePrice(UPDATE_PRICE));
	}

	IEnumerator UpdatePrice(ConfirmationUpdatePriceDelegate CALL)
	{
		int cnt = 60;
		// The pre-decrement runs the body 59 times, about one minute at one second per pass,
		// before the dialog cancels itself.
		while(--cnt > 0)
		{
			try
			{
				int price = CALL();
				textDescription.text = string.Format(Localization.Get(332), "<nobr>" + price + "<i><sprite name=geS></i></nobr>");
			}
			catch
			{
				break;
			}
			yield return _wait;
		}
		OnClickCancel();
	}

	public override void Show()
	{
		OnShowStart();
		RectTransform T = base.transform as RectTransform;
		T.DOKill(false);
		T.sizeDelta = new Vector2(T.sizeDelta.x, 62);
		T.DOSizeDelta(new Vector2(T.sizeDelta.x, 200), 0.5f, false).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
	}

	protected override void OnShadeClick()
	{
		OnClickCancel();
	}

	public void OnClickOk()
	{
		if(callback != null)
		{
			callback(true);
			callback = null;
		}
		Hide();
	}

	public void OnClickCancel()
	{
		if(callback != null)
		{
			callback(false);
			callback = null;
		}
		Hide();
	}

	protected override void OnShowStart()
	{
		base.OnShowStart();
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
	}

	protected override void OnHideStart()
	{
		StopAllCoroutines();
		this.callback = null;
		base.OnHideStart();
	}

	protected override void OnHideEnd()
	{
		this.callback = null;
		base.OnHideEnd();
	}
}
