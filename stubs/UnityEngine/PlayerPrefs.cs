// Stand-in for UnityEngine.PlayerPrefs (Unity engine): values kept in the JSON file <Engine.DataPath>/PlayerPrefs.json, written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, float> floats { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
        static Store s_store;
        static string s_file;

        static Store Data
        {
            get
            {
                var file = Path.Combine(Engine.DataPath, "PlayerPrefs.json");
                if (s_store == null || s_file != file)
                {
                    s_file = file;
                    s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                }
                return s_store;
            }
        }

        public static void Save()
        {
            var d = Data;
            Directory.CreateDirectory(Path.GetDirectoryName(s_file));
            File.WriteAllText(s_file, JsonSerializer.Serialize(d));
        }
        static void Remove(string key) { var d = Data; d.ints.Remove(key); d.floats.Remove(key); d.strings.Remove(key); }

        /// <summary>
        /// Each set writes the file at once here; Unity writes only on Save or on quit.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }
        public static int GetInt(string key, int defaultValue = 0) { return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Data.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }
    }
}
