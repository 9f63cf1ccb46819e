/*
 * Builds a fixed set of tiered achievements, applies saved progress to them, and routes game
 * events to every achievement's counter. The component becomes a static singleton in Start, and
 * the definitions are built only once both that has happened and Init has been called, in either
 * order. Loading takes saved entries from game data and falls back to an older binary file, which
 * is deleted after it is read. Save returns the same entry type for storage, and while the
 * component is enabled a coroutine calls SubmitAchievements once a minute.
 */
using UnityEngine;
using System.Collections.Generic;
using DriftwoodIsland;




using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;


///<summary>
///Game achievement manager. Handles achievement loading and saving.
/// </summary>
public class AchievementManager : MonoBehaviour
{
	/// <summary>
	/// Static, so a call to Init made before any manager has run Start is remembered and honoured
	/// when Start calls InitInternal.
	/// </summary>
	static bool initRequest = false;

	/// <summary>
	/// Set in Awake, so LegacyLoad and Delete depend on Awake having run first.
	/// </summary>
	private string saveFile;

	public static AchievementManager instance; //static instance

	/// <summary>
	/// Holds the definitions in the order InitInternal adds them; GetAchievement returns the first
	/// match, so ids must stay unique.
	/// </summary>
	public readonly List<Achievement> achievements = new List<Achievement>();

	private void Awake()
    {
		//platform specific save file location
        saveFile = Application.persistentDataPath + "/Achievements.save";
	}

	void OnEnable()
	{
        // Started by name so OnDisable can stop it by the same name; each enable starts a fresh
        // loop with a full one-minute wait.
        StartCoroutine("SubmitAchievementsCoroutine");
	}

    void OnDisable()
    {
        StopCoroutine("SubmitAchievementsCoroutine");
    }

    /// <summary>
    /// A second manager returns early, does not become the instance and is not kept across scene
    /// loads; its OnEnable coroutine still runs and calls through the static instance.
    /// </summary>
    private void Start()
    {
		//assign static instance
		if (instance != null)
		{
			return;
		}
		instance = this;

        DontDestroyOnLoad(gameObject);

        InitInternal();
    }

	/// <summary>
	/// Safe to call before or after the singleton exists: before, it only sets the flag; after, it
	/// builds the list at once.
	/// </summary>
	public static void Init()
	{
        initRequest = true;

        if (instance != null)
		{
            instance.InitInternal();
        }
    }

