/*
 * Sells a holiday card pack for gems and plays its reveal. Show tweens the dialog open, resets it
 * to the buy state and fills the price and range labels from the live event. OnBuyClick pays,
 * draws the rewards and starts the Flow coroutine, which spawns the pack animation, scales in the
 * reward panel, then grants sock parts and refreshes the shop view. The done flag keeps Hide from
 * closing the dialog while Flow runs, and enableBuying blocks another purchase until Flow has
 * granted the rewards.
 */
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardPackXmasView : DialogView
{
	public static CardPackXmasView instance;
	[SerializeField]
	private float cardAnimationDelay;
	[SerializeField]
	private float cardPanelDelay;
	public TextMeshProUGUI buyText;
	public Image buyImage;
	public Image okImage;
	protected ItemModifier price;
	private bool done;
	public RectTransform packContainer;
	public RectTransform buyContainer;
	public CardPackXmasAnimation panel;
	private GameObject anim;
	public TextMeshProUGUI rangeTxt;
	private List<StoryRewardItem> currentRewards;
	protected bool enableBuying = true;
	protected bool bought = true;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public override void Show()
	{
		OnShowStart();
		RectTransform T = base.transform as RectTransform;
		// Killing running tweens first keeps repeated Show calls from stacking size tweens; the
		// height then grows from 62 to 300 with an OutBack overshoot.
		T.DOKill(false);
		T.sizeDelta = new Vector2(T.sizeDelta.x, 62);
		T.DOSizeDelta(new Vector2(T.sizeDelta.x, 300), 0.5f, false).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
		buyContainer.gameObject.SetActive(true);
		packContainer.gameObject.SetActive(false);
		buyImage.gameObject.SetActive(true);
		okImage.gameObject.SetActive(false);
		// Set here so a freshly shown dialog can be closed before anything is bought.
		done = true;

		var e = LiveEventDispatcher.instance.GetXmasRewards();
		// With no event data the method returns early, so the price and range labels keep whatever
		// values they held before.
		if(e == null)
		{
			return;
		}

		price = new ItemModifier();
		price.Item = Collection.GetObject<Resource>("resource_gem");
		// The cost is stored as a negative gem change: a pack price of 50 gives Current = -50.
		price.Current = -e.CardPackPrice;

		var pt = ShopManager.instance.GetPriceTags(new List<Modifier>() { price });
		string priceString = DisplayUtil.ToString(pt[0]);

		buyText.text = priceString;

		// label
		var ranges = e.GetCardPackRanges();
		string locRange = Localization.Get(689);
		// A localized value of "na", in any case, falls back to the built-in English template.
		if(locRange.ToLower() == "na")
		{
			locRange = "Guaranteed: {0} and {1}.";
		}
		// This needs at least two ranges; the first uses the soS_2 sprite and the second uses soS,
		// so Min 1 and Max 3 render as "1-3" followed by the sprite.
		var range1 = string.Format("{0}-{1}<voffset=0.1em><i><sprite name=\"soS_2\"></i></voffset>", ranges[0].Min, ranges[0].Max);
		var range2 = string.Format("{0}-{1}<voffset=0.1em><i><sprite name=\"soS\"></i></voffset>", ranges[1].Min, ranges[1].Max);
		locRange = string.Format(locRange, range1, range2);
		rangeTxt.text = locRange;

		panel.gameObject.SetActive(false);
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
	}

	IEnumerator Flow()
	{
		done = false;
		var go = Resources.Load<GameObject>("UI_card_pack");
		anim = Instantiate(go);
		anim.SetActive(false);
		anim.transform.SetParent(packContainer, false);
		go = null;
		// The two delays stagger the pack animation and the reward panel.
		yield return new WaitForSeconds(cardAnimationDelay);
		anim.SetActive(true);
		yield return new WaitForSeconds(cardPanelDelay);
		panel.gameObject.SetActive(true);
		panel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		panel.SetReward(currentRewards);
		yield return panel.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
		panel.SetReward(currentRewards);
		done = true;
		anim.SetActive(false);
		Part part = null;
		// Only NormalSock and GoldenSock rewards are granted here; other types fall through the
		// switch.
		foreach(var r in currentRewards)
		{
			switch(r.Type)
			{
				case StoryRewardType.NormalSock:
					part = Collection.GetObject<Part>("part_normal_sock");
					part.Change(new Change() { current = r.Amount }, ResourceChangeType.Gain, "Card pack Xmas");
					break;
				case StoryRewardType.GoldenSock:
					part = Collection.GetObject<Part>("part_golden_sock");
					part.Change(new Change() { current = r.Amount }, ResourceChangeType.Gain, "Card pack Xmas");
					break;
			}
		}
		currentRewards = null;
		enableBuying = true;

		Game.ShopView.Refresh();
		yield return null;
	}

	public override void Hide()
	{
		if(done)
		{
			base.Hide();
			currentRewards = null;
		}
	}

	protected override void OnHideEnd()
	{
		base.OnHideEnd();
		panel.Clear();
		panel.gameObject.SetActive(false);
		// anim stays null if Flow never ran.
		if(anim != null)
		{
			Destroy(anim);
		}
		Resources.UnloadUnusedAssets();
	}

	public void ShowPackAgain()
	{
		if(!enableBuying)
		{
			return;
		}
		Show();
	}

	public void OnBuyClick()
	{
		if(!enableBuying)
		{
			return;
		}

		if(ShopManager.instance.CanPay(price))
		{
			var xmasRewards = LiveEventDispatcher.instance.GetXmasRewards();
			if(xmasRewards == null)
			{
				return;
			}
			// Cleared before paying so that further clicks are ignored until Flow sets it again.
			enableBuying = false;
			ShopManager.instance.TryToPay(price, "Buy card pack", "buyCardPack");

			currentRewards = xmasRewards.GetCardPack();
			buyContainer.gameObject.SetActive(false);
			packContainer.gameObject.SetActive(true);
			buyImage.gameObject.SetActive(false);
			okImage.gameObject.SetActive(true);
			// This stops any earlier Flow so that only one reveal runs.
			StopAllCoroutines();
			StartCoroutine(Flow());
		}
		else
		{
			var mi = MissingManager.instance.Buy(price);
			// After the missing gems are obtained, the callback retries the purchase.
			mi.callback = OnBuyClick;
			MissingView.instance.Show(mi);
		}
	}
}
