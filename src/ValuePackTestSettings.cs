/*
 * Serializable settings for value pack tests. Each test item has a name, a default pack, a
 * selected pack, and lists of pack IDs and chances; DefaultSettings supplies one preset test.
 */
using UnityEngine;
using DriftwoodIsland.Logic;
using System.Collections.Generic;

[System.Serializable]
public class ValuePackTestSettings
{
    public List<ValuePackTestItem> Tests = new List<ValuePackTestItem>();

    /// <summary>
    /// Builds a new object on each read, so changing the result leaves later reads untouched. It
    /// holds one test with two packs, each at chance 100, and no selected pack.
    /// </summary>
    public static ValuePackTestSettings DefaultSettings
    {
        get
        {
            var settings = new ValuePackTestSettings();
            var item = new ValuePackTestItem
            {
                name = "vpTestTwo",
                defaultPack = "bp",
                selectedPack = null,
                packs = new List<string>
                {
                    "bp",
                    "bp_weak",
                },
                chances = new List<int>
                {
                    100,
                    100
                }
            };
            settings.Tests.Add(item);
            return settings;
        }
    }
}

[System.Serializable]
public class ValuePackTestItem
{
    public string name;
    public string selectedPack;
    public string defaultPack;
    /// <summary>
    /// In DefaultSettings, packs[i] is paired with chances[i] by index.
    /// </summary>
    public List<string> packs = new List<string>();
    public List<int> chances = new List<int>();
}