    /// <summary>
    /// Needs both a live instance and a pending Init request. The list is not cleared first, so
    /// each run appends a full second set of definitions.
    /// </summary>
    void InitInternal()
    {
        if (instance == null || !initRequest)
        {
            return;
        }

		// Each definition is stored here so the next tier in the chain can take it as its display
		// condition.
		Achievement CUR;

		// First tier of a chain: no display condition, so it is visible from the start.
		// hideCompleted hides it once it is complete and claimed, and only this tier sets the
		// title and description ids.
		achievements.Add(CUR = new Achievement("achievement_hefty_eater_1", EventTrigger.COLLECT, "resource_food", 500, null, true){ titleTranslationId = 215, descriptionTranslationId = 216, finishtranslationId = 217, stars = 0, starsCompleted = 1, reward = 5 } );
		// Passing the previous tier makes this one visible only after that tier is complete and
		// claimed. The constructor copies the title and description ids from it (215 and 216
		// here).
		achievements.Add(CUR = new Achievement("achievement_hefty_eater_2", EventTrigger.COLLECT, "resource_food", 2500, CUR, true){ stars = 1, starsCompleted = 2, reward = 10 } );
		// The last tier keeps hideCompleted false, so it stays visible after it is claimed. All
		// three tiers listen to the same food collection event: collecting 600 food from zero
		// moves each counter to 600, completing tier one (500) while tier two is at 600 of 2500.
		achievements.Add(CUR = new Achievement("achievement_hefty_eater_3", EventTrigger.COLLECT, "resource_food", 10000, CUR, false){ stars = 2, starsCompleted = 3,  reward = 20 } );

		achievements.Add(CUR = new Achievement("achievement_logroller_1", EventTrigger.COLLECT, "resource_wood", 500, null, true){ titleTranslationId = 218, descriptionTranslationId = 219, finishtranslationId = 220, stars = 0, starsCompleted = 1,  reward = 5 } );
		achievements.Add(CUR = new Achievement("achievement_logroller_2", EventTrigger.COLLECT, "resource_wood", 2500, CUR, true){ stars = 1, starsCompleted = 2, reward = 10 } );
		achievements.Add(CUR = new Achievement("achievement_logroller_3", EventTrigger.COLLECT, "resource_wood", 10000, CUR, false){ stars = 2, starsCompleted = 3,  reward = 20 } );

		achievements.Add(CUR = new Achievement("achievement_tailor_1", EventTrigger.COLLECT, "resource_rope", 500, null, true){ titleTranslationId = 221, descriptionTranslationId = 222, finishtranslationId = 223, stars = 0, starsCompleted = 1,  reward = 5 } );
		achievements.Add(CUR = new Achievement("achievement_tailor_2", EventTrigger.COLLECT, "resource_rope", 2500, CUR, true){ stars = 1, starsCompleted = 2, reward = 10 } );
		achievements.Add(CUR = new Achievement("achievement_tailor_3", EventTrigger.COLLECT, "resource_rope", 10000, CUR, false){ stars = 2, starsCompleted = 3,  reward = 20 } );

		achievements.Add(CUR = new Achievement("achievement_chiseler_1", EventTrigger.COLLECT, "resource_stone", 500, null, true){ titleTranslationId = 224, descriptionTranslationId = 225, finishtranslationId = 226, stars = 0, starsCompleted = 1,  reward = 5 } );
		achievements.Add(CUR = new Achievement("achievement_chiseler_2", EventTrigger.COLLECT, "resource_stone", 2500, CUR, true){ stars = 1, starsCompleted = 2, reward = 10 } );
		achievements.Add(CUR = new Achievement("achievement_chiseler_3", EventTrigger.COLLECT, "resource_stone", 10000, CUR, false){ stars = 2, starsCompleted = 3,  reward = 20 } );

		achievements.Add(CUR = new Achievement("achievement_miner_1", EventTrigger.COLLECT, "resource_coal", 500, null, true){ titleTranslationId = 227, descriptionTranslationId = 228, finishtranslationId = 229, stars = 0, starsCompleted = 1,  reward = 5 } );
		achievements.Add(CUR = new Achievement("achievement_miner_2", EventTrigger.COLLECT, "resource_coal", 2500, CUR, true){ stars = 1, starsCompleted = 2, reward = 10 } );
		achievements.Add(CUR = new Achievement("achievement_miner_3", EventTrigger.COLLECT, "resource_coal", 10000, CUR, false){ stars = 2, starsCompleted = 3,  reward = 20 } );

		achievements.Add(CUR = new Achievement("achievement_gold_digger_1", EventTrigger.COLLECT, "resource_metal", 500, null, true){ titleTranslationId = 230, descriptionTranslationId = 231, finishtranslationId = 232, stars = 0, starsCompleted = 1,  reward = 5 } );
		achievements.Add(CUR = new Achievement("achievement_gold_digger_2", EventTrigger.COLLECT, "resource_metal", 2500, CUR, true){ stars = 1, starsCompleted = 2, reward = 10 } );
		achievements.Add(CUR = new Achievement("achievement_gold_digger_3", EventTrigger.COLLECT, "resource_metal", 10000, CUR, false){ stars = 2, starsCompleted = 3,  reward = 20 } );

		achievements.Add(CUR = new Achievement("achievement_brawler_1",		EventTrigger.FIGHT_WIN, "person_badger",1, null, true){ titleTranslationId = 233, descriptionTranslationId = 234, finishtranslationId = 235, stars = 0,		starsCompleted = 1, reward = 15}  );
		// The description and finish ids set here replace the description id copied from the
		// previous tier; the title id is still inherited.
		achievements.Add(CUR = new Achievement("achievement_brawler_2",		EventTrigger.FIGHT_WIN, "person_crab",	1, CUR, true){ descriptionTranslationId = 236, finishtranslationId = 237, stars = 1,		starsCompleted = 2, reward = 30} );
		achievements.Add(CUR = new Achievement("achievement_brawler_3",		EventTrigger.FIGHT_WIN, "person_tiger",	1, CUR, false){ descriptionTranslationId = 238, finishtranslationId = 239, stars = 2,		starsCompleted = 3, reward = 50}  );

		achievements.Add(CUR = new Achievement("achievement_adventurer_1",	EventTrigger.COMPLETE_EXPLORE, "explore_palms", 1, null, true){ titleTranslationId = 240, descriptionTranslationId = 241, finishtranslationId = 242, stars = 0,		starsCompleted = 1, reward = 15} );
		achievements.Add(CUR = new Achievement("achievement_adventurer_2",	EventTrigger.COMPLETE_EXPLORE, "explore_plains",	1, CUR, true){ descriptionTranslationId = 243, finishtranslationId = 244, stars = 1,		starsCompleted = 2, reward = 30} );
		achievements.Add(CUR = new Achievement("achievement_adventurer_3",	EventTrigger.COMPLETE_EXPLORE, "explore_reef",		1, CUR, false){ descriptionTranslationId = 245, finishtranslationId = 246, stars = 2,		starsCompleted = 3, reward = 50} );

		achievements.Add(CUR = new Achievement("achievement_architect_1",	EventTrigger.COMPLETE_BUILD, "build", 5,		null, true){ titleTranslationId = 247, descriptionTranslationId = 248, finishtranslationId = 249, stars = 0, starsCompleted = 1, reward = 5} );
		achievements.Add(CUR = new Achievement("achievement_architect_2",	EventTrigger.COMPLETE_BUILD, "build", 10,	CUR, true){ stars = 1,		starsCompleted = 2, reward = 10} );
		achievements.Add(CUR = new Achievement("achievement_architect_3",	EventTrigger.COMPLETE_BUILD, "build", 100,	CUR, false){ stars = 2,		starsCompleted = 3, reward = 30} );

		// A null filter matches every target id, so any PERFORM_TASK event counts toward this
		// chain.
		achievements.Add(CUR = new Achievement("achievement_taskmaster_1",	EventTrigger.PERFORM_TASK, null, 100,		null, true){ titleTranslationId = 250, descriptionTranslationId = 251, finishtranslationId = 252, stars = 0, starsCompleted = 1, reward = 2} );
		achievements.Add(CUR = new Achievement("achievement_taskmaster_2",	EventTrigger.PERFORM_TASK, null, 1000,		CUR, true){ stars = 1,		starsCompleted = 2, reward = 10}  );
		achievements.Add(CUR = new Achievement("achievement_taskmaster_3",	EventTrigger.PERFORM_TASK, null, 10000,		CUR, false){ stars = 2,		starsCompleted = 3, reward = 20}  );

		achievements.Add(CUR = new Achievement("achievement_part_role_1",		EventTrigger.FIND_PART, "part", 10,		null, true){ titleTranslationId = 253, descriptionTranslationId = 254, finishtranslationId = 255, stars = 0, starsCompleted = 1, reward = 15}  );
		achievements.Add(CUR = new Achievement("achievement_part_role_2",		EventTrigger.FIND_PART, "part", 30,		CUR, true){ stars = 1,		starsCompleted = 2, reward = 30}  );
		achievements.Add(CUR = new Achievement("achievement_part_role_3",		EventTrigger.FIND_PART, "part", 80,		CUR, false){ stars = 2,		starsCompleted = 3, reward = 50}  );

		achievements.Add(CUR = new Achievement("achievement_toolsmith_1",	EventTrigger.BUILD_TOOL, null,5,		null, true){ titleTranslationId = 259, descriptionTranslationId = 260, finishtranslationId = 261, stars = 0, starsCompleted = 1, reward = 5}  );
		achievements.Add(CUR = new Achievement("achievement_toolsmith_2",	EventTrigger.BUILD_TOOL, null,	15,		CUR, true){ stars = 1,		starsCompleted = 2, reward = 10}  );
		achievements.Add(CUR = new Achievement("achievement_toolsmith_3",	EventTrigger.BUILD_TOOL, null,	40,		CUR, false){ stars = 2,		starsCompleted = 3, reward = 20}  );


		achievements.Add(CUR = new Achievement("achievement_healer_1",	EventTrigger.HEAL,null, 3,	null, true){ titleTranslationId = 262, descriptionTranslationId = 263, finishtranslationId = 264, stars = 0, starsCompleted = 1, reward = 5}  );
		achievements.Add(CUR = new Achievement("achievement_healer_2",		EventTrigger.HEAL,null,		10,	CUR, true){ stars = 1,		starsCompleted = 2, reward = 10}  );
		achievements.Add(CUR = new Achievement("achievement_healer_3",		EventTrigger.HEAL,null,		30,	CUR, false){ stars = 2,		starsCompleted = 3, reward = 20}  );


		achievements.Add(CUR = new Achievement("achievement_consumer_1",	EventTrigger.CONSUME_PEARL,null, 3,		null, true){ titleTranslationId = 265, descriptionTranslationId = 266, finishtranslationId = 267, stars = 0, starsCompleted = 1, reward = 5}  );
		achievements.Add(CUR = new Achievement("achievement_consumer_2",	EventTrigger.CONSUME_PEARL,null, 30,	CUR, true){ stars = 1,		starsCompleted = 2, reward = 10}  );
		achievements.Add(CUR = new Achievement("achievement_consumer_3",	EventTrigger.CONSUME_PEARL,null, 100,	CUR, false){ stars = 2,		starsCompleted = 3, reward = 20}  );

		achievements.Add(CUR = new Achievement("achievement_developer_1",	EventTrigger.UPGRADE, "build", 10,	null, true){ titleTranslationId = 268, descriptionTranslationId = 269, finishtranslationId = 270, stars = 0, starsCompleted = 1, reward = 5}  );
		achievements.Add(CUR = new Achievement("achievement_developer_2",	EventTrigger.UPGRADE, "build", 30,	CUR, true){ stars = 1,		starsCompleted = 2, reward = 10}  );
		achievements.Add(CUR = new Achievement("achievement_developer_3",	EventTrigger.UPGRADE, "build", 50,	CUR, false){ stars = 2,		starsCompleted = 3, reward = 20}  );

		achievements.Add(CUR = new Achievement("achievement_hunt_1",	EventTrigger.HUNT, null, 10,		null, true){ titleTranslationId = 671, descriptionTranslationId = 672, finishtranslationId = 673, stars = 0,	starsCompleted = 1, reward = 25});
		achievements.Add(CUR = new Achievement("achievement_hunt_2",	EventTrigger.HUNT, null, 20,		CUR, true){ stars = 1,	starsCompleted = 2, reward = 100});
		achievements.Add(CUR = new Achievement("achievement_hunt_3",	EventTrigger.HUNT, null, 30,		CUR, false){ stars = 2,	starsCompleted = 3, reward = 500});

        // Runs after every definition exists, so saved ids can be matched to them.
        Load(DriftwoodIsland.Data.Collection.GameData.Achievements);
    }

