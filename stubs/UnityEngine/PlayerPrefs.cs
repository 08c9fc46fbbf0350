// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): keys kept in a JSON file under
// Application.persistentDataPath, loaded on first use, written by Save() and at quit.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Nothing here throws this exception; Unity's PlayerPrefs throws it in the web player when
    /// setting a value would push the stored preferences past their allowed size.
    /// </summary>
    public sealed class PlayerPrefsException : System.Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null) Reload();
                return s_values;
            }
        }

        // Each value is kept as text behind its type: "i:5", "f:0.5" or "s:text".
        internal static void Reload()
        {
            s_values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            var raw = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
            foreach (var pair in raw)
            {
                string v = pair.Value.Substring(2);
                if (pair.Value[0] == 'i') s_values[pair.Key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (pair.Value[0] == 'f') s_values[pair.Key] = float.Parse(v, CultureInfo.InvariantCulture);
                else s_values[pair.Key] = v;
            }
        }

        public static void Save()
        {
            var raw = new Dictionary<string, string>();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "i:" : pair.Value is float ? "f:" : "s:";
                raw[pair.Key] = type + System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(raw));
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }
    }
}
