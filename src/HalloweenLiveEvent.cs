/*
 * While the event is teased its locations are blacklisted, and once it is active they are
 * un-blacklisted. Other states leave them as they are. Every state update then passes this trigger
 * to the explore view. Conditions are met once the unlock explore location's discovery amount is
 * full, and the event counts as complete once the ritual build's amount is full. Fog of war covers
 * the event while it is neither active nor complete and its conditions are unmet.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

/// <summary>
/// The Halloween event of the live event manager: its locations stay hidden until it starts, it is open to
/// players who discovered the unlock location, and it is complete once the ritual is built.
/// </summary>
[Serializable]
public class HalloweenLiveEvent : LiveEventTrigger
{
    [Header("Locations")]
    public List<string> locations = new List<string> { "explore_graveyard", "explore_timber", "explore_columns" };

    [Header("Conditions")]
    public string unlockLocationId = "explore_swamp";
    public string ritualId = "build_ritual";

    private Explore conditionLocation;

    protected override void UpdateState()
    {
        base.UpdateState();

        switch (liveEvent.State)
        {
            case LiveEventState.Teased:
                Blacklist(locations, true);
                break;

            case LiveEventState.Active:
                Blacklist(locations, false);
                break;
        }

        Game.ExploreView.SetLiveEvent(this);
    }

    public override bool HasConditions()
    {
        // The lookup is cached only when an object is found, so a missing location is looked up
        // again on the next call.
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);

        return conditionLocation != null && conditionLocation.Discover != null && conditionLocation.Discover.Amount.IsFull();
    }

    public string GetConditionsText()
    {
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);

        // If the location or its description is missing, the raw id is shown in place of a title.
        string title = conditionLocation != null && conditionLocation.DescriptionInfo != null ? conditionLocation.DescriptionInfo.Title : unlockLocationId;
        return string.Format(Localization.Get(644), title);
    }

    public override bool IsComplete()
    {
        Build ritual = Collection.GetObject<Build>(ritualId);
        return ritual != null && ritual.Amount != null && ritual.Amount.IsFull();
    }

    public override bool HasFogOfWar()
    {
        // Active or complete events are shown no matter what their conditions are.
        if (IsActive() || IsComplete())
            return false;

        return !HasConditions();
    }
}
