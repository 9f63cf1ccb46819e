/*
 * Defines a live event over six island areas that can complete once all four survivor persons are
 * unlocked. Map points and stamps appear only after the tease and vanish once the event has ended.
 * Fog areas appear from the tease on, and the map anchors on the first area's explore view.
 */
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

[CreateAssetMenu(fileName = "DNEvent", menuName = "VelmeRel/LiveEvent/DN", order = 1)]
public class DnLiveEvent : LiveEventBase
{
    private RectTransform showTransform;

    protected override List<string> EventExplores
    {
        get
        {
            return new List<string>
            {
                "DN_island_area_1",
                "DN_island_area_2",
                "DN_island_area_3",
                "DN_island_area_4",
                "DN_island_area_5",
                "DN_island_area_6",
            };
        }
    }
    /// <summary>
    /// Persons that must all be unlocked for CanComplete to return true.
    /// </summary>
    private List<string> survivors = new List<string>
    {
        "person_geraint_1",
        "person_iona_1",
        "person_argenta_1",
        "person_rubinart_1",
    };

    /// <summary>
    /// Caches the first area's explore view transform. Until that view exists, the timer transform
    /// is returned without caching, so each call tries again.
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
        if (!IsTeased || IsEnded)
            return new List<Vector3>();

        return base.GetMapPoints();
    }
    
    public override List<Vector3> GetMapFOWs()
    {
        if (!IsTeased)
            return new List<Vector3>();

        return base.GetMapFOWs();
    }
    
    public override List<Vector3> GetMapStamps()
    {
        if (!IsTeased || IsEnded)
            return new List<Vector3>();

        return base.GetMapStamps();
    }

    /// <summary>
    /// Stops at the first locked survivor; all unlocked, or an empty list, gives true.
    /// </summary>
    protected override bool CanComplete()
    {
        bool completed = true;

        foreach (string survivor in survivors)
        {
            Person survivorObject = Collection.GetObject<Person>(survivor);
            if (survivorObject.IsLocked())
            {
                completed = false;
                break;
            }
        }

        return completed;
    }
}
