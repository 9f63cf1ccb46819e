/// <summary>
/// Game events that achievements count (AchievementManager.TriggerEvent).
/// </summary>
public enum EventTrigger
{
    /// <summary>
    /// Values follow declaration order; adding at the end keeps existing numbers.
    /// </summary>
    COLLECT,
    COMPLETE_EXPLORE,
    COMPLETE_BUILD,
    BUILD_TOOL,
    UPGRADE,
    PERFORM_TASK,
    FIND_PART,
    FIGHT_WIN,
    HEAL,
    HUNT,
    CONSUME_PEARL,
    HAVE_FRIEND
}
