/*
 * Holds the garden's remote settings.
 */
using System;
using UnityEngine;

namespace VelmeRel.Game.Garden {
    /// <summary>
    /// Remote settings of the garden ("gardenSettings").
    /// </summary>
    [Serializable]
    public class GardenSettings {
        public string levelsUpdateUrl;

        /// <summary>
        /// Returns null for a null or empty string and for JSON that JsonUtility can't parse, after
        /// logging the exception.
        /// </summary>
        public static GardenSettings ParseJson(string json) {
            if (string.IsNullOrEmpty(json)) {
                return null;
            }
            try {
                return JsonUtility.FromJson<GardenSettings>(json);
            } catch (Exception e) {
                Debug.LogException(e);
            }
            return null;
        }
    }
}
