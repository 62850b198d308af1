// Social side: follows and fans with paging, search, follow and unfollow, leaderboards, a player's
// space, flowers and their senders, grade info and the region label.
using System.Linq;
using GameMessages;
using Host;
using UnityEngine;
using Xunit;

public class LobbySocialTests : LobbyTest
{
    /// <summary>
    /// Picks the one view of that follow type that is currently shown. Held also returns views on
    /// hidden pages, so the activeInHierarchy filter is what narrows the choice, and Single throws
    /// unless exactly one view is shown.
    /// </summary>
    SocialViewUI View(FollowType type) { return Held<SocialViewUI>().Single(v => v.m_FollowType == type && v.gameObject.activeInHierarchy); }

    /// <summary>
    /// Opens the social page and then the tab named after the enum value, so FollowType.SEARCH taps
    /// "SEARCH:UITabButton.OnClicked"; the tap must report "ok".
    /// </summary>
    void OpenSocial(FollowType tab)
    {
        GoTo("SocialPage");
        Assert.Equal("ok", Run("tap " + tab + ":UITabButton.OnClicked"));
    }

    [Fact]
    public void FansArePagedFiveAtATime()
    {
        EnterLobby();
        uint me = LocalPlayerDatabase.LoginInfo.roleID;
        // Seven fans with roles 20001 to 20007, each stored as (fan, me), so every one of them
        // follows the local player.
        for (uint i = 1; i <= 7; i++)
            lock (Server.Store) Server.Store.Follows.Add((AddPlayer("Fan" + i, 20000 + i).Role, me));
        // A single page of follows shows its rows on the first open.
        lock (Server.Store) Server.Store.Follows.Add((me, 20001));
        GoTo("SocialPage");
        // The follow list opens first and must show its one row (Fan1) before the fans tab is
        // tapped.
        Until(() => Column(View(FollowType.FOLLOW).m_Content, "Name").SequenceEqual(new[] { "Fan1" }));
        Run("tap FANS:UITabButton.OnClicked");
        var fans = View(FollowType.FANS);
        Until(() => Column(fans.m_Content, "Name").Length == 5);
        // The fan with the highest role and the last one added, Fan7, comes first; the first page
        // stops after five rows, at Fan3.
        Assert.Equal(new[] { "Fan7", "Fan6", "Fan5", "Fan4", "Fan3" }, Column(fans.m_Content, "Name"));
        Assert.Equal(string.Format(Localization.FansNumFormat, 7), Find<SocialUI>().m_Fans.text);
        // Seven fans at five a page make two pages, so the selector reads "1/2".
        Assert.Equal("1/2", fans.m_PageSelector.m_CurPageText.text);
        Run("tap Pager:UIPageSelector.NextPage");
        // The second page holds the two fans left over, in the same descending order.
        Until(() => Column(fans.m_Content, "Name").SequenceEqual(new[] { "Fan2", "Fan1" }));
        // Tapping next again on the last page keeps the selector at "2/2".
        Run("tap Pager:UIPageSelector.NextPage");
        Assert.Equal("2/2", fans.m_PageSelector.m_CurPageText.text);
    }

    /// <summary>
    /// Searches with a partial name, "Ali", expects Alice to be the only match, follows her from
    /// her row and waits for the success tip.
    /// </summary>
    void SearchAndFollowAlice()
    {
        OpenSocial(FollowType.SEARCH);
        Run("type SocialViewUI.m_SearchAccountName Ali");
        Run("tap SocialViewUI.OnClickSearch");
        Until(() => Column(View(FollowType.SEARCH).m_Content, "Name").SequenceEqual(new[] { "Alice" }));
        Run("tap Alice:FollowStateItem.OnFollowClicked");
        WaitTip(string.Format(Localization.TipsFollowSuccess, "Alice"));
    }

