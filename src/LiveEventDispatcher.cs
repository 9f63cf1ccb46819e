/*
 * Drives a serialized list of LiveEventBase objects through a time-based flow: none, teasing,
 * active and ended, plus disabled and offline. Each state is computed from the event's setting and
 * Hourglass.ProjectedNow. Once Game.IsReady holds, OnSettingsUpdate reloads per-event settings
 * from the "liveEventSettings" JSON and runs a one-time init that starts every event. It then
 * launches one WaitForStateChange coroutine per event that has a setting; these sleep until the
 * next date, fire Tease, Activate or Shutdown, and chain a new coroutine. initDone and each
 * event's WasOfflineDuringInit let events that were offline at init be started again later. The
 * remaining public methods aggregate map data, timers and rewards, or reach specific events by id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;

public class LiveEventDispatcher : MonoBehaviour
{
    [SerializeField]
    List<LiveEventBase> m_LiveEvents;

    public const string NORMAL_SOCK = "part_normal_sock";
    public const string GOLDEN_SOCK = "part_golden_sock";

    /// <summary>
    /// Handles of running WaitForStateChange coroutines, including chained ones. WaitForChanges
    /// stops every handle before creating new ones, so each event keeps one active watcher.
    /// </summary>
    List<Coroutine> m_WaitForEvent = new List<Coroutine>();

    public List<LiveEventBase> LiveEvents { get { return m_LiveEvents; } }
    /// <summary>
    /// Readiness follows Game.IsReady directly and is re-read on every access.
    /// </summary>
    bool m_Ready { get { return Game.IsReady; } }

    /// <summary>
    /// True only once the game is ready and InitLiveEvents has run; RestartEvents clears initDone,
    /// so this stays false until the next init.
    /// </summary>
    public bool IsReady { get { return m_Ready && initDone; } }

    // flags to detect offline information
    // if the player was offline when the init was called
    // we retrigger everything

    // if settings loaded later we need to retrigger init
    bool settingsUpdatedOnce;
    bool initDone;

    static public LiveEventDispatcher instance;

    /// <summary>
    /// Both handlers are subscribed before the game is ready. They return early until m_Ready, and
    /// the coroutine below enters standby once readiness arrives.
    /// </summary>
    void Awake()
    {
        instance = this;
        initDone = false;
        settingsUpdatedOnce = false;

        // we need an update when readin settings
        GlobalSettings.OnUpdate.AddListener(OnSettingsUpdate);
        Game.OnGameChanged.AddListener(OnGameChanged);

        StartCoroutine(WaitAndStartLiveEvents());
    }

    /// <summary>
    /// Marks every event offline when the Hourglass is not enforced, then still runs the settings
    /// path, which inits once and restarts the watchers.
    /// </summary>
    void SetToStandby()
    {
        if (!Hourglass.IsEnforced)
        {
            SetToOffline();
        }

        OnSettingsUpdate();
    }

    // wait for progressing the flow of all live events
    void WaitForChanges()
    {
        // Stops every previous watcher so that restarting does not leave two coroutines advancing
        // the same event.
        foreach (Coroutine t in m_WaitForEvent)
        {
            if (t != null)
            {
                StopCoroutine(t);
            }
        }

        m_WaitForEvent = new List<Coroutine>();
        foreach (LiveEventBase liveEvent in LiveEvents)
        {
            if (liveEvent.Setting == null)
            {
                continue;
            }

            // After init, an event flagged as offline during init is started again here, so it can
            // leave the offline state once time is enforced.
            if (initDone && liveEvent.WasOfflineDuringInit)
            {
                StartLiveEvent(liveEvent);
            }

            m_WaitForEvent.Add(StartCoroutine(WaitForStateChange(liveEvent)));
        }
    }

    /// <summary>
    /// Settings are reloaded before init, so Init and StartLiveEvent see the new dates. Init runs
    /// once per initDone cycle, while watchers restart on every call.
    /// </summary>
    void OnSettingsUpdate()
    {
        if (!m_Ready)
        {
            return;
        }

        ReloadSettings();

        if (!initDone)
        {
            // setup events
            InitLiveEvents();
            initDone = true;
        }

        // start observing changes between states for live events
        WaitForChanges();
    }

    /// <summary>
    /// Only sets state; running watchers are left as they are.
    /// </summary>
    void SetToOffline()
    {
        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            liveEvent.SetState(LiveEventFlowState.OFFLINE);
        }
    }

    /// <summary>
    /// Ignored before the first init. Afterwards, losing Hourglass enforcement marks everything
    /// offline, while having it reruns the settings path and restarts the watchers.
    /// </summary>
    void OnGameChanged(bool change)
    {
        if (!m_Ready || !initDone)
        {
            return;
        }

        if (!Hourglass.IsEnforced)
        {
            SetToOffline();
        }
        else
        {
            OnSettingsUpdate();
        }
    }

    /// <summary>
    /// Each event takes the entry whose name equals its Id; events without an entry keep their
    /// current setting. A null parse or an empty list leaves every setting untouched.
    /// </summary>
    void ReloadSettings()
    {
        string json = GlobalSettings.GetString("liveEventSettings", null);
        LiveEventsSettings liveEventSettings = JsonUtility.FromJson<LiveEventsSettings>(json);
        Debug.Log(json);
        if (liveEventSettings == null || liveEventSettings.events == null || liveEventSettings.events.Count == 0)
        {
            Debug.Log("something went wrong with live event settings");
            return;
        }
        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            LiveEventSetting setting = liveEventSettings.events.Find(x => x.name == liveEvent.Id);
            if (setting != null)
            {
                Debug.Log("update setting of " + liveEvent.Id);
                liveEvent.UpdateSetting(setting);
            }
        }
    }

    public void Save()
    {
        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            liveEvent.Save();
        }
    }

    void LoadSaveData()
    {
    }

    /// <summary>
    /// Waits frame by frame for the game to be ready, then enters standby once.
    /// </summary>
    IEnumerator WaitAndStartLiveEvents()
    {
        yield return new WaitUntil(() => m_Ready);

        SetToStandby();
    }

    /// <summary>
    /// One step of an event's flow: record the current state, wait in real time until the next
    /// boundary date, fire the transition, wait one more second so FlowState is past the boundary,
    /// then chain a new watcher. Example: a teasing event starting 300 s ahead waits 300 s,
    /// activates, waits 1 s, and the chained watcher sees ACTIVE and waits until EndDateNew.
    /// OFFLINE falls to default and chains nothing.
    /// </summary>
    IEnumerator WaitForStateChange(LiveEventBase liveEvent)
    {
        Debug.Log("Courutine wait: " + liveEvent.Id + " -> " + FlowState(liveEvent, true));
        liveEvent.SetState(FlowState(liveEvent));

        switch (FlowState(liveEvent, true))
        {
            case LiveEventFlowState.DISABLED:
                liveEvent.Disable();
                break;
            case LiveEventFlowState.NONE:
                // wait until time
                yield return new WaitForSecondsRealtime((float)(liveEvent.Setting.TeaseDate - Hourglass.ProjectedNow).TotalSeconds);

                // event has teased
                liveEvent.Tease();

                // wait
                yield return new WaitForSeconds(1f);
                liveEvent.SetState(FlowState(liveEvent));
                m_WaitForEvent.Add(StartCoroutine(WaitForStateChange(liveEvent)));

                break;
            case LiveEventFlowState.TEASING:

                // wait until time
                yield return new WaitForSecondsRealtime((float)(liveEvent.Setting.StartDate - Hourglass.ProjectedNow).TotalSeconds);

                // event has started
                liveEvent.Activate();

                // wait
                yield return new WaitForSeconds(1f);
                liveEvent.SetState(FlowState(liveEvent));
                m_WaitForEvent.Add(StartCoroutine(WaitForStateChange(liveEvent)));

                break;
            case LiveEventFlowState.ACTIVE:

                // A permanent event has no end date to wait for, so its watcher finishes while it
                // stays active.
                if (liveEvent.IsPermanent)
                {
                    yield break;
                }

                // wait until time
                yield return new WaitForSecondsRealtime((float)(liveEvent.Setting.EndDateNew - Hourglass.ProjectedNow).TotalSeconds);

                // event has ended
                liveEvent.SetState(FlowState(liveEvent));
                // The state is refreshed from the clock before Shutdown runs.
                liveEvent.Shutdown();

                break;
            // Already over when the watcher started: record the state and shut down without
            // chaining.
            case LiveEventFlowState.ENDED:
                liveEvent.SetState(FlowState(liveEvent));
                liveEvent.Shutdown();

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Every event is initialized and started, including those without a setting; FlowState reports
    /// NONE for those, so they receive Wait().
    /// </summary>
    void InitLiveEvents()
    {
        int activated = 0;

        Debug.Log(Hourglass.ProjectedNow);
        Debug.Log(System.DateTime.UtcNow);
        Debug.Log(System.DateTime.Now);

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            liveEvent.Init();

            StartLiveEvent(liveEvent);
        }
    }

    /// <summary>
    /// Maps the current flow state to one action. For ACTIVE, Tease runs first if it never
    /// happened, so an event whose tease window passed while the game was closed is still teased
    /// before activation.
    /// </summary>
    public void StartLiveEvent(LiveEventBase liveEvent)
    {
        Debug.Log("Start event: " + liveEvent.Id + " -> " + FlowState(liveEvent, true));
        switch (FlowState(liveEvent))
        {
            case LiveEventFlowState.DISABLED:
                liveEvent.Disable();
                break;
            case LiveEventFlowState.NONE:
                liveEvent.Wait();
                break;
            case LiveEventFlowState.TEASING:
                liveEvent.Tease();
                break;
            case LiveEventFlowState.ACTIVE:
                if (!liveEvent.IsTeased)
                {
                    liveEvent.Tease();
                }

                liveEvent.Activate();
                break;
            case LiveEventFlowState.ENDED:

                liveEvent.Shutdown();

                break;
            case LiveEventFlowState.OFFLINE:
                liveEvent.OnOffline();
                // The OR keeps the flag once raised; it is raised only for events found offline
                // before initDone is set, that is, during InitLiveEvents.
                liveEvent.WasOfflineDuringInit |= !initDone;

                break;
            default:
                break;
        }
    }

    public void ClearEvents()
    {
        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            liveEvent.ClearSaveData();
        }
    }

    /// <summary>
    /// Clears initDone so the next settings update reruns InitLiveEvents; running watchers continue
    /// until WaitForChanges replaces them.
    /// </summary>
    public void RestartEvents()
    {
        initDone = false;
        StartCoroutine(WaitAndStartLiveEvents());
    }

    /// <summary>
    /// Precedence: no setting gives NONE, then manualDisable gives DISABLED, then an unenforced
    /// Hourglass gives OFFLINE, then the date windows. Comparisons are strict, so exactly at a
    /// boundary the result is NONE. Example with tease 10:00, start 12:00, end 18:00: 09:00 is
    /// NONE, 11:00 TEASING, 13:00 ACTIVE and 19:00 ENDED. A permanent event is ACTIVE at any time
    /// after StartDate.
    /// </summary>
    public LiveEventFlowState FlowState(LiveEventBase liveEventBase, bool debug = false)
    {

        LiveEventSetting setting = liveEventBase.Setting;

        // can happen at init, when not everything is loaded
        if (setting == null)
        {
            Debug.Log("no setting found, return null -> " + liveEventBase.Id);
            return LiveEventFlowState.NONE;
        }

        if (setting.manualDisable)
        {
            return LiveEventFlowState.DISABLED;
        }

        // events are offline when the hourglass is not checked and we dont have internet
        if (!Hourglass.IsEnforced)
        {
            return LiveEventFlowState.OFFLINE;
        }

        LiveEventFlowState state = LiveEventFlowState.NONE;

        if (debug)
        {
            Debug.Log("now: " + Hourglass.ProjectedNow);
            Debug.Log("tease: " + setting.TeaseDate);
            Debug.Log("start: " + setting.StartDate);
            Debug.Log("end: " + setting.EndDateNew);
        }

        System.DateTime timeFlowNow = Hourglass.ProjectedNow;

        // Checked first, so a permanent event never reaches ENDED.
        if (liveEventBase.IsPermanent && timeFlowNow > setting.StartDate)
        {
            state = LiveEventFlowState.ACTIVE;
        }
        else if (timeFlowNow > setting.TeaseDate && timeFlowNow < setting.StartDate)
        {
            state = LiveEventFlowState.TEASING;
        }
        else if (timeFlowNow > setting.StartDate && timeFlowNow < setting.EndDateNew)
        {
            state = LiveEventFlowState.ACTIVE;
        }
        else if (timeFlowNow > setting.EndDateNew)
        {
            state = LiveEventFlowState.ENDED;
        }

        return state;
    }

    /// <summary>
    /// Returns null when no event has Id "xmas"; otherwise the rewards of that event cast to
    /// XmasEvent.
    /// </summary>
    public XmasRewards GetXmasRewards()
    {
        LiveEventBase xmasEvent = m_LiveEvents.Find(x => x.Id == "xmas");

        if (xmasEvent == null)
        {
            return null;
        }

        XmasRewards ret = (xmasEvent as XmasEvent).rewards;

        return ret;
    }

    /// <summary>
    /// Concatenates every event's stamps in list order; the map point and fog lists below are built
    /// the same way.
    /// </summary>
    public List<Vector3> GetMapStamps()
    {
        List<Vector3> stamps = new List<Vector3>();

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            stamps.AddRange(liveEvent.GetMapStamps());
        }

        return stamps;
    }

    public List<Vector3> GetMapPoints()
    {
        List<Vector3> points = new List<Vector3>();

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            points.AddRange(liveEvent.GetMapPoints());
        }

        return points;
    }

    public List<Vector3> GetMapFOWs()
    {
        List<Vector3> fows = new List<Vector3>();

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            fows.AddRange(liveEvent.GetMapFOWs());
        }

        return fows;
    }

    /// <summary>
    /// Events without a timer are skipped.
    /// </summary>
    public List<LiveEventTimer> GetTimers()
    {
        var ret = new List<LiveEventTimer>();

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            if (liveEvent.Timer != null)
            {
                ret.Add(liveEvent.Timer);
            }
        }

        return ret;
    }

    /// <summary>
    /// Plays the next queued item for each event currently marked as new.
    /// </summary>
    public void PlayQueued()
    {
        var mapOverrideList = GetMapOvverrideList();

        foreach (LiveEventBase liveEvent in mapOverrideList)
        {
            if (liveEvent.MarkedForNew())
            {
                liveEvent.PlayNext();
            }
        }
    }

    public List<LiveEventBase> GetMapOvverrideList()
    {
        var mapOverrideList = new List<LiveEventBase>();

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            if (liveEvent.MarkedForNew())
            {
                mapOverrideList.Add(liveEvent);
            }
        }

        return mapOverrideList;
    }

    /// <summary>
    /// Requires an exact Id match; only the first matching event is rewarded.
    /// </summary>
    public void Reward(string eventId, string rewardId, global::DriftwoodIsland.Data.Base origin = null)
    {
        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            if (liveEvent.Id == eventId)
            {
                liveEvent.Reward(rewardId, origin);
                break;
            }
        }
    }

    /// <summary>
    /// False when the event is absent or has no save data; otherwise its completion flag.
    /// </summary>
    public bool ShowHalloweenMonster()
    {
        LiveEventBase halloweenEvent = m_LiveEvents.Find(x => x.Id == "halloween_2017");

        if (halloweenEvent == null || halloweenEvent.SaveData == null)
        {
            return false;
        }

        return halloweenEvent.SaveData.IsCompleted;
    }

    /// <summary>
    /// True only when the winter event is completed and HaveDragon is true.
    /// </summary>
    public bool ShowDragon()
    {
        LiveEventBase event_ = m_LiveEvents.Find(x => x.Id == "winter");

        if (event_ == null || event_.SaveData == null)
        {
            return false;
        }

        WinterEvent winterEvent = event_ as WinterEvent;

        return winterEvent.SaveData.IsCompleted && winterEvent.HaveDragon();
    }

    /// <summary>
    /// Same checks as ShowDragon, but with HaveYeti.
    /// </summary>
    public bool ShowYeti()
    {
        LiveEventBase event_ = m_LiveEvents.Find(x => x.Id == "winter");

        if (event_ == null || event_.SaveData == null)
        {
            return false;
        }

        WinterEvent winterEvent = event_ as WinterEvent;

        return winterEvent.SaveData.IsCompleted && winterEvent.HaveYeti();
    }

    /// <summary>
    /// No-op when there is no "castle" event.
    /// </summary>
    public void ShowDamselQuarry()
    {
        LiveEventBase event_ = m_LiveEvents.Find(x => x.Id == "castle");

        if (event_ == null)
        {
            return;
        }

        (event_ as DamselLiveEvent).ShowQuarry();
    }

    public void SetDamselStage(int stage)
    {
        LiveEventBase event_ = m_LiveEvents.Find(x => x.Id == "castle");

        if (event_ == null)
        {
            return;
        }

        (event_ as DamselLiveEvent).SetStage(stage);
    }

    /// <summary>
    /// Returns the Tag of the first event, in list order, that has started and whose EndDateNew is
    /// still ahead; null if there is none or the game is not ready.
    /// </summary>
    public string CheckFlavor()
    {
        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            if (Game.IsReady)
            {
                if (liveEvent.SaveData != null &&
                    liveEvent.Setting != null &&
                    liveEvent.SaveData.IsStarted &&
                    Hourglass.ProjectedNow < liveEvent.Setting.EndDateNew)
                {
                    return liveEvent.Tag;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The report always begins with the current time, so every event adds a blank-line separator,
    /// even one skipped for lacking a setting. Remaining times are whole seconds truncated toward
    /// zero, negative once a date has passed.
    /// </summary>
    public string DebugEvents()
    {
        string debug = "Current time: " + Hourglass.ProjectedNow.ToString() + "\n";

        foreach (LiveEventBase liveEvent in m_LiveEvents)
        {
            if (debug != string.Empty)
            {
                debug += "\n\n";
            }

            if (liveEvent.Setting == null)
            {
                continue;
            }

            debug += "--- " + liveEvent.Id + " ---:\n";

            debug += "Start: " + liveEvent.Setting.start + "\n";
            debug += "State: " + FlowState(liveEvent) + "\n";
            debug += "Showing timer: " + (liveEvent.Timer != null ? liveEvent.Timer.IsShowing.ToString() : "nope") + "\n";

            debug += "Is completed " + liveEvent.SaveData.IsCompleted + "\n";

            if (liveEvent.SaveData.IsTeased)
            {
                debug += "Already teased\n";
                debug += "Shown on tease " + liveEvent.SaveData.IsShownOnTease + "\n";
            }
            else
            {
                debug += "Tease in " + (int)(liveEvent.Setting.TeaseDate - Hourglass.ProjectedNow).TotalSeconds + "seconds.\n";
            }

            if (liveEvent.SaveData.IsStarted)
            {
                debug += "Already started\n";
                debug += "Shown on start " + liveEvent.SaveData.IsShownOnStarted + "\n";
            }
            else
            {
                debug += "Start in " + (int)(liveEvent.Setting.StartDate - Hourglass.ProjectedNow).TotalSeconds + "seconds.\n";
            }

            if (liveEvent.IsPermanent)
            {
                debug += "Event is permanent.\n";
            }
            else
            {
                if (liveEvent.SaveData.IsEnded)
                {
                    debug += "Already ended\n";
                }
                else
                {
                    debug += "End in " + (int)(liveEvent.Setting.EndDateNew - Hourglass.ProjectedNow).TotalSeconds + "seconds.\n";
                }
            }
        }

        return debug;
    }
}
