// Stand-in for the Unity engine (UnityEngine): the player's application, log, time, screen and input.
// The settable members are the host's settings (platform, folders, network, screen, pointer).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        static readonly string data = AppContext.BaseDirectory.TrimEnd('/');
        static string streaming, persistent;
        static readonly HashSet<UserAuthorization> granted = new HashSet<UserAuthorization>();

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; }

        public static string dataPath { get { return data; } }
        public static string streamingAssetsPath { get { return streaming ?? data + "/StreamingAssets"; } set { streaming = value; } }
        public static string persistentDataPath { get { return persistent ?? data + "/persistent"; } set { persistent = value; } }

        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Only logs and sets Engine.QuitRequested; unlike Unity's player, nothing here ends
            // the process.
            Engine.QuitRequested = true;
        }

        /// <summary>The player grants what is asked.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            granted.Add(mode);
            return new AsyncOperation();
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return granted.Contains(mode);
        }

        internal static bool listening { get { return logMessageReceived != null; } }

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        static readonly ConcurrentQueue<(string, string, LogType)> queued = new ConcurrentQueue<(string, string, LogType)>();

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

        /// <summary>
        /// Prints the message; logMessageReceived gets it on the main thread, as in the player (a
        /// message from another thread waits for the next frame).
        /// </summary>
        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[" + type + "] " + text);
            var entry = (text, Application.listening ? new System.Diagnostics.StackTrace(2, true).ToString() : "", type);
            if (Thread.CurrentThread.ManagedThreadId == Engine.mainThread) Application.Raise(entry.Item1, entry.Item2, type);
            else queued.Enqueue(entry);
        }

        internal static void FlushQueued()
        {
            while (queued.TryDequeue(out var e)) Application.Raise(e.Item1, e.Item2, e.Item3);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Fixed at 1 and read-only; Unity's timeScale can be set.
        /// </summary>
        public static float timeScale { get; } = 1;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize
        {
            // Gives the GC's available-memory limit in MiB, which can fall below the device RAM
            // that Unity reports.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1048576); }
        }
    }

    public static class Profiler
    {
        public static long GetTotalAllocatedMemory()
        {
            // Counts the managed heap only; Unity's counts what its own native allocators hold.
            return GC.GetTotalMemory(false);
        }
    }

    /// <summary>Kept in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        public static void SetString(string key, string value)
        {
            var prefs = Load();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            // Every set rewrites the file at once; Unity keeps changes in memory until
            // PlayerPrefs.Save or quit.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        public static string GetString(string key)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : "";
        }
    }
}
