/// <summary>
/// Kind of a daily reward, as the digits of DailyRewardContent.Order name them (0, 1, 2).
/// </summary>
public enum DailyRewardType
{
    Common = 0,
    Rare = 1,
    Epic = 2
}
