/// <summary>
/// State of a LiveEventTrigger's event (LiveEventTrigger.GetState, LiveEvent.State).
/// NONE: no event or not available, WAITING: before its start, ACTIVE: running, OFFLINE: past its end.
/// The other names are the same states as the event views and the manager call them.
/// </summary>
public enum LiveEventState
{
    NONE = 0,
    WAITING = 1,
    ACTIVE = 2,
    OFFLINE = 3,

    WaitingToTease = NONE,
    Teased = WAITING,
    Active = ACTIVE,
    Ended = OFFLINE,

    Off = NONE,
    Preview = WAITING,
    Waiting = ACTIVE,
    On = OFFLINE
}
