/// <summary>
/// What a story reward (hunt, pirates, xmas) gives.
/// </summary>
public enum StoryRewardType
{
    /// <summary>
    /// Where Unity serializes this enum it stores the number, so inserting a member shifts every
    /// later one.
    /// </summary>
    Resource,
    Essence,
    Gem,
    Potion,
    Pearl,
    Part,
    Flag,
    NormalSock,
    GoldenSock
}
