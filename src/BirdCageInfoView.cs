/*
 * Dialog that grows from a collapsed height of 62 to 280 with an overshoot ease when shown, and
 * releases unreferenced loaded assets once its hide animation has finished.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BirdCageInfoView : DialogView
{
	public static BirdCageInfoView instance;
	public TextMeshProUGUI buttonText;
	public Image buttonImage;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public override void Show()
	{
		OnShowStart();
		RectTransform T = base.transform as RectTransform;
		T.DOKill(false);
		T.sizeDelta = new Vector2(T.sizeDelta.x, 62);
		T.DOSizeDelta(new Vector2(T.sizeDelta.x, 280), 0.5f, false).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
	}

	protected override void OnHideEnd()
	{
		base.OnHideEnd();
		// Runs after the base hide has deactivated the view, so assets used only by this dialog
		// are no longer referenced when unloading.
		Resources.UnloadUnusedAssets();
	}

}
