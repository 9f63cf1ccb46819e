/*
 * Runs a grid-based garden puzzle screen in Unity. It builds state and transition tables from
 * chain configs, restores or starts a level, and reacts to level updates, purchases and level
 * endings. Awake lays out the view, and Init must come next: it starts InitCoroutine, which
 * creates the GardenModel, may download level CSV data, merges chains and specials into states and
 * additions, and sorts animation frames. It then initializes popup, storages, board and header,
 * and either restores a save or shows the welcome popup. Play state lives in model and is read
 * back into a GardenSaveGame that SaveLocal stores in PlayerPrefs under "garden_save". Outside
 * systems are reached only through the public UnityEvents, and Destroy detaches them all and tears
 * down child components and the pooler.
 */
using UnityEngine;
using UnityEngine.UI;

using VelmeRel.Game.Utils;
using UnityEngine.Events;
using System;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using System.Linq;

namespace VelmeRel.Game.Garden {
    public class GameGarden : BaseBehaviour {
        /// <summary>
        /// The events are created in code and excluded from serialization, so inspector wiring
        /// never replaces them. Destroy removes all listeners from each of the ten.
        /// </summary>
        [NonSerialized]
        public UnityEvent OnClose = new UnityEvent();
        [NonSerialized]
        public UnityEvent OnLevelCompleted = new UnityEvent();
        [NonSerialized]
        public UnityEvent OnPackEvent = new UnityEvent();
        [NonSerialized]
        public GameGardenRewardEvent OnReward = new GameGardenRewardEvent();
        [NonSerialized]
        public UnityEventGameObject OnRewardDestroy = new UnityEventGameObject();
        [NonSerialized]
        public GameGardenSpendGemsEvent OnSpendGems = new GameGardenSpendGemsEvent();
        [NonSerialized]
        public UnityEventString OnStory = new UnityEventString();
        [NonSerialized]
        public UnityEvent OnCageUnlock = new UnityEvent();
        [NonSerialized]
        public UnityEvent OnCharactersUnlock = new UnityEvent();
        [NonSerialized]
        public GardenAnalyticsEvent OnAnalytics = new GardenAnalyticsEvent();

        /// <summary>
        /// Set by Init. It decides whether the debugs objects are shown.
        /// </summary>
        [HideInInspector]
        public bool debug;

        [Header("References")]
        [SerializeField] public Image background;
        [SerializeField] public new Camera cameraFront;
        [SerializeField] public RectTransform panel;
        [SerializeField] public GardenBoard board;
        /// <summary>
        /// Init picks the entry flagged isMain as storageMain. The others are secondary slots that
        /// OnLevelUpdate activates only when the STORAGE feature is unlocked.
        /// </summary>
        [SerializeField] public GardenStorage[] storage;
        [SerializeField] public GardenHeader header;
        [SerializeField] public GardenPopup popup;
        [SerializeField] public ParticleView particles;
        [SerializeField] public SpriteCollection spriteCollection;
        /// <summary>
        /// Hidden in Awake, then shown or hidden again in Init depending on the debug flag.
        /// </summary>
        [SerializeField] public GameObject[] debugs;
        [SerializeField] public SnapshotFactory snapshotFactory;

        [Header("Settings")]
        [SerializeField] public Sprite[] backgrounds;
        [SerializeField] public int sizeX;
        [SerializeField] public int sizeY;
        [SerializeField] public int tileSizeX;
        [SerializeField] public int tileSizeY;
        
        [Header("Predefined States / Additions / Animations")]
        public List<GardenState> states;
        /// <summary>
        /// Also extended in InitCoroutine with each chain's and special's addition. GetAddition
        /// searches this list.
        /// </summary>
        public List<GardenAddition> additions;
        public GardenStateTransition transitionVermin;
        public GardenStateTransition transitionShovel;
        public GardenStateTransition transitionNone;

        [Header("Chains")]
        public GardenChain[] chains;
        
        [Header("Chain Specials")]
        public GardenChain[] specials;

        [Header("Configs")]
        public GardenProduceConfig[] produce;
        public GardenRewardConfig[] rewards;
        /// <summary>
        /// Read by GetUnlockLevel and IsUnlockled. Only the first entry for each feature counts.
        /// </summary>
        public GardenFeatureUnlock[] features;

        [Header("Reward Icons")]
        [SerializeField] Sprite birdCommon;
        [SerializeField] Sprite birdRare;
        [SerializeField] Sprite birdEpic;
        [SerializeField] Sprite essenceCommon;
        [SerializeField] Sprite essenceRare;
        [SerializeField] Sprite essenceEpic;
        [SerializeField] Sprite generic;

        [HideInInspector]
        public GardenModel model;
        [HideInInspector]
        public GardenStorage storageMain;

        [Header("Specials")]
        public Button buttonPack;
        public GardenButton buttonDiscard;
        public GardenButton buttonShovel;
        public GardenButton buttonMoves;
        [HideInInspector]
        public GardenHand hand;

        [NonSerialized]
        public GardenSettings settings;

        /// <summary>
        /// Set through NoIntroToggle. When true, OnLevelUpdate skips the "level_start" popups and
        /// the first-level hand.
        /// </summary>
        [NonSerialized]
        bool noIntro;


        /// <summary>
        /// View vertical position offset
        /// to leave some space for possible notch or bang.
        /// </summary>
        float viewOffset = 5;


        /// <summary>
        /// The header's position as first laid out. OnScreenChanged keeps its x and recomputes y
        /// from it.
        /// </summary>
        private Vector2 originalAnchoredPosition;

        /// <summary>
        /// Non-null while a download started by OnLevelLoad runs, which keeps a second request from
        /// starting. The download awaited inside InitCoroutine is not stored here.
        /// </summary>
        private Coroutine loadLevelData;


