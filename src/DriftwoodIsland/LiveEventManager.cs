/*
 * Keeps a table of five scene-assigned LiveEventTrigger components, keyed by name, and refreshes
 * them from two sources: the live events returned by Collection and a "liveEvents" JSON value in
 * GlobalSettings. One coroutine, RefreshLiveEvent, waits until the game, loader, game data,
 * Hourglass and the Talrorix connection are all ready. It then loops: reload the triggers, refresh
 * the game, sleep until the nearest trigger transition, and request title data. Game changes,
 * settings updates and application resume all share the _refreshLiveEvent field, and each stops
 * the running loop before starting a new one. Reward forwards to one matching trigger and then
 * reloads all triggers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DriftwoodIsland.Data;
using DorneVo;

namespace DriftwoodIsland
{
    [Serializable]
    public class LiveEventManager : UIBehaviour
    {
        /// <summary>
        /// Static handle assigned in Awake, so the most recently awakened manager replaces any
        /// earlier one.
        /// </summary>
        public static LiveEventManager instance;

        /// <summary>
        /// Each of these five triggers must be assigned and carry a distinct name: Awake reads
        /// .name on each, and Dictionary.Add throws on a repeated key.
        /// </summary>
        public HalloweenLiveEvent halloweenLiveEvent;
        public WinterLiveEvent winterLiveEvent;
        public ChristmasLiveEvent christmasLiveEvent;
        public ValentinesLiveEvent valentinesLiveEvent;
        public XmasLiveEvent xmasLiveEvent;

        /// <summary>
        /// Becomes true the first time the refresh loop finishes computing a sleep delay with a
        /// connection present; nothing here sets it back to false.
        /// </summary>
        bool _isReady;
        public bool IsReady
        {
            get
            {
                return _isReady;
            }
        }

        /// <summary>
        /// Replaced in UpdateTriggers only when the JSON parses to a non-null object, so a missing
        /// or bad value keeps the last good settings.
        /// </summary>
        private LiveEventsSettings settings = new LiveEventsSettings();
        /// <summary>
        /// Keyed by trigger name; live events, settings entries and GetLiveEventTriggerByName all
        /// match against this key exactly.
        /// </summary>
        public Dictionary<string, LiveEventTrigger> triggers = new Dictionary<string, LiveEventTrigger>();

        /// <summary>
        /// Returns null instead of throwing when no trigger has exactly this name.
        /// </summary>
        public LiveEventTrigger GetLiveEventTriggerByName(string name)
        {
            LiveEventTrigger ret;
            if (triggers.TryGetValue(name, out ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the trigger table from the serialized fields on every Awake, discarding
        /// anything added before.
        /// </summary>
        protected override void Awake()
        {
            instance = this;

            base.Awake();

            this.settings = new LiveEventsSettings();
            this.triggers = new Dictionary<string, LiveEventTrigger>();

            this.triggers.Add(this.xmasLiveEvent.name, this.xmasLiveEvent);
            this.triggers.Add(this.halloweenLiveEvent.name, this.halloweenLiveEvent);
            this.triggers.Add(this.winterLiveEvent.name, this.winterLiveEvent);
            this.triggers.Add(this.christmasLiveEvent.name, this.christmasLiveEvent);
            this.triggers.Add(this.valentinesLiveEvent.name, this.valentinesLiveEvent);

            // Stops any refresh coroutine whose handle is already held before the table is used
            // again.
            if (_refreshLiveEvent != null)
            {
                StopCoroutine(_refreshLiveEvent);
            }
        }

        protected override void Start()
        {
            base.Start();

            // The refresh loop starts only from game-change events, settings updates or
            // application resume, not directly here.
            Game.OnGameChanged.AddListener(OnGameReady);
        }

        /// <summary>
        /// The bool argument is not read; every game change restarts the loop from its readiness
        /// wait.
        /// </summary>
        private void OnGameReady(bool isReady)
        {
            if (_refreshLiveEvent != null)
            {
                StopCoroutine(_refreshLiveEvent);
                _refreshLiveEvent = null;
            }

            StartCoroutine(_refreshLiveEvent = this.RefreshLiveEvent());
        }

        protected override void OnDestroy()
        {
            // Pairs with the AddListener in RefreshLiveEvent, so a destroyed manager stops
            // receiving settings updates.
            GlobalSettings.OnUpdate.RemoveListener(OnUpdateTrigger);
            base.OnDestroy();
        }

        /// <summary>
        /// Events whose Name matches no trigger are skipped silently.
        /// </summary>
        private void UpdateTriggersWithLiveEvents()
        {
            List<LiveEvent> events = Collection.GetLiveEvents();

            foreach (LiveEvent evt in events)
            {
                LiveEventTrigger trigger = null;

                if (this.triggers.TryGetValue(evt.Name, out trigger))
                {
                    trigger.Load(evt);
                }
            }
        }

        /// <summary>
        /// Does nothing while there is no parsed settings list; settings entries without a matching
        /// trigger are skipped.
        /// </summary>
        private void UpdateTriggersWithSettings()
        {
            if (this.settings == null)
            {
                return;
            }

            if (this.settings.events == null)
            {
                return;
            }

            foreach (LiveEventSetting setting in this.settings.events)
            {
                LiveEventTrigger trigger = null;

                if (this.triggers.TryGetValue(setting.name, out trigger))
                {
                    trigger.Load(setting);
                }
            }
        }

        /// <summary>
        /// Live event data is loaded into the triggers first and settings second, so within one
        /// call each trigger gets Load(setting) after Load(evt). Does nothing until the Loader
        /// exists.
        /// </summary>
        private void UpdateTriggers()
        {
            if (Loader.Instance == null)
            {
                return;
            }

            this.UpdateTriggersWithLiveEvents();

            string settingsJson = GlobalSettings.GetString("liveEvents", null);

            if (settingsJson != null)
            {
                try
                {
                    LiveEventsSettings settingObj = JsonUtility.FromJson<LiveEventsSettings>(settingsJson);

                    if (settingObj != null)
                    {
                        this.settings = settingObj;
                    }
                }
                catch (Exception e)
                {
                    // Malformed JSON is only logged; the previous settings stay and are still
                    // applied below.
                    Debug.LogException(e);
                }
                finally
                {
                }
            }

            UpdateTriggersWithSettings();
        }

        /// <summary>
        /// Matches by substring, not equality: for example, eventId "xmas" would also match a
        /// trigger named "xmas2". Only the first match in enumeration order is rewarded, and
        /// triggers are reloaded even when nothing matched.
        /// </summary>
        public void Reward(string eventId, string rewardId, Base origin = null)
        {
            foreach (var pair in this.triggers)
            {
                if (pair.Value.name.Contains(eventId))
                {
                    pair.Value.Reward(rewardId, origin);
                    break;
                }
            }

            this.UpdateTriggers();
        }

        /// <summary>
        /// On resume (pause false), the loop restarts so the sleep is recomputed against the
        /// current time rather than continuing one begun before the pause.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                if (_refreshLiveEvent != null)
                {
                    this.StopCoroutine(_refreshLiveEvent);
                }

                this.StartCoroutine(_refreshLiveEvent = this.RefreshLiveEvent());
            }
        }

        /// <summary>
        /// Polled every frame by WaitUntil; every condition must hold at once before the loop
        /// proceeds.
        /// </summary>
        bool CheckStart()
        {
            return Game.Instance != null && Game.IsReady && !Game.IsSaving && Loader.Instance != null && Collection.IsGameDataLoaded && !Collection.DoUpgrade && Hourglass.IsChecked && SocialManager.GetConnection<TalrorixConnection>() != null;
        }

        /// <summary>
        /// A settings update restarts the loop, which waits on CheckStart again before reloading
        /// triggers.
        /// </summary>
        void OnUpdateTrigger()
        {
            if (_refreshLiveEvent != null)
            {
                StopCoroutine(_refreshLiveEvent);
            }

            StartCoroutine(_refreshLiveEvent = RefreshLiveEvent());
        }

        private System.Collections.IEnumerator _refreshLiveEvent;

        public System.Collections.IEnumerator RefreshLiveEvent()
        {
            yield return new WaitUntil(CheckStart);

            // Remove then add, so that restarting the coroutine many times leaves a single
            // subscription instead of stacking handlers.
            GlobalSettings.OnUpdate.RemoveListener(OnUpdateTrigger);
            GlobalSettings.OnUpdate.AddListener(OnUpdateTrigger);

            while (true)
            {
                this.UpdateTriggers();

                Game.Instance.Refresh();

                TalrorixConnection talrorix = SocialManager.GetConnection<TalrorixConnection>();

                if (talrorix != null)
                {
                    // Starts from one day (86400 seconds) and shrinks to the soonest transition
                    // across all triggers.
                    var delay = 24f * 60f * 60f;

                    foreach (var pair in this.triggers)
                    {
                        LiveEventTrigger trigger = pair.Value;
                        LiveEvent evt = trigger.LiveEvent;
                        LiveEventState state = trigger.GetState();
                        // Off and On leave the span at zero, which selects the one-minute poll
                        // below; Waiting measures until End and Preview until Start.
                        TimeSpan span = TimeSpan.Zero;
                        var updateDelay = (float)(24f * 60f * 60f);

                        switch (state)
                        {
                            case LiveEventState.Off:
                                break;

                            case LiveEventState.Waiting:
                                span = evt.End - Hourglass.ProjectedNow;
                                break;

                            case LiveEventState.Preview:
                                span = evt.Start - Hourglass.ProjectedNow;
                                break;

                            case LiveEventState.On:
                                break;
                        }

                        // Non-positive spans, including boundaries already passed, poll every 60
                        // s. Example: a Preview trigger starting in 90 s gives 90, and an On
                        // trigger gives 60, so the loop sleeps min(86400, 90, 60) = 60 s.
                        if (span <= TimeSpan.Zero)
                        {
                            updateDelay = (float)(1f * 60f);
                        }
                        else
                        {
                            updateDelay = (float)span.Duration().TotalSeconds;
                        }

                        // Keeps the smallest delay seen so far.
                        if (updateDelay <= delay)
                        {
                            delay = updateDelay;
                        }
                    }

                    _isReady = true;
                    yield return new WaitForSeconds(delay);

                    // After the sleep, title data is requested and the loop reloads the triggers
                    // with whatever data is current.
                    talrorix.GetTitleData();
                }
                else
                {
                    // No connection: retry on the next frame without sleeping.
                    yield return null;
                }
            }
        }
    }
}
