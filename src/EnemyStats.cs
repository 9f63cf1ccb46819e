/// <summary>
/// The three stats an enemy is described by: FIGHT, HP and CHANCE.
/// </summary>
public enum EnemyStats
{
    FIGHT,
    HP,
    CHANCE
}