    // Submit Achievements
    public void SubmitAchievements()
    {
    }

    IEnumerator SubmitAchievementsCoroutine()
    {
		// One WaitForSeconds object is created and reused, making each loop wait 60 seconds.
		WaitForSeconds wait = new WaitForSeconds(1f * 60f);

        while (true)
        {
            yield return wait;

			// Goes through the static instance rather than this component.
			instance.SubmitAchievements();
        }
    }


	///<summary>
	///Progresses the counters of all achievements listening to the given event.
	/// </summary>
	public static void TriggerEvent(EventTrigger EVENT, string TARGET_ID = null, float AMOUNT = 1, bool increment = true)
	{
		bool update = false;
		// Requires the singleton to exist. Every achievement sees the event, because chained tiers
		// share event types and progress in parallel. With increment false, AMOUNT is treated as
		// an absolute value that only ever raises a counter.
		for (int i = 0; i < instance.achievements.Count; i++)
		{
			update |= instance.achievements[i].TriggerEvent(EVENT, TARGET_ID, AMOUNT,increment);
		}
	}

	///<summary>
	///Returns the achievement with the given id, or null.
	/// </summary>
	public Achievement GetAchievement(string ID)
	{
		// Linear search by exact id; returns null for an unknown id.
		foreach (var item in achievements)
		{
			if (item.id == ID)
				return item;
		}

		return null;
	}

