// Accounts on the account page: password and phone login, codes, binding, switching, forgetting,
// sex and age, account name and password; and the failed logins they rest on.
using System.Linq;
using GameMessages;
using Host;
using UnityEngine;
using Xunit;

public class LobbyAccountTests : LobbyTest
{
    /// <summary>
    /// This is the shared start of most account tests: it enters the lobby, opens the account page
    /// and steps once so that page's UI is built before anything is found in it.
    /// </summary>
    void OpenAccount()
    {
        EnterLobby();
        GoTo("AccountPage");
        HostApp.Step();
    }

    /// <summary>Picks "add account" in the account list and logs in with a password.</summary>
    void AddAccount(string name, string password)
    {
        var dropdown = Find<AccountManageUI>().m_AccountDropdown;
        // The last dropdown option is "add account", so choosing the final index opens the
        // password login popup.
        Run("tap Dropdown.set_value " + (dropdown.options.Count - 1));
        Assert.Equal("AccountLogin", Popup);
        Run("type AccountLoginUI.m_Account " + name);
        Run("type AccountLoginUI.m_Password " + password);
        Run("tap AccountLoginUI.OnConfirmClicked");
    }

    void AddAlice()
    {
        AddAccount("Alice", "secret1");
        // Waiting for the "account added" tip makes sure the login round trip has finished before
        // the caller goes on.
        WaitTip(string.Format(Localization.TipsAccountAdded, "Alice"));
    }

    [Fact]
    public void AddingAnAccountLogsInWithItsPassword()
    {
        OpenAccount();
        AddAlice();
        Assert.Null(Popup);
        Assert.Equal(PlatformID.Official, LocalPlayerDatabase.LoginPlatformID);
        // The new account is listed first, and the previous guest from the history is listed
        // second.
        Assert.Equal(new[] { "Alice", LocalPlayerDatabase.HistoryAccounts[1].accountName }, Find<AccountManageUI>().m_AccountDropdown.options.Take(2).Select(o => o.text));
        // The page only gets the bound state and phone number after the account loads, so this
        // waits instead of checking once.
        Until(() => Find<AccountManageUI>().m_Bound.activeSelf && Find<AccountManageUI>().m_BoundPhoneText.text == "13800000001");
    }

