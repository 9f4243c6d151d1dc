// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file under
// Application.persistentDataPath, written on Save and at quit.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_Store;

        private static string FilePath
        {
            // Unlike Unity, which keeps PlayerPrefs in a store of the platform, such as the
            // registry on Windows, the values here live in this file.
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Data
        {
            get
            {
                if (s_Store == null)
                {
                    s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return s_Store;
            }
        }

        public static bool HasKey(string key)
        {
            return Data.Ints.ContainsKey(key) || Data.Strings.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Data.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Data.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Data.Strings.Remove(key);
            Data.Ints[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Data.Ints.Remove(key);
            Data.Strings[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Data.Ints.Remove(key);
            Data.Strings.Remove(key);
        }

        public static void DeleteAll()
        {
            Data.Ints.Clear();
            Data.Strings.Clear();
        }

        public static void Save()
        {
            if (s_Store != null)
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store));
            }
        }

        /// <summary>Forgets the values in memory, so the next read loads the file of the current folder.</summary>
        internal static void Unload()
        {
            s_Store = null;
        }
    }
}
