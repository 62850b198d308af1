// The match jobs, each from the lobby's start button as a user plays it, against the in-process server.
using System.Linq;
using GameMessages;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each fact starts a match through Play and then drives either the client (touches, taps, pointer
/// events) or the server room reached through Match, MyRoom and ServerSnake; reads and edits of the
/// room's snakes and beans here are wrapped in Match.Lock.
/// </summary>
public class MatchTests : MatchTest
{
    /// <summary>
    /// Returns the first non-empty Text string on the component's own object or beneath it, or null
    /// when there is none; used to read the one line a panel shows.
    /// </summary>
    static string Shown(Component c) { return c.GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t)); }

    /// <summary>Our snake dies as the client finds it on another's body: the server's own snakes stand still, one across our way.</summary>
    string DieOnAnotherBody()
    {
        GameServer.Snake bot;
        lock (Match.Lock)
        {
            Match.AutoBots = false;
            var me = ServerSnake(MyID);
            bot = MyRoom.Snakes.First(s => s.Id != MyID);
            // The bot's points form a line across our heading, two units ahead of our head, 0.5
            // apart and centred on it: with Dir (1, 0) the cross vector is (0, -1), and for 10
            // points i - 5 runs from -5 to 4, giving offsets from (2, 2.5) down to (2, -2).
            for (int i = 0; i < bot.Points.Count; i++)
                bot.Points[i] = me.Head + me.Dir * 2 + new Vector2(me.Dir.y, -me.Dir.x) * (i - bot.Points.Count / 2) * 0.5f;
        }
        // Death is read from the server, where ServerSnake gives null once our snake is gone; the
        // bot taken inside the lock still gives its name afterwards.
        Until(() => ServerSnake(MyID) == null, 30, "not dead");
        return bot.Name;
    }

    [Fact]
    public void SoloMatchStartsFromTheLobby()
    {
        Play();
        Assert.False(GameRuntimeMP.TeamMode);
        Assert.Equal(MyID, InGameScene.Inst.NativeLocalPlayerID);
        // The client's radius limit must equal the server's match radius.
        Assert.Equal(Match.Radius, InGameScene.Inst.RadiusLimit);
        Assert.True(Me.InGame);
        Assert.Equal(PlayerPrefs.GetString("LastNickName"), GameRuntimeMP.PlayerName);   // the lobby's name field
        // Blank art and music from the downloaded bundle: the in-game clip and the skin's head sprite.
        Until(() => Find<BGMCtrl>().m_BGM != null, 10, "no music");
        Assert.Equal("BGMInGame", Find<BGMCtrl>().m_BGM.clip.name);
        Assert.Equal("HeadClassic", PlayerController.Inst.Body.m_Head.GetComponentInChildren<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void TeamMatchStartsFromTheLobbyAndRanksTeams()
    {
        // Play presses the named lobby handler, here the team start instead of the solo one.
        Play("OnStartGameTeamClicked");
        Assert.True(GameRuntimeMP.TeamMode);
        string team = MyRoom.Names[MyID].teamName;
        // In team mode the shown name is the team in brackets before the player name: team "Red"
        // and name "Tester" give "[Red]Tester".
        Until(() => PlayerController.Inst.Snake.Name == "[" + team + "]" + GameRuntimeMP.PlayerName, 10);
        // The rank list must show team rows; the wait ends once a row's name begins with "Red(".
        Until(() => Find<InGameRankUI>().GetComponentsInChildren<InGameRankItem>().Any(r => r.m_SlitherName.text.StartsWith("Red(")), 30);
    }

    [Fact]
    public void SteeringAndBoostReachTheServer()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        // Down at 360, 640, then a drag of 340 and 10 more pixels to the right; the server's
        // target x must pass 0.99 before the wait runs out.
        Run("touch down 360 640");
        Run("touch drag 700 640");
        Run("touch drag 710 640");
        Run("touch up 710 640");
        Until(() => ServerSnake(MyID).Target.x > 0.99f, 10, "no turn");
        // The boost button is pressed and released with direct pointer events, and each change
        // must show in the server snake's Accel flag.
        Find<InGameAccelarateButton>().OnPointerDown(new PointerEventData(null));
        Until(() => ServerSnake(MyID).Accel, 10, "no boost");
        Find<InGameAccelarateButton>().OnPointerUp(new PointerEventData(null));
        Until(() => !ServerSnake(MyID).Accel, 10, "boost stuck");
    }

    [Fact]
    public void SnakesAndNamesFollowTheServer()
    {
        Play();
        Until(() =>
        {
            // The lock keeps the room's snake list still during the comparison; each server snake
            // needs a client slither with the same id and name.
            lock (Match.Lock)
                return MyRoom.Snakes.All(s => InGameScene.Inst.FindSlither(s.Id) != null && InGameScene.Inst.FindSlither(s.Id).Name == s.Name);
        }, 10, "snakes differ");
        Until(() => Find<InGameNameUI>().GetComponentsInChildren<InGameNameItem>().Any(n => n.GetName() == GameRuntimeMP.PlayerName), 10, "no name tag");
    }

    [Fact]
    public void BeansAreRefreshedEatenAndDroppedByTheDead()
    {
        Match.Bots = 1;
        Match.AutoBots = false;
        Play();
        // The client must first hold at least the server's configured bean count.
        Until(() => BeanManager.Inst.beanCount >= Match.BeanCount, 10, "no beans");
        float length = PlayerController.Inst.Snake.Length;
        lock (Match.Lock)
        {
            var me = ServerSnake(MyID);
            // A bean of value 20 half a unit ahead of our head on the server; the client length
            // must then rise by 10 or more.
            MyRoom.Beans.Add(new BeanInfo { id = 9999, pos = me.Head + me.Dir * 0.5f, value = 20 });
        }
        Until(() => PlayerController.Inst.Snake.Length >= length + 10, 10, "not grown");
        // Moving the bot's first point out to the border must end it, and its death must add more
        // than five beans over the configured count.
        lock (Match.Lock)
            MyRoom.Snakes.First(s => s.Id != MyID).Points[0] = new Vector2(Match.Radius * 2, Match.Radius);   // into the border
        Until(() => BeanManager.Inst.beanCount > Match.BeanCount + 5, 10, "no beans from the dead");
    }

    [Fact]
    public void DyingOnABodyTellsTheServerAndNamesTheKiller()
    {
        Play();
        // The bot's name returned here must appear in the tip through the HitSomeOneTip format.
        string killer = DieOnAnotherBody();
        var respawn = Find<InGameReSpawnUI>();
        Until(() => respawn.m_KillerTips.text.Length > 0 && respawn.m_Container.activeSelf, 10);
        Assert.Equal(string.Format(Localization.HitSomeOneTip, killer), respawn.m_KillerTips.text);
    }

    [Fact]
    public void RespawnAfterDeath()
    {
        Play();
        DieOnAnotherBody();
        var respawn = Find<InGameReSpawnUI>();
        Until(() => respawn.m_Container.activeSelf, 10);
        // The respawn click goes through the button's handler with no event data.
        respawn.m_ReSpawnButton.OnPointerClick(null);
        // A new life needs all three: the server snake back, a controller on the client and a body
        // that is not dying.
        Until(() => ServerSnake(MyID) != null && PlayerController.Inst != null && !PlayerController.Inst.Body.Dying, 20, "no new life");
        // After the respawn the panel must be hidden again.
        Assert.False(respawn.m_Container.activeSelf);
    }

    [Fact]
    public void OtherSnakesDyingAreRemovedAndAnnounced()
    {
        Play();
        uint id;
        lock (Match.Lock)
        {
            Match.AutoBots = false;
            id = MyRoom.Snakes.First(s => s.Id != MyID).Id;
        }
        Until(() => InGameScene.Inst.FindSlither(id) != null, 10, "not there");
        // The mesh is taken while the slither lives so its removal can be checked at the end;
        // Unity's == reports a destroyed object as null.
        var mesh = InGameScene.Inst.FindSlither(id).Body.m_BodyObject.GetComponent<MeshFilter>().mesh;
        lock (Match.Lock)
        {
            var bot = MyRoom.Snakes.First(s => s.Id == id);
            var other = MyRoom.Snakes.First(s => s.Id != MyID && s != bot);
            // The bot's head is put on the sixth point of another bot's body; the First call above
            // needs a third snake in the room that is neither us nor this bot.
            bot.Points[0] = other.Points[5];
        }
        Until(() => InGameScene.Inst.FindSlither(id) == null, 10, "still there");
        // The announcement line must contain "defeated".
        Until(() => Shown(Find<InGameSysInfo>()).Contains("defeated"), 30, "no announcement");
        Until(() => mesh == null, 10, "its mesh is kept");
    }

    [Fact]
    public void MiniMapAndRanksFollowTheSyncs()
    {
        Play();
        var ranks = Find<InGameRankUI>();
        // Waits until there are at least as many named rank rows as server snakes.
        Until(() => ranks.GetComponentsInChildren<InGameRankItem>().Count(r => r.m_SlitherName.text.Length > 0) >= MyRoom.Snakes.Count, 20, "ranks");
        var map = Find<InGameMiniMap>();
        // Other snakes show as minimap images whose names start with "Other", one fewer than the
        // room's count since ours is left out.
        Until(() => map.GetComponentsInChildren<Image>().Count(i => i.name.StartsWith("Other")) >= MyRoom.Snakes.Count - 1, 20, "minimap");
    }

    [Fact]
    public void CountdownShowsTheMatchTime()
    {
        // 95 seconds shows as 01:35; the check looks for "01:3", which holds from 01:39 down to
        // 01:30, so it passes while the countdown is in its first few seconds.
        Match.MatchSeconds = 95;
        Play();
        Until(() => Find<InGameCountdown>().GetComponent<Text>().text.StartsWith("01:3"), 10);
    }

    [Fact]
    public void QuickChatRunsOnTheBulletScreen()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        HostApp.WaitUntil(() => Time.time > 6);   // one phrase per 5 s, counted from the start
        var status = Find<InGameActiveStatus>();
        // Passing true includes inactive objects, so the words button is found even while hidden.
        status.GetComponentsInChildren<EventTriggerListener>(true).First(e => e.name == "WordsButton").OnPointerClick(null);
        HostApp.Step();   // the panel lays out its phrases
        // The phrase with index 3 is touched at its transform position, and the expected bullet is
        // built from row 3 of the same table with our name filled in.
        Vector2 at = status.GetComponentsInChildren<InGameWordsItem>().First(w => w.WordIndex == 3).transform.position;
        Run("touch down " + at.x + " " + at.y);
        Run("touch up " + at.x + " " + at.y);
        var area = status.GetComponentInChildren<InGameBulletScreenArea>();
        string text = string.Format(LocalResources.BulletScreenTable.Get(3).ContentOther, GameRuntimeMP.PlayerName);
        Until(() => area.GetComponentsInChildren<Text>().Any(t => t.text == text), 10, "no bullet");
    }

    [Fact]
    public void SystemAnnouncementsShow()
    {
        Play();
        var info = Find<InGameInfoUI>().GetComponent<Text>();
        // The first info line starts with "Room".
        Until(() => info.text.StartsWith("Room"), 10, "no info");
        // A second message while the first one shows stays for its own time (real time, so each arrives at once).
        HostApp.FrameSleepMs = 30;
        var me = MyRoom.Members.First(m => m.Role == MyID);
        // Worked timing: First is sent at t and lasts 4 s; Second comes about t + 2 with 5 s, so
        // near t + 5, past First's end, Second must still show.
        lock (Match.Lock) Match.Send(me, new RpcInfoSync { info = "First", durationSec = 4 });
        Until(() => info.text == "First", 10, "no first info");
        HostApp.Wait(2);
        lock (Match.Lock) Match.Send(me, new RpcInfoSync { info = "Second", durationSec = 5 });
        Until(() => info.text == "Second", 10, "no second info");
        HostApp.Wait(3);
        Assert.Equal("Second", info.text);
        // Bob joining must put row 17's ContentOther with his name on the system line.
        var other = new OtherPlayer(Server, "Bob", "secret2");
        string joined = string.Format(LocalResources.BulletScreenTable.Get(17).ContentOther, "Bob");
        Until(() => Shown(Find<InGameSysInfo>()) == joined, 10, "no sys info");
        other.Close();
    }

    [Fact]
    public void PingIsAnsweredAndTheStatusShows()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        var report = InGameReport.Inst;
        // pingChecking is a private field of InGameReport read by reflection; the wait ends once
        // it is false.
        Until(() => !(bool)typeof(InGameReport).GetField("pingChecking", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(report), 10, "no pong");
        var status = Find<InGameNetworkStatus>();
        // The best status is the first wifi sprite with the wait marker hidden.
        Until(() => status.m_NetworkImg.sprite == status.m_NetworkStatesWifi[0] && !status.m_Wait.activeSelf, 10, "not the best status");
        HostApp.FrameSleepMs = 30;   // real time: a ping unanswered past the last threshold
        // The lock stays held for the whole wait, until the wait marker shows.
        lock (Match.Lock)   // the server stands still
            Until(() => status.m_Wait.activeSelf, 10, "no wait");
        // After that the sprite must be the one at index 3.
        Assert.Same(status.m_NetworkStatesWifi[3], status.m_NetworkImg.sprite);
    }

    [Fact]
    public void APauseLongerThanTheLimitGoesBackToTheLobby()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        // The pause limit is set to 1 so a 1.5 pause goes over it.
        Find<InGameSceneMP>().m_MaxPauseTime = 1;
        Assert.Equal("ok", Run("pause 1.5"));
        Until(() => Box == Localization.MsgBoxLongLeaveGame, 5);
        // Confirming the box must bring back the lobby.
        Run("tap UIMessageBox.OnConfirm");
        Until(() => ActiveScene == "Lobby", 10);
    }

    [Fact]
    public void ServerErrorShowsABoxAndEndsTheMatch()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        // The box must show the error table's text for the same code the kick used.
        Match.Kick(MyID, 1006);
        Until(() => Box == LocalResources.ErrorTable.Get(1006).Error, 10);
        Run("tap UIMessageBox.OnConfirm");
        Until(() => ActiveScene == "Lobby", 10);
    }

    [Fact]
    public void ADroppedLineReconnectsToTheSameSnake()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        HostApp.FrameSleepMs = 30;   // real time: the client runs on its own until the line is back
        Match.DropLine(MyID);
        // The server snake is taken now so its identity can be compared after the reconnect.
        var snake = ServerSnake(MyID);
        // MyRoom is checked for null as it is read while the line is down; a member with our role
        // and the reconnect flag set is the wanted state.
        Until(() => MyRoom != null && MyRoom.Members.Any(m => m.Role == MyID && m.Login.reconnect), 30, "no reconnect");
        // The same owner must have UDP back and not be closed.
        Until(() => snake.Owner.Udp != null && !snake.Owner.Closed, 30, "no udp");
        // The server keeps the same snake object and the client keeps our id.
        Assert.Same(snake, ServerSnake(MyID));
        Assert.Equal(MyID, PlayerController.Inst.Snake.ID);
    }

    /// <summary>Continues through the result pages to the summary; the stars of the new grade if the grade-up page showed, else -1.</summary>
    static int ToTheSummary()
    {
        var over = Find<InGameOverUI>();
        int stars = -1;
        while (Page != "Summary")
        {
            // Each round waits for one of three: the over UI gone, its continue button showing, or
            // the summary page reached.
            Until(() => Find<InGameOverUI>() == null || over.m_ContinueButton.gameObject.activeSelf || Page == "Summary", 10);
            // Stars are read while the grade-up page is active; if it shows in more than one round
            // the last read wins.
            if (over.m_GradeUp.activeSelf) stars = over.m_GradeUpParams.m_NewGrade.m_GradeStars.m_Progress;
            // Continue is not pressed on the summary itself, and the frame step lets a click take
            // effect before Page is read again.
            if (Page != "Summary") over.m_ContinueButton.OnPointerClick(null);
            HostApp.Step();
        }
        return stars;
    }

    [Fact]
    public void GameOverShowsResultsAndRewardsThenTheLobby()
    {
        Match.MatchSeconds = 3;
        Match.Bots = 0;   // alone: first in the final ranks, a win
        Play();
        // The camera's target texture is kept to check after the match that it is gone.
        var screen = Camera.main.targetTexture;
        int gold = Me.Gold, grade = Me.Grade;
        Until(() => Popup == "GameOver", 200, "no game over");
        HostApp.Step();
        // Alone in the match, the rank text must read rank 1 through RankFormat.
        Assert.Equal(string.Format(Localization.RankFormat, 1), Find<InGameOverUI>().m_SelfRankText.text);
        // The grade-up page must show the first star count of the grade table row one above the
        // old grade.
        Assert.Equal(LocalResources.GradeTable.Get(grade + 1).Star[0], ToTheSummary());
        var summary = Find<InGameSummaryUI>();
        HostApp.Step();
        // Gold rises by exactly the server's reward coins and the grade by one.
        Assert.Equal(gold + Server.Settings.GameRewardCoins, Me.Gold);
        Assert.Equal(grade + 1, Me.Grade);
        Assert.Equal(string.Format(Localization.CountFormat, Server.Settings.GameRewardCoins), summary.m_RewardCount.text);
        // The summary lists a row per ranked entry but ours: ranks.Length - 1.
        Assert.Equal(GameRuntimeMP.GameOverRanks.ranks.Length - 1, summary.m_Content.GetComponentsInChildren<InGameOtherResultItem>().Length);
        Run("tap InGameSummaryUI.BackToLobdy");
        Until(() => ActiveScene == "Lobby", 10);
        HostApp.Step();
        Assert.True(screen == null);   // the match's screen texture went with its camera

        // A lost match: a longer snake of the server's, nothing to eat; no grade-up page.
        Match.Bots = 1;
        // With no beans the bot keeps its lead.
        Match.AutoBots = false;
        Match.BeanCount = 0;
        Idle();
        Play();
        // Score 100 set on the bot under the lock puts it above us in the final ranks.
        lock (Match.Lock) MyRoom.Snakes.First(s => s.Id != MyID).Score = 100;
        Until(() => Popup == "GameOver", 200, "no game over");
        HostApp.Step();
        // -1 means the grade-up page never showed; the grade stays where the first match left it.
        Assert.Equal(-1, ToTheSummary());
        Assert.Equal(grade + 1, Me.Grade);
    }

    /// <summary>From the lobby's top-one banner to Alice's space.</summary>
    void AliceSpace()
    {
        // Waits for the top-one banner to name Alice, then clicks it to open her space.
        Until(() => Find<GameLobbyUI>().m_TopOneInfo.text.Contains("Alice"), 10);
        Find<GameLobbyUI>().m_TopOneContainer.GetComponent<Button>().OnPointerClick(null);
        Until(() => Page == "OtherSpacePage", 10);
    }

    /// <summary>Alice plays on another line; her space shows it and its watch button follows her.</summary>
    void Watch()
    {
        // The other player is not kept; it only has to stay connected while we watch.
        new OtherPlayer(Server, "Alice", "secret1");
        AliceSpace();
        // State 1 of the watch button is what this check takes as Alice being in a match.
        Until(() => Find<MySpaceUI>().m_WatchAndJoin.State == 1, 10, "not in a match");
        Run("tap MySpaceUI.OnClickWitness");
        // Watching must load the Game scene with a controller.
        Until(() => ActiveScene == "Game" && PlayerController.Inst != null, 60, "not watching");
    }

    [Fact]
    public void WatchingAPlayerFollowsTheirSnake()
    {
        EnterLobby();
        AliceSpace();
        Run("tap MySpaceUI.OnClickWitness");   // Alice is in no match yet
        // Watching someone in no match shows the NoPlayer error as a tip.
        WaitTip(LocalResources.ErrorTable.Get(GameServer.Err.NoPlayer).Error);
        Run("tap UILobby.GoBack");
        Watch();
        Assert.True(GameRuntimeMP.WitnessMode);
        // The followed snake carries Alice's role id.
        Assert.Equal(Named("Alice").Role, PlayerController.Inst.Snake.ID);
        Assert.True(Find<InGameWitnessUI>().m_CtrlUI.activeSelf);
    }

    [Fact]
    public void FlowersForTheWatchedPlayerShow()
    {
        EnterLobby();
        Watch();
        // Alice's flower total over all senders, taken before sending.
        var flowers = Named("Alice").FlowersFrom.Values.Sum();
        var status = Find<InGameActiveStatus>();
        // The sender's counter shows from the fifth flower on, and counts each one after it.
        for (int i = 0; i < 6; i++)
        {
            // Each round opens the flower button, then confirms in FlowerConfirmUI.
            status.GetComponentInChildren<FlowerButton>().GetComponentInChildren<Button>().OnPointerClick(null);
            Assert.Equal("ok", Run("tap FlowerConfirmUI.OnConfirmedClicked"));
        }
        // Our counter must read "6" after six flowers.
        Until(() => status.GetComponentsInChildren<InGameFlowerItem>().Any(f => f.m_SenderName == GameRuntimeMP.PlayerName && f.m_NumText.text == "6"), 10, "no sixth flower");
        Assert.Equal(flowers + 6, Named("Alice").FlowersFrom.Values.Sum());
    }

    [Fact]
    public void JoiningTheWatchedPlayersRoom()
    {
        EnterLobby();
        Watch();
        // The room is kept so joining can be checked to land in the same one.
        var room = MyRoom;
        HostApp.FrameSleepMs = 30;   // real time: the new snake has 3 s to arrive
        Run("tap InGameWitnessUI.OnClickJoinGame");
        // Joined means witness mode off and the controlled snake being ours.
        Until(() => !GameRuntimeMP.WitnessMode && PlayerController.Inst != null && PlayerController.Inst.Snake.ID == MyID, 60, "not joined");
        Assert.Same(room, MyRoom);
    }

    [Fact]
    public void VoiceIsRecordedAndReachesTheOthers()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        var other = new OtherPlayer(Server, "Bob", "secret2");
        Run("tap InGameVoiceChatUI.OnClickStartRecord");
        // Waits for the chunk marked end.
        var last = other.Wait<RpcVoiceData>(v => v.end, 60);
        Assert.Equal(MyID, last.id);
        // All chunks' data are joined in arrival order and decompressed as one stream.
        var all = other.Got.OfType<RpcVoiceData>().SelectMany(v => v.data).ToArray();
        // 5 * 22050 * 2 = 220500 bytes: five seconds at 22050 samples a second and 2 bytes a
        // sample, the same sizing as the clip in the next test.
        Assert.Equal(5 * 22050 * 2, QuickLZ.decompress(all).Length);
        // A voice status naming our role must also reach Bob.
        Assert.Contains(other.Got.OfType<RpcVoiceChatStatus>(), s => s.roldID == MyID);
        other.Close();
    }

    [Fact]
    public void VoiceOfAnotherPlaysAndBanMutesIt()
    {
        Match.Bots = 0;   // nobody to run into
        Play();
        var other = new OtherPlayer(Server, "Bob", "secret2");
        // Bob asks to speak for 1 s and waits for the reply before sending.
        other.Send(new CmdWantVoiceChat { durationSec = 1 });
        other.Wait<RpcWantVoiceChat>();
        // One second of silence: 22050 samples at 2 bytes each, 44100 zero bytes.
        var pcm = new byte[22050 * 2];
        // A single chunk with seq 0 and end set, compressed at level 3.
        other.Send(new CmdVoiceChat { id = other.Role, seq = 0, end = true, data = QuickLZ.compress(pcm, 3) });
        var voice = Find<InGameVoiceChatUI>();
        var source = voice.GetComponent<AudioSource>();
        Until(() => source.clip != null && voice.m_PlayGO.activeSelf, 10, "not played");
        // The played clip must hold the 22050 samples sent.
        Assert.Equal(22050, source.clip.samples);
        Assert.Equal("Bob", voice.m_SpokesManName.text);
        Run("tap InGameVoiceChatUI.OnClickBan");
        // Ban must mute the AudioSource.
        Assert.True(source.mute);
        other.Close();
    }

    [Fact]
    public void DebugOverlayInDevelopment()
    {
        Server.Settings.AppVersion = "0.9.0";   // the client is newer than the published version
        Play();
        Assert.True(GameRuntimeMP.IsDevelopment);
        // The P key brings up the overlay; the step lets the press be read.
        Input.PressKey(KeyCode.P);
        HostApp.Step();
        // The overlay text must begin with "RoleID:" and our id, and list beans.
        Until(() => Find<DebugInfoUI>().m_Text.text.StartsWith("RoleID:" + MyID), 5, "no overlay");
        Assert.Contains("Beans:", Find<DebugInfoUI>().m_Text.text);
    }
}