        /// <summary>
        /// Stretches this view over its parent, hides the debug objects, places the header for the
        /// current screen and parks the panel off-screen until a level arrives.
        /// </summary>
        protected override void Awake() {
            transform.AsRectTransform().anchoredPosition = default(Vector2);

            base.Awake();

            // Anchors 0..1 with a zero sizeDelta make the rect fill its parent exactly.
            rectTransform.anchorMax = new Vector2(1f, 1f);
            rectTransform.anchorMin = new Vector2(0f, 0f);
            rectTransform.sizeDelta = Vector2.zero;

            foreach (GameObject go in debugs) {
                go.SetActive(false);
            }

            // Captured before OnScreenChanged moves the header, so later screen changes always
            // start from the authored position.
            originalAnchoredPosition = header.rectTransform.anchoredPosition;

            // Subscribing alone would wait for the next change, so the current settings are
            // applied once straight away.
            ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
            OnScreenChanged(ScreenDetector.DeviceScreenSettings);

            // Pushes the panel below by its own height plus viewOffset. A 400-high panel ends at y
            // = -405, and OnLevelUpdate later tweens it to +5.
            Vector2 p = panel.anchoredPosition;
            p.y = -panel.rect.height - viewOffset;
            panel.anchoredPosition = p;
        }

        /// <summary>
        /// Sets the header's resting y to its height plus viewOffset, plus 23 when the screen has a
        /// bang. A 100-high header gets 105, or 128 with a bang. OnLevelUpdate later tweens it to
        /// -5 or -28.
        /// </summary>
        void OnScreenChanged(DeviceScreenSettings screenSettings) {
            Vector2 p = originalAnchoredPosition;
            p.y = header.rectTransform.rect.height + viewOffset;

            if (screenSettings.hasBang) {
                p.y += 23;
            }

            header.rectTransform.anchoredPosition = p;
        }

        /// <summary>
        /// A null settings argument is replaced by a default GardenSettings, so settings is
        /// non-null from here on.
        /// </summary>
        public void Init(GardenSaveGame saveGame, bool debug, GardenSettings settings) {
            this.settings = settings ?? new GardenSettings();

            this.debug = debug;

            foreach (GameObject go in debugs) {
                go.SetActive(this.debug);
            }

            // Activated before StartCoroutine because Unity cannot start a coroutine on an
            // inactive GameObject.
            gameObject.SetActive(true);
            
            StartCoroutine(InitCoroutine(saveGame, this.settings.levelsUpdateUrl));
        }

        IEnumerator InitCoroutine(GardenSaveGame saveGame, string updateURL) {
            Debug.Log("Game INIT");
            // The popup definitions come from the "garden_popups" text asset in Resources.
            model = new GardenModel(this, Resources.Load<TextAsset>("garden_popups").text);

            // Downloads level data only when an update URL is set and either it differs from the
            // last URL cached successfully or the cache file is gone. Init waits for the download,
            // but a failed download does not stop it.
            if (!string.IsNullOrEmpty(updateURL)) {
                string loadedFrom = PlayerPrefs.GetString("garden_level_update_url", null);
                // Load new only if URL has changed or cache doesn't exist
                if (updateURL != loadedFrom || !System.IO.File.Exists(Application.temporaryCachePath + System.IO.Path.DirectorySeparatorChar + "garden_levels.txt")) {
                    yield return LoadLevelData(updateURL, false);
                }
            }

            // Links each chain into the state graph: the source state gains the chain's entry
            // transition, and the chain's addition and states become searchable.
            for (int i = 0; i < chains.Length; i++) {
                GardenChain chain = chains[i];
                GardenState state = GetState(chain.sourceState);
                state.transitions.Add(chain.sourceTransition);
                additions.Add(chain.addition);
                states.AddRange(chain.states);
            }
            for (int i = 0; i < specials.Length; i++) {
                GardenChain special = specials[i];
                if (!string.IsNullOrEmpty(special.sourceState)) {
                    GardenState state = GetState(special.sourceState);
                    if (state != null) {
                        state.transitions.Add(special.sourceTransition);
                    }
                }
                additions.Add(special.addition);
                states.AddRange(special.states);
            }
            
            // Sort sprites array by name, otherwise it may play animation in wrong order.
			// (sorted alphabetically, needed for special transitions animations)
            foreach (GardenState state in states) {
                if (state.spriteAnimation != null && state.spriteAnimation.Length > 0) {
				    Array.Sort(state.spriteAnimation, (a,b) =>
                        a.name.CompareTo(b.name));
			    }
                // Every transition of every state, including those just added from chains, must
                // have a non-null animation array here.
                foreach (GardenStateTransition transition in state.transitions) {
                    Array.Sort(transition.animation, (a, b) =>
                        a.name.CompareTo(b.name));
                }
            }

            // Vermin Transition Sprites
            Array.Sort(transitionShovel.animation, (a, b) =>
                        a.name.CompareTo(b.name));
            Array.Sort(transitionVermin.animation, (a, b) =>
                        a.name.CompareTo(b.name));
            Array.Sort(transitionNone.animation, (a, b) =>
                        a.name.CompareTo(b.name));

            popup.Init(this);
            
            // If more than one storage is flagged isMain, the last one in the array becomes
            // storageMain.
            for (int i = 0; i < storage.Length; i++) {
                storage[i].Init(this);
                
                if (storage[i].isMain) {
					storageMain = storage[i];
				}
            }
            
            // Falls back to the first storage and flags it main, so the array must hold at least
            // one storage.
            if (storageMain == null) {
                storageMain = storage[0];
				storageMain.isMain = true;
                Debug.LogWarning("No storage marked as Main!");
			}
            
            board.Init(this);
            header.Init(this);

            // Registered before any level is loaded below, so a restored or welcome level also
            // runs OnLevelUpdate.
            model.OnLevelUpdate.AddListener(OnLevelUpdate);

            // A levelId of 0 means no level is in progress. Only the special item counts are kept,
            // and play starts from the welcome popup.
            if (saveGame != null) {
                if (saveGame != null && saveGame.levelId != 0) {
                    LoadGame(saveGame);
                }
                else {
                    if (saveGame != null) {
                        LoadSpecials(saveGame);
                    }
                    StartCoroutine(DoWelcome());
                }
            }
            else {
                // Without a save from the caller, the JSON written by SaveLocal is used, with the
                // same levelId rule.
                saveGame = GardenSaveGame.FromJson(PlayerPrefs.GetString("garden_save", null));
                if (saveGame != null && saveGame.levelId != 0) {
                    LoadGame(saveGame);
                }
                else {
                    if (saveGame != null) {
                        LoadSpecials(saveGame);
                    }
                    StartCoroutine(DoWelcome());
                }
            }
        }