    [Fact]
    public void SearchFindsAPlayerToFollowAsAFriendAndUnfollow()
    {
        EnterLobby();
        // Alice already follows the local player, so once the search follows her back the pair is
        // mutual, and the row below shows the friend flag.
        lock (Server.Store) Server.Store.Follows.Add((Named("Alice").Role, Me.Role));
        SearchAndFollowAlice();
        // Pairs are stored as (follower, followed), so this entry means the local player now
        // follows Alice.
        Assert.Contains((Me.Role, Named("Alice").Role), Server.Store.Follows);
        Run("tap FOLLOW:UITabButton.OnClicked");
        var follows = View(FollowType.FOLLOW);
        Until(() => Column(follows.m_Content, "Name").Length == 1);
        var row = follows.m_Content.GetComponentInChildren<SocialItem>();
        Assert.True(row.m_FollowStatus.m_FollowedStatus.activeSelf);
        Assert.True(row.m_FriendFlag.activeSelf);
        // The region label fills in after the row itself appears, so the test waits for it instead
        // of reading it at once.
        Until(() => row.m_Region.text != "");

        // Cancelling asks first through a message box; the server pair is removed and followNum
        // drops to 0 only after the confirm.
        Run("tap FollowStateItem.OnCancelFollowClicked");
        Assert.Equal(string.Format(Localization.MsgBoxCancelFollow, "Alice"), Box);
        Run("tap UIMessageBox.OnConfirm");
        WaitTip(string.Format(Localization.TipsFollowCancel, "Alice"));
        Assert.DoesNotContain((Me.Role, Named("Alice").Role), Server.Store.Follows);
        Assert.Equal(0, LocalPlayerDatabase.PlayerInfo.followNum);
        Until(() => Column(follows.m_Content, "Name").Length == 0);
    }

    /// <summary>
    /// Reads the rank text of each row in list order, for boards whose rank column is set by
    /// UIRankText.
    /// </summary>
    static string[] Ranks(RankViewUI view) { return view.m_Content.GetComponentsInChildren<UIRankText>().Select(r => r.m_Rank).ToArray(); }

    [Fact]
    public void LeaderboardsListTheRanksAndThePlayersOwnRow()
    {
        EnterLobby();
        GoTo("RanksPage");
        // The champions board loads on its own when the ranks page opens, with no tab tapped.
        var champions = Held<RankViewUI>().Single(v => v.m_RankType == RankType.CHAMPING_DAY_RANK);
        Until(() => Column(champions.m_Content, "Name").Length == 2);
        Assert.Equal(new[] { "Alice", "Bob" }, Column(champions.m_Content, "Name"));
        Assert.Equal(new[] { "3", "1" }, Column(champions.m_Content, "Param1"));
        // The local player is on neither board, so their own row shows the not-in-rank text and
        // the not-in-rank object for Param1.
        Assert.Equal(Localization.NotInRank, champions.m_SelfItem.m_Rank.m_Rank);
        Assert.True(champions.m_SelfNotInRankParam1.activeSelf);

        // The kill board is a sub-tab, so the KILL tab has to open before KILL_ALL_RANK can be
        // tapped.
        Run("tap KILL:UITabButton.OnClicked");
        Run("tap KILL_ALL_RANK:UITabButton.OnClicked");
        var kills = Held<RankViewUI>().Single(v => v.m_RankType == RankType.KILL_ALL_RANK);
        Until(() => Column(kills.m_Content, "Name").Length == 3);
        Assert.Equal(new[] { "Bob", "Alice", "Carol" }, Column(kills.m_Content, "Name"));
        Assert.Equal(new[] { "1", "2", "3" }, Ranks(kills));
    }

    [Fact]
    public void LeaderboardsPullTheNextRowsUntilAShortPage()
    {
        // Twelve extra players with 101 to 112 kills, plus Alice, Bob and Carol, give 15 rows in
        // all.
        for (uint i = 1; i <= 12; i++)
            AddPlayer("Killer" + i, 20000 + i).Kills = 100 + (int)i;
        EnterLobby();
        GoTo("RanksPage");
        Run("tap KILL:UITabButton.OnClicked");
        Run("tap KILL_ALL_RANK:UITabButton.OnClicked");
        var kills = Held<RankViewUI>().Single(v => v.m_RankType == RankType.KILL_ALL_RANK);
        // Fifteen rows are reached only if the board keeps fetching further rows until a fetch
        // comes back short.
        Until(() => Column(kills.m_Content, "Name").Length == 15);
        // Waits until no request is queued or in flight, so a late fetch cannot add rows after the
        // ranks are read.
        Idle();
        Assert.Equal(Enumerable.Range(1, 15).Select(i => i.ToString()), Ranks(kills));
        Assert.Equal("Killer12", Column(kills.m_Content, "Name")[0]);
    }

