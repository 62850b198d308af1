// Engine stand-in: the host's entry (in place of the Unity player loop): settings, one frame, reset for tests.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class EngineSettings
    {
        public string Version = "1.0", BundleIdentifier = "com.example.game";
        public string PersistentDataPath = Path.Combine(Path.GetTempPath(), "engine-data");
        public string StreamingAssetsPath = Path.Combine(Path.GetTempPath(), "engine-streaming");
        public RuntimePlatform Platform = RuntimePlatform.Android;
        public NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public int ScreenWidth = 1280, ScreenHeight = 720;
        public float Dpi = 320f;
        public Dictionary<string, string> HostMap = new Dictionary<string, string>();
        public List<string> Scenes = new List<string>();
        public Action<string> SceneBuilder;
    }

    public static class EngineHost
    {
        public static EngineSettings Settings = new EngineSettings();
        public static event Action FrameTick;
        public static event Action OnReset;

        // GameObjects created while this is true are prefab assets: in no scene (scene.name is null), no lifecycle
        // messages, not found by Find/FindObjectOfType, kept across scene loads. Instantiate gives live copies.
        public static bool CreatingPrefabs;

        // Order: Start of new components, Update, coroutines, due invokes, FrameTick, LateUpdate,
        // end-of-frame coroutines, a pending scene load, due destroys.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            Life.StartPass();
            Life.UpdatePass(Msg.Update);
            Life.ResumeRoutines(false);
            Life.RunInvokes();
            try { FrameTick?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Life.UpdatePass(Msg.LateUpdate);
            Life.ResumeRoutines(true);
            SceneManager.ProcessPending();
            Life.ProcessDestroys();
            Input.EndFrame();
        }

        // Sends OnApplicationPause(paused) to every active script, as the player does when the app goes to the background.
        public static void ApplicationPause(bool paused) { Life.Broadcast(Msg.OnApplicationPause, paused); }

        public static void Reset()
        {
            Life.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Random.InitState(12345);
            CreatingPrefabs = false;
            OnReset?.Invoke();
        }
    }
}
