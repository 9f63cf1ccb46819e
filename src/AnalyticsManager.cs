/*
 * Keeps per-session totals of earned, spent and bought amounts for eight resources and builds an
 * analytics data dictionary from them. The Resource methods add to static totals, and
 * GetAnalyticsData reads current balances, reports all totals and can then reset them. Several
 * event methods have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DriftwoodIsland;




public class AnalyticsManager : UIBehaviour
{
    /// <summary>
    /// Totals for one resource. eventId is the key prefix used in the report.
    /// </summary>
    private class ResourceAmount
	{
		public string eventId;
        public float earned;
		public float spent;
		public float bought;
		public float balance;

        /// <summary>
        /// Leaves balance as it is, since GetAnalyticsData overwrites it from live game data.
        /// </summary>
        public void Clear() {
            earned = spent = bought = 0;
        }
	}

	#region VARIABLES
    /// <summary>
    /// Static, so totals carry across calls and scenes until ResourceClear. Ids not listed here are
    /// ignored by every method.
    /// </summary>
    static Dictionary<string, ResourceAmount> currencies = new Dictionary<string, ResourceAmount>() {
        {"resource_food", new ResourceAmount(){eventId = "soft_currency_1"}},
        {"resource_wood", new ResourceAmount(){eventId = "soft_currency_2"}},
        {"resource_stone", new ResourceAmount(){eventId = "soft_currency_3"}},
        {"resource_rope", new ResourceAmount(){eventId = "soft_currency_4"}},
        {"resource_metal", new ResourceAmount(){eventId = "soft_currency_5"}},
        {"resource_coal", new ResourceAmount(){eventId = "soft_currency_6"}},
        {"resource_essence", new ResourceAmount(){eventId = "soft_currency_7"}},
        {"resource_gem", new ResourceAmount(){eventId = "hard_currency"}}
    };
    #endregion VARIABLES

    #region MAIN
    /// <summary>
    /// When game data is loaded, emits four keys per listed currency, 32 in all; for example food
    /// gives soft_currency_1_bought, _earned, _spent and _balance. Requires Game.Instance to exist.
    /// </summary>
    public static Dictionary<string,object> GetAnalyticsData(bool CLEAR) {
        string balance = string.Empty;
        Dictionary<string, object> data = new Dictionary<string, object>();
        if (DriftwoodIsland.Data.Collection.IsGameDataLoaded)
        {
            var resources = DriftwoodIsland.Data.Collection.GetGroup<DriftwoodIsland.Data.Resource>("resource",true);
            foreach (var item in resources)
            {
                ResourceAmount amount;
                if (!currencies.TryGetValue(item.Id, out amount))
                {
                    continue;
                }

                // A balance is refreshed only for resources found in the group; others keep their
                // last value.
                amount.balance = item.Amount.Current;
                balance += ", " + item.Id + ":" + amount.balance;
            }

            foreach (var item in AnalyticsManager.currencies.Values)
            {
                data.Add(item.eventId + "_bought", item.bought);
                data.Add(item.eventId + "_earned", item.earned);
                data.Add(item.eventId + "_spent", item.spent);
                data.Add(item.eventId + "_balance", item.balance);
            }
        }

        // Optional keys are added only when they have values.
        if (!string.IsNullOrEmpty(Game.Instance.PlayfabId))
        {
            data.Add("playfab_id", Game.Instance.PlayfabId);
        }


        data.Add("test_group_id", GlobalSettings.AbTest);
        if (!string.IsNullOrEmpty(Game.Instance.Tag))
        {
            data.Add("scenario_group_id", Game.Instance.Tag);
        }

        if (HuntManager.GetState().Data != null) {
            data.Add("collection_count", HuntManager.UniqueKills);
        }



        // Totals are reset only after they are copied into the dictionary, so the returned data
        // keeps this call's values.
        if (CLEAR) {
            ResourceClear();
        }

        return data;
    }

    public static void ResourceClear() {
        foreach (ResourceAmount item in currencies.Values)
        {
            item.Clear();
        }
    }

    public static void GemsSpent(string CONTEXT, string CONTEXT_ID, float AMOUNT) {
    }

    /// <summary>
    /// Amounts are added as given, with no sign check; unknown ids are ignored.
    /// </summary>
    public static void ResourceSpent(string RESOURCE_ID, float AMOUNT)
    {
        ResourceAmount RESOURCE;
        if (currencies.TryGetValue(RESOURCE_ID, out RESOURCE))
        {
            RESOURCE.spent += AMOUNT;
        }
    }

    public static void ResourceBought(string RESOURCE_ID, float AMOUNT)
    {
        ResourceAmount RESOURCE;
        if (currencies.TryGetValue(RESOURCE_ID, out RESOURCE))
        {
            RESOURCE.bought += AMOUNT;
        }
    }

    public static void ResourceEarned(string RESOURCE_ID, float AMOUNT)
    {
        ResourceAmount RESOURCE;
        if (currencies.TryGetValue(RESOURCE_ID, out RESOURCE))
        {
            RESOURCE.earned += AMOUNT;
        }
    }

    public static void EconomyTransaction(string TYPE, string RESOURCES_SUMMARY, int HARD_CURRENCY_CHANGE, string CONTEXT_OF_OFFER)
    {
    }
    public static void TutorialStep(string TUTORIAL_TYPE, string DESCRIPTION, int STEP_NUMBER, bool IS_FINAL)
    {
    }

    public static void TaskCompletes(string TASK_ID, string TASK_TYPE, string DESCRIPTION, int HARD_CURRENCY_CHANGE = 0)
    {
    }

    public static void LocationSearch(string LOCATION_ID)
    {
    }

    public static void PartFound(string PART_ID, string LOCATION_ID)
    {
    }

    public static void SurvivorUnlock(string SURVIVOR_ID, string CONTEXT)
    {
    }

    public static void TasksStart()
    {
    }

    public static void PiratesStart()
    {
    }

    public static void DamselStart()
    {
    }

    public static void SendEvent(string ID, Dictionary<string,object> DATA) {
        
    }
    #endregion
}
