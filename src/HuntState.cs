/*
 * Snapshot of a hunt's phase, built from the current time and the hunt's start and end. Create
 * classifies the time as Waiting, Active or Over and takes total time from the cooldown or the
 * duration; Offline and an unenforced Hourglass give None.
 */
using System;
using UnityEngine.Events;

public class HuntStateEvent : UnityEvent<HuntState> { }
public class HuntDataEvent : UnityEvent<HuntData> { }

public struct HuntState
{
    public HuntStateType Type;
    public TimeSpan TimeRemaining;
    public TimeSpan TimeTotal;
    public HuntData Data;
    public HuntSettings Settings;

    public static HuntState Create(HuntData data, HuntSettings settings, DateTime current, DateTime start, DateTime end, TimeSpan cooldown, TimeSpan duration)
    {
        HuntState state = new HuntState();
        state.Data = data;
        state.Settings = settings;
        
        if (state.Data != null)
        {
            // Stamps the data with the projected time on every call, even when the Hourglass is
            // not enforced.
            state.Data.HuntCurrent = DriftwoodIsland.Data.Hourglass.ProjectedNow;
        }
        
        if (!DriftwoodIsland.Data.Hourglass.IsEnforced)
        {
            state.Type = HuntStateType.None;
        }
        else if (current < start && current < end)
        {
            // With start one hour after current, the state is Waiting with one hour remaining out
            // of the cooldown. A current exactly at start or end matches no branch, so Type keeps
            // its default.
            state.Type = HuntStateType.Waiting;
            state.TimeRemaining = start - current;
            state.TimeTotal = cooldown;
        }
        else if (start < current && current < end)
        {
            state.Type = HuntStateType.Active;
            state.TimeRemaining = end - current;
            state.TimeTotal = duration;
        }
        else if (start < current && end < current)
        {
            state.Type = HuntStateType.Over;
            state.TimeRemaining = TimeSpan.Zero;
            state.TimeTotal = TimeSpan.Zero;
        }

        return state;
    }

    public static HuntState Offline
    {
        get
        {
            return new HuntState()
            {
                Type = HuntStateType.None
            };
        }
    }

    public override string ToString()
    {
        return string.Format("[HuntState: Type:{0}, TimeRemaining: {1} ]",
            Type.ToString(), TimeRemaining.TotalSeconds);
    }
}
