// Stand-in for the Unity player's frame clock: the one public entry of the engine stand-in that a host
// (the console player, a test) drives. Step runs one frame; Reset empties the world.
namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Runs one frame that lasts the given real seconds (scaled by Time.timeScale for game time).</summary>
        public static void Step(float seconds)
        {
            Time.Advance(seconds);
            World.Frame();
            Application.ProcessLevelLoads();
        }

        /// <summary>Destroys every object, drops coroutines, invokes and pending loads, restarts the clock, reloads the saved PlayerPrefs and drops the billing library's listeners and purchases and the console SDK's listeners (a new run of the app).</summary>
        public static void Reset()
        {
            World.Reset();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reload();
            Unibiller.Reset();
            Sony.NP.Main.Reset();
        }

        /// <summary>True once the game asked to quit (Application.Quit).</summary>
        public static bool quitRequested { get { return Application.s_quit; } }
    }

    public static class Time
    {
        static float s_time, s_delta, s_realDelta, s_real, s_levelStart;
        static int s_frame;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        internal static void Advance(float seconds)
        {
            s_real += seconds;
            s_realDelta = seconds;
            s_delta = seconds * timeScale;
            s_time += s_delta;
            ++s_frame;
        }
        internal static void Reset()
        {
            s_time = s_delta = s_realDelta = s_real = s_levelStart = 0f;
            s_frame = 0;
            timeScale = 1f;
        }
        internal static void LevelLoaded() { s_levelStart = s_time; }

        public static float time { get { return s_time; } }
        public static float deltaTime { get { return s_delta; } }
        public static float unscaledDeltaTime { get { return s_realDelta; } }
        public static float smoothDeltaTime { get { return s_delta; } }
        public static float realtimeSinceStartup { get { return s_real; } }
        public static float timeSinceLevelLoad { get { return s_time - s_levelStart; } }
        public static int frameCount { get { return s_frame; } }
    }
}
