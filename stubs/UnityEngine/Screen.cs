// Stand-in for UnityEngine.Screen (Unity engine): plain screen state, 1280x720 by default.
namespace UnityEngine
{
    /// <summary>
    /// SetResolution sets size at once, not after the frame as Unity does; refresh rate is ignored.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
    }
}
