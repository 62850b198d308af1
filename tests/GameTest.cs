// Test base: the server stand-in in-process on a free loopback port, the host configured against
// it with a fresh data folder, and the engine reset between tests (the game uses static singletons).
using System;
using System.IO;
using System.Linq;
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
        HostApp.Configure(settings);
        HostApp.FrameSleepMs = 1;
        HostApp.Quit = false;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }

    /// <summary>Starts the game at the intro and runs until the scene is reached.</summary>
    protected void StartTo(string scene)
    {
        HostApp.Boot();
        Assert.True(HostApp.WaitUntil(() => ActiveScene == scene, 30), "did not reach " + scene + "\n" + HostApp.Show());
    }

    protected static string ActiveScene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

    protected static T Find<T>() where T : Component { return (T)HostApp.Find(typeof(T).Name); }

    protected static string Run(string command) { return HostApp.Execute(command); }
}