        /// <summary>
        /// The short delay puts the welcome popup after the setup frame. Closing the popup loads
        /// level 1.
        /// </summary>
        IEnumerator DoWelcome() {
            yield return new WaitForSeconds(0.1f);
            AddPopup("welcome", null, delegate () {
                model.LoadLevel(debug ? 1 : 1);
            });
        }

        public void OnShow() {
            board.UpdatePositions();
        }

        /// <summary>
        /// Overwrites points on every reward entry with the given produce type, across all
        /// transitions of all chain states. Null chains, states, transitions and reward lists are
        /// skipped. Specials are not touched.
        /// </summary>
        public void SetRewardPoints(GardenProduceType type, int points) {
            foreach (GardenChain chain in chains) {
                if (chain == null || chain.states == null) {
                    continue;
                }

                foreach (GardenState state in chain.states) {
                    if (state == null || state.transitions == null) {
                        continue;
                    }

                    foreach (GardenStateTransition tr in state.transitions) {
                        if (tr == null || tr.reward == null) {
                            continue;
                        }

                        foreach (GardenStateReward stateReward in tr.reward) {
                            if (stateReward.produce == type) {
                                stateReward.points = points;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no level is loaded, when the board has no tiles yet, or when any step
        /// throws. The exception is logged, not rethrown.
        /// </summary>
        public GardenSaveGame GetSaveGame() {
            try {
                if (model.level == null) {
                    return null;
                }

                if (board.tiles == null) {
                    return null;
                }

                GardenSaveGame saveGame = new GardenSaveGame();
                saveGame.levelId = model.level.level;
                saveGame.cumulativeMoves = model.cumulativeMoves;
                saveGame.cumulativePoints = model.cumulativePoints;
                saveGame.moves = model.level.moves;
                saveGame.data = model.level.levelData;
                saveGame.specialDiscard = model.specialDiscardCount;
                saveGame.specialFiveMoves = model.specialFiveMoves;
                saveGame.specialBomb = model.specialBombCount;

                // Level goals
                List<int> goals = new List<int>();
                // Goals are flattened into pairs of produce and amount. Goals (3, 7) and (1, 2)
                // become [3, 7, 1, 2], which LoadGame reads back two at a time.
                foreach (GardenLevelGoal goal in model.level.goals) {
                    goals.Add((int)goal.produce);
                    goals.Add(goal.amount);
                }
                saveGame.goals = goals.ToArray();

                // The main storage's item goes to currentPiece and a non-main item goes to
                // storagePiece. Empty storages leave their field unset, and with several filled
                // non-main storages the last one wins.
                foreach (GardenStorage st in storage) {
                    if (st.item == null) {
                        continue;
                    }

                    if (st.isMain) {
                        saveGame.currentPiece = st.item.Encode();
                    }
                    else {
                        saveGame.storagePiece = st.item.Encode();
                    }
                }

                saveGame.boardState = board.Encode();

                return saveGame;
            }
            catch (Exception e) {
                Debug.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Cumulative counters and special counts are restored before LoadLevel, so the level
        /// update triggered by loading already sees them.
        /// </summary>
        public void LoadGame(GardenSaveGame saveGame) {
            Debug.Log("Load " + saveGame);
            model.cumulativeMoves = saveGame.cumulativeMoves;
            model.cumulativePoints = saveGame.cumulativePoints;

            LoadSpecials(saveGame);

            model.LoadLevel(saveGame.levelId, saveGame.data);
            // In-level progress is restored only when level data was saved. Otherwise the level
            // starts fresh with the restored counters.
            if (!string.IsNullOrEmpty(saveGame.data)) {
                model.level.moves = saveGame.moves;

                // Level goals
                if (saveGame.goals != null) {
                    // Expects the produce and amount pairs written by GetSaveGame. A produce the
                    // reloaded level has no goal for is ignored.
                    for (int i = 0; i < saveGame.goals.Length; i += 2) {
                        GardenLevelGoal goal = model.level.GetGoal((GardenProduceType)saveGame.goals[i]);
                        if (goal != null) {
                            goal.amount = saveGame.goals[i + 1];
                        }
                    }
                }

                // The board is rebuilt before the storages are refilled. Every non-main storage
                // receives the same storagePiece.
                board.Decode(saveGame.boardState);

                foreach (GardenStorage st in storage) {
                    if (st.isMain) {
                        st.AddTileEncoded(saveGame.currentPiece);
                    }
                    else {
                        st.AddTileEncoded(saveGame.storagePiece);
                    }
                }

                // Recomputes the score after goals and board are restored, so the display matches
                // the restored state.
                model.UpdateScore();
            }
        }

        /// <summary>
        /// Copies the three special item counts from the save and refreshes the buttons that show
        /// them.
        /// </summary>
        public void LoadSpecials(GardenSaveGame saveGame) {
            model.specialDiscardCount = saveGame.specialDiscard;
            model.specialFiveMoves = saveGame.specialFiveMoves;
            model.specialBombCount = saveGame.specialBomb;

            UpdateSpecialButtons();
        }

        /// <summary>
        /// A null save leaves the previous stored JSON in place, and an empty JSON string deletes
        /// the key. Exceptions are logged so that closing the game is never interrupted.
        /// </summary>
        public void SaveLocal() {
            try {
                GardenSaveGame saveGame = GetSaveGame();
                if (saveGame == null) {
                    return;
                }

                string json = saveGame.ToJson();
                if (string.IsNullOrEmpty(json)) {
                    PlayerPrefs.DeleteKey("garden_save");
                }
                else {
                    Debug.Log("Save garden to local");
                    PlayerPrefs.SetString("garden_save", json);
                }
                PlayerPrefs.Save();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }

            // Runs even after a failure, logging whatever is now stored under the key.
            Debug.Log("Verify save: " + PlayerPrefs.GetString("garden_save", null));
        }

        /// <summary>
        /// Round-trips the current state through a save object and loads it back into the model and
        /// board.
        /// </summary>
        public void SaveLoad() {
            GardenSaveGame saveGame = GetSaveGame();
            LoadGame(saveGame);
        }

        /// <summary>
        /// Remembers the current level, or 1 if none, so it can be reloaded with the new data when
        /// reload is true.
        /// </summary>
        IEnumerator LoadLevelData(string url, bool reload) {
            int loadLevel = 1;
            if (model.level != null) {
                loadLevel = model.level.level;
            }

            Debug.Log("Load levels from url: " + url);

            UnityWebRequest www = UnityWebRequest.Get(url);
            www.disposeDownloadHandlerOnDispose = true;
            yield return www.SendWebRequest();

            string levelText = null;
            // An empty error string means success. On failure the coroutine clears loadLevelData
            // and ends, and the model keeps its previous data.
            if (string.IsNullOrEmpty(www.error)) {
                Debug.Log("Levels loaded");
                levelText = www.downloadHandler.text;
                www.Dispose();
            }
            else {
                Debug.Log("Error loading levels: " + www.error);
                loadLevelData = null;
                www.Dispose();
                yield break;
            }

            if (!string.IsNullOrEmpty(levelText)) {
                // Splits on every common line ending: CRLF, LFCR, LF or CR.
                List<string> lines = new List<string>(Regex.Split(levelText, "\\r\\n|\\n\\r|\\n|\\r"));
                
                if (lines.Count <= 0) {
                    loadLevelData = null;
                    yield break;
                }

                List<string> lines2 = new List<string>();
                for (int i = 0; i < lines.Count; i++) {
                    // Splits on commas that have an even number of double quotes after them, so
                    // commas inside quoted fields stay in their field. Quotes are kept in the
                    // field text.
                    string[] row = Regex.Split(lines[i], ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                    // Rows with fewer than 26 fields are dropped, and extra fields are cut. A
                    // 30-field row is rejoined from its first 26 fields only.
                    if (row.Length < 26) {
                        continue;
                    }
                    lines2.Add(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22},{23},{24},{25}",
                        row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9],
                        row[10], row[11], row[12], row[13], row[14], row[15], row[16], row[17], row[18], row[19],
                        row[20], row[21], row[22], row[23], row[24], row[25]));
                }

                string result = string.Join("\n", lines2.ToArray());

                // Save this to local cache
                try {
                    // The URL is recorded only after the cache file is written, so a failed write
                    // makes InitCoroutine try the download again next time. The model still
                    // receives the data below.
                    System.IO.File.WriteAllText(Application.temporaryCachePath + System.IO.Path.DirectorySeparatorChar + "garden_levels.txt", result);
                    PlayerPrefs.SetString("garden_level_update_url", url);
                    PlayerPrefs.Save();
                }
                catch (Exception e) {
                    Debug.LogWarning("Cannot save loaded data: " + e.StackTrace);
                }

                model.SetData(result);
            }

            // With reload set, the remembered level is loaded again from the new data.
            if (reload) {
                model.LoadLevel(loadLevel);
            }

            loadLevelData = null;
        }

        /// <summary>
        /// Safe to call when no hand exists, and it always leaves hand null.
        /// </summary>
        public void RemoveHand() {
            if (hand != null) {
                hand.Destroy();
            }

            hand = null;
        }

        /// <summary>
        /// Runs on each level update. It slides the header to -5 (-28 with a bang) and the panel to
        /// +5 over 0.5 s with an OutBack ease, then refreshes the intro, background, buttons and
        /// unlocked features.
        /// </summary>
        private void OnLevelUpdate() {
            if (ScreenDetector.DeviceScreenSettings.hasBang) {
                header.rectTransform.DOAnchorPosY(-viewOffset - 23, 0.5f).SetEase(Ease.OutBack);
            }
            else {
                header.rectTransform.DOAnchorPosY(-viewOffset, 0.5f).SetEase(Ease.OutBack);
            }
            panel.DOAnchorPosY(viewOffset, 0.5f).SetEase(Ease.OutBack);

            RemoveHand();
            if (!noIntro) {
                // Level 1 adds a tutorial hand from the main storage to board tile [1, 2], so that
                // board must span at least 2 columns and 3 rows.
                if (model.level.level == 1) {
                    AddPopup("level_start", null, delegate () {
                        hand = Pooler.Spawn<GardenHand>("GardenHand", board.transform);
                        hand.Init(this);
                        hand.Animate(this.storageMain.rectTransform, this.board.tiles[1, 2].rectTransform);
                    });
                }
                else {
                    AddPopup("level_start");
                }
            }

            this.background.sprite = backgrounds[Mathf.Clamp(model.level.fieldSize, 0, backgrounds.Length - 1)];

            UpdateSpecialButtons();

            // Secondary storages follow the STORAGE unlock on every level update. The main storage
            // is never deactivated here.
            bool storageUnlocked = IsUnlockled(GardenFeature.STORAGE);
            foreach (GardenStorage st in storage) {
                if (st.isMain) {
                    continue;
                }
                st.Activated = storageUnlocked;
            }

            buttonPack.gameObject.SetActive(IsUnlockled(GardenFeature.CARDPACK));

            SendStartGameAnalytics();
        }

        /// <summary>
        /// Each button gets its owned count, its gem cost from GlobalSettings, its unlock level and
        /// unlocked flag. The last argument is true only when the configured cost is zero or more.
        /// Buttons that are unset, or a model not yet created, are skipped.
        /// </summary>
        void UpdateSpecialButtons() {
            if (buttonDiscard != null && model != null) {
                int cost = GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_NEW_TILE_COST);
                buttonDiscard.SetData(model.specialDiscardCount, cost, GetUnlockLevel(GardenFeature.SPECIAL_DISCARD), IsUnlockled(GardenFeature.SPECIAL_DISCARD), (cost >= 0));
            }
            if (buttonShovel != null && model != null) {
                int cost = GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_BOMB_COST);
                buttonShovel.SetData(model.specialBombCount, cost, GetUnlockLevel(GardenFeature.SPECIAL_BOMB), IsUnlockled(GardenFeature.SPECIAL_BOMB), (cost >= 0));
            }
            if (buttonMoves != null && model != null) {
                int cost = GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_MOVES_COST);
                buttonMoves.SetData(model.specialFiveMoves, cost, GetUnlockLevel(GardenFeature.SPECIAL_MOVES), IsUnlockled(GardenFeature.SPECIAL_MOVES), (cost >= 0));
            }
        }

        /// <summary>
        /// Returns the first configured unlock level for the feature, or -1 when none is
        /// configured.
        /// </summary>
        public int GetUnlockLevel(GardenFeature feature) {
            foreach (GardenFeatureUnlock unlock in features) {
                if (unlock.feature != feature) {
                    continue;
                }

                return unlock.unlockLevel;
            }

            return -1;
        }

        /// <summary>
        /// Unlocking is strict: with an unlockLevel of 3 the feature is available from level 4. It
        /// returns false when no level is loaded or the feature has no entry.
        /// </summary>
        public bool IsUnlockled(GardenFeature feature) {
            if (model.level == null) {
                return false;
            }

            int currentLevel = model.level.level;

            foreach (GardenFeatureUnlock unlock in features) {
                if (unlock.feature != feature) {
                    continue;
                }

                return currentLevel > unlock.unlockLevel;
            }

            return false;
        }


        #region Analytics

        void SendStartGameAnalytics() {
            if (model == null || model.level == null) {
                return;
            }
            
            Dictionary<string, object> eventProperties = new Dictionary<string, object> {
                { "level_id", model.level.level }
            };

            OnAnalytics.Invoke("garden_level_start", eventProperties);
        }

        void SendEndGameAnalytics(bool win) {
            if (model == null || model.level == null) {
                return;
            }

            // Seconds since the level's timeStarted, truncated to an int. Any exception gives a
            // duration of 0.
            int timeElapsedInTotalSeconds;
            try {
                timeElapsedInTotalSeconds = (int) (DateTime.Now - model.level.timeStarted).TotalSeconds;
            }
            catch {
                timeElapsedInTotalSeconds = 0;
            }

            // A reward-less level reports "none" as its reward.
            Dictionary<string, object> eventProperties = new Dictionary<string, object> {
                { "level_id", model.level.level },
                { "win",      win },
                { "moves",    model.level.movesMax },
                { "moves_left", model.level.moves },
                { "moves_bought", model.level.movesBought },
                { "tiles_bought", model.level.tilesBought },
                { "bombs_bought", model.level.bombsBought },
                { "combo_sun", model.level.comboSunCount },
                { "combo_rain", model.level.comboRainCount },
                { "combo_rainbow", model.level.comboRainbowCount },
                { "reward", (model.level.reward != null ? model.level.reward.unlockId : "none") },
                { "revision", model.level.revision },
                { "duration", timeElapsedInTotalSeconds },
                { "goals_missing", model.level.GoalsMissing }
            };

            OnAnalytics.Invoke("garden_level_end", eventProperties);
        }

        #endregion


        #region UI Callbacks

        public void OnDebug() {
        }

        /// <summary>
        /// Starts at most one download at a time. reload is true, so the current level restarts
        /// with the new data.
        /// </summary>
        public void OnLevelLoad() {
            if (loadLevelData == null) {
                loadLevelData = StartCoroutine(LoadLevelData("https://docs.google.com/spreadsheets/d/SPREADSHEET_ID/pub?gid=2031134884&single=true&output=csv", true));
            }
        }

        /// <summary>
        /// Saves before OnClose fires, so listeners can rely on the stored state being current.
        /// </summary>
        public void OnCloseClick() {
            AudioController.Play("button_click");
            SaveLocal();
            OnClose.Invoke();
        }

        public void OnHelp() {
            AudioController.Play("button_click");
            AddPopup("help");
        }

        public void OnPack() {
            AudioController.Play("button_click");
            OnPackEvent.Invoke();
        }

        public void UnlockCage() {
            OnCageUnlock.Invoke();
        }

        public void UnlockCharacters() {
            OnCharactersUnlock.Invoke();
        }

        /// <summary>
        /// A null object is ignored, so listeners never receive null.
        /// </summary>
        public void DestroyRewardView(GameObject go) {
            if (go != null) {
                OnRewardDestroy.Invoke(go);
            }
        }

        public void TriggerStory(string id) {
            OnStory.Invoke(id);
        }

        #endregion

        #region Debug callbacks

        public void SetMoves(int amount) {
            model.SetMoves(amount);
        }

        public void AddRainTile() {
            board.AddSpecialTile(GardenAdditionType.SPECIAL_RAIN, board.GetRandomTile());
        }

        public void AddSunTile() {
            board.AddSpecialTile(GardenAdditionType.SPECIAL_SUN, board.GetRandomTile());
        }

        public void AddRainbowTile() {
            board.AddSpecialTile(GardenAdditionType.SPECIAL_RAINBOW, board.GetRandomTile());
        }

        public void NoIntroToggle(bool toggle) {
            noIntro = toggle;
        }

        public void PreviousLevel(int count) {
            model.PreviousLevel(count);
        }

        public void NextLevel(int count = 1) {
            model.NextLevel(count);
        }

        public void RestartLevel() {
            model.RestartLevel();
        }

        /// <summary>
        /// Marks every goal as reached, adds a move and ends the level as a win. This only works
        /// while model.running is true.
        /// </summary>
        public void FinishLevel() {
            foreach (GardenLevelGoal goal in model.level.goals) {
                goal.amount = goal.target;
            }
            model.AddMove();
            EndGame(EndGameType.WIN);
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes before showing "tutorial_1", so the popup appears at
        /// most once per subscription.
        /// </summary>
        private void OnTileDrop() {
            board.OnTileDrop.RemoveListener(OnTileDrop);
            AddPopup("tutorial_1");
        }

        #endregion

        #region Popup Callbacks

        /// <summary>
        /// Checks whether popup with specified ID exists or not.
        /// </summary>
        public bool HasPopup(String id) {
            // A null id returns false instead of reaching the dictionary lookup.
            if (id == null) {
                return false;
            }

            return model.popups.ContainsKey(id);
        }

        /// <summary>
        /// A null or unknown id does nothing beyond a log line. Otherwise the popup is sized from
        /// the config, filled with the data and callback, shown, and the config's sound played if
        /// set.
        /// </summary>
        public void AddPopup(string id, object data = null, UnityAction callback = null) {
            if (id == null) {
                 return;
            }

            if (!model.popups.TryGetValue(id, out var config)) {
                Debug.Log("No popup with id " + id);
                return;
            }

            popup.transform.AsRectTransform().sizeDelta = new Vector2(config.width, config.height);
            popup.AddContent(config, data, callback);
            popup.Show();

            if (config.sound != null) {
                AudioController.Play(config.sound);
            }
        }

        /// <summary>
        /// An owned discard is used first and decremented. Otherwise gems are requested through
        /// OnSpendGems and the tile is discarded only on success. Both paths call BuyTile, which
        /// feeds the tiles_bought analytics.
        /// </summary>
        public void SpecialBuyDiscard() {
            AudioController.Play("button_click");
            if (model.specialDiscardCount > 0) {
                // use special discard
                model.level.BuyTile();
                storageMain.DiscardTile();

                // remove special discard
                model.specialDiscardCount--;
                UpdateSpecialButtons();
            }
            else {
                // buy
                OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_NEW_TILE_COST), "garden_discard_tile", "garden_level_" + model.level.level, delegate (bool success) {
                    if (success) {
                        model.level.BuyTile();
                        storageMain.DiscardTile();
                        UpdateSpecialButtons();
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing, not even the click sound, unless some board tile is in state "V".
        /// </summary>
        public void SpecialBuyShovel() {
            if (!board.HasState("V")) {
                return;
            }

            AudioController.Play("button_click");
            if (model.specialBombCount > 0) {
                // use special bomb
                model.level.BuyBomb();
                board.RemoveVermin();

                // remove special bomb
                model.specialBombCount--;
                UpdateSpecialButtons();
            }
            else {
                // buy
                OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_BOMB_COST), "garden_buy_bugspray", "garden_level_" + model.level.level, delegate (bool success) {
                    if (success) {
                        model.level.BuyBomb();
                        board.RemoveVermin();
                        UpdateSpecialButtons();
                    }
                });
            }
        } 

        /// <summary>
        /// Same as SpecialBuyShovel, but it also resumes play from an end-of-level popup. The
        /// popup's close callback is cleared before Hide, so hiding does not run the callback set
        /// by that popup. running is set again so a later EndGame is not ignored, and CheckEndGame
        /// re-evaluates the board.
        /// </summary>
        public void SpecialBuyShovelEnd() {
            AudioController.Play("button_click");
            if (model.specialBombCount > 0) {
                // use special bomb
                model.level.BuyBomb();
                board.RemoveVermin();
                
                model.running = true;

                popup.ClearCloseCallback();
                popup.Hide();

                StartCoroutine(CheckEndGame());

                // remove special bomb
                model.specialBombCount--;
                UpdateSpecialButtons();
            }
            else {
                // buy
                OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_BOMB_COST), "garden_buy_bugspray_end", "garden_level_" + model.level.level, delegate (bool success) {
                    if (success) {
                        model.level.BuyBomb();
                        board.RemoveVermin();

                        model.running = true;

                        popup.ClearCloseCallback();
                        popup.Hide();

                        StartCoroutine(CheckEndGame());

                        UpdateSpecialButtons();
                    }
                });
            }
        }

        /// <summary>
        /// Adds 5 moves, taking an owned bundle first and otherwise buying through OnSpendGems.
        /// Only the owned path decrements the count.
        /// </summary>
        public void SpecialBuyMoves() {
            AudioController.Play("button_click");
            if (model.specialFiveMoves > 0) {
                // use special five moves
                model.level.BuyMoves(5);

                // remove special five moves
                model.specialFiveMoves--;
                UpdateSpecialButtons();
            }
            else {
                // buy
                 OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_MOVES_COST), "garden_buy_moves_5", "garden_level_" + model.level.level, delegate (bool success) {
                    if (success) {
                        model.level.BuyMoves(5);
                        UpdateSpecialButtons();
                    }
                });
            }
        }

        /// <summary>
        /// Adds 5 moves and resumes play from an end-of-level popup, with the same
        /// clear-hide-recheck order as SpecialBuyShovelEnd.
        /// </summary>
        public void SpecialBuyMovesEnd() {
            AudioController.Play("button_click");
            if (model.specialFiveMoves > 0) {
                // use special five moves
                model.level.BuyMoves(5);

                model.running = true;

                popup.ClearCloseCallback();
                popup.Hide();

                StartCoroutine(CheckEndGame());

                // remove special five moves
                model.specialFiveMoves--;
                UpdateSpecialButtons();
            }
            else {
                // buy
                OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_MOVES_COST), "garden_buy_moves_5_end", "garden_level_" + model.level.level, delegate (bool success) {
                    if (success) {
                        model.level.BuyMoves(5);

                        model.running = true;

                        popup.ClearCloseCallback();
                        popup.Hide();

                        StartCoroutine(CheckEndGame());

                        UpdateSpecialButtons();
                    }
                });
            }
        }

