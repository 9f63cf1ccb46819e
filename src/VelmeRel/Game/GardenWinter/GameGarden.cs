/*
 * Runs the winter garden puzzle. Init activates the object and starts a coroutine that builds the
 * model, may download level rows into a cache, merges chain and special states into the shared
 * lists, builds field masks and initialises popup, storages, board and header. It then resumes a
 * save or shows the welcome popup. The model's level-update event starts each level through a
 * popup; EndGame stops coroutines and shows the win or lose flow, and a win leads through the
 * reward event to LevelCompleted and the next level. Destroy removes every outside listener and
 * tears the parts down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// The winter garden: plays the levels of one level group (the story garden's id) and tells the game
    /// about rewards, spent gems, stories and completed levels through its events.
    /// </summary>
    public class GameGarden : BaseBehaviour
    {
        /// <summary>
        /// Outside code subscribes to these events; Destroy clears them all.
        /// </summary>
        [NonSerialized] public UnityEvent OnClose = new UnityEvent();
        [NonSerialized] public UnityEvent<bool> OnLevelCompleted = new UnityEvent<bool>();
        [NonSerialized] public UnityEvent OnPackEvent = new UnityEvent();
        /// <summary>
        /// The listener is given OnRewardCallback along with the reward type and rarity. For a
        /// non-unlock reward, the win popup only appears once the listener calls it.
        /// </summary>
        [NonSerialized] public GameGardenRewardEvent OnReward = new GameGardenRewardEvent();
        [NonSerialized] public UnityEventGameObject OnRewardDestroy = new UnityEventGameObject();
        /// <summary>
        /// The listener gets the gem cost, two analytics ids and a callback. Moves or a bomb are
        /// granted only when that callback reports success.
        /// </summary>
        [NonSerialized] public GameGardenSpendGemsEvent OnSpendGems = new GameGardenSpendGemsEvent();
        [NonSerialized] public UnityEventString OnStory = new UnityEventString();
        [NonSerialized] public UnityEvent OnCharactersUnlock = new UnityEvent();
        [NonSerialized] public GardenAnalyticsEvent OnAnalytics = new GardenAnalyticsEvent();

        /// <summary>
        /// Set by Init; it also switches every object in debugs on or off.
        /// </summary>
        [HideInInspector] public bool debug;

        [Header("References")]
        [SerializeField] public Camera cameraFront;
        [SerializeField] public GardenBackground background;
        [SerializeField] public GardenBoard board;
        [SerializeField] public GardenStorage[] storage;
        [SerializeField] public GardenHeader header;
        [SerializeField] public GardenPopup popup;
        [SerializeField] public ParticleView particles;
        [SerializeField] public GameObject[] debugs;

        [Header("Settings")]
        [SerializeField] public int sizeX;
        [SerializeField] public int sizeY;

        [Header("Fields")]
        // Board shapes by field type: "ID:" then one '1' (tile) or '0' (no tile) a place, row by row.
        // "F" is the full board unless a shape is given for it.
        [SerializeField] public string[] fieldShapes = new string[0];

        /// <summary>
        /// InitCoroutine appends each chain's and special's additions and states to these lists, so
        /// GetState and GetAddition find both the predefined and the chain entries.
        /// </summary>
        [Header("Predefined States / Additions / Animations")]
        public List<GardenState> states;
        public List<GardenAddition> additions;
        public GardenStateTransition transitionNone;
        public GardenStateTransition transitionReset;

        [Header("Chains")]
        public GardenChain[] chains;

        [Header("Chain Specials")]
        public GardenChain[] specials;

        [Header("Configs")]
        public GardenProduceConfig[] produce;
        public GardenRewardConfig[] rewards;
        public GardenFeatureUnlock[] features;

        /// <summary>
        /// Null until InitCoroutine runs, which GetSaveGame, SendStartGameAnalytics and Destroy
        /// check for.
        /// </summary>
        [HideInInspector] public GardenModel model;
        /// <summary>
        /// The last storage marked isMain, or the first storage when none is marked.
        /// </summary>
        [HideInInspector] public GardenStorage storageMain;
        [HideInInspector] public GardenHand hand;

        /// <summary>
        /// Keyed by the upper-cased shape ID; filled by InitFields.
        /// </summary>
        [NonSerialized] public Dictionary<string, bool[]> fields = new Dictionary<string, bool[]>();
        [NonSerialized] public GardenSettings settings;

        public void Init(GardenSaveGame saveGame, string groupId, bool debug, GardenSettings settings)
        {
            // A null argument is replaced by defaults, whose null levelsUpdateUrl skips the
            // download.
            this.settings = settings ?? new GardenSettings();
            this.debug = debug;

            foreach (GameObject go in debugs)
            {
                go.SetActive(this.debug);
            }

            // Unity can only start a coroutine on an active GameObject, so activation comes first.
            gameObject.SetActive(true);

            StartCoroutine(InitCoroutine(saveGame, groupId, this.settings.levelsUpdateUrl));
        }

        private IEnumerator InitCoroutine(GardenSaveGame saveGame, string groupId, string updateURL)
        {
            model = new GardenModel(this, Resources.Load<TextAsset>("garden_popups").text);

            if (!string.IsNullOrEmpty(updateURL))
            {
                // PlayerPrefs remembers the URL of the last download that was saved. Levels are
                // fetched again only when the URL differs or the cache file is gone.
                string loadedFrom = PlayerPrefs.GetString("garden_winter_level_update_url", null);
                // Load new only if URL has changed or cache doesn't exist
                if (updateURL != loadedFrom || !System.IO.File.Exists(Application.temporaryCachePath + "/garden_winter_levels.txt"))
                {
                    // Waits for the download, so the rest of the setup only runs after the model
                    // has the new data.
                    yield return LoadLevelData(updateURL);
                }
            }

            for (int i = 0; i < chains.Length; i++)
            {
                GardenChain chain = chains[i];
                GardenState state = GetState(chain.sourceState);
                // The chain's source transition joins its source state only when the chain asks
                // for it; the chain's addition and states are always appended.
                if (state != null && chain.sourceTransition.addSourceTransitionToState)
                {
                    state.transitions.Add(chain.sourceTransition);
                }
                additions.Add(chain.addition);
                states.AddRange(chain.states);
            }
            for (int i = 0; i < specials.Length; i++)
            {
                GardenChain special = specials[i];
                // A special with an empty sourceState adds no transition. Otherwise its transition
                // is added whenever the state is found, with no flag check.
                if (!string.IsNullOrEmpty(special.sourceState))
                {
                    GardenState state = GetState(special.sourceState);
                    if (state != null)
                    {
                        state.transitions.Add(special.sourceTransition);
                    }
                }
                additions.Add(special.addition);
                states.AddRange(special.states);
            }

            // Animation frames play in the order of their names
            foreach (GardenState state in states)
            {
                if (state.spriteAnimation != null && state.spriteAnimation.Length > 0)
                {
                    // Names compare as strings, so "f10" sorts before "f2"; names with equal-width
                    // numbers keep their intended order.
                    Array.Sort(state.spriteAnimation, (a, b) => a.name.CompareTo(b.name));
                }
                foreach (GardenStateTransition transition in state.transitions)
                {
                    if (transition.animation != null)
                    {
                        Array.Sort(transition.animation, (a, b) => a.name.CompareTo(b.name));
                    }
                }
            }

            // Masks are built before the popup, storages, board and header are initialised.
            InitFields();

            popup.Init(this);

            for (int i = 0; i < storage.Length; i++)
            {
                storage[i].Init(this);
                if (storage[i].isMain)
                {
                    storageMain = storage[i];
                }
            }
            // Needs at least one storage in the array, since the first one is taken as the
            // fallback main.
            if (storageMain == null)
            {
                storageMain = storage[0];
                storageMain.isMain = true;
                Debug.LogWarning("No storage marked as Main!");
            }

            board.Init(this);
            header.Init(this);

            // Registered before LoadGame or the welcome popup loads a level.
            model.OnLevelUpdate.AddListener(OnLevelUpdate);

            // LoadGame only runs for a save with a nonzero level; with no save, level 0 or a
            // failed load, the welcome flow starts instead.
            if (saveGame == null || saveGame.levelId == 0 || !LoadGame(saveGame))
            {
                StartCoroutine(DoWelcome(groupId));
            }
        }

        private void InitFields()
        {
            fields.Clear();
            foreach (string shape in fieldShapes)
            {
                // Shapes without a colon, or with nothing before it, are skipped. For example
                // "l:0110" gives key "L" and the mask false, true, true, false.
                int colon = shape.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string mask = shape.Substring(colon + 1);
                bool[] field = new bool[mask.Length];
                for (int i = 0; i < mask.Length; i++)
                {
                    field[i] = mask[i] == '1';
                }
                // A later shape with the same ID, in any letter case, replaces the earlier one.
                fields[shape.Substring(0, colon).ToUpper()] = field;
            }

            if (!fields.ContainsKey("F"))
            {
                // Without a given "F", the full board is all tiles; for example a 5 by 6 board
                // gives 30 true entries.
                bool[] full = new bool[sizeX * sizeY];
                for (int i = 0; i < full.Length; i++)
                {
                    full[i] = true;
                }
                fields["F"] = full;
            }
        }

        private IEnumerator DoWelcome(string groupId)
        {
            yield return new WaitForSeconds(0.1f);

            int first = model.GetFirstLevel(groupId);
            // A negative first level means the group has no level, and the garden closes.
            if (first < 0)
            {
                Debug.LogWarning("No winter garden level in group " + groupId);
                OnClose.Invoke();
                yield break;
            }

            // The first level loads only when the welcome popup's callback runs.
            AddPopup("welcome", null, delegate ()
            {
                model.LoadLevel(first, null, groupId);
            });
        }

        public void OnShow()
        {
            board.UpdatePositions();
        }

        /// <summary>
        /// Overwrites the points of every transition reward of that produce type in the chain
        /// states. Specials are not touched, and null states, transitions and reward lists are
        /// skipped.
        /// </summary>
        public void SetRewardPoints(GardenProduceType type, int points)
        {
            foreach (GardenChain chain in chains)
            {
                if (chain == null || chain.states == null)
                {
                    continue;
                }

                foreach (GardenState state in chain.states)
                {
                    if (state == null || state.transitions == null)
                    {
                        continue;
                    }

                    foreach (GardenStateTransition tr in state.transitions)
                    {
                        if (tr == null || tr.reward == null)
                        {
                            continue;
                        }

                        foreach (GardenStateReward stateReward in tr.reward)
                        {
                            if (stateReward.produce == type)
                            {
                                stateReward.points = points;
                            }
                        }
                    }
                }
            }
        }

        public GardenSaveGame GetSaveGame()
        {
            try
            {
                // No save is made before a level is loaded and the board has tiles; any exception
                // below is logged and also yields null.
                if (model == null || model.level == null || board.tiles == null)
                {
                    return null;
                }

                GardenSaveGame saveGame = new GardenSaveGame();
                saveGame.levelId = model.level.level;
                saveGame.groupId = model.level.groupId;
                saveGame.cumulativeMoves = model.cumulativeMoves;
                saveGame.cumulativePoints = model.cumulativePoints;
                saveGame.moves = model.level.moves;
                saveGame.data = model.level.levelData;

                // Level goals
                List<int> goals = new List<int>();
                // Goals are flattened as produce then amount; goals (3, 10) and (5, 4) become 3,
                // 10, 5, 4. LoadGame reads them back in pairs.
                foreach (GardenLevelGoal goal in model.level.goals)
                {
                    goals.Add((int)goal.produce);
                    goals.Add(goal.amount);
                }
                saveGame.goals = goals.ToArray();

                foreach (GardenStorage st in storage)
                {
                    if (st.item == null)
                    {
                        continue;
                    }

                    // The main storage's piece goes to currentPiece and any other to storagePiece.
                    // With several non-main pieces, the last one is kept.
                    if (st.isMain)
                    {
                        saveGame.currentPiece = st.item.Encode();
                    }
                    else
                    {
                        saveGame.storagePiece = st.item.Encode();
                    }
                }

                saveGame.boardState = board.Encode();

                return saveGame;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Restores the running totals before loading the level. It returns false only when the
        /// model rejects the level.
        /// </summary>
        private bool LoadGame(GardenSaveGame saveGame)
        {
            Debug.Log("Load " + saveGame);
            model.cumulativeMoves = saveGame.cumulativeMoves;
            model.cumulativePoints = saveGame.cumulativePoints;

            if (!model.LoadLevel(saveGame.levelId, saveGame.data, saveGame.groupId))
            {
                return false;
            }

            // With empty level data the level starts fresh: moves, goals, board and storages are
            // not restored, yet the load still counts as done.
            if (!string.IsNullOrEmpty(saveGame.data))
            {
                model.level.moves = saveGame.moves;

                // Level goals
                if (saveGame.goals != null)
                {
                    // Reads goal pairs; an odd trailing value and goal types the level doesn't
                    // have are ignored.
                    for (int i = 0; i + 1 < saveGame.goals.Length; i += 2)
                    {
                        GardenLevelGoal goal = model.level.GetGoal((GardenProduceType)saveGame.goals[i]);
                        if (goal != null)
                        {
                            goal.amount = saveGame.goals[i + 1];
                        }
                    }
                }

                board.Decode(saveGame.boardState);

                foreach (GardenStorage st in storage)
                {
                    if (st.isMain)
                    {
                        st.AddTileEncoded(saveGame.currentPiece);
                    }
                    else
                    {
                        st.AddTileEncoded(saveGame.storagePiece);
                    }
                }

                // The score is worked out again once the board and storages are restored.
                model.UpdateScore();
            }
            return true;
        }

        private IEnumerator LoadLevelData(string url)
        {
            Debug.Log("Load levels from url: " + url);

            UnityWebRequest www = UnityWebRequest.Get(url);
            // The download handler is disposed together with the request below.
            www.disposeDownloadHandlerOnDispose = true;
            yield return www.SendWebRequest();

            string levelText = null;
            // A failed request is logged, and the coroutine ends without touching the cache or the
            // model.
            if (string.IsNullOrEmpty(www.error))
            {
                levelText = www.downloadHandler.text;
            }
            else
            {
                Debug.Log("Error loading levels: " + www.error);
            }
            www.Dispose();

            if (string.IsNullOrEmpty(levelText))
            {
                yield break;
            }

            // Keep the 25 columns of each level row
            List<string> rows = new List<string>();
            // Splits on any line ending, so files with CRLF, LF or CR rows read alike.
            foreach (string line in Regex.Split(levelText, "\\r\\n|\\n\\r|\\n|\\r"))
            {
                // Splits on commas that are followed by an even number of quotes, meaning commas
                // outside quoted text; for example 1,"a,b",c gives 1, "a,b" and c.
                string[] row = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                // Rows with fewer than 25 columns are dropped, and longer ones are cut to their
                // first 25.
                if (row.Length < 25)
                {
                    continue;
                }
                rows.Add(string.Join(",", row, 0, 25));
            }

            string result = string.Join("\n", rows.ToArray());

            // Save this to local cache
            try
            {
                // If the file can't be written, the URL isn't stored either, so the next start
                // downloads again. The model still gets the data below.
                System.IO.File.WriteAllText(Application.temporaryCachePath + "/garden_winter_levels.txt", result);
                PlayerPrefs.SetString("garden_winter_level_update_url", url);
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Cannot save loaded data: " + e.StackTrace);
            }

            // The model receives the kept rows joined by newlines.
            model.SetData(result);
        }

        public void RemoveHand()
        {
            if (hand != null)
            {
                hand.Destroy();
            }

            hand = null;
        }

        private void OnLevelUpdate()
        {
            // Any tutorial hand from the previous level is removed before the new level is set up.
            RemoveHand();

            background.SetImage(model.level.fieldType);

            if (model.level.level == 1)
            {
                AddPopup("level_start", null, delegate ()
                {
                    // On level 1, once the start popup closes, a hand animates from the main
                    // storage to the first tile in state "L", if there is one, before the level
                    // starts.
                    GardenTile target = board.GetTileWithState("L");
                    if (target != null)
                    {
                        hand = Pooler.Spawn<GardenHand>("GardenHand", board.transform);
                        hand.Init(this);
                        hand.Animate(storageMain.rectTransform, target.rectTransform);
                    }
                    model.StartLevel();
                });
            }
            else
            {
                AddPopup("level_start", null, model.StartLevel);
            }

            // Non-main storages are active only above the storage feature's unlock level.
            bool storageUnlocked = IsUnlocked(GardenFeature.STORAGE);
            foreach (GardenStorage st in storage)
            {
                if (st.isMain)
                {
                    continue;
                }
                st.Activated = storageUnlocked;
            }

            SendStartGameAnalytics();
        }

        /// <summary>
        /// Returns -1 for a feature with no unlock entry.
        /// </summary>
        public int GetUnlockLevel(GardenFeature feature)
        {
            foreach (GardenFeatureUnlock unlock in features)
            {
                if (unlock.feature == feature)
                {
                    return unlock.unlockLevel;
                }
            }

            return -1;
        }

        private bool IsUnlocked(GardenFeature feature)
        {
            if (model.level == null)
            {
                return false;
            }

            foreach (GardenFeatureUnlock unlock in features)
            {
                if (unlock.feature == feature)
                {
                    // Strictly greater: an unlockLevel of 3 unlocks the feature from level 4. A
                    // feature with no entry, or no loaded level, stays locked.
                    return model.level.level > unlock.unlockLevel;
                }
            }

            return false;
        }

        #region Analytics

        private void SendStartGameAnalytics()
        {
            if (model == null || model.level == null)
            {
                return;
            }

            // A null group id is reported as "none".
            Dictionary<string, object> eventProperties = new Dictionary<string, object> {
                { "level_id", model.level.level },
                { "group_id", model.level.groupId ?? "none" }
            };

            OnAnalytics.Invoke("garden_winter_level_start", eventProperties);
        }

        private void SendEndGameAnalytics(bool win)
        {
            if (model == null || model.level == null)
            {
                return;
            }

            // Whole seconds since the level's timeStarted, with the fraction cut off.
            int timeElapsedInTotalSeconds = (int)(DateTime.Now - model.level.timeStarted).TotalSeconds;

            Dictionary<string, object> eventProperties = new Dictionary<string, object> {
                { "level_id", model.level.level },
                { "group_id", model.level.groupId ?? "none" },
                { "win", win },
                { "moves", model.level.movesMax },
                { "moves_left", model.level.moves },
                { "moves_bought", model.level.movesBought },
                { "bombs_bought", model.level.bombsBought },
                { "combo_rainbow", model.level.comboRainbowCount },
                { "reward", (model.level.reward != null ? model.level.reward.unlockId : "none") },
                { "revision", model.level.revision },
                { "duration", timeElapsedInTotalSeconds },
                { "goals_missing", model.level.GoalsMissing }
            };

            OnAnalytics.Invoke("garden_winter_level_end", eventProperties);
        }

        #endregion

        #region UI Callbacks

        public void OnCloseClick()
        {
            AudioController.Play("button_click");
            OnClose.Invoke();
        }

        public void OnPack()
        {
            AudioController.Play("button_click");
            OnPackEvent.Invoke();
        }

        public void DestroyRewardView(GameObject go)
        {
            // A null view is ignored, so no listener gets null.
            if (go != null)
            {
                OnRewardDestroy.Invoke(go);
            }
        }

        public void TriggerStory(string id)
        {
            OnStory.Invoke(id);
        }

        #endregion

        #region Popup Callbacks

        private bool HasPopup(string id)
        {
            if (id == null)
            {
                return false;
            }

            // Popup ids are the keys of the model's popups, loaded from the "garden_popups" text.
            return model.popups.ContainsKey(id);
        }

        private void AddPopup(string id, object data = null, UnityAction callback = null)
        {
            GardenPop config;
            // An unknown or null id only logs a message, so its callback never runs.
            if (id == null || !model.popups.TryGetValue(id, out config))
            {
                Debug.Log("No popup with id " + id);
                return;
            }

            // The popup is sized from the config before the content goes in and it is shown.
            popup.transform.AsRectTransform().sizeDelta = new Vector2(config.width, config.height);
            popup.AddContent(config, data, callback);
            popup.Show();

            if (config.sound != null)
            {
                AudioController.Play(config.sound);
            }
        }

        public void SpecialBuyMovesEnd()
        {
            AudioController.Play("button_click");
            // The price comes from GlobalSettings; on success 5 moves are bought and the level
            // goes on, while a failed payment changes nothing here.
            OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_WINTER_MOVES_COST), "garden_winter_buy_moves_5_end", "garden_winter_level_" + model.level.level, delegate (bool success)
            {
                if (success)
                {
                    model.level.BuyMoves(5);
                    ContinueLevel();
                }
            });
        }

        public void SpecialBuyBombEnd()
        {
            AudioController.Play("button_click");
            OnSpendGems.Invoke(GlobalSettings.GetValue(GlobalSettings.Category.GARDEN_WINTER_BOMB_COST), "garden_winter_buy_bomb_end", "garden_winter_level_" + model.level.level, delegate (bool success)
            {
                if (success)
                {
                    // After a successful payment the bomb is bought, trees are cleared from the
                    // board and the level goes on.
                    model.level.BuyBomb();
                    board.RemoveTrees();
                    ContinueLevel();
                }
            });
        }

        // The level goes on after a purchase at its end
        private void ContinueLevel()
        {
            // EndGame ignores calls while running is false, so this must be true again before the
            // next end check.
            model.running = true;

            popup.ClearCloseCallback();
            popup.Hide();

            StartCoroutine(CheckEndGame());
        }

        private IEnumerator CheckEndGame()
        {
            // Waits one frame before the board checks for an end again.
            yield return null;
            board.CheckEndGame();
        }

        #endregion

        #region Level End

        public void EndGame(EndGameType endGame)
        {
            // Only the first end while running counts, and NO_END is ignored.
            if (!model.running || endGame == EndGameType.NO_END)
            {
                return;
            }

            RemoveHand();
            model.running = false;
            // Stops every coroutine on this behaviour, including a pending CheckEndGame, before
            // the end sequence starts.
            StopAllCoroutines();
            StartCoroutine(EndGameCoroutine(endGame));
        }

        private IEnumerator EndGameCoroutine(EndGameType endGame)
        {
            // Waits 1.5 s, then until the popup has no content, so the end screen comes after the
            // popups still showing.
            yield return new WaitForSeconds(1.5f);
            while (popup.HasContent)
            {
                yield return null;
            }

            popup.ShowShade();

            if (endGame == EndGameType.WIN)
            {
                SendEndGameAnalytics(true);

                GardenReward reward = model.level.reward;
                // A non-unlock reward goes to the outside listener first. An unlock reward, or
                // none, goes straight to the win popup with no reward view.
                if (reward != null && reward.type != GardenRewardType.UNLOCK)
                {
                    OnReward.Invoke(reward.type, reward.rarity, OnRewardCallback);
                }
                else
                {
                    // This one unlock id also raises OnCharactersUnlock.
                    if (reward != null && reward.unlockId == "C_U5")
                    {
                        OnCharactersUnlock.Invoke();
                    }
                    OnRewardCallback(null);
                }
            }
            else if (endGame == EndGameType.NO_MOVES)
            {
                AddPopup("game_lose_moves", null, delegate ()
                {
                    // Lose analytics are sent when the lose popup's callback runs, just before the
                    // level restarts.
                    SendEndGameAnalytics(false);
                    model.RestartLevel();
                });
            }
            else if (endGame == EndGameType.NO_SPACE)
            {
                AddPopup("game_lose_space", null, delegate ()
                {
                    SendEndGameAnalytics(false);
                    model.RestartLevel();
                });
            }
        }

        public void OnRewardCallback(GameObject go)
        {
            string id = null;
            GardenReward reward = model.level.reward;
            if (reward != null)
            {
                // A reward with unlockId "X" looks for the popup "game_win_X", and falls back to
                // "game_win" when there is none.
                id = string.Format("game_win_{0}", reward.unlockId);
            }

            if (!HasPopup(id))
            {
                id = "game_win";
            }

            AddPopup(id, go, LevelCompleted);
        }

        // The level is won: go on to the group's next level, or close after its last one
        private void LevelCompleted()
        {
            // The flag is taken before NextLevel is called.
            bool isLastLevel = model.level.isLastInGroup;
            bool hasNext = model.NextLevel() >= 0;

            OnLevelCompleted.Invoke(isLastLevel);

            // When no next level follows, the garden closes after the completion event.
            if (!hasNext)
            {
                OnClose.Invoke();
            }
        }

        #endregion

        public GardenRewardConfig GetRewardConfig(GardenReward reward)
        {
            if (reward == null)
            {
                return null;
            }

            // The first config whose unlockId matches is returned; a null reward or no match gives
            // null.
            foreach (GardenRewardConfig config in rewards)
            {
                if (config.unlockId == reward.unlockId)
                {
                    return config;
                }
            }
            return null;
        }

        public GardenState GetState(string ID)
        {
            if (string.IsNullOrEmpty(ID))
            {
                return null;
            }

            // Linear search for the first state with the id; a miss is logged and gives null.
            foreach (GardenState state in states)
            {
                if (state.id == ID)
                {
                    return state;
                }
            }
            Debug.LogWarning("Cannot find state: " + ID);
            return null;
        }

        public GardenProduceConfig GetProduce(GardenProduceType type)
        {
            // The first produce config of that type, or null.
            foreach (GardenProduceConfig config in produce)
            {
                if (config.type == type)
                {
                    return config;
                }
            }
            return null;
        }

        public GardenChain GetChain(GardenAdditionType type)
        {
            // Only chains are searched, not specials.
            foreach (GardenChain chain in chains)
            {
                if (chain.addition.type == type)
                {
                    return chain;
                }
            }
            return null;
        }

        public GardenAddition GetAddition(GardenAdditionType type)
        {
            foreach (GardenAddition addition in additions)
            {
                if (addition.type == type)
                {
                    return addition;
                }
            }
            Debug.LogWarning("Cannot find addition: " + type);
            return null;
        }

        public GardenStateTransition GetSpecialTransition(GardenAdditionType type)
        {
            // Specials are matched by the addition of their source transition.
            foreach (GardenChain chain in specials)
            {
                if (chain.sourceTransition.addition == type)
                {
                    return chain.sourceTransition;
                }
            }
            return null;
        }

        public void Destroy()
        {
            // Outside listeners are removed first, so nothing the parts do while being torn down
            // reaches them through these events.
            RemoveHand();
            OnLevelCompleted.RemoveAllListeners();
            OnClose.RemoveAllListeners();
            OnReward.RemoveAllListeners();
            OnRewardDestroy.RemoveAllListeners();
            OnSpendGems.RemoveAllListeners();
            OnAnalytics.RemoveAllListeners();
            OnPackEvent.RemoveAllListeners();
            OnStory.RemoveAllListeners();
            OnCharactersUnlock.RemoveAllListeners();

            if (model != null)
            {
                // The model's listener is removed only if InitCoroutine created a model.
                model.OnLevelUpdate.RemoveListener(OnLevelUpdate);
            }

            for (int i = 0; i < storage.Length; i++)
            {
                storage[i].Destroy();
            }
            board.Destroy();
            header.Destroy();
            popup.Destroy();
            background.Destroy();
            if (model != null)
            {
                model.Destroy();
            }
            // The pool is destroyed last, after the parts that may still hand objects back to it.
            Pooler.Destroy();
        }
    }
}
