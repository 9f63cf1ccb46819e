using System;

/// <summary>
/// One achievement's progress as the old achievements file kept it (AchievementsData).
/// </summary>
[Serializable]
public class AchievementData
{
    public string id;
    public float counter;
    public bool rewardClaimed;
}