    /// <summary>Opens Alice's space from her row on the champions board.</summary>
    MySpaceUI AliceSpace()
    {
        EnterLobby();
        GoTo("RanksPage");
        var champions = Held<RankViewUI>().Single(v => v.m_RankType == RankType.CHAMPING_DAY_RANK);
        Until(() => Column(champions.m_Content, "Name").Length == 2);
        // Alice is the first row on the champions board. Tap calls this exact button, since
        // several buttons share the same name.
        Tap(champions.m_Content.GetComponentsInChildren<PlayerSpaceButton>()[0], "OnButtonClicked");
        Until(() => Page == "OtherSpacePage");
        // One more frame lets the space page fill before it is returned.
        HostApp.Step();
        return Find<MySpaceUI>();
    }

    [Fact]
    public void APlayersSpaceShowsTheirInfo()
    {
        var space = AliceSpace();
        Assert.Equal(string.Format(Localization.PlayerSpaceFormat, "Alice"), space.m_Title.text);
        Assert.Equal(string.Format(Localization.ScoreFormat, 320), space.m_HistoryScore.text);
        Assert.Equal(string.Format(Localization.FlowerNumFormat, 2), space.m_Flowers.text);
        Assert.Equal("Alice", space.m_PlayerInfoUI.m_AccountName.text);
        Assert.Equal(Localization.Female, space.m_PlayerInfoUI.m_SexText.text);
        Assert.Equal("GradeSilver", space.m_PlayerInfoUI.m_Grade.m_GradeIcon.sprite.name);
        // The local player does not follow Alice yet, so the space shows the to-follow state.
        Assert.True(space.m_FollowStatus.m_ToFollowStatus.activeSelf);
        Assert.Equal(0, space.m_WatchAndJoin.State);
    }

    [Fact]
    public void MyOwnSpaceShowsMyRegion()
    {
        EnterLobby();
        GoTo("MySpacePage");
        var info = Find<MySpaceUI>().m_PlayerInfoUI;
        // The region text arrives asynchronously; it stays empty until then.
        Until(() => info.m_RegionText.text != "");
        Assert.Equal("China Beijing", info.m_RegionText.text);
        // On one's own space the follow control is hidden.
        Assert.False(Find<MySpaceUI>().m_FollowStatus.gameObject.activeSelf);
    }

    [Fact]
    public void AFlowerIsSentAfterConfirmingItsCost()
    {
        var space = AliceSpace();
        Run("tap FlowerButton.OnClicked");
        Assert.Equal("FlowerConfirm", Popup);
        // The confirm box shows the cost of a flower, 10.
        Assert.Equal(string.Format(Localization.FlowerConfirmFormat, 10), Find<FlowerConfirmUI>().m_Text.text);
        Run("tap FlowerConfirmUI.OnConfirmedClicked");
        WaitTip(string.Format(Localization.TipsFlowerSent, "Alice"));
        Assert.Equal(1, Named("Alice").FlowersFrom[Me.Role]);
        // The test expects 1000 starting gold minus the cost of 10, giving 990 on the server, and
        // the same value in the client's copy.
        Assert.Equal(990, Me.Gold);
        // Alice's count goes from the 2 shown on her space to 3.
        Until(() => space.m_Flowers.text == string.Format(Localization.FlowerNumFormat, 3));
        Assert.Equal(990, LocalPlayerDatabase.PlayerInfo.gold);
    }

