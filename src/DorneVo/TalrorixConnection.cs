/*
 * Fetches server time and title settings from an HTTP handler base URL with UnityWebRequest, and
 * reports itself as always connected and logged in. GetTime reads a plain-text reply in one of
 * four date layouts, which differ only in whether month and day are zero-padded. It then gives
 * Hourglass either the server time or the local UTC clock, together with a slow-connection flag.
 * GetTitleData turns a JSON object into string pairs for GlobalSettings.ParseTalrorix. Both
 * requests return at once, and results arrive only through the completed callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using Utils.MiniJSON;
using DriftwoodIsland.Social;

namespace DorneVo
{
    public class TalrorixConnection : BaseConnection
    {
        /// <summary>
        /// Each action file name is appended directly, so the base must end with a slash.
        /// </summary>
        public String url = "http://t.publisher.example/webpc/Handler/";

        /// <summary>
        /// Always true, whatever any request returns. IsLoggedIn behaves the same.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return true;
            }
        }

        public override bool IsLoggedIn
        {
            get
            {
                return true;
            }
        }

        public override void Connect()
        {
        }

        public override void Logout()
        {
        }

        public void GetTime()
        {
            string actionName = string.Empty;
            actionName = "GetServerTime.ashx";
            UnityWebRequest www = UnityWebRequest.Get(string.Format("{0}{1}", url, actionName));
            // The download and upload handlers are released together with the request.
            www.disposeDownloadHandlerOnDispose = true;
            www.disposeUploadHandlerOnDispose = true;
            UnityWebRequestAsyncOperation op = www.SendWebRequest();
            // Runs when the request finishes. Network or HTTP errors take the slow-connection path
            // at the end.
            op.completed += (obj) =>
            {
                UnityWebRequest sentWWW = ((UnityWebRequestAsyncOperation)obj).webRequest;
                if (sentWWW.isDone && !sentWWW.isNetworkError && !sentWWW.isHttpError)
                {
                    string result = sentWWW.downloadHandler.text;
                    DateTime time = DateTime.UtcNow;
                    // Layouts are tried from most to least padded. A reply with a zero-padded
                    // month and day matches the first, and one with both unpadded matches only the
                    // fourth. HH requires a two-digit hour in every layout.
                    if (DateTime.TryParseExact(result, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                    {
                        DriftwoodIsland.Data.Hourglass.SetInternetSpeedToSlow(false);
                        DriftwoodIsland.Data.Hourglass.EnforceServerTime(true, time);
                    }
                    else if (DateTime.TryParseExact(result, "yyyy/MM/d HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                    {
                        DriftwoodIsland.Data.Hourglass.SetInternetSpeedToSlow(false);
                        DriftwoodIsland.Data.Hourglass.EnforceServerTime(true, time);
                    }
                    else if (DateTime.TryParseExact(result, "yyyy/M/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                    {
                        DriftwoodIsland.Data.Hourglass.SetInternetSpeedToSlow(false);
                        DriftwoodIsland.Data.Hourglass.EnforceServerTime(true, time);
                    }
                    else if (DateTime.TryParseExact(result, "yyyy/M/d HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                    {
                        DriftwoodIsland.Data.Hourglass.SetInternetSpeedToSlow(false);
                        DriftwoodIsland.Data.Hourglass.EnforceServerTime(true, time);
                    }
                    else
                    {
                        // Text that fits no layout counts as a slow connection, and the local UTC
                        // clock is enforced, just as for a failed request.
                        DriftwoodIsland.Data.Hourglass.SetInternetSpeedToSlow(true);
                        DriftwoodIsland.Data.Hourglass.EnforceServerTime(false, DateTime.UtcNow);
                    }
                }
                else
                {
                    DriftwoodIsland.Data.Hourglass.SetInternetSpeedToSlow(true);
                    DriftwoodIsland.Data.Hourglass.EnforceServerTime(false, DateTime.UtcNow);
                }
            };
        }

        public void GetTitleData()
        {
            string actionName = string.Empty;
            actionName = "GetTitleData.ashx";
            UnityWebRequest www = UnityWebRequest.Get(string.Format("{0}{1}", url, actionName));
            www.disposeDownloadHandlerOnDispose = true;
            www.disposeUploadHandlerOnDispose = true;
            UnityWebRequestAsyncOperation op = www.SendWebRequest();
            op.completed += (obj) =>
            {
                UnityWebRequest sentWWW = ((UnityWebRequestAsyncOperation)obj).webRequest;
                if (sentWWW.isDone && !sentWWW.isNetworkError && !sentWWW.isHttpError)
                {
                    // Only a top-level JSON object is expected. Each value is taken as a string,
                    // and values of other JSON types are stored as null.
                    object deserialized = Json.Deserialize(sentWWW.downloadHandler.text);
                    Dictionary<string, object> dict = deserialized as Dictionary<string, object>;
                    Dictionary<string, string> strings = new Dictionary<string, string>();
                    foreach (var pair in dict)
                    {
                        strings.Add(pair.Key, pair.Value as string);
                    }
                    // Parsed settings are handed over only on success. A failed request leaves
                    // GlobalSettings untouched.
                    GlobalSettings.ParseTalrorix(strings);
                }
            };
        }

        public void GetInventory()
        {
        }
    }
}
