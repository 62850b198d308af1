// Test base: the server stand-in in-process on a free loopback port, the host configured against
// it with a fresh data folder, and the engine reset between tests (the game uses static singletons).
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    static GameServer.Server s_Server;
    protected GameServer.Server Server { get { return s_Server; } }
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "slither-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        if (s_Server == null)
        {
            s_Server = new GameServer.Server();
            s_Server.Start(0);
        }
        EngineHost.Reset();
        s_Server.Settings = new GameServer.ServerSettings();
        s_Server.Reset();
        var settings = new HostSettings { HttpPort = s_Server.HttpPort, DataFolder = DataFolder, TablesFolder = s_Server.TablesDir, OutsideHosts = new[] { "ip.taobao.com", "50r.cn", "api.wwei.cn" } };
        Configure(settings);
        HostApp.Configure(settings);
        FreshProcess();
        HostApp.FrameSleepMs = 1;
        HostApp.Quit = false;
    }

    /// <summary>A test's own host settings (the network, the screen).</summary>
    protected virtual void Configure(HostSettings settings) { }

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }

    static List<KeyValuePair<FieldInfo, object>> s_Statics;

    /// <summary>
    /// The game's static state as a new process has it: every static field of the game's types back
    /// to the value its initialiser gave (collections to their first contents), and the saved
    /// accounts read again as LocalPlayerDatabase's static constructor does.
    /// </summary>
    protected static void FreshProcess()
    {
        if (s_Statics == null)
        {
            s_Statics = new List<KeyValuePair<FieldInfo, object>>();
            foreach (var type in typeof(GameSettings).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters || type == typeof(LightNet.LightMessageRegister))
                    continue;
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly)
                        s_Statics.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
            }
        }
        foreach (var item in s_Statics)
            item.Key.SetValue(null, Copy(item.Value));
        LocalPlayerDatabase.HistoryAccounts = (List<LocalPlayerDatabase.HistoryAccount>)typeof(LocalPlayerDatabase)
            .GetMethod("GetHistoryAccounts", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    static object Copy(object value)
    {
        var list = value as IList;
        if (list != null && !(value is Array))
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (var x in list) copy.Add(x);
            return copy;
        }
        var dict = value as IDictionary;
        if (dict != null)
        {
            var copy = (IDictionary)Activator.CreateInstance(value.GetType());
            foreach (DictionaryEntry x in dict) copy.Add(x.Key, x.Value);
            return copy;
        }
        if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
            return Activator.CreateInstance(value.GetType(), value);
        return value;
    }

    /// <summary>Quits the game and starts it again on the same data folder.</summary>
    protected void Restart(string scene)
    {
        EngineHost.Reset();
        FreshProcess();
        StartTo(scene);
    }

    /// <summary>Starts the game at the intro and runs until the scene is reached.</summary>
    protected void StartTo(string scene)
    {
        HostApp.Boot();
        Assert.True(HostApp.WaitUntil(() => ActiveScene == scene, 30), "did not reach " + scene + "\n" + HostApp.Show());
    }

    /// <summary>Runs frames until the condition holds, failing with what the screen shows.</summary>
    protected static void Until(Func<bool> condition, float timeout = 20, string what = "") { Assert.True(HostApp.WaitUntil(condition, timeout), what + "\n" + HostApp.Show()); }

    protected static string ActiveScene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

    /// <summary>The topmost active component of that type, else one on the lobby's hidden pages and popups.</summary>
    protected static T Find<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault() ?? (UILobby.Current == null ? null : UILobby.Current.GetComponentsInChildren<T>(true).LastOrDefault());
    }

    protected static string Run(string command) { return HostApp.Execute(command); }
}
