/*
 * Trigger logic for the Christmas event, gated on the swamp explore being fully discovered. When
 * the event activates or ends with that gate met, it marks the intro or outro story as seen on the
 * shared liveEvent. It counts as complete once the labor_mech_2 labor is no longer sealed, which
 * also removes its fog of war.
 */
using UnityEngine;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[System.Serializable]
public class ChristmasLiveEvent : LiveEventTrigger
{
    [Header("Locations")]
    public List<string> locations;


    [Header("Intro Story")]
    public string introStoryId;
    public string introStoryLocation;
    [Header("End Story")]
    public string failStoryId;
    public string failStoryLocation;

    [Header("Conditions")]
    Explore conditionLocation;
    Explore displayAfterLocation;

    protected override void UpdateState()
    {
        base.UpdateState();
    }

    public override void OnEventActive()
    {
        base.OnEventActive();
        
        if (!HasConditions())
        {
            return;
        }

        Location intro = Collection.GetObject<Location>(introStoryLocation);
        if (intro != null && !liveEvent.SeenIntroStory)
        {
            liveEvent.SeenIntroStory = true;
        }
    }

    public override void OnEventEnded()
    {
        base.OnEventEnded();

        if (!HasConditions())
        {
            return;
        }

        Location outro = Collection.GetObject<Location>(failStoryLocation);
        // On the fail path the outro is marked seen only when the fail-story location exists, the
        // intro was seen and the event is not complete; a complete event marks it seen regardless.
        if (outro != null && !liveEvent.SeenOutroStory && liveEvent.SeenIntroStory && !IsComplete())
        {
            liveEvent.SeenOutroStory = true;
        }
        else if (IsComplete())
        {
            liveEvent.SeenOutroStory = true;
        }
    }

    public override bool HasFogOfWar()
    {
        return !IsComplete();
    }

    public bool DisplayCondition()
    {
        if (displayAfterLocation == null)
        {
            displayAfterLocation = Collection.GetObject<Explore>("explore_jungle");
        }
        bool value = displayAfterLocation != null && displayAfterLocation.Discover.Amount.IsFull();
        return value;
    }

    public override bool HasConditions()
    {
        if (conditionLocation == null)
        {
            conditionLocation = Collection.GetObject<Explore>("explore_swamp");
        }

        bool value = conditionLocation != null && conditionLocation.Discover.Amount.IsFull();
        return value;
    }

    public string GetConditionsText()
    {
        if (conditionLocation == null)
        {
            conditionLocation = Collection.GetObject<Explore>("explore_swamp");
        }

        // Fills localized string 644 with the swamp explore's title.
        return string.Format(Localization.Get(644),
            conditionLocation.DescriptionInfo.Title);
    }

    public override bool IsComplete()
    {
        Labor mech2 = Collection.GetObject<Labor>("labor_mech_2");
        return mech2 != null && !mech2.IsSealed();
    }
}
