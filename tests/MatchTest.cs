// Base of the match tests: into the lobby as a guest, then into a match through the lobby's start
// buttons (HTTP start, TCP login, UDP confirm, scene load) against the in-process LightNet server.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using GameMessages;
using GameServer;
using Host;
using LightNet;
using UnityEngine;
using Xunit;

public abstract class MatchTest : LobbyTest
{
    protected LightNetServer Match { get { return Server.Match; } }
    static readonly System.Text.StringBuilder s_Log = new System.Text.StringBuilder();

    protected MatchTest()
    {
        var api = Server.Log;
        s_Log.Clear();
        Server.Log = line => { api(line); lock (s_Log) s_Log.AppendLine(line); };
        Application.logMessageReceived += (m, s, t) => { lock (s_Log) s_Log.AppendLine(Time.time + " " + m); };
    }

    /// <summary>Waits (game time, real frames) for the condition, failing with what the screen shows and the logs.</summary>
    protected static void Until(System.Func<bool> condition, float timeout = 30, string what = "")
    {
        Assert.True(HostApp.WaitUntil(condition, timeout), what + "\n" + HostApp.Show() + "\n" + s_Log);
    }

    /// <summary>From the lobby (entered first where needed) and its start button to a live snake of our own in the match scene.</summary>
    protected void Play(string button = "OnStartGameClicked")
    {
        if (ActiveScene != "Lobby")
            EnterLobby();
        Assert.Equal("ok", Run("tap GameLobbyUI." + button));
        Until(() => ActiveScene == "Game" && PlayerController.Inst != null && PlayerController.Inst.Snake.ID != 0, 60, "no snake");
    }

    protected static uint MyID { get { return LocalPlayerDatabase.LoginInfo.roleID; } }

    /// <summary>The server's view of a snake (under its lock).</summary>
    protected Snake ServerSnake(uint id)
    {
        lock (Match.Lock) return Match.Rooms.SelectMany(r => r.Snakes).FirstOrDefault(s => s.Id == id);
    }

    protected Room MyRoom { get { lock (Match.Lock) return Match.Rooms.FirstOrDefault(r => r.Members.Any(m => m.Role == MyID)); } }
}

/// <summary>
/// Another player on the line, for what needs two: logged in and handed a start-game ticket over HTTP as
/// the client asks for them, then in the match with the game's own LightTcpClient and LightUdpClient.
/// </summary>
public class OtherPlayer
{
    public readonly LightTcpClient Tcp = new LightTcpClient();
    public readonly LightUdpClient Udp = new LightUdpClient();
    public readonly List<object> Got = new List<object>();
    public readonly uint Role;

    public OtherPlayer(GameServer.Server server, string name, string password, bool voice = true)
    {
        var account = Ask(server, 50001, new { accountName = name, password });
        var login = Ask(server, 30001, new { pfID = (int)PlatformID.Official, openID = account.GetProperty("openID").GetString(), openKey = account.GetProperty("openKey").GetString() });
        Role = login.GetProperty("roleID").GetUInt32();
        var start = Ask(server, 30007, new { roleID = Role, authKey = login.GetProperty("authKey").GetString() });
        var area = start.GetProperty("areaIPs")[0];
        foreach (LightClient c in new LightClient[] { Tcp, Udp })
        {
            c.Initialize(8192, 131072);
            c.OnReceiveMessage = p => Got.Add(LightMessageDecoder.UnPackMessage((BinaryPacket)p));
        }
        Tcp.Connect(area.GetProperty("ip").GetString(), area.GetProperty("port").GetInt32());
        Udp.Connect(area.GetProperty("ip").GetString(), area.GetProperty("portUdp").GetInt32());
        Assert.True(SpinWait.SpinUntil(() => Tcp.isConnected, 5000));
        Send(new CmdLogin { gameAuthKey = start.GetProperty("gameAuthKey").GetString(), name = name, roleID = Role, skinID = 2, useVoiceChat = voice, publicInfo = new PlayerPublicInfo { accountName = name } });
        Send(new CmdLoginUdp { roleID = Role });
        Wait<RpcSceneInitialize>();
        Send(new CmdSceneLoadComplete());
    }

    /// <summary>An API request as the client posts it (form fields msg_id and msg); the JSON answer.</summary>
    static JsonElement Ask(GameServer.Server server, int id, object msg)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["msg_id"] = id.ToString(), ["msg"] = JsonSerializer.Serialize(msg) });
        using (var http = new HttpClient())
            return JsonDocument.Parse(http.PostAsync(server.HttpBase + "/game", form).Result.Content.ReadAsStringAsync().Result).RootElement;
    }

    public void Send(CmdOrRpc msg) { (msg is UdpCmdOrRpc ? (LightClient)Udp : Tcp).Send(LightMessageEncoder.PackMessage(msg)); }

    /// <summary>Runs the game's frames until a message of that kind (and so) arrived here.</summary>
    public T Wait<T>(System.Func<T, bool> so = null, float timeout = 30) where T : class
    {
        T found = null;
        Assert.True(HostApp.WaitUntil(() =>
        {
            Tcp.Run();
            Udp.Run();
            found = Got.OfType<T>().FirstOrDefault(m => so == null || so(m));
            return found != null;
        }, timeout), "no " + typeof(T).Name);
        return found;
    }

    public void Close() { Tcp.Close(); Udp.Close(); }
}
