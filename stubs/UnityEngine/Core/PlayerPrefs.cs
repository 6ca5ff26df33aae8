// Stand-in for UnityEngine.PlayerPrefs (the engine is not available here).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Int, float and string preferences kept in persistentDataPath/playerprefs.json: read on first use,
    /// written on Save() and when the engine quits.
    /// </summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        private static Store store;
        private static string storePath;

        private static string FilePath
        {
            // Unity keeps PlayerPrefs in a platform store, such as the registry on Windows, not in
            // a JSON file under persistentDataPath.
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        private static Store Data
        {
            get
            {
                string path = FilePath;
                if (store == null || storePath != path)
                {
                    storePath = path;
                    store = null;
                    if (File.Exists(path))
                    {
                        try
                        {
                            store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options);
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                        }
                    }
                    store = store ?? new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Data.ints[key] = value;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return Data.floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            Data.floats[key] = value;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Data.strings[key] = value ?? "";
        }

        public static void DeleteKey(string key)
        {
            Store data = Data;
            data.ints.Remove(key);
            data.floats.Remove(key);
            data.strings.Remove(key);
        }

        public static void Save()
        {
            Store data = Data;
            File.WriteAllText(storePath, JsonSerializer.Serialize(data, options));
        }
    }
}
