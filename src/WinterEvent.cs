/*
 * Runs the winter live event as a scriptable asset. Its map markers stay hidden until the event is
 * teased, and map display is anchored to the view of the first event explore. The event starts
 * once an unlock explore is fully discovered, and it then plays an activation story at the ice
 * explore. Completion needs the first event explore to have memory and either the yeti or the
 * dragon key to be held. Each reward story runs once per id, recorded in save data. On shutdown,
 * an event that ended without ever starting can still be marked teased, started and ended, and
 * play its activation story.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using UnityEngine;

[CreateAssetMenu(fileName = "WinterEvent", menuName = "VelmeRel/LiveEvent/Winter", order = 1)]
public class WinterEvent : LiveEventBase
{
    /// <summary>
    /// Cached transform of the first event explore's view. It stays null while only fallbacks have
    /// been returned, so the lookup repeats on later calls.
    /// </summary>
    RectTransform showTransform;
    
    [Header("rewards")]
    public List<WinterReward> rewards;
    
    public string yetiCondition;
    public string dragonCondition;

    private Key yetiConditionKey;
    private Key dragonConditionKey;
    
    
    /// <summary>
    /// A new list is built on every access. Entry 0 (explore_ice) is the one used for the map
    /// anchor and the completion check.
    /// </summary>
    protected override List<string> EventExplores
    {
        get
        {
            return new List<string>()
            {                
                "explore_ice",
                "explore_lake",
                "explore_hollow",
                "explore_weald",
                "explore_glacier"
            };
        }
    }
    
    RectTransform ShowTransform
    {
        get
        {
            // Only a found explore view is cached. Returning the timer's transform leaves the
            // field null, so the next call tries again once the view exists.
            if (showTransform == null)
            {
                Explore explore = Collection.GetObject<Explore>(EventExplores[0]);
                if (explore == null)
                    return Timer.rectTransform;
                ExploreView v = Game.ExploreView.Get(explore);
                if (v == null && Timer != null)
                    return Timer.rectTransform;
                showTransform = Game.ExploreView.Get(explore).transform as RectTransform;
                
            }
            
            return showTransform;
        }
    }

    public override RectTransform GetMapTransform()
    {
        return ShowTransform;
    }

    public override List<Vector3> GetMapPoints()
    {
        // No points are shown before the tease, and the same gate applies to stamps and fog below.
        if (!IsTeased)
            return new List<Vector3>();
        return base.GetMapPoints();
    }

    public override List<Vector3> GetMapStamps()
    {
        if (!IsTeased)
            return new List<Vector3>();
        return base.GetMapStamps();
    }

    public override List<Vector3> GetMapFOWs()
    {
        if (!IsTeased)
            return new List<Vector3>();
        return base.GetMapFOWs();
    }

    protected override bool CanComplete()
    {
        Explore explore = Collection.GetObject<Explore>(EventExplores[0]);
        if (explore == null || explore.Memory == null )
            return false;

        return HaveYeti() || HaveDragon();
    }
    
    public override void ActivateFirst()
    {
        Explore unlockExplore = Collection.GetObject<Explore>(UnlockExploreId);
        // With no unlock explore found, the event starts at once without the activation story.
        // Otherwise it starts only when that explore's discovery is full, and it does nothing yet
        // while it is not.
        if (unlockExplore == null)
        {
            m_SaveData.IsStarted = true;
            Save();
            Timer.OnStateChange(m_CurrentState);            
        }
        else
        {
            if (unlockExplore.Discover.Amount.IsFull())
            {
                m_SaveData.IsStarted = true;
                Save();
                        
                Timer.OnStateChange(m_CurrentState);


                Explore explore = Collection.GetObject<Explore>("explore_ice");
                StoryManager.CreateStory(m_ActivateStoryId, explore, null, 1, true);


            }
        }
    }

    public bool HaveYeti()
    {
        // A failed lookup leaves the key null, so it is looked up again on the next call. A
        // missing key counts as not holding the yeti, and HaveDragon follows the same rule.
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


    public override void Reward(string id, DriftwoodIsland.Data.Base origin )
    {

        if (m_CurrentState == LiveEventFlowState.ENDED)
            return;
            
        // A non-empty saved value means this reward story already ran. The id is set to "c" only
        // after the story has been created.
        string value = SaveData.GetValue(id);
        if (!string.IsNullOrEmpty(value))
            return;

        // Origin may be a location or a story. A story contributes its own location, and any other
        // origin leaves location null.
        Location location = (origin as Location);
        Story story = (origin as Story);
        if (story != null)
            location = story.Location;

        StoryManager.CreateStory(id, location);
        
        SaveData.SetValue(id, "c");            
    }

    public List<WinterReward> GetRewards()
    {
        List<WinterReward> rewardsList = new List<WinterReward>();
        for (int i = 0; i < rewards.Count; i++)
        {
            WinterReward reward = rewards[i];
            Location loc = Collection.GetObject<Location>(reward.locationId);
            // Each entry is filled from live data: completed when the reward id has an int
            // setting, and unlocked when its location is not sealed.
            reward.completed = Collection.GameData.Settings.Ints.ContainsKey(reward.rewardId);
            reward.unlocked = !loc.IsSealed();
            reward.titleId = loc.DescriptionInfo.TitleId;
            rewardsList.Add(reward);
        }
        return rewardsList;
    }


    public override void Shutdown()
    {
        base.Shutdown();
        
        TryActivateAnyway();
    }
    
    
    /// <summary>
    /// Acts only on an event that reached ENDED without having started and that CanStart allows. It
    /// sets and saves all three flags before creating the activation story.
    /// </summary>
    void TryActivateAnyway()
    {
        if (m_CurrentState != LiveEventFlowState.ENDED)
            return;

        if (IsStarted)
            return;
        
        if (CanStart() == false)
            return;

        m_SaveData.IsTeased = true;
        m_SaveData.IsStarted = true;
        m_SaveData.IsEnded = true;
        Save();
        
        
        Explore explore = Collection.GetObject<Explore>("explore_ice");
        StoryManager.CreateStory(m_ActivateStoryId, explore, null, 1, true);
    }

}
