/*
 * Drives the winter live event as a trigger. It hides its listed locations while the event is
 * teased and shows them once the event is active or ended. The intro story plays only after the
 * unlock explore is fully discovered, and once the intro has been seen the conditions stay met. At
 * the end, a fail story plays if neither the yeti nor the dragon key is held. An intro shown at
 * the end marks the outro as seen, so the fail story is skipped. Each reward story runs once per
 * id, tracked by a collection int.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using UnityEngine;

[Serializable]
public class WinterLiveEvent : LiveEventTrigger
{
    [Header("Map")]
    public bool showDragon;
    public bool showVillage;

    /// <summary>
    /// Location ids passed to Blacklist: true while teased and false once active or ended. Nothing
    /// changes while waiting to tease.
    /// </summary>
    [Header("Locations")]
    public List<string> locations;

    [Header("rewards")]
    public List<WinterReward> rewards;
    
    [Header("Intro Story")]
    public string introStoryId;
    public string introStoryLocation;

    [Header("End Story")]
    public string failStoryId;
    public string failStoryLocation;

    [Header("Completed")]
    public string yetiCondition;
    public string dragonCondition;

    /// <summary>
    /// The key and explore lookups below are cached on the first successful lookup. A null result
    /// is retried on the next call.
    /// </summary>
    private Key yetiConditionKey;
    private Key dragonConditionKey;
    
    [Header("Conditions")]
    private Explore conditionLocation;
    private Explore displayAfterLocation;

    [Header("Display and unlock locations")]
    public string unlockLocationId = "explore_jungle";
    public string displayLocationId = "explore_waterfall";
    
    protected override void UpdateState()
    {
        base.UpdateState();

        switch (liveEvent.State)
        {
            case LiveEventState.WaitingToTease:
                break;

            case LiveEventState.Teased:
                Blacklist(locations, true);
                break;

            case LiveEventState.Active:
                Blacklist(locations, false);
                break;

            case LiveEventState.Ended:
                // If the event reaches Ended before the intro has been seen and the conditions
                // hold, the intro plays here with both flags set, so no fail story follows.
                Location story = Collection.GetObject<Location>(introStoryLocation);

                if(story != null)
                {
                    if(!liveEvent.SeenIntroStory)
                    {
                        if (HasConditions())
                        {
                            StoryManager.CreateStory(introStoryId, story, null, 1, true);
                            liveEvent.SeenIntroStory = true;
                            liveEvent.SeenOutroStory = true;
                        }
                    }                    
                }

                Blacklist(locations, false);
                break;
        }
        
        //refocus the map when the explore window opens - otherwise it looks weird
        Game.ExploreView.SetLiveEvent(this);
    }

    public override void OnEventActive()
    {
        base.OnEventActive();
        
        // Activation plays nothing while conditions are unmet. Otherwise the intro plays once,
        // guarded by SeenIntroStory.
        if(HasConditions() == false)
            return;
                    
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

        if(HasConditions() == false)
            return;

        Location story = Collection.GetObject<Location>(introStoryLocation);
        if(story != null)
        {
            // An intro shown this late also marks the outro as seen, which makes the fail-story
            // check below pass over it.
            if(!liveEvent.SeenIntroStory)
            {
                StoryManager.CreateStory(introStoryId, story);
                liveEvent.SeenIntroStory = true;
                liveEvent.SeenOutroStory = true;
            }
        }

        Location story2 = Collection.GetObject<Location>(failStoryLocation);
        if(story2 != null)
        {
            // The fail story needs the outro to be unseen and neither key to be held. It is then
            // marked as seen, so it plays once.
            if (!liveEvent.SeenOutroStory && !IsComplete())
            {
                StoryManager.CreateStory(failStoryId, story2);
                liveEvent.SeenOutroStory = true;
            }
        }
    }

    public override void OnEventNone()
    {
        base.OnEventNone();
    }

    public override void OnEventWaiting()
    {
        base.OnEventWaiting();
    }
        
    public bool DisplayCondition()
    {
        // True only when the display explore exists and its discovery amount is full.
        if (displayAfterLocation == null)
            displayAfterLocation = Collection.GetObject<Explore>(displayLocationId);
        bool full = displayAfterLocation != null && displayAfterLocation.Discover.Amount.IsFull();

        return full;
    }

    public override bool HasConditions()
    {
        //if we have seen the intro and the event is currently active we are fine
        // this is necessary to stop the event sticking around after the conditions are lost while it is already active
        if (liveEvent.SeenIntroStory)
        {
            return true;
        }


        // Until the intro has been seen, conditions hold only when the unlock explore's discovery
        // is full. A missing explore means they are not met.
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);
        bool full = conditionLocation != null && conditionLocation.Discover.Amount.IsFull();

        return full;        
    }

    public string GetConditionsText()
    {
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);
        // Fills the localized template with the unlock explore's title. It reads that explore's
        // description, so the explore must be found.
        return string.Format(Localization.Get(644), conditionLocation.DescriptionInfo.Title);
    }

    public bool HaveYeti()
    {
        if (yetiConditionKey == null)
            yetiConditionKey = Collection.GetObject<Key>(yetiCondition);
        return yetiConditionKey != null && !yetiConditionKey.Amount.IsEmpty();
    }
    
    public bool HaveDragon()
    {
        if (dragonConditionKey == null)
            dragonConditionKey = Collection.GetObject<Key>(dragonCondition);
        return dragonConditionKey != null && !dragonConditionKey.Amount.IsEmpty();        
    }
    
    public override bool HasFogOfWar()
    {
        // Fog lifts while the event is active or once it is complete. Otherwise it remains only
        // while conditions are unmet.
        if(IsActive() || IsComplete())
            return false;
            
        return !IsComplete() && !HasConditions();
    }

    public override bool IsComplete()
    {
        return HaveYeti() || HaveDragon();
    }
    
    /// <summary>
    /// Returns a new empty list on each call.
    /// </summary>
    public List<WinterReward> GetRewards()
    {
        List<WinterReward> rewardsList = new List<WinterReward>();
        return rewardsList;
    }

    public override void Reward(string id, DriftwoodIsland.Data.Base origin )
    {
        // Rewards stop once the event has ended. An existing int for the id means the story
        // already ran, and 1 is stored after the story is created.
        if (liveEvent.State == LiveEventState.Ended)
            return;

        int v;
        if(Collection.TryGetInt(id, out v))
            return;

        Location location = (origin as Location);
        Story story = (origin as Story);
        if (story != null)
            location = story.Location;

        StoryManager.CreateStory(id, location);
        
        Collection.TrySetInt(id, 1);
    }
}
