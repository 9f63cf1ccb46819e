/*
 * Defines a Halloween live event over three explores that can complete once the ritual build
 * reaches its full amount. On the first completion it unlocks personId if that person is sealed.
 * The event starts when the unlock explore is fully discovered, with the activate story placed at
 * the graveyard. Map points and stamps hide before the tease and after an end without completion.
 */
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

[CreateAssetMenu(fileName = "HalloweenEvent", menuName = "VelmeRel/LiveEvent/Halloween", order = 1)]
public class HalloweenEvent : LiveEventBase
{
    /// <summary>
    /// Person unlocked by CompleteFirst, and only while sealed.
    /// </summary>
    [Header("Completed")]
    public string personId;
    
    private RectTransform showTransform;
    protected override List<string> EventExplores
    {
        get
        {
            return new List<string>
            {
                "explore_graveyard",
                "explore_timber",
                "explore_columns",
            };
        }
    }
    
    private string m_RitualId = "build_ritual";
    
    /// <summary>
    /// Caches the first explore's view transform. While that view is missing, the timer transform
    /// is returned uncached, so later calls try again.
    /// </summary>
    private RectTransform ShowTransform
    {
        get
        {
            if (showTransform == null)
            {
                Explore firstExplore = Collection.GetObject<Explore>(EventExplores[0]);
                if (firstExplore == null)
                {
                    return Timer.rectTransform;
                }

                ExploreView exploreView = Game.ExploreView.Get(firstExplore);
                if (exploreView == null && Timer != null)
                {
                    return Timer.rectTransform;
                }


                showTransform = Game.ExploreView.Get(firstExplore).transform as RectTransform;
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
        if (!IsTeased || (IsEnded && !IsCompleted))
            return new List<Vector3>();

        return base.GetMapPoints();
    }


    public override List<Vector3> GetMapStamps()
    {
        if (!IsTeased || (IsEnded && !IsCompleted))
            return new List<Vector3>();

        return base.GetMapStamps();
    }

    /// <summary>
    /// Fog areas show after completion, or while a started event has not ended.
    /// </summary>
    public override List<Vector3> GetMapFOWs()
    {
        if (IsCompleted || (IsStarted && !IsEnded))
            return base.GetMapFOWs();

        return new List<Vector3>();
    }

    /// <summary>
    /// False while the ritual build is missing; otherwise true only once its amount is full.
    /// </summary>
    protected override bool CanComplete()
    {
        Build ritual = Collection.GetObject<Build>(m_RitualId);
        if (ritual == null)
            return false;
        else
        {
            return ritual.Amount.IsFull();
        }
    }

    protected override void CompleteFirst()
    {
        base.CompleteFirst();
        Person person = Collection.GetObject<Person>(personId);
        if (person.IsSealed())
        {
            person.Unlock();
        }
    }

    /// <summary>
    /// Without an unlock explore only the timer is updated. With one, the event starts once its
    /// discovery amount is full.
    /// </summary>
    public override void ActivateFirst()
    {
        Explore unlockExplore = Collection.GetObject<Explore>(UnlockExploreId);
            
        if (unlockExplore == null)
        {
            Timer.OnStateChange(m_CurrentState); 
            return;
        }
        
        if (unlockExplore.Discover.Amount.IsFull())
        {
            m_SaveData.IsStarted = true;
            Save();
            Timer.OnStateChange(m_CurrentState);
            Explore graveyardExplore = Collection.GetObject<Explore>("explore_graveyard");
            StoryManager.CreateStory(m_ActivateStoryId, graveyardExplore, null, 1f, true);
        }
    }
    /// <summary>
    /// After completion the graveyard is skipped when hiding locations, so it stays visible. Other
    /// explores change only when their blacklist state differs from the requested one.
    /// </summary>
    protected override void BlacklistLocations(bool blacklist)
    {
        foreach (string exploreId in EventExplores)
        {
            Base explore = Collection.GetObject(exploreId);

            if (explore != null && IsCompleted && blacklist && exploreId == "explore_graveyard")
            {
                continue;
            }
            
            if (explore == null || explore.IsBlacklisted() == blacklist)
                continue;

            explore.Blacklist(blacklist);
        }
    }
}
