/*
 * Holds tunable game numbers and named configuration strings, merging built-in defaults with two
 * override layers and keeping them in PlayerPrefs between runs. Integer settings live in three
 * parallel arrays indexed by Category: valuesSwrve wins over globalValues, which wins over
 * valuesDefault, and -1 in an override slot means unset. The static constructor marks every
 * override unset and calls Load, which reads stored strings into customStrings, rebuilds
 * shopItemsHide and the A/B character buffer, and parses both override arrays from comma lists.
 * ParseTalrorix takes a key/value map, writes globalValues and raw strings, then calls Save and
 * fires OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using Utils.MiniJSON;

public class GlobalSettings
{

    /// <summary>
    /// Each member's number is its index into valuesDefault, valuesSwrve and globalValues. The
    /// explicit values keep the numbers contiguous from 0 to 82: CARD_PACK_COST = 12 skips 11,
    /// RUSH_CONFIRM_THRESHOLD = 11 takes it, and RUSH_RANGE_1 = 41 continues right after
    /// VALUE_PACK_REPEAT_CYCLE_DELAY at 40. A new member needs a number below valuesDefault.Length
    /// and a default at that position.
    /// </summary>
    public enum Category
    {
        GARDEN_BOMB_COST,
        GARDEN_NEW_TILE_COST,
		GARDEN_MOVES_COST,
        GARDEN_WINTER_BOMB_COST,
        GARDEN_WINTER_NEW_TILE_COST,
		GARDEN_WINTER_MOVES_COST,
        GARDEN_WINTER_RAIN_COST,
        GARDEN_WINTER_SUNSHINE_COST,
        STEAM_ENGINE_COST,
        STEAM_ENGINE_DURATION,
        STEAM_ENGINE_COOLDOWN,
		CARD_PACK_COST = 12,
		AD_HEAL_TIME,
		AD_PARADROP_LIMIT,
		AD_PARADROP_MIN,
		AD_PARADROP_MAX,
		AD_PARADROP_EXP,
		SHOP_TIER_1,
		SHOP_TIER_2,
		SHOP_TIER_3,
        SHOP_TIER_4,
        SHOP_TIER_5,
        SHOP_TIER_6,
        SHOP_TIER_7,
		SHOP_PERSON_MONKEY,
		SHOP_PERSON_HANK,
		SHOP_PERSON_BEAR,
		SHOP_PERSON_SARA,
		SHOP_PERSON_VOLTAIRE,
		SHOP_PERSON_WILLY,
		SHOP_PERSON_LUCY,
		SHOP_PERSON_JONATHAN,
		SHOP_PERSON_JOSEPH,
		SHOP_PERSON_TEDDY,
		SHOP_PERSON_BRUNHILD,
		SHOP_PERSON_FLAKE,
		SHOP_PERSON_CHARON,
		VALUE_PACK_DISCOUNT_DURATION,
		VALUE_PACK_DISCOUNT_DELAY,
		VALUE_PACK_REPEAT_CYCLE_DELAY,
		RUSH_CONFIRM_THRESHOLD = 11,
		RUSH_RANGE_1 = 41,
		RUSH_RANGE_2,
		RUSH_RANGE_3,
		RUSH_FACTOR_1,
		RUSH_FACTOR_2,
		RUSH_FACTOR_3,
RESOURCE_FACTOR_FOOD,
		RESOURCE_FACTOR_WOOD,
		RESOURCE_FACTOR_ROPE,
		RESOURCE_FACTOR_STONE,
		RESOURCE_FACTOR_METAL,
		RESOURCE_FACTOR_COAL,
		RESOURCE_RANGE_1,
		RESOURCE_RANGE_2,
		RESOURCE_RANGE_3,
		RESOURCE_RANGE_4,
		RESOURCE_RANGE_5,
		RESOURCE_RANGE_6,
		RESOURCE_RANGE_7,
		GEM_RANGE_1,
		GEM_RANGE_2,
		GEM_RANGE_3,
		GEM_RANGE_4,
		GEM_RANGE_5,
		GEM_RANGE_6,
		GEM_RANGE_7,
		SEARCH_GEM_BASE_AMOUNT,
		SEARCH_GEM_RANDOM_PERCENT,
		SEARCH_RESOURCE_MIN_PERCENT,
		SEARCH_RESOURCE_MAX_PERCENT,
		SEARCH_RESOURCE_RANDOM_PERCENT,
		LABOR_MAX_DURATION,
        CUPID_DELAY,
        CUPID_REWARD_MIN,
        CUPID_REWARD_MAX,
        INSTANT_BUY_FACTOR,
        INSTANT_BUY_MIN,
        INSTANT_BUY_MAX,
        RUSH_HALF_COST,
        SHOP_TIER_EXTRA_1,
        SHOP_TIER_EXTRA_2,
        SHOP_TIER_EXTRA_3,
    }

    /// <summary>
    /// Numbers index the valuesABTest character buffer through SetValue(char[], ...), one character
    /// per resource; all 15 fall inside its 32 slots.
    /// </summary>
    public enum SwrveResourceId
    {
        GARDEN,
        GARDEN_WINTER,
        STEAM_ENGINE,
        CARD_PACK,
        AD_HEAL,
        AD_PARADROP,
        SHOP_TIERS,
        SHOP_PEOPLE,
        VALUE_PACK,
        RUSH,
        RESOURCE_FACTORS,
        RESOURCE_CONVERSION,
        SEARCH,
        LABOR,
        CUPID
    }

    /// <summary>
    /// Invoked at the end of Load and ParseTalrorix so listeners can reread values. Load runs from
    /// the static constructor, so the first invocation happens during type initialization, before
    /// any code outside the class can have added a listener.
    /// </summary>
    public static UnityEvent OnUpdate = new UnityEvent();

    /// <summary>
    /// Named configuration strings keyed by the constants below. GetString treats a missing, null
    /// or empty entry alike, and Save writes every entry to PlayerPrefs under its key.
    /// </summary>
    public static Dictionary<string, string> customStrings = new Dictionary<string, string>();

    /// <summary>
    /// Shop item ids to hide, rebuilt from the comma list under SHOP_ITEMS_HIDE in both Load and
    /// ParseTalrorix; each rebuild puts the three gem_shop_item_disc ids back in.
    /// </summary>
    public static HashSet<string> shopItemsHide = new HashSet<string>();

    public const string GARDEN_SETTINGS = "gardenSettings";
    public const string GARDEN_WINTER_SETTINGS = "gardenWinterSettings";
    public const string LIVE_EVENTS = "liveEvents";
    public const string SHOP_ITEMS_HIDE = "shopItemsHide";

    public const string DAILY_REWARD_DATA = "dailyRewardData";
    public const string DAILY_REWARD_CONTENT = "dailyRewardContent";
    public const string AB_TEST = "global_settings_abtest";
    public const string SCENARIO_GROUP_ID = "global_settings_scenario";
    public const string SWERVE = "global_settings_swrve";
    public const string PLAYFAB = "global_settings_playfab";
    public const string DEFAULT_SCENARIO = "original";
    public const string LOCALIZATION_UPDATE_INTERVAL = "localizationUpdateInterval";
    public const string GARDEN_REWARDS = "gardenRewards";
    public const string HUNT_SETTINGS = "huntSettings";
    public const string PIRATE_SETTINGS = "pirateSettings";
    public const string VALUE_PACK_TEST = "valuePackTest";
    public const string XMAS_REWARDS = "xmasRewards";
    public const string LIVEPACK_DATA = "livePackData";
    public const string LIVEPACK_BUTTON = "livePackButton";
    public const string BOTTLE_SETTINGS = "bottleSettings";
    public const string ANDROID_REWARD_SETTINGS = "androidRewardSettings";
    public const string LABOR_GAIN_COST = "laborGainCost";
    public const string DAMSEL_SETTINGS = "damselEventSettings";
    public const string LIVE_EVENT_SETTINGS = "liveEventSettings";

    // default initial values
    static int[] valuesDefault = new int[]
    {
        250,   50,  300,                // garden
        250,   50,  300, 300, 300, 100, // garden winter
        2700, 10800,     0,             // steam engine
        600,                            // card pack
        7200,                           // ad heal
        10,      2,    4,    4,         // paradrop
        280,    550,  1400,  3200, 6200, 16000, 35000, // shop tiers
        250,    490,   700, 990,  1990, 1300, 2990, 4990, 9900, // shop people
        50,     500, 10000, 30000 ,
        259200,
        0,0,
        20,
        60,
        3600,
        100,
        25,
        10,
        100,

                90,

        80,

        50,

        30,

        20,

        0,

        100,400,1000, 4000,
        20000,130000,0, 25,
        100, 125, 250, 600, 1950, 10, 40,
        2, 5, 40,
        28800, // labor duration
        1200, 1, 1, // cupid delay, reward min, reward max
        3, 10, 1000, // instant buy factor, min, max
        9, // rush half fee
        3000, 6200, 16000 // gold shop tiers
    };

    /// <summary>
    /// Both override arrays take their size from valuesDefault. This works because static field
    /// initializers run in textual order and valuesDefault is declared above them. The -1 unset
    /// markers are written by the static constructor, not here.
    /// </summary>
    static int[] valuesSwrve = new int[valuesDefault.Length];
    static int[] globalValues = new int[valuesDefault.Length];
    // active values = combine default, valuesGlobal, valuesSwrve!
    static string abTest = new string('x', 32);
    /// <summary>
    /// Mutable copy of abTest, one character per SwrveResourceId. Load overwrites its start from
    /// the stored AB_TEST string, and Save turns it back into abTest.
    /// </summary>
    static char[] valuesABTest;
    static Converter<int, string> se;

    static Converter<int, string> sf;

    /// <summary>
    /// The -1 fill has to come before Load so that parsed overrides are not wiped, and valuesABTest
    /// has to exist before Load copies into it.
    /// </summary>
    static GlobalSettings()
    {
        for (int i = 0; i < valuesDefault.Length; i++)
        {
            valuesSwrve[i] = -1;
            globalValues[i] = -1;
        }

        valuesABTest = abTest.ToCharArray();

        Load();
    }

    static public void SetString(string key, string value)
    {
        UpdateString(key, value);
    }

    /// <summary>
    /// Returns defaultValue when the key is absent or its value is null or empty, so callers cannot
    /// tell a stored empty string from a missing key.
    /// </summary>
    static public string GetString(string key, string defaultValue = null)
    {
        string value = null;

        if (!customStrings.TryGetValue(key, out value) || string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        return value;
    }

    /// <summary>
    /// Writes by the enum's number. Writing -1 clears the override at that slot, which is how a
    /// failed GetInt parse restores the lower layer.
    /// </summary>
    static public void SetValue(int[] dict, Category category, int value)
    {
        dict[(int)category] = value;
    }

    /// <summary>
    /// Keeps only the first character of value, so value must be non-empty; for example "B" for
    /// CARD_PACK sets slot 3.
    /// </summary>
    static public void SetValue(char[] dict, SwrveResourceId resourceId, string value)
    {
        dict[(int)resourceId] = value[0];
    }

    /// <summary>
    /// Returns the first layer that is not -1. For CARD_PACK_COST, index 12: if valuesSwrve[12] is
    /// -1 and globalValues[12] is 800, the result is 800; if both are -1, it is the default 600. A
    /// real value of -1 cannot be held as an override, since it reads as unset.
    /// </summary>
    static public int GetValue(Category category)
    {
        int idx = (int)category;
        // if defined in swrve, do not get global
        if (valuesSwrve[idx] != -1)
        {
            return valuesSwrve[idx];
        }
        if (globalValues[idx] != -1)
        {
            return globalValues[idx];
        }

        return valuesDefault[idx];
    }

    /// <summary>
    /// Returns the parsed integer times multiply, or -1 when the field is missing or not an
    /// integer; for example "2" with multiply 3600 gives 7200. A parsed -1 looks the same as a
    /// failure.
    /// </summary>
    static int GetInt(Dictionary<string, string> data, string field, int multiply = 1)
    {
        string text = null;
        if (data.TryGetValue(field, out text))
        {
            int number = 0;
            if (int.TryParse(text, out number))
            {
                return number * multiply;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same rule for values from Json.Deserialize, parsed through ToString. A null dictionary or a
    /// null field value throws, and the callers' catch blocks absorb it.
    /// </summary>
    static int GetInt(Dictionary<string, object> data, string field, int multiply = 1)
    {
        object text = null;
        if (data.TryGetValue(field, out text))
        {
            int number = 0;
            if (int.TryParse(text.ToString(), out number))
            {
                return number * multiply;
            }
        }
        return -1;
    }

    public static string AbTest
    {
        get
        {
            return GetString(AB_TEST);
        }
    }

    public static string ScenarioGroupId
    {
        get
        {
            // get scenario_id, if unavailable use original as default scenario_id
            string id = GetString(SCENARIO_GROUP_ID, DEFAULT_SCENARIO);
            return id;
        }
    }

    /// <summary>
    /// Inserts or overwrites, so repeated calls with the same key leave a single entry holding the
    /// latest value.
    /// </summary>
    static void UpdateString(string key, string value)
    {
        string valueExists = null;
        if (!customStrings.TryGetValue(key, out valueExists))
        {
            customStrings.Add(key, value);
        }
        else
        {
            customStrings[key] = value;
        }

    }

    /// <summary>
    /// Reloads everything from PlayerPrefs into memory. It does not reset globalValues or
    /// valuesSwrve to -1 first, so slots that are missing or unparsable in the stored lists keep
    /// whatever they held before.
    /// </summary>
    public static void Load()
    {
        UpdateString(GARDEN_SETTINGS, PlayerPrefs.GetString(GARDEN_SETTINGS, null));
        UpdateString(GARDEN_WINTER_SETTINGS, PlayerPrefs.GetString(GARDEN_WINTER_SETTINGS, null));
        UpdateString(LIVE_EVENTS, PlayerPrefs.GetString(LIVE_EVENTS, null));
        UpdateString(SHOP_ITEMS_HIDE, PlayerPrefs.GetString(SHOP_ITEMS_HIDE, "gem_shop_item_2,gem_shop_item_1,gem_shop_item_disc_05,gem_shop_item_disc_10,gem_shop_item_disc_20"));
        UpdateString(DAILY_REWARD_DATA, PlayerPrefs.GetString(DAILY_REWARD_DATA, null));
        UpdateString(DAILY_REWARD_CONTENT, PlayerPrefs.GetString(DAILY_REWARD_CONTENT, null));
        UpdateString(AB_TEST, PlayerPrefs.GetString(AB_TEST, null));
        UpdateString(SCENARIO_GROUP_ID, PlayerPrefs.GetString(SCENARIO_GROUP_ID, null));
        UpdateString(SWERVE, PlayerPrefs.GetString(SWERVE, null));
        UpdateString(PLAYFAB, PlayerPrefs.GetString(PLAYFAB, null));
        UpdateString(HUNT_SETTINGS, PlayerPrefs.GetString(HUNT_SETTINGS, null));
        UpdateString(PIRATE_SETTINGS, PlayerPrefs.GetString(PIRATE_SETTINGS, null));
        // Unlike the other keys, VALUE_PACK_TEST falls back to the JSON of
        // ValuePackTestSettings.DefaultSettings, so GetString on it returns that JSON when the key
        // has never been saved.
        UpdateString(VALUE_PACK_TEST, PlayerPrefs.GetString(VALUE_PACK_TEST, JsonUtility.ToJson(ValuePackTestSettings.DefaultSettings)));
        UpdateString(XMAS_REWARDS, PlayerPrefs.GetString(XMAS_REWARDS, null));
        UpdateString(BOTTLE_SETTINGS, PlayerPrefs.GetString(BOTTLE_SETTINGS, null));
        UpdateString(ANDROID_REWARD_SETTINGS, PlayerPrefs.GetString(ANDROID_REWARD_SETTINGS, null));
        UpdateString(LABOR_GAIN_COST, PlayerPrefs.GetString(LABOR_GAIN_COST, null));
        UpdateString(DAMSEL_SETTINGS, PlayerPrefs.GetString(DAMSEL_SETTINGS, null));
        UpdateString(LIVE_EVENT_SETTINGS, PlayerPrefs.GetString(LIVE_EVENT_SETTINGS, null));


        string json = null;

        // The set is cleared and reseeded with the three disc ids, then every comma-separated name
        // is added. The HashSet drops repeats, so a stored "gem_shop_item_2,gem_shop_item_disc_05"
        // yields four entries.
        json = GetString(SHOP_ITEMS_HIDE, "gem_shop_item_2,gem_shop_item_disc_05,gem_shop_item_disc_10,gem_shop_item_disc_20");
        shopItemsHide.Clear();
        shopItemsHide.Add("gem_shop_item_disc_05");
        shopItemsHide.Add("gem_shop_item_disc_10");
        shopItemsHide.Add("gem_shop_item_disc_20");
        if (!string.IsNullOrEmpty(json))
        {
            string[] split = json.Split(',');
            foreach (var name in split)
            {
                  Debug.Log(name);
                shopItemsHide.Add(name);
            }
        }

        // Copies at most the buffer length. A shorter stored string overwrites only the leading
        // characters: "AB" changes the first two and leaves the rest as they were.
        json = GetString(AB_TEST, null);
        if (!string.IsNullOrEmpty(json))
        {
            json.CopyTo(0, valuesABTest, 0, Math.Min(json.Length, valuesABTest.Length));
        }

        // Position i of the comma list fills globalValues[i]. Entries that fail to parse leave
        // their slot unchanged, and entries past the array length are ignored. For example
        // "250,-1,x" sets slot 0 to 250, clears slot 1 to -1 and leaves slot 2 alone.
        json = GetString(PLAYFAB, null);
        if (!string.IsNullOrEmpty(json))
        {
            string[] split = json.Split(',');

            for (int i = 0; i < globalValues.Length && i < split.Length; ++i)
            {
                int value;
                if (int.TryParse(split[i], out value))
                {
                    globalValues[i] = value;
                }
            }
        }

        // Same positional parse for the top-priority layer; it writes a separate array from the
        // PLAYFAB list, so the order of the two reads does not change the result.
        json = GetString(SWERVE, null);
        if (!string.IsNullOrEmpty(json))
        {
            string[] split = json.Split(',');

            for (int i = 0; i < valuesSwrve.Length && i < split.Length; ++i)
            {
                int value;
                if (int.TryParse(split[i], out value))
                {
                    valuesSwrve[i] = value;
                }
            }
        }

        OnUpdate.Invoke();
    }

    /// <summary>
    /// Writes the in-memory state back. Both override arrays go out as comma lists including their
    /// -1 markers, which Load parses back to -1. The A/B buffer and the hide set are refreshed in
    /// customStrings before every entry is written, and PlayerPrefs.Save flushes them to storage.
    /// </summary>
    public static void Save()
    {
        if (globalValues.Length == 0 || valuesSwrve.Length == 0)
            return;

        string joinedGlobal = string.Join(",", Array.ConvertAll<int, string>(globalValues, Convert.ToString));
        string joinedSwrve = string.Join(",", Array.ConvertAll<int, string>(valuesSwrve, Convert.ToString));
        abTest = new string(valuesABTest);
        SetString(PLAYFAB, joinedGlobal);
        SetString(SWERVE, joinedSwrve);
        SetString(AB_TEST, abTest);
        // HashSet order is not defined, so the saved list may come back in a different order,
        // which does not matter for a set.
        SetString(SHOP_ITEMS_HIDE, string.Join(",", (shopItemsHide.ToArray())));

        foreach (var pair in customStrings)
        {
            PlayerPrefs.SetString(pair.Key, pair.Value);
        }

        PlayerPrefs.Save();

    }

    /// <summary>
    /// Applies a flat string map of settings. Numeric keys go into globalValues, JSON blobs are
    /// parsed into several slots, and other known keys are stored as raw strings for later
    /// GetString readers. Keys absent from data leave their current values untouched.
    /// </summary>
    public static void ParseTalrorix(Dictionary<string, string> data)
    {
        if (data.ContainsKey("paradropAdLimit"))
        {
            SetValue(globalValues, Category.AD_PARADROP_LIMIT, GetInt(data, "paradropAdLimit", 1));
        }
        if (data.ContainsKey("paradropAdRewardMin"))
        {
            SetValue(globalValues, Category.AD_PARADROP_MIN, GetInt(data, "paradropAdRewardMin", 1));
        }
        if (data.ContainsKey("paradropAdRewardMax"))
        {
            SetValue(globalValues, Category.AD_PARADROP_MAX, GetInt(data, "paradropAdRewardMax", 1));
        }
        if (data.ContainsKey("paradropAdRewardExp"))
        {
            SetValue(globalValues, Category.AD_PARADROP_EXP, GetInt(data, "paradropAdRewardExp", 1));
        }
        // Only the key's presence counts here, as with valuePackResetDays below: the slot is set
        // to 0 whatever the value is.
        if (data.ContainsKey("rushConfirmation"))
        {
            SetValue(globalValues, Category.RUSH_CONFIRM_THRESHOLD, 0);
        }
        if (data.ContainsKey("steamEngineCost"))
        {
            SetValue(globalValues, Category.STEAM_ENGINE_COST, GetInt(data, "steamEngineCost", 1));
        }
        if (data.ContainsKey("cardPackCost"))
        {
            SetValue(globalValues, Category.CARD_PACK_COST, GetInt(data, "cardPackCost", 1));
        }

        // healHours is stored as the given number times 3600, so "2" becomes 7200.
        if (data.ContainsKey("healHours"))
        {
            SetValue(globalValues, Category.AD_HEAL_TIME, GetInt(data, "healHours", 3600));
        }

        if (data.ContainsKey("valuePackResetDays"))
        {
            SetValue(globalValues, Category.VALUE_PACK_REPEAT_CYCLE_DELAY, 0);
        }

        string text = null;
        // The raw JSON is kept under GARDEN_SETTINGS as well as parsed. A field missing from the
        // object writes -1 and so clears that override. If the text is not a JSON object, the cast
        // yields null, the first GetInt throws, and the empty catch skips the rest of the block.
        if (data.TryGetValue(GARDEN_SETTINGS, out text))
        {
            SetString(GARDEN_SETTINGS, text);
            try
            {
                var dict = Json.Deserialize(text) as Dictionary<string, object>;

                SetValue(globalValues, Category.GARDEN_BOMB_COST, GetInt(dict, "priceBomb"));
                SetValue(globalValues, Category.GARDEN_NEW_TILE_COST, GetInt(dict, "priceNewTile"));
                SetValue(globalValues, Category.GARDEN_MOVES_COST, GetInt(dict, "priceMoves"));
            }
            catch { }
        }

        if (data.TryGetValue(GARDEN_WINTER_SETTINGS, out text))
        {
            SetString(GARDEN_WINTER_SETTINGS, text);
            try
            {
                var dict = Json.Deserialize(text) as Dictionary<string, object>;

                SetValue(globalValues, Category.GARDEN_WINTER_BOMB_COST, GetInt(dict, "priceBomb"));
                SetValue(globalValues, Category.GARDEN_WINTER_NEW_TILE_COST, GetInt(dict, "priceNewTile"));
                SetValue(globalValues, Category.GARDEN_WINTER_MOVES_COST, GetInt(dict, "priceMoves"));
                SetValue(globalValues, Category.GARDEN_WINTER_SUNSHINE_COST, GetInt(dict, "priceSun"));
                SetValue(globalValues, Category.GARDEN_WINTER_RAIN_COST, GetInt(dict, "priceRain"));
            }
            catch { }
        }

        // cupidIos and instantBuy are parsed into globalValues but, unlike the garden settings,
        // not kept as strings, so only their numbers persist through the PLAYFAB list.
        if (data.TryGetValue("cupidIos", out text))
        {
            try
            {
                var dict = Json.Deserialize(text) as Dictionary<string, object>;
                SetValue(globalValues, Category.CUPID_DELAY, GetInt(dict, "delay"));
                SetValue(globalValues, Category.CUPID_REWARD_MIN, GetInt(dict, "minReward"));
                SetValue(globalValues, Category.CUPID_REWARD_MAX, GetInt(dict, "maxReward"));
            }
            catch { }
        }
        if (data.TryGetValue("instantBuy", out text))
        {
            try
            {
                var dict = Json.Deserialize(text) as Dictionary<string, object>;
                SetValue(globalValues, Category.INSTANT_BUY_FACTOR, GetInt(dict, "factor"));
                SetValue(globalValues, Category.INSTANT_BUY_MIN, GetInt(dict, "min"));
                SetValue(globalValues, Category.INSTANT_BUY_MAX, GetInt(dict, "max"));
            }
            catch { }
        }


        if (data.TryGetValue(DAILY_REWARD_CONTENT, out text))
        {
            try
            {
                SetString(DAILY_REWARD_CONTENT, text);
            }
            catch { }
        }
        if (data.TryGetValue(DAILY_REWARD_DATA, out text))
        {
            try
            {
                SetString(DAILY_REWARD_DATA, text);
            }
            catch { }
        }
        if (data.TryGetValue(LIVE_EVENTS, out text))
        {
            try
            {
                SetString(LIVE_EVENTS, text);
            }
            catch { }
        }
        // Stores the new list and rebuilds shopItemsHide the same way Load does, so the following
        // Save writes the rebuilt set back under SHOP_ITEMS_HIDE.
        if (data.TryGetValue(SHOP_ITEMS_HIDE, out text))
        {
            try
            {
                SetString(SHOP_ITEMS_HIDE, text);

                string json = GetString(SHOP_ITEMS_HIDE, "gem_shop_item_2");
                shopItemsHide.Clear();
                shopItemsHide.Add("gem_shop_item_disc_05");
                shopItemsHide.Add("gem_shop_item_disc_10");
                shopItemsHide.Add("gem_shop_item_disc_20");
                if (!string.IsNullOrEmpty(json))
                {
                    string[] split = json.Split(',');
                    foreach (var name in split)
                    {
                        shopItemsHide.Add(name);
                    }
                }
            }
            catch { }
        }
        // The remaining keys are only stored as strings. Any exception while storing is logged,
        // and the next key is still processed.
        if (data.TryGetValue(HUNT_SETTINGS, out text))
        {
            try
            {
                SetString(HUNT_SETTINGS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(PIRATE_SETTINGS, out text))
        {
            try
            {
                SetString(PIRATE_SETTINGS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(VALUE_PACK_TEST, out text))
        {
            try
            {
                SetString(VALUE_PACK_TEST, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(XMAS_REWARDS, out text))
        {
            try
            {
                SetString(XMAS_REWARDS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(DAMSEL_SETTINGS, out text))
        {
            try
            {
                SetString(DAMSEL_SETTINGS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(LIVEPACK_DATA, out text))
        {
            try
            {
                SetString(LIVEPACK_DATA, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(LIVEPACK_BUTTON, out text))
        {
            try
            {
                SetString(LIVEPACK_BUTTON, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(BOTTLE_SETTINGS, out text))
        {
            try
            {
                SetString(BOTTLE_SETTINGS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(ANDROID_REWARD_SETTINGS, out text))
        {
            try
            {
                SetString(ANDROID_REWARD_SETTINGS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(LABOR_GAIN_COST, out text))
        {
            try
            {
                SetString(LABOR_GAIN_COST, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (data.TryGetValue(LIVE_EVENT_SETTINGS, out text))
        {
            try
            {
                SetString(LIVE_EVENT_SETTINGS, text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        // Save runs before OnUpdate, so listeners that reread PlayerPrefs find the merged values
        // already persisted.
        Save();

        OnUpdate.Invoke();
    }
}
