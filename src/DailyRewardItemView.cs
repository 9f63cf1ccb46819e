/*
 * Shows one daily reward slot: the day number, the current tier label, the sprite for the next
 * pack, an instantiated pack prefab, and either a collect button or a countdown. The data's
 * collected state and Hourglass.CanCheck decide which of these appear. Setting Data runs Init,
 * which hides the view when there is no data or the reward is inactive, and then Refresh.
 * Collecting calls Collect on the data and starts the Flow coroutine. The coroutine flies icons to
 * a target, opens the pack, shows the amount, calls DelayedCollect, removes the pack, schedules an
 * autosave and then refreshes. While Flow runs, Refresh only updates visibility and the online
 * indicator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class DailyRewardItemView : DriftwoodIsland.BasicView
{
    [Header("Title")]
    [SerializeField] TextMeshProUGUI title;
    [Header("Containers")]
    [SerializeField] RectTransform itemContainer;
    [Header("Time Countdown")]
    [SerializeField] RectTransform timeContainer;
    [SerializeField] DriftwoodIsland.TimeStatView timerView;
    [Header("Collect Button")]
    [SerializeField] Button collectButton;
    [SerializeField] TextMeshProUGUI collectText;

    private DailyReward _data;
    /// <summary>
    /// At most one pack instance exists; AddPack returns early while this is set.
    /// </summary>
    private GameObject packGo;
    private Animator packAnim;
    [SerializeField] RectTransform packContainer;
    [SerializeField] RectTransform rewardContainer;
    [SerializeField] TextMeshProUGUI _dayText;
    [SerializeField] TextMeshProUGUI _nextRewardText;
    [SerializeField] Image _nextRewardImage;
    [SerializeField] TextMeshProUGUI _rewardTypeText;
    [SerializeField] Sprite _bronzePack;
    [SerializeField] Sprite _silverPack;
    [SerializeField] Sprite _goldPack;
    [SerializeField] Image rewardIcon;
    [SerializeField] TextMeshProUGUI rewardAmountText;
    [SerializeField] GameObject goOnline;
    /// <summary>
    /// Non-null only while the Flow coroutine runs; it blocks new collects and the text and pack
    /// part of Refresh.
    /// </summary>
    private IEnumerator flow;
    [Header("Settings")]
    [SerializeField] bool isTimed = true;

    public DailyReward Data
    {
        get { return _data; }
        set
        {
            _data = value;
            Init();
            Refresh();
        }
    }

    public override void Refresh()
    {
        if (_data == null) return;

        DailyRewardState state = _data.State;

        // The timer is shown only after collecting and the button only before; when CanCheck is
        // false both are hidden and goOnline is shown instead.
        timeContainer.gameObject.SetActive(state.isCollected && Hourglass.CanCheck);
        collectButton.gameObject.SetActive(!state.isCollected && Hourglass.CanCheck);

        if (goOnline != null)
        {
            goOnline.SetActive(!Hourglass.CanCheck);
            CanvasGroup cg = goOnline.GetComponentInChildren<CanvasGroup>();

            if (cg != null)
            {
                cg.alpha = 1;
                // Kills the previous pulse and resets alpha, so repeated refreshes never stack
                // tweens; the pulse then swings alpha between 1 and 0.75 every 0.4 s without end.
                cg.DOKill(false);

                if (goOnline.activeSelf)
                {
                    cg.DOFade(0.75f, 0.4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
                }
            }
        }

        // During Flow the labels and pack are left untouched until Flow clears this field and
        // refreshes again.
        if (flow != null) return;

        // Days are shown one-based: a days value of 0 displays as 1.
        _dayText.text = string.Format(Localization.Get(741), state.days + 1);
        _nextRewardText.text = string.Format("{0}", Localization.Get(666));
        // There is no default case, so any other reward value keeps the previous text.
        switch (state.currentReward)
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
        switch (state.nextReward)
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

        // AddPack keeps an existing pack, and the reward amount stays hidden until Flow shows it.
        AddPack();
        RemoveRewardStat();
    }

    public void OnCollectClick()
    {
        if (flow != null) return;

        if (_data != null)
        {
            if(!_data.State.isCollected)
            {
                AudioController.Play("button_click");

                // A null modifier means nothing was collected, so no animation starts.
                ItemModifier mod = _data.Collect();

                if (mod == null) return;

                // The field is assigned before Refresh, so that call skips rebuilding the pack and
                // labels.
                StartCoroutine(flow = Flow(mod));

                Refresh();
            }
        }
    }

    public override void Clear()
    {
        base.Clear();

    }

    public override void Init()
    {
        if (_data == null || !_data.State.isActive)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }
    }

    void Update()
    {
        // Updates the countdown every frame from the state's start and end against
        // Hourglass.ProjectedNow, but only while the timer is visible.
        if (_data != null && timerView.gameObject.activeSelf)
        {
            timerView.SetTime(_data.State.start, _data.State.end, Hourglass.ProjectedNow);
        }
    }

    void AddPack()
    {
        if (packGo != null) return;

        string packPath = null;

        switch (_data.State.currentReward)
        {
            case DailyRewardType.Common:
                packPath = "daily_reward_common";
                break;
            case DailyRewardType.Rare:
                packPath = "daily_reward_rare";
                break;
            case DailyRewardType.Epic:
                packPath = "daily_reward_epic";
                break;
        }

        // The prefab name comes from the current reward tier chosen just above.
        GameObject prefab = Resources.Load<GameObject>(packPath);

        packGo = (GameObject)GameObject.Instantiate(prefab, packContainer);
        packAnim = packGo.GetComponentInChildren<Animator>();
        packGo.SetActive(true);

        RectTransform rekt = packGo.GetComponent<RectTransform>();

        // The pack pops from quarter size to full size over 0.3 s.
        rekt.localScale = new Vector3(0.25f, 0.25f, 1f);
        rekt.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
    }

    void RemovePack()
    {
        if (packGo == null) return;

        Destroy(packGo);
        packGo = null;
        packAnim = null;
    }

    void AnimatePack()
    {
        if (packAnim != null) packAnim.SetTrigger("Open");
    }

    void AddRewardStat(ItemModifier mod)
    {
        rewardIcon.gameObject.SetActive(true);
        rewardAmountText.gameObject.SetActive(true);

        rewardIcon.overrideSprite = Collection.GetIcon<string>(mod.Item.IconInfo.IconId, Collection.IconType.Id);

        DisplayUtil.SetNativeSizeFromSprite(rewardIcon, rewardIcon.overrideSprite);

        rewardAmountText.text = DisplayUtil.ToString(mod.Add(), true, false);
    }

    void RemoveRewardStat()
    {
        rewardIcon.gameObject.SetActive(false);
        rewardAmountText.gameObject.SetActive(false);
    }

    IEnumerator Flow(ItemModifier mod)
    {
        Debug.Log(mod != null);
        Debug.Log(mod != null);
        // Number of flying icons, clamped to 1 to 5: a gain of 12 flies 5 icons and a gain of 0
        // flies 1.
        int amount = Mathf.Clamp((int)mod.Add().current, 1, 5);

        RectTransform target = null;

        // The target is chosen in order: the Xmas button for the sock items, then the resource's
        // icon in the resources bar, then the people button.
        if (target == null && mod.Item.Id == "part_golden_sock" || mod.Item.Id == "part_normal_sock")
        {
            target = XmasButton.instance.AnimationTarget;
        }

        if (target == null && mod.Item is Resource)
        {
            ResourceView view = Game.ResourcesView.GetView((Resource)mod.Item);
            if (view != null)
            {
                target = view.icon.rectTransform;
            }
        }

        if (target == null)
        {
            target = PeopleButton.instance.AnimationTarget;
        }

        if (target != null)
        {
            AnimationSequence.AnimateIconNoQueue(mod.Item, packContainer, target, amount, 1f, 1f);
        }

        AnimatePack();

        // Timeline: the pack opens, the amount shows after 0.3 s, the collect is finalized and the
        // pack removed 1 s later, and an autosave is scheduled 2 s after that.
        yield return new WaitForSeconds(0.3f);

        AddRewardStat(mod);

        yield return new WaitForSeconds(1f);

        _data.DelayedCollect();
        RemovePack();

        yield return new WaitForSeconds(2f);
        Game.Instance.ScheduleAutoSave();

        // Cleared before Refresh so the labels and a fresh pack are rebuilt.
        flow = null;

        Refresh();
    }
}
