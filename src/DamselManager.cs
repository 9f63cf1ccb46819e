/*
 * Runs a timed, repeating island event. Once the game and time source report ready, the manager
 * waits for a tease explore to be half discovered, then for an unlock explore to be fully
 * discovered. From then on, a one-second tick turns the seconds elapsed since a stored start time
 * into Active, Waiting or Reset states. Progress lives in a DamselData record stored as JSON under
 * a collection key, and settings come from global settings with a locally cached copy. State
 * changes go out through static events, and stage numbers raised on one of them are written back
 * into saved progress. DamselTimer shows the time left in the current state on a live event
 * banner.
 */
using UnityEngine;
using System.Collections;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.Events;
using System.Collections.Generic;
using System;




/// <summary>
/// Ids of the explores, stories, quarry explores and reward persons that the manager looks up
/// through the collection.
/// </summary>
[System.Serializable]
public class DamselCommonSettings
{
    [Header("Switch event state")]
    public bool forceSwitch;
    public DamselStateType forcedType = DamselStateType.None;

    [Header("Setup")]
    public string teaseExploreid = "explore_waterfall";
    public string unlockExploreId = "explore_valley";
    public string damselExploreId = "explore_damsel";

    [Header("Stories")]
    public string storyTeaseId = "story_damsel_tease";
    public string storyIntroId = "story_damsel_intro";
    public string storyRepeatId = "story_damsel_intro_retry";
    public string storyEndedId = "story_damsel_fail";
    public string storyOfflineId = "story_damsel_offline";

    /// <summary>
    /// Quarry explores that Load unlocks and that are hidden or shown together with the damsel
    /// explore; ResetData also clears damsel stories from each of them.
    /// </summary>
    [Header("Unlock list")]
    public List<string> unlockList = new List<string>
	{
		"explore_marble_short",
		"explore_marble_manual",
		"explore_marble_long"
	};

    /// <summary>
    /// If any of these persons is unlocked, CheckRewards marks the event completed.
    /// </summary>
    [Header("Reward list")]
    public List<string> rewardList = new List<string>
	{
		"person_damsel_witch",
		"person_damsel_princess"
	};
    public string rewardStoryId = "story_damsel_win";
}

/// <summary>
/// Timing for one visit, in seconds counted from the stored start time.
/// </summary>
[System.Serializable]
public class DamselVisitSettings
{
    /// <summary>
    /// Rebuilt from _delay and _duration inside CalculateState on every call, so they follow
    /// whatever settings were last loaded.
    /// </summary>
    public TimeSpan Duration;
    public TimeSpan Delay;

    /// <summary>
    /// 604800 seconds is seven days, the whole cycle after which the state becomes Reset. 432000
    /// seconds is five days, the Active window at the start of that cycle, so by default the
    /// Waiting gap is two days.
    /// </summary>
    public double _delay = 604800d;
    public double _duration = 432000d;
}

[System.Serializable]
public class DamselSettings
{
    public DamselVisitSettings Visit = new DamselVisitSettings();
    public override string ToString()
    {
        return String.Format("[DamselSettings] - {0}", Visit);
    }
}

