// Base of the lobby tests: a first-time guest whose tutorial counts as done, so Loading goes on to the
// lobby; what the lobby shows (tips, message box, pages) and what the server was asked (msg ids).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public abstract class LobbyTest : GameTest
{
    protected readonly List<int> Calls = new List<int>();

    protected LobbyTest()
    {
        Server.Log = line => { if (line.StartsWith("api ")) lock (Calls) Calls.Add(int.Parse(line.Split(' ')[1])); };
        // LOBBY_LOG=file keeps the game's log lines for a look after a run.
        string log = System.Environment.GetEnvironmentVariable("LOBBY_LOG");
        if (log != null)
            Application.logMessageReceived += (text, stack, type) => System.IO.File.AppendAllText(log, type + " " + text + "\n" + (type == LogType.Log ? "" : stack));
    }

    /// <summary>Logs in as a new guest, marks the first guide done with the game's own call, waits for the lobby and closes its notice.</summary>
    protected void EnterLobby(bool closeNotice = true)
    {
        StartTo("Loading");
        Until(() => LocalPlayerDatabase.LoginInfo != null, 30);
        LocalPlayerDatabase.SetGuide(1);
        Until(() => ActiveScene == "Lobby", 30);
        if (closeNotice)
        {
            Until(() => Popup == "Notice", 10);
            HostApp.Step();
            Run("tap UIPopup.GoBack");
        }
    }

    /// <summary>Another official player in the server's store.</summary>
    protected GameServer.Player AddPlayer(string name, uint role)
    {
        var p = new GameServer.Player { Role = role, Name = name, PfID = 1, OpenID = "open" + role, Ip = "10.0.0.9", Skin = 1 };
        p.Skins[1] = -1;
        lock (Server.Store) Server.Store.Players[role] = p;
        return p;
    }

    /// <summary>What a tap does, on this very object (one of several alike).</summary>
    protected static void Tap(Component c, string method, params object[] args)
    {
        c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(c, args);
        HostApp.Step();
    }

    /// <summary>The texts named so in the list under a parent, in order.</summary>
    protected static string[] Column(Transform parent, string name)
    {
        return parent.GetComponentsInChildren<Text>(true).Where(t => t.name == name && t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
    }

    protected GameServer.Player Me { get { return Server.Store.Players[LocalPlayerDatabase.LoginInfo.roleID]; } }

    protected GameServer.Player Named(string name) { return Server.Store.Players.Values.First(p => p.Name == name); }

    protected static string Page { get { var p = UILobby.Current.CurrentPage(); return p == null ? null : p.name; } }

    protected static string Popup { get { var p = UILobby.Current.CurrentPopup(); return p == null ? null : p.name; } }

    /// <summary>The message box's text while it is the open popup.</summary>
    protected static string Box { get { var p = UILobby.Current.CurrentPopup(); return p != null && p.GetComponent<UIMessageBox>() != null ? p.GetComponent<UIMessageBox>().m_Message.text : null; } }

    /// <summary>Every tip shown in this lobby so far.</summary>
    protected static string[] Tips
    {
        get { return ((Queue<string>)typeof(UITipsBox).GetField("m_Messages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UILobby.Current.m_TipsBox)).ToArray(); }
    }

    protected static void WaitTip(string tip, float timeout = 20) { Until(() => Tips.Contains(tip), timeout); }

    protected static void WaitBox(float timeout = 20) { Until(() => Box != null, timeout); }

    /// <summary>Waits until the game's request queue is idle (nothing queued, nothing in flight).</summary>
    protected static void Idle(float timeout = 20)
    {
        var http = GameHttpManager.Inst;
        var queue = (System.Collections.ICollection)typeof(GameHttpManager).GetField("m_Requestings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(http);
        var busy = typeof(GameHttpManager).GetField("m_IsReLogining", BindingFlags.Instance | BindingFlags.NonPublic);
        Until(() => { HostApp.Step(); return queue.Count == 0 && !(bool)busy.GetValue(http); }, timeout);
    }

    protected void GoTo(string page) { Assert.Equal("ok", Run("tap UILobby.GoToPage " + page)); }

    protected static T[] All<T>() where T : Component { return Object.FindObjectsOfType<T>(); }

    /// <summary>The lobby's components of that type, on hidden pages too.</summary>
    protected static T[] Held<T>() where T : Component { return UILobby.Current.GetComponentsInChildren<T>(true); }

    protected static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
}
