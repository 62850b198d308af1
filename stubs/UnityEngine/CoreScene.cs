// Engine stand-in: SceneManager (build list and builder from EngineHost.Settings) and UnityEvent / UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string m_Name;
        readonly int m_Index;
        internal Scene(string name, int index) { m_Name = name; m_Index = index; }
        public string name { get { return m_Name; } }
        public int buildIndex { get { return m_Index; } }
    }

    // Loads happen at the end of the frame: everything not kept by DontDestroyOnLoad (and no prefab) is destroyed,
    // then EngineHost.Settings.SceneBuilder builds the scene; Awake/OnEnable of what it builds run after it returns.
    public static class SceneManager
    {
        static string s_Name;
        static int s_Index, s_Frame;
        static AsyncOperation s_Op;

        public static Scene GetActiveScene() { return Life.ActiveScene; }
        public static void LoadScene(int sceneBuildIndex) { Request(sceneBuildIndex, null); }
        public static void LoadScene(string sceneName) { Request(IndexOf(sceneName), sceneName); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Request(sceneBuildIndex, null) ? s_Op = new AsyncOperation() : null; }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Request(IndexOf(sceneName), sceneName) ? s_Op = new AsyncOperation() : null; }

        static int IndexOf(string name) { var list = EngineHost.Settings.Scenes; return list == null ? -1 : list.IndexOf(name); }

        static bool Request(int index, string name)
        {
            var list = EngineHost.Settings.Scenes;
            if (list == null || index < 0 || index >= list.Count)
            {
                Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
                return false;
            }
            s_Name = list[index]; s_Index = index; s_Frame = Time.s_Frame; s_Op = null;
            return true;
        }

        internal static void ProcessPending()
        {
            if (s_Name == null) return;
            var op = s_Op;
            if (op != null)
            {
                // Reported progress goes straight from 0 to 0.9 and then to 1, while Unity raises
                // it gradually as the scene loads.
                op.progress = 0.9f;
                if (!op.allowSceneActivation || s_Frame == Time.s_Frame) return;
            }
            string name = s_Name;
            s_Name = null; s_Op = null;
            foreach (var g in Life.AllObjects().ToArray())
                if (!g.m_Destroyed && g.transform.m_Parent == null && !g.m_Prefab && !g.m_Ddol) Life.DestroyNow(g);
            Life.ActiveScene = new Scene(name, s_Index);
            Life.Deferring++;
            try { EngineHost.Settings.SceneBuilder?.Invoke(name); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Life.Deferring--; }
            Life.Flush();
            if (op != null) { op.progress = 1f; op.isDone = true; }
        }

        internal static void Reset() { s_Name = null; s_Op = null; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added at run time are not copied by Instantiate (as in Unity).
    [Serializable]
    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
    }
}