    [Fact]
    public void RememberedFlowersGoAtOnceAndCoinsAreChecked()
    {
        var space = AliceSpace();
        Run("tap FlowerButton.OnClicked");
        // Ticking "remember" before confirming makes later taps send a flower without the confirm
        // popup.
        Run("tap m_RememberToggle:Toggle.set_isOn True");
        Run("tap FlowerConfirmUI.OnConfirmedClicked");
        Until(() => Named("Alice").FlowersFrom.ContainsKey(Me.Role));
        Run("tap FlowerButton.OnClicked");
        Assert.Null(Popup);
        // The last Text under the button is the "-10" cost shown for a send made without the
        // popup.
        Assert.Equal("-10", space.m_FlowerButton.GetComponentsInChildren<UnityEngine.UI.Text>().Last().text);
        Until(() => Named("Alice").FlowersFrom[Me.Role] == 2);
        Idle();
        // Only the client's gold is lowered below the cost of 10, so the refusal comes from a
        // check in the client; the unchanged count of 2 after Idle shows no send went out.
        LocalPlayerDatabase.PlayerInfo.gold = 5;
        Run("tap FlowerButton.OnClicked");
        Assert.Equal(string.Format(Localization.TipsNoEnoughMoney, Localization.Coin), Tips.Last());
        Idle();
        Assert.Equal(2, Named("Alice").FlowersFrom[Me.Role]);
    }

    [Fact]
    public void FlowerSendersArePagedAndOpenTheirDetails()
    {
        // Nine givers: Giver9 sends 5 and each of the others sends 1, which adds 13 flowers.
        for (uint i = 1; i <= 9; i++)
            Named("Alice").FlowersFrom[AddPlayer("Giver" + i, 20000 + i).Role] = i == 9 ? 5 : 1;
        AliceSpace();
        Run("tap MySpaceUI.OnClickFlowerRank");
        var rank = Find<FlowerRankUI>();
        // The first page has eight sender rows; with two on the next page that makes ten senders,
        // the nine givers plus one earlier sender, Bob.
        Until(() => rank.m_Content.childCount == 8);
        Assert.Equal(new[] { "Giver9", "Bob" }, rank.m_Content.GetComponentsInChildren<FlowerRankItem>().Take(2).Select(r => r.m_AccountName.text));
        // The total is 13 from the givers plus Alice's 2 earlier flowers, which makes 15.
        Assert.Equal(string.Format(Localization.FlowerReceiveNumFormat, 15), rank.m_TotalNum.text);
        Run("tap Pager:UIPageSelector.NextPage");
        Until(() => rank.m_Content.childCount == 2 && rank.m_Content.GetComponentInChildren<FlowerRankItem>().m_AccountName.text == "Giver7");
        Run("tap FlowerRankItem.ShowPlayerDetail");
        Assert.Equal("PlayerDetail", Popup);
        Assert.Equal("Giver8", Find<PlayerDetailUI>().m_PlayerInfo.m_AccountName.text);
    }

    [Fact]
    public void GradeInfoShowsTheRankAndTheNextOne()
    {
        EnterLobby();
        GoTo("MySpacePage");
        Run("tap MySpaceUI.OnClickGradeInfo");
        var info = Find<GradeInfoUI>();
        // A new guest starts at grade 1, and the panel opens on the current rank.
        Assert.Equal(LocalResources.GradeTable.Get(1).Name, info.m_GradeName.text);
        Assert.Equal(Localization.CurrentRankFormat, info.m_GradeTitle.text);
        // Switching to the next rank changes both the title and the grade name shown.
        Run("tap GradeInfoUI.ChangeToNextRank");
        Assert.Equal(Localization.NextRankFormat, info.m_GradeTitle.text);
        Assert.NotEqual(LocalResources.GradeTable.Get(1).Name, info.m_GradeName.text);
    }

    [Fact]
    public void TheTopRankHasNoNextRankToShow()
    {
        // Grade 16 is set on Alice under the store lock, before her space is opened.
        lock (Server.Store) Named("Alice").Grade = 16;
        AliceSpace();
        Run("tap MySpaceUI.OnClickGradeInfo");
        var info = Find<GradeInfoUI>();
        Assert.Equal(LocalResources.GradeTable.Get(16).Name, info.m_GradeName.text);
        // At grade 16 the next-rank button is hidden.
        Assert.False(info.m_NextButton.activeSelf);
    }
}
