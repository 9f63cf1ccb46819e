/*
 * Runs the Xmas live-event reward panel, which shows sock counts, the next person to unlock or
 * upgrade with its price, and a countdown. Show(liveEventId) finds the event, stores its start and
 * end times and starts UpdateTimer. That coroutine calls Refresh on each tick until the projected
 * time leaves the event window. Refresh rereads the sock amounts, then RefreshPersonTrack chooses
 * prevPerson and currentPerson, which drive the price, the character views and the timer
 * description. OnBuyClick pays the cost for whichever mode that choice left, or opens the card
 * pack view when the player cannot pay.
 */
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class XmasRewardView : LiveEventInfoView
{
    [Header("Sock Track")]
    [SerializeField]
    private TextMeshProUGUI normalSockCount;
    [SerializeField]
    private TextMeshProUGUI goldenSockCount;
    [Header("Person Upgrade")]
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private TextMeshProUGUI noticeText;
    [SerializeField]
    private TextMeshProUGUI personName;
    [SerializeField]
    private RectTransform characterContainerForUnlock;
    [SerializeField]
    private RectTransform characterContainerForUpgrade;
    [SerializeField]
    private RectTransform characterFromPlaceholder;
    [SerializeField]
    private RectTransform characterToPlaceholder;
    [SerializeField]
    private RectTransform sizeReference;
    [SerializeField]
    private SkillListView skillListView;
    [SerializeField]
    private TextMeshProUGUI prevGainsText;
    [SerializeField]
    private TextMeshProUGUI currGainsText;
    /// <summary>
    /// Pooled CharacterView instances kept across refreshes. They are moved between containers when
    /// the mode changes, and characterCurrent goes back to the pool in unlock mode.
    /// </summary>
    private CharacterView characterPrevious;
    private CharacterView characterCurrent;
    [Header("Timer Track")]
    [SerializeField]
    private TextMeshProUGUI timerDescription;
    /// <summary>
    /// RefreshPersonTrack sets this state and the buy button reads it. currentPerson null with
    /// prevPerson set means unlock mode, both set means upgrade mode, and both null means nothing
    /// is left to offer.
    /// </summary>
    private ShopItem currentShopItem;
    private ShopItem prevShopItem;
    private ShopCostGain currentCostGain;
    private ShopCostGain prevCostGain;
    private Person prevPerson;
    private Person currentPerson;
    protected override void Awake()
    {
        base.Awake();
    }
    /// <summary>
    /// Overrides the base shade handling with an empty body, so a shade click has no effect on this
    /// panel.
    /// </summary>
    protected override void OnShadeClick()
    {
    }

    public void OnBuyClick()
    {
        // No person was found to unlock or upgrade, so the button does nothing.
        if (prevPerson == null)
        {
            return;
        }

        // Unlock mode pays the cost of the first person in the chain. Upgrade mode, in the else
        // branch, pays the next person's cost instead.
        if (currentPerson == null)
        {
            if (ShopManager.instance.CanPay(prevCostGain))
            {
                ShopManager.instance.TryToPay(prevCostGain);

                AudioController.Play("reward_collect");

                Refresh();
            }
            else
            {
                // The player cannot pay, so the card pack view is offered in place of the
                // purchase.
                CardPackXmasView.instance.Show();
            }
        }
        else
        {
            if (ShopManager.instance.CanPay(currentCostGain))
            {
                ShopManager.instance.TryToPay(currentCostGain);

                AudioController.Play("reward_collect");

                Refresh();
            }
            else
            {
                CardPackXmasView.instance.Show();
            }
        }
    }

    protected override void OnBeforeShow(LiveEventBase liveEvent)
    {
        // Tweens the panel height to 350 over 0.3 seconds and moves it to sibling index 5 before
        // the base show logic runs.
        rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 350f), 0.3f);
        transform.SetSiblingIndex(5);
        base.OnBeforeShow(liveEvent);
    }

    public override void Show(string liveEventId)
    {
        // Stops any earlier timer coroutine so repeated Show calls don't leave several UpdateTimer
        // loops running.
        StopAllCoroutines();
        DestroyItems();

        LiveEventBase item = LiveEventDispatcher.instance.LiveEvents.Find((LiveEventBase x) => x.Id == liveEventId);

        if (item == null)
        {
            return;
        }

        // Without Xmas reward data the panel is not shown at all.
        if (LiveEventDispatcher.instance.GetXmasRewards() == null)
        {
            return;
        }

        timeStart = item.Setting.StartDate;
        timeEnd = item.Setting.EndDateNew;

        OnBeforeShow(item);
        Show();

        StartCoroutine(UpdateTimer());
    }
    /// <summary>
    /// Matches person shop items that have a dependency, meaning items that have a predecessor item
    /// in the shop.
    /// </summary>
    static Predicate<ShopItem> isUpgradablePerson = (ShopItem x) => x.Type == ShopItemType.Person && !string.IsNullOrEmpty(x.Dependency);
    private void RefreshSocksTrack()
    {
        Part normalSockPart = Collection.GetObject<Part>("part_normal_sock");
        Part goldSockPart = Collection.GetObject<Part>("part_golden_sock");

        // If either sock part is missing, both counters show 0.
        if (normalSockPart == null || goldSockPart == null)
        {
            goldenSockCount.text = "0";
            normalSockCount.text = "0";
            return;
        }

        // Amounts are floored for display, so 12.7 shows as "12".
        goldenSockCount.text = Mathf.FloorToInt(goldSockPart.Amount.Current).ToString();
        normalSockCount.text = Mathf.FloorToInt(normalSockPart.Amount.Current).ToString();
    }

    private void Refresh()
    {
        RefreshSocksTrack();
        RefreshPersonTrack();

        // The text depends on the mode chosen by RefreshPersonTrack. Both formatted texts insert
        // prevPerson's title.
        if (prevPerson != null && currentPerson == null)
        {
            timerDescription.text = string.Format(Localization.Get(12894), prevPerson.DescriptionInfo.Title);
        }
        else if (prevPerson != null && currentPerson != null)
        {
            timerDescription.text = string.Format(Localization.Get(12895), prevPerson.DescriptionInfo.Title);

        }
        else
        {
            timerDescription.text = Localization.Get(650);
        }
    }

    private void RefreshPersonTrack()
    {
        var personShopItems = ShopManager.instance.ShopItems.FindAll(isUpgradablePerson);
        bool found = false;

        // Each candidate item is resolved to its person, and its dependency item is resolved to
        // the predecessor person. The first candidate in ShopItems order that matches either case
        // below wins.
        foreach (var personShopItem in personShopItems)
        {
            currentShopItem = personShopItem;
            currentCostGain = ShopManager.instance.Get(currentShopItem);
            currentPerson = Collection.GetObject<Person>(currentCostGain.gainId);

            prevShopItem = ShopManager.instance.Get(currentShopItem.Dependency);
            prevCostGain = ShopManager.instance.Get(prevShopItem);
            prevPerson = Collection.GetObject<Person>(prevCostGain.gainId);

            // Unlock case: both persons are sealed and the predecessor has no dependency of its
            // own, so the chain's first person is still locked. currentPerson is cleared so that
            // the predecessor itself is offered.
            if (currentPerson.IsSealed() && prevPerson.IsSealed() && string.IsNullOrEmpty(prevShopItem.Dependency))
            {
                currentPerson = null;
                found = true;
                break;
            }

            // Upgrade case: the predecessor is already unsealed and the next person is still
            // sealed.
            if (currentPerson.IsSealed() && !prevPerson.IsSealed())
            {
                found = true;
                break;
            }
        }

        // No candidate matched, so both persons are cleared and the view hides below.
        if (!found)
        {
            prevPerson = null;
            currentPerson = null;
        }

        if (currentPerson == null && prevPerson != null)
        {
            RefreshBuyButton(prevCostGain, false);
            RefreshCharacterViews(prevPerson);
        }
        else if (currentPerson != null && prevPerson != null)
        {
            RefreshBuyButton(currentCostGain, true);
            RefreshCharacterViews(prevPerson, currentPerson);
        }
        else if (currentPerson == null && prevPerson == null)
        {
            Hide();
        }
    }

    private void RefreshCharacterViews(Person fromPerson = null, Person toPerson = null)
    {
        if (fromPerson != null && toPerson == null)
        {
            if (!characterContainerForUnlock.gameObject.activeSelf)
            {
                characterContainerForUnlock.gameObject.SetActive(true);
            }

            if (characterContainerForUpgrade.gameObject.activeSelf)
            {
                characterContainerForUpgrade.gameObject.SetActive(false);
            }

            // The pooled view is reused and only reparented when it sits in the other layout.
            // Passing false to SetParent keeps its local layout values instead of its world
            // position.
            if (characterPrevious == null)
            {
                characterPrevious = PoolManager.Pools["views"].Spawn("CharacterView", characterContainerForUnlock).GetComponent<CharacterView>();
            }
            else if (characterPrevious.rectTransform.parent != characterContainerForUnlock)
            {
                characterPrevious.rectTransform.SetParent(characterContainerForUnlock, false);
            }

            // The unlock layout shows a single character, so the second view is cleared and
            // returned to the pool.
            if (characterCurrent != null)
            {
                characterCurrent.Clear();
                PoolManager.Pools["views"].Despawn(characterCurrent.transform);
                characterCurrent = null;
            }

            characterPrevious.Person = fromPerson;
            skillListView.Person = fromPerson;
            personName.text = string.Format("{0}\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", fromPerson.DescriptionInfo.Title, fromPerson.DescriptionInfo.Description);
        }
        else if (fromPerson != null && toPerson != null)
        {
            if (characterContainerForUnlock.gameObject.activeSelf)
            {
                characterContainerForUnlock.gameObject.SetActive(false);
            }

            if (!characterContainerForUpgrade.gameObject.activeSelf)
            {
                characterContainerForUpgrade.gameObject.SetActive(true);
            }

            if (characterPrevious == null)
            {
                characterPrevious = PoolManager.Pools["views"].Spawn("CharacterView", characterFromPlaceholder).GetComponent<CharacterView>();
            }
            else if (characterPrevious.rectTransform.parent != characterFromPlaceholder)
            {
                characterPrevious.rectTransform.SetParent(characterFromPlaceholder, false);
            }

            if (characterCurrent == null)
            {
                characterCurrent = PoolManager.Pools["views"].Spawn("CharacterView", characterToPlaceholder).GetComponent<CharacterView>();
            }
            else if (characterCurrent.rectTransform.parent != characterToPlaceholder)
            {
                characterCurrent.rectTransform.SetParent(characterToPlaceholder, false);
            }

            var rewards = LiveEventDispatcher.instance.GetXmasRewards();

            if (rewards != null)
            {
                // The previous gain text uses the current upgrade count and the next one uses
                // count + 1. With 2 upgrades done, they show the texts for 2 and 3.
                var count = rewards.GetNumberOfUpgrades();

                currGainsText.text = rewards.GetSockPercentText(count + 1);
                prevGainsText.text = rewards.GetSockPercentText(count);
            }

            characterPrevious.Person = fromPerson;
            characterCurrent.Person = toPerson;
            skillListView.Person = toPerson;
            personName.text = string.Format("{0}\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", toPerson.DescriptionInfo.Title, toPerson.DescriptionInfo.Description);
        }
    }

    private void RefreshBuyButton(ShopCostGain costGain, bool isUpgrade)
    {
        // Price tags come from currentCostGain in upgrade mode and from prevCostGain in unlock
        // mode, joined with single spaces. Two tags give "tagA tagB".
        var tags = ShopManager.instance.GetPriceTags(isUpgrade ? currentCostGain : prevCostGain);
        string text = string.Empty;

        foreach (var tag in tags)
        {
            if (text.Length > 0)
            {
                text += " ";
            }

            text += DisplayUtil.ToString(tag, true, true);
        }

        priceText.text = text;
        // The notice label switches its localized text between upgrade and unlock and shows it in
        // upper case.
        noticeText.text = isUpgrade ? Localization.Get(686).ToUpper() : Localization.Get(541).ToUpper();
    }

    protected override IEnumerator UpdateTimer()
    {
        while (true)
        {
            DateTime dateTime = Hourglass.ProjectedNow;

            // Outside the event window the timer is hidden and the loop ends. StopAllCoroutines
            // also stops any other coroutine on this behaviour.
            if (dateTime < timeStart || dateTime > timeEnd)
            {
                StopAllCoroutines();
                timerHolder.gameObject.SetActive(false);
                yield break;
            }

            timerHolder.gameObject.SetActive(true);
            timerTime.text = DisplayUtil.ToString(timeEnd - dateTime);

            // This is the fraction of the event still left. For a 10-day event with 2.5 days
            // remaining, percent is 0.25 and the bar's right anchor moves to 0.25.
            float percent = Mathf.Clamp01((float)((timeEnd - dateTime).TotalSeconds / (timeEnd - timeStart).TotalSeconds));
            timerBar.anchorMax = new Vector2(percent, 1f);
            // Refreshing on every tick keeps the socks and the person track current, and it can
            // hide the panel once nothing is left to offer.
            Refresh();

            // Waits for the base class's waitSecond before the next tick.
            yield return waitSecond;
        }
    }

    /// <summary>
    /// Opens the card pack view directly, without any payment check.
    /// </summary>
    public void ShowBuyPack()
    {
        CardPackXmasView.instance.Show();
    }
}