    [Fact]
    public void AWrongPasswordShowsTheErrorAndKeepsTheGuest()
    {
        OpenAccount();
        // A reference to the guest's login info is kept so the test can later show that the very
        // same object is still current.
        var guest = LocalPlayerDatabase.LoginInfo;
        AddAccount("Alice", "wrong-one");
        // The tip wraps the error table's text for BadLogin in the HTTP error format. The popup
        // then stays open for another try.
        WaitTip(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.BadLogin).Error));
        Assert.Equal("AccountLogin", Popup);
        Assert.Same(guest, LocalPlayerDatabase.LoginInfo);
        Assert.DoesNotContain(LocalPlayerDatabase.HistoryAccounts, a => a.accountName == "Alice");
    }

    [Fact]
    public void AFailedGameLoginOfTheSavedAccountFallsBackToTheGuest()
    {
        OpenAccount();
        uint guest = LocalPlayerDatabase.LoginInfo.roleID;
        AddAlice();
        // The test server is set to answer message 30001 with a BadLogin error. The restart then
        // makes the saved account's login fail at Loading.
        Server.Settings.ErrorMsg = 30001;
        Server.Settings.ErrorCode = GameServer.Err.BadLogin;
        Restart("Loading");
        WaitBox();
        // The message box offers the guest login. Confirming it must bring the lobby back with the
        // guest's original role.
        Assert.Equal(Localization.MsgBoxTouristLogin, Box);
        Run("tap UIMessageBox.OnConfirm");
        Until(() => ActiveScene == "Lobby");
        Assert.Equal(guest, LocalPlayerDatabase.LoginInfo.roleID);
        // The failed account is also taken out of the saved history, not just logged out.
        Assert.DoesNotContain(LocalPlayerDatabase.HistoryAccounts, a => a.accountName == "Alice");
    }

    [Fact]
    public void ThePasswordPanelChecksNameAndLengthFirst()
    {
        OpenAccount();
        // A one-letter name and a five-character password each get rejected with their own tip, in
        // that order.
        AddAccount("A", "secret1");
        AddAccount("Alice", "12345");
        Assert.Equal(new[] { Localization.TipsNameTooShort, Localization.TipsInvalidPassword }, Tips);
        Idle();
        // Message 50001 never shows up in the server calls, so both checks happened on the client
        // without any request.
        Assert.DoesNotContain(50001, Calls);
    }

    [Fact]
    public void PhoneLoginWithACodeSetsANewPassword()
    {
        OpenAccount();
        Run("tap Dropdown.set_value " + (Find<AccountManageUI>().m_AccountDropdown.options.Count - 1));
        // Switching the popup to phone code mode brings up the phone, code and new-password fields
        // that the steps below type into.
        Run("tap AccountLoginUI.UsePhoneAuthCodeLogin");
        Run("type AccountLoginUI.m_Phone 13800000002");
        Run("tap AccountLoginUI.OnPhoneAuthCodeClicked");
        WaitTip(Localization.TipsPhoneAuthCodeSent);
        Run("type AccountLoginUI.m_PhoneAuthCode 1234");
        Run("type AccountLoginUI.m_NewPassword newpass9");
        Run("tap AccountLoginUI.OnConfirmClicked");
        WaitTip(string.Format(Localization.TipsAccountAdded, "Bob"));
        // The server holds the SHA-1 of the new password for the account that the phone number
        // logs in, so the code login has also set the password.
        Assert.Equal(MathUtility.SHA1Encode("newpass9"), Named("Bob").Password);
    }

    [Fact]
    public void AWrongCodeOrPhoneIsRefused()
    {
        OpenAccount();
        Run("tap Dropdown.set_value " + (Find<AccountManageUI>().m_AccountDropdown.options.Count - 1));
        Run("tap AccountLoginUI.UsePhoneAuthCodeLogin");
        // A seven-digit phone is rejected on the client with the invalid-phone tip, before any
        // code is asked for.
        Run("type AccountLoginUI.m_Phone 1380000");
        Run("tap AccountLoginUI.OnPhoneAuthCodeClicked");
        Assert.Equal(new[] { Localization.TipsInvalidPhone }, Tips);
        Run("type AccountLoginUI.m_Phone 13800000002");
        Run("type AccountLoginUI.m_PhoneAuthCode 9999");
        Run("type AccountLoginUI.m_NewPassword newpass9");
        Run("tap AccountLoginUI.OnConfirmClicked");
        WaitTip(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.BadCode).Error));
        // The server refuses the wrong code with BadCode, and the login platform stays Tourist.
        Assert.Equal(PlatformID.Tourist, LocalPlayerDatabase.LoginPlatformID);
    }

    [Fact]
    public void BindingTheGuestMakesItOfficialWithAReward()
    {
        OpenAccount();
        var role = LocalPlayerDatabase.LoginInfo.roleID;
        Assert.True(Find<AccountManageUI>().m_Become.activeSelf);
        Run("tap AccountManageUI.OnBecomeButtonClicked");
        Run("type AccountManageUI.m_Phone 13900000009");
        Run("tap AccountManageUI.OnPhoneAuthCodeClicked");
        WaitTip(Localization.TipsPhoneAuthCodeSent);
        // The code button is disabled once the code has been sent, so it cannot be sent again
        // right away.
        Assert.False(Find<AccountManageUI>().m_AuthCodeButton.interactable);
        Run("type AccountManageUI.m_PhoneAuthCode 1234");
        Run("type AccountManageUI.m_Password bindpass");
        Run("tap AccountManageUI.OnBindButtonClicked");
        WaitTip(Localization.RegisterDiamondReward);
        Assert.Contains(Localization.TipsAccountBound, Tips);
        // Binding keeps the same role but moves the server's record to the Official platform.
        Assert.Equal(role, LocalPlayerDatabase.LoginInfo.roleID);
        Assert.Equal((int)PlatformID.Official, Me.PfID);
        // The reward shows in the diamond count that the page reloads afterwards. The bound view
        // and the balance of 70 both have to appear.
        Until(() => Find<AccountManageUI>().m_Bound.activeSelf && LocalPlayerDatabase.PlayerInfo.diamonds == 70);
    }

    [Fact]
    public void SwitchingToASavedAccountLogsItIn()
    {
        OpenAccount();
        string guest = LocalPlayerDatabase.LoginInfo.accountName;
        AddAlice();
        // With Alice current, the guest is at index 1. Switching asks first, with a box naming the
        // target account.
        Run("tap Dropdown.set_value 1");
        Assert.Equal(string.Format(Localization.MsgBoxSwitchAccount, guest), Box);
        Run("tap UIMessageBox.OnConfirm");
        WaitTip(string.Format(Localization.TipsAccountSwitched, guest));
        Assert.Equal(PlatformID.Tourist, LocalPlayerDatabase.LoginPlatformID);
        // After switching to the guest, Alice is at index 1, which shows that the current account
        // moves to the top of the list.
        Run("tap Dropdown.set_value 1");
        Run("tap UIMessageBox.OnConfirm");
        WaitTip(string.Format(Localization.TipsAccountSwitched, "Alice"));
    }

    [Fact]
    public void ForgettingASavedAccountRemovesItButNotTheCurrentOne()
    {
        OpenAccount();
        string guest = LocalPlayerDatabase.LoginInfo.accountName;
        AddAlice();
        // Alice is the current account, so deleting her does nothing and opens no confirmation
        // box.
        Run("tap AccountManageUI.OnDeleteAccount Alice");
        Assert.Null(Box);
        Run("tap AccountManageUI.OnDeleteAccount " + guest);
        Assert.Equal(string.Format(Localization.MsgBoxDeleteAccount, guest), Box);
        Run("tap UIMessageBox.OnConfirm");
        Assert.Equal(new[] { "Alice", Localization.AddAccount }, Find<AccountManageUI>().m_AccountDropdown.options.Select(o => o.text));
        // The saved history in PlayerPrefs still holds Alice's entry, followed by a tab separator.
        // The guest's name must be gone from the whole string.
        Assert.Contains("Alice\t", PlayerPrefs.GetString("HistoryAccounts"));
        Assert.DoesNotContain(guest, PlayerPrefs.GetString("HistoryAccounts"));
    }

    [Fact]
    public void AnOfficialAccountChangesSexAndAge()
    {
        OpenAccount();
        AddAccount("Alice", "secret1");
        // Alice's stored profile (female, age 22) must show on the page before the fields can be
        // edited.
        Until(() => Popup == null && Find<AccountManageUI>().m_ToggleFemale.isOn && Find<AccountManageUI>().m_Age.text == "22");
        // An emptied age keeps the current one.
        Assert.Equal("ok", Run("type AccountManageUI.m_Age "));
        Assert.Equal("ok", Run("tap ToggleMale:Toggle.set_isOn True"));
        // Picking male sends sex 0 to the server. Waiting for the local player info makes sure
        // that update has finished.
        Until(() => LocalPlayerDatabase.PlayerInfo.publicInfo.sex == 0);
        // The age field was emptied before the sex change went out, yet the server keeps age 22
        // and the field shows 22 again.
        Assert.Equal(22, Named("Alice").Age);
        Assert.Equal("22", Find<AccountManageUI>().m_Age.text);
        Assert.Equal("ok", Run("type AccountManageUI.m_Age 30"));
        Assert.Equal("ok", Run("tap ToggleFemale:Toggle.set_isOn True"));
        Until(() => LocalPlayerDatabase.PlayerInfo.publicInfo.age == 30);
        Assert.Equal(1, Named("Alice").Sex);
        Assert.Equal(30, Named("Alice").Age);
    }

    [Fact]
    public void TheAccountRedPointFollowsTheGuestsGrade()
    {
        // The guest of grade 1 is ranked fifth by grade, the limit being grade 5.
        AddPlayer("Dan", 20001).Grade = 2;
        EnterLobby();
        GoTo("MySpacePage");
        HostApp.Step();
        Assert.False(Find<MySpaceUI>().m_RedPointAccount.activeSelf);
        GoTo("AccountPage");
        Assert.False(Find<AccountManageUI>().m_RedPointAccount.activeSelf);
        // The server's store is shared with its own threads, so the grade is changed under its
        // lock. The restart makes the lobby reload the player.
        lock (Server.Store) Me.Grade = 5;
        Restart("Lobby");
        GoTo("AccountPage");
        Assert.True(Find<AccountManageUI>().m_RedPointAccount.activeSelf);
        GoTo("MySpacePage");
        // The red point on the my-space page is updated separately and may come a frame later, so
        // this waits for it.
        Until(() => Find<MySpaceUI>().m_RedPointAccount.activeSelf);
    }

    void RenameAsAlice()
    {
        OpenAccount();
        AddAlice();
        // The rename popup opens while Alice is logged in, and the tests choose the free or the
        // code-based view from her window.
        Run("tap UILobby.Popup ChangeAccountName");
    }

    [Fact]
    public void TheAccountNameIsFreeToChangeInItsWindow()
    {
        RenameAsAlice();
        Assert.True(Find<ChangeAccountNameUI>().m_FirstTime.activeSelf);
        Run("type ChangeAccountNameUI.m_NewAccountFirstTime Alicia");
        Run("tap ChangeAccountNameUI.OnConfirmClicked");
        WaitTip(Localization.TipsAccountNameChanged);
        Assert.Null(Popup);
        // The server renames the account record, and the local history's first entry and the
        // account page both show the new name.
        Assert.Equal("Alicia", Named("Alicia").Name);
        Assert.Equal("Alicia", LocalPlayerDatabase.HistoryAccounts[0].accountName);
        Assert.Equal("Alicia", Find<AccountManageUI>().m_Account.text);
    }

    [Fact]
    public void AfterTheWindowTheNameNeedsAPhoneCode()
    {
        // Setting the free-rename deadline to 0 closes the free window, so the popup shows its
        // code-based view.
        Named("Alice").RenameFreeUntil = 0;
        RenameAsAlice();
        Assert.True(Find<ChangeAccountNameUI>().m_Normal.activeSelf);
        Run("tap ChangeAccountNameUI.OnPhoneAuthCodelicked");
        WaitTip(Localization.TipsPhoneAuthCodeSent);
        Run("type ChangeAccountNameUI.m_NewAccount Alicia");
        // A two-digit code fails the client's length check with the invalid-code tip, and no
        // rename is sent.
        Run("type ChangeAccountNameUI.m_PhoneAuthCode 12");
        Run("tap ChangeAccountNameUI.OnConfirmClicked");
        Assert.Contains(Localization.TipsInvalidPhoneAuthCode, Tips);
        Run("type ChangeAccountNameUI.m_PhoneAuthCode 1234");
        Run("tap ChangeAccountNameUI.OnConfirmClicked");
        WaitTip(Localization.TipsAccountNameChanged);
        Assert.Equal("Alicia", LocalPlayerDatabase.LoginInfo.accountName);
    }

    [Fact]
    public void NamesAreCheckedForLengthAndSensitiveWords()
    {
        EnterLobby();
        Run("tap UILobby.Popup ChangeAccountName");
        // The loop sends an empty name, one that is too short, a 13-character one that is too
        // long, and one with a sensitive word. Each gets its own tip, in this order.
        foreach (var name in new[] { "", "x", "abcdefghijklm", "myadmin" })
        {
            Run("type ChangeAccountNameUI.m_NewAccountFirstTime " + name);
            Run("tap ChangeAccountNameUI.OnConfirmClicked");
        }
        Run("type ChangeAccountNameUI.m_NewAccountFirstTime Alice");
        Run("tap ChangeAccountNameUI.OnConfirmClicked");
        // Alice is already taken, so the server answers NameTaken. The popup stays open.
        WaitTip(string.Format(Localization.MsgBoxHttpError, LocalResources.ErrorTable.Get(GameServer.Err.NameTaken).Error));
        Assert.Equal(new[] { Localization.TipsInvalidName, Localization.TipsNameTooShort, Localization.TipsNameTooLong, Localization.TipsContainsSensitiveWord }, Tips.Take(4));
        Assert.Equal("ChangeAccountName", Popup);
    }

    [Fact]
    public void ThePasswordChangesWithAPhoneCode()
    {
        OpenAccount();
        AddAlice();
        // The old login key is kept so the test can show that changing the password gives a new
        // one.
        string oldKey = LocalPlayerDatabase.HistoryAccounts[0].loginKey;
        Run("tap UILobby.Popup ChangePassword");
        Run("tap ChangePasswordUI.OnPhoneAuthCodelicked");
        WaitTip(Localization.TipsPhoneAuthCodeSent);
        Run("type ChangePasswordUI.m_PhoneAuthCode 1234");
        Run("type ChangePasswordUI.m_NewPassword better77");
        Run("tap ChangePasswordUI.OnConfirmClicked");
        WaitTip(Localization.TipsPasswordChanged);
        Assert.Null(Popup);
        Assert.Equal(MathUtility.SHA1Encode("better77"), Named("Alice").Password);
        // The history entry now holds the server's new login key. Without it, the next automatic
        // login would use the old key.
        Assert.Equal(Named("Alice").LoginKey, LocalPlayerDatabase.HistoryAccounts[0].loginKey);
        Assert.NotEqual(oldKey, LocalPlayerDatabase.HistoryAccounts[0].loginKey);
    }
}
