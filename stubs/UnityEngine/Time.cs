// Stand-in for UnityEngine.Time (Unity engine): simulated time; Engine.Step advances it by a fixed step times timeScale.
namespace UnityEngine
{
    /// <summary>
    /// Time moves only when Advance runs, so realtimeSinceStartup is simulated time, not wall-clock
    /// time as in Unity.
    /// </summary>
    public static class Time
    {
        internal static int s_frameCount;
        internal static bool s_inFixed;
        internal static double s_levelLoadTime;
        static double s_time, s_unscaledTime;
        static float s_deltaTime, s_unscaledDeltaTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static int frameCount { get { return s_frameCount; } }
        public static float time { get { return (float)s_time; } }
        public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }

        internal static void Advance(double dt)
        {
            s_frameCount++;
            s_unscaledDeltaTime = (float)dt;
            s_unscaledTime += dt;
            s_deltaTime = (float)(dt * timeScale);
            s_time += dt * timeScale;
        }
    }
}
