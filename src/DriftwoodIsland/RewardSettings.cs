/*
 * Holds the tunable reward numbers, indexed per rarity, and loads them from JSON with the built-in
 * defaults as a fallback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DriftwoodIsland
{
    [System.Serializable]
    public class RewardSettings
    {
        /// <summary>
        /// There are three entries, one per rarity index, and the defaults sum to 1.0 (0.7 + 0.24 +
        /// 0.06).
        /// </summary>
        public List<float> rarityChances = new List<float>()
        {
            0.7f, 0.24f, 0.06f
        };

        public List<float> rarityMultipliers = new List<float>()
        {
            0.4f, 0.8f, 2
        };

        public List<float> essenceReward = new List<float>()
        {
            10, 40, 200
        };

        public float essenceChanceInPurchase = 0.4f;
        public float essenceChanceInPlay = 0.5f;

        /// <summary>
        /// If parsing throws, the exception is logged and the default-valued instance is returned
        /// instead.
        /// </summary>
        public static RewardSettings FromJson(string json)
        {
            RewardSettings settings = new RewardSettings();

            try
            {
                settings = JsonUtility.FromJson<RewardSettings>(json);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            return settings;
        }
    }
}
