// Stands in for the Unity engine: application paths and quitting, logging, player preferences, time, system information, screenshots.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Report(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

        /// <summary>The start program's folder and name: `folder/Name_Data`, as a Unity player lays it out.</summary>
        public static string dataPath { get; } = DataPath();
        /// <summary>
        /// Unity builds this path from the player's company and product names. Here the two folder
        /// names are fixed, and the folder is created on every read, as is the one behind
        /// temporaryCachePath.
        /// </summary>
        public static string persistentDataPath { get { return Folder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)); } }
        public static string temporaryCachePath { get { return Folder(Path.GetTempPath()); } }
        /// <summary>
        /// Always false, while Unity returns true when running in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// A fixed value; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static string unityVersion { get { return "2022.3.0f1"; } }
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Starts at 60 here, so the player loop sleeps to hold 60 frames a second. Unity's default
        /// is -1, the platform's own rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 60;

        static string DataPath()
        {
            var program = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(program)) program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Process.GetCurrentProcess().ProcessName);
            return Path.Combine(Path.GetDirectoryName(program), Path.GetFileNameWithoutExtension(program) + "_Data");
        }

        static string Folder(string root)
        {
            var path = Path.Combine(root, "OrthoRoom", "OfficePlanner");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Hands the address to xdg-open where there is one; does nothing elsewhere.</summary>
        public static void OpenURL(string url)
        {
            var opener = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Select(d => Path.Combine(d, "xdg-open")).FirstOrDefault(File.Exists);
            if (opener == null) return;
            try { Process.Start(new ProcessStartInfo(opener, "\"" + url.Replace("\"", "%22") + "\"") { UseShellExecute = false })?.Dispose(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Quit() { Quit(0); }
        /// <summary>The player loop finishes the frame, then returns the code.</summary>
        public static void Quit(int exitCode) { if (PlayerLoop.exitCode == null) PlayerLoop.exitCode = exitCode; }
    }

    public static class Debug
    {
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        internal static void Log(object message) { Write(message, LogType.Log); }
        internal static void LogError(object message) { Write(message, LogType.Error); }
        internal static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace); }

        static void Write(object message, LogType type, string stackTrace = null)
        {
            string text = message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(stackTrace == null ? text : text + Environment.NewLine + stackTrace);
            Application.Report(text, stackTrace ?? new StackTrace(2, true).ToString(), type);
        }
    }

    /// <summary>Kept in a text file under persistentDataPath, a line per key: kind, key and value (escaped), tab-separated.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File))
                    {
                        var part = line.Split('\t');
                        if (part.Length != 3) continue;
                        string value = Regex.Unescape(part[2]);
                        values[Regex.Unescape(part[1])] = part[0] == "i" && int.TryParse(value, out int number) ? (object)number : value;
                    }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static void Save()
        {
            if (values == null) return;
            System.IO.File.WriteAllLines(File, values.Select(p => (p.Value is int ? "i\t" : "s\t") + Regex.Escape(p.Key) + "\t" + Regex.Escape(p.Value.ToString())));
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float frameTime;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        /// <summary>The time this frame began (the clock itself outside the player loop's run).</summary>
        public static float unscaledTime { get { return PlayerLoop.running ? frameTime : realtimeSinceStartup; } }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Unity scales time by Time.timeScale. There is no time scale here, so this always equals
        /// unscaledTime.
        /// </summary>
        internal static float time { get { return unscaledTime; } }

        internal static void Tick()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = frameCount == 0 ? 0.02f : now - frameTime;
            frameTime = now;
            frameCount++;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class ScreenCapture
    {
        /// <summary>There is no renderer: writes a blank PNG the size of the screen.</summary>
        public static void CaptureScreenshot(string filename)
        {
            // Unity writes the shot at the end of the frame; this writes the file at once.
            var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            System.IO.File.WriteAllBytes(filename, ImageConversion.EncodeToPNG(shot));
        }
    }
}
