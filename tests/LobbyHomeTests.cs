// The lobby's home and its other pages: entry dialogs, timers, nickname,
// photos, sharing, exchange codes, feedback, notice contacts, banners, settings, and the HTTP error box.
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyHomeTests : LobbyTest
{
    [Fact]
    public void EnteringShowsTheTopOneBannerAndTheNotice()
    {
        EnterLobby(false);
        Until(() => Popup == "Notice");
        HostApp.Step();
        Assert.Equal(Server.Settings.Notice, Text("Notice/Content"));
        // The banner shows the top player's name and length, formatted with TodayTopLen.
        Assert.Equal(string.Format(Localization.TodayTopLen, "Alice", 320), Find<GameLobbyUI>().m_TopOneInfo.text);
        // An empty nickname field is filled with a name drawn from the random name table.
        Assert.Contains(LocalResources.RandomNameTable, n => n.Name == Find<GameLobbyUI>().m_NameField.text);
        Assert.Equal(GameMessages.PlatformID.Tourist, LocalPlayerDatabase.LoginPlatformID);
        Assert.Equal("BGMLobby", Find<BGMCtrl>().m_BGM.clip.name);
    }

    [Fact]
    public void ASeasonSummaryComesBeforeTheNotice()
    {
        Server.Settings.SeasonSummary = true;
        EnterLobby(false);
        Until(() => Popup == "GradeSummary");
        HostApp.Step();
        Assert.Equal(string.Format(Localization.CountFormat, 10), Find<GradeSummaryUI>().m_DimandNum.text);
        Run("tap GradeSummaryUI.OpenGradeRankRule");
        Assert.Equal("GradeInfo", Popup);
        Run("tap UIPopup.GoBack");
        Run("tap UIPopup.GoBack");
        Until(() => Popup == "Notice");
    }

    [Fact]
    public void APlayerStillInAGameIsOfferedToRejoinIt()
    {
        StartTo("Loading");
        Until(() => LocalPlayerDatabase.LoginInfo != null, 30);
        // Flagging the player as in a game once login info exists, but before the lobby loads,
        // makes the lobby offer to rejoin it.
        Me.InGame = true;
        LocalPlayerDatabase.SetGuide(1);
        Until(() => ActiveScene == "Lobby" && Box != null, 30);
        Assert.Equal(Localization.MsgBoxOtherInGame, Box);
        // Declining the rejoin lets the usual entry dialogs go on, starting with the notice.
        Run("tap UIMessageBox.OnCancel");
        Until(() => Popup == "Notice");
    }

    [Fact]
    public void ComingBackToTheLobbyRefreshesThePlayer()
    {
        EnterLobby();
        Me.Gold = 4321;
        // The lobby scene reloads directly, without going through Loading, so only the lobby's own
        // refresh can pick up the new gold.
        SceneManager.LoadScene("Lobby");
        Until(() => LocalPlayerDatabase.PlayerInfo.gold == 4321);
        Assert.Null(Popup);
    }

    [Fact]
    public void TheLobbySendsAHeartbeatEveryThirtySeconds()
    {
        EnterLobby();
        HostApp.Wait(31);
        Assert.Contains(30030, Calls);
    }

    [Fact]
    public void ANewDayRefreshesPlayerStoreAndRanks()
    {
        EnterLobby();
        Idle();
        // The earlier calls are cleared under the lock that guards the Calls list, so only the
        // calls caused by the day change are counted.
        lock (Calls) Calls.Clear();
        // A server day-end time 10 seconds in the past counts as a new day. The six-second wait
        // lets the lobby notice it and refresh.
        LocalPlayerDatabase.PlayerInfo.serverOverDayTimeStamp = UtcTimeStamp.Now - 10;
        HostApp.Wait(6);
        Idle();
        // The heartbeat (30030) and the module status (30031) come on their own timers, whatever the day.
        Assert.Equal(new[] { 30002, 30004, 30012, 30046 }, Calls.Where(c => c != 30030 && c != 30031).Distinct().OrderBy(c => c));
    }

    [Fact]
    public void ARandomNicknameIsKeptForNextTime()
    {
        EnterLobby();
        // The field first gets a name of its own, which RandomName must replace.
        Assert.Equal("ok", Run("type GameLobbyUI.m_NameField x"));
        Run("tap GameLobbyUI.RandomName");
        string name = Find<GameLobbyUI>().m_NameField.text;
        Assert.Contains(LocalResources.RandomNameTable, n => n.Name == name);
        // The chosen name is saved under LastNickName, which is what the next visit reads.
        Assert.Equal(name, PlayerPrefs.GetString("LastNickName"));
        // With the store page open, the home's field and the other pages are out of a finger's reach.
        GoTo("StorePage");
        // While another page covers the home, the input tool reports that the field is inactive,
        // and the typed text never reaches it.
        Assert.Equal("no active GameLobbyUI.m_NameField", Run("type GameLobbyUI.m_NameField Ghost"));
        Assert.Equal("no active MyPhotoUI", Run("tap MyPhotoUI.OnAddPhotoClicked"));
        Assert.Equal(name, Find<GameLobbyUI>().m_NameField.text);
    }

    void UploadPhoto()
    {
        // A solid red 64×48 image is written as a PNG to the path that the image picker returns,
        // so adding a photo picks up this file.
        var tex = new Texture2D(64, 48);
        tex.SetPixels(Enumerable.Repeat(Color.red, 64 * 48).ToArray());
        AndroidImagePicker.ImagePath = Path.Combine(DataFolder, "pick.png");
        File.WriteAllBytes(AndroidImagePicker.ImagePath, tex.EncodeToPNG());
        GoTo("PhotoPage");
        Idle();
        Run("tap MyPhotoUI.OnAddPhotoClicked");
        WaitTip(Localization.TipsPhotoUploaded);
    }

    [Fact]
    public void APickedPhotoIsUploadedToTheGallery()
    {
        EnterLobby();
        UploadPhoto();
        var photo = Server.Store.Photos.Values.Single();
        Assert.NotNull(photo.Icon);
        Assert.NotNull(photo.Full);
        var ui = Find<MyPhotoUI>();
        Until(() => ui.m_ItemContainer.childCount == 1 && ui.m_NotEmpty.activeSelf);
        Assert.Equal(string.Format(Localization.PhotoNumFormat, 1, 1), ui.m_NumText.text);
        // The large view shows a texture 48 pixels wide, which is the picked image's height, not
        // its width of 64.
        Until(() => ui.m_Photo.GetTexture() != null && ui.m_Photo.GetTexture().width == 48);
    }

    /// <summary>Alice's gallery of two photos (100 and 101), opened from the lobby's top-one banner.</summary>
    MyPhotoUI AliceGallery(GameServer.Photo first, GameServer.Photo second)
    {
        EnterLobby();
        // Both photos go into the server's store under its lock before the gallery requests its
        // list.
        lock (Server.Store) foreach (var photo in new[] { first, second }) Server.Store.Photos[photo.Id] = photo;
        Until(() => Find<GameLobbyUI>().m_TopOneInfo.text.Contains("Alice"));
        Find<GameLobbyUI>().m_TopOneContainer.GetComponent<UnityEngine.UI.Button>().OnPointerClick(null);
        Until(() => Page == "OtherSpacePage");
        Run("tap MySpaceUI.OnClickPhotoUI");
        Until(() => Find<MyPhotoUI>().m_ItemContainer.childCount == 2);
        return Find<MyPhotoUI>();
    }

    [Fact]
    public void APhotoBecomesTheIconAndCanBeDeleted()
    {
        // Alice's gallery first, her second photo selected; the own gallery then holds only the own photo.
        AliceGallery(new GameServer.Photo { Id = 100, Owner = Named("Alice").Role, Done = true }, new GameServer.Photo { Id = 101, Owner = Named("Alice").Role, Done = true });
        // Picking Alice's second photo before leaving checks that this earlier selection does not
        // leak into the own gallery opened next.
        Run("tap MyPhotoUI.OnItemClicked 1");
        UploadPhoto();
        Until(() => Find<MyPhotoUI>().m_ItemContainer.childCount == 1);
        Run("tap MyPhotoUI.OnSetAsPlayerIcon");
        WaitTip(Localization.TipsIconChanged);
        Assert.EndsWith("/icon.jpg", Me.Icon);
        Run("tap MyPhotoUI.OnDeleteClicked");
        // The photo being deleted is the current icon, so the confirmation uses the icon-specific
        // warning.
        Assert.Equal(Localization.MsgBoxDeletePhotoAsIcon, Box);
        Run("tap UIMessageBox.OnConfirm");
        WaitTip(Localization.TipsPhotoDeleted);
        // Only the own upload was removed. Alice's photos 100 and 101 are untouched.
        Assert.Equal(new[] { 100, 101 }, Server.Store.Photos.Keys.OrderBy(k => k));
        Until(() => Find<MyPhotoUI>().m_Empty.activeSelf);
    }

    [Fact]
    public void TheLargePhotoShowsTheSelectedOneAndOneThatFailedIsFetchedAgain()
    {
        // Photo 100's image is missing when the gallery opens on it, so its download fails.
        var ui = AliceGallery(new GameServer.Photo { Id = 100, Owner = Named("Alice").Role, Done = true },
            new GameServer.Photo { Id = 101, Owner = Named("Alice").Role, Done = true, Full = new Texture2D(16, 16).EncodeToPNG() });
        Run("tap MyPhotoUI.OnItemClicked 1");
        Until(() => ui.m_Photo.GetTexture() != null && ui.m_Photo.GetTexture().width == 16);
        // Now there, photo 100 is asked for again; photo 101 is picked before it arrives.
        lock (Server.Store) Server.Store.Photos[100].Full = new Texture2D(8, 8).EncodeToPNG();
        // OnItemClicked is non-public and is called here by reflection, so the two selections
        // happen back to back with no frame between them.
        var select = typeof(MyPhotoUI).GetMethod("OnItemClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        select.Invoke(ui, new object[] { 0 });
        select.Invoke(ui, new object[] { 1 });
        bool arrived = false;
        // The test asks for photo 100's image at the same URL and waits until it arrives, so the
        // gallery's own request has finished by then.
        RemoteTextureManager.Inst.Acquire(Server.HttpBase + "/photos/100/full.jpg", ui.m_Photo.m_UseAlphaMask, t => arrived = true);
        Until(() => arrived);
        // The large view still shows photo 101, which is 16 pixels wide, so the late arrival of
        // photo 100 did not replace the current selection.
        Assert.Equal(16, ui.m_Photo.GetTexture().width);
        Run("tap MyPhotoUI.OnItemClicked 0");
        // Photo 100, now fetched again, shows at its 8-pixel width once it is selected.
        Assert.Equal(8, ui.m_Photo.GetTexture().width);
    }

    [Fact]
    public void AnUploadWithoutASignReportsItsFailure()
    {
        Server.Settings.NoUploadSign = true;
        EnterLobby();
        bool failed = false;
        // The failure callback only sets a flag, so the test can check that it ran once the error
        // box was closed.
        LocalPlayerDatabase.UploadPhoto(new Texture2D(4, 4), new Texture2D(4, 4), null, () => failed = true);
        WaitBox();
        Assert.Equal(string.Format(Localization.MsgBoxHttpError, Localization.ErrorNoSign), Box);
        Run("tap UIMessageBox.OnConfirm");
        Assert.True(failed);
    }

    [Fact]
    public void TheSharePageShowsTheLinkQRCodeAndCounts()
    {
        EnterLobby();
        GoTo("SharePage");
        var share = Find<ShareUI>();
        // The link, the QR texture and the share count all arrive asynchronously, so the wait
        // covers all three together.
        Until(() => share.m_ShareLink.text.StartsWith("http://50r.cn/") && share.m_TwoDimension.GetTexture() is Texture2D && share.m_NowShareInfo.text == "0/10");
        var qr = new Texture2D(2, 2);   // the QR code of this player's link
        // The QR code is built the same way from the player's account and role ID: error
        // correction level M and 4 pixels per module. It must match the shown texture pixel for
        // pixel.
        Assert.True(qr.LoadImage(QRCoder.PngByteQRCodeHelper.GetQRCode("http://game.example/index.html?account=" + Me.Name + "&role_id=" + Me.Role, QRCoder.QRCodeGenerator.ECCLevel.M, 4)));
        Assert.Equal(qr.GetPixels(), ((Texture2D)share.m_TwoDimension.GetTexture()).GetPixels());
        Run("tap ShareUI.OnCopy");
        Assert.Equal(share.m_ShareLink.text, ClipboardTool.Text);
        Assert.Equal(Localization.TipsShareLinkCopySuccess, Tips.Last());
    }

    [Fact]
    public void AnInviteeBringsTheShareRewardOnce()
    {
        EnterLobby();
        GoTo("SharePage");
        Run("tap UILobby.Popup ReGetShareReward");
        Run("type ReGetShareRewardUI.m_OtherAccountName Bob");
        Run("type ReGetShareRewardUI.m_OtherPhone 13800000002");
        Run("tap ReGetShareRewardUI.ReGetShareReward");
        WaitTip(Localization.TipsReGetRewardSuccess);
        Assert.Equal("SharePage", Page);
        // Both the share count and the diamond balance update after the reward, so both are
        // awaited.
        Until(() => Find<ShareUI>().m_NowShareInfo.text == "1/10" && LocalPlayerDatabase.PlayerInfo.diamonds == 60);
        Run("tap UILobby.Popup ReGetShareReward");
        // The inviter's fields keep their earlier text, so sending again reuses the same invitee
        // and the server answers CodeUsed.
        Run("tap ReGetShareRewardUI.ReGetShareReward");
        WaitTip(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.CodeUsed).Error));
    }

    [Fact]
    public void AnExchangeCodeGivesItsRewardsOnce()
    {
        EnterLobby();
        GoTo("SharePage");
        Run("tap Exchange:UITabButton.OnClicked");
        // An empty code is rejected with a tip before any request is sent.
        Run("tap ShareUI.OnExchageReward");
        Assert.Equal(Localization.TipsInvalidExchangeCode, Tips.Last());
        Run("type ShareUI.m_ExchangeCodeLink WELCOME");
        Run("tap ShareUI.OnExchageReward");
        // Each reward gets its own tip. The coupon tip is awaited first, and the coin and diamond
        // tips must also be among the shown tips.
        WaitTip(string.Format(Localization.TipsExchangeRewardFormat, 5, Localization.Coupon));
        Assert.Contains(string.Format(Localization.TipsExchangeRewardFormat, 500, Localization.Coin), Tips);
        Assert.Contains(string.Format(Localization.TipsExchangeRewardFormat, 20, Localization.Diamond), Tips);
        // The 500 coins appear in the player's gold once the lobby has refreshed the player.
        Until(() => LocalPlayerDatabase.PlayerInfo.gold == 1500);
        Run("tap ShareUI.OnExchageReward");
        WaitTip(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.CodeUsed).Error));
        Run("type ShareUI.m_ExchangeCodeLink NOPE");
        Run("tap ShareUI.OnExchageReward");
        WaitTip(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.BadExchangeCode).Error));
    }

    [Fact]
    public void FeedbackIsSentAndThePageCloses()
    {
        EnterLobby();
        GoTo("AdvicePage");
        Run("tap AdviceUI.SubmitAdvice");
        Assert.Equal(Localization.TipsAdviceEmpty, Tips.Last());
        Run("type AdviceUI.m_Advice More snakes please");
        Run("tap AdviceUI.SubmitAdvice");
        WaitTip(Localization.TipsAdviceSent);
        Assert.Null(Page);
        // The server stores the feedback as the player's name, a colon and the text.
        Assert.Equal(Me.Name + ": More snakes please", Server.Store.Advices.Single());
    }

    [Fact]
    public void ASupportContactIsCopied()
    {
        EnterLobby(false);
        Until(() => Popup == "Notice");
        Run("tap Contact2:ContactText.OnClicked");
        Assert.Equal(Server.Settings.Contact2, ClipboardTool.Text);
        Assert.Equal(Localization.TipsContact2CopySuccess, Tips.Last());
    }

    [Fact]
    public void NewFansAndFlowersShowBanners()
    {
        EnterLobby();
        // The new counts are set on the server. Leaving home for settings and coming back makes
        // the home fetch the module status again.
        Me.NewFans = 2;
        Me.NewFlowers = 3;
        GoTo("SettingPage");
        Run("tap UILobby.GoHome");
        var status = Find<ModuleStatusTip>();
        Until(() => status.m_FansTipContainer.activeSelf && status.m_FlowerTipContainer.activeSelf);
        Assert.Equal(string.Format(Localization.NewFansFormat, 2), status.m_FansTipText.text);
        Assert.Equal(string.Format(Localization.NewFlowersFormat, 3), status.m_FlowerTipText.text);
        // Both notification flags are true after the status arrives.
        Assert.Equal(new[] { true, true }, GameRuntimeMP.NewFansNotificationState);
        Run("tap ModuleStatusTip.CloseFansTip");
        Assert.False(status.m_FansTipContainer.activeSelf);
    }

    [Fact]
    public void SettingsTogglesAreSavedWithATip()
    {
        // The swiper preference is set before entry, so the toggle starts on and one tap turns it
        // off.
        PlayerPrefs.SetInt("SwiperType", (int)SwiperInputType.Swiper);
        EnterLobby();
        GoTo("SettingPage");
        Assert.Equal("1.0.0", Find<SettingUI>().m_Version.text);
        // Each tap is a new press: off, on and off again in one visit.
        foreach (bool on in new[] { false, true, false })
        {
            Run("tap Music:UIToggleButton.OnClicked");
            Assert.Equal(on ? Localization.TipsMusicOn : Localization.TipsMusicOff, Tips.Last());
            Assert.Equal(on, GameSettings.Inst.MusicEnable);
            Assert.Equal(on ? 1 : 0, PlayerPrefs.GetInt("MusicEnable"));
        }
        Run("tap Swiper:UIToggleButton.OnClicked");
        Assert.Equal(Localization.TipsSwiperOff, Tips.Last());
        Assert.Equal(SwiperInputType.Joysitk, GameSettings.Inst.SwiperType);
        Restart("Lobby");
        HostApp.Step();
        // Music was left off, so after the restart the background music controller has no clip
        // source.
        Assert.Null(Find<BGMCtrl>().m_BGM);
    }

    [Fact]
    public void ANetworkErrorOffersRetry()
    {
        EnterLobby();
        // Exactly one server call is made to fail. The store page's load hits it and gets the
        // error box.
        Server.Settings.BrokenCalls = 1;
        GoTo("StorePage");
        WaitBox();
        // The box's text is checked only from its start, because the failure detail that follows
        // it can vary.
        Assert.StartsWith(string.Format(Localization.MsgBoxHttpError, ""), Box);
        Assert.Equal(Localization.MsgBoxRetry, UILobby.Current.m_MessageBox.m_Yes.text);
        Run("tap UIMessageBox.OnConfirm");
        // Retry runs the store load again. The call now succeeds and the page lists 4 skins.
        Until(() => All<StoreSkinItem>().Length == 4);
    }

    [Fact]
    public void ANetworkErrorOffersToLogInAgain()
    {
        EnterLobby();
        Server.Settings.BrokenCalls = 1;
        GoTo("StorePage");
        WaitBox();
        Assert.Equal(Localization.MsgBoxReLogin, UILobby.Current.m_MessageBox.m_No.text);
        // Choosing log in again goes back through Loading before the lobby comes back.
        Run("tap UIMessageBox.OnCancel");
        Until(() => ActiveScene == "Loading");
        Until(() => ActiveScene == "Lobby");
    }

    [Fact]
    public void AnExpiredSessionOffersToLogInAgainOrGoOn()
    {
        EnterLobby();
        // Message 30004 fails with the Session error, which brings up the box that offers OK.
        Server.Settings.ErrorMsg = 30004;
        Server.Settings.ErrorCode = GameServer.Err.Session;
        GoTo("StorePage");
        WaitBox();
        Assert.Equal(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.Session).Error), Box);
        Assert.Equal(Localization.MsgBoxOK, UILobby.Current.m_MessageBox.m_No.text);
        Run("tap UIMessageBox.OnCancel");
        Idle();
        // Choosing OK keeps the player on the store page, with no new login.
        Assert.Equal("StorePage", Page);
    }
}
