/*
 * Shows the daily reward for one day. Show(day, current, next) sets the day label, the tier name
 * of today's reward and the pack sprite of the next reward, then opens with a scale-in and spawns
 * the pack prefab for today's tier. Collecting calls the Reward function once, grants the returned
 * item, flies icons toward the matching resource view or the people button, plays the pack's open
 * trigger, shows the gained amount and hides about two seconds later. Hiding destroys the pack and
 * hides the amount.
 */
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardView : DialogView
{
	public static DailyRewardView instance;
	private GameObject packGo;
	private Animator packAnim;
	private DailyRewardType _currentReward;
	private DailyRewardType _nextReward;

	[SerializeField]
	private RectTransform packContainer;
	[SerializeField]
	private RectTransform rewardContainer;
	[SerializeField]
	private TextMeshProUGUI _dayText;
	[SerializeField]
	private TextMeshProUGUI _nextRewardText;
	[SerializeField]
	private TextMeshProUGUI _rewardTypeText;
	[SerializeField]
	private Image _nextRewardImage;
	[SerializeField]
	private Sprite _bronzePack;
	[SerializeField]
	private Sprite _silverPack;
	[SerializeField]
	private Sprite _goldPack;
	[SerializeField]
	private Image _romboid;
	[SerializeField]
	private Image _rewardTextBack;
	[SerializeField]
	private Image rewardIcon;
	[SerializeField]
	private TextMeshProUGUI rewardAmountText;

	private IEnumerator flow;

	/// <summary>
	/// Must be set by the caller; OnCollectClick clears it after one call, so more clicks grant
	/// nothing until it is set again.
	/// </summary>
	public Func<DailyRewardType, ItemModifier> Reward;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public void Show(int day, DailyRewardType currentReward, DailyRewardType nextReward)
	{
		_currentReward = currentReward;
		_nextReward = nextReward;
		// day counts from zero: day 0 is shown as 1.
		_dayText.text = string.Format("{0}: {1}", Localization.Get(665), day + 1);
		_nextRewardText.text = string.Format("{0}:", Localization.Get(666));

		switch(_currentReward)
		{
			case DailyRewardType.Common:
				_rewardTypeText.text = Localization.Get(662).ToUpper();
				break;
			case DailyRewardType.Rare:
				_rewardTypeText.text = Localization.Get(663).ToUpper();
				break;
			case DailyRewardType.Epic:
				_rewardTypeText.text = Localization.Get(664).ToUpper();
				break;
		}

		switch(_nextReward)
		{
			case DailyRewardType.Common:
				_nextRewardImage.sprite = _bronzePack;
				break;
			case DailyRewardType.Rare:
				_nextRewardImage.sprite = _silverPack;
				break;
			case DailyRewardType.Epic:
				_nextRewardImage.sprite = _goldPack;
				break;
		}

		Show();
	}

	public override void Show()
	{
		OnShowStart();
		RectTransform T = base.transform as RectTransform;
		T.DOKill(false);
		// Opens by scaling from 0.2 to full size instead of the base height animation, and Hide
		// mirrors this.
		T.localScale = new Vector2(0.2f, 0.2f);
		T.DOScale(Vector2.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
		RemoveRewardStat();
		AddPack();
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
	}

	void AddPack()
	{
		// Keeps at most one pack instance; if the dialog is shown again before a hide, the
		// existing pack stays even when the tier has changed.
		if(packGo != null)
		{
			return;
		}
		string id = null;
		switch(_currentReward)
		{
			case DailyRewardType.Common:
				id = "daily_reward_common";
				break;
			case DailyRewardType.Rare:
				id = "daily_reward_rare";
				break;
			case DailyRewardType.Epic:
				id = "daily_reward_epic";
				break;
		}
		var go = Resources.Load<GameObject>(id);
		// packAnim stays null when the prefab has no Animator, and AnimatePack then does nothing.
		packGo = Instantiate(go, packContainer);
		packAnim = packGo.GetComponentInChildren<Animator>();
		packGo.SetActive(true);
	}

	void RemovePack()
	{
		if(packGo == null)
		{
			return;
		}
		Destroy(packGo);
		packGo = null;
		packAnim = null;
	}

	void AnimatePack()
	{
		if(packAnim != null)
		{
			packAnim.SetTrigger("Open");
		}
	}

	void AddRewardStat(ItemModifier mod)
	{
		rewardIcon.gameObject.SetActive(true);
		rewardAmountText.gameObject.SetActive(true);
		rewardIcon.sprite = Collection.GetIcon(mod.Item.IconInfo.IconId, Collection.IconType.Id);
		DisplayUtil.SetNativeSizeFromSprite(rewardIcon, rewardIcon.sprite);
		rewardAmountText.text = DisplayUtil.ToString(mod.Add());
	}

	void RemoveRewardStat()
	{
		rewardIcon.gameObject.SetActive(false);
		rewardAmountText.gameObject.SetActive(false);
	}

	public override void Hide()
	{
		OnHideStart();
		RectTransform T = base.transform as RectTransform;
		T.DOScale(new Vector2(0.2f, 0.2f), 0.5f).SetDelay(0.0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
	}

	protected override void OnHideEnd()
	{
		RemovePack();
		RemoveRewardStat();
		base.OnHideEnd();
	}

	public void OnCollectClick()
	{
		if(Reward == null)
		{
			return;
		}
		var mod = Reward(_currentReward);
		Reward = null;
		if(flow != null)
		{
			// Stops any running Flow before a new one starts, so two sequences never overlap.
			StopCoroutine(flow);
			flow = null;
		}
		StartCoroutine(flow = Flow(mod));
	}

	IEnumerator Flow(ItemModifier mod)
	{
		// The item is granted before any animation plays, so the grant does not wait on the
		// visuals finishing.
		mod.Item.Change(mod.Add(), ResourceChangeType.Gain, "DailyReward", "DailyReward");

		var target = Game.ResourcesView.GetView(mod.Item as Resource);
		// When the resource bar has no view for this item, the icons fly to the people button
		// instead.
		if(target != null)
		{
			AnimationSequence.AnimateIcon(
					mod.Item,
					packContainer,
					target.icon.rectTransform,
					5,
					1.0f,
					1.0f,
					true
			);
		}
		else
		{
			AnimationSequence.AnimateIcon(
				mod.Item,
				packContainer,
				PeopleButton.instance.AnimationTarget,
				5,
				1.0f,
				1.0f,
				true
			);
		}

		AnimatePack();
		Game.Instance.ScheduleAutoSave();

		yield return new WaitForSeconds(0.5f);

		AddRewardStat(mod);

		// The amount appears 0.5 seconds after the grant, and the dialog starts hiding 2 seconds
		// after it.
		yield return new WaitForSeconds(1.5f);

		Hide();
	}
}
