// Stand-in for UnityEngine (platform services): Input fed by the host, Screen, Debug, Application, PlayerPrefs in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stationary and Canceled are not defined here, unlike Unity's TouchPhase, which also has
    /// Stationary = 2 and Canceled = 4.
    /// </summary>
    public enum TouchPhase { Began = 0, Moved = 1, Ended = 3 }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttonsNext = new HashSet<string>(), buttonsNow = new HashSet<string>();
        static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        // ---- host setters (not Unity API) ----
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        // Down during the next frame only, up the frame after.
        public static void SetButtonDown(string buttonName) { buttonsNext.Add(buttonName); }
        public static void SetKeyDown(KeyCode key) { keysNext.Add(key); }
        public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }

        internal static void BeginFrame()
        {
            buttonsNow.Clear(); buttonsNow.UnionWith(buttonsNext); buttonsNext.Clear();
            keysNow.Clear(); keysNow.UnionWith(keysNext); keysNext.Clear();
        }
        internal static void ResetAll()
        {
            axes.Clear(); buttonsNext.Clear(); buttonsNow.Clear();
            keysNext.Clear(); keysNow.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
        }

        // ---- Unity API ----
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static bool GetButtonDown(string buttonName) { return buttonsNow.Contains(buttonName); }
        public static bool GetKeyDown(KeyCode key) { return keysNow.Contains(key); }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
    }

    public static class Screen
    {
        /// <summary>
        /// In this stub the size is 1280 by 720 unless the host sets it, unlike Unity, where width
        /// and height are read-only and report the real display.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class Debug
    {
        static void Write(string level, object message)
        {
            // Messages are dropped unless the host turns console logging on, unlike Unity, which
            // always records them.
            if (Engine.logToConsole) Console.WriteLine(level + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }

    public enum RuntimePlatform { Android = 11 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, Unknown = 42
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static string productName { get; set; } = "Game";
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values are kept in memory only and Save does nothing, unlike Unity, which writes them to
        /// persistent storage.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetString(string key, string value) { values[key] = value ?? ""; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void DeleteAll() { values.Clear(); }
        public static void Save() { }
    }
}
