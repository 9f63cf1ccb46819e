/// <summary>
/// The outcome of one round of a Fight (Fight.Start, Fight.Attack).
/// </summary>
public class FightState
{
    public float enemySkill;
    public float peopleSkill;
    public float roll;

    /// <summary>
    /// Attack sets exactly one attack flag; Start leaves all flags false.
    /// </summary>
    public bool attackPeopleWin;
    public bool attackEnemyWin;

    public bool fightPeopleWin;
    public bool fightEnemyWin;
}
