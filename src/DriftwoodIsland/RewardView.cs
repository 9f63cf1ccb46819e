/*
 * A dialog that offers one reward to claim. AddReward stores a single pending reward: the given
 * item and amount, or, for the gem item, a gem amount generated from global settings. It also
 * spawns a pooled RewardItem row to show it and enables the claim button only for a positive
 * amount. Every way of closing the dialog leads to Hide, which calls Claim first; Claim grants the
 * pending reward along one of two paths chosen by the item id and then drops it. Show and Hide
 * tween the panel height between 0 and 270, and Clear runs after the hide tween ends.
 */
using UnityEngine;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using PathologicalGames;

namespace DriftwoodIsland {
public class RewardView : DialogView {

	[SerializeField]
	private TextMeshProUGUI textInfo;

	ScrollRect scrollRect;

	[SerializeField]
	private Button claimButton;

	private ItemModifier claimReward;

	List<RewardItem> items = new List<RewardItem>();

	protected override void Awake()
	{
		base.Awake();
	
		// The scroll rect is looked up among the children so spawned reward rows can be parented
		// under its content.
		scrollRect = GetComponentInChildren<ScrollRect>();
	}

	public void UpdateView(RewardData rewardData) {
		try {
		} catch {
		}
	}

	public void AddReward(Item targetItem, int AMOUNT) {

		// Each call overwrites claimReward, so only the latest reward is granted, even though
		// every call adds a row.
		if ( targetItem.Id != "resource_gem") { //do it normal
			claimReward = new ItemModifier() { 
				Item = targetItem,
				Current = AMOUNT
			};
		}
		else //do it special
		{
			claimReward = ShopManager.instance.GenerateGems( GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_MIN), GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_MAX), GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_EXP));
		}
		
		RewardItem i = PoolManager.Pools["views"].Spawn("RewardItem", scrollRect.content).GetComponent<RewardItem>();

		items.Add(i);

		i.SetAmount(Collection.GetIcon<Item>(claimReward.Item), (int)claimReward.Current);

		// Moving the info text to the last sibling keeps it after the reward rows in the layout
		// order.
		textInfo.transform.SetAsLastSibling();

		claimButton.enabled = claimReward.Current > 0;
	}

	public void Clear() {
		foreach (RewardItem i in items) {
			i.Remove();
		}
		items.Clear();

		claimButton.enabled = false;
		textInfo.gameObject.SetActive(false);
		claimReward = null;
	}


	public void Claim()
	{
		// With nothing pending, for example on a second Hide after the reward was already claimed,
		// only a toast is shown.
		if(claimReward != null){

			if(claimReward.Item.Id != "resource_gem"){
				ClaimXmas();
			}
			else{
				ClaimNormal();
			}

			claimReward = null;
		}
		else 
			ToastView.AddToastMessage(Localization.Get(211), 2.5f);

	}

	void ClaimNormal()
	{
		Collection.GetObject<Resource>("resource_gem").Change(new Change(){current = claimReward.Current}, ResourceChangeType.Gain, "Rewarded wideo");
		ToastView.AddToastMessage(string.Format(Localization.Get(212), (int)claimReward.Current) , 2.5f);

		AudioController.Play("reward_collect");
	}

	void ClaimXmas()
	{
		claimReward.Item.Change(new Change(){current = claimReward.Current}, ResourceChangeType.Gain, "Rewarded wideo");
		// The icon count is clamped to 1..5: an amount of 0 animates 1 icon, and an amount of 12
		// animates 5.
		AnimationSequence.AnimateIcon(
			claimReward.Item,
			Game.PeopleView.transform as RectTransform,
			XmasButton.instance.AnimationTarget,
			Mathf.Min( Mathf.Max( (int)claimReward.Current, 1 ), 5),
			1f,
			0f
		);


		AudioController.Play("reward_collect");
	}

	
	public void OnClaimClick() {
		// Shade and back clicks both route here, so every dismissal goes through the base back
		// handling.
		base.OnBackButtonClick();
	}

	protected override void OnShadeClick()
	{
		OnClaimClick();
	}

	protected override void OnBackButtonClick()
	{
		OnClaimClick();
	}

	protected override void OnNavigation(GameObject view)
	{
		if (view == gameObject) Hide();
	}

	public override void Show() {

		OnShowStart();

		RectTransform t = transform as RectTransform;

		// Any running tween on the transform is killed first, then the height is reset to 0 and
		// grown to 270 over 0.5 s with overshoot.
		t.DOKill();
		t.sizeDelta = new Vector2(t.sizeDelta.x, 0);
		t.DOSizeDelta(new Vector2(t.sizeDelta.x, 270), 0.5f, false)
			.SetEase(Ease.OutBack)
			.OnComplete(OnShowEnd);
	}

	public override void Hide() {

		Claim();
		OnHideStart();

		RectTransform t = transform as RectTransform;

		t.DOSizeDelta(new Vector2(t.sizeDelta.x, 0), 0.5f, false)
			.SetDelay(0)
			.SetEase(Ease.InBack)
			.OnComplete(OnHideEnd);

	}

	protected override void OnHideEnd()
	{
		base.OnHideEnd();
		// Clearing after the shrink keeps the rows visible while the panel closes.
		Clear();
	}
}

}
