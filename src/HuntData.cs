/*
 * Holds one hunt's state: the chosen enemy spawn, kill counts, level and tier, the fight-attempt
 * flag, and start, end and current times kept both as strings and as DateTime fields. Constants
 * give the level and tier limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class handles the Hunt saving data
/// </summary>
[Serializable]
public class HuntData {
    public const float SKILL_FACTOR = 0.03f;
    public const int MIN_LEVEL = 1;
    public const int INIT_MAX_LEVEL = 60;
    public const int MIN_TIER = 1;
    public const int MAX_TIER = 3;

    public bool IsComplete;
    public EnemySpawn Enemy;
    public List<int> KillCount = new List<int>();

    public int Level = 1;
    public int Tier = 1;

    public bool TriedToFight;

    public string _huntStart;
    public string _huntEnd;
    public string _huntCurrent;

    public DateTime HuntStart;
    public DateTime HuntEnd;
    public DateTime HuntCurrent;

    public override string ToString()
    {
        List<string> list = new List<string>();
        list.Add(string.Format("Level: {0}", Level));
        list.Add(string.Format("Tier: {0}", Tier));
        string format = "[HuntData] = {0}";
        // With default values this gives "[HuntData] = Level: 1,Tier: 1"; all other fields are
        // left out.
        return string.Format(format, string.Join(",", list.ToArray()));
    }
}
