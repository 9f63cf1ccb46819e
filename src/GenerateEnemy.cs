/*
 * Rolls random enemy stats and logs them. Start loads the tuning constants with SetHuntData, which
 * must come first because MakeEnemy reads them, then makes and logs enemies for levels 1 to 300 at
 * tiers 1 to 3. MakeEnemy splits two 0–100 rolls into three parts that sum to 100, feeding fight,
 * HP and chance.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenerateEnemy : MonoBehaviour
{
    private float hZero;
    private float hSFactor;
    private float hSteep;
    private float hRoll;

    private float fZero;
    private float fSFactor;
    private float fSteep;
    private float fRoll;

    private List<float> chanceBorders;
    private Dictionary<int, float> tierCoef;

    void Start()
    {
        SetHuntData();
        for (int level = 1; level <= 300; level++)
        {
            for (int tier = 1; tier <= 3; tier++)
            {
                MakeEnemy(level, tier);
            }
        }
    }

    public Dictionary<EnemyStats, float> MakeEnemy(int level, int tier)
    {
        Dictionary<EnemyStats, float> newEnemy = new Dictionary<EnemyStats, float>();
        float firstRoll = UnityEngine.Random.Range(0f, 100f);
        float secondRoll = UnityEngine.Random.Range(0f, 100f);
        float chanceRoll = 100 - Mathf.Max(firstRoll, secondRoll);
        float lowRoll = Mathf.Min(firstRoll, secondRoll);
        // E.g. rolls 30 and 70 give low 30, high 40 and chance 30.
        float highRoll = Mathf.Max(firstRoll, secondRoll) - Mathf.Min(firstRoll, secondRoll);

        newEnemy.Add(EnemyStats.FIGHT, CalculateStats(level, tier, lowRoll, EnemyStats.FIGHT));
        newEnemy.Add(EnemyStats.HP, CalculateStats(level, tier, highRoll, EnemyStats.HP));
        newEnemy.Add(EnemyStats.CHANCE, CalculateChance(chanceRoll));

        Debug.Log(string.Format("level {0}, tier {1}, fight {2}, hp {3}, chance {4}", 
            level, tier, newEnemy[EnemyStats.FIGHT], newEnemy[EnemyStats.HP], newEnemy[EnemyStats.CHANCE]));
        return newEnemy;
    }

    private float CalculateStats(int level, int tier, float roll, EnemyStats statType)
    {
        float statValue = 0;
        if (statType == EnemyStats.HP)
        {
            // Level 10, tier 2, roll 40 gives 100 + 10*1.5*1.5*(40 + 80) = 2800; tiers other than
            // 1 to 3 throw from the dictionary lookup.
            statValue = Mathf.Round(hZero + level * tierCoef[tier] * hSFactor * (hSteep + (roll * hRoll)));
        }
        else
        {
            statValue = Mathf.Round(fZero + level * tierCoef[tier] * fSFactor * (fSteep + (roll * fRoll)));
        }
        return statValue;
    }

    private float CalculateChance(float chanceRoll)
    {
        for (int i = 0; i < chanceBorders.Count; i++)
        {
            if(i < chanceBorders.Count - 1)
            {
                if(chanceRoll >= chanceBorders[i] && chanceRoll < chanceBorders[i + 1])
                {
                    // Interpolates within band i to a value from 10(i+1) up to 10(i+2): roll 50
                    // lies in 44–70, giving round(10*(6 + 6/26)) = 62.
                    return Mathf.Round(10 * ((i + 1) + (chanceRoll - chanceBorders[i]) / (chanceBorders[i + 1] - chanceBorders[i])));
                }
            }
            else
            {
                // Reached only for rolls at or above the last border, 90.
                return 90;
            }
        }
        // Reached only when chanceBorders is empty.
        return 50;
    }

    private void SetHuntData()
    {
        hZero = 100;
        hSFactor = 1.5f;
        hSteep = 40;
        hRoll = 2f;

        fZero = 15;
        fSFactor = 0.01f;
        fSteep = 9;
        fRoll = 0.9f;

        chanceBorders = new List<float> { 0, 3, 7, 10, 27, 44, 70, 80, 90 };
        tierCoef = new Dictionary<int, float> { { 1, 1f }, { 2, 1.5f }, { 3, 2f } };
    }
}