    //Save
    public List<DriftwoodIsland.Data.AchievementInfo> Save()
    {
        // One entry per defined achievement, in definition order, holding the id, counter and
        // claimed flag.
        List<DriftwoodIsland.Data.AchievementInfo> savedAchievements = new List<DriftwoodIsland.Data.AchievementInfo>();
       foreach (Achievement achievement in achievements) {
            savedAchievements.Add(achievement.GetData());
        }

        return savedAchievements;
    }

    //Load
    public void Load(List<DriftwoodIsland.Data.AchievementInfo> list)
    {
        // A null list is treated as empty, so the legacy file is tried.
        if (list == null)
        {
            list = new List<DriftwoodIsland.Data.AchievementInfo>();
        }
        // An empty list means no saved entries in game data, so the old binary save is read and
        // its entries are appended to GameData.Achievements. They reach the loop below only if
        // list is that same list object.
        if (list.Count == 0) {
            LegacyLoad();
        }

        // Saved entries whose id matches no definition are skipped. Each match overwrites that
        // achievement's counter and claimed flag and raises its update event.
        foreach (var savedData in list) {
            Achievement achievement = GetAchievement(savedData.Id);
            if (achievement == null)
                continue;

            achievement.SetData(savedData);
        }
    }



    public void LegacyLoad()
    {
        AchievementsData data = null;
        Stream stream = null;
        try
        {
            // When no file exists, only a warning is logged and Delete still runs, removing any
            // leftover temp file.
            if (File.Exists(saveFile))
            {
                stream = File.Open(saveFile, FileMode.Open);
                BinaryFormatter bFormatter = new BinaryFormatter();
                // The binder restricts which types the formatter may create; any other type makes
                // Deserialize throw.
                bFormatter.Binder = new VersionDeserializationBinder();
                data = (AchievementsData)bFormatter.Deserialize(stream);

                stream.Close();

                // Only ids that match a definition are copied into game data.
                foreach (var savedData in data.data)
                {
                    Achievement achievement = GetAchievement(savedData.id);
                    if (achievement == null)
                        continue;

                    var loadedData = new DriftwoodIsland.Data.AchievementInfo() {
                        Id = savedData.id,
                        Counter = savedData.counter,
                        RewardClaimed = savedData.rewardClaimed
                    };
                    DriftwoodIsland.Data.Collection.GameData.Achievements.Add(loadedData);
                }
            }
            else
            {
                Debug.LogWarning("No Achievements SAVEFILE");

            }

            // Reached only when reading succeeds or the file is missing; an exception earlier
            // skips it, and the catch below ignores it, so the file remains and is tried again on
            // the next load with no saved entries.
            Delete();
        }
        catch (Exception)
        {

        }
    }

	///<summary>
	///Deletes achievement file.
	///</summary>
	public void Delete()
	{
		// Removes the temp copy and the main file, checking each first so a missing file is not an
		// error.
		if (File.Exists(saveFile + ".temp"))
		{
			File.Delete(saveFile + ".temp");
		}
		if (File.Exists(saveFile))
		{
			File.Delete(saveFile);
		}
	}
}
