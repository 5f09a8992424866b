// Stand-in for UnityEngine.Debug and LogType (Unity engine): logs to stderr (Engine.LogToConsole) and to the Application log callbacks.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is dropped here and in every other context overload, whereas Unity
        /// uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

        static void Write(LogType type, object message)
        {
            string text, stack = "";
            if (message is Exception e) { text = e.GetType().Name + ": " + e.Message; stack = e.StackTrace ?? ""; }
            else text = message == null ? "Null" : message.ToString();
            if (Engine.LogToConsole)
                Console.Error.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text + (stack.Length > 0 ? "\n" + stack : ""));
            Application.RaiseLog(text, stack, type);
        }
    }
}
