// Stand-in for the engine's services: Time, Application, Debug, PlayerPrefs, Resources, Input, Screen,
// SystemInfo and the attributes. The clock is driven by EngineLoop; PlayerPrefs and persistentDataPath
// live in the data folder that the Player sets (--data DIR).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 1f / 30f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// The clock moves only by the frame step: timeScale is never applied and
        /// realtimeSinceStartup follows frame time. Unity scales time and deltaTime by timeScale
        /// and reads realtimeSinceStartup from the wall clock.
        /// </summary>
        internal static void advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, Android, IPhonePlayer, WebGLPlayer, WindowsEditor }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        static string _dataFolder;
        /// <summary>The Player's data folder (PlayerPrefs and persistentDataPath live here).</summary>
        public static string dataFolder
        {
            get { return _dataFolder ?? (_dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "playerdata")); }
            set { _dataFolder = value; PlayerPrefs.reload(); }
        }
        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(dataFolder, "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// The product name is always "App" and the platform below is always LinuxPlayer, whatever
        /// the build. Unity reports the product name and platform of the running player.
        /// </summary>
        public static string productName { get { return "App"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>There is no browser: the URL is printed.</summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        /// <summary>
        /// This only sends OnApplicationQuit and the process keeps running, unlike Unity, whose
        /// Quit ends the player.
        /// </summary>
        public static void Quit() { EngineLoop.broadcast("OnApplicationQuit"); }

        // The scene's objects stop hearing the log when the scene is cleared (between tests).
        internal static void forgetScene()
        {
            if (logMessageReceived == null) return;
            foreach (LogCallback h in logMessageReceived.GetInvocationList())
                if (h.Target is Object) logMessageReceived -= h;
        }

        internal static void log(string condition, string stackTrace, LogType type)
        {
            Console.Error.WriteLine(type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.log(message + "", "", LogType.Log); }
        public static void LogWarning(object message) { Application.log(message + "", "", LogType.Warning); }
        public static void LogError(object message) { Application.log(message + "", "", LogType.Error); }
        public static void LogException(Exception e) { EngineLoop.report(e); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string file { get { return Path.Combine(Application.dataFolder, "prefs.json"); } }

        internal static void reload() { values = null; }
        static Dictionary<string, JsonElement> all
        {
            get
            {
                if (values == null)
                    values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        /// <summary>
        /// Each Set call writes the whole prefs file at once, while Unity keeps changes in memory
        /// until Save or quit.
        /// </summary>
        static void set(string key, object value)
        {
            all[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetString(string key, string value) { set(key, value); }
        public static void SetInt(string key, int value) { set(key, value); }
        public static void SetFloat(string key, float value) { set(key, value); }
        public static string GetString(string key, string defaultValue = "")
        {
            return all.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return all.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            return all.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }
        public static bool HasKey(string key) { return all.ContainsKey(key); }
        public static void DeleteKey(string key) { if (all.Remove(key)) Save(); }
        public static void DeleteAll() { all.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.dataFolder);
            File.WriteAllText(file, JsonSerializer.Serialize(all));
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            var key = type.Name + ":" + path;
            if (loaded.TryGetValue(key, out var res) && res) return res;
            var dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            var name = Path.GetFileName(path);
            // GameObject, Sprite, Texture2D and AudioClip requests succeed with an empty object
            // even when no file exists, where Unity returns null. Any other type gives a TextAsset
            // of the first file matching the name.
            if (type == typeof(GameObject)) res = Placeholder.create(name, null, 0, true);
            else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(AudioClip)) res = (Object)Activator.CreateInstance(type, true);
            else if (file != null) res = new TextAsset(File.ReadAllBytes(file));
            else return null;
            res.name = name;
            return loaded[key] = res;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return EngineLoop.keysHeld.Contains(key); }
        /// <summary>
        /// GetKeyDown is true on every frame the key is held, unlike Unity, where it is true only
        /// on the frame of the press. Key-up, mouse and touch input never fire here.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return EngineLoop.keysHeld.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 800;
        public static bool fullScreen { get; set; }
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum GraphicsDeviceType { Null = 4, OpenGLCore = 17, Vulkan = 21 }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); } }
        public static string deviceUniqueIdentifier
        {
            get
            {
                // The identifier is a random value kept in PlayerPrefs, so it changes with the
                // data folder, unlike Unity, which takes it from the device.
                if (!PlayerPrefs.HasKey("__deviceId")) PlayerPrefs.SetString("__deviceId", Guid.NewGuid().ToString("N"));
                return PlayerPrefs.GetString("__deviceId");
            }
        }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) { return names.IndexOf(layerName); }
    }

    public static class AudioSettings
    {
        public static class Mobile
        {
            public static bool muteState { get { return false; } }
        }
    }

    /// <summary>The Android bridge: there is no Java runtime, so calls return defaults.</summary>
    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) { return IntPtr.Zero; }
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return 0; }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Random
    {
        static readonly System.Random rnd = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : rnd.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rnd.NextDouble() * (max - min); }
        public static float value { get { return (float)rnd.NextDouble(); } }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public properties and public fields and skips private
        /// [SerializeField] fields. Unity's JsonUtility writes fields only, including those private
        /// ones.
        /// </summary>
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true }); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true }); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
