/*
 * Shows the winter live event rewards as a three-page dialog: two text pages with a next button,
 * then a taller page that lists the rewards with the OK button. OnBeforeShow spawns one pooled
 * item per reward and opens page 0, and DestroyItems returns the items to the pool.
 */
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinterRewardView : LiveEventInfoView {
	public static WinterRewardView instance;

	[SerializeField]
	private RectTransform page0;
	[SerializeField]
	private RectTransform page1;

	[SerializeField]
	private Button nextButton;

	[SerializeField]
	private RectTransform holder;

	private int _page;

	private List<WinterRewardViewItem> items = new List<WinterRewardViewItem>();

	protected override void Awake() {
		instance = this ;
		base.Awake();
	}

	/// <summary>
	/// The override has no body, so a shade click runs nothing here.
	/// </summary>
	protected override void OnShadeClick() {
	}

	/// <summary>
	/// Hides every page, the holder and both buttons first, then shows only what the given page
	/// needs and tweens the height to 350, or to 450 for the reward list; any other id leaves
	/// everything hidden.
	/// </summary>
	void SetPage(int id) {
		page0.gameObject.SetActive(false);
		page1.gameObject.SetActive(false);

		holder.gameObject.SetActive(false);

		nextButton.gameObject.SetActive(false);
		okButton.gameObject.SetActive(false);


		_page = id;
		switch (_page) {
			case 0:
				page0.gameObject.SetActive(true);
				nextButton.gameObject.SetActive(true);
				rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350), 0.3f);
				break;
			case 1:
				page1.gameObject.SetActive(true);
				nextButton.gameObject.SetActive(true);
				rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350), 0.3f);
				break;
			case 2:
				rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 450), 0.3f);
				holder.gameObject.SetActive(true);
				okButton.gameObject.SetActive(true);
				break;
		}
	}

	public void OnNextClick() {
		AudioController.Play("button_click");
		// Page 2 is the last page, so further clicks only play the sound.
		if (_page < 2) {
			SetPage(_page + 1);
		}
	}

	protected override void OnBeforeShow(LiveEventBase liveEvent) {
	    // The event must be a WinterEvent; items go under holder, which SetPage(0) keeps hidden
	    // until page 2.
	    WinterEvent _liveEvent = liveEvent as WinterEvent;

	    List<WinterReward> rewards = _liveEvent.GetRewards();
		for (int i = 0; i < rewards.Count; i++) {
			var template = PoolManager.Pools["views"].Spawn("WinterRewardViewItem", holder).GetComponent<WinterRewardViewItem>();
			WinterReward _reward = rewards[i];
			template.Init(_reward);
			items.Add(template);
		}

		SetPage(0);

		base.OnBeforeShow(liveEvent);
	}

	/// <summary>
	/// Each item is despawned into the views pool and the list is cleared, so the next show starts
	/// empty.
	/// </summary>
	protected override void DestroyItems() {
		foreach (var m in items) {
			m.Destroy();
			PoolManager.Pools["views"].Despawn(m.transform);
		}
		items.Clear();
	}
}