        /// <summary>
        /// Waits one frame so changes made this frame reach the board before it checks again for an
        /// end state.
        /// </summary>
        IEnumerator CheckEndGame() {
            yield return null;
            board.CheckEndGame();
        }

        #endregion

        #region Level End

        /// <summary>
        /// Ignored when play is not running or the type is NONE. Clearing running blocks re-entry.
        /// StopAllCoroutines cancels every coroutine on this behaviour, including a pending
        /// CheckEndGame or a level download in progress.
        /// </summary>
        public void EndGame(EndGameType endGame) {
            if (!model.running || endGame == EndGameType.NONE) {
                return;
            }

            RemoveHand();
            model.running = false;
            StopAllCoroutines();
            StartCoroutine(EndGameCoroutine(endGame));
        }

        IEnumerator EndGameCoroutine(EndGameType endGame) {
            if (endGame == EndGameType.NONE) {
                model.running = true;
                yield break;
            }
            
            // Waits 1.5 s, then until no popup content remains, so the result popup never stacks
            // on an open one.
            yield return new WaitForSeconds(1.5f);
            yield return new WaitWhile(() => popup.HasContent);

            popup.ShowShade();

            // Exit event
            if (endGame == EndGameType.WIN) {
                // A win reports analytics at once, while losses report only when their popup is
                // closed.
                SendEndGameAnalytics(win: true);

                GardenReward reward = model.level.reward;
                if (reward != null) {
                    // For unlock rewards, ids "C_U2" and "C_U5" raise their matching events, and
                    // any other id proceeds without one. The win popup follows directly, with no
                    // reward view.
                    if (reward.type == GardenRewardType.UNLOCK) {
                        switch (reward.unlockId) {
                            case "C_U2":
                                UnlockCage();
                                break;
                            case "C_U5":
                                UnlockCharacters();
                                break;
                        }
                        OnRewardCallback(null);
                    }
                    else {
                        // Any other reward type goes to the OnReward listener, which must call
                        // OnRewardCallback with the created view.
                        OnReward.Invoke(reward.type, reward.rarity, OnRewardCallback);
                    }
                }
                else {
                    AddPopup("game_win", null, delegate () {
                        NextLevel(1);
                        SaveLocal();
                        OnLevelCompleted.Invoke();
                    });
                }
            }
            else if (endGame == EndGameType.NO_MOVES) {
                AddPopup("game_lose_moves", null, delegate () {
                    SendEndGameAnalytics(win: false);
                    RestartLevel();
                });
            }
            else if (endGame == EndGameType.NO_SPACE) {
                AddPopup("game_lose_space", null, delegate () {
                    SendEndGameAnalytics(win: false);
                    RestartLevel();
                });
            }
        }

