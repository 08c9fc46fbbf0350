// Stand-in for the Unity engine (UnityEngine.Application): paths, level loading of empty scenes
// (the project holds no scenes), quitting and URLs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static partial class Application
    {
        static readonly List<string> s_levels = new List<string>();
        static readonly List<KeyValuePair<string, AsyncOperation>> s_pending = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly Dictionary<AsyncOperation, bool> s_additive = new Dictionary<AsyncOperation, bool>();
        internal static bool s_quit;
        static string s_loadedLevelName = "";
        static int s_loadedLevel;

        /// <summary>
        /// Fixed here; in Unity isEditor is true inside the editor, and isPlaying is false there
        /// outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;

        /// <summary>
        /// Read from PERSISTENT_DATA_PATH or a PlayerData folder under the working directory,
        /// unlike Unity's per-platform application folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
                return path;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }

        public static int loadedLevel { get { return s_loadedLevel; } }
        public static string loadedLevelName { get { return s_loadedLevelName; } }
        public static bool isLoadingLevel { get { return s_pending.Count > 0; } }

        static string LevelName(int index) { return index < s_levels.Count ? s_levels[index] : "Level" + index; }
        static int LevelIndex(string name)
        {
            int index = s_levels.IndexOf(name);
            if (index < 0) { s_levels.Add(name); index = s_levels.Count - 1; }
            return index;
        }

        public static void LoadLevel(int index) { Queue(LevelName(index), false); }
        public static void LoadLevel(string name) { Queue(name, false); }
        public static void LoadLevelAdditive(int index) { Queue(LevelName(index), true); }
        public static void LoadLevelAdditive(string name) { Queue(name, true); }
        public static AsyncOperation LoadLevelAsync(int index) { return Queue(LevelName(index), false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Queue(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Queue(LevelName(index), true); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Queue(name, true); }

        static AsyncOperation Queue(string name, bool additive)
        {
            var op = new AsyncOperation();
            s_additive[op] = additive;
            s_pending.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        /// <summary>At the end of a frame: a load progresses to 0.9, then, when its scene may activate, the level loads.</summary>
        internal static void ProcessLevelLoads()
        {
            if (s_pending.Count == 0) return;
            var pending = s_pending[0];
            AsyncOperation op = pending.Value;
            if (op.m_progress < 0.9f) { op.m_progress = 0.9f; return; }
            if (!op.allowSceneActivation) return;
            s_pending.RemoveAt(0);
            bool additive = s_additive[op];
            s_additive.Remove(op);
            int index = LevelIndex(pending.Key);
            if (!additive)
            {
                foreach (GameObject go in World.objects.ToArray())
                    if (!go.m_destroyed && go.transform.parent == null && !go.m_dontDestroyOnLoad) World.DestroyNow(go);
                s_loadedLevel = index;
                s_loadedLevelName = pending.Key;
                Time.LevelLoaded();
            }
            op.m_progress = 1f;
            op.m_done = true;
            World.SendToAll("OnLevelWasLoaded", index);
        }

        internal static void Reset()
        {
            s_pending.Clear();
            s_additive.Clear();
            s_quit = false;
            s_loadedLevel = 0;
            s_loadedLevelName = "";
        }

        /// <summary>
        /// Quit here sends OnApplicationQuit and saves PlayerPrefs but does not end the process,
        /// unlike Unity, which closes the player.
        /// </summary>
        public static void Quit()
        {
            if (s_quit) return;
            s_quit = true;
            World.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// OpenURL only logs the address in this stub, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }
}

namespace UnityEngine
{
    public enum SystemLanguage { Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42 }

    public static partial class Application
    {
        /// <summary>
        /// Always English here, unlike Unity, which reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
    }
}
