/*
 * List entry for one value pack offer: a title, pooled item rows with pooled separators between
 * them, a countdown timer and a buy button. Setting Data shows or hides the object through Init
 * and then redraws it through Refresh. Refresh reuses existing PackItemViews, despawns extra rows
 * back to the "views" pool and spawns new rows as needed. When goOnline is assigned, the timer and
 * buy button also depend on Hourglass.CanCheck, and the indicator pulses while checking is
 * unavailable. Update feeds the timer every frame, and the buttons forward to ValuePackManager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StandardOfferItemView : BasicView
{
	[Header("Title")]
	[SerializeField]
	private TextMeshProUGUI title;

	[Header("Containers")]
	[SerializeField]
	private RectTransform itemContainer;

	[Header("Time Countdown")]
	[SerializeField]
	private RectTransform timerContainer;

	[SerializeField]
	private TimeStatView timerView;

	[Header("Buy Button")]
	[SerializeField]
	private Button buyButton;

	[SerializeField]
	private TextMeshProUGUI priceText;

	[SerializeField]
	private TextMeshProUGUI discountText;

	[SerializeField]
	private Sprite fullButtonSprite;

	[SerializeField]
	private Sprite discountButtonSprite;

	[SerializeField]
	private GameObject goOnline;

	[Header("Settings")]
	[SerializeField]
	private bool isTimed = true;

	private ValuePackData _data;

	/// <summary>
	/// Separators are added only between rows, so the separator list holds one entry fewer than the
	/// row list whenever there are any rows.
	/// </summary>
	private List<PackItemView> m_itemList = new List<PackItemView>();

	private List<PackItemSeparator> m_separatorList = new List<PackItemSeparator>();

	public ValuePackData Data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			Init();
			Refresh();
		}
	}

	public override void Refresh()
	{
		if (_data == null)
		{
			return;
		}
		title.text = _data.BundleTitle;
		List<PackItemData> packItems = _data.PackItems;
		if (packItems != null)
		{
			// Rows are trimmed from the end, one separator per row while any remain. For example,
			// 4 rows and 2 pack items leave 2 rows and 1 separator.
			while (packItems.Count < m_itemList.Count)
			{
				PackItemView packItemView = m_itemList[m_itemList.Count - 1];
				m_itemList.RemoveAt(m_itemList.Count - 1);
				packItemView.Clear();
				PoolManager.Pools["views"].Despawn(packItemView.transform);
				if (m_separatorList.Count > 0)
				{
					PackItemSeparator packItemSeparator = m_separatorList[m_separatorList.Count - 1];
					m_separatorList.RemoveAt(m_separatorList.Count - 1);
					PoolManager.Pools["views"].Despawn(packItemSeparator.transform);
				}
			}
			for (int i = 0; i < packItems.Count; i++)
			{
				PackItemView packItemView2 = null;
				if (i < m_itemList.Count)
				{
					packItemView2 = m_itemList[i];
				}
				else
				{
					// A separator is spawned just before each new row except the first one.
					if (m_itemList.Count > 0)
					{
						PackItemSeparator component = PoolManager.Pools["views"].Spawn("PackItemSeparator", itemContainer).GetComponent<PackItemSeparator>();
						m_separatorList.Add(component);
					}
					packItemView2 = PoolManager.Pools["views"].Spawn("PackItemView", itemContainer).GetComponent<PackItemView>();
					m_itemList.Add(packItemView2);
				}
				// Data is assigned to every row, whether it was reused or newly spawned.
				packItemView2.Data = packItems[i];
			}
		}
		if (goOnline != null)
		{
			goOnline.SetActive(!Hourglass.CanCheck);
			goOnline.SetActive(!Hourglass.CanCheck);
			CanvasGroup componentInChildren = goOnline.GetComponentInChildren<CanvasGroup>();
			if (componentInChildren != null)
			{
				componentInChildren.alpha = 1f;
				// Resetting alpha and killing earlier tweens stops the fade loops from stacking
				// across refreshes.
				componentInChildren.DOKill();
				if (goOnline.activeSelf)
				{
					// Loops forever between alpha 1 and 0.75 while the indicator is active.
					componentInChildren.DOFade(0.75f, 0.4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
				}
			}
			timerContainer.gameObject.SetActive(isTimed && Hourglass.CanCheck);
			buyButton.gameObject.SetActive(!_data.IsBought && Hourglass.CanCheck);
		}
		else
		{
			timerContainer.gameObject.SetActive(isTimed);
			buyButton.gameObject.SetActive(!_data.IsBought);
		}
		// When the pack is bought, the button's sprite, price and discount text are left
		// unchanged.
		if (!_data.IsBought)
		{
			Sprite sprite = (_data.settings.isDiscounted ? discountButtonSprite : fullButtonSprite);
			buyButton.image.overrideSprite = sprite;
			// SetActive is called only when the discount state actually changes.
			if (_data.settings.isDiscounted != discountText.gameObject.activeSelf)
			{
				discountText.gameObject.SetActive(_data.settings.isDiscounted);
			}
			// An empty discount string keeps whatever text was there before.
			if (!string.IsNullOrEmpty(_data.Discount))
			{
				discountText.text = _data.Discount;
			}
			priceText.text = _data.Price;
			priceText.fontSize = 10f;
		}
	}

	public void OnMoreInfo()
	{
		// More info opens only for packs that have a content prefab.
		if (_data.contentPrefab != null)
		{
			AudioController.Play("button_click");
			ValuePackManager.instance.View(_data);
		}
	}

	public void OnBuyClick()
	{
		if (_data != null)
		{
			AudioController.Play("button_click");
			ValuePackManager.instance.Buy(_data);
		}
	}

	public override void Clear()
	{
		base.Clear();
	}

	public override void Init()
	{
		if (_data == null)
		{
			gameObject.SetActive(false);
		}
		else if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}

	private void Update()
	{
		// The timer is fed only while it is visible, so a hidden timer costs nothing per frame.
		if (_data != null && timerView.gameObject.activeSelf)
		{
			timerView.SetTime(_data.settings.start, _data.settings.end, Hourglass.ProjectedNow, false);
		}
	}
}
