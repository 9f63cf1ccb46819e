/*
 * Dialog that reveals a card pack and then offers to buy it for gems. Show resets the layout and
 * flags, builds a gem price from a global cost setting and writes it to the buy text.
 * OnRevealClick generates a pack and starts the Flow coroutine, which spawns the pack animation
 * and then scales in the CardPackAnimation panel with the pack's cards. OnBuyClick asks for
 * confirmation, then either pays and hands the same pack to GardenHelper or opens MissingView. The
 * done flag blocks Hide while Flow is running, and OnHideEnd destroys the spawned animation.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardPackView : DialogView
{
	[SerializeField]
	private float cardAnimationDelay;

	[SerializeField]
	private float cardPanelDelay;

	public static CardPackView instance;

	public TextMeshProUGUI buyText;

	public Image buyImage;

	public Image okImage;

	public Image revealImage;

	public RectTransform packContainer;

	public RectTransform buyContainer;

	public RectTransform revealContainer;

	protected ItemModifier price;

	public CardPackAnimation panel;

	private GameObject anim;

	private bool done;

	private List<CardInfo> currentCardPack;

	protected bool enableBuying = true;

	protected bool enableReveal = true;

	protected override void Awake()
	{
		base.Awake();
		// Static reference to the most recently awakened view; other code can reach the dialog
		// through it.
		instance = this;
	}

	public override void Show()
	{
		OnShowStart();
		RectTransform rectTransform = base.transform as RectTransform;
		// DOKill stops any earlier size tween, so a repeated Show does not fight a tween that is
		// still running.
		rectTransform.DOKill();
		// The height is snapped to 62 and then tweened to 350 with OutBack, so the panel grows
		// open with a slight overshoot.
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 62f);
		rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350f), 0.5f).SetEase(Ease.OutBack).OnComplete(delegate
		{
			OnShowEnd();
		});
		buyImage.gameObject.SetActive(false);
		packContainer.gameObject.SetActive(false);
		okImage.gameObject.SetActive(false);
		buyContainer.gameObject.SetActive(true);
		revealContainer.gameObject.SetActive(true);
		enableBuying = true;
		enableReveal = true;
		done = true;
		// The gem amount is the negated card pack cost setting, so the modifier is stored as a
		// negative amount.
		price = new ItemModifier
		{
			Item = Collection.GetObject<Resource>("resource_gem"),
			Current = -GlobalSettings.GetValue(GlobalSettings.Category.CARD_PACK_COST)
		};
		// GetPriceTags takes a list; there is one modifier here, so only the first tag is read.
		ShopManager.PriceTag priceTag = ShopManager.instance.GetPriceTags(new List<Modifier> { price })[0];
		string text = DisplayUtil.ToString(priceTag, true, true, false, true, true);
		buyText.text = text;
		panel.gameObject.SetActive(false);
		currentCardPack = null;
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
	}

	private IEnumerator Flow()
	{
		done = false;
		// The prefab is loaded from Resources on each reveal and instantiated inactive, so it
		// stays hidden until the first delay has passed.
		GameObject card_pack = Resources.Load<GameObject>("UI_card_pack");
		anim = Object.Instantiate(card_pack);
		anim.SetActive(false);
		// Passing false keeps the prefab's local layout when it is parented under packContainer.
		anim.transform.SetParent(packContainer, false);
		card_pack = null;
		// The two delays add up: the animation appears after cardAnimationDelay, and the panel
		// appears after a further cardPanelDelay.
		yield return new WaitForSeconds(cardAnimationDelay);
		anim.SetActive(true);
		yield return new WaitForSeconds(cardPanelDelay);
		panel.gameObject.SetActive(true);
		panel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		panel.SetReward(currentCardPack);
		// Yielding WaitForCompletion pauses the coroutine until the scale tween finishes.
		yield return panel.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
		panel.SetReward(currentCardPack);
		revealImage.gameObject.SetActive(false);
		buyImage.gameObject.SetActive(true);
		Game.ShopView.Refresh();
		// Setting done back to true is what lets Hide close the dialog again.
		done = true;
		yield return null;
	}

	public override void Hide()
	{
		if (done)
		{
			base.Hide();
			currentCardPack = null;
		}
	}

	protected override void OnHideEnd()
	{
		base.OnHideEnd();
		panel.Clear();
		panel.gameObject.SetActive(false);
		if (anim != null)
		{
			Object.Destroy(anim);
		}
		// Runs after the animation instance is destroyed, so the assets it used can be released.
		Resources.UnloadUnusedAssets();
	}

	public void OnRevealClick()
	{
		if (enableReveal)
		{
			// Reveal works once per Show, because only Show sets enableReveal back to true.
			enableReveal = false;
			currentCardPack = GardenHelper.CreateCardPack(false);
			buyContainer.gameObject.SetActive(false);
			packContainer.gameObject.SetActive(true);
			buyImage.gameObject.SetActive(true);
			okImage.gameObject.SetActive(false);
			StartCoroutine(Flow());
		}
	}

	public void OnBuyClick()
	{
		if (!enableBuying)
		{
			return;
		}
		// The payment logic runs inside the callback passed to TwiceCheckView, not directly in
		// this click handler.
		TwiceCheckView.instance.ShowWithCallback(756, delegate(string json)
		{
			if (ShopManager.instance.CanPay(price))
			{
				ShopManager.instance.TryToPay(price, "Buy card pack", "buyCardPack");
				// Buying is blocked after one purchase until the next Show.
				enableBuying = false;
				GardenHelper.OpenCardPackFromStore(currentCardPack, price);
				anim.SetActive(false);
				buyImage.gameObject.SetActive(false);
				okImage.gameObject.SetActive(true);
			}
			else
			{
				MissingInfo missingInfo = MissingManager.instance.Buy(price);
				// The MissingInfo callback points back at OnBuyClick, so if MissingView invokes it
				// the purchase starts again from the confirmation step.
				missingInfo.callback = OnBuyClick;
				MissingView.instance.Show(missingInfo);
			}
		}, null);
	}
}
