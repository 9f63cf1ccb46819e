/*
 * Boots the game: in Start it makes sure the Loader scene is present, can download data, map and
 * camp text, then runs Load and hands off to Game.Instance.Begin. Load reads the stored cookbook
 * version and the version about to be installed. It installs the cookbook through UpdateCookbook.
 * It takes game data from the argument, the save slot or a fresh Factory build, and publishes the
 * results on Collection. DoUpgrade compares versions to set the upgrade flag. Load must set
 * nextCookBookVersion before UpdateCookbook runs, because UpdateCookbook saves that version.
 * Failures are shown as a message on the loader screen.
 */
using System;
using System.Collections;
using System.Text;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace DriftwoodIsland
{
    [Serializable]
    public class DataLoader : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever instance runs Awake last; stays null until then.
        /// </summary>
        private static DataLoader instance = null;

        [Header ("Force Upgrade(Editor only)")]
        [SerializeField]
        private bool forceUpgrade = false;

        [Header ("Source Data")]
        [SerializeField]
        private SourceDataType _sourceDataType;

        [SerializeField]
        private IncludedSourceData _includedSourceData;
        [SerializeField]
        private UrlSourceData _urlSourceData;

        /// <summary>
        /// Version recorded for the stored cookbook, read in Load when one was saved.
        /// </summary>
        private CookBookVersion previousCookBookVersion = null;
        /// <summary>
        /// Cookbook version carried by the loaded or newly created game data; null after the
        /// lookups means no game existed.
        /// </summary>
        private CookBookVersion previousGameVersion = null;
        /// <summary>
        /// Version of the cookbook about to be installed, read from the embedded asset or the
        /// downloaded data; UpdateCookbook persists it.
        /// </summary>
        private CookBookVersion nextCookBookVersion = null;
        private GameData gameData = null;
        private CookBook cookBookData = null;
        /// <summary>
        /// Upgrade flag handed to Collection.DoUpgrade; forced true when game data is passed in,
        /// otherwise set by comparing versions.
        /// </summary>
        private bool _doUpgrade;
        /// <summary>
        /// Raw UTF-8 text of the downloads; stays null when a request reports an error or decoding
        /// throws.
        /// </summary>
        private string _loadedDataString;
        private string _loadedMapString;
        private string _loadedCampString;


        public static DataLoader Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            instance = this;
        }

        IEnumerator Start()
        {
            // Overrides the serialized choice, so loading reads the embedded assets.
            _sourceDataType = SourceDataType.Included;

            SocialManager.Init();

            // Loads the Loader scene additively only when it is not already loaded, and waits for
            // it before any data work.
            Scene loaderScene = SceneManager.GetSceneByName("Loader");
            if (!loaderScene.isLoaded)
            {
                yield return SceneManager.LoadSceneAsync("Loader", LoadSceneMode.Additive);
            }

            if (_sourceDataType == SourceDataType.Url)
            {
                // Requests run one after another; each yield waits for its response before the
                // next request starts.
                UnityWebRequest wwwData = UnityWebRequest.Get(_urlSourceData.DataUrl);
                yield return wwwData.SendWebRequest();

                // Only a request without an error message gets decoded.
                if (wwwData != null && string.IsNullOrEmpty(wwwData.error))
                {
                    try
                    {
                        //load new data file
                        _loadedDataString = Encoding.UTF8.GetString(wwwData.downloadHandler.data);
                    }
                    catch (Exception e)
                    {
                        _loadedDataString = null;
                    }
                }
                else
                {
                    Debug.LogError("wwwData is null");
                }

                UnityWebRequest wwwMap = UnityWebRequest.Get(_urlSourceData.MapUrl);
                yield return wwwMap.SendWebRequest();

                if (wwwMap != null && string.IsNullOrEmpty(wwwMap.error))
                {
                    try
                    {
                        //load new data file
                        _loadedMapString = Encoding.UTF8.GetString(wwwMap.downloadHandler.data);
                    }
                    catch (Exception e)
                    {
                        _loadedMapString = null;
                    }
                }

                UnityWebRequest wwwCamp = UnityWebRequest.Get(_urlSourceData.CampUrl);
                yield return wwwCamp.SendWebRequest();

                if (wwwCamp != null && string.IsNullOrEmpty(wwwCamp.error))
                {
                    try
                    {
                        _loadedCampString = Encoding.UTF8.GetString(wwwCamp.downloadHandler.data);
                    }
                    catch (Exception e)
                    {
                        _loadedCampString = null;
                    }
                }
            }
            // Runs after all downloads settle, so Load sees whichever strings were fetched.
            DoStart();
            yield return null;
        }

        public void Load(GameData gd = null)
        {
            // A non-null argument means game data came from outside the save slot: the stored
            // cookbook and its version are wiped, cached versions cleared, and an upgrade forced
            // so the fresh static cookbook is applied.
            gameData = gd;
            if (gd != null)
            {
                Collection.SaveLoad.DeleteCookbook();
                Collection.SaveLoad.DeleteCookbookVersion();
                Debug.Log("deleting cookbook because we need pure static cookbook without ab test");

                previousCookBookVersion = null;
                previousGameVersion = null;
                nextCookBookVersion = null;
                cookBookData = null;

                _doUpgrade = true;
                //because we download the gameData from server decide whether to animate building game exterior back
                Game.CampView.AnimateBuildings = false;
            }

            if (Collection.SaveLoad.HasCookBookVersion)
            {
                previousCookBookVersion = Collection.SaveLoad.LoadCookBookVersion();
                Debug.LogFormat("previousCookBookVersion loaded - version:{0}, revision:{1}, tag:{2}",
                    previousCookBookVersion.Version, previousCookBookVersion.Revision, previousCookBookVersion.Tag);
            }

            if (_sourceDataType == SourceDataType.Included)
            {
                nextCookBookVersion = Collection.SaveLoad.DeserializeCookBookVersion(_includedSourceData.CookBookVersion.bytes);
                // Tag is cleared on the incoming version, so the version UpdateCookbook saves from
                // Load carries no tag.
                nextCookBookVersion.Tag = null;
                Debug.LogFormat("included nextCookBookVersion loaded - version:{0}, revision:{1}, tag:{2}",
                    nextCookBookVersion.Version, nextCookBookVersion.Revision, nextCookBookVersion.Tag);
            }
            else
            {
                // Version is parsed from the downloaded data text.
                nextCookBookVersion = Collection.Factory.GetVersion(_loadedDataString);
                nextCookBookVersion.Tag = null;
                Debug.LogFormat("xml nextCookBookVersion loaded - version:{0}, revision:{1}, tag:{2}",
                    nextCookBookVersion.Version, nextCookBookVersion.Revision, nextCookBookVersion.Tag);
            }

            // Without an argument, falls back to the saved game when one exists.
            if (gameData == null)
            {
                if (Collection.SaveLoad.HasSaveGames)
                {
                    Debug.Log("load game");
                    gameData = Collection.SaveLoad.LoadGame();
                }
            }

            if (gameData != null)
            {
                Debug.Log("set game version");
                previousGameVersion = gameData.CookBookVersion;
            }

            // Every branch installs the cookbook; they differ in how the upgrade flag is set and
            // whether game data must be created.
            if (previousGameVersion != null)
            {
                if (previousCookBookVersion == null)
                {
                    Debug.Log("update cookbook");
                    UpdateCookbook();
                }
                else
                {
                    // A flag already forced true stays true; otherwise the versions decide. Stored
                    // version 2 rev 3 against shipped 2 rev 5 gives true; equal versions and
                    // revisions give false.
                    _doUpgrade = _doUpgrade || DoUpgrade(nextCookBookVersion, previousCookBookVersion);
                    Debug.Log("update cookbook from doUpgrade");
                    UpdateCookbook();
                }
            }
            else
            {
                // No game exists: the cookbook is installed first, then Factory builds new game
                // data whose version becomes the previous game version.
                Debug.Log("update from null previous");
                UpdateCookbook();
                Collection.Factory.CreateGameData();
                gameData = Collection.GameData;
                previousGameVersion = gameData.CookBookVersion;
            }

            // Publishes the game only if it passes the save-system check; otherwise the exception
            // is caught by DoStart and shown on the loader screen.
            if (gameData != null && Collection.SaveLoad.IsGameDataValid(gameData))
            {
                Debug.Log("finalize load");
                Collection.DoUpgrade = _doUpgrade;
                Collection.Factory.AfterDeserialize(gameData);
                Collection.GameData = gameData;
                Collection.IsGameDataLoaded = true;
            }
            else
            {
                throw new Exception("There is no game data. Game cannot start!");
            }

        }

        /// <summary>
        /// Builds the cookbook from embedded bytes or from the three downloaded texts, drops any
        /// stored cookbook, saves nextCookBookVersion and publishes the result on Collection. Call
        /// it only after nextCookBookVersion is set.
        /// </summary>
        public void UpdateCookbook()
        {
            if (_sourceDataType == SourceDataType.Included)
            {
                cookBookData = Collection.SaveLoad.DeserializeCookBook(_includedSourceData.CookBookData.bytes);
            }
            else
            {
                Collection.Factory.CreateCookBook(_loadedDataString, _loadedMapString, _loadedCampString);
                cookBookData = Collection.CookBook;
            }

            if (Collection.SaveLoad.HasCookBook)
            {
                Collection.SaveLoad.DeleteCookbook();
            }
            Collection.SaveLoad.SaveCookBookVersion(nextCookBookVersion);
            Collection.CookBook = cookBookData;
            Collection.IsCookBookLoaded = true;
        }

        /// <summary>
        /// Returns true when there is no previous version, or when the next one is newer. A higher
        /// Version wins outright, and Revision decides only when the Versions match. Previous
        /// version 3 rev 9 against next version 4 rev 1 gives true; previous 4 rev 2 against next 4
        /// rev 1 gives false.
        /// </summary>
        public bool DoUpgrade(CookBookVersion nextVersion = null, CookBookVersion previousVersion = null)
        {
            if (previousVersion == null)
            {
                return true;
            }
            bool upgradable = previousVersion.Version < nextVersion.Version;
            if (!upgradable)
            {
                if (previousVersion.Version == nextVersion.Version)
                {
                    upgradable = previousVersion.Revision < nextVersion.Revision;
                }
            };
            return upgradable;
        }

        private void DoStart()
        {
            try
            {
                // Renames this object after the configured prefix before loading.
                gameObject.name = Collection.SaveLoad.Config.Prefix;

                // Passes the current field, which is still null on a normal start, so Load reads
                // the save slot.
                Load(gameData);

                // Guards against Load returning without publishing game data.
                if (!Collection.IsGameDataLoaded)
                {
                    throw new Exception("VelmeRel can't load because of unknown issues!");
                }

                Game.Instance.Begin();
            }
            catch (Exception ex)
            {
                string id = PlayerPrefs.GetString("playfabId", "n/a");
                // Matching uses the lowercased message, so "disk full" in any casing gets the
                // storage message; every other error shows the generic text.
                string _m = ex.Message.ToLower();
                if (_m.Contains("disk full"))
                {
                    Debug.LogException(ex);
                    Loader.SetText("Disk full.\nPlease make some space on device.");
                }
                else
                {
                    Debug.LogException(ex);
                    Loader.SetText("It appears we have an issue.");
                }

            }

        }
    }
}
