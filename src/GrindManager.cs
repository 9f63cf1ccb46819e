/*
 * Runs a repeatable story chain at a location, made of three categories (bait, trap, net), each
 * finished by collecting a set of memory strings on the location. After each game state change, a
 * coroutine waits until game and cookbook data are loaded. It then polls once a second and creates
 * the unlock story at the target explore location when discovery of the unlock location reaches
 * the threshold. Handle picks the story to start from the location's memories: the intro, a
 * category drawn by weighted chance, the reward once all category memories exist, and a fixed
 * follow-up after that. Story ids join mainStoryId and part ids with underscores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using Data = DriftwoodIsland.Data;

public class GrindManager : MonoBehaviour
{
    #region [ Instance ]

    public static GrindManager instance;

    protected void Awake()
    {
        instance = this;
        // The order of partMemories must match categoryIds and categoryChance, since
        // RandomCategoryIndex returns one index used for all three lists.
        partMemories = new List<List<string>>();
        partMemories.Clear();
        partMemories.Add(baitMemories);
        partMemories.Add(trapMemories);
        partMemories.Add(netMemories);
    }

    #endregion

    #region [ Value ]

    [SerializeField] private Data.Explore unlockLocation;

    [Header("Unlock")]
    [SerializeField] string unlockId = "unlock";
    [SerializeField] float unlockPercent = 0.8f;
    /// <summary>
    /// These ids are used only when the serialized location fields are left empty.
    /// </summary>
    [SerializeField] string unlockLocationId = "explore_swamp";

    [SerializeField] private Data.Explore targetLocation;

    [SerializeField] string targetLocationId = "explore_tangle";

    #endregion

    #region [ Stories ]

    [Header("Stories")]
    public string mainStoryId = "story_grind";
    public string doneId = "done";

    public List<string> categoryIds = new List<string> { "bait", "trap", "net" };
    /// <summary>
    /// Relative weights for the categoryIds at the same index; their sum sets the draw range in
    /// RandomCategoryIndex.
    /// </summary>
    public List<int> categoryChance = new List<int> { 55, 30, 15 };

    public string rewardId = "reward";
    public string rewardItemId = "pirate_hat";

    public string introId = "intro";        

    #endregion

    #region [ Memory ]

    [Header("Memory")] 
    public string introMemory = "grind_intro_done";

    public string rewardMemory = "grind_reward_done";

    public List<string> baitMemories = new List<string> { "grind_seed_done", "grind_insect_done", "grind_berry1_done", "grind_berry2_done" };
    public List<string> trapMemories = new List<string> { "grind_sticks_done", "grind_stones1_done", "grind_stones2_done", "grind_bones_done" };
    public List<string> netMemories = new List<string> { "grind_vines1_done", "grind_vines2_done", "grind_web_done" };

    private List<List<string>> partMemories;

    #endregion

    #region [ Main ]

    void Start()
    {
        Game.OnGameChanged.AddListener(OnGameReady);
    }

    void OnGameReady(bool isReady)
    {
        // The coroutine is stopped and started by method name, so a later game change cancels the
        // earlier watcher before starting a fresh one.
        StopCoroutine(nameof(UnlockStory));
        StartCoroutine(nameof(UnlockStory));
    }

    bool CheckCondition()
    {
        return Game.Instance != null &&
            Game.IsReady &&
            !Game.IsSaving &&
            Loader.Instance != null &&
            Data.Collection.IsGameDataLoaded &&
            Data.Collection.IsCookBookLoaded &&
            !Data.Collection.DoUpgrade;
    }

    IEnumerator UnlockStory()
    {
        yield return new WaitUntil(CheckCondition);

        if (unlockLocation == null)
            unlockLocation = Data.Collection.GetObject<Data.Explore>(unlockLocationId);

        if (targetLocation == null)
            targetLocation = Data.Collection.GetObject<Data.Explore>(targetLocationId);

        // If either location does not resolve, this run creates no unlock story.
        if (targetLocation == null || unlockLocation == null)
            yield break;

        while (true)
        {
            // Once the target is unsealed, whether by this story or in another way, the watcher
            // stops.
            if (targetLocation.IsSealed() == false)
                yield break;

            if (unlockLocation.Discover.Amount.Progress() >= unlockPercent)
            {
                // With the defaults this creates story_grind_unlock at the target once discovery
                // of the unlock location reaches 0.8.
                StoryManager.CreateStory(string.Join("_", new string[] { mainStoryId, unlockId }), targetLocation);

                yield break;
            }

            yield return new WaitForSeconds(1);
            yield return null;
        }
    }

    public void Handle(Data.Location location, List<Data.Person> people)
    {
        // A location may have no memory list yet; one is created so the Contains checks below
        // work.
        if (location.Memory == null)
            location.Memory = new List<string>();

        // The order of checks matters: intro first, then the post-reward story, then the reward,
        // then a random category. With the defaults the ids are story_grind_intro,
        // story_grind_pirate_hat and story_grind_reward.
        if (location.Memory.Contains(introMemory) == false)
        {
            StoryManager.CreateStory(string.Join("_", new string[] { mainStoryId, introId }), location, people);
        }
        else if (location.Memory.Contains(rewardMemory) == true)
        {
            StoryManager.CreateStory(string.Join("_", new string[] { mainStoryId, rewardItemId }), location, people);
        }
        else
        {
            bool canReward = true;

            foreach (var part in partMemories)
            {
                foreach (var mem in part)
                {
                    // Requires every memory in all three categories, which is eleven with the
                    // defaults.
                    canReward &= location.Memory.Contains(mem);
                }
            }

            if (canReward == true)
            {
                StoryManager.CreateStory(string.Join("_", new string[] { mainStoryId, rewardId }), location, people);
            }
            else
            {
                var categoryIndex = RandomCategoryIndex();
                var categoryId = categoryIds[categoryIndex];

                var categoryMemories = partMemories[categoryIndex];

                bool hasMemories = true;
                categoryMemories.ForEach(x => hasMemories &= location.Memory.Contains(x));

                // A finished category can still be drawn; it then plays its done variant, for
                // example story_grind_trap_done instead of story_grind_trap.
                if (hasMemories == true)
                {
                    StoryManager.CreateStory(string.Join("_", new string[] { mainStoryId, categoryId, doneId }), location, people);
                }
                else
                {
                    StoryManager.CreateStory(string.Join("_", new string[] { mainStoryId, categoryId }), location, people);
                }
            }
        }
    }

    int RandomCategoryIndex()
    {
        int all = 0;

        categoryChance.ForEach(x => all += x);

        int current;

        // Random.Range with int bounds excludes the upper bound, so with weights 55, 30 and 15 the
        // draw is 0 to 99.
        current = UnityEngine.Random.Range(0, all);

        int chanceIndex;

        int x = 0;
        int y = 0;

        for (int i = 0; i < categoryChance.Count; i++)
        {
            chanceIndex = categoryChance[i];

            y = x;
            x += chanceIndex;

            // Both ends are inclusive and earlier categories are checked first, so a draw of 55
            // falls in index 0. With the defaults, index 0 covers 0–55, index 1 covers 56–85 and
            // index 2 covers 86–99.
            if (y <= current && current <= x)
            {
                return i;
            }
        }

        // Fallback for when the loop matches nothing, such as an empty categoryChance list.
        return 0;
    }
    #endregion
}
