/*
 * Serializable level, tier, energy, fight skill and chance values for an enemy; ToString prints
 * only a fixed tag, without the values.
 */
using System;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public struct EnemySettings
{
    public int Level;
    public int Tier;
    public float EnergyCurrent;
    public float EnergyMax;
    public float FightSkillCurrent;
    public float FightSkillMax;
    public float Chance;

    public override string ToString()
    {
        return string.Format("[EnemySettings]");
    }
}
