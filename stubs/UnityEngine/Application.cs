// Stand-in for UnityEngine.Application, RuntimePlatform, NetworkReachability, SystemLanguage (Unity engine): paths under Engine.DataPath, level loading through Engine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
        IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WP8Player = 20, MetroPlayerX86 = 18, MetroPlayerX64 = 19, MetroPlayerARM = 21
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French,
        German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown, Hungarian = Hugarian
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback s_logCallback;
        public static event LogCallback logMessageReceived;
        internal static string s_loadedLevelName = "";
        public static readonly List<string> openedUrls = new List<string>();

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static RuntimePlatform platform { get { return Engine.Platform; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.WP8Player; } }
        /// <summary>
        /// Fixed here: never the editor and always playing, while Unity reports where and how it
        /// runs.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed values, with loadedLevel staying 0 after any LoadLevel; Unity reports its engine
        /// version, the app's version and the loaded level's index.
        /// </summary>
        public static string unityVersion { get { return "4.6.9f1"; } }
        public static string version { get { return "1.0"; } }
        public static int loadedLevel { get { return 0; } }

        static string Dir(string sub) { var p = Path.Combine(Engine.DataPath, sub); Directory.CreateDirectory(p); return p; }
        public static string dataPath { get { return Dir("data"); } }
        public static string persistentDataPath { get { return Dir("persistent"); } }
        public static string temporaryCachePath { get { return Dir("cache"); } }
        public static string streamingAssetsPath { get { return Dir("StreamingAssets"); } }

        public static void LoadLevel(string name) { Engine.s_pendingLevel = name; Engine.s_pendingLevelOp = null; }
        public static void LoadLevel(int index) { LoadLevel(index.ToString()); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.s_pendingLevel = name;
            Engine.s_pendingLevelOp = op;
            return op;
        }
        public static void Quit() { Engine.Quit(); }
        /// <summary>
        /// Opens nothing, unlike Unity, which hands the URL to the system; it is kept in openedUrls
        /// and logged instead.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL " + url); }

        public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
        internal static void RaiseLog(string text, string stack, LogType type)
        {
            s_logCallback?.Invoke(text, stack, type);
            logMessageReceived?.Invoke(text, stack, type);
        }
    }
}
