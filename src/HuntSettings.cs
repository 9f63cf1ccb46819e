/*
 * Serializable tuning for hunts: durations, scaling constants, reward and enemy tables, and the
 * code that turns a tier and level into an enemy. Create first returns a premade fight that
 * matches tier and level; otherwise it rolls two dice that feed the energy, fight skill and chance
 * formulas. RandomEnemy picks from AllEnemies, a cached merge of the base and addon spawn lists,
 * filtered to ids present in the data collection and sorted by Cid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class HuntSettings
{
    public int _huntDuration = 21600;

    public TimeSpan HuntDuration;

    public int _huntCooldown = 10800;

    public TimeSpan HuntCooldown;

    public int ScalingLevelCap = 100;

    /// <summary>
    /// Energy is round(hZero + level * tierCoef[tier-1] * hSFactor * (hSteep + roll * hRoll)); the
    /// f-prefixed set plays the same role for fight skill.
    /// </summary>
    public float hZero = 100;
    public float hSFactor = 1.5f;
    public float hSteep = 40;
    public float hRoll = 2;
    public float fZero = 15;
    public float fSFactor = 0.01f;
    public float fSteep = 9;
    public float fRoll = 0.9f;

    /// <summary>
    /// Ascending band edges on a 0 to 100 roll, used by CalculateChance; each band maps to a
    /// 10-point stretch of chance.
    /// </summary>
    public List<float> chanceBorders = new List<float> { 0, 3, 7, 10, 27, 44, 70, 80, 90 };

    /// <summary>
    /// Indexed by tier - 1, so with three entries tier must be 1 to 3 or the formulas throw an
    /// out-of-range exception.
    /// </summary>
    public List<float> tierCoef = new List<float> { 1, 1.5f, 2 };

    public float rushCost = 50f;

    public List<StoryReward> Reward = new List<StoryReward> {
        new StoryReward { Rewards = new List<StoryRewardItem> {
                new StoryRewardItem {
                    Type = StoryRewardType.Resource,
                    Chance = 10,
                    Amount = 10
                }  }},
       new StoryReward { Rewards = new List<StoryRewardItem> {
                new StoryRewardItem {
                    Type = StoryRewardType.Resource,
                    Chance = 10,
                    Amount = 10
                },
                 new StoryRewardItem {
                    Type = StoryRewardType.Potion,
                    Chance = 10,
                    Amount = 10
                }  }},
       new StoryReward { Rewards = new List<StoryRewardItem>
            {
                new StoryRewardItem {
                    Type = StoryRewardType.Essence,
                    Chance = 10,
                    Amount = 10
                },
                new StoryRewardItem {
                    Type = StoryRewardType.Potion,
                    Chance = 10,
                    Amount = 10
                },
                new StoryRewardItem {
                    Type = StoryRewardType.Pearl,
                    Chance = 10,
                    Amount = 10
                },
                new StoryRewardItem {
                    Type = StoryRewardType.Part,
                    Chance = 10,
                    Amount = 10
                },
                new StoryRewardItem {
                    Type = StoryRewardType.Gem,
                    Chance = 10,
                    Amount = 10
                }  }}
    };

    public List<EnemySettings> PremadeFights = new List<EnemySettings>
    {
        new EnemySettings {
            Level = 1,
            Tier = 1,
            EnergyMax = 50,
            EnergyCurrent = 50,
            FightSkillCurrent = 1,
            FightSkillMax = 1,
            Chance = 10
        }
    };

    /// <summary>
    /// Default spawn table: MinLevel sets the lowest level at which an enemy can appear, and a
    /// MaxLevel of int.MaxValue leaves no upper limit.
    /// </summary>
    public List<EnemySpawn> Enemies = new List<EnemySpawn>
    {
        new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_gremlin", Uid = 0, Cid = 0, Version = 0 },
        new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_monkey", Uid = 1 },
        new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_treant", Uid = 2 },
        new EnemySpawn { MinLevel = 1, MaxLevel = int.MaxValue, Id = "hunt_zombie", Uid = 3 },
        new EnemySpawn { MinLevel = 2, MaxLevel = int.MaxValue, Id = "hunt_clown", Uid = 4 },
        new EnemySpawn { MinLevel = 2, MaxLevel = int.MaxValue, Id = "hunt_imp", Uid = 5 },
        new EnemySpawn { MinLevel = 2, MaxLevel = int.MaxValue, Id = "hunt_wraith", Uid = 6 },
        new EnemySpawn { MinLevel = 3, MaxLevel = int.MaxValue, Id = "hunt_ktroll", Uid = 7 },
        new EnemySpawn { MinLevel = 3, MaxLevel = int.MaxValue, Id = "hunt_swampthing", Uid = 8 },
        new EnemySpawn { MinLevel = 4, MaxLevel = int.MaxValue, Id = "hunt_maneatingplant", Uid = 9 },
        new EnemySpawn { MinLevel = 4, MaxLevel = int.MaxValue, Id = "hunt_bee", Uid = 10 },
        new EnemySpawn { MinLevel = 5, MaxLevel = int.MaxValue, Id = "hunt_witch", Uid = 11 },
        new EnemySpawn { MinLevel = 5, MaxLevel = int.MaxValue, Id = "hunt_thunderbird", Uid = 12 },
        new EnemySpawn { MinLevel = 6, MaxLevel = int.MaxValue, Id = "hunt_kitten", Uid = 13 },
        new EnemySpawn { MinLevel = 7, MaxLevel = int.MaxValue, Id = "hunt_golem", Uid = 14 },
        new EnemySpawn { MinLevel = 14, MaxLevel = int.MaxValue, Id = "hunt_cerberus", Uid = 15 },
        new EnemySpawn { MinLevel = 14, MaxLevel = int.MaxValue, Id = "hunt_mothman", Uid = 16 },
        new EnemySpawn { MinLevel = 15, MaxLevel = int.MaxValue, Id = "hunt_grouch", Uid = 17 },
        new EnemySpawn { MinLevel = 15, MaxLevel = int.MaxValue, Id = "hunt_yeti", Uid = 18 },
        new EnemySpawn { MinLevel = 20, MaxLevel = int.MaxValue, Id = "hunt_krampus", Uid = 19 },
        new EnemySpawn { MinLevel = 20, MaxLevel = int.MaxValue, Id = "hunt_mammoth", Uid = 20 },
        new EnemySpawn { MinLevel = 25, MaxLevel = int.MaxValue, Id = "hunt_eye", Uid = 21 },
        new EnemySpawn { MinLevel = 25, MaxLevel = int.MaxValue, Id = "hunt_tiger", Uid = 22 },
        new EnemySpawn { MinLevel = 30, MaxLevel = int.MaxValue, Id = "hunt_goldhorn", Uid = 23 },
        new EnemySpawn { MinLevel = 30, MaxLevel = int.MaxValue, Id = "hunt_jackalope", Uid = 24 },
        new EnemySpawn { MinLevel = 40, MaxLevel = int.MaxValue, Id = "hunt_chupacabra", Uid = 25 },
        new EnemySpawn { MinLevel = 75, MaxLevel = int.MaxValue, Id = "hunt_dworm", Uid = 26 },
        new EnemySpawn { MinLevel = 80, MaxLevel = int.MaxValue, Id = "hunt_bigfoot", Uid = 27 },
        new EnemySpawn { MinLevel = 80, MaxLevel = int.MaxValue, Id = "hunt_loch", Uid = 28 },
        new EnemySpawn { MinLevel = 100, MaxLevel = int.MaxValue, Id = "hunt_jersey", Uid = 29 }
    };

    public List<EnemySpawn> EnemiesAddonOne = new List<EnemySpawn>();
    public List<EnemySpawn> EnemiesAddonTwo = new List<EnemySpawn>();
    public List<EnemySpawn> EnemiesAddonThree = new List<EnemySpawn>();
    public List<EnemySpawn> EnemiesAddonFour = new List<EnemySpawn>();

    /// <summary>
    /// Built once on first access and never rebuilt, so later edits to the spawn lists are not
    /// seen.
    /// </summary>
    List<EnemySpawn> _allEnemies;
    public List<EnemySpawn> AllEnemies
    {
        get
        {
            SetAllEnemies();
            return _allEnemies;
        }
    }

    public void SetAllEnemies()
    {
        if (_allEnemies == null)
        {
            _allEnemies = new List<EnemySpawn>();
            _allEnemies.AddRange(Enemies);
            if (EnemiesAddonOne != null) _allEnemies.AddRange(EnemiesAddonOne);
            if (EnemiesAddonTwo != null) _allEnemies.AddRange(EnemiesAddonTwo);
            if (EnemiesAddonThree != null) _allEnemies.AddRange(EnemiesAddonThree);
            if (EnemiesAddonFour != null) _allEnemies.AddRange(EnemiesAddonFour);

            // Walks backwards so RemoveAt does not shift entries still to be checked. Entries
            // whose Id has no object in the collection are dropped, and if the collection is not
            // loaded yet they stay dropped.
            for (int i = _allEnemies.Count - 1; i >= 0; --i)
            {
                EnemySpawn enemy = _allEnemies[i];
                DriftwoodIsland.Data.Base enemyBase = DriftwoodIsland.Data.Collection.GetObject(enemy.Id);
                if (enemyBase == null) _allEnemies.RemoveAt(i);
            }

            // OrderBy is stable, so spawns with equal Cid keep their merged order.
            _allEnemies = _allEnemies.OrderBy(x => x.Cid).ToList();
        }
    }

    const float DEFAULT_CHANCE = 50;
    const float MIN_CHANCE = 10;
    const float MAX_CHANCE = 90;

    public EnemySpawn RandomEnemy(int level)
    {
        // Keeps spawns whose level range includes level, then lays their Chance values end to end
        // over 0 to 1: chances 10 and 30 give slices 0 to 0.25 and 0.25 to 1, and a random value
        // of 0.4 picks the second.
        List<EnemySpawn> options = AllEnemies.FindAll(x => x.MinLevel <= level && !(level > x.MaxLevel));
        int totalChances = 0;
        options.ForEach(item => totalChances += item.Chance);

        float start = 0;
        float end = 0;
        float random = UnityEngine.Random.value;
        // Fallback when no slice contains the random value, such as when no spawn fits the level.
        EnemySpawn enemy = AllEnemies[0];

        foreach (EnemySpawn e in options)
        {
            start = end;
            end = start + (float)e.Chance / totalChances;

            if (start <= random && random <= end)
            {
                enemy = e;
                break;
            }
        }

        return enemy;
    }

    public EnemySettings Create(int tier, int level)
    {
        // A premade fight with the same tier and level overrides random generation and is returned
        // directly.
        foreach (var fight in PremadeFights)
        {
            if (fight.Tier == tier && fight.Level == level)
            {
                return fight;
            }
        }

        // Random.Range with float bounds is inclusive at both ends, so both dice and chanceRoll
        // stay within 0 to 100.
        float dice1 = UnityEngine.Random.Range(0f, 100f);
        float dice2 = UnityEngine.Random.Range(0f, 100f);

        // With dice 30 and 80, chanceRoll is 20, minRoll is 30 and meanRoll (the spread) is 50.
        float chanceRoll = 100 - Mathf.Max(dice1, dice2);

        float minRoll = Mathf.Min(dice1, dice2);
        float maxRoll = Mathf.Max(dice1, dice2);
        float meanRoll = maxRoll - minRoll;

        float value;
        // Traced for tier 1, level 10 with dice 30 and 80: energy is 100 + 10*1*1.5*(40 + 50*2) =
        // 2200, fight skill is round(15 + 10*1*0.01*(9 + 30*0.9)) = round(18.6) = 19, and chance
        // is 46; current and max take the same value.
        return new EnemySettings
        {
            EnergyCurrent = value = CalculateEnergy(tier, level, meanRoll),
            EnergyMax = value,
            FightSkillCurrent = value = CalculateFightSkill(tier, level, minRoll),
            FightSkillMax = value,
            Chance = CalculateChance(chanceRoll),
            Tier = tier,
            Level = level
        };
    }

    float CalculateEnergy(int tier, int level, float roll)
    {
        return Mathf.Round(
            hZero
            +
            level
            * tierCoef[tier - 1]
            * hSFactor
            * (hSteep + roll * hRoll)
        );
    }

    float CalculateFightSkill(int tier, int level, float roll)
    {
        return Mathf.Round(
            fZero
            +
            level
            * tierCoef[tier - 1]
            * fSFactor
            * (fSteep + roll * fRoll)
        );
    }

    float CalculateChance(float chanceRoll)
    {
        // A roll inside band i returns 10*(i+1) plus up to 10 more in proportion to its place in
        // the band: 20 lies in band 10 to 27 (i = 3), giving round(10*(4 + 10/17)) = 46. Rolls at
        // or above the last edge reach the final index and get MAX_CHANCE, so results span 10 to
        // 90.
        for (int i = 0; i < chanceBorders.Count; i++)
        {
            if (i < chanceBorders.Count - 1)
            {
                if (chanceRoll >= chanceBorders[i] && chanceRoll < chanceBorders[i + 1])
                {
                    return Mathf.Round(MIN_CHANCE * (i + 1 + (chanceRoll - chanceBorders[i]) / (chanceBorders[i + 1] - chanceBorders[i])));
                }
            }
            else
            {
                return MAX_CHANCE;
            }
        }

        // Reached only when chanceBorders is empty.
        return DEFAULT_CHANCE;
    }
}
