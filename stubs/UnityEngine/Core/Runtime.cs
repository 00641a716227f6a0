// Stand-in for UnityEngine.Time (a deterministic clock driven by Engine.Step), Application, Debug (console plus
// Engine.Log), PlayerPrefs (JSON file in persistentDataPath), RuntimePlatform, LogType, StackTraceLogType and
// UnityEngine.Assertions.AssertionException.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameSeconds = 0.02, FixedStep = 0.02;
        internal static double timeD, unscaledD, deltaD, unscaledDeltaD, fixedTimeD, fixedAccum, levelLoadD;
        internal static bool inFixedStep;
        private static float _timeScale = 1f;

        public static float time => (float)(inFixedStep ? fixedTimeD : timeD);
        public static float deltaTime => (float)(inFixedStep ? FixedStep : deltaD);
        public static float unscaledTime => (float)unscaledD;
        public static float unscaledDeltaTime => (float)unscaledDeltaD;
        /// <summary>
        /// Advances by exactly 0.02 s per frame, like unscaledTime, rather than following the wall
        /// clock as Unity's does.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledD;
        public static float timeScale { get => _timeScale; set => _timeScale = Math.Max(0f, value); }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Read-only and fixed at 0.02 here, whereas Unity lets a script set fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime => (float)FixedStep;
        public static float fixedTime => (float)fixedTimeD;
        public static double timeSinceLevelLoadAsDouble => timeD - levelLoadD;

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaD = FrameSeconds;
            unscaledD += FrameSeconds;
            deltaD = FrameSeconds * _timeScale;
            timeD += deltaD;
        }

        internal static void ResetState()
        {
            timeD = unscaledD = deltaD = unscaledDeltaD = fixedTimeD = fixedAccum = levelLoadD = 0;
            inFixedStep = false;
            _timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16,
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public static class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();

        public static bool isPlaying => true;

        /// <summary>WindowsPlayer: a platform GameManager.GetPlatform accepts; the data path is used as given.</summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        /// <summary>$GAME_DATA_DIR, else ~/.local/share/unity-standin; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity-standin");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Saves PlayerPrefs and sets Engine.QuitRequested (the host's loop ends).</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the address, whereas Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        public static StackTraceLogType GetStackTraceLogType(LogType logType) =>
            StackTraceTypes.TryGetValue(logType, out var t) ? t : StackTraceLogType.ScriptOnly;

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => StackTraceTypes[logType] = stackTraceType;

        internal static void ResetState() => StackTraceTypes.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Write("Log", message, false);
        public static void LogWarning(object message) => Write("Warning", message, false);
        public static void LogError(object message) => Write("Error", message, true);
        public static void LogException(Exception exception) => Write("Exception", exception, true);

        private static void Write(string level, object message, bool error)
        {
            var line = $"[{level}] {message ?? "Null"}";
            Engine.Log.Add(line);
            if (error) Console.Error.WriteLine(line);
            else Console.WriteLine(line);
        }
    }

    /// <summary>Int preferences, kept in memory and written to persistentDataPath/PlayerPrefs.json by Save.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> _values;

        /// <summary>
        /// Unity keeps player prefs in platform storage, such as the registry on Windows, rather
        /// than in a JSON file under persistentDataPath.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, int> Values
        {
            get
            {
                if (_values != null) return _values;
                var path = FilePath;
                _values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(path)) ?? new Dictionary<string, int>()
                    : new Dictionary<string, int>();
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void Save()
        {
            if (_values != null) File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }

        internal static void ResetState() => _values = null;
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        private readonly string _userMessage;

        public AssertionException(string message, string userMessage) : base(message) { _userMessage = userMessage; }

        public override string Message => _userMessage == null ? base.Message : base.Message + "\n" + _userMessage;
    }
}
