/*
 * Decides the Valentine's event's visibility, availability and completion from explore locations
 * and a person looked up by id. After each base state update it hands itself to the explore view,
 * which reads these checks.
 */
using System;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

/// <summary>
/// The Valentine's event of the live event manager: shown once the display location is discovered, open to
/// players who discovered the unlock location, complete once its person was won.
/// </summary>
[Serializable]
public class ValentinesLiveEvent : LiveEventTrigger
{
    [Header("Conditions")]
    public string unlockLocationId = "explore_jungle";
    public string displayLocationId = "explore_palms";

    [Header("Completed")]
    public string personId;

    /// <summary>
    /// Filled on first use; if the id finds nothing they stay null, and the lookup runs again on
    /// the next call.
    /// </summary>
    private Explore conditionLocation;
    private Explore displayAfterLocation;

    protected override void UpdateState()
    {
        base.UpdateState();

        // Runs after every base state update, so the explore view always sees the current state.
        Game.ExploreView.SetLiveEvent(this);
    }

    public bool DisplayCondition()
    {
        if (displayAfterLocation == null)
            displayAfterLocation = Collection.GetObject<Explore>(displayLocationId);

        return displayAfterLocation != null && displayAfterLocation.Discover != null && displayAfterLocation.Discover.Amount.IsFull();
    }

    public override bool HasConditions()
    {
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);

        return conditionLocation != null && conditionLocation.Discover != null && conditionLocation.Discover.Amount.IsFull();
    }

    public string GetConditionsText()
    {
        if (conditionLocation == null)
            conditionLocation = Collection.GetObject<Explore>(unlockLocationId);

        // Falls back to the raw unlock id when the location or its description is missing, and
        // puts the result into the localized format text.
        string title = conditionLocation != null && conditionLocation.DescriptionInfo != null ? conditionLocation.DescriptionInfo.Title : unlockLocationId;
        return string.Format(Localization.Get(644), title);
    }

    public override bool IsComplete()
    {
        Person person = Collection.GetObject<Person>(personId);
        // Complete once the person exists and is no longer sealed; a missing person counts as not
        // complete.
        return person != null && !person.IsSealed();
    }

    public override bool HasFogOfWar()
    {
        if (IsActive() || IsComplete())
            return false;

        // Fog shows only before the event is active or complete, once the display location is
        // fully discovered but the unlock location isn't.
        return !IsComplete() && DisplayCondition() && !HasConditions();
    }
}
