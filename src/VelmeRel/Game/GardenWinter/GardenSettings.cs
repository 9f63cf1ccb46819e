/*
 * Parses the winter garden's remote settings JSON, which holds a levels update URL, into a
 * GardenSettings object.
 */
using System;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// Remote settings of the winter garden ("gardenWinterSettings").
    /// </summary>
    [Serializable]
    public class GardenSettings
    {
        public string levelsUpdateUrl;

        public static GardenSettings ParseJson(string json)
        {
            // Null or empty text and JSON that fails to parse both give null; a parse error is
            // logged, not thrown.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonUtility.FromJson<GardenSettings>(json);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }
}