        /// <summary>
        /// Uses "game_win_" plus the reward's unlockId when such a popup exists, e.g. "game_win_X"
        /// for unlockId "X", and "game_win" otherwise. The reward view travels as the popup data.
        /// </summary>
        public void OnRewardCallback(GameObject go) {
            string id = null;
            GardenReward reward = model.level.reward;
            if (reward != null) {
                id = string.Format("game_win_{0}", reward.unlockId);
            }

            if (!HasPopup(id)) {
                id = "game_win";
            }

            // Closing advances the level before saving, so the save is taken after NextLevel has
            // run. OnLevelCompleted fires last.
            AddPopup(id, go, delegate () {
                NextLevel(1);
                SaveLocal();
                OnLevelCompleted.Invoke();
            });
        }

        #endregion

        /// <summary>
        /// Returns the first config matching both type and rarity, or null. reward must not be
        /// null.
        /// </summary>
        public GardenRewardConfig GetRewardConfig(GardenReward reward) {
            foreach (GardenRewardConfig config in this.rewards) {
                if (config.type == reward.type && config.rarity == reward.rarity) {
                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// An empty or null id returns null silently, while an unknown id also logs a warning. The
        /// first state with the id wins.
        /// </summary>
        public GardenState GetState(string ID) {
            if (string.IsNullOrEmpty(ID)) {
                return null;
            }

            foreach (GardenState state in states) {
                if (state.id == ID) {
                    return state;
                }
            }
            Debug.LogWarning("Cannot find state: " + ID);
            return null;
        }

        public GardenProduceConfig GetProduce(GardenProduceType type) {
            foreach (GardenProduceConfig config in produce) {
                if (config.type == type) {
                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only chains, not specials, comparing each chain's addition type.
        /// </summary>
        public GardenChain GetChain(GardenAdditionType type) {
            foreach (GardenChain ch in chains) {
                if (ch.addition.type == type) {
                    return ch;
                }
            }
            return null;
        }

        /// <summary>
        /// After Init, additions also include every chain and special addition, so both kinds can
        /// be found here.
        /// </summary>
        public GardenAddition GetAddition(GardenAdditionType type) {
            foreach (GardenAddition addition in additions) {
                if (addition.type == type) {
                    return addition;
                }
            }
            Debug.LogWarning("Cannot find addition: " + type);
            return null;
        }

        /// <summary>
        /// Matches specials by the addition on their source transition and returns that transition,
        /// or null.
        /// </summary>
        public GardenStateTransition GetSpecialTransition(GardenAdditionType type) {
            foreach (GardenChain ch in specials) {
                if (ch.sourceTransition.addition == type) {
                    return ch.sourceTransition;
                }
            }
            return null;
        }

        #region Highlighting

        /// <summary>
        /// Delay (in seconds) before highlighting necessary
        /// tile after X seconds of inactivity.
        /// </summary>
        private const float m_HighlightDelay = 5f;

        /// <summary>
        /// Delayed call to highlighting tile after specified delay.
        /// </summary>
        private DG.Tweening.Tween m_HighlightDelayCall;


        /// <summary>
        /// Highlights tile usage in storage after specified delay if
        /// player doesn't interact with game.
        /// </summary>
        public void TryHighlightingUseStorage() {
            TryCancelAllHighlights();
            // Each Try method first cancels the pending call and the hand, so only the most
            // recently scheduled highlight can fire. ignoreTimeScale keeps the 5 s timer running
            // while timeScale is 0.
            m_HighlightDelayCall = DG.Tweening.DOVirtual.DelayedCall(delay: m_HighlightDelay, HighlightUseStorageDelayed, ignoreTimeScale: true);
        }

        /// <summary>
        /// Highlights tile drag to storage from board after specified delay 
        /// if player doesn't interact with game.
        /// </summary>
        public void TryHighlightingDragToStorage() {
            TryCancelAllHighlights();
            m_HighlightDelayCall = DG.Tweening.DOVirtual.DelayedCall(delay: m_HighlightDelay, HighlightUseDragToStorageDelayed, ignoreTimeScale: true);
        }

        /// <summary>
        /// Highlights tile usage of special after specified delay if
        /// player doesn't interact with game.
        /// </summary>
        public void TryHighlightingSpecials() {
            TryCancelAllHighlights();
            m_HighlightDelayCall = DG.Tweening.DOVirtual.DelayedCall(delay: m_HighlightDelay, HighlightSpecialsDelayed, ignoreTimeScale: true);
        }


        /// <summary>
        /// Animates hand from main storage to the
        /// storage that isn't main.
        /// </summary>
        private void HighlightUseDragToStorageDelayed() {
            // Destroys any existing hand and spawns a fresh one. It then animates from the main
            // storage to the first non-main storage, or skips the animation when none exists.
            RemoveHand();
            if (hand == null) {
                hand = Pooler.Spawn<GardenHand>("GardenHand", board.transform);
                hand.Init(this);
            }

            GardenStorage _storage = storage.ToList().FirstOrDefault(x => !x.isMain);
            if (_storage != null) {
                hand.Animate(storageMain.rectTransform, _storage.rectTransform);
            }
        }

        /// <summary>
        /// Animates hand on the storage
        /// that isn't main.
        /// </summary>
        private void HighlightUseStorageDelayed() {
            // The same source and target make the hand point at the first non-main storage itself,
            // not drag between two places.
            RemoveHand();
            if (hand == null) {
                hand = Pooler.Spawn<GardenHand>("GardenHand", board.transform);
                hand.Init(this);
            }

            GardenStorage _storage = storage.ToList().FirstOrDefault(x => !x.isMain);
            if (_storage != null) {
                hand.Animate(_storage.rectTransform, _storage.rectTransform);
            }
        }

        /// <summary>
        /// Animates hand to special tile.
        /// </summary>
        private void HighlightSpecialsDelayed() {
            // Unlike the other two highlights, it reuses an existing hand instead of removing it
            // first.
            if (hand == null) {
                hand = Pooler.Spawn<GardenHand>("GardenHand", board.transform);
                hand.Init(this);
            }

            GardenTile _tile;
            GardenTile[,] tiles = board.tiles;
            int lenX = tiles.GetLength(0);
            int lenY = tiles.GetLength(1);
            
            // Scans x then y and animates on the first tile whose state id is "SR", "SRB" or "SS",
            // then stops. If none match, the hand is spawned but left unanimated.
            for (int i = 0; i < lenX; i++) {
                for (int j = 0; j < lenY; j++) {
                    _tile = tiles[i, j];
                    if (_tile == null) {
                        continue;
                    }

                    if (_tile.state.id == "SR" || _tile.state.id == "SRB" || _tile.state.id == "SS") {
                        hand.Animate(_tile.rectTransform, _tile.rectTransform);
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Tries to cancel all highlighting processes and delayed calls.
        /// </summary>
        public void TryCancelAllHighlights() {
            // Kills the pending delayed call so it cannot fire after cancellation, then removes
            // any hand already showing.
            if (m_HighlightDelayCall != null) {
                m_HighlightDelayCall.Kill();
                m_HighlightDelayCall = null;
            }
            RemoveHand();
        }

        #endregion

        /// <summary>
        /// Listeners are dropped first so teardown raises nothing outward. The hand is removed
        /// while the pooler still exists, and Pooler.Destroy runs last, after the components that
        /// may hold pooled objects.
        /// </summary>
        public void Destroy() {
            RemoveHand();
            OnLevelCompleted.RemoveAllListeners();
            OnClose.RemoveAllListeners();
            OnReward.RemoveAllListeners();
            OnRewardDestroy.RemoveAllListeners();
            OnSpendGems.RemoveAllListeners();
            OnAnalytics.RemoveAllListeners();
            OnCageUnlock.RemoveAllListeners();
            OnPackEvent.RemoveAllListeners();
            OnStory.RemoveAllListeners();
            OnCharactersUnlock.RemoveAllListeners();

            model.OnLevelUpdate.RemoveListener(OnLevelUpdate);

            for (int i = 0; i < storage.Length; i++) {
                storage[i].Destroy();
            }
            board.Destroy();
            header.Destroy();
            popup.Destroy();
            model.Destroy();
            snapshotFactory.Destroy();
            Pooler.Destroy();
        }
    }
}