public class DamselManager : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Collection key holding the progress record as JSON; Save writes it only while Hourglass is
    /// enforced.
    /// </summary>
    private const string DAMSEL_TAG = "damselEvent";
    /// <summary>
    /// Collection key for the last saved settings JSON, which UpdateSettings reads before falling
    /// back to global settings.
    /// </summary>
    private const string SETTINGS_LOCAL = "localDamselSettings";

    #endregion

    #region references


    #region singleton

    /// <summary>
    /// Set in Awake, so static callers reach the last instance to wake.
    /// </summary>
    public static DamselManager instance;

    void Awake()
    {
        instance = this;
    }

    #endregion


    [Header("Common Settings")]
    public DamselCommonSettings _commonSettings;

    [Header("Settings and data")]
    [SerializeField]
    private DamselSettings _settings;

    [SerializeField]
    private DamselData _data;
    #endregion
    #region private variabls

    /// <summary>
    /// Current computed state. Tick replaces it each second with a fresh result of CalculateState,
    /// and the load methods fill in missing Common, Data and Settings before broadcasting it.
    /// </summary>
    private DamselState _state;

    /// <summary>
    /// The event's own explore: blacklisted on None and Waiting, and unblacklisted on Active.
    /// </summary>
    public Explore _explore;
    private Explore _conditionExplore;
    private Explore _teaseExplore;
    private List<Explore> quarryExplores;
    [SerializeField]
    private GameObject DamselIsland;
    [HideInInspector]
    public DamselIsleView IsleView;

    /// <summary>
    /// Set only at the end of WaitForGameLoad, once the tick coroutine is running, and cleared on
    /// each game change.
    /// </summary>
    public bool isReady;

    [SerializeField]
    private bool up;
    [SerializeField]
    private bool down;
    [SerializeField]
    private bool reset;
    [SerializeField]
    private bool showQuarries;


    #endregion
    /// <summary>
    /// Settings reload whenever global settings update, the whole load flow restarts when the game
    /// changes, and every stage broadcast passes through CheckEnd.
    /// </summary>
    void Start()
    {
        GlobalSettings.OnUpdate.AddListener(() => { UpdateSettings(); });
        Game.OnGameChanged.AddListener(OnGameChanged);

        onStageChange.AddListener(CheckEnd);
    }

    /// <summary>
    /// Last settings parsed from the local cache key.
    /// </summary>
    private DamselSettings savedSettings;
    #region Access Methods

    /// <summary>
    /// startTime counts seconds from Hourglass.EPOCH.
    /// </summary>
    public DateTime GetStart()
    {
        return Hourglass.EPOCH + TimeSpan.FromSeconds(_data.startTime);

    }

    public DamselStateType GetCurrentState()
    {
        return _state.Type;
    }

    private int slotId;
    public void AddSlotID(int id)
    {
        slotId = id;
    }

    public int GetSlotID()
    {
        return slotId;
    }

    /// <summary>
    /// Returns false while no data is loaded; the accessors below read _data without this check.
    /// </summary>
    public bool HasStarted()
    {
        if (_data == null)
            return false;
        return _data.isStarted;
    }

    public bool IsCompleted()
    {
        return _data.isCompleted;
    }

    public bool IsTeased()
    {
        return _data.isTeased;
    }

    public bool ShownCastle()
    {

        return _data.isShownCastle;
    }
    #endregion

    /// <summary>
    /// Unhides the quarry explores and persists the flag, which Tick also consults when the state
    /// becomes Active.
    /// </summary>
    public void ShowQuarry()
    {
        _data.isShownQuarries = true;
        BlacklistExplores(false);
        Save();
    }

    public void CastleWasShown()
    {
        _data.isShownCastle = true;

        Save();
    }

    /// <summary>
    /// Stage 9 or higher marks the event completed, stages 2 through 8 are stored as currentStage,
    /// and stages 0 and 1 leave the data unchanged.
    /// </summary>
    private void CheckEnd(int stage)
    {
        if (stage > 8)
        {
            _data.isCompleted = true;
            Save();
        }
        else if (stage > 1 && _data != null)
        {
            _data.currentStage = stage;
            Save();
        }
    }

    #region Data/Settings Methods

    /// <summary>
    /// With forceUpdate, the value under the global key wins, and a parse failure leaves default
    /// settings. Otherwise the cached local copy is used when it parses, and the method calls
    /// itself with forceUpdate only when no cached copy is available.
    /// </summary>
    private void UpdateSettings(bool forceUpdate = false)
    {

        if (forceUpdate)
        {
            string value = GlobalSettings.GetString("damselEventSettings");

            try
            {
                _settings = JsonUtility.FromJson<DamselSettings>(value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                _settings = new DamselSettings();
            }


        }
        else
        {
            string s = null;
            if (Collection.TryGetString(SETTINGS_LOCAL, out s))
            {
                try
                {
                    savedSettings = JsonUtility.FromJson<DamselSettings>(s);
                }
                catch
                {
                    savedSettings = null;
                }
            }

            if (savedSettings == null)
            {
                UpdateSettings(true);
            }
            else
            {
                _settings = savedSettings;
            }


        }



    }
    #endregion

    #region Game and Load Methods


    /// <summary>
    /// Restarts the load flow from the beginning. Both coroutines are stopped first, so no tick or
    /// stale wait runs against data that is about to be reloaded.
    /// </summary>
    private void OnGameChanged(bool ready)
    {
        isReady = false;
        if (_tick != null)
        {
            StopCoroutine(_tick);
            _tick = null;
        }

        if (_waitForGameLoad != null)
        {
            StopCoroutine(_waitForGameLoad);
            _waitForGameLoad = null;
        }

        // Without enforced time the event is torn down and a None state is broadcast, with missing
        // Common, Data and Settings filled from the current fields.
        if (!Hourglass.IsEnforced)
        {
            CancelAll();
            _state.Type = DamselStateType.None;
            if (_state.Common == null)
            {
                _state.Common = _commonSettings;
            }

            if (_state.Data == null)
            {
                _state.Data = _data;
            }

            if (_state.Settings == null)
            {
                _state.Settings = _settings;
            }

            onStateChange.Invoke(_state);
        }

        UpdateSettings(false);

        BeforeWaitForGameLoad();
        StartCoroutine(_waitForGameLoad = WaitForGameLoad());
    }

    /// <summary>
    /// Returns early while Hourglass is enforced. Otherwise it reloads data, hides everything and
    /// broadcasts None; if the event had started, it also resolves the explores and hides them
    /// again.
    /// </summary>
    public void BeforeWaitForGameLoad()
    {
        if (Hourglass.IsEnforced)
        {
            return;
        }

        LoadData();
        CancelAll();

        _state.Type = DamselStateType.None;
        if (_state.Common == null)
        {
            _state.Common = _commonSettings;
        }

        if (_state.Data == null)
        {
            _state.Data = _data;
        }

        if (_state.Settings == null)
        {
            _state.Settings = _settings;
        }

        if (_data.isStarted)
        {
            GetExplores();
            _explore.Blacklist(true);
            BlacklistExplores(true);
            Game.ExploreView.UpdateFogOfWar();
            Game.ExploreView.Refresh();

            if (_tick != null)
                StopCoroutine(_tick);

        }


        onStateChange.Invoke(_state);
    }

    /// <summary>
    /// Runs a tick before returning, so callers such as CheckInterupt see a state computed from the
    /// current time.
    /// </summary>
    public static DamselState GetState()
    {
        if (instance != null)
        {
            instance.Tick();
        }

        return instance._state;
    }
    #endregion

    #region State methods

    /// <summary>
    /// Static, so subscriptions are shared by every manager instance.
    /// </summary>
    public static DamselStateEvent onStateChange = new DamselStateEvent();

	/// <summary>
	/// Carries stage numbers: CheckEnd saves them, and SpawnIsles and ResetData raise them.
	/// </summary>
	public static DamselStageEvent onStageChange = new DamselStageEvent();
    #endregion

    #region Utility Methods

    private void TryToUpgradeData()
    {
        if (_data == null)
            return;
        if (_settings == null)
            return;
        if (_commonSettings == null)
            return;
        if (_state.Type == DamselStateType.None)
            return;

        
    }

    private void UpdateData(DamselData data, DamselSettings settings, DamselCommonSettings common)
    {
        if (data == null || settings == null || common == null)
            return;

        Game.Instance.ScheduleAutoSave();
    }

    /// <summary>
    /// Does nothing until the damsel explore is unlocked and the game is fully loaded. Side effects
    /// run only when the state type changes, while onStateChange fires on every call.
    /// </summary>
    private void Tick()
    {
        if (_explore == null || _explore.IsLocked())
        {
            return;
        }

        if (!CheckCondition())
             return;

        if (_data.isStarted && IsleView == null)
        {
            SpawnIsles();
        }

        TryToUpgradeData();

        var prevState = _state.Type;
        // CalculateState builds a new object, so after this line _state holds only Data, Settings
        // and Type.
        _state = CalculateState(_data, _settings, _commonSettings);

        if (_state.Type != prevState)
        {
            // Leaving the event entirely: everything is hidden, the tick coroutine stops, and an
            // offline story appears if the visit was in progress.
            if (_state.Type == DamselStateType.None)
            {
                CancelAll();
                _explore.Blacklist(true);
                BlacklistExplores(true);
                Game.ExploreView.UpdateFogOfWar();
                Game.ExploreView.Refresh();
                StopCoroutine(_tick);
				onStateChange.Invoke(_state);
                if (prevState == DamselStateType.Active)
                {
                    StoryManager.CreateStory(_commonSettings.storyOfflineId, _explore, progress: 10000f);
                }
            }
            // End of the Active window: work is cancelled and the explores are hidden. seenOutro
            // makes the ended story appear once per visit.
            if (_state.Type == DamselStateType.Waiting)
            {
                Work.Cancel(_explore);
                _explore.Blacklist(true);
                BlacklistExplores(true);
                Game.ExploreView.Refresh();

                if (!_data.seenOutro && prevState == DamselStateType.Active)
                {
                    _data.seenOutro = true;
                    // show notification
                    StoryManager.CreateStory(_commonSettings.storyEndedId, _explore);

                    Game.Instance.ScheduleAutoSave();
                }
            }
            // Quarries are shown only if ShowQuarry was called during this visit. Coming from
            // Reset means a new visit, so the retry intro story is created.
            if (_state.Type == DamselStateType.Active)
            {
                if (_explore != null)
                {
                    Game.ExploreView.Refresh();
                }

                _data.seenOutro = false;

                BlacklistExplores(!_data.isShownQuarries);

                if (_explore.IsBlacklisted())
                {
                    _explore.Blacklist(false);
                    Game.ExploreView.UpdateFogOfWar();
                    Game.ExploreView.Refresh();

                }

                if (prevState == DamselStateType.Reset)
                {
                    StoryManager.CreateStory(_commonSettings.storyRepeatId, _explore);
                }
            }
            // Past the full delay: the ended story is created unless it already appeared.
            // ResetData then sets the start one second in the past, so the next tick computes
            // Active and the Active branch handles that move.
            if (_state.Type == DamselStateType.Reset)
            {
                if (prevState == DamselStateType.None ||
                   prevState == DamselStateType.Active)
                {
                    if (!_data.seenOutro)
                    {
                        StoryManager.CreateStory(_commonSettings.storyEndedId, _explore);
                    }
                }

                _data = ResetData();
            }
        }

        onStateChange.Invoke(_state);
    }
    #endregion

    #region Waiting Coroutine and checker methods

    private bool CheckSettings()
    {
        return _settings != null;
    }

    /// <summary>
    /// True once the tease explore's discovered amount reaches half of its maximum.
    /// </summary>
    private bool CheckToTease()
    {

        return Hourglass.IsEnforced &&
               _teaseExplore.Discover.Amount.Current / _teaseExplore.Discover.Amount.Max >= 0.5f;
    }

    /// <summary>
    /// True once the unlock explore is fully discovered.
    /// </summary>
    private bool CheckToActivate()
    {
        return Hourglass.IsEnforced &&
               _conditionExplore.Discover.Amount.IsFull();
    }

    /// <summary>
    /// Gates every tick and the load coroutine. The game and loader must exist, game data and
    /// cookbook must be loaded, no save or upgrade may be under way, and the time source must be
    /// checked and enforced.
    /// </summary>
    private bool CheckCondition()
    {
        return Game.Instance != null &&
               Game.IsReady && !Game.IsSaving &&
               Loader.Instance != null && Collection.IsGameDataLoaded &&
               Collection.IsCookBookLoaded &&
               !Collection.DoUpgrade &&
               Hourglass.IsChecked &&

               Hourglass.IsEnforced;
    }

    private void ResetTriggers()
    {
        _explore.Memory = null;
    }

    /// <summary>
    /// Any unlocked reward person marks the event completed. When completion is recorded but no
    /// reward person is unlocked, the reward story is created again at the tease explore.
    /// </summary>
    private void CheckRewards()
    {
        var hasAnyUnlocked = false;
        foreach (var personid in _commonSettings.rewardList)
        {
            hasAnyUnlocked = hasAnyUnlocked || !Collection.GetObject<Person>(personid).IsLocked();
        }

        // if the reward is there, and has ended, show the story
        if (_data.isCompleted && !hasAnyUnlocked)
        {
            StoryManager.CreateStory(_commonSettings.rewardStoryId, _teaseExplore, progress: 0f);
        }

        if (!_data.isCompleted && hasAnyUnlocked)
        {
            _data.isCompleted = true;
        }
    }

    /// <summary>
    /// Example with default settings and start S: at S+100000 seconds the time is inside the
    /// 432000-second duration, so the state is Active unless completed. At S+500000 it falls
    /// through to Waiting, and at S+700000 it is past the 604800-second delay, so Reset. Without
    /// enforced time or data the state is None.
    /// </summary>
    public DamselState CalculateState(DamselData data, DamselSettings settings, DamselCommonSettings common)
    {
        var state = new DamselState();
        state.Data = data;
        state.Settings = settings;

        if (!Hourglass.IsEnforced || data == null)
        {
            state.Type = DamselStateType.None;
        }
        else
        {
            DateTime now = Hourglass.ProjectedNow;
            DateTime start = Hourglass.EPOCH.AddSeconds(data.startTime);
            var timePassed = now.Subtract(Hourglass.EPOCH).TotalSeconds - data.startTime;

            // seconds into start

            double delaySecondsLeft = settings.Visit._delay - timePassed;
            double durationSecondsLeft = settings.Visit._duration - timePassed;
            settings.Visit.Delay = TimeSpan.FromSeconds(settings.Visit._delay);
            settings.Visit.Duration = TimeSpan.FromSeconds(settings.Visit._duration);


            // start < now rules out a start in the future, which ends in the final Waiting branch.
            if (start < now && now < start + settings.Visit.Duration && !_data.isCompleted)
            {
                state.Type = DamselStateType.Active;
            }
            else if (start < now && now > start + settings.Visit.Delay && now < start + settings.Visit.Delay)
            {
                state.Type = DamselStateType.Waiting;
            }
            else if (start < now && now > start + settings.Visit.Delay)
            {
                state.Type = DamselStateType.Reset;
            }
            else
            {
                state.Type = DamselStateType.Waiting;
            }
        }

        return state;
    }

    /// <summary>
    /// The three main explores are resolved only while still null, but the quarry list is rebuilt
    /// in unlock-list order on every call.
    /// </summary>
    private void GetExplores()
    {
        if (_teaseExplore == null)
        {
            _teaseExplore = Collection.GetObject<Explore>(_commonSettings.teaseExploreid);
        }

        if (_conditionExplore == null)
        {
            _conditionExplore = Collection.GetObject<Explore>(_commonSettings.unlockExploreId);
        }

        if (_explore == null)
        {
            _explore = Collection.GetObject<Explore>(_commonSettings.damselExploreId);
        }

        quarryExplores = new List<Explore>();

        foreach (var id in _commonSettings.unlockList)
        {
            var findExplore = Collection.GetObject<Explore>(id);
            quarryExplores.Add(findExplore);
        }
    }
    #endregion

    #region Waiting Coroutine


    /// <summary>
    /// Handles of the running coroutines, kept so OnGameChanged and WaitForGameLoad can stop them
    /// before starting again.
    /// </summary>
    private IEnumerator _waitForGameLoad;
    private IEnumerator _tick;
    private const float _tickWaitSeconds = 1f;

    /// <summary>
    /// The order matters: explores come before the waits, data loads after settings exist, the
    /// tease comes before the isles spawn, and the start flag is set before the tick begins. A
    /// completed event only spawns the isles and broadcasts, without ticking.
    /// </summary>
    private IEnumerator WaitForGameLoad()
    {
        GetExplores();

        yield return new WaitUntil(CheckCondition);
        yield return new WaitUntil(CheckSettings);
        LoadData();

        CheckRewards();
        // skip everything after if the event has ended
        if (_data.isCompleted)
        {
            _state.Data = _data;
            _state.Common = _commonSettings;
            SpawnIsles();

            onStateChange.Invoke(_state);

            yield break;
        }

        // this checks the explore activities
        if (!_data.isTeased)
        {
            // Suspends here until half the tease explore is discovered; the flag is saved before
            // the story is created.
            yield return new WaitUntil(CheckToTease);
            _data.isTeased = true;
            Save();
            StoryManager.CreateStory(_commonSettings.storyTeaseId, _teaseExplore, progress: 0f);
        }

        // ugh, needed to force it if the person caught the tease story going away
        if (_data.isShownCastle && _data.currentStage == 0)
            _data.currentStage = 1;



        SpawnIsles();

        // this is the real event fuser
        if (!_data.isStarted && _data.isTeased)
        {

            // The event starts when the unlock explore is fully discovered. The visit's start time
            // is set later, by ResetData.
            yield return new WaitUntil(CheckToActivate);
            _data.isStarted = true;
            Save();
            StoryManager.CreateStory(_commonSettings.storyIntroId, _conditionExplore, progress: 0f);
            IsleView.JustShow();



            AnalyticsManager.DamselStart();



        }



        if (_tick != null)
        {
            StopCoroutine(_tick);
            _tick = null;
        }

        StoryManager.AddInteruptable(CheckInterupt);

        // load states
        Load();

        // A start time under one second means no cycle has begun, as with freshly created data, so
        // ResetData starts one now.
        if (_data.startTime < 1d)
        {
            _data = ResetData();
        }

        StartCoroutine(_tick = TickWait());
        isReady = true;
    }

    /// <summary>
    /// Reports true only for stories placed at the damsel explore or a quarry explore while the
    /// state is None or Waiting. The win story and stories without a location report false.
    /// </summary>
    private bool CheckInterupt(StoryBook book)
    {
        if (!book.HasInteruptable)
            return false;
        // get the current event
        var state = GetState();
        if (book.Location != null && book.Id == "story_damsel_win")
        {
            return false;
        }
        if (state.Data != null && book.Location != null)
        {
            if (book.Location.Id == _explore.Id ||
                _commonSettings.unlockList.Contains(book.Location.Id))
                if (state.Type == DamselStateType.None ||
                   state.Type == DamselStateType.Waiting)
                {
                    return true;
                }
        }

        return false;
    }

    // migrated save methods
    private void Load()
    {
        // Unlocks the damsel and quarry explores each time the flow reaches this point, then
        // reloads data and refreshes the game.
        GetExplores();
        if (_explore != null && _explore.IsLocked())
        {
            _explore.Unlock();
        }

        foreach (var explore in quarryExplores)
        {
            if (explore != null && explore.IsLocked())
            {
                explore.Unlock();
            }
        }

        LoadData();
        Game.Instance.Refresh();
    }

    /// <summary>
    /// Same parse as LoadData, but returns null for a missing or unreadable record instead of
    /// creating defaults.
    /// </summary>
    private DamselData TryToLoadData()
    {
        DamselData data = null;
        string s;
        if (Collection.TryGetString(DAMSEL_TAG, out s))
        {
            try
            {
                data = JsonUtility.FromJson<DamselData>(s);
            }
            catch
            {
            }
        }

        return data;
    }

    /// <summary>
    /// A missing or unreadable record becomes fresh data. isInitiated lets Save write it, and
    /// seenOutro starts true, which suppresses the ended story in Tick's Waiting and Reset
    /// branches.
    /// </summary>
    private void LoadData()
    {
        _data = null;
        string s;
        if (Collection.TryGetString(DAMSEL_TAG, out s))
        {
            try
            {
                _data = JsonUtility.FromJson<DamselData>(s);
            }
            catch
            {
            }
        }

        if (_data == null)
        {
            _data = new DamselData();
            _data.isInitiated = true;
            _data.seenOutro = true;
        }
    }

	/// <summary>
	/// Stories that ResetData removes from the story manager, the collection, the damsel explore
	/// and each quarry explore.
	/// </summary>
	private List<string> damselStoryIds = new List<string>
	{
		"story_damsel_start",
		"story_damsel_start_retry", 
                                    "story_damsel_riddle_1",
                                    "story_damsel_riddle_1_return", 
                                    "story_damsel_riddle_2",
                                    "story_damsel_riddle_2_return", 
                                    "story_damsel_riddle_3",
                                    "story_damsel_riddle_3_return", 
                                    "story_damsel_riddle_4",
                                    "story_damsel_riddle_5_return", 
                                    "story_damsel_riddle_6",
                                    "story_damsel_riddle_6_return", 
                                    "story_damsel_riddle_7",
                                    "story_damsel_riddle_7_return", 
                                    "story_marble_long_1",
                                    "story_marble_long_2", 
                                    "story_marble_long_3", 
                                    "story_marble_long_1_upgrade",
		"story_marble_long_2_upgrade", 
                                    "story_marble_long_3_upgrade", 
                                    "story_marble_short_1",
		"story_marble_short_2", 
                                    "story_marble_short_3", 
                                    "story_marble_short_1_upgrade",
		"story_marble_short_2_upgrade", 
                                    "story_marble_short_3_upgrade",
		"story_marble_manual_fight_easy", 
                                    "story_marble_manual_fight_hard", 
                                    "story_marble_manual_mine"
	};

	/// <summary>
	/// Mutates and returns the existing record. Settings are fetched again from global settings,
	/// and progress goes back to stage 1 with quarries hidden. The start time is set one second
	/// before now, so elapsed time is already positive and start &lt; now holds in CalculateState.
	/// </summary>
	private DamselData ResetData()
    {
        UpdateSettings(true);
		foreach(var id in damselStoryIds)
		{
			StoryManager.DestroyStory(id);
			Collection.RemoveStory(id);
			_explore.RemoveStory(id);

            foreach(var explore in quarryExplores)
            {                
                explore.RemoveStory(id);
            }
		}

        _data.isInitiated = true;
        _data.currentStage = 1;
        _data.isShownQuarries = false;


        // The isle view returns to stage 1 if the castle was shown; otherwise it goes to 0, with a
        // stage event carrying currentStage, which is 1 here.
        if (IsleView != null && _data != null)
        {
            if (_data.isShownCastle)
            {
                IsleView.currentStage = 1;
            }
            else
            {
                IsleView.currentStage = 0;
                onStageChange.Invoke(_data.currentStage);
            }
        }
        
        _data.startTime = Hourglass.ProjectedNow.Subtract(Hourglass.EPOCH).TotalSeconds - 1d;
        _explore.IsNew = true;
        ResetTriggers();
        Save();
        return _data;
    }

    /// <summary>
    /// Ticks at once, then once per second until the coroutine is stopped.
    /// </summary>
    private IEnumerator TickWait()
    {
        var waitSeconds = new WaitForSeconds(1f);
        while (true)
        {
            Tick();
            yield return waitSeconds;
        }
    }
    #endregion

    /// <summary>
    /// Writes nothing until the data is initiated. Both objects are round-tripped through JSON, and
    /// nothing more is written once one fails to parse back. Progress is stored only under enforced
    /// time; settings are always stored, as the local copy that UpdateSettings reads first.
    /// </summary>
    public void Save()
    {

        if (_settings == null)
            return;
        if (_data == null)
            return;
        if (!_data.isInitiated)
            return; 
       
        var data = JsonUtility.ToJson(_data);

        DamselData d = null;
        try
        {
            d = JsonUtility.FromJson<DamselData>(data);
        }
        catch (Exception e)
        {
            d = null;
        }
        if (d == null)
            return;

        if (Hourglass.IsEnforced)
            Collection.TrySetString(DAMSEL_TAG, data);

        
        var settings = JsonUtility.ToJson(_settings);

        DamselSettings s = null;
        try
        {
            s = JsonUtility.FromJson<DamselSettings>(settings);
        }
        catch (Exception e)
        {
            s = null;
        }
        if (s == null)
            return;

        // this was for when we had server downloading.
        // needed to make sure if server was unavailable, the settings still were applied

        Collection.TrySetString(SETTINGS_LOCAL, settings);
    }

    /// <summary>
    /// Creates the isle view once under the explore view's content. The teased case without a shown
    /// castle raises stage 1, and the view is moved to the first sibling so it draws beneath the
    /// other content.
    /// </summary>
    private void SpawnIsles()
    {
        if(IsleView != null)
        {
            return;
        }

        IsleView = Instantiate(DamselIsland, Game.ExploreView.GetContent()).GetComponent<DamselIsleView>();

        if (_data.isShownCastle)
        {

        }
        else if (_data.isTeased && !_data.isShownCastle)
        {
            onStageChange.Invoke(1);
        }

        IsleView.rectTransform.SetAsFirstSibling();
    }

    /// <summary>
    /// Calls Blacklist only when an explore's current flag differs from the requested one, and
    /// cancels work on an explore whenever it is newly hidden.
    /// </summary>
    private void BlacklistExplores(bool state)
    {
        if (quarryExplores == null)
            return;

        foreach(var explore in quarryExplores)
        {
            var isBlacklisted = explore.IsBlacklisted();
            var wantsToBeBlacklisted = state;
            if(explore != null)
            {
                if(isBlacklisted || wantsToBeBlacklisted )
                {
                    if(!isBlacklisted || !wantsToBeBlacklisted)
                    {
                        explore.Blacklist(wantsToBeBlacklisted);
                        if(state)
                        {
                            Work.Cancel(explore);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels damsel work, hides the damsel and quarry explores, then redraws the fog and the
    /// explore view.
    /// </summary>
    void CancelAll()
    {
        Work.Cancel(_explore);
        _explore.Blacklist(true);
        BlacklistExplores(true);
        Game.ExploreView.UpdateFogOfWar();
        Game.ExploreView.Refresh();
    }
}


/// <summary>
/// Live event banner that counts down the damsel visit's own window while its flow state is ACTIVE,
/// and the base countdown window otherwise.
/// </summary>
public class DamselTimer : LiveEventTimer
{
    private DamselStateType m_DamselState;

    private TimeSpan m_Delay;
    private TimeSpan m_Duration;
    private DateTime m_CurrentStart;

    bool isActive;

    /// <summary>
    /// The start time is always stored, but the text refresh runs only when the state type changes.
    /// </summary>
    public void SetDamselState(DamselStateType state, DateTime currentStart)
    {
        m_CurrentStart = currentStart;
        if (m_DamselState != state)
        {
            m_DamselState = state;
            OnStateChange();
        }
    }

    /// <summary>
    /// Both values are seconds, as in DamselVisitSettings.
    /// </summary>
    public void SetDelayAndDuration(double delay, double duration)
    {
        m_Delay = TimeSpan.FromSeconds(delay);
        m_Duration = TimeSpan.FromSeconds(duration);
    }

    /// <summary>
    /// TEASING and OFFLINE keep only the base behaviour; every other flow state also refreshes the
    /// damsel text.
    /// </summary>
    public override void OnStateChange(LiveEventFlowState state)
    {
        isActive = state == LiveEventFlowState.ACTIVE;

        base.OnStateChange(state);

        if (state == LiveEventFlowState.TEASING)
        {
        }
        else if (state == LiveEventFlowState.OFFLINE)
        {

        }
        else
        {
            OnStateChange();
        }

    }

    /// <summary>
    /// Only Active and Waiting set text; other states keep the previous description. Moving to the
    /// last sibling draws the banner above its siblings.
    /// </summary>
    void OnStateChange()
    {
        switch (m_DamselState)
        {
            case DamselStateType.Active:
                textDescription.text = Localization.Get(767);
                break;

            case DamselStateType.Waiting:
                textDescription.text = Localization.Get(577);
                break;
        }

        transform.SetAsLastSibling();
    }

    protected override IEnumerator Countdown()
    {
        while (true)
        {
            TimeSpan timeLeft;
            if (!isActive)
            {
                var duration = m_CountdownEnd - m_CountdownStart;
                timeLeft = m_CountdownEnd - Hourglass.ProjectedNow;

                if (timeLeft.TotalSeconds < 0)
                {
                    yield break;
                }

                fullBar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(timeLeft.TotalSeconds / duration.TotalSeconds)), fullBar.rectTransform.anchorMax.y);
                textTime.text = DisplayUtil.ToString(timeLeft, true, true, true);
                // Together with the wait at the end of the loop, this branch updates every 1.5
                // seconds.
                yield return new WaitForSeconds(1f);
            }
            else
            {

                timeLeft = TimeSpan.Zero;
                switch (m_DamselState)
                {
                    case DamselStateType.Active:
                        // Active counts down to start plus duration, and Waiting counts down to
                        // start plus delay.
                        timeLeft = m_CurrentStart + m_Duration - Hourglass.ProjectedNow;

                        if (timeLeft.TotalSeconds < 0)
                        {
                            yield break;
                        }

                        fullBar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(timeLeft.TotalSeconds / m_Duration.TotalSeconds)), fullBar.rectTransform.anchorMax.y);
                        textTime.text = DisplayUtil.ToString(timeLeft, true, true, true);

                        break;

                    case DamselStateType.Waiting:
                        timeLeft = m_CurrentStart + m_Delay - Hourglass.ProjectedNow;

                        if (timeLeft.TotalSeconds < 0)
                        {
                            yield break;
                        }

                        // The bar divides by delay minus duration, the length of the waiting gap.
                        // With the default seven-day delay and five-day duration, six days after
                        // start one day of a two-day gap remains, so the bar sits at 0.5.
                        fullBar.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((float)(timeLeft.TotalSeconds / (m_Delay - m_Duration).TotalSeconds)), fullBar.rectTransform.anchorMax.y);
                        textTime.text = DisplayUtil.ToString(timeLeft, true, true, true);
                        break;
                }

            }
            yield return new WaitForSeconds(0.5f);
        }
    }

}
