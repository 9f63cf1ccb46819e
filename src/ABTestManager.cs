/*
 * Keeps a CookBook addendum for each ab code as a file in the temporary cache folder, seeded from
 * a bundled Resources asset and refreshed from a server. On Start or CheckForUpdate,
 * OnAbTestUpdate uses a PlayerPrefs timestamp kept per localization to limit how often checks run.
 * A coroutine then posts the loaded CookBook's tag, version and revision as JSON, reads a download
 * URL from the reply and overwrites the cached file with the downloaded bytes. LoadAddendum is
 * static but goes through instance, so Awake must run first. The isUpdating flag stops a second
 * check from starting while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using Data = DriftwoodIsland.Data;
using CookBook = DriftwoodIsland.Data.CookBook;

public class ABTestManager : UIBehaviour
{
    #region Instance

    /// <summary>
    /// Set in Awake; until then LoadAddendum throws a NullReferenceException when it reaches
    /// instance.EnsureABFile.
    /// </summary>
    public static ABTestManager instance;

    protected override void Awake()
    {
        base.Awake();

        instance = this;
    }

    #endregion

    #region Json_Class

    [Serializable]
    class RequestData
    {
        public string command;
        public string ab_code;
        public string version_data;
        public int revision;
    }

    [Serializable]
    class ResponseData
    {
        public int error;
        public string description;
        public string ab_code;
        public string url;
        public string version_data;
        public int revision;
    }

    #endregion

    #region Value

    [SerializeField] bool enableUpdating = false;
    [SerializeField] string apiUrl = "https://abtest.example/test.php";

    /// <summary>
    /// Prefix for the last-check key; Localization.currentCode is appended, so each localization
    /// keeps its own last-check time.
    /// </summary>
    const string LAST_UPDATE = "last_ab_update_check_";
    /// <summary>
    /// Interval in hours, read with a default of 24 when the key is missing.
    /// </summary>
    const string UPDATE_INTERVAL = "ab_update_interval";
    const string COMMAND = "AB_UPDATE";
    private static DateTime epochStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Filled with the cache folder and the code, so code "x" gives "&lt;cache&gt;/ab_x.bytes".
    /// </summary>
    const string AB_TEMP_PATH = "{0}/ab_{1}.bytes";

    #endregion

    #region Main

    protected override void Start()
    {
        OnAbTestUpdate();
    }

    void OnApplicationPause(bool pauseStatus)
    {
    }

    string ABFilePath(string code)
    {
        var filePath = string.Format(AB_TEMP_PATH, Application.temporaryCachePath, code);

        return filePath;
    }

    /// <summary>
    /// Copies the bundled asset only when no cached file exists, so a downloaded file is never
    /// replaced here; with no bundled asset nothing is written.
    /// </summary>
    void EnsureABFile(string code)
    {
        var filePath = ABFilePath(code);

        if (System.IO.File.Exists(filePath) == false)
        {
            var locData = Resources.Load($"addendum/{code}");

            if (locData != null)
            {
                var data = ((TextAsset)locData).bytes;

                System.IO.File.WriteAllBytes(filePath, data);
            }
        }
    }

    public static CookBook LoadAddendum(string code)
    {
        CookBook stockAb = null;

        string path = $"addendum/{code}";
        var locData = Resources.Load(path);

        if (locData != null)
        {
            var data = ((TextAsset)locData).bytes;

            stockAb = Data.Collection.SaveLoad.FromByteArray<CookBook>(data);
        }

        instance.EnsureABFile(code);

        CookBook storedAb = null;

        if (System.IO.File.Exists(instance.ABFilePath(code)))
            storedAb = Data.Collection.SaveLoad.FromByteArray<CookBook>(System.IO.File.ReadAllBytes(instance.ABFilePath(code)));

        Resources.UnloadUnusedAssets();

        var retAb = storedAb;

        // The cached copy wins unless both copies exist, their tags match and the bundled one is
        // newer, compared by version and then revision. For example, cached 3/rev 5 against
        // bundled 3/rev 6 returns the bundled copy, and a tag mismatch returns the cached one.
        if (stockAb != null && storedAb != null && storedAb.Tag == stockAb.Tag)
        {
            if (storedAb.Version < stockAb.Version)
            {
                retAb = stockAb;
            }
            else if (storedAb.Version == stockAb.Version && storedAb.Revision < stockAb.Revision)
            {
                retAb = stockAb;
            }
        }

        return retAb;
    }

    public void CheckForUpdate()
    {
        OnAbTestUpdate();
    }

    void OnAbTestUpdate()
    {
        if (isUpdating == true)
            return;

        int lastCheck = PlayerPrefs.GetInt(LAST_UPDATE + Localization.currentCode);
        // Converted to minutes to match the stored timestamps, so 24 hours becomes 1440.
        double updateInterval = TimeSpan.FromHours(PlayerPrefs.GetInt(UPDATE_INTERVAL, 24)).TotalMinutes;

        double now = (DateTime.UtcNow - epochStart).TotalMinutes;

        // lastCheck reads 0 when it has never been saved, and now is minutes since 1970, so the
        // first run always starts a check.
        if ((now - lastCheck) > updateInterval)
        {
            StopAllCoroutines();
            StartCoroutine(CheckForUpdatesEnumerator(10f));
        }
    }

    bool isUpdating = false;

    IEnumerator CheckForUpdatesEnumerator(float DELAY)
    {
        isUpdating = true;

        yield return new WaitForSeconds(DELAY);

        double now = (DateTime.UtcNow - epochStart).TotalMinutes;
        // The timestamp is saved before the request, so a failed check still waits a full interval
        // before the next one.
        PlayerPrefs.SetInt(LAST_UPDATE + Localization.currentCode, Mathf.RoundToInt((float)now));
        PlayerPrefs.Save();

        // With no CookBook loaded there is no tag or version to send, so the check ends here.
        if (Data.Collection.CookBook == null)
        {
            isUpdating = false;

            yield break;
        }

        var code = Data.Collection.CookBook.Tag;
        var version = Data.Collection.CookBook.Version.ToString();
        var revision = Data.Collection.CookBook.Revision;

        var rd = new RequestData
        {
            command = COMMAND,
            ab_code = code,
            version_data = version,
            revision = revision
        };

        var form = new System.Collections.Generic.Dictionary<string, string>();

        try
        {
            form.Add("data", JsonUtility.ToJson(rd));
        }
        catch (Exception e)
        {
            Debug.LogException(e);

            isUpdating = false;

            yield break;
        }

        var web = UnityWebRequest.Post(apiUrl, form);
        yield return web.SendWebRequest();

        if (string.IsNullOrEmpty(web.error) == false)
        {
            isUpdating = false;

            yield break;
        }

        ResponseData response = null;

        try
        {
            // If parsing throws, the empty catch leaves response null, and the null check below
            // ends the check.
            response = JsonUtility.FromJson<ResponseData>(web.downloadHandler.text);

            if (response.error != 0)
            {
                isUpdating = false;

                yield break;
            }

            // Only an https URL is accepted; anything else ends the check without downloading.
            if (string.IsNullOrEmpty(response.url) || !response.url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                isUpdating = false;

                yield break;
            }
        }
        catch (Exception)
        {
        }

        if (response == null)
        {
            isUpdating = false;

            yield break;
        }

        var update = UnityWebRequest.Get(response.url);
        yield return update.SendWebRequest();

        if (string.IsNullOrEmpty(update.error))
        {
            // An empty download is ignored, and a failed write is swallowed by the catch, so the
            // file is not replaced in either case.
            if (update.downloadedBytes > 0)
            {
                var filePath = ABFilePath(code);

                try
                {
                    System.IO.File.WriteAllBytes(filePath, update.downloadHandler.data);
                }
                catch (Exception)
                {
                }
            }
        }

        // Reached on every path that gets past the download request, so a later OnAbTestUpdate can
        // start a new check.
        isUpdating = false;
    }

    protected override void OnDestroy()
    {
        StopAllCoroutines();

        base.OnDestroy();
    }

    #endregion
}
