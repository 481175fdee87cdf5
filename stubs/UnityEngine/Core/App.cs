// Stand-in for Unity's Application, Debug, PlayerPrefs, Resources, Time, Screen, Random and script attributes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's application, logging, preference, resource, time, screen and random helpers
    /// outside the engine: log calls print through HostIO and raise Application.logMessageReceived,
    /// PlayerPrefs keeps values in a JSON file under the project's Library folder, and Resources
    /// searches every Resources folder under the data path.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public static string dataPath => ProjectPaths.DataPath;
        public static string temporaryCachePath => ProjectPaths.Folder("Temp/CachePath");
        /// <summary>
        /// Always false here; Unity's is true in Play Mode and in built players.
        /// </summary>
        public static bool isPlaying => false;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor;
        public static event Action quitting;
        public static event Action<string, string, LogType> logMessageReceived;
        internal static void RaiseLog(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);
        /// <summary>
        /// Only prints the address here; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => HostIO.Print("[OpenURL] " + url);
        /// <summary>
        /// Only raises quitting here; Unity ends a built player and ignores the call in the editor.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        static string Text(object message) => message is null ? "Null" : message is Object o && o == null ? "null" : message.ToString();
        static void Write(LogType type, string prefix, object message)
        {
            var text = Text(message);
            HostIO.Print($"[{prefix}] {text}");
            // The stack trace passed on is always empty here, unlike Unity, which supplies one.
            Application.RaiseLog(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, "Log", message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning", message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, "Error", message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Write(LogType.Exception, "Error", e);
        public static void LogException(Exception e, Object context) => LogException(e);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Error", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, "Error", "Assertion failed: " + Text(message)); }
    }

    /// <summary>Kept in &lt;project&gt;/Library/PlayerPrefs.json, written on every change and on Save().</summary>
    public static class PlayerPrefs
    {
        static readonly object Gate = new object();
        static Dictionary<string, object> s_Values;
        static string s_File;

        static string FilePath => Path.Combine(ProjectPaths.Root, "Library", "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (s_Values != null && s_File == path)
                    return s_Values;
                s_File = path;
                s_Values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                return s_Values;
            }
        }

        /// <summary>
        /// Every Set writes the whole file at once here; Unity's PlayerPrefs writes to disk on Save
        /// or when the application quits.
        /// </summary>
        static void Set(string key, object value) { lock (Gate) { Values[key] = value; Save(); } }
        static object Get(string key) { lock (Gate) return Values.TryGetValue(key, out var v) ? v : null; }

        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is long l ? (int)l : defaultValue;

        public static void Save()
        {
            lock (Gate)
            {
                var values = Values;
                Directory.CreateDirectory(Path.GetDirectoryName(s_File));
                File.WriteAllText(s_File, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }

    public static class Resources
    {
        static IEnumerable<string> Folders()
        {
            var data = ProjectPaths.DataPath;
            return Directory.Exists(data) ? Directory.GetDirectories(data, "Resources", SearchOption.AllDirectories).OrderBy(d => d) : Enumerable.Empty<string>();
        }

        /// <summary>A sub-folder matched case-insensitively, as Unity's Resources paths are.</summary>
        static string SubFolder(string folder, string relative)
        {
            foreach (var part in (relative ?? "").Split('/', '\\').Where(p => p.Length > 0))
            {
                folder = Directory.Exists(folder) ? Directory.GetDirectories(folder).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) : null;
                if (folder == null)
                    return null;
            }
            return Directory.Exists(folder) ? folder : null;
        }

        static Object Fit(Object o, Type type)
        {
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return type.IsInstanceOfType(o) ? o : null;
        }

        static Object LoadFile(string file, Type type) => Fit(UnitySerializer.ResolveAsset?.Invoke(ProjectPaths.Relative(file)), type);

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            foreach (var folder in Folders())
            {
                var dir = SubFolder(folder, Path.GetDirectoryName(path));
                if (dir == null)
                    continue;
                foreach (var file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).Where(AssetFiles.Loadable).OrderBy(f => f))
                {
                    var o = LoadFile(file, type);
                    if (o != null)
                        return o;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type) => Folders()
            .Select(f => SubFolder(f, path)).Where(d => d != null)
            .SelectMany(d => Directory.GetFiles(d, "*", SearchOption.AllDirectories).Where(AssetFiles.Loadable).OrderBy(x => x))
            .Select(f => LoadFile(f, type)).Where(o => o != null).ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Snapshot().Where(o => !o.m_Destroyed && type.IsInstanceOfType(o)).ToArray();
    }

    public static class Time
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>
        /// Real seconds since this class was first used, unscaled and changing within a frame;
        /// Unity's Time.time is scaled and fixed for each frame.
        /// </summary>
        public static float time => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; Unity's Screen.width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();
        /// <summary>
        /// NextDouble never reaches 1, so value and the float Range never return their upper bound
        /// here, while Unity's include it.
        /// </summary>
        public static float value => (float)s_Random.NextDouble();
        public static float Range(float min, float max) => min + (float)s_Random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : s_Random.Next(min, max);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
    
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public abstract class PropertyAttribute : Attribute
    {
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute() { height = 8; } public SpaceAttribute(float height) { this.height = height; } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : PropertyAttribute { public readonly int minLines, maxLines; public TextAreaAttribute() { minLines = 3; maxLines = 3; } public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : PropertyAttribute { public readonly int lines; public MultilineAttribute() { lines = 3; } public MultilineAttribute(int lines) { this.lines = lines; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
}
