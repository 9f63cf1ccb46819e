/*
 * Declares the base for social platform connections and a small game state record that is passed
 * around as JSON. A connection keeps its manager from Init until Destroy. GameStateInfo writes
 * every number and flag as a string, and reading treats missing or malformed values as zero or
 * false.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

namespace DriftwoodIsland.Social
{
    public abstract class BaseConnection : MonoBehaviour
    {
        protected SocialManager manager;

        [SerializeField] public bool isEnabled = true;
        [SerializeField] public bool connectOnInit = true;
        [SerializeField] public bool hasAchievements = false;
        [SerializeField] public bool hasEvents = false;

        [HideInInspector] public UnityEvent OnUpdate = new UnityEvent();


        public abstract bool IsConnected { get; }
        public abstract bool IsLoggedIn { get; }

        /// <summary>
        /// Must run before subclasses use manager.
        /// </summary>
        public virtual void Init(SocialManager MANAGER)
        {
            manager = MANAGER;
        }

        /// <summary>
        /// Removes every OnUpdate listener and releases the manager, so the connection needs Init
        /// again before it is reused.
        /// </summary>
        public virtual void Destroy()
        {
            OnUpdate.RemoveAllListeners();
            manager = null;
        }

        public abstract void Connect();
        public abstract void Logout();
    }

    public struct GameStateInfo
    {
        public int current;
        public int used;
        public bool forceRecovery;
        public int increment;
        public bool isLoaded;

        /// <summary>
        /// Converts the game state into JSON.
        /// </summary>
        public static string Serialize(GameStateInfo data)
        {
            // isLoaded is not written. For example, current 5, used 2, force true and increment 1
            // become string values "5", "2", "True" and "1".
            Dictionary<string, object> stateDict = new Dictionary<string, object>();
            stateDict.Add("current", data.current.ToString());
            stateDict.Add("used", data.used.ToString());
            stateDict.Add("force", data.forceRecovery.ToString());
            stateDict.Add("increment", data.increment.ToString());

            string str = null;
            try
            {
                str = Utils.MiniJSON.Json.Serialize(stateDict);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            // Null when MiniJSON throws.
            return str;
        }

        /// <summary>
        /// Reads the game state from JSON.
        /// </summary>
        public static GameStateInfo Deserialize(string json)
        {
            // A default value is returned for null input, bad JSON or JSON that is not an object.
            GameStateInfo data = new GameStateInfo();

            Dictionary<string, object> stateDict = null;
            try
            {
                stateDict = Utils.MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (stateDict == null)
            {
                return data;
            }

            object val;
            // A missing key leaves val null, and a JSON number is not a string, so in both cases
            // TryParse fails and sets the field to 0.
            stateDict.TryGetValue("current", out val);
            int.TryParse(val as string, out data.current);

            stateDict.TryGetValue("used", out val);
            int.TryParse(val as string, out data.used);

            stateDict.TryGetValue("increment", out val);
            int.TryParse(val as string, out data.increment);

            data.forceRecovery = false;
            stateDict.TryGetValue("force", out val);
            // bool.TryParse ignores case, so the "True" written by Serialize reads back as true.
            bool.TryParse(val as string, out data.forceRecovery);


            return data;
        }

    }
}
