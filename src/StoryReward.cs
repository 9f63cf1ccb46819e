using System;
using System.Collections.Generic;

/// <summary>
/// A set of story rewards of which one is picked by their chances (hunt tiers, pirates' small rewards).
/// </summary>
[Serializable]
public class StoryReward
{
    /// <summary>
    /// Starts as an empty list rather than null, so callers can iterate it without a null check.
    /// </summary>
    public List<StoryRewardItem> Rewards = new List<StoryRewardItem>();
}
