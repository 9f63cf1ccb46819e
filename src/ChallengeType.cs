/// <summary>
/// Four kinds of challenge, numbered from FIGHT as 0 to CAPTAIN as 3.
/// </summary>
public enum ChallengeType
{
    FIGHT,
    GRIND,
    BET,
    CAPTAIN
}
