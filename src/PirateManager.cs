/*
 * Runs a recurring, timed pirate visit on one explore. Settings JSON arrives from GlobalSettings.
 * WaitForGameLoad then waits for the game to load and, the first time, for an unlock explore to be
 * fully discovered. Load restores saved PirateData and wires four challenge objects to
 * HandleChallenge. A one-second Tick recomputes the visit state from minute-based timestamps in
 * CalulateState, toggles the explore's visibility and stories on transitions, and rebuilds the
 * challenge order through UpdateData once a new visit start has been reached. Work sent to the
 * pirate explore plays the story for the current stage, and completions advance challengeIndex
 * until the captain stage marks the visit rewarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DorneVo;
using TMPro;

/// <summary>
/// Inspector-serialized ids and switches shared by the whole event: which explores, stories and
/// builds to use, which builds to unlock, reward ids, and the pirate, pet and bet template lists
/// handed to the challenges.
/// </summary>
[Serializable]
public class PirateCommonSettings
{
    // Switch state
    [Header("Switch event state")]
    public bool forceSwitch;
    /// <summary>
    /// When a switch is on, HandleExploreWithDelay completes that stage at once instead of playing
    /// its story; Awake resets all of them to false, so only changes made after startup take
    /// effect.
    /// </summary>
    [Header("Switches")]
    public bool autoCompleteFight = false;
    public bool autoCompleteBet = false;
    public bool autoCompleteGrind = false;
    public bool autoCompleteCaptain = false;

    public int smallCost;
    public PirateStateType forcedType = PirateStateType.None;

    // Setup
    [Header("Setup")]
    public String unlockExploreId = "explore_bay";
    /// <summary>
    /// Id of the PirateExplore that hosts every visit; Load caches it and IsRealPirateExplore
    /// checks its type.
    /// </summary>
    public String pirateExploreId = "explore_pirates";
    /// <summary>
    /// Build passed as the second argument to every StoryManager.CreateStory call in this class.
    /// </summary>
    public String flagCollectionId = "build_flag_collection";

    // Stories
    [Header("Stories")]
    public String storyUnlockId = "story_pirates_first_intro";
    public String storyIntroId = "story_pirates_intro";
    public String storyOutroId = "story_pirates_event_ended";
    public String storyOfflineId = "story_pirates_went_offline";

    // Unlock list
    [Header("Unlock list")]
    public List<String> unlockList = new List<string>();

    // Reward settings
    [Header("Buildings and parts")]
    public List<String> pirateBuildingIds = new List<string>();
    public List<String> piratePartIds = new List<string>();

    // Pirate settings
    [Header("Pirates and pets")]
    public List<String> pirateIds = new List<String>();
    public List<String> petIds = new List<String>();

    // Bet template ids
    [Header("Bet template Ids")]
    public List<String> betTemplateIds = new List<String>();

    [Header("RushCosts")]
    public int bigCost = 50;
}

/// <summary>
/// Visit timing: the underscore fields are minutes, _start counted from Hourglass.EPOCH, _delay the
/// period between visit starts, _duration the length of the active window; the DateTime and
/// TimeSpan fields are rebuilt from them by CalulateState.
/// </summary>
[Serializable]
public class PirateVisitSettings {
    public double _timestamp;

    public double _start;
    public double _delay;
    public double _duration;

    /// <summary>
    /// Start is EPOCH plus _start, End is Start plus _duration, Return is Start plus _delay;
    /// CalulateState then shifts all three by whole delays so the cycle surrounds Current.
    /// </summary>
    public DateTime Start;
    public DateTime Current;
    public DateTime End;
    public DateTime Return;
    public TimeSpan Duration;
    public TimeSpan Delay;

    public override string ToString() {
        return string.Format("Visit - current: {5}, start: {0}, end: {1}, return: {2}, duration: {3}, delay: {4}", Start, End, Return, Duration, Delay, Current);
    }
}

/// <summary>
/// Singleton MonoBehaviour; Awake stores the last enabled one in instance.
/// </summary>
public class PirateManager : MonoBehaviour
{
    private const string PIRATE_TAG = "pirates";
    // -----------------------------------------------
    // LEVEL
    // -----------------------------------------------
    public static PirateManager instance;
    /// <summary>
    /// Invoked at the end of every Tick that gets past its guards, even when the state type did not
    /// change.
    /// </summary>
    public static PirateStateEvent onStateChange = new PirateStateEvent();

    [Header("Common Settings")]
    public PirateCommonSettings _commonSettings;
    private const float _tickWaitSeconds = 1;

    [Space]
    [SerializeField]
    private TextMeshProUGUI conditionText;

    /// <summary>
    /// Set only while the world is waiting to unlock pirates; UpdateDescription does nothing while
    /// it is null.
    /// </summary>
    private Explore _conditionExplore;

    [Space]

    // Data and settings
    [Header("Settings and data")]
    [SerializeField]
    private PirateSettings _settings;
    [SerializeField]
    private PirateData _data;
    private PirateState _state;

    private PirateExplore _pirateExplore;
    private Build _flagCollection;

    /// <summary>
    /// Coroutine handles are kept so OnGameChanged and WaitForGameLoad can stop them before
    /// starting new ones.
    /// </summary>
    private IEnumerator _waitForGameLoad;
    private IEnumerator _tick;
    private IEnumerator _updateTitle;
    /// <summary>
    /// Seconds between title data refreshes; Awake raises the initial 30 to 1800, that is 30
    /// minutes.
    /// </summary>
    private int updateTitleDataDelay = 30;

    // Bet
    [Header("Bet")]
    [SerializeField]
    public BetChallenge betChallenge;

    // Grind
    [Header("Grind")]
    [SerializeField]
    public GrindChallenge grindChallenge;

    // Fight
    [Header("Fight")]
    [SerializeField]
    public FightChallenge fightChallenge;

    // Story
    [Header("Story")]
    [SerializeField]
    public CaptainChallenge captainChallenge;

    /// <summary>
    /// Created once by Load; builds the per-stage and flag reward stories.
    /// </summary>
    private PirateRewardHandler reward;

    /// <summary>
    /// While false, Load reads the saved JSON and pushes saved state into the challenge objects;
    /// ForceReload clears it so the next Load does that again.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Set true only after WaitForGameLoad has loaded data and started the tick loops; each game
    /// change clears it.
    /// </summary>
    public bool isReady;
    #region Data and settings

    #region Events
    /// <summary>
    /// Re-renders the unlock condition text whenever the language changes.
    /// </summary>
    private void OnEnable() {
        Localization.OnUpdate.AddListener(UpdateDescription);
    }

    private void OnDisable() {
        Localization.OnUpdate.RemoveListener(UpdateDescription);
    }

    private void UpdateDescription() {
        if (_conditionExplore == null) return;
        // The localized format string receives the unlock explore's title as its first argument.
        conditionText.text = string.Format(Localization.Get(644), _conditionExplore.DescriptionInfo.Title);
    }

    /// <summary>
    /// Runs a Tick first so callers see the state for the current time rather than the one from the
    /// last tick.
    /// </summary>
    public static PirateState GetState() {
        if (instance != null) {
            instance.Tick();
        }

        return instance._state;
    }

    public static PirateExplore GetExplore() {
        if (instance == null) return null;

        return instance._pirateExplore;
    }

    #endregion

    /// <summary>
    /// A value of -1 marks no override; OverrideNextEvent does nothing while both delay and
    /// duration are negative.
    /// </summary>
    private double overrideDelay = -1;
    private double overrideDuration = -1;
    private double overrideProgress = -1;
    private void Awake() {
        instance = this;

        _commonSettings.autoCompleteBet = false;
        _commonSettings.autoCompleteCaptain = false;
        _commonSettings.autoCompleteFight = false;
        _commonSettings.autoCompleteGrind = false;
        _commonSettings.forceSwitch = false;

        updateTitleDataDelay = 1800;
    }

    /// <summary>
    /// Work on any explore reaches OnHandleWork, which keeps only work on the pirate explore.
    /// </summary>
    private void Start()
    {
        GlobalSettings.OnUpdate.AddListener(UpdateSettings);

        Game.OnGameChanged.AddListener(OnGameChanged);

        LocationManager<Explore>.OnBeforeWork.AddListener(OnHandleWork);
    }

    /// <summary>
    /// Each game change stops every running coroutine of this manager and waits for the new game to
    /// load; settings are refreshed after the wait starts, which is harmless because the wait first
    /// checks for settings on a later frame.
    /// </summary>
    private void OnGameChanged(bool ready) {
        isReady = false;

        if (_tick != null) {
            StopCoroutine(_tick);
            _tick = null;
        }

        if (_updateTitle != null) {
            StopCoroutine(_updateTitle);
            _updateTitle = null;
        }

        if (_waitForGameLoad != null) {
            StopCoroutine(_waitForGameLoad);
            _waitForGameLoad = null;
        }

        if (_handleWorkDelay != null) {
            StopCoroutine(_handleWorkDelay);
            _handleWorkDelay = null;
        }

        StartCoroutine(_waitForGameLoad = WaitForGameLoad());

        UpdateSettings();
    }

    public void ForceReload() {
        isInitialized = false;
    }

    private bool CheckSettings() {
        return _settings != null;
    }

    /// <summary>
    /// An empty string keeps the previous settings, and a JSON parse failure is logged and also
    /// keeps them.
    /// </summary>
    private void UpdateSettings() {
        string settingsJson = GlobalSettings.GetString("pirateSettings");

        if (String.IsNullOrEmpty(settingsJson)) return;

        try {
            _settings = JsonUtility.FromJson<PirateSettings>(settingsJson);
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Used both to gate loading and as a Tick guard, so ticks pause while the game saves, loads
    /// data or upgrades.
    /// </summary>
    private bool CheckCondition() {
        return Game.Instance != null && Game.IsReady && !Game.IsSaving && Loader.Instance != null && Collection.IsGameDataLoaded && Collection.IsCookBookLoaded && !Collection.DoUpgrade && Hourglass.IsChecked;
    }

    /// <summary>
    /// True only once the configured explore exists and its Type is ExploreType.Pirates.
    /// </summary>
    private bool IsRealPirateExplore() {
        PirateExplore pirateExplore = Collection.GetObject<PirateExplore>(_commonSettings.pirateExploreId);

        if (pirateExplore == null) return false;

        if (pirateExplore != null && pirateExplore.Type == ExploreType.Pirates && pirateExplore != null) {
            return true;
        }

        return false;
    }

    private bool CheckToActivate() {
        return Hourglass.IsEnforced && _conditionExplore.Discover.Amount.IsFull();
    }

    /// <summary>
    /// Waits for settings and a loaded game. For a world without pirates it shows the unlock
    /// condition, waits for the unlock explore and the pirate explore, then sets UsePirates so this
    /// unlock path and its story run only once per world. Afterwards it registers the interrupt
    /// check, loads data and starts the tick and title loops.
    /// </summary>
    private IEnumerator WaitForGameLoad() {
        yield return new UnityEngine.WaitUntil(CheckSettings);

        yield return new UnityEngine.WaitUntil(CheckCondition);

        _flagCollection = Collection.GetObject<Build>(_commonSettings.flagCollectionId);

        if (!Collection.World.UsePirates) {
            _conditionExplore = Collection.GetObject<Explore>(_commonSettings.unlockExploreId);

            if (!conditionText.gameObject.activeSelf) {
                conditionText.gameObject.SetActive(true);
                conditionText.text = string.Format(Localization.Get(644), _conditionExplore.DescriptionInfo.Title);
            }

            yield return new UnityEngine.WaitUntil(CheckToActivate);

            yield return new UnityEngine.WaitUntil(IsRealPirateExplore);

            Collection.World.UsePirates = true;

            StoryManager.CreateStory(_commonSettings.storyUnlockId, _flagCollection, null, 0, true);

            AnalyticsManager.PiratesStart();

            if (conditionText.gameObject.activeSelf) {
                conditionText.gameObject.SetActive(false);
            }
        }

        else if (conditionText.gameObject.activeSelf) {
            conditionText.gameObject.SetActive(false);
        }

        // Stops any earlier loops first so two tick loops never run side by side.
        if (_tick != null) {
            StopCoroutine(_tick);
            _tick = null;
        }

        if (_updateTitle != null) {
            StopCoroutine(_updateTitle);
            _updateTitle = null;
        }

        // Lets StoryManager ask CheckInterupt whether a running pirate story should be cut off.
        StoryManager.AddInteruptable(CheckInterupt);

        Load();

        StartCoroutine(_tick = TickWait());
        StartCoroutine(_updateTitle = UpdateTitleData());

        isReady = true;
    }

    /// <summary>
    /// Ticks immediately, then once every _tickWaitSeconds.
    /// </summary>
    private IEnumerator TickWait() {
        var waitSeconds = new WaitForSeconds(_tickWaitSeconds);

        while (true) {
            Tick();

            yield return waitSeconds;
        }
    }

    /// <summary>
    /// Builds a fresh visit. The fight, grind and bet objects are recreated, while captain progress
    /// carries over. data.timestamp is set to the settings start, so TryToUpgradeData skips the
    /// rebuild until the start changes again. The bet step and the story check read the _data
    /// field, which is the object both callers pass in.
    /// </summary>
    private void UpdateData(PirateData data, PirateSettings settings, PirateCommonSettings common) {
        if (data == null) return;
        if (settings == null) return;
        if (common == null) return;

        if (captainChallenge != null) {
            captainChallenge.Destroy();
        }

        if (grindChallenge != null) {
            grindChallenge.Destroy();
        }

        if (fightChallenge != null) {
            fightChallenge.Destroy();
        }

        if (betChallenge != null) {
            betChallenge.Destroy();
        }

        data.timestamp = settings.Visit._start;

        data.challenges = new List<ChallengeType>();

        List<ChallengeType> rawTemplates = new List<ChallengeType> { ChallengeType.FIGHT, ChallengeType.GRIND, ChallengeType.BET };

        // Sorting by a random bool key puts false keys first and keeps list order within each
        // group; for example keys true, false, true give GRIND, FIGHT, BET. The captain stage is
        // then always appended last.
        data.challenges = rawTemplates.OrderBy((x) => { return UnityEngine.Random.value > 0.5f; }).ToList();

        data.challenges.Add(ChallengeType.CAPTAIN);

        // Round-trips the captain through Load and Save so data.captain holds its current state.
        captainChallenge.Load(data.captain);
        data.captain = captainChallenge.Save();

        // Each challenge is told its own position in the shuffled list.
        fightChallenge.Create(data.challenges.IndexOf(ChallengeType.FIGHT), common.pirateIds, common.petIds);
        data.fight = fightChallenge.Save();

        grindChallenge.Create(data.challenges.IndexOf(ChallengeType.GRIND), settings.NumOfTries);
        data.grind = grindChallenge.Save();

        betChallenge.Create(_data.challenges.IndexOf(ChallengeType.BET), common.betTemplateIds);
        data.bet = betChallenge.Save();

        // For an unrewarded visit, previousStory is set equal to currentStory unless the current
        // id is "captain_1_3". HandleExploreWithDelay later reads equal ids as a failed captain
        // stage and plays the fail story.
        if (!_data.isRewarded) {
            if (_data.captain.currentStory != "captain_1_3") {
                _data.captain.previousStory = _data.captain.currentStory;
            }
        }

        // The intro plays again on the new visit, and stages restart from the first one.
        data.seenIntro = false;
        data.challengeIndex = 0;

        Game.Instance.ScheduleAutoSave();

    }

    /// <summary>
    /// Loads the given captain state and marks the visit finished and rewarded, then persists it.
    /// </summary>
    public void ForceCaptainData(CaptainPartData data) {
        captainChallenge.Load(data);
        _data.isRewarded = true;
        _data.isCompleted = true;

        Save();
    }

    /// <summary>
    /// flags holds one counter per entry in Settings.Rewards.Flags, matched by position.
    /// </summary>
    public void ForceFlagReward(string flagId) {
        int index = _state.Settings.Rewards.Flags.IndexOf(flagId);
        _state.Data.flags[index]++;
        Save();
    }


    #region Data
    /// <summary>
    /// Resolves the explore, unlocks it and the listed builds, lazily creates the challenges and
    /// reward handler, then restores data and pads the flag counters.
    /// </summary>
    private void Load() {
        // Load the explore
        if (_pirateExplore == null) {
            _pirateExplore = Collection.GetObject<PirateExplore>(_commonSettings.pirateExploreId);
        }

        if (_pirateExplore != null && _pirateExplore.IsLocked()) {
            _pirateExplore.Unlock();
        }

        foreach (String id in _commonSettings.unlockList) {
            Build build = Collection.GetObject<Build>(id);

            if (build != null && build.IsLocked()) {
                build.Unlock();
            }
        }

        // Challenges are created once per manager, each reporting completion to HandleChallenge.
        if (captainChallenge == null) {
            captainChallenge = new CaptainChallenge(_pirateExplore);
            captainChallenge.onComplete.AddListener(HandleChallenge);
        }

        if (grindChallenge == null) {
            grindChallenge = new GrindChallenge(_pirateExplore);
            grindChallenge.onComplete.AddListener(HandleChallenge);
        }

        if (fightChallenge == null) {
            fightChallenge = new FightChallenge(_pirateExplore);
            fightChallenge.onComplete.AddListener(HandleChallenge);
        }

        if (betChallenge == null) {
            betChallenge = new BetChallenge(_pirateExplore);
            betChallenge.onComplete.AddListener(HandleChallenge);
        }

        if (reward == null) {
            reward = new PirateRewardHandler();
            reward.rewardBuildings = _commonSettings.pirateBuildingIds;
            reward.rewardParts = _commonSettings.piratePartIds;
        }

        string json = null;

        // Only an uninitialized load reads the saved string. If none exists, _data keeps its
        // current value. If parsing fails, a new visit is built from scratch.
        if (!isInitialized && Collection.TryGetString(PIRATE_TAG, out json)) {
            try {
                _data = JsonUtility.FromJson<PirateData>(json);

            } catch {
                _data = new PirateData();
                //Update
                UpdateData(_data, _settings, _commonSettings);
                _data.isCompleted = false;
            }
        }

        // May rebuild the visit if the settings now name a later start that has already been
        // reached.
        TryToUpgradeData();


        if (_data.flags == null) {
            _data.flags = new List<int>();
        }

        // Pads with zeros so every settings flag has a counter; for example three flags and a
        // saved list [2] become [2, 0, 0], and a longer list is left as is.
        while (_data.flags != null && _data.flags.Count < _settings.Rewards.Flags.Count) {
            _data.flags.Add(0);
        }

        // Pushes saved state into the challenge objects only on the first load or after
        // ForceReload.
        if (!isInitialized) {
            if (captainChallenge != null) {
                captainChallenge.Load(_data.captain);
            }

            if (grindChallenge != null) {
                grindChallenge.Load(_data.grind);
            }

            if (fightChallenge != null) {
                fightChallenge.Load(_data.fight);
            }

            if (betChallenge != null) {
                betChallenge.Load(_data.bet);
            }
        }

        isInitialized = true;

        Game.Instance.Refresh();
    }

    /// <summary>
    /// Sets how long work on the pirate explore takes, only while Active and not saving.
    /// </summary>
    public void HandleDuration() {

        if (_state.Type != PirateStateType.Active) return;
        if (_data == null) return;
        if (_pirateExplore == null) return;

        if (Game.IsSaving) return;

        // If the previous captain story is empty or differs from the current one and the intro was
        // seen, the captain stage takes 1 h 50 min, other stages take 15 s, and a rewarded visit
        // keeps its duration. Every other case gets 15 s.
        if (string.IsNullOrEmpty(_data.captain.previousStory) || !string.IsNullOrEmpty(_data.captain.previousStory) && _data.captain.previousStory != _data.captain.currentStory) {
            if (_data.seenIntro) {
                if (_data.challenges.Count > 0 && !_data.isRewarded) {
                    ChallengeType type = _data.challenges[_data.challengeIndex];

                    if (type == ChallengeType.CAPTAIN) {
                        _pirateExplore.Discover.Duration = _pirateExplore.Duration = new Duration { Hours = 1, Minutes = 50 };
                    }

                    else {
                        _pirateExplore.Discover.Duration = _pirateExplore.Duration = new Duration { Seconds = 15 };
                    }
                }

                return;
            }
        }

        _pirateExplore.Discover.Duration = _pirateExplore.Duration = new Duration { Seconds = 15 };
    }

    /// <summary>
    /// Every updateTitleDataDelay seconds, asks the PlayFab connection, if one exists, to refresh
    /// title data.
    /// </summary>
    private IEnumerator UpdateTitleData() {
        while (true) {
            yield return new WaitForSeconds(updateTitleDataDelay);
            PlayfabConnection connection = SocialManager.GetConnection<PlayfabConnection>();

            if (connection != null) {
                connection.UpdateTitleData();
            }
        }
    }

    /// <summary>
    /// Saves when the application goes to the background.
    /// </summary>
    private void OnApplicationPause(bool pause) {
        if (pause) {
            Save();
        }
    }

    /// <summary>
    /// Skipped until the explore is unlocked and settings and data exist. Pulls each challenge's
    /// state into _data, then writes the JSON only if it parses back without error.
    /// </summary>
    public void Save() {
        if (_pirateExplore == null) return;
        if (_pirateExplore.IsLocked()) return;

        if (_settings == null) return;
        if (_data == null) return;

        if (grindChallenge != null) {
            _data.grind = grindChallenge.Save();
        }

        if (betChallenge != null) {
            _data.bet = betChallenge.Save();
        }

        if (captainChallenge != null) {
            _data.captain = captainChallenge.Save();
        }

        if (fightChallenge != null) {
            _data.fight = fightChallenge.Save();
        }

        string json = JsonUtility.ToJson(_data);
        PirateData result = null;

        try {
            result = JsonUtility.FromJson<PirateData>(json);
        }

        catch (Exception) {
            result = null;
        }

        if (result == null) return;

        Collection.TrySetString(PIRATE_TAG, json);
    }

    #endregion

    private IEnumerator _handleWorkDelay;

    /// <summary>
    /// A newer work event on the pirate explore cancels a pending one, so only the latest is
    /// handled.
    /// </summary>
    private void OnHandleWork(Explore location, List<Person> people) {
        if (location == null) return;
        if (people == null) return;

        // Only interested in pirate explore event
        if (location != _pirateExplore) return;

        if (_handleWorkDelay != null) {
            StopCoroutine(_handleWorkDelay);
            _handleWorkDelay = null;
        }

        StartCoroutine(_handleWorkDelay = HandleExploreWithDelay(location, people));

    }

    /// <summary>
    /// Ready means loading finished and a Tick has moved the state past Init.
    /// </summary>
    private bool IsReady() {
        return this.isReady && _state.Type != PirateStateType.Init;
    }

    /// <summary>
    /// Runs once per work event after the manager is ready and only during an Active visit. It
    /// plays the intro the first time, then handles captain aftermath, then dispatches to the
    /// current stage's story.
    /// </summary>
    private IEnumerator HandleExploreWithDelay(Explore location, List<Person> people) {
        yield return new WaitUntil(IsReady);

        if (_state.Type != PirateStateType.Active) {
            yield break;
        }

        if (!_data.seenIntro) {
            StoryManager.CreateStory(_commonSettings.storyIntroId, _flagCollection, null, -1f, true);

            _data.seenIntro = true;
            // Waits one frame after queuing the intro before the stage story is triggered.
            yield return null;
        }

        if (!string.IsNullOrEmpty(_data.captain.previousStory)) {
            // A rewarded visit whose captain story moved on plays the captain story plus a
            // generated flag reward story, then clears isRewarded and restarts at stage 0.
            if (_data.isRewarded && _data.captain.previousStory != _data.captain.currentStory) {
                captainChallenge.TriggerStory(location, people);

                StoryRewardItem rewardStory = reward.GenerateFlag();
                reward.CreateRewardStory(rewardStory, location, people);

                _data.isRewarded = false;
                _data.challengeIndex = 0;
                _data.captain = captainChallenge.Save();
                yield break;
            }

            else if (!_data.isRewarded && _data.captain.previousStory == _data.captain.currentStory) {
                // An unrewarded visit with unchanged captain story plays the fail story and stops
                // there.
                captainChallenge.TriggerFailStory(location, people);
                _data.captain = captainChallenge.Save();
                yield break;
            }
        }

        ChallengeType stage = _data.challenges[_data.challengeIndex];

        switch (stage) {
            case ChallengeType.BET:
                if (_commonSettings.autoCompleteBet) {
                    HandleChallenge(stage, true);
                }

                else {
                    betChallenge.TriggerStory(location, people);
                }

                break;

            case ChallengeType.FIGHT:
                if (_commonSettings.autoCompleteFight) {
                    HandleChallenge(stage, true);
                }

                else {
                    fightChallenge.TriggerStory(location, people);
                }

                break;

            case ChallengeType.GRIND:
                if (_commonSettings.autoCompleteGrind) {
                    HandleChallenge(stage, true);
                }

                else {
                    grindChallenge.TriggerStory(location, people);
                }

                break;

            case ChallengeType.CAPTAIN:
                if (_commonSettings.autoCompleteCaptain) {
                    HandleChallenge(stage, true);
                }

                else {
                    captainChallenge.TriggerStory(location, people);
                }

                break;
        }


    }

    /// <summary>
    /// Ignores results after the visit is rewarded and results for any stage other than the current
    /// one. A failure only ticks and schedules a save.
    /// </summary>
    private void HandleChallenge(ChallengeType type, bool isCompleted) {
        if (_data.isRewarded) return;
        if (_data.challenges[_data.challengeIndex] != type) return;

        if (isCompleted) {
            reward.CreateRewardStory(_data.challengeIndex, _pirateExplore, null);
            _data.challengeIndex++;

            // Example with [GRIND, FIGHT, BET, CAPTAIN]: completing CAPTAIN at index 3 makes the
            // index 4, which is at least the count of 4, so the visit is marked completed and
            // rewarded and the index returns to 3.
            if (_data.challenges != null && _data.challengeIndex >= _data.challenges.Count) {
                _data.isCompleted = true;
                _data.isRewarded = true;
                _data.challengeIndex = _data.challenges.IndexOf(ChallengeType.CAPTAIN);
            }
        }

        Tick();

        Game.Instance.ScheduleAutoSave();
    }

    /// <summary>
    /// Rebuilds the visit when the settings start differs from the stored timestamp by more than
    /// 0.0001 minutes and now is at or past stored timestamp plus delay. For example, timestamp
    /// 1000 and delay 600 rebuild once ProjectedNow reaches EPOCH plus 1600 minutes. Nothing
    /// happens while the state is None.
    /// </summary>
    private void TryToUpgradeData () {
        if (_data == null) return;
        if (_settings == null) return;
        if (_commonSettings == null) return;

        if (_state.Type == PirateStateType.None) return;

        if (_data != null && _settings != null && _commonSettings != null)
        {
            if (Math.Abs(_settings.Visit._start - _data.timestamp) > 0.0001)
            {
                // Update the data
                DateTime current = Hourglass.ProjectedNow;
                DateTime visitDateTime = Hourglass.EPOCH.AddMinutes(_data.timestamp + _settings.Visit._delay);

                if (current >= visitDateTime)
                {
                    UpdateData(_data, _settings, _commonSettings);
                    _data.isCompleted = false;
                }
            }
        }
    }

    /// <summary>
    /// Guarded so nothing runs before the explore is unlocked and the game is loaded; recomputes
    /// the state and acts only on a change of type.
    /// </summary>
    private void Tick() {
        if (_pirateExplore == null) return;
        if (_pirateExplore.IsLocked()) return;
        if (!CheckCondition()) return;

        TryToUpgradeData();

        PirateStateType oldType = _state.Type;

        _state = CalulateState(_data, _settings, _commonSettings);

        if (_state.Type != oldType) {
            // None hides the explore, cancels its work and refreshes fog; dropping there from
            // Active plays the offline story.
            if (_state.Type == PirateStateType.None) {
                Work.Cancel(_pirateExplore);
                _pirateExplore.Blacklist(true);
                Game.ExploreView.UpdateFogOfWar();
                Game.ExploreView.Refresh();

                if (oldType == PirateStateType.Active) {
                    // Pirate transition to none is not expected if the game not restart or something go wrong

                    StoryManager.CreateStory(_commonSettings.storyOfflineId, _flagCollection, null, 10000, true);
                }
            }

            // Waiting hides the explore and cancels work; an unrewarded visit that just left
            // Active shows the outro once, guarded by seenOutro.
            if (_state.Type == PirateStateType.Waiting) {
                _pirateExplore.IsNew = false;

                _pirateExplore.Blacklist(true);
                Work.Cancel(_pirateExplore);

                Game.ExploreView.Refresh();

                if (_data.isRewarded == false) {
                    if (_data.seenOutro == false && oldType == PirateStateType.Active) {
                        _data.seenOutro = true;

                        StoryManager.CreateStory(_commonSettings.storyOutroId, _flagCollection, null, 100, true);
                        Game.Instance.ScheduleAutoSave();
                    }
                }
            }

            if (_state.Type == PirateStateType.Active) {
                if (_pirateExplore != null) {
                    _pirateExplore.IsNew = true;
                    Game.ExploreView.Refresh();
                }

                // Grind progress resumes only when a visit becomes Active straight from None.
                if (_data != null && _data.challenges != null && _data.challenges[_data.challengeIndex] == ChallengeType.GRIND && oldType == PirateStateType.None) {
                    grindChallenge.Continue();
                }

                _data.seenOutro = false;

                if (_pirateExplore.IsBlacklisted()) {
                    _pirateExplore.Blacklist(false);
                    Game.ExploreView.UpdateFogOfWar();
                    Game.ExploreView.Refresh();
                }

            }

        }

        // Duration is refreshed and the state broadcast on every tick, not just on transitions.
        HandleDuration();

        onStateChange.Invoke(_state);
    }
    #endregion

    /// <summary>
    /// Writes the derived Visit times into the settings object, not just the returned copy. Example
    /// in minutes: _start 0, _delay 600, _duration 120, now 1500 starts at 0/120/600 and shifts
    /// forward twice to 1200/1320/1800. Now is past End but before Return, so the result is
    /// Waiting; at 1250 it would be Active unless completed.
    /// </summary>
    public PirateState CalulateState (PirateData data, PirateSettings settings, PirateCommonSettings common) {
        PirateState copy = new PirateState();
        copy.Data = data;
        copy.Settings = settings;

        if (copy.Data != null) {
            settings.Visit.Current = Hourglass.ProjectedNow;
        }

        // Without enforced time the state is always None.
        if (!Hourglass.IsEnforced) {
            copy.Type = PirateStateType.None;
            return copy;
        }

        settings.Visit.Delay = TimeSpan.FromMinutes(settings.Visit._delay);
        settings.Visit.Duration = TimeSpan.FromMinutes(settings.Visit._duration);
        settings.Visit.Start = Hourglass.EPOCH.AddMinutes(settings.Visit._start);
        settings.Visit.End = Hourglass.EPOCH.AddMinutes(settings.Visit._start + settings.Visit._duration);
        settings.Visit.Return = Hourglass.EPOCH.AddMinutes(settings.Visit._start + settings.Visit._delay);

        // From pass to future
        if (settings.Visit.Start > settings.Visit.Current && settings.Visit.Return > settings.Visit.Current) {
            // A cycle lying wholly in the future is stepped back by whole delays until Start or
            // Return is no longer after Current.
            while (settings.Visit.Start > settings.Visit.Current && settings.Visit.Return > settings.Visit.Current) {
                settings.Visit.Start = settings.Visit.Start.Subtract(settings.Visit.Delay);
                settings.Visit.End = settings.Visit.End.Subtract(settings.Visit.Delay);
                settings.Visit.Return = settings.Visit.Return.Subtract(settings.Visit.Delay);
            }
        }

        // From future to past
        else if (settings.Visit.Current > settings.Visit.Start && settings.Visit.Current > settings.Visit.Return) {
            while (settings.Visit.Current > settings.Visit.Start && settings.Visit.Current > settings.Visit.Return) {
                settings.Visit.Start = settings.Visit.Start.Add(settings.Visit.Delay);
                settings.Visit.End = settings.Visit.End.Add(settings.Visit.Delay);
                settings.Visit.Return = settings.Visit.Return.Add(settings.Visit.Delay);
            }
        }

        // Can't be forced to event because player can still waste this chance
        if (settings.Visit.Start < settings.Visit.Current && settings.Visit.Current < settings.Visit.End && !_data.isCompleted) {
            copy.Type = PirateStateType.Active;
        }

        else if (settings.Visit.End < settings.Visit.Current && settings.Visit.Current < settings.Visit.Return) {
            copy.Type = PirateStateType.Waiting;
        }

        else {
            copy.Type = PirateStateType.Waiting;
        }

        return copy;
    }

    /// <summary>
    /// Interrupts a story flagged as interruptable at a PirateExplore while the visit is None or
    /// Waiting.
    /// </summary>
    private bool CheckInterupt(StoryBook book) {
        if (!book.HasInteruptable) return false;

        PirateState state = PirateManager.GetState();

        if (state.Data != null && book.Location != null && book.Location is PirateExplore) {
            if (state.Type == PirateStateType.None || state.Type == PirateStateType.Waiting) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Places now progress times the delay into the cycle. For example, delay 600, duration 120 and
    /// progress 0.1 give _start = now - 60, which is Active. A negative delay keeps the current
    /// one, and both negative change nothing.
    /// </summary>
    public void OverrideEvent(double delay = -1, double duration = -1, double progress = -1) {
        if (delay < 0 && duration < 0) {
            return;
        }

        if (delay < 0) {
            delay = _settings.Visit._delay;
        }

        overrideDelay = delay;
        overrideDuration = duration;
        overrideProgress = progress;

        // SET CURRENT TIME
        double current = Hourglass.ProjectedNow.Subtract(Hourglass.EPOCH).TotalMinutes;

        _settings.Visit._start = current - (delay * progress);
        _settings.Visit._delay = delay;
        _settings.Visit._duration = duration;
    }

    /// <summary>
    /// Starts the next visit overrideDelay minutes from now using the values stored by
    /// OverrideEvent.
    /// </summary>
    public void OverrideNextEvent() {
        if (overrideDelay < 0 && overrideDuration < 0) {
            return;
        }

        // SET CURRENT TIME
        double current = Hourglass.ProjectedNow.Subtract(Hourglass.EPOCH).TotalMinutes;

        _settings.Visit._start = current + overrideDelay;
        _settings.Visit._delay = overrideDelay;
        _settings.Visit._duration = overrideDuration;
    }
}
