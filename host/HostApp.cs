// The host, in place of the Unity player: fills the engine's settings and build list, runs frames
// and turns typed commands into taps, typing and touches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class HostApp
    {
        public static HostSettings Settings;
        public static bool Quit;
        // Milliseconds slept after each frame: real time for a user, less in tests.
        public static int FrameSleepMs = 33;
        // The running program: a frame advances time by the real time it took, capped as the engine caps a
        // long frame; tests step a fixed 1/FrameRate.
        public static bool RealTime;
        const float MaxDeltaTime = 1f / 3;
        static readonly System.Diagnostics.Stopwatch s_FrameClock = new System.Diagnostics.Stopwatch();

        public static void Configure(HostSettings s)
        {
            Settings = s;
            var e = EngineHost.Settings;
            e.Version = s.Version;
            e.BundleIdentifier = s.BundleIdentifier;
            e.PersistentDataPath = System.IO.Path.GetFullPath(s.DataFolder);
            e.StreamingAssetsPath = System.IO.Path.Combine(e.PersistentDataPath, "StreamingAssets");
            Directory.CreateDirectory(e.PersistentDataPath);
            e.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), s.Platform);
            e.InternetReachability = (NetworkReachability)Enum.Parse(typeof(NetworkReachability), s.Reachability);
            e.ScreenWidth = s.ScreenWidth;
            e.ScreenHeight = s.ScreenHeight;
            e.Dpi = s.Dpi;
            e.HostMap = s.OutsideHosts.ToDictionary(h => h, h => s.ServerHost + ":" + s.HttpPort);
            e.Scenes = Scenes.BuildList();
            e.SceneBuilder = Scenes.Build;
            AndroidUpdater.InstalledVersionCode = s.VersionCode;
            AndroidImagePicker.ImagePath = s.PickerImage;
        }

        public static void Boot()
        {
            SceneManager.LoadScene(0);
            Step();
        }

        public static void Step()
        {
            float dt = 1f / Settings.FrameRate;
            if (RealTime)
            {
                if (s_FrameClock.IsRunning)
                    dt = Math.Min((float)s_FrameClock.Elapsed.TotalSeconds, MaxDeltaTime);
                s_FrameClock.Restart();
            }
            EngineHost.RunFrame(dt);
            if (FrameSleepMs > 0)
                Thread.Sleep(FrameSleepMs);
        }

        public static void Wait(float seconds)
        {
            for (float end = Time.time + seconds - 0.001f; Time.time < end && !Quit;)
                Step();
        }

        /// <summary>The app in the background for some seconds, as switching away on a phone: paused, no frames, resumed.</summary>
        static void Pause(float seconds)
        {
            EngineHost.ApplicationPause(true);
            Thread.Sleep((int)(seconds * 1000));
            EngineHost.ApplicationPause(false);
            Step();
        }

        /// <summary>Runs frames until the condition holds; false after the timeout (real seconds).</summary>
        public static bool WaitUntil(Func<bool> condition, float timeout = 20f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < timeout)
            {
                if (condition())
                    return true;
                Step();
            }
            return condition();
        }

        /// <summary>Reads commands from input while running frames in real time.</summary>
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();
            while (!Quit)
            {
                string line;
                while (!Quit && lines.TryTake(out line))
                    Console.WriteLine(Execute(line));
                Step();
            }
        }

        public static string Execute(string line)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            try
            {
                switch (parts[0])
                {
                    case "tap": return Tap(parts[1], parts.Skip(2).ToArray());
                    case "type": return Type(parts[1], parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : "");
                    case "touch": return Touch(parts[1], float.Parse(parts[2]), float.Parse(parts[3]));
                    case "wait": Wait(float.Parse(parts[1])); return "";
                    case "pause": Pause(float.Parse(parts[1])); return "ok";
                    case "show": return Show();
                    case "quit": Quit = true; return "bye";
                }
                return "unknown command: " + parts[0];
            }
            catch (Exception ex)
            {
                return "error: " + (ex.InnerException ?? ex).Message;
            }
        }

        static System.Type GameType(string name)
        {
            return typeof(GameSettings).Assembly.GetTypes().Concat(typeof(Text).Assembly.GetTypes())
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }

        /// <summary>
        /// The component of that type that a touch reaches: active, and inside the open popup when the scene's
        /// UILobby has one (its dimmer covers the rest; the lobby itself takes the dimmer's and back button's
        /// taps). The topmost one when several are reachable; "Name:Type" picks the one on the object of that
        /// name or showing that text, or else in the nearest row that does (a skin's name, a player's name).
        /// </summary>
        public static Component Find(string typeName)
        {
            int colon = typeName.IndexOf(':');
            string name = colon < 0 ? null : typeName.Substring(0, colon);
            var t = GameType(typeName.Substring(colon + 1));
            if (t == null)
                return null;
            // The nearest match; the topmost (last) among equally near ones.
            Component found = null;
            int nearest = int.MaxValue;
            foreach (var c in UnityEngine.Object.FindObjectsOfType(t).OfType<Component>())
            {
                if (!Reachable(c))
                    continue;
                int levels = Levels(c.transform, name);
                if (levels <= nearest && levels != int.MaxValue)
                {
                    found = c;
                    nearest = levels;
                }
            }
            return found;
        }

        /// <summary>How far up from t the first object is that has that name or shows that text (0 for no name).</summary>
        static int Levels(Transform t, string name)
        {
            for (int levels = 0; t != null; t = t.parent, levels++)
                if (name == null || t.name == name || t.GetComponentsInChildren<Text>().Any(x => x.text == name))
                    return levels;
            return int.MaxValue;
        }

        /// <summary>Active, and inside the open popup when there is one (the UILobby itself takes the dimmer's taps).</summary>
        static bool Reachable(Component c)
        {
            var popup = UILobby.Current == null ? null : UILobby.Current.CurrentPopup();
            return c.gameObject.activeInHierarchy && (popup == null || c == UILobby.Current || Under(c.transform, popup.transform));
        }

        static bool Under(Transform t, Transform parent)
        {
            for (; t != null; t = t.parent)
                if (t == parent)
                    return true;
            return false;
        }

        /// <summary>
        /// A component argument, as the scene wires it to the button: the object of that name, shown or on the
        /// lobby's hidden pages and popups; a Text one not found is a label with that text (a list row's).
        /// </summary>
        static object Arg(System.Type type, string arg)
        {
            var c = UnityEngine.Object.FindObjectsOfType(type).OfType<Component>().LastOrDefault(x => x.gameObject.name == arg)
                ?? (UILobby.Current == null ? null : UILobby.Current.GetComponentsInChildren<Component>(true).LastOrDefault(x => type.IsInstanceOfType(x) && x.gameObject.name == arg));
            if (c != null || type != typeof(Text))
                return c;
            EngineHost.CreatingPrefabs = true;
            var label = new GameObject(arg).AddComponent<Text>();
            EngineHost.CreatingPrefabs = false;
            label.text = arg;
            return label;
        }

        static string Tap(string target, string[] args)
        {
            int dot = target.LastIndexOf('.');
            var comp = Find(target.Substring(0, dot));
            if (comp == null)
                return "no active " + target.Substring(0, dot);
            var m = comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.Name == target.Substring(dot + 1) && x.GetParameters().Length == args.Length).FirstOrDefault();
            if (m == null)
                return "no method " + target;
            var ps = m.GetParameters();
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = ps[i].ParameterType.IsEnum ? Enum.Parse(ps[i].ParameterType, args[i])
                    : typeof(Component).IsAssignableFrom(ps[i].ParameterType) ? Arg(ps[i].ParameterType, args[i])
                    : Convert.ChangeType(args[i], ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            // The press a finger makes on the target's object comes first; the call is its click.
            var press = new PointerEventData(EventSystem.current);
            foreach (var h in comp.GetComponents<IPointerDownHandler>())
                h.OnPointerDown(press);
            foreach (var h in comp.GetComponents<IPointerUpHandler>())
                h.OnPointerUp(press);
            m.Invoke(comp, values);
            Step();
            return "ok";
        }

        static string Type(string target, string text)
        {
            int dot = target.LastIndexOf('.');
            var comp = Find(target.Substring(0, dot));
            if (comp == null)
                return "no active " + target.Substring(0, dot);
            var f = comp.GetType().GetField(target.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null)
                return "no field " + target;
            var value = f.GetValue(comp);
            // The field itself must be where a finger reaches, not only the component that holds it.
            if (value is Component && !Reachable((Component)value))
                return "no active " + target;
            var field = value as InputField;
            if (field != null)
            {
                // Typed, then left: the value change and the end of the edit.
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            }
            else if (value is Text)
                ((Text)value).text = text;
            else
                f.SetValue(comp, text);
            Step();
            return "ok";
        }

        static string Touch(string phase, float x, float y)
        {
            Pointer.Touch(phase, new Vector2(x, y));
            Step();
            return "ok";
        }

        /// <summary>The scene, the open pages and popups, and every text on screen.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + SceneManager.GetActiveScene().name);
            if (UILobby.Current != null)
            {
                sb.AppendLine("page: " + (UILobby.Current.CurrentPage() != null ? UILobby.Current.CurrentPage().name : "-"));
                sb.AppendLine("popup: " + (UILobby.Current.CurrentPopup() != null ? UILobby.Current.CurrentPopup().name : "-"));
            }
            foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
                if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
                    sb.AppendLine("  " + Path(text.transform) + ": " + text.text.Replace("\n", " | "));
            return sb.ToString().TrimEnd();
        }

        public static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }
    }
}
