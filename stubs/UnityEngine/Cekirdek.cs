// Stand-in of the Unity engine: time, log, application, screen, device facts and PlayerPrefs,
// written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 1f / 60f;
        public static float smoothDeltaTime => deltaTime;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = 1f / 60f;
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int captureFramerate { get; set; }
        internal static void Ilerlet()
        {
            // Every frame counts as exactly 1/60 s, or 1/captureFramerate, however long it really
            // took, where Unity measures frame time. realtimeSinceStartup and smoothDeltaTime
            // likewise only follow these steps, not the wall clock or a smoothed average.
            unscaledDeltaTime = captureFramerate > 0 ? 1f / captureFramerate : 1f / 60f;
            deltaTime = unscaledDeltaTime * timeScale;
            if (frameCount++ == 0) return;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        static void Yaz(object o, LogType t)
        {
            string s = o?.ToString() ?? "Null";
            Console.WriteLine(s);
            // Only exceptions get a stack trace here, and it is the trace of this logging call,
            // with the exception's whole ToString as the condition; Unity passes the exception's
            // own stack trace for LogException.
            Application.Bildir(s, t == LogType.Exception ? Environment.StackTrace : "", t);
        }
        public static void Log(object o) => Yaz(o, LogType.Log);
        public static void LogWarning(object o) => Yaz(o, LogType.Warning);
        public static void LogError(object o) => Yaz(o, LogType.Error);
        public static void LogException(Exception e) => Yaz(e, LogType.Exception);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Bildir(string s, string y, LogType t) => logMessageReceived?.Invoke(s, y, t);
        public static int targetFrameRate { get; set; } = -1;
        public static bool isFocused => true;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Veri");
        public static void Quit() => Motor.bitti = true;
        public static void OpenURL(string u) => Debug.Log("OpenURL " + u);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int w, int h, FullScreenMode m)
        {
            // The new size takes effect at once here; Unity applies a resolution change at the end
            // of the frame.
            width = w; height = h;
            fullScreen = m != FullScreenMode.Windowed;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static int graphicsMemorySize => 4096;
        public static string graphicsDeviceName => "Yok";
        public static bool graphicsUVStartsAtTop => false;
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> d;
        static string Dosya
        {
            get
            {
                string k = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(k)) k = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                return Path.Combine(k, "unity3d", "Cephe", "prefs");
            }
        }
        static Dictionary<string, string> D
        {
            get
            {
                if (d != null) return d;
                d = new Dictionary<string, string>();
                if (File.Exists(Dosya))
                    foreach (var s in File.ReadAllLines(Dosya))
                    {
                        int i = s.IndexOf('=');
                        if (i > 0) d[Uri.UnescapeDataString(s[..i])] = Uri.UnescapeDataString(s[(i + 1)..]);
                    }
                return d;
            }
        }
        static void Kaydet()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Dosya));
            var l = new List<string>();
            foreach (var k in D) l.Add(Uri.EscapeDataString(k.Key) + "=" + Uri.EscapeDataString(k.Value));
            File.WriteAllLines(Dosya, l);
        }
        /// <summary>
        /// Each Set rewrites the whole file at once; Unity keeps changes in memory until
        /// PlayerPrefs.Save or the application quits.
        /// </summary>
        static void Koy(string k, string v) { D[k] = v; Kaydet(); }
        public static bool HasKey(string k) => D.ContainsKey(k);
        public static int GetInt(string k, int v = 0) => D.TryGetValue(k, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : v;
        public static float GetFloat(string k, float v = 0f) => D.TryGetValue(k, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : v;
        public static string GetString(string k, string v = "") => D.TryGetValue(k, out var s) ? s : v;
        public static void SetInt(string k, int v) => Koy(k, v.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string k, float v) => Koy(k, v.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string k, string v) => Koy(k, v ?? "");
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalReservedMemoryLong() => Environment.WorkingSet;
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.SceneManagement
{
    // SBeden names this namespace and uses nothing from it; a namespace exists only with a type in it.
    static class Bos { }
}
