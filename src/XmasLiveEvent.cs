/*
 * Runs the Christmas live event as a trigger and defines its sock rewards. XmasLiveEvent loads
 * reward tuning from the xmasRewards JSON before base loading and plays the intro when the event
 * turns active. At the end it plays a fail story only if the intro was seen and the final elf is
 * still sealed. Fog covers the event until it is complete or a display explore is discovered.
 * XmasRewards scales normal socks by NormalFactor times UpgradeFactor raised to the number of
 * unsealed shop skins. SockCardPack holds two alternative selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using UnityEngine;

[Serializable]
public class XmasLiveEvent : LiveEventTrigger
{
    [Header("Locations")]
    public List<string> locations;

    [Header("Intro Story")]
    public string introStoryId;
    public string introStoryLocation;

    [Header("Display and unlock locations")]
    public string unlockLocationId = "explore_clearing";
    public string displayLocationId = "explore_palms";

    [Header("End Story")]
    public string failStoryId;
    public string failStoryLocation;
    
    [Header("Completed")]
    private Explore conditionLocation;
    private Explore displayAfterLocation;

    const string flavor = "chr";

    public int dailyCounter = 0;
    public string finalElf = "person_elf_10";
    
    private Person completePerson;

    [NonSerialized] public XmasRewards rewards = new XmasRewards();

    
    protected override void UpdateState()
    {
        base.UpdateState();

        // No state has its own handling here. Each update only hands this trigger to the explore
        // view.
        switch (liveEvent.State)
        {
            case LiveEventState.WaitingToTease:
                break;

            case LiveEventState.Teased:
                break;

            case LiveEventState.Active:
                break;

            case LiveEventState.Ended:
                break;
        }
        
        //refocus the map when the explore window opens - otherwise it looks weird
        Game.ExploreView.SetLiveEvent(this);
    }

    public override void Load(LiveEvent liveEvent)
    {
        // Rewards are parsed before base.Load runs. A parse error or a null result keeps the
        // current rewards, which start from the defaults.
        try
        {
            string text = GlobalSettings.GetString("xmasRewards");
            XmasRewards theRewards = JsonUtility.FromJson<XmasRewards>(text);        
            if(theRewards != null)
                rewards = theRewards;
        }
        catch{}
        
        base.Load(liveEvent);
    }
    
    public override void OnEventNone()
    {
        base.OnEventNone();
    }

    public override void OnEventWaiting()
    {
        base.OnEventWaiting();
    }

    public override void OnEventActive()
    {
        base.OnEventActive();
        
        // The intro plays once when the event turns active, and no unlock condition is checked
        // here.
        Location story = Collection.GetObject<Location>(introStoryLocation);

        if(story != null)
        {
            if(!liveEvent.SeenIntroStory)
            {
               StoryManager.CreateStory(introStoryId, story);
               liveEvent.SeenIntroStory = true;
            }
        }
    }

    public override void OnEventEnded()
    {
        base.OnEventEnded();

        Location story = Collection.GetObject<Location>(failStoryLocation);

        if(story != null)
        {
            // The fail story needs the intro seen, the outro unseen and the elf still sealed. A
            // completed event only marks the outro as seen. Both branches run only if the fail
            // story location exists.
            if(!liveEvent.SeenOutroStory && liveEvent.SeenIntroStory && !IsComplete())
            {
                StoryManager.CreateStory(failStoryId, story);
                liveEvent.SeenOutroStory = true;
            }
            else if (IsComplete())
            {
                liveEvent.SeenOutroStory = true;
            }
        }
    }

    public override bool HasFogOfWar()
    {
        // Fog stays until the event is complete or the display explore is fully discovered.
        // HasConditions plays no part here.
        return !IsComplete() && DisplayCondition() == false;
    }

    public bool DisplayCondition()
    {
        if (displayAfterLocation == null)
            displayAfterLocation = Collection.GetObject<Explore>(displayLocationId);
        bool full = displayAfterLocation != null && displayAfterLocation.Discover.Amount.IsFull();

        return full;
    }

    public override bool HasConditions()
    {
        // Unlike the winter trigger, there is no seen-intro shortcut. Conditions follow the unlock
        // explore's discovery on every call.
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);
        bool full = conditionLocation != null && conditionLocation.Discover.Amount.IsFull();

        return full;        
    }

    public string GetConditionsText()
    {
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);
        
        return string.Format(Localization.Get(644), conditionLocation.DescriptionInfo.Title);
    }
    
    public override bool IsComplete()
    {
        // Cached after the first lookup. The event is complete when the final elf person is not
        // sealed.
        if (completePerson == null)
            completePerson = Collection.GetObject<Person>(finalElf);

        return !completePerson.IsSealed();
    }
}

[Serializable]
public class XmasRewards
{
    /// <summary>
    /// UpgradeFactor compounds once per unlocked upgrade. NormalFactor and GoldenFactor multiply
    /// normal and golden sock amounts.
    /// </summary>
    [Header("Factors")]
    public double UpgradeFactor = 1.3;
    public int NormalFactor = 1;
    public int GoldenFactor = 1;
    public int CardPackPrice = 290;

    
    
    [Header("Flying Fart")]
    public StoryRangedRewardItem FlyingFart = new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 2, Max = 5, Chance = 100};
        
    [Header("Paradrop")]        
    public StoryRangedRewardItem Paradrop = new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 2, Max = 5, Chance = 100};
    
    [Header("Hunt")]
    public List<StoryRangedRewardItem> Hunt = new List<StoryRangedRewardItem>()
    {
        new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 5, Max = 10, Chance = 50},
        new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 5, Max = 15, Chance = 50},
        new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 5, Max = 20, Chance = 50},
        new StoryRangedRewardItem(){ Type = StoryRewardType.GoldenSock, Min = 1, Max = 1, Chance = 1},
        new StoryRangedRewardItem(){ Type = StoryRewardType.GoldenSock, Min = 1, Max = 1, Chance = 1},
        new StoryRangedRewardItem(){ Type = StoryRewardType.GoldenSock, Min = 1, Max = 1, Chance = 3}
    };
    
    [Header("Daily Reward")]
    public List<int> DailyRewards = new List<int>()
    {
        2,3,3,5,9,6,5,2,4,7,3,7,3,2,6,8,3,5,7,4,
        6,6,4,6,7,5,4,6,7,5,4
    };
    
    [Header("Card Pack")]
    public SockCardPack CardPack = new SockCardPack()
    {
        SelectionFirst = new List<StoryRangedRewardItem>()
        {
            new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 50, Max = 150, Chance = 100},
            new StoryRangedRewardItem(){ Type = StoryRewardType.GoldenSock, Min = 3, Max = 7, Chance = 50},
        },
        SelectionSecond = new List<StoryRangedRewardItem>()
        {
            new StoryRangedRewardItem(){ Type = StoryRewardType.NormalSock, Min = 400, Max = 600, Chance = 50},
            new StoryRangedRewardItem(){ Type = StoryRewardType.GoldenSock, Min = 1, Max = 2, Chance = 50}
        }
    };
    
    public int GetNumberOfUpgrades()
    {
        try
        {
            // Counts PersonTransform shop items whose gained person is unsealed. Any exception is
            // logged, and the method then returns 1.
            List<ShopItem> shopUpgrades = ShopManager.instance.ShopItems.FindAll(x => x.Type == ShopItemType.PersonTransform);
            int count = 0;
            
            shopUpgrades.ForEach( x => {
                ShopCostGain shopCostGain = ShopManager.instance.Get(x);
            
                Person skin = Collection.GetObject<Person>(shopCostGain.gainId);
                
                if(!skin.IsSealed())
                    count++;
                
                } );
            
            return count;
        }
        catch(Exception e)
        {
            Debug.LogException(e);
            return 1;
        }
    }

    public string GetSockPercentText(int numUpgrades)
    {
        // The percent is the factor times 100, minus 100, then floored. With no upgrades the
        // factor is 1, which shows "+0%".
        double factor = this.CalculateUpgradeFactor(this.UpgradeFactor, numUpgrades);
        
        int factorPercent = Mathf.FloorToInt((float)factor * 100f - 100f);
        
        return string.Format("+{0}%", factorPercent);
    }

    /// <summary>
    /// Raises factor to numUpgrades in float precision. For example, 1.3 with 2 upgrades gives
    /// about 1.69, and 0 upgrades give exactly 1.
    /// </summary>
    double CalculateUpgradeFactor(double factor, int numUpgrades)
    {
        
        double pow = Mathf.Pow((float)factor, (float)numUpgrades);
        return pow;
    }

    public List<StoryRewardItem> GetHunt()
    {
        List<StoryRewardItem> list = new List<StoryRewardItem>();
        double k = 1d;
        
        // Every Hunt entry yields one item. Normal socks use NormalFactor times the upgrade
        // factor, golden socks use GoldenFactor, and other types are skipped. Upgrades are
        // recounted for each normal entry.
        foreach (StoryRangedRewardItem storyRangedRewardItem in Hunt)
        {
            switch (storyRangedRewardItem.Type)
            {
                case StoryRewardType.NormalSock:
                    k = (double) NormalFactor * CalculateUpgradeFactor(UpgradeFactor, GetNumberOfUpgrades());
                    list.Add(storyRangedRewardItem.Get(k));
                    break;
                case StoryRewardType.GoldenSock:
                    k = GoldenFactor;
                    list.Add(storyRangedRewardItem.Get(k));
                    break;
            }
        }

        return list;
    }

    public StoryRewardItem GetParadrop()
    {
        double k = 1d;
        
        // Uses the same normal-sock multiplier as Hunt, applied to the single Paradrop range.
        // GetFlyingFart below does the same for FlyingFart.
        k = (double) NormalFactor * CalculateUpgradeFactor(UpgradeFactor, GetNumberOfUpgrades());

        return Paradrop.Get(k);
    }

    public StoryRewardItem GetFlyingFart()
    {
        double k = 1d;
        
        k = (double) NormalFactor * CalculateUpgradeFactor(UpgradeFactor, GetNumberOfUpgrades());

        return FlyingFart.Get(k);
    }

    public StoryRewardItem GetDailyReward(int day)
    {
        int amount = 1;

        // Out-of-range days are clamped. With the 31 default entries, day -3 reads entry 0 (2) and
        // day 40 reads entry 30 (4). The result is always a golden sock at Chance 100.
        int clampedDay = Mathf.Clamp(day, 0, DailyRewards.Count - 1);
        
        amount = DailyRewards[clampedDay];

        return new StoryRewardItem(){ Amount = amount, Type = StoryRewardType.GoldenSock, Chance = 100};
    }

    public float GetStoryRewardNormalFactor()
    {
        // The same multiplier that scales normal sock rewards, returned as a float.
        return NormalFactor * (float) CalculateUpgradeFactor(UpgradeFactor, GetNumberOfUpgrades());
    }

    public float GetStoryRewardGoldFactor()
    {
        return GoldenFactor;
    }

    public List<StoryRewardItem> GetCardPack()
    {
        List<List<StoryRangedRewardItem>> cardPacks = new List<List<StoryRangedRewardItem>>()
        {
            CardPack.SelectionFirst,
            CardPack.SelectionSecond
        };

        // Random.Range with ints excludes the upper bound, so the index is 0 or 1 and each
        // selection is equally likely.
        int index = UnityEngine.Random.Range(0, cardPacks.Count);
            
        List<StoryRangedRewardItem> cardPackItems = cardPacks[index];
        
        List<StoryRewardItem> cardPack = new List<StoryRewardItem>();
        
        double k = 1d;
        
        foreach (StoryRangedRewardItem item in cardPackItems)
        {
            switch (item.Type)
            {
                case StoryRewardType.NormalSock:
                    // Normal socks in a card pack use the upgrade factor alone, without
                    // NormalFactor. Golden socks are unscaled.
                    k = 1 * CalculateUpgradeFactor(UpgradeFactor, GetNumberOfUpgrades());
                    cardPack.Add(item.Get(k));
                    break;
                case StoryRewardType.GoldenSock:
                    k = 1d;
                    cardPack.Add(item.Get(k));
                    break;
            }
        }

        // OrderBy is stable, so golden items move first and normal items follow in their original
        // order.
        cardPack = cardPack.OrderBy(x =>
        {
            if (x.Type == StoryRewardType.GoldenSock)
                return 0;
            if (x.Type == StoryRewardType.NormalSock)
                return 1;

            return 0;
        }).ToList();
        
        return cardPack;
    }

    public List<StoryRangedRewardItem> GetCardPackRanges()
    {
        List<StoryRangedRewardItem> cardPackFlat = new List<StoryRangedRewardItem>();
        cardPackFlat.AddRange(CardPack.SelectionFirst);
        cardPackFlat.AddRange(CardPack.SelectionSecond);

        List<StoryRewardType> types = new List<StoryRewardType>();
        types.Add(StoryRewardType.NormalSock);
        types.Add(StoryRewardType.GoldenSock);
        
        List<StoryRangedRewardItem> cardPackItems = new List<StoryRangedRewardItem>();
        
        foreach (StoryRewardType type in types)
        {
            // Min starts high and Max starts at 0, so the first matching entry sets both. A type
            // with no entries keeps these starting values.
            StoryRangedRewardItem rangedRewardItem = new StoryRangedRewardItem(){ Type = type, Max = 0, Min = 10000000};
            
            foreach (StoryRangedRewardItem item in cardPackFlat)
            {
                if(type != item.Type)
                    continue;
                
                double min = 0d;
                double max = 0d;
                double factor = 0d;
                
                switch (item.Type)
                {
                    case StoryRewardType.NormalSock:
                        factor = CalculateUpgradeFactor(UpgradeFactor, GetNumberOfUpgrades());
                        break;
                    case StoryRewardType.GoldenSock:
                        factor = 1d;
                        break;
                }

                // Amounts are scaled, then truncated to int. With no upgrades, the defaults give
                // normal socks 50–600 and golden socks 1–7.
                min = factor * item.Min;
                max = factor * item.Max;
                
                rangedRewardItem.Min = Mathf.Min(rangedRewardItem.Min, (int)min);
                rangedRewardItem.Max = Mathf.Max(rangedRewardItem.Max, (int)max);
            }
            
            cardPackItems.Add(rangedRewardItem);
        }
        
        // The golden range is listed before the normal range, matching GetCardPack.
        cardPackItems = cardPackItems.OrderBy(x =>
        {
            if (x.Type == StoryRewardType.GoldenSock)
                return 0;
            if (x.Type == StoryRewardType.NormalSock)
                return 1;

            return 0;
        }).ToList();

        return cardPackItems;
    }
}

/// <summary>
/// Two alternative reward selections. GetCardPack draws one of them whole, and GetCardPackRanges
/// merges both to show overall ranges.
/// </summary>
[Serializable]
public class SockCardPack
{
    public List<StoryRangedRewardItem> SelectionFirst = new List<StoryRangedRewardItem>();
    public List<StoryRangedRewardItem> SelectionSecond = new List<StoryRangedRewardItem>();
}
