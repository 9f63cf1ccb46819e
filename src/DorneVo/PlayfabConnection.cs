/*
 * Connects the game to PlayFab by logging in with the device's unique identifier, then starts
 * inventory, user-info and server-time requests. A successful login sets the connected flag and
 * player ID. GetInventory then loads the inventory, GetCatalogItems loads the catalog once, and
 * ConsumeItems consumes each owned item and applies its catalog CustomData as an in-game gift.
 * GetInfo reads the stored info record and raises onInfo, whose listener OnInfo may open the
 * recovery view. GetTime passes the server clock to Hourglass and falls back to the local UTC
 * clock when checking is off or fails. Most requests return early unless IsConnected is true.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils.MiniJSON;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Social;

namespace DorneVo
{
    /// <summary>
    /// Wraps a raw save string. Serialize and Deserialize only move that string in and out of the
    /// struct, with no JSON parsing, so a round trip returns the same text.
    /// </summary>
    public struct GameDataInfo
    {
        public string gameData;
        public static string Serialize(GameDataInfo data)
        {
            return data.gameData;
        }
        public static GameDataInfo Deserialize(string json)
        {
            GameDataInfo d = new GameDataInfo();
            d.gameData = json;
            return d;
        }
    }

    /// <summary>
    /// Carries a GameDataInfo and is the type of onSave, onLoad and onForceRecovery.
    /// </summary>
    public class PlayfabGameDataInfoEvent : UnityEngine.Events.UnityEvent<GameDataInfo>
    {
    }

    /// <summary>
    /// GetInfo raises this with the fetched record, and Init subscribes OnInfo to it.
    /// </summary>
    public class PlayfabPlayerInfoEvent : UnityEngine.Events.UnityEvent<GameStateInfo>
    {
    }

    /// <summary>
    /// Carries a DateTime and is the type of onServerTime.
    /// </summary>
    public class PlayfabServerTimeEvent : UnityEngine.Events.UnityEvent<DateTime>
    {
    }

    /// <summary>
    /// Connection state combines the base isEnabled flag with _connected. Only a successful
    /// custom-ID login sets _connected.
    /// </summary>
    public class PlayfabConnection : BaseConnection
    {
        /// <summary>
        /// While true, CanSave reads false whatever numSaves holds.
        /// </summary>
        bool _isBusy;
        /// <summary>
        /// the number of saves backups to allow
        /// </summary>
        int numSaves = 1;

        const int MAX_NUM_OF_SAVE_GAMES = 5;

        /// <summary>
        /// Reading gives true only when numSaves is positive and _isBusy is false. Assigning does
        /// not store the value: true adds one to numSaves and false subtracts one. Starting from 1,
        /// assigning false once leaves 0, so CanSave reads false until true is assigned again.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return numSaves > 0 && !_isBusy;
            }
            set
            {
                numSaves += value ? 1 : -1;
            }
        }

        /// <summary>
        /// Keys into PlayFab user data. CurrentSaveKey appends currentInfo.current to saveKey, and
        /// GetInfo asks only for infoKey.
        /// </summary>
        const string saveKey = "saveGame";
        const string recoverKey = "recover";
        const string infoKey = "info";

        public PlayfabGameDataInfoEvent onSave = new PlayfabGameDataInfoEvent();
        public PlayfabGameDataInfoEvent onLoad = new PlayfabGameDataInfoEvent();
        public PlayfabGameDataInfoEvent onForceRecovery = new PlayfabGameDataInfoEvent();

        public PlayfabPlayerInfoEvent onInfo = new PlayfabPlayerInfoEvent();
        public PlayfabServerTimeEvent onServerTime = new PlayfabServerTimeEvent();

        bool _connected = false;
        /// <summary>
        /// The last GameStateInfo received. Both the GetInfo callback and OnInfo write it, and
        /// CurrentSaveKey reads its current field.
        /// </summary>
        GameStateInfo currentInfo;
        GameDataInfo gameData;

        /// <summary>
        /// Holds the inventory from the last GetUserInventory reply, keyed by item instance ID.
        /// Each reply clears and refills it.
        /// </summary>
        Dictionary<string, ItemInstance> items = new Dictionary<string, ItemInstance>();
        /// <summary>
        /// Catalog keyed by ItemId. It is fetched once and then reused, because GetCatalogItems
        /// skips the request while this is non-empty.
        /// </summary>
        Dictionary<string, CatalogItem> catalogItems = new Dictionary<string, CatalogItem>();


        /// <summary>
        /// When true, OnInfo checks for an existing cloud save even if the game is not new. OnInfo
        /// resets it after showing the recovery view.
        /// </summary>
        bool _checkSaveGame = false;
        string playfabId = null;

        public string PlayfabId
        {
            get
            {
                return playfabId;
            }
        }

        /// <summary>
        /// Successful login sets this and a successful unlink clears it. RemoveCustomId requires
        /// it.
        /// </summary>
        bool _connectededWithCustomId = false;
        /// <summary>
        /// Read by RemoveCustomId and by OnInfo, where it picks the recovery description ID.
        /// </summary>
        bool _connectededWithFB = false;

        /// <summary>
        /// The title ID is set before any PlayFabClientAPI call can run through Connect. OnInfo is
        /// subscribed before connecting so that the info reply started by login reaches it.
        /// </summary>
        override public void Init(SocialManager MANAGER)
        {
            base.Init(MANAGER);

            PlayFabSettings.TitleId = "YOUR_TITLE_ID";
            onInfo.AddListener(OnInfo);
			
			if (connectOnInit) {
				Connect ();
			}
        }

        void OnDestroy()
        {
            // Stops any UpdatePirates coroutine still polling for pirate state, so it does not run
            // on a destroyed component.
            StopAllCoroutines();
        }

        /// <summary>
        /// Yields once and ends. OnEnable restarts it each time the component is enabled.
        /// </summary>
        IEnumerator AllowSaving()
        {
            yield return false;
        }

        IEnumerator _coroutine;
        /// <summary>
        /// Stops the previous run before starting a new one, so _coroutine tracks at most one
        /// AllowSaving coroutine.
        /// </summary>
        void OnEnable()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }
            StartCoroutine(_coroutine = AllowSaving());
        }

        void OnDisable()
        {
        }

        /// <summary>
        /// On resume (pauseStatus false) while connected, the inventory is fetched again so items
        /// granted while backgrounded are consumed. Pausing only logs.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("On Application Pause: " + pauseStatus);
            if (!IsConnected)
            {
                Debug.Log("Not connected");
                return;
            }
            if (pauseStatus == false)
            {
                GetInventory();
            }
        }
        public override bool IsConnected
        {
            get
            {
                return isEnabled && _connected;
            }
        }

        /// <summary>
        /// Mirrors IsConnected. The code keeps no separate login state.
        /// </summary>
        public override bool IsLoggedIn
        {
            get
            {
                if (!IsConnected)
                {
                    return false;
                }
                return true;
            }
        }
        public void LinkWithKongregate(String PLAYER_ID, string AUTH_TOKEN)
        {
            if (!IsConnected)
            {
                return;
            }
        }

        public void LinkWithFacebook(string ACCESS_TOKEN)
        {
            if (!IsConnected)
            {
                return;
            }
        }

        /// <summary>
        /// Proceeds only when it is connected, linked by custom ID and linked to Facebook. Success
        /// clears _connectededWithCustomId. Errors are ignored, and the flag stays set.
        /// </summary>
        void RemoveCustomId()
        {
            if (!IsConnected || !_connectededWithCustomId || !_connectededWithFB) return;
            var request = new UnlinkCustomIDRequest
            {
                CustomId = SystemInfo.deviceUniqueIdentifier
            };
            PlayFabClientAPI.UnlinkCustomID(request, (result) =>
            {
                _connectededWithCustomId = false;
            }, (error) =>
            {
            });
        }


        /// <summary>
        /// Sends the device's unique identifier with CreateAccount true, so the first login on a
        /// device creates an account and later logins reuse it. The call is asynchronous: OnUpdate
        /// fires once right after sending, while still disconnected, and again on success.
        /// </summary>
        void ConnectWithCustomId()
        {
            if (!isEnabled)
                return;

            LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = true,
                CustomId = SystemInfo.deviceUniqueIdentifier
            };
            PlayFabClientAPI.LoginWithCustomID(request, (result) =>
            {
                playfabId = result.PlayFabId;
                DriftwoodIsland.Game.Instance.PlayfabId = playfabId;
                // Must be set before the three calls below, because GetInventory, GetInfo and
                // GetTime each return early while IsConnected is false.
                _connected = true;
                _connectededWithCustomId = true;
                GetInventory();
                GetInfo();
                GetTime();
                OnUpdate.Invoke();
            }, (error) =>
            {
                Debug.Log("Error logging in player with custom ID:");
                Debug.Log(error);

                // On login failure, Hourglass is told server time is not enforced and the device's
                // UTC clock is used.
                DriftwoodIsland.Data.Hourglass.EnforceServerTime(false, DateTime.UtcNow);
            });
            OnUpdate.Invoke();
        }

        /// <summary>
        /// Does nothing while disabled. Otherwise it uses the custom-ID login.
        /// </summary>
        public override void Connect()
        {
            if (!isEnabled)
                return;

            ConnectWithCustomId();
        }

        public override void Logout()
        {
        }

        public void UpdateTitleData()
        {
            if (!IsConnected)
            {
                return;
            }
        }

        /// <summary>
        /// Each reply rebuilds items. The catalog and consume steps run only when at least one item
        /// is owned. On error, items keeps its previous contents.
        /// </summary>
        void GetInventory()
        {
            if (!IsConnected)
            {
                return;
            }
            UpdateTitleData();
            GetUserInventoryRequest request = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(request, (result) =>
            {
                items.Clear();
                foreach (var item in result.Inventory)
                {
                    items.Add(item.ItemInstanceId, item);
                }
                if (items.Count > 0)
                {
                    GetCatalogItems();
                }
            }, (error) =>
            {
                Debug.Log("Error in user inventory: " + error.ErrorMessage);
            });
        }

        /// <summary>
        /// With a cached catalog it goes straight to ConsumeItems. Otherwise it fetches the
        /// catalog, rebuilds the dictionary and then consumes. On error nothing is consumed until
        /// the next GetInventory.
        /// </summary>
        void GetCatalogItems()
        {
            if (!IsConnected)
            {
                return;
            }
            if (catalogItems.Count > 0)
            {
                ConsumeItems();
                return;
            }
            GetCatalogItemsRequest request = new GetCatalogItemsRequest();
            PlayFabClientAPI.GetCatalogItems(request, (result) =>
            {
                catalogItems = new Dictionary<string, CatalogItem>();
                foreach (var item in result.Catalog)
                {
                    catalogItems.Add(item.ItemId, item);
                }
                ConsumeItems();
            }, (error) =>
            {
                Debug.Log("Error in getting catalog items: " + error.ErrorMessage);
            });
        }

        /// <summary>
        /// Needs both dictionaries to be non-empty. Each owned instance gets one ConsumeItem call.
        /// </summary>
        public void ConsumeItems()
        {
            if (items.Count == 0)
            {
                return;
            }
            if (catalogItems.Count == 0)
            {
                return;
            }
            // Get inventory items
            foreach (var kv in items)
            {
                var item = kv.Value;
                ConsumeItem(item);
            }
        }

        /// <summary>
        /// Consumes one unit of the instance on the server. Only after the server confirms does it
        /// read the matching catalog item's CustomData and apply the gift, so a rejected consume
        /// grants nothing. CustomData is a JSON object whose keys name gift types and whose values
        /// are objects of parameters. Keys not listed below are skipped.
        /// </summary>
        public void ConsumeItem(ItemInstance item)
        {
            var request = new ConsumeItemRequest { ItemInstanceId = item.ItemInstanceId, ConsumeCount = 1 };

            PlayFabClientAPI.ConsumeItem(request, (result) =>
            {
                CatalogItem catalogItem = null;
                // catalogItem stays null when the ItemId is not in the catalog, and then no gift
                // is applied.
                catalogItems.TryGetValue(item.ItemId, out catalogItem);
                object reference = null;
                if (catalogItem != null)
                {
                    Dictionary<string, object> dict = null;
                    try
                    {
                        dict = Json.Deserialize(catalogItem.CustomData) as Dictionary<string, object>;
                    }
                    catch
                    {
                        // Unparseable CustomData ends the callback, and no gift is applied.
                        return;
                    }

                    foreach (var valuePair in dict)
                    {
                        Dictionary<string, object> childDict = valuePair.Value as Dictionary<string, object>;
                        switch (valuePair.Key)
                        {
                            // Looks up the billing product by sku and reports it to ShopManager as
                            // a successful purchase. An unknown sku does nothing.
                            case "iap":
                                reference = null;
                                childDict.TryGetValue("sku", out reference);
                                if (reference != null)
                                {
                                    BillingProduct product = BillingManager.instance.GetProductWithSku(reference as string);
                                    if (product != null)
                                    {
                                        DriftwoodIsland.Logic.ShopManager.instance.OnPurchase(true, product);
                                    }
                                }
                                break;
                            // Adds amount to the resource with the given id and shows a toast with
                            // the item's display name. amount is a JSON string, so "50" becomes a
                            // gain of 50.
                            case "item":
                                DriftwoodIsland.Data.Item resItem = null;
                                reference = null;
                                childDict.TryGetValue("id", out reference);
                                if (reference != null)
                                {
                                    resItem = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Item>(reference as string);
                                }
                                if (resItem != null)
                                {
                                    reference = null;
                                    childDict.TryGetValue("amount", out reference);
                                    // float.Parse uses the current culture, so the string must
                                    // match its decimal format.
                                    float value = float.Parse(reference as string);
                                    resItem.Change(new DriftwoodIsland.Data.Change { current = value }, DriftwoodIsland.Logic.ResourceChangeType.Gain, "Playfab Gift");

                                    DriftwoodIsland.ToastView.AddToastMessage(string.Format(Localization.Get(210), item.DisplayName), 2.5f);
                                }
                                break;
                            // Unlocks the object with the given id only if it is currently locked.
                            // An unknown id does nothing.
                            case "unlock":
                                DriftwoodIsland.Data.Base obj = null;
                                reference = null;
                                childDict.TryGetValue("id", out reference);
                                if (reference != null)
                                {
                                    obj = DriftwoodIsland.Data.Collection.GetObject(reference as string);
                                }
                                if (obj != null)
                                {
                                    if (obj.IsLocked())
                                    {
                                        obj.Unlock();
                                    }
                                }
                                break;
                            // skill and rarity are matched to SkillType and RarityType names,
                            // ignoring case. The new bird is added to the collection, logged to
                            // analytics as rarity_skill in lower case, and selected in the people
                            // view.
                            case "bird":
                                reference = null;
                                childDict.TryGetValue("skill", out reference);
                                string skill = reference as string;
                                reference = null;
                                childDict.TryGetValue("rarity", out reference);
                                string rarity = reference as string;

                                DriftwoodIsland.Data.SkillType type = (DriftwoodIsland.Data.SkillType)Enum.Parse(typeof(DriftwoodIsland.Data.SkillType), skill, true);
                                DriftwoodIsland.Data.RarityType r = (DriftwoodIsland.Data.RarityType)Enum.Parse(typeof(DriftwoodIsland.Data.RarityType), rarity, true);

                                DriftwoodIsland.Data.Bird bird = DriftwoodIsland.GardenHelper.GenerateBird(type, r);
                                DriftwoodIsland.Data.Collection.AddObject(bird);
                                AnalyticsManager.SurvivorUnlock(string.Format("{0}_{1}", r.ToString().ToLower(), type.ToString().ToLower()), "playfab");

                                DriftwoodIsland.Game.PeopleView.Refresh();
                                DriftwoodIsland.Game.PeopleView.Refresh();
                                DriftwoodIsland.Game.PeopleView.Group.Select(bird);
                                break;
                            // Replaces the stored "garden" data with a fresh save whose only set
                            // field is levelId, taken from the level value.
                            case "garden":
                                childDict.TryGetValue("level", out reference);
                                int level = System.Convert.ToInt32(reference);
                                VelmeRel.Game.Garden.GardenSaveGame save = new VelmeRel.Game.Garden.GardenSaveGame();
                                save.levelId = level;
                                DriftwoodIsland.Data.Collection.SaveGardenData("garden", save.ToJson());
                                break;
                            // Appends id to the Memory list of the object named by target and
                            // creates the list when it is null. Both values must be non-empty.
                            case "addMemory":
                                string id;
                                string target;
                                childDict.TryGetValue("target", out target);
                                if (!string.IsNullOrEmpty(target))
                                {
                                    childDict.TryGetValue("id", out id);
                                    if (!string.IsNullOrEmpty(id))
                                    {
                                        DriftwoodIsland.Data.Base o = DriftwoodIsland.Data.Collection.GetObject(target);
                                        if (o.Memory == null)
                                        {
                                            o.Memory = new List<string>();
                                        }
                                        o.Memory.Add(id);
                                    }
                                }
                                break;
                            // num must be a numeric string. A missing or non-numeric value grants
                            // nothing, and any exception is swallowed so later keys still run.
                            case "potions":
                                try
                                {
                                    int num;
                                    string numString;
                                    if (childDict.TryGetValue("num", out numString) && int.TryParse(numString, out num))
                                    {
                                        DriftwoodIsland.Logic.BuffHelper.GeneratePotions(num);
                                        DriftwoodIsland.Game.ForageView.Refresh();
                                    }
                                }
                                catch
                                {
                                }
                                break;
                            // Same rules as potions, but it generates pearls.
                            case "pearls":
                                try
                                {
                                    int num;
                                    string numString;
                                    if (childDict.TryGetValue("num", out numString) && int.TryParse(numString, out num))
                                    {
                                        DriftwoodIsland.Logic.BuffHelper.GeneratePearls(num);
                                        DriftwoodIsland.Game.ForageView.Refresh();
                                    }
                                }
                                catch
                                {
                                }
                                break;
                            // Needs loaded hunt data. Otherwise the return ends the whole
                            // callback, so keys after this one are skipped. The level is set when
                            // it parses. A nested monster object with id and amount adds kills, so
                            // amount "3" adds 3 kills for that monster.
                            case "hunt":
                                try
                                {
                                    HuntState huntState = HuntManager.GetState();
                                    if (huntState.Data == null) return;
                                    string levelStr;
                                    int huntLevel;
                                    if (childDict.TryGetValue("level", out levelStr) && int.TryParse(levelStr, out huntLevel))
                                    {
                                        huntState.Data.Level = huntLevel;
                                    }
                                    string monsterId;
                                    string amountStr;
                                    int amount;
                                    Dictionary<string, object> monster;
                                    if (childDict.TryGetValue("monster", out monster) && monster.TryGetValue("id", out monsterId)
                                        && monster.TryGetValue("amount", out amountStr) && int.TryParse(amountStr, out amount))
                                    {
                                        HuntManager.AddMonsterKills(monsterId, amount);
                                    }
                                }
                                catch
                                {
                                }
                                break;
                            // Copies previousStory and currentStory from the captain object into
                            // CaptainPartData. UpdatePirates applies them once pirate state is
                            // ready.
                            case "pirates":
                                try
                                {
                                    object pirateData;
                                    Dictionary<string, object> captain;
                                    if (childDict.TryGetValue("captain", out captain))
                                    {
                                        CaptainPartData data = new CaptainPartData();

                                        data.previousStory = captain["previousStory"] as string;
                                        data.currentStory = captain["currentStory"] as string;

                                        StartCoroutine(UpdatePirates("captain", data));
                                    }
                                }
                                catch
                                {
                                }
                                break;
                            case "dailyReward":
                                try
                                {
                                }
                                catch
                                {
                                }
                                break;
                            // Passes flagId to UpdatePirates, which applies it as the flag reward
                            // once pirate state exists.
                            case "flag":
                                try
                                {
                                    Debug.Log("Get string from dict");
                                    string flagId;
                                    if (childDict.TryGetValue("flagId", out flagId))
                                    {

                                        StartCoroutine(UpdatePirates("flag", flagId));

                                    }
                                }
                                catch
                                {
                                }
                                break;
                            // "all" expands to six base resources, and any other id is used alone.
                            // Each limited resource gains Max minus Current, so Current 30 and Max
                            // 100 gain 70, which tops it up. Unlimited resources are left as they
                            // are. The toast shows even when id is missing.
                            case "fillRes":
                                DriftwoodIsland.Data.Item resItem1 = null;
                                reference = null;
                                childDict.TryGetValue("id", out reference);
                                if (reference != null)
                                {
                                    string resId = reference as string;
                                    List<string> ids = new List<string>();
                                    if (resId == "all")
                                    {
                                        ids = new List<string> { "resource_food", "resource_wood", "resource_stone", "resource_rope", "resource_metal", "resource_coal" };
                                    }
                                    else
                                    {
                                        ids = new List<string> { resId };
                                    }
                                    foreach (string s in ids)
                                    {
                                        resItem1 = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Item>(s);
                                        if (resItem1 != null && resItem1.Amount != null)
                                        {
                                            float value1 = resItem1.Amount.Current;
                                            if (!resItem1.Amount.Unlimited)
                                            {
                                                value1 = resItem1.Amount.Max - resItem1.Amount.Current;
                                                resItem1.Change(new DriftwoodIsland.Data.Change { current = value1 }, DriftwoodIsland.Logic.ResourceChangeType.Gain, "Playfab Gift");
                                            }
                                        }
                                    }
                                }
                                DriftwoodIsland.ToastView.AddToastMessage(string.Format(Localization.Get(210), item.DisplayName), 2.5f);
                                break;
                        }
                    }
                }

            }, (error) =>
            {
                Debug.Log(error);
                Debug.Log("Error comsuming item");
            });
        }

        /// <summary>
        /// Polls once per frame until PirateManager has an instance and its state data is loaded,
        /// then forces the gift and stops. data must match the gift type: CaptainPartData for
        /// "captain", a string for "flag". A null payload ends at once.
        /// </summary>
        IEnumerator UpdatePirates(string typeOfGift, object data = null)
        {
            if (data == null) yield break;
            while (true)
            {
                PirateState p = PirateManager.GetState();
                if (p.Data != null && PirateManager.instance != null)
                {
                    if (typeOfGift == "captain")
                    {
                        PirateManager.instance.ForceCaptainData((CaptainPartData)data);
                        yield break;
                    }
                    else if (typeOfGift == "flag")
                    {
                        PirateManager.instance.ForceFlagReward((string)data);
                        yield break;
                    }
                }
                yield return null;
            }
        }

        public void SaveGame(string DATA)
        {
        }

        void OnSave(GameDataInfo gameDataInfo)
        {
        }

        public void LoadGame()
        {
        }

        void OnLoad(GameDataInfo gameDataInfo)
        {
        }

        IEnumerator DelayedLoad(DriftwoodIsland.Data.GameData gameData)
        {
            yield return null;
        }

        /// <summary>
        /// Asks only for the info key. When it is present, the value is deserialized, marked loaded
        /// and passed to onInfo, which runs OnInfo. When it is absent, no event fires.
        /// </summary>
        public void GetInfo()
        {
            if (!IsConnected)
            {
                Debug.LogError("Not Connected.");
                return;
            }
            GetUserDataRequest request = new GetUserDataRequest()
            {
                Keys = new List<string>
                {
                    infoKey
                }
            };
            PlayFabClientAPI.GetUserData(request, (result) =>
            {
                Debug.Log("Info received");
                foreach (var kv in result.Data)
                {
                    if (kv.Key == infoKey)
                    {
                        currentInfo = GameStateInfo.Deserialize(kv.Value.Value);
                        currentInfo.isLoaded = true;
                        onInfo.Invoke(currentInfo);
                    }
                }
            }, (error) =>
            {
                Debug.LogWarning("Cannot get User Info " + error.ErrorMessage);
            });
        }

        /// <summary>
        /// The recovery view opens when a check is requested or the game is new, and the cloud
        /// record has used above 0 without forceRecovery. For example, a new game with used 2 shows
        /// it, and the description ID depends on the Facebook link. If forceRecovery is true,
        /// ForceRecovery is called instead.
        /// </summary>
        void OnInfo(GameStateInfo info)
        {
            Debug.Log(string.Format("Playfab.OnInfo(): {0},{1},{2},{3}",
                info.current,
                info.used,
                info.forceRecovery,
                info.isLoaded));

            currentInfo = info;

            if (_checkSaveGame || DriftwoodIsland.Data.Collection.IsNewGame)
            {
                if (currentInfo.used > 0 && !currentInfo.forceRecovery)
                {
                    _checkSaveGame = false;
                    if (_connectededWithFB)
                    {
                        RecoveryView.instance.descriptionId = 333;
                    }
                    else
                    {
                        RecoveryView.instance.descriptionId = 334;
                    }
                    RecoveryView.instance.Show();
                }
            }
            if (currentInfo.forceRecovery)
            {
                ForceRecovery();
            }
        }

        void ForceRecovery()
        {
        }

        void OnForceRecovery(GameDataInfo info)
        {
        }


        /// <summary>
        /// Concatenates without a separator, so current 2 gives "saveGame2".
        /// </summary>
        public string CurrentSaveKey()
        {
            return saveKey + currentInfo.current;
        }

        /// <summary>
        /// When Hourglass cannot check, the local UTC clock is enforced with no request. Otherwise
        /// a connection is required. Success enforces the server time, and failure enforces the
        /// local clock. The not-connected paths only log and leave Hourglass unchanged.
        /// </summary>
        public void GetTime()
        {
            if (!DriftwoodIsland.Data.Hourglass.CanCheck)
            {
                DriftwoodIsland.Data.Hourglass.EnforceServerTime(false, DateTime.UtcNow);
                return;
            }
            if (!IsConnected)
            {
                Debug.LogError("Not Connected");
                return;
            }
            if (!IsLoggedIn)
            {
                Debug.LogError("Not logged in");
                return;
            }
            var request = new GetTimeRequest();
            PlayFabClientAPI.GetTime(request, (result) =>
            {
                DriftwoodIsland.Data.Hourglass.EnforceServerTime(true, result.Time);
            }, (error) =>
            {
                DriftwoodIsland.Data.Hourglass.EnforceServerTime(false, DateTime.UtcNow);
            });
        }
    }
}
