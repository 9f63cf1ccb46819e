using System;

/// <summary>
/// An enemy that a hunt can spawn, between its levels, with its weight in the random pick.
/// </summary>
[Serializable]
public class EnemySpawn
{
    public string Id;
    public int Uid;
    public int Cid;
    public int Version;

    public int MinLevel = 1;
    public int MaxLevel = int.MaxValue;

    public int Chance = 1;
}
