/*
 * Base class for live event behaviours. It owns the LiveEvent record, derives its state from the
 * projected time and, on a state change, calls the matching virtual hook for subclasses to
 * override. Load with a setting creates and registers the record on first use and refreshes its
 * dates afterwards. Load with an existing event adopts it. Both then reconcile the state.
 */
using DriftwoodIsland.Data;
using System;
using System.Collections.Generic;
using DriftwoodIsland.Logic;

using UnityEngine;

[Serializable]
public class LiveEventTrigger {

	public string name;
    protected LiveEvent liveEvent;

    public LiveEvent LiveEvent {
        get {
            return liveEvent;
        }
    }

	public virtual void OnEventWaiting() {}
	public virtual void OnEventActive() {}
	public virtual void OnEventEnded() {}
	public virtual void OnEventNone() {}

    /// <summary>
    /// Sets the blacklist flag on each object by id; locations being blacklisted also have their
    /// work cancelled.
    /// </summary>
    protected void Blacklist(List<string> ids, bool isBlacklisted) {
        foreach (string id in ids) {
            Base root = Collection.GetObject(id);

            root.Blacklist(isBlacklisted);

            Location location = root as Location;
            if (isBlacklisted && location != null) {
                Work.Cancel(location);
            }
        }
    }

    public virtual void Load(LiveEvent liveEvent) {
        this.liveEvent = liveEvent;
        SwitchState(GetState());
    }

    public virtual bool IsActive() {
        // OFFLINE, the state after the end date, still counts as active.
        LiveEventState state = GetState();
        return state == LiveEventState.ACTIVE || state == LiveEventState.OFFLINE;
    }

    public virtual bool IsComplete() {
        return false;
    }

    public virtual bool HasConditions() {
		return true;
    }

    public virtual bool HasFogOfWar() {
        return false;
    }

    public virtual void Reward(string id, Base origin) {}

    /// <summary>
    /// NONE when time is not enforced, no event is loaded or conditions fail. Otherwise it is
    /// WAITING before Start, ACTIVE from Start up to End, and OFFLINE after End. A time exactly
    /// equal to End matches no branch and yields NONE.
    /// </summary>
    public virtual LiveEventState GetState() {
        if (!Hourglass.IsEnforced)
            return LiveEventState.NONE;

        if (liveEvent == null) {
            return LiveEventState.NONE;
        } else if (!HasConditions()) {
            return LiveEventState.NONE;
        } else if (Hourglass.ProjectedNow < liveEvent.Start) {
            return LiveEventState.WAITING;
        } else if (liveEvent.Start <= Hourglass.ProjectedNow && Hourglass.ProjectedNow < liveEvent.End) {
            return LiveEventState.ACTIVE;
        } else if (Hourglass.ProjectedNow > liveEvent.End) {
            return LiveEventState.OFFLINE;
        }
        return LiveEventState.NONE;
    }

    public virtual void Load(LiveEventSetting setting) {
        // create new event object
        if (liveEvent == null) {
            liveEvent = new LiveEvent();
            // The new record is registered under this trigger's name before its fields are filled.
            Collection.TryAddLiveEvent(name, liveEvent);
            liveEvent.Start = setting.StartDate;
            liveEvent.End = setting.EndDate;
            liveEvent.Name = setting.name;
            liveEvent.State = LiveEventState.NONE;
            SwitchState(GetState());
        }
        // update and reload existing event
        else {
            liveEvent.Start = setting.StartDate;
            liveEvent.End = setting.EndDate;
            SwitchState(GetState());
        }
    }

    protected virtual void UpdateState(){}

    protected virtual void SwitchState(LiveEventState state) {
        // UpdateState runs on every call, while the hook for the new state runs only when it
        // differs from the stored one. The new state is stored before both, so they see it.
        // Example: a reload whose dates keep the stored ACTIVE state calls only UpdateState.
        bool isStateChanged = liveEvent.State != state;
        if (!isStateChanged) {
            UpdateState();
            return;
        }

        liveEvent.State = state;
        UpdateState();

        switch (state) {
            case LiveEventState.NONE:
                OnEventNone();
            break;
            case LiveEventState.WAITING:
                OnEventWaiting();
            break;
            case LiveEventState.ACTIVE:
                OnEventActive();
            break;
            case LiveEventState.OFFLINE:
                OnEventEnded();
            break;
        }
    }
}
