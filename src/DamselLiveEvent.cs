/*
 * Runs a repeating timed castle event on top of LiveEventBase. Once started, each cycle is active
 * for _duration seconds and waits until _delay seconds after m_CurrentStart. It then resets its
 * stories, explores and isle view and begins a new cycle. A one-second DOTween chain
 * (StartChecking, TickWait, Tick) recomputes the state with CalculateState, reacts to transitions
 * by hiding or freeing explores and creating stories, and pushes the result to the isle view and
 * timer. Stage, state, cycle start and story flags are kept as text in the save data through
 * SetCustomSaveValues and LoadCustomSaveValues.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using UnityEngine;

[CreateAssetMenu(fileName = "CastleEvent", menuName = "VelmeRel/LiveEvent/Castle", order = 0)]
public class DamselLiveEvent : LiveEventBase
{
    /// <summary>
    /// Keys under which the custom values are stored in the save data; renaming one leaves values
    /// saved under the old key unread.
    /// </summary>
    private const string DAMSEL_TAG = "damselEvent";
    private const string STAGE = "stage";
    private const string STATE = "state";
    private const string CURRENT_START = "start";
    private const string OUTRO_STORY = "outroStory";
    private const string QUARRIES = "quarries";
    private const string SHOWN_INTRO = "showIntro";

    /// <summary>
    /// Filled lazily by QuarryExplores; null until first read.
    /// </summary>
    private List<Explore> m_QuarryExplores;

    [HideInInspector]
    public DamselIsleView IsleView;

    [Header("Reward list")]
    public List<string> rewardList = new List<string>()
    {
        "person_damsel_witch",
        "person_damsel_princess"
    };
    /// <summary>
    /// Stored riddle stage. LoadCustomSaveValues and ClearSaveData set it to -1 when there is none,
    /// and ResetData sets it to 1.
    /// </summary>
    private int m_CurrentStage = 0;

    /// <summary>
    /// Seconds from m_CurrentStart until a cycle resets. With the defaults a cycle is active for
    /// the first 120 seconds, waits from 120 to 150, and resets after 150.
    /// </summary>
    [SerializeField]
    private double _delay = 150d;
    /// <summary>
    /// Seconds from m_CurrentStart during which the cycle is active. When it is not below _delay,
    /// the Waiting branch of CalculateState cannot match on time alone.
    /// </summary>
    [SerializeField]
    private double _duration = 120d;
    private DamselTimer m_DamselTimer;

    /// <summary>
    /// Start of the current cycle, in UTC after loading. CalculateState measures both windows from
    /// it, and ResetData moves it to now.
    /// </summary>
    private DateTime m_CurrentStart;

    /// <summary>
    /// Stories removed from StoryManager, the collection and the event explores each time ResetData
    /// starts a new cycle, so the chain can be played again.
    /// </summary>
    private List<string> damselStoryIds = new List<string>()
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
        "story_damsel_riddle_5",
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
        "story_marble_manual_mine",
    };

    /// <summary>
    /// Story created when the cycle is active and the intro has not been shown yet.
    /// </summary>
    [SerializeField]
    private string m_StoryRepeatId = "story_damsel_intro_retry";
    /// <summary>
    /// Set once the ended story has been created for the current cycle; cleared when the state
    /// becomes Active again.
    /// </summary>
    private bool m_OutroStory;
    /// <summary>
    /// Whether the quarry explores are shown. ShowQuarry sets it and ResetData clears it.
    /// </summary>
    private bool m_ShowQuarries;
    /// <summary>
    /// Guards the intro story so it is created once per cycle; ResetTriggers clears it.
    /// </summary>
    private bool m_ShownIntro;
    private DamselStateType m_DamselState;

    /// <summary>
    /// Anchored position given to the isle view when SpawnIsles creates it.
    /// </summary>
    [NonSerialized]
    private Vector2 m_IslePosition = new Vector2(276f, -656f);
    /// <summary>
    /// Pending one-second DelayedCall of the tick chain, or null when no chain runs.
    /// </summary>
    private Tween m_Ticker;

    protected override List<string> EventExplores
    {
        get
        {
            return new List<string>
            {
                "explore_damsel",
                "explore_marble_short",
                "explore_marble_manual",
                "explore_marble_long"
            };
        }
    }

    /// <summary>
    /// The quarry explores are EventExplores entries 1 to 3, because entry 0 is the damsel explore
    /// itself. The list is built only while the field is null. EventExplores returns a new list on
    /// each read.
    /// </summary>
    private List<Explore> QuarryExplores
    {
        get
        {
            if (m_QuarryExplores == null || m_QuarryExplores.Count == 0)
            {
                if (m_QuarryExplores == null)
                {
                    m_QuarryExplores = new List<Explore>();
                    for (int i = 1; i < EventExplores.Count; i++)
                    {
                        m_QuarryExplores.Add(Collection.GetObject<Explore>(EventExplores[i]));
                    }
                }
            }

            return m_QuarryExplores;
        }
    }

    private bool IsMarkedForNew
    {
        get { return IsleView != null && IsleView.markedForNew; }
    }

    /// <summary>
    /// Registers CheckInterupt with StoryManager, handles a completion whose rewards may still be
    /// pending, and sets up the castle when the event can start.
    /// </summary>
    public override void Init()
    {
        base.Init();

        StoryManager.AddInteruptable(CheckInterupt);

        CheckRewards();

        if (CanStart())
        {
            InitializeCastle();
        }
    }

    public override List<Vector3> GetMapFOWs()
    {
        // Fog areas are revealed only while a started cycle is active and the event flow is
        // ACTIVE, or after completion.
        if (IsStarted && m_DamselState == DamselStateType.Active && m_CurrentState == LiveEventFlowState.ACTIVE ||
            IsCompleted)
            return base.GetMapFOWs();

        return new List<Vector3>();
    }

    public override List<Vector3> GetMapPoints()
    {
        if (IsTeased)
            return base.GetMapPoints();

        return new List<Vector3>();
    }

    public override List<Vector3> GetMapStamps()
    {
        // Stamps are drawn for a teased event that has not started, or for a running one whose
        // cycle is in the Waiting state.
        if ((IsTeased && !IsCompleted && m_DamselState == DamselStateType.Waiting) ||
            (IsTeased && !IsStarted)) return base.GetMapPoints();


        return new List<Vector3>();
    }

    /// <summary>
    /// Marks the event started the first time the damsel explore is unlocked, then makes sure the
    /// isle view exists.
    /// </summary>
    private void InitializeCastle()
    {
        if (!IsStarted && !Collection.GetObject<Explore>(EventExplores[0]).IsLocked())
        {
            m_SaveData.IsStarted = true;
            Save();
        }
        SpawnIsles();
    }

    public override bool MarkedForNew()
    {
        return IsMarkedForNew;
    }

    public override void Save()
    {
        if (m_SaveData == null)
            return;
        // Custom values are written into m_SaveData before base.Save runs.
        SetCustomSaveValues();
        base.Save();
    }

    protected override void TryToLoad()
    {
        base.TryToLoad();

        // Reads the custom values only after base.TryToLoad, from the m_SaveData it leaves in
        // place.
        LoadCustomSaveValues();
    }

    public override void ClearSaveData()
    {
        base.ClearSaveData();
        // -1 marks no stored stage, the same value a load without one gives.
        m_CurrentStage = -1;
        if(IsleView != null)
            Destroy(IsleView.gameObject);
    }

    /// <summary>
    /// Restores every custom value, each with a default when its key is missing or empty: stage -1,
    /// state None, cycle start now, and all three flags false.
    /// </summary>
    private void LoadCustomSaveValues()
    {
        Debug.Log(m_SaveData);
        string value = m_SaveData.GetValue(STAGE);
        m_CurrentStage = -1;

        if (!string.IsNullOrEmpty(value))
        {
            // A non-numeric value leaves the stage at 0, since TryParse sets its out argument to 0
            // on failure.
            int.TryParse(value, out m_CurrentStage);
        }

        value = m_SaveData.GetValue(STATE);

        m_DamselState = DamselStateType.None;

        if (!string.IsNullOrEmpty(value))
        {
            // The state is stored by enum name. Renaming a DamselStateType member makes Enum.Parse
            // throw on existing saves.
            m_DamselState = (DamselStateType) Enum.Parse(typeof(DamselStateType), value);
        }

        value = m_SaveData.GetValue(CURRENT_START);

        m_CurrentStart = Hourglass.ProjectedNow;
        if (!string.IsNullOrEmpty(value))
        {
            DateTime dateTime = m_CurrentStart;
            // The text is read as UTC: AssumeUniversal returns local time and ToUniversalTime
            // converts it back. The format must match the one SetCustomSaveValues writes.
            DateTime.TryParseExact(value, "dd/MM/yyyy HH:mm:ss", null,
                System.Globalization.DateTimeStyles.AssumeUniversal, out dateTime);
            m_CurrentStart = dateTime.ToUniversalTime();
        }

        value = m_SaveData.GetValue(OUTRO_STORY);

        m_OutroStory = false;
        if (!string.IsNullOrEmpty(value))
        {
            // On text that does not parse, TryParse leaves the flag false.
            bool.TryParse(value, out m_OutroStory);
        }

        value = m_SaveData.GetValue(QUARRIES);

        m_ShowQuarries = false;
        if (!string.IsNullOrEmpty(value))
        {
            bool.TryParse(value, out m_ShowQuarries);
        }

        value = m_SaveData.GetValue(SHOWN_INTRO);

        m_ShownIntro = false;
        if (!string.IsNullOrEmpty(value))
        {
            bool.TryParse(value, out m_ShownIntro);
        }
    }

    /// <summary>
    /// Stores each value as text. The date uses the same format string LoadCustomSaveValues parses,
    /// and the state is stored by its enum name.
    /// </summary>
    private void SetCustomSaveValues()
    {
        m_SaveData.SetValue(STAGE, m_CurrentStage.ToString());
        m_SaveData.SetValue(STATE, m_DamselState.ToString());
        m_SaveData.SetValue(CURRENT_START, m_CurrentStart.ToString("dd/MM/yyyy HH:mm:ss"));
        m_SaveData.SetValue(OUTRO_STORY, m_OutroStory.ToString());
        m_SaveData.SetValue(QUARRIES, m_ShowQuarries.ToString());
        m_SaveData.SetValue(SHOWN_INTRO, m_ShownIntro.ToString());
    }

    public bool ShownCastle()
    {
        return SaveData.IsShownOnTease;
    }

    /// <summary>
    /// Reveals the quarry explores and saves the choice. Later transitions in Tick apply
    /// !m_ShowQuarries, so the quarries stay visible until ResetData clears the flag.
    /// </summary>
    public void ShowQuarry()
    {
        m_ShowQuarries = true;
        BlacklistQuarries(false);
        Game.ExploreView.Refresh();
        Save();
    }

    /// <summary>
    /// Records that the castle was shown on tease. SpawnIsles and TeaseFirst then initialise the
    /// isle view at the stored stage instead of stage 0.
    /// </summary>
    public void CastleWasShown()
    {
        SaveData.IsShownOnTease = true;
        Save();
    }

    /// <summary>
    /// Stages above 8 complete the event, stages 2 to 8 become the stored stage, and 1 or lower is
    /// not stored. Example: 9 sets IsCompleted, 5 stores 5, and 1 leaves the stage as it was.
    /// </summary>
    private void CheckEnd(int stage)
    {
        if (stage > 8)
        {
            SaveData.IsCompleted = true;
            Save();
        }
        else
        {
            if (stage > 1)
            {
                m_CurrentStage = stage;
                Save();
            }
        }
    }


    /// <summary>
    /// Runs once per second while the flow is ACTIVE. The new state is computed first and a
    /// completed event returns early. The intro is offered next, and only then are transitions
    /// found by comparing with previousState.
    /// </summary>
    private void Tick()
    {
        Explore firstExplore = Collection.GetObject<Explore>(EventExplores[0]);
        Explore unlockExplore = Collection.GetObject<Explore>(UnlockExploreId);

        if (!CheckCondition())
            return;

        DamselStateType previousState = m_DamselState;
        m_DamselState = CalculateState();

        // A completed event is finished only once a reward person is unlocked. Until then each
        // tick returns here without touching the cycle.
        if (IsCompleted)
        {
            if (HasRewardFromStory())
            {
                BlacklistLocations(true);
                Complete();
                Save();
            }
            return;
        }

        if (m_DamselState == DamselStateType.Active && !m_ShownIntro && IsStarted && !IsCompleted)
        {
            StoryManager.CreateStory(m_StoryRepeatId, unlockExplore, null, 100f, true);
            m_ShownIntro = true;
            Save();
        }
        // Locations stay hidden whenever the cycle is not active.
        if (m_DamselState != DamselStateType.Active)
        {
            BlacklistLocations(true);
        }
        if (m_CurrentState != LiveEventFlowState.ACTIVE)
        {
            BlacklistLocations(true);
        }

        // Transition handling runs only when the state changed since the last tick.
        if (m_DamselState != previousState)
        {
            // Entering Waiting closes the cycle. The isle view resets, the damsel explore is
            // cancelled, locations are hidden, and the ended story is created once if the cycle
            // had been active.
            if (m_DamselState == DamselStateType.Waiting)
            {
                if (IsleView != null)
                {
                    IsleView.Reset(IsStarted);
                }

                firstExplore.Cancel();
                BlacklistLocations(true);

                Game.ExploreView.Refresh();
                if (!m_OutroStory && previousState == DamselStateType.Active)
                {
                    m_OutroStory = true;
                    StoryManager.CreateStory(m_EndedStoryId, unlockExplore, null, 100f, true);

                    Save();
                }
            }

            // Entering Reset creates the ended story if the cycle came from None or Active and it
            // was not shown yet. ResetData then starts a new cycle and restarts the tick chain,
            // which runs a nested Tick with Reset as its previous state.
            if (m_DamselState == DamselStateType.Reset)
            {
                if (previousState == DamselStateType.None || previousState == DamselStateType.Active)
                {
                    if (!m_OutroStory)
                    {
                        StoryManager.CreateStory(m_EndedStoryId, unlockExplore, null, 100f, true);
                    }
                }

                ResetData();
            }
            else
            {
                // Any other new state re-applies quarry visibility from m_ShowQuarries.
                BlacklistQuarries(!m_ShowQuarries);
            }

            // Entering Active reopens the damsel explore and clears the outro flag for this cycle.
            if (m_DamselState == DamselStateType.Active)
            {
                if (firstExplore != null)
                    Game.ExploreView.Refresh();
                m_OutroStory = false;
                BlacklistQuarries(!m_ShowQuarries);
                if (firstExplore.IsBlacklisted())
                {
                    firstExplore.Blacklist(false);
                    Game.ExploreView.UpdateFogOfWar();
                    Game.ExploreView.Refresh();
                }

                // Coming straight from Reset means a fresh cycle, so the intro is offered again
                // and the flags are saved.
                if (previousState == DamselStateType.Reset)
                {
                    if (!m_ShownIntro)
                    {
                        StoryManager.CreateStory(m_StoryRepeatId, unlockExplore, null, 100f, true);
                        m_ShownIntro = true;
                    }

                    Save();
                }
            }
        }

        // The isle view and timer are updated on every tick, not only on transitions, so they
        // follow the clock.
        OnStateChange();
        UpdateTimer();
    }

    private bool CheckCondition()
    {
        return m_CurrentState == LiveEventFlowState.ACTIVE;
    }

    private void OnStateChange()
    {
        if (IsleView != null)
        {
            IsleView.OnStateChange(m_DamselState, IsStarted, IsCompleted);
        }
    }

    /// <summary>
    /// Clears the damsel explore's memory and the intro flag, saves, then leaves the memory as a
    /// one-item list holding damsel_retry.
    /// </summary>
    private void ResetTriggers()
    {
        Explore firstExplore = Collection.GetObject<Explore>(EventExplores[0]);

        firstExplore.Memory = null;

        m_ShownIntro = false;

        Save();

        if (firstExplore.Memory == null)
        {
            firstExplore.Memory = new List<string>()
            {
                "damsel_retry"
            };
        }
    }

    /// <summary>
    /// Called from Init. A completed event with no reward person unlocked gets the backup story at
    /// the tease location. One with a reward unlocked hides its locations.
    /// </summary>
    private void CheckRewards()
    {
        bool unlockedPersons = HasRewardFromStory();

        if (SaveData.IsCompleted && !unlockedPersons)
        {
            Explore teaseLocation = Collection.GetObject<Explore>(TeaseExploreId);
            StoryManager.CreateStory(m_CompletedBackupStoryId, teaseLocation, null, 0f, true);
        }

        if (SaveData.IsCompleted && unlockedPersons)
        {
            BlacklistLocations(true);
            Save();
        }
    }

    /// <summary>
    /// True when any person in rewardList is unlocked; an empty list gives false.
    /// </summary>
    private bool HasRewardFromStory()
    {
        bool unlockedPersons = false;
        foreach (string person in rewardList)
        {
            unlockedPersons = unlockedPersons || !Collection.GetObject<Person>(person).IsLocked();
        }

        return unlockedPersons;
    }

    /// <summary>
    /// Derives the cycle state from the clock. With _duration 120 and _delay 150, 60 seconds after
    /// m_CurrentStart gives Active, 130 gives Waiting and 160 gives Reset. An event that has not
    /// started, or an OFFLINE flow, gives None.
    /// </summary>
    public DamselStateType CalculateState()
    {
        DamselStateType result = DamselStateType.None;
        if (!IsStarted)
        {
            return DamselStateType.None;
        }

        if (m_CurrentState == LiveEventFlowState.OFFLINE || SaveData == null)
        {
            Debug.Log("set none here");
            result = DamselStateType.None;
        }
        else
        {
            DateTime now = Hourglass.ProjectedNow;
            DateTime nextTime = m_CurrentStart;
            if (nextTime < now && now < nextTime.Add(TimeSpan.FromSeconds(_duration)) && !IsCompleted)
            {
                result = DamselStateType.Active;
            }
            else if (nextTime < now && now > nextTime.Add(TimeSpan.FromSeconds(_duration)) &&
                     now < nextTime.Add(TimeSpan.FromSeconds(_delay)))
            {
                result = DamselStateType.Waiting;
            }
            else if (nextTime < now && now > nextTime.Add(TimeSpan.FromSeconds(_delay)))
            {
                result = DamselStateType.Reset;
            }
            else if ((now - nextTime).TotalSeconds > 2 * _duration - _delay || m_CurrentStart > Hourglass.ProjectedNow)
            {
                Debug.Log("something went wrong with damsel");
                result = DamselStateType.Reset;
            }
            else
            {
                result = DamselStateType.Waiting;
            }
        }

        return result;
    }

    /// <summary>
    /// Registered with StoryManager in Init. Returns true for an interruptable story at one of the
    /// event explores while the cycle is None or Waiting. story_damsel_win with a location always
    /// returns false.
    /// </summary>
    private bool CheckInterupt(StoryBook book)
    {
        if (!book.HasInteruptable)
            return false;

        if (book.Location != null)
        {
            if (book.Id == "story_damsel_win")
            {
                return false;
            }
        }
        
        if (SaveData != null && book.Location != null)
        {
            if (book.Location.Id == EventExplores[0] || EventExplores.Contains(book.Location.Id))
            {
                if (m_DamselState == DamselStateType.None || m_DamselState == DamselStateType.Waiting)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Starts a fresh cycle. It wipes the damsel stories everywhere, cancels the quarry explores,
    /// sets stage 1 and hides the quarries, then resets the isle view and moves m_CurrentStart to
    /// now. Finally it restarts the tick chain and saves.
    /// </summary>
    private void ResetData()
    {
        Explore firstExplore = Collection.GetObject<Explore>(EventExplores[0]);

        foreach (string id in damselStoryIds)
        {
            StoryManager.DestroyStory(id);
            Collection.RemoveStory(id);
            firstExplore.RemoveStory(id);
            // Reading QuarryExplores here also fills m_QuarryExplores, which ActivateFirst
            // iterates directly after calling this method.
            foreach (Explore explore in QuarryExplores)
            {
                explore.Cancel();
                explore.RemoveStory(id);
            }
        }

        m_CurrentStage = 1;
        m_ShowQuarries = false;

        if (IsleView != null && SaveData != null)
        {
            IsleView.Reset(IsStarted);
            // A castle already shown on tease keeps stage 1. Otherwise the view starts at 0 and is
            // then moved to stage 1.
            if (SaveData.IsShownOnTease)
            {
                IsleView.currentStage = 1;
            }
            else
            {
                IsleView.currentStage = 0;
                IsleView.SetStage(m_CurrentStage);
            }
        }

        m_CurrentStart = Hourglass.ProjectedNow;
        firstExplore.IsNew = true;
        ResetTriggers();
        StartChecking();
        Save();
    }

    /// <summary>
    /// Prefers the isle view, then the damsel timer, then the damsel explore's view; returns null
    /// when none of these exist and the explore is missing.
    /// </summary>
    public override RectTransform GetMapTransform()
    {
        if (IsleView != null)
            return IsleView.rectTransform;
        if (m_DamselTimer != null)
            return m_DamselTimer.rectTransform;

        Explore firstExplore = Collection.GetObject<Explore>(EventExplores[0]);

        if (firstExplore == null)
            return null;

        ExploreView exploreView = Game.ExploreView.Get(firstExplore);
        return exploreView.transform as RectTransform;
    }

    /// <summary>
    /// Kills any pending tick before starting a new chain, so at most one chain runs; TickWait
    /// ticks at once.
    /// </summary>
    private void StartChecking()
    {
        if (m_Ticker != null)
        {
            // Kill(false) discards the pending call without running it.
            m_Ticker.Kill(false);
            m_Ticker = null;
        }

        TickWait();
    }

    private void StopChecking()
    {
        if (m_Ticker != null)
        {
            m_Ticker.Kill(false);
            m_Ticker = null;
        }
    }

    public override void Shutdown()
    {
        base.Shutdown();
        StopChecking();
    }

    public override void Complete()
    {
        base.Complete();
        StopChecking();
    }

    /// <summary>
    /// Ticks, then schedules itself one second later. The captured ticker shows whether the chain
    /// was replaced during Tick. If ResetData ran, StartChecking already started a new chain; if
    /// Complete ran, StopChecking cleared it. Either way this call schedules nothing more.
    /// </summary>
    private void TickWait()
    {
        Tween ticker = m_Ticker;
        Tick();

        if (!IsCompleted && m_Ticker == ticker)
        {
            m_Ticker = DOVirtual.DelayedCall(1f, TickWait);
        }
    }

    /// <summary>
    /// Sets up the castle and unlocks locked quarry explores when the event can start. The tick
    /// chain starts either way.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        if (CanStart())
        {
            InitializeCastle();
            foreach (Explore explore in QuarryExplores)
            {
                if (explore != null && explore.IsLocked())
                {
                    explore.Unlock();
                }
            }
        }
        
        StartChecking();
    }

    /// <summary>
    /// Acts only once the unlock explore's discovery amount is full. It marks the event started,
    /// resets to a fresh cycle, updates the timer, offers the activate story once, saves, and
    /// unlocks the quarries.
    /// </summary>
    public override void ActivateFirst()
    {
        Explore unlockExplore = Collection.GetObject<Explore>(UnlockExploreId);
        if (unlockExplore != null && unlockExplore.Discover.Amount.IsFull())
        {
            m_SaveData.IsStarted = true;
            ResetData();
            Timer.OnStateChange(m_CurrentState);
            if (!m_ShownIntro)
            {
                StoryManager.CreateStory(m_ActivateStoryId, unlockExplore, null, 1f, true);
                m_ShownIntro = true;
            }

            Save();

            // m_QuarryExplores is read directly; ResetData above already filled it through
            // QuarryExplores.
            foreach (Explore explore in m_QuarryExplores)
            {
                if (explore != null && explore.IsLocked())
                {
                    explore.Unlock();
                }
            }
        }
    }

    /// <summary>
    /// Stores the stage through CheckEnd first, so a stage that completes the event is shown as 8.
    /// </summary>
    public void SetStage(int stage)
    {
        CheckEnd(stage);
        if (IsCompleted)
        {
            IsleView.SetStage(8);
        }
        else
        {
            IsleView.SetStage(stage);
        }
    }

    public override void PlayNext()
    {
        base.PlayNext();
        IsleView.AnimateNext();
    }

    /// <summary>
    /// Makes sure the isle view exists, then re-initialises it from the tease and completion flags.
    /// The first matching branch wins, so IsShownOnTease is checked before IsCompleted. Placing the
    /// view first among its siblings draws it behind the other explore content.
    /// </summary>
    public override void TeaseFirst()
    {
        base.TeaseFirst();
        SpawnIsles();
        if (SaveData.IsShownOnTease)
        {
            IsleView.Init(Mathf.Max(1, m_CurrentStage), SaveData);
        }
        else if (SaveData.IsTeased && !SaveData.IsShownOnTease)
        {
            IsleView.Init(0, SaveData);
            IsleView.SetStage(1);
        }
        else if (SaveData.IsCompleted)
        {
            IsleView.Init(9, SaveData);
        }

        IsleView.rectTransform.SetAsFirstSibling();
    }

    /// <summary>
    /// The timer name is set before base.SpawnTimer runs. The spawned timer is kept as a
    /// DamselTimer and given the cycle lengths.
    /// </summary>
    protected override void SpawnTimer(bool conditionOnly = false)
    {
        m_TimerName = "CastleEventTimer";
        base.SpawnTimer(conditionOnly);

        if (Timer != null)
        {
            m_DamselTimer = Timer as DamselTimer;
            m_DamselTimer.SetDelayAndDuration(_delay, _duration);
        }
    }

    protected override void DespawnTimer()
    {
        base.DespawnTimer();
        if (m_DamselTimer == null)
            return;

        // Returns the damsel timer to the views pool.
        PoolManager.Pools["views"].Despawn(m_DamselTimer.transform);
    }

    /// <summary>
    /// Called every tick to give the timer the cycle lengths, the state and the cycle start.
    /// </summary>
    private void UpdateTimer()
    {
        if (m_DamselTimer == null)
            return;

        m_DamselTimer.SetDelayAndDuration(_delay, _duration);
        m_DamselTimer.SetDamselState(m_DamselState, m_CurrentStart);
    }

    /// <summary>
    /// The tick chain restarts only on an OFFLINE to ACTIVE change, so the previous state is
    /// captured before calling base.SetState.
    /// </summary>
    public override void SetState(LiveEventFlowState state)
    {
        LiveEventFlowState currentState = m_CurrentState;
        base.SetState(state);

        if ((currentState == LiveEventFlowState.OFFLINE && state == LiveEventFlowState.ACTIVE))
            StartChecking();
    }

    /// <summary>
    /// Spawns the isle view once from the views pool into the explore view content, then
    /// initialises it. Shown on tease uses the stored stage, at least 1, so -1 becomes 1. Teased
    /// but not shown starts at 0 and moves to 1. Completed uses 8.
    /// </summary>
    private void SpawnIsles()
    {
        if (IsleView != null)
            return;
        IsleView = PoolManager.Pools["views"]
            .Spawn("DamselIslandView", Game.ExploreView.GetContent()).GetComponent<DamselIsleView>();
        IsleView.rectTransform.anchoredPosition = m_IslePosition;

        if (SaveData.IsShownOnTease && !IsCompleted)
        {
            IsleView.Init(Mathf.Max(1, m_CurrentStage), SaveData);
        }
        else if (SaveData.IsTeased && !SaveData.IsShownOnTease && !IsCompleted)
        {
            IsleView.Init(0, SaveData);
            IsleView.SetStage(1);
        }
        else if (IsCompleted)
        {
            IsleView.Init(8, SaveData);
        }

        IsleView.rectTransform.SetAsFirstSibling();
    }

    /// <summary>
    /// Changes only explores whose blacklist state differs from the requested one; the nested
    /// checks amount to blacklisted != state. Explores are cancelled before being blacklisted.
    /// </summary>
    private void BlacklistQuarries(bool state)
    {
        foreach (Explore explore in QuarryExplores)
        {
            bool blacklisted = explore.IsBlacklisted();

            bool willBlacklist = state;

            if (explore != null)
            {
                if (blacklisted || willBlacklist)
                {
                    if (!blacklisted || !willBlacklist)
                    {
                        if (state)
                        {
                            explore.Cancel();
                        }

                        explore.Blacklist(willBlacklist);
                    }
                }
            }
        }
    }
}
