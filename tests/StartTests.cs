/*
 * Start-up tests through the loading scene: each start waits until a login is set and another
 * scene is active. Some facts first change server settings so a popup stops loading, then switch
 * them back and confirm, and loading must go on to a login. Restart keeps what the first start
 * saved, so a second start shows whether the guest or the official account is logged back in. The
 * CSV case loads a localization table directly, without a start.
 */
using GameMessages;
using Host;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    protected override void Configure(HostSettings settings)
    {
        // Every start in this class reports the network as reachable by carrier data.
        settings.Reachability = "ReachableViaCarrierDataNetwork";
    }

    /// <summary>
    /// Both must hold: a login is set and the active scene is no longer Loading.
    /// </summary>
    bool LoggedInAndLeftLoading()
    {
        return LocalPlayerDatabase.LoginInfo != null && ActiveScene != "Loading";
    }

    [Fact]
    public void LaterStartLogsInAgainWithTheSavedGuestAccount()
    {
        StartTo("Loading");
        Assert.True(HostApp.WaitUntil(LoggedInAndLeftLoading, 30));
        // The role id of the account the first start logged in with.
        var roleID = LocalPlayerDatabase.LoginInfo.roleID;

        Restart("Loading");
        Assert.True(HostApp.WaitUntil(LoggedInAndLeftLoading, 30));
        // The second start must log in to that same account.
        Assert.Equal(roleID, LocalPlayerDatabase.LoginInfo.roleID);
    }

    [Fact]
    public void LaterStartLogsInWithTheSavedOfficialAccount()
    {
        StartTo("Loading");
        Assert.True(HostApp.WaitUntil(LoggedInAndLeftLoading, 30));
        bool done = false;
        // The callback sets done once Alice's password login finishes, and the wait below needs
        // it.
        LocalPlayerDatabase.PlatformPasswordLogin("Alice", "secret1", () => done = true);
        Assert.True(HostApp.WaitUntil(() => done));

        Restart("Loading");
        Assert.True(HostApp.WaitUntil(LoggedInAndLeftLoading, 30));
        // After the restart the saved login is the official platform with Alice's account name.
        Assert.Equal(PlatformID.Official, LocalPlayerDatabase.LoginPlatformID);
        Assert.Equal("Alice", LocalPlayerDatabase.LoginInfo.accountName);
    }

    [Fact]
    public void LargeDownloadAsksFirstAndGoesOnWhenConfirmed()
    {
        // 6 MiB of bundle padding; the box must mention 6, and no login happens while it is up.
        Server.Settings.BundlePadBytes = 6 * 1024 * 1024;
        StartTo("Loading");
        Assert.True(HostApp.WaitUntil(() => UILobby.Current != null && UILobby.Current.CurrentPopup() != null, 30));
        Assert.Contains("6", Find<UIMessageBox>().m_Message.text);
        Assert.Null(LocalPlayerDatabase.LoginInfo);

        // Confirming lets loading go on to a login.
        Assert.Equal("ok", Run("tap UIMessageBox.OnConfirm"));
        Until(LoggedInAndLeftLoading, 30);
    }

    [Fact]
    public void ALocalizationRowWithoutItsTextLeavesTheTextEmpty()
    {
        // Two rows: AddAccount with no text column and MsgBoxOK with "Sure".
        CSVReader.LoadCSVObjectStatic<Localization>("AddAccount\nMsgBoxOK,Sure\n");
        Assert.Equal("", Localization.AddAccount);
        Assert.Equal("Sure", Localization.MsgBoxOK);
    }

    [Fact]
    public void AFailedBundleDownloadSavesNothingAndIsTriedAgain()
    {
        Server.Settings.FailBundles = true;
        StartTo("Loading");
        Assert.True(HostApp.WaitUntil(() => UILobby.Current != null && UILobby.Current.CurrentPopup() != null, 30));
        // The failed download must leave no AssetBundles folder under the persistent data path.
        Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(Application.persistentDataPath, "AssetBundles")));
        Assert.Null(LocalPlayerDatabase.LoginInfo);
        // Bundles work again before the confirm, so the retry must write the bundles file.
        Server.Settings.FailBundles = false;
        Assert.Equal("ok", Run("tap UIMessageBox.OnConfirm"));
        Until(LoggedInAndLeftLoading, 30);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "AssetBundles", "bundles")));
    }

    [Fact]
    public void VersionCheckFailureShowsTheErrorAndRetriesWithTheScene()
    {
        Server.Settings.FailVersion = true;
        StartTo("Loading");
        Assert.True(HostApp.WaitUntil(() => UILobby.Current != null && UILobby.Current.CurrentPopup() != null, 30));
        // The failure is switched off before confirming, so the retried check can pass.
        Server.Settings.FailVersion = false;
        Assert.Equal("ok", Run("tap UIMessageBox.OnConfirm"));
        Until(LoggedInAndLeftLoading, 30);
    }
}
