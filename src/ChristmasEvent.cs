/*
 * Christmas live event asset tied to the explore_christmas location. Its map anchor is that
 * location's view. Its map points, fog and stamps appear only between tease and end. It completes
 * once the location's memory holds the completion flag, and finishing it unlocks the labor_mech_2
 * labor that ChristmasLiveEvent.IsComplete reads.
 */
using UnityEngine;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[CreateAssetMenu(fileName = "ChristmasEvent", menuName = "VelmeRel/LiveEvent/Christmas", order = 1)]
public class ChristmasEvent : LiveEventBase
{
    protected override List<string> EventExplores { get { return new List<string>() { "explore_christmas" }; } }

    /// <summary>
    /// Cached only once the explore view is found; the Timer fallback is not stored, so the lookup
    /// is retried on each access until the view exists.
    /// </summary>
    private RectTransform showTransform;
    private RectTransform ShowTransform
    {
        get
        {
            if (showTransform == null)
            {
                var location = Collection.GetObject<Explore>(EventExplores[0]);
                if (location == null) return Timer.rectTransform;
                var view = DriftwoodIsland.Game.ExploreView.Get(location);
                if (view == null) return Timer.rectTransform;
                showTransform = DriftwoodIsland.Game.ExploreView.Get(location).transform as RectTransform;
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
        // Before the tease or after the end the map shows nothing from this event; the same gate
        // is used for FOWs and stamps.
        if (!IsTeased || IsEnded)
        {
            return new List<Vector3>();
        }

        return base.GetMapPoints();
    }

    public override List<Vector3> GetMapFOWs()
    {
        if (!IsTeased || IsEnded)
        {
            return new List<Vector3>();
        }

        return base.GetMapFOWs();
    }

    public override List<Vector3> GetMapStamps()
    {
        if (!IsTeased || IsEnded)
        {
            return new List<Vector3>();
        }
        return base.GetMapStamps();
    }

    protected override bool CanComplete()
    {
        var explore = Collection.GetObject<Explore>(EventExplores[0]);
        if(explore == null || explore.Memory == null) return false;
        return explore.Memory.Contains($"christmas_event_completed");
    }

    protected override void CompleteFirst()
    {
        base.CompleteFirst();
        var location = Collection.GetObject<Labor>("labor_mech_2");
        if (location.IsSealed())
        {
            location.Unlock();
        }
    }
}
