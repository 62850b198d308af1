// Engine stand-in: runtime services (Time, Debug, Application, PlayerPrefs, Input) and coroutine yield types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum KeyCode { None = 0, Escape = 27, P = 112 }

    // Time advances only through EngineHost.RunFrame; realtimeSinceStartup is the wall clock since the start
    // (or the last reset), frames or not.
    public static class Time
    {
        internal static double s_Time;
        internal static float s_Delta;
        internal static int s_Frame;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get { return (float)s_Time; } }
        public static float deltaTime { get { return s_Delta; } }
        /// <summary>
        /// There is no timeScale in this stub, so unscaledTime always equals time, while in Unity
        /// the two differ whenever Time.timeScale is not 1.
        /// </summary>
        public static float unscaledTime { get { return (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
        internal static void Advance(float dt)
        {
            s_Frame++;
            s_Delta = dt; s_Time += dt;
        }
        internal static void Reset() { s_Time = 0; s_Delta = 0; s_Frame = 0; s_Clock.Restart(); }
    }

    // Log lines go to standard output and to Application.logMessageReceived.
    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message, ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
        public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? ""); }
        static void Write(LogType type, object message, string stack)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + (type == LogType.Exception ? text + "\n" + stack : text));
            Application.Raise(text, stack, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string c, string s, LogType t) { logMessageReceived?.Invoke(c, s, t); }

        static EngineSettings S { get { return EngineHost.Settings; } }
        public static string version { get { return S.Version; } }
        public static string bundleIdentifier { get { return S.BundleIdentifier; } }
        public static string streamingAssetsPath { get { return S.StreamingAssetsPath; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(S.PersistentDataPath); return S.PersistentDataPath; } }
        public static RuntimePlatform platform { get { return S.Platform; } }
        public static NetworkReachability internetReachability { get { return S.InternetReachability; } }
        public static bool isMobilePlatform { get { return S.Platform == RuntimePlatform.Android || S.Platform == RuntimePlatform.IPhonePlayer; } }
        /// <summary>
        /// This is fixed at true here, while Unity returns false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// The value is only stored, since frame pacing is left to the host calling RunFrame, while
        /// Unity uses it to cap the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        internal static void Reset() { logMessageReceived = null; targetFrameRate = -1; }
    }

    // Kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string s_Path;

        static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || path != s_Path)
                {
                    s_Path = path;
                    s_Values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return s_Values;
            }
        }

        static string Get(string key, string prefix) { return Values.TryGetValue(key, out var v) && v.StartsWith(prefix) ? v.Substring(2) : null; }
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { var v = Get(key, "i:"); return v == null ? defaultValue : int.Parse(v); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "s:") ?? defaultValue; }
        public static void SetInt(string key, int value) { Set(key, "i:" + value); }
        public static void SetString(string key, string value) { Set(key, "s:" + value); }
        public static void Save() { if (s_Values != null) File.WriteAllText(s_Path, JsonSerializer.Serialize(s_Values)); }
        internal static void Reset() { s_Values = null; }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public Touch(int fingerId, Vector2 position, TouchPhase phase) { this.fingerId = fingerId; this.position = position; this.phase = phase; }
    }

    // The host sets the input state with SetTouches / SetMousePosition / SetMouseButton / PressKey before a frame.
    // Button and key edges are computed at the start of each frame; after a frame, Began and Moved touches
    // become Stationary and Ended or Canceled touches are removed.
    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        static Vector3 s_Mouse;
        static readonly bool[] s_Held = new bool[3], s_Prev = new bool[3], s_Down = new bool[3], s_Up = new bool[3];
        static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>(), s_Keys = new HashSet<KeyCode>();

        public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }
        public static void SetMousePosition(Vector3 position) { s_Mouse = position; }
        public static void SetMouseButton(int button, bool held) { s_Held[button] = held; }
        public static void PressKey(KeyCode key) { s_Pending.Add(key); }

        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static Vector3 mousePosition { get { return s_Mouse; } }
        public static bool GetMouseButton(int button) { return s_Held[button]; }
        public static bool GetMouseButtonDown(int button) { return s_Down[button]; }
        public static bool GetMouseButtonUp(int button) { return s_Up[button]; }
        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }
        public static bool anyKey { get { return s_Held.Any(h => h) || s_Keys.Count > 0 || s_Touches.Length > 0; } }

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++) { s_Down[i] = s_Held[i] && !s_Prev[i]; s_Up[i] = !s_Held[i] && s_Prev[i]; s_Prev[i] = s_Held[i]; }
            s_Keys.Clear(); s_Keys.UnionWith(s_Pending); s_Pending.Clear();
        }

        internal static void EndFrame()
        {
            s_Touches = s_Touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => new Touch(t.fingerId, t.position, TouchPhase.Stationary)).ToArray();
        }

        internal static void Reset()
        {
            s_Touches = new Touch[0]; s_Mouse = Vector3.zero;
            for (int i = 0; i < 3; i++) s_Held[i] = s_Prev[i] = s_Down[i] = s_Up[i] = false;
            s_Pending.Clear(); s_Keys.Clear();
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal System.Collections.IEnumerator m_Routine;
        internal MonoBehaviour m_Owner;
        internal object m_Wait;
        internal double m_Until;
        internal int m_Frame;
        internal bool m_Done;
        internal Coroutine m_Parent;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        volatile float m_Progress;
        public bool isDone { get { return m_IsDone; } internal set { m_IsDone = value; } }
        public float progress { get { return m_Progress; } internal set { m_Progress = value; } }
        public bool allowSceneActivation { get; set; } = true;
    }
}
