/*
 * Dialog that shows three StandardOfferItemView slots and a daily reward slot together, and any
 * slot may be left unassigned. UpdateContent clears every assigned slot and then gives each its
 * data. Show scales the dialog in from 0.2, and Hide scales it back down before OnHideEnd clears
 * the slots again.
 */
using DG.Tweening;
using DriftwoodIsland.Logic;
using UnityEngine;

public class ValueOfferView : DialogView
{
	[SerializeField]
	private StandardOfferItemView standardView;

	[SerializeField]
	private StandardOfferItemView sarahView;

	[SerializeField]
	private StandardOfferItemView dailyPackView;

	[SerializeField]
	private DailyRewardItemView dailyRewardView;

	protected override void OnShowStart()
	{
		base.OnShowStart();
	}

	/// <summary>
	/// Passing null for a pack hides that offer slot, because StandardOfferItemView.Init
	/// deactivates itself when its data is null.
	/// </summary>
	public void UpdateContent(ValuePackData standardPack, ValuePackSaraData sarahPack, ValuePackDailyData dailyPack, DailyReward dailyReward)
	{
		Clear();
		if (standardView != null)
		{
			standardView.Data = standardPack;
		}
		if (sarahView != null)
		{
			sarahView.Data = sarahPack;
		}
		if (dailyPackView != null)
		{
			dailyPackView.Data = dailyPack;
		}
		if(dailyRewardView != null)
        {
			dailyRewardView.Data = dailyReward;
        }
	}

	private void Clear()
	{
		if (standardView != null)
		{
			standardView.Clear();
		}
		if (sarahView != null)
		{
			sarahView.Clear();
		}
		if (dailyPackView != null)
		{
			dailyPackView.Clear();
		}
		if(dailyRewardView != null)
        {
			dailyRewardView.Clear();
        }
	}

	public override void Show()
	{
		OnShowStart();
		RectTransform rectTransform = base.transform as RectTransform;
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
		rectTransform.DOKill();
		// The current scale tween is killed first, so the dialog always grows from 0.2 to full
		// size.
		rectTransform.localScale = new Vector2(0.2f, 0.2f);
		rectTransform.DOScale(Vector2.one, 0.5f).SetEase(Ease.OutBack).OnComplete(delegate
		{
			OnShowEnd();
		});
	}

	public override void Hide()
	{
		OnHideStart();
		RectTransform rectTransform = base.transform as RectTransform;
		rectTransform.DOScale(new Vector2(0.2f, 0.2f), 0.5f).SetDelay(0f).SetEase(Ease.InBack).OnComplete(delegate
		{
			OnHideEnd();
		});
	}

	protected override void OnHideEnd()
	{
		Clear();
		base.OnHideEnd();
	}
}
