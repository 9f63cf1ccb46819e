using System;

/// <summary>
/// The daily reward as DailyReward.State reads it: what today and tomorrow give, the day's window and whether it is collected.
/// </summary>
public struct DailyRewardState
{
    public bool isActive;
    public bool isReset;
    public bool isCollected;
    public int days;

    public DailyRewardType currentReward;
    public DailyRewardType nextReward;

    public DateTime start;
    public DateTime end;
}
