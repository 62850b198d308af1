// The single-player tutorial as a user plays it: the scene the guide table names, built by the host,
// run by its machines frame by frame, steered by touches on the in-game overlay.
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : LobbyTest
{
    // The overlay on the 720x1280 screen: the boost button sits bottom right, steering is anywhere else.
    const float BoostX = 570, BoostY = 150, MidX = 360, MidY = 700;

    /// <summary>
    /// The scene's state machine, whose Play and Dead states the tests wait on.
    /// </summary>
    static PlayMakerFSM SceneFsm { get { return InGameScene.Inst.GetComponent<PlayMakerFSM>(); } }
    static PlayMakerFSM GuideFsm { get { return GameObject.Find("Guide").GetComponent<PlayMakerFSM>(); } }
    static SlitherSP Player { get { return PlayerController.Inst.GetComponent<SlitherSP>(); } }
    static Vector2 Head { get { return PlayerController.Inst.Body.m_Head.position; } }
    /// <summary>
    /// Computer snakes: each live SlitherSP without a PlayerController.
    /// </summary>
    static SlitherSP[] Computers { get { return Object.FindObjectsOfType<SlitherSP>().Where(s => s.GetComponent<PlayerController>() == null && !s.Body.Dying).ToArray(); } }
    /// <summary>
    /// The tip dialog's text, or null while it is hidden, so a test can check that no tip shows.
    /// </summary>
    static string Tip { get { var d = UILobby.Current.m_TipsDialog; return d.gameObject.activeSelf ? d.m_Text.text : null; } }

    /// <summary>A first run: guest login, then the tutorial the loading scene picks, until the player lives.</summary>
    void Tutorial()
    {
        StartTo("Guide2");
        Until(() => SceneFsm.ActiveStateName == "Play" && PlayerController.Inst != null, 10, "no player");
    }

    /// <summary>Clears the computer snakes away but the first keep, so that only the case under test meets the player.</summary>
    static SlitherSP Alone(int keep = 0)
    {
        // DestroyImmediate removes them at once, so the Computers query just after no longer sees
        // them; with keep 0 it returns null.
        foreach (var s in Computers.Skip(keep))
            Object.DestroyImmediate(s.gameObject);
        return Computers.FirstOrDefault();
    }

    [Fact]
    public void FirstRunOpensTheTutorialWithPlayerComputersAndBeans()
    {
        // A start whose spawn point, picked before the computer snakes were seen, lay on one of them.
        Random.InitState(52);
        Tutorial();
        // Eight computer snakes, 400 or more beans and the border at (R, R, 0) for the tutorial
        // radius R.
        Assert.Equal(8, Computers.Length);
        Assert.True(BeanManager.Inst.beanCount >= 400);
        Assert.Equal(new Vector3(Scenes.TutorialRadius, Scenes.TutorialRadius, 0), InGameSceneSP.Inst.m_Border.position);
        Until(() => Tip == "This is you", 3);
        // The first start must log in as a guest.
        Assert.Equal(GameMessages.PlatformID.Tourist, LocalPlayerDatabase.HistoryAccounts[0].pfID);
        // The spawn keeps clear of the computer snakes: no death before the first input.
        HostApp.Wait(2.5f);
        // On failure the killer tip says what killed the player.
        Assert.False(PlayerController.Inst.Body.Dying, Find<InGameReSpawnUI>().m_KillerTips.text);
    }

    [Fact]
    public void SwipeSteersTheHead()
    {
        Tutorial();
        // A 300-pixel drag to the right from the middle must turn both the target and the head
        // toward +x within 2 s.
        Run("touch down " + MidX + " " + MidY);
        Run("touch drag " + (MidX + 300) + " " + MidY);
        HostApp.Wait(2);
        Assert.True(PlayerController.Inst.GetTargetDirection().x > 0.95f);
        Assert.True(PlayerController.Inst.Body.m_Head.up.x > 0.9f, "head " + PlayerController.Inst.Body.m_Head.up);
        Run("touch up " + (MidX + 300) + " " + MidY);
    }

    [Fact]
    public void BoostDrainsScoreAndDropsBeansFromTheTail()
    {
        Tutorial();
        Alone();
        // A bean of 3 one unit ahead must lift the score above 300 before boosting.
        InGameSceneSP.Inst.GenerateBean(Head + (Vector2)PlayerController.Inst.Body.m_Head.up, 3);
        Until(() => Player.Score > 300, 3);
        // Holding the boost spot must raise the speed above 4.5 and lower the score.
        Run("touch down " + BoostX + " " + BoostY);
        HostApp.Wait(1.5f);
        Assert.True(PlayerController.Inst.Body.Accelarating);
        Assert.True(PlayerController.Inst.Body.ServerSpeed.magnitude > 4.5f);
        float score = Player.Score;
        HostApp.Wait(0.5f);
        Assert.True(Player.Score < score);
        // Beans near the tail's last point with circlingRadius 0 are the ones boost drops.
        var dropped = BeanManager.Inst.FindOverlapBeans(Player.Points[Player.Points.Count - 1], Vector2.up, 3f, -1);
        Assert.Contains(dropped, b => b.circlingRadius == 0);
        Run("touch up " + BoostX + " " + BoostY);
        // After release the speed must fall below 2.1.
        HostApp.Wait(1.5f);
        Assert.False(PlayerController.Inst.Body.Accelarating);
        Assert.True(PlayerController.Inst.Body.ServerSpeed.magnitude < 2.1f);
    }

    [Fact]
    public void HittingTheBorderKillsAndTellsWhy()
    {
        Tutorial();
        Alone();
        // Placed 1.5 inside the right border at x = 2R, heading into it.
        Player.Initialize(new Vector2(2 * Scenes.TutorialRadius - 1.5f, Scenes.TutorialRadius), Vector2.right);
        Until(() => PlayerController.Inst.Body.Dying, 2);
        Until(() => SceneFsm.ActiveStateName == "Dead", 1);
        Assert.Equal(Localization.HitBoundTip, Find<InGameReSpawnUI>().m_KillerTips.text);
        // The minimap's dead marker must show.
        Assert.True(GameObject.Find("InGameCanvas/MiniMap/Dead").activeSelf);
    }

    [Fact]
    public void RunningIntoABodyKillsAndLeavesBeansAlongIt()
    {
        Tutorial();
        var ai = Alone(1);
        Player.Initialize(new Vector2(40, 20), Vector2.up);
        // The ai is put 3 to the right of and 1.5 ahead of the player, heading right, so the
        // player heading up meets it.
        ai.Initialize(new Vector2(43, 21.5f), Vector2.right);
        Until(() => PlayerController.Inst.Body.Dying, 2);
        Assert.False(ai.Body.Dying);
        // The ai survives and is credited one kill, and the tip names it.
        Assert.Equal(1, ai.KillCount);
        Assert.Equal(string.Format(Localization.HitSomeOneTip, ai.Name), Find<InGameReSpawnUI>().m_KillerTips.text);
        float value;
        int dropped = Enumerable.Range(1, 5000).Count(id => InGameSceneSP.Inst.GetBeanFromeSlitherValue((uint)id, out value));
        // Dropped beans count as (int)(radius * points * ratio): radius 0.5, 40 points and ratio
        // 0.5 give 10.
        Assert.Equal((int)(Player.Radius * Player.Points.Count * InGameSceneSP.Inst.m_DieScoreCountRatio), dropped);
    }

    [Fact]
    public void HeadOnTheThinnerDiesAndTheKillIsCounted()
    {
        Tutorial();
        var ai = Alone(1);
        Player.Initialize(new Vector2(40, 20), Vector2.up);
        // A bean of 5 just ahead makes the player wider than the ai before the head-on.
        InGameSceneSP.Inst.GenerateBean(new Vector2(40, 20.8f), 5);
        HostApp.Wait(0.3f);
        Assert.True(Player.Radius > ai.Radius);
        // The ai is put 1.4 ahead of the head, facing back at it.
        ai.Initialize(Head + Vector2.up * 1.4f, -Vector2.up);
        Until(() => ai.Body.Dying, 2);
        HostApp.Wait(0.5f);
        Assert.False(PlayerController.Inst.Body.Dying);
        // Both kill counters must read 1.
        Assert.Equal(string.Format(Localization.TotalKill, 1), GameObject.Find("InGameCanvas/Kills/Total").GetComponent<Text>().text);
        Assert.Equal(string.Format(Localization.ContinuousKill, 1), GameObject.Find("InGameCanvas/Kills/Continuous").GetComponent<Text>().text);
    }

    [Fact]
    public void DeathPanelCountsDownAndRespawns()
    {
        Tutorial();
        Alone();
        var first = PlayerController.Inst;
        // The same border death as above.
        Player.Initialize(new Vector2(2 * Scenes.TutorialRadius - 1.5f, Scenes.TutorialRadius), Vector2.right);
        Until(() => first.Body.Dying, 2);
        HostApp.Wait(1);
        Assert.True(GameObject.Find("InGameCanvas/ReSpawn/Panel").activeSelf);
        // The respawn button counts down in its text.
        Assert.StartsWith("Play again (", GameObject.Find("InGameCanvas/ReSpawn/Panel/ReSpawnButton/Text").GetComponent<Text>().text);
        // A new controller must replace the first within 6 s, with the scene back in Play.
        Until(() => PlayerController.Inst != null && PlayerController.Inst != first && !PlayerController.Inst.Body.Dying, 6);
        Assert.Equal("Play", SceneFsm.ActiveStateName);
        HostApp.Wait(0.2f);
        // Find gives null once the panel is gone or hidden.
        Assert.Null(GameObject.Find("InGameCanvas/ReSpawn/Panel"));
    }

    [Fact]
    public void ComputerSnakesWanderZigzagAndTurnAwayFromTheBorder()
    {
        Tutorial();
        var ai = Computers[0];
        // An ai 2 from the right border heading into it must enter Turn and survive.
        ai.Initialize(new Vector2(2 * Scenes.TutorialRadius - 2, Scenes.TutorialRadius), Vector2.right);
        var fsm = ai.GetComponent<PlayMakerFSM>();
        Until(() => fsm.ActiveStateName == "Turn", 1);
        HostApp.Wait(2);
        Assert.False(ai.Body.Dying);
        // Some computer must enter Zigzag within 8 s.
        Until(() => Computers.Any(c => c.GetComponent<PlayMakerFSM>().ActiveStateName == "Zigzag"), 8);
    }

    [Fact]
    public void CameraFollowsTheHeadAndZoomsOutAsItGrows()
    {
        Tutorial();
        Alone();
        var cam = Camera.main;
        HostApp.Wait(1.5f);
        // Head becomes a Vector3 with z 0, so the camera must sit exactly on the head with z 0.
        Assert.Equal((Vector3)Head, cam.transform.position);
        float aspect = 720f / 1280f;
        // Worked example: a view width of 8 from the curve over the 0.5625 aspect gives a size
        // near 14.22, which must match within 0.3.
        Assert.InRange(cam.orthographicSize - InGameSceneSP.Inst.m_WidthToView.Evaluate(Player.Radius) / aspect, -0.3f, 0.3f);
        InGameSceneSP.Inst.GenerateBean(Head + (Vector2)PlayerController.Inst.Body.m_Head.up, 50);
        HostApp.Wait(1.5f);
        Assert.InRange(cam.orthographicSize - InGameSceneSP.Inst.m_WidthToView.Evaluate(Player.Radius) / aspect, -0.3f, 0.3f);
        // After the bean of 50 the view must pass 8 / 0.5625 + 1, about 15.22.
        Assert.True(cam.orthographicSize > 8 / aspect + 1);
    }

    [Fact]
    public void NameTagsFollowSnakesAndTheOwnTagFades()
    {
        Tutorial();
        var ai = Computers[0];
        Vector2 up = PlayerController.Inst.Body.m_Head.up;
        // (up.y, -up.x) is the heading turned clockwise, so the ai starts 4 units to the player's
        // right, facing the same way.
        ai.Initialize(Head + new Vector2(up.y, -up.x) * 4, up);
        HostApp.Wait(0.5f);
        var tags = Object.FindObjectsOfType<InGameNameItem>().Where(t => t.gameObject.activeInHierarchy).ToArray();
        var tag = tags.Single(t => t.GetName() == ai.Name);
        var rect = tag.transform.parent.GetComponent<RectTransform>().rect;
        // Maps the ai head's viewport x into the x range of the tag's parent rect.
        System.Func<float> headX = () => rect.xMin + Camera.main.WorldToViewportPoint(ai.Body.m_Head.position).x * rect.width;
        // The tag is placed once a frame, before or after the head, the camera and its zoom make that frame's move.
        float before = headX();
        HostApp.Step();
        float after = headX();
        // The tag must lie within 1 of either placement.
        Assert.InRange(tag.GetComponent<RectTransform>().anchoredPosition.x, Mathf.Min(before, after) - 1, Mathf.Max(before, after) + 1);
        Assert.Equal(1, tag.GetComponent<CanvasGroup>().alpha);
        HostApp.Wait(4.5f);
        // The player's own tag must have faded to 0 after 4.5 s.
        Assert.Contains(tags, t => t.GetName() == Player.Name && t.GetComponent<CanvasGroup>().alpha == 0);
    }

    [Fact]
    public void MiniMapShowsThePlayerAndTheOthers()
    {
        Tutorial();
        HostApp.Wait(1.5f);
        var map = Find<InGameMiniMap>();
        var size = map.GetComponent<RectTransform>().sizeDelta;
        // The head over the diameter 2R gives 0 to 1 across the arena.
        var normal = Head / (2 * Scenes.TutorialRadius);
        var dot = map.m_MiniPlayer.transform.localPosition;
        // The dot sits at normal times size from the left and from the top: 200 by 200 with normal
        // (0.25, 0.75) gives (50, -50).
        Assert.InRange(dot.x - normal.x * size.x, -1, 1);
        Assert.InRange(dot.y + (1 - normal.y) * size.y, -1, 1);
        int others = map.GetComponentsInChildren<Image>().Count(i => i.name.StartsWith("Other(Clone)"));
        // One "Other(Clone)" image per slither but the player.
        Assert.Equal(InGameScene.Inst.Slithers.Count - 1, others);
    }

    [Fact]
    public void RankListShowsTheTopScoresWithThePlayerInGreen()
    {
        Tutorial();
        HostApp.Wait(1.5f);
        // Rank rows under "Rank" with a score, one per slither.
        var rows = Object.FindObjectsOfType<InGameRankItem>().Where(r => r.transform.parent.name == "Rank" && r.m_Score.text != "").ToArray();
        Assert.Equal(InGameScene.Inst.Slithers.Count, rows.Length);
        var scores = rows.Select(r => int.Parse(r.m_Score.text)).ToArray();
        // Scores must descend, with exactly one green row.
        Assert.Equal(scores.OrderByDescending(s => s), scores);
        Assert.Single(rows, r => r.m_Score.color == Color.green);
    }

    [Fact]
    public void CountdownTurnsRedAndTheEndScreenRewardsThenGoesToTheLobby()
    {
        Tutorial();
        var countdown = GameObject.Find("InGameCanvas/Countdown").GetComponent<Text>();
        Assert.Matches(@"^0[23]:\d\d$", countdown.text);
        // The limit is cut by the remaining time less 3, so about 3 s remain: 170 left cuts it by
        // 167.
        InGameSceneSP.Inst.m_TimeLimit -= InGameScene.Inst.RemainingTime - 3;
        Until(() => countdown.text == "00:01" || countdown.text == "00:02", 2);
        // The text is red already or turns red within 1 s.
        Assert.True(countdown.color == Color.red || HostApp.WaitUntil(() => countdown.color == Color.red, 1));
        Until(() => InGameScene.Inst.GameOver, 4);
        HostApp.Step();
        // No tip shows at game over.
        Assert.Null(Tip);
        var over = Find<InGameOverGuideUI>();
        Assert.Equal("Eat and Grow", over.m_GuideName.text);
        Until(() => over.m_ContinueButton.gameObject.activeSelf, 2);
        Run("tap InGameOverGuideUI.OnContinueClicked");
        Assert.True(over.m_Reward.activeSelf);
        // Rewards of 200 coins and 10 diamonds, and the storage flag guide_grow set to "1".
        Assert.Equal("x200", over.m_RewardParams.m_CoinNum.text);
        Assert.Equal("x10", over.m_RewardParams.m_DiamondNum.text);
        Assert.Equal("1", Me.Storage["guide_grow"]);
        Until(() => over.m_ContinueButton.gameObject.activeSelf, 2);
        Run("tap InGameOverGuideUI.OnContinueClicked");
        Until(() => ActiveScene == "Lobby", 5);
    }

    [Fact]
    public void GuideStepsTeachEatingAndTheBoostThenComplete()
    {
        Tutorial();
        // The guide must reach Eat, then Boost.
        Until(() => GuideFsm.ActiveStateName == "Eat", 6);
        Assert.Equal("Eat the beans ahead to grow", Tip);
        Until(() => GuideFsm.ActiveStateName == "Boost", 15);
        Assert.Equal("Hold this button to speed up", Tip);
        Run("touch down " + BoostX + " " + BoostY);
        // One tap on the boost button must finish the guide.
        Run("touch up " + BoostX + " " + BoostY);
        Until(() => InGameScene.Inst.GameOver, 3);
        Assert.True(LocalPlayerDatabase.IsGuideComplete(2));
    }

    [Fact]
    public void BasicControlsTeachSwipeThenJoystickAndRestoreTheLayout()
    {
        EnterLobby();
        // The typed name must become the tutorial snake's name.
        Run("type GameLobbyUI.m_NameField Tester");
        Assert.Equal("ok", Run("tap GameLobbyUI.OnGuideButtonClicked 1"));
        Assert.Equal(string.Format(Localization.TipsEnterGuide, LocalResources.GuideTable.Get(1).Name), Tips.Last());
        Until(() => ActiveScene == "Guide1" && GuideFsm.ActiveStateName == "Steer", 10);
        Assert.Equal("Tester", Player.Name);
        Assert.Equal("Swipe anywhere to steer your snake", Tip);
        Run("touch down " + MidX + " " + MidY);
        // A tap moves from Steer to Joystick, switching input to the joystick and the swipe config
        // to index 1.
        Run("touch up " + MidX + " " + MidY);
        Assert.Equal("Joystick", GuideFsm.ActiveStateName);
        Assert.Equal(SwiperInputType.Joysitk, GameSettings.Inst.SwiperType);
        Assert.Equal(1, Find<SwipeController>().m_CurrentConfigIndex);
        Run("touch down " + MidX + " " + MidY);
        Run("touch drag " + MidX + " " + (MidY + 300));
        Assert.True(PlayerController.Inst.GetTargetDirection().y > 0.9f);   // up, from the anchor the old heading set
        Run("touch up " + MidX + " " + (MidY + 300));
        Until(() => InGameScene.Inst.GameOver, 3);
        // Game over must restore swipe input and mark guide 1 done.
        Assert.Equal(SwiperInputType.Swiper, GameSettings.Inst.SwiperType);
        Assert.True(LocalPlayerDatabase.IsGuideComplete(1));
    }
}
