using System;

/// <summary>
/// One reward of the winter event: the location that leads to it and the reward (its id, icon and subtitle);
/// the event fills in its title and whether it is unlocked and completed.
/// </summary>
[Serializable]
public class WinterReward
{
    /// <summary>
    /// Public fields, because Unity serializes only public or [SerializeField] fields of a
    /// [Serializable] class.
    /// </summary>
    public string locationId;
    public string rewardId;
    public string rewardIcon;

    public int titleId;
    public int subtitleId;

    public bool unlocked;
    public bool completed;
}
