/*
 * Holds a rewarded-ad cooldown and saves it as JSON under "rewardData". Init sets fixed tuning
 * values and loads any saved state. NextDelay starts a cooldown after an ad is shown, CanShowAd
 * reports whether it has passed, and TryToReset clears it once 1800 seconds have gone by since the
 * stored time. AndroidRewardSettings carries the gem delay and amount that RewardButton reads from
 * global settings.
 */
using System;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
    public class AndroidRewardSettings
    {
        public int Delay = 10800;
        public int Amount = 30;
    }

    public class RewardData
    {
        /// <summary>
        /// Start of the current cooldown. It is saved through ConvertedTime as a Unix timestamp and
        /// rebuilt from it in Load.
        /// </summary>
        public System.DateTime Time;
        public double ConvertedTime;
        public float Delay;

        float _startSeconds;
        float _multiplier;
        float _scale;
        float _wait;
        bool isInitialized = false;

        public bool IsInitialized { get { return isInitialized; } }

        public void Init()
        {
            // Fixed tuning: 300-second base delay, multiplier 1, exponent 4 and a 1800-second
            // reset window.
            _startSeconds = 300;
            _multiplier = 1;
            _scale = 4;
            _wait = 1800;
            Delay = 0;

            Time = DriftwoodIsland.Data.Hourglass.ProjectedNow;

            CleanUp();
            // Runs after the defaults are set, so saved Time, ConvertedTime and Delay override
            // them.
            Load();

            isInitialized = true;
        }

        public void UpdateSettings() {

        }

        void CleanUp()
        {
            Collection.TryRemoveInt("rewards");
        }

        public void Save()
        {
            // ConvertedTime is refreshed from Time just before serializing, so the JSON always
            // carries the current time.
            ConvertedTime = Hourglass.ConvertToUnixTimestamp(Time);
            string json = JsonUtility.ToJson(this);
            Collection.TrySetString("rewardData", json);
        }

        public void Load()
        {
            string timeString = null;

            if (Collection.TryGetString("rewardData", out timeString))
            {
                JsonUtility.FromJsonOverwrite(timeString, this);
                Time = Hourglass.ConvertFromUnixTimestamp(ConvertedTime);
            }
        }

        public void NextDelay()
        {
            // With multiplier 1 the cap is 300 * 1^4 = 300 and the floor is 300, so Delay becomes
            // 300. For example, 0 goes to 0, is capped at 0 and raised to 300.
            Delay *= _multiplier;
            Delay = Mathf.Min(Delay, _startSeconds * Mathf.Pow(_multiplier, _scale));
            Delay = Mathf.Max(Delay, _startSeconds);
            Time = Hourglass.ProjectedNow;
            Save();
        }

        public bool CanShowAd
        {
            get
            {
                // True once Time plus Delay is reached; for example, 300 seconds after NextDelay,
                // or right away after a reset, when Delay is 0.
                return Time.Add(TimeSpan.FromSeconds(Delay)) <= Hourglass.ProjectedNow;
            }
        }

        public void TryToReset()
        {
            if (Time.Add(TimeSpan.FromSeconds(_wait)) <= Hourglass.ProjectedNow)
            {
                Reset();
            }
        }

        void Reset()
        {
            Delay = 0;
            Time = Hourglass.ProjectedNow;
            Save();
            // Save writes a zero delay and the current time; Init then reloads that saved state.
            Init();
        }

        public string State
        {
            get
            { 
                string debug = "no ads from supersonic";
                if (AdsManager.instance.IsVideoAvailable)
                {
                    // Seconds left until the reset window and until the next ad; a negative value
                    // means that moment has already passed.
                    int diffReset = (int)Time.Add(TimeSpan.FromSeconds(_wait)).Subtract(Hourglass.ProjectedNow).TotalSeconds;
                    int diffSecs = (int)Time.Add(TimeSpan.FromSeconds(Delay)).Subtract(Hourglass.ProjectedNow).TotalSeconds;
                    string rr = diffReset  < 0 ? "timer did reset!" :  string.Format("timer reset:{0} sec", diffReset);
                    string rr2 = diffSecs < 0 ?  "ad ready" : string.Format("next ad:{0} sec", diffSecs);
                    debug = string.Format("{0}\n{1}", rr, rr2);
                }
                return debug;
            }
        }
    }
}
