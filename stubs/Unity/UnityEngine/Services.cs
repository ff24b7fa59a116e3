// Stand-in for the Unity engine's services: Time, Application, PlayerPrefs (in a file), Input (set
// by the host for one frame), Screen, SystemInfo, Debug (to the console), Resources and layers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime = 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
    public enum SystemLanguage { English, Russian, Unknown }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = string.Empty;
        public static bool isLoadingLevel { get { return Engine.Loading; } }
        // A desktop run of the Android build.
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Any language other than Russian reports English here, while Unity reports the actual
        /// language, or Unknown.
        /// </summary>
        public static SystemLanguage systemLanguage =
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English;

        public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.RequestLoad(name, true); }
        /// <summary>
        /// Only logs the address, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    /// <summary>Preferences kept in a JSON file at <see cref="path"/> (none: in memory only).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;
        private static string file;

        public static string path
        {
            get { return file; }
            set { file = value; values = null; }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = file != null && File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(Values));
        }
    }

    public enum KeyCode { None, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, Space }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input of the current frame, as the host sets it; cleared after the frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly List<Touch> touches = new List<Touch>();
        private static bool mouseDown;

        public static void Press(KeyCode key) { keys.Add(key); }
        public static void AddTouch(Touch touch) { touches.Add(touch); }
        public static void Click() { mouseDown = true; }

        internal static void Clear()
        {
            keys.Clear();
            touches.Clear();
            mouseDown = false;
        }

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        /// <summary>
        /// Buttons 1 and 2 always give false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes that change only when set, while Unity reports the real screen.
        /// </summary>
        public static int width = 1136;
        public static int height = 640;
        public static int sleepTimeout;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Debug
    {
        /// <summary>
        /// Always false here, while Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    /// <summary>Assets the host registered under a path.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Add(string path, Object asset) { assets[path] = asset; }

        public static Object Load(string path, Type type)
        {
            return assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        /// <summary>A user layer, as the project's tag manager names it.</summary>
        public static void AddLayer(int layer, string name) { layers[name] = layer; }
        public static int NameToLayer(string name) { return layers.TryGetValue(name, out var l) ? l : -1; }
    }
}
