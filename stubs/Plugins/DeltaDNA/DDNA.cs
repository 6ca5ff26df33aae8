// Stand-in for DeltaDNA.DDNA (DeltaDNA analytics SDK; the real SDK is not available here). Nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    /// <summary>
    /// The analytics entry point: keeps the user id, whether the SDK was started and the events
    /// recorded (each as its name and parameters); they are logged in debug mode.
    /// </summary>
    public class DDNA : Singleton<DDNA>
    {
        private const string UserIdKey = "ddna_user";

        private string userId;

        public Settings Settings { get; private set; }

        public string ClientVersion { get; set; }

        public bool HasStarted { get; private set; }

        public string EnvironmentKey { get; private set; }

        public string CollectURL { get; private set; }

        public string EngageURL { get; private set; }

        public List<Dictionary<string, object>> Events { get; private set; }

        public DDNA()
        {
            Settings = new Settings();
            Events = new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// A GUID made once and kept in PlayerPrefs.
        /// </summary>
        public string UserID
        {
            get
            {
                if (string.IsNullOrEmpty(userId))
                {
                    userId = PlayerPrefs.GetString(UserIdKey, string.Empty);
                    if (string.IsNullOrEmpty(userId))
                    {
                        userId = Guid.NewGuid().ToString();
                        PlayerPrefs.SetString(UserIdKey, userId);
                        PlayerPrefs.Save();
                    }
                }
                return userId;
            }
        }

        public void StartSDK(string envKey, string collectURL, string engageURL)
        {
            EnvironmentKey = envKey;
            CollectURL = collectURL;
            EngageURL = engageURL;
            HasStarted = true;
        }

        public void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
        {
            Events.Add(gameEvent.AsDictionary());
            if (Settings.DebugMode)
            {
                Debug.Log("[DDNA] " + gameEvent.Name + " " + DeltaDNA.MiniJSON.Json.Serialize(gameEvent.AsDictionary()));
            }
        }
    }
}
