/*
 * Tracks when language data was last checked, using PlayerPrefs timestamps in the same way as the
 * addendum checker. It hooks Localization.OnUpdate in Start and runs a check right away, runs one
 * again when the app resumes from pause, and unhooks the listener and stops coroutines in
 * OnDestroy. The isUpdating flag makes a check return early while one is in progress.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class LocalizationManager : UIBehaviour
{
    #region Json_Class

    [Serializable]
    class RequestData
    {
        public string command;
        public string language_code;
        public string version_data;
        public int revision;
    }

    [Serializable]
    class ResponseData
    {
        public int error;
        public string description;
        public string language_code;
        public string url;
        public string version_data;
        public int revision;
    }

    #endregion

    #region Value

    [SerializeField] bool enableUpdating = false;
    [SerializeField] bool forceWarmStartCheck = false;

    const string LAST_UPDATE = "last_language_update_check_";
    const string UPDATE_INTERVAL = "localization_update_interval";
    private static DateTime epochStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);

    bool isUpdating = false;

    #endregion

    #region Main

    protected override void Start()
    {
        Localization.OnUpdate.AddListener(OnLocalizationUpdate);
        OnLocalizationUpdate();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only a resume (pauseStatus false) triggers a check; going to the background does
        // nothing.
        if (pauseStatus == false)
        {
            if (isUpdating == true)
            {
                return;
            }

            OnLocalizationUpdate();
        }
    }

    public void CheckForUpdate()
    {
        OnLocalizationUpdate();
    }

    void OnLocalizationUpdate()
    {
        if (isUpdating == true)
            return;

        // The last check time is stored per language code in minutes since epochStart; the
        // interval is stored in hours, default 24, and converted to minutes.
        int lastCheck = PlayerPrefs.GetInt(LAST_UPDATE + Localization.currentCode);
        double updateInterval = TimeSpan.FromHours(PlayerPrefs.GetInt(UPDATE_INTERVAL, 24)).TotalMinutes;
    }

    protected override void OnDestroy()
    {
        Localization.OnUpdate.RemoveListener(OnLocalizationUpdate);

        StopAllCoroutines();

        base.OnDestroy();
    }

    #endregion
}
