/*
 * Drives the account page. A guest sees the Become panel, which can switch to the Bind panel to
 * tie the device account to a phone and password; a registered player sees the Bound panel with
 * phone, age and sex. A dropdown lists history accounts plus an add-account entry, and switching
 * or deleting an account goes through a confirm box. The view is rebuilt from LocalPlayerDatabase
 * when its history-account or player-info events fire; Start subscribes to them and OnDestroy
 * removes them. A 60-second countdown blocks repeated auth-code requests.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AccountManageUI : MonoBehaviour {

    public GameObject m_Become;
    public GameObject m_Bind;
    public GameObject m_Bound;

    public Text m_BoundPhoneText;

    public Toggle m_ToggleMale;
    public Toggle m_ToggleFemale;

    public Text m_Account;
    public InputField m_Age;
    public InputField m_Phone;
    public InputField m_PhoneAuthCode;
    public InputField m_Password;

    public Dropdown m_AccountDropdown;
    public UIPopup m_AccountLogin;

    public Button m_AuthCodeButton;

    public GameObject m_RedPointAccount;

    public Text m_TimeLimit;


    /// <summary>
    /// Last known sex and age, the baseline OnChangeSexOrAge compares against so that only real
    /// edits are sent.
    /// </summary>
    int sex;
    int age;

    /// <summary>
    /// Seconds left on the auth-code cooldown; CountTime sets it back to 60 when the countdown
    /// ends.
    /// </summary>
    int time = 60;

    void Start()
    {
        // Both views are filled once here and then kept current through the two events.
        UpdateContent();
        UpdateBoundContent();

        LocalPlayerDatabase.OnHistoryAccountsChanged += UpdateContent;
        LocalPlayerDatabase.OnPlayerInfoChanged += UpdateBoundContent;
    }

    void OnDestroy()
    {
        LocalPlayerDatabase.OnHistoryAccountsChanged -= UpdateContent;
        LocalPlayerDatabase.OnPlayerInfoChanged -= UpdateBoundContent;
    }

    void OnEnable()
    {
        UpdateSubState();
    }

    #region Update Content

    void UpdateSubState()
    {
        // The Bind panel is never chosen here and opens only through OnBecomeButtonClicked, so
        // re-enabling the page returns a guest to Become.
        if (LocalPlayerDatabase.LoginPlatformID == GameMessages.PlatformID.Tourist)
        {
            m_Become.SetActive(true);
            m_Bind.SetActive(false);
            m_Bound.SetActive(false);
        }
        else
        {
            m_Become.SetActive(false);
            m_Bind.SetActive(false);
            m_Bound.SetActive(true);
        }

        m_RedPointAccount.gameObject.SetActive(false);
        // The red point shows only for guests whose grade has reached the configured limit.
        if (LocalPlayerDatabase.LoginPlatformID == GameMessages.PlatformID.Tourist && LocalPlayerDatabase.PlayerInfo.publicInfo.grade >= LocalPlayerDatabase.Settings.redPointAccountGradeLimit)
        {
            m_RedPointAccount.gameObject.SetActive(true);
        }
    }

    void UpdateContent()
    {
        UpdateSubState();

        List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
        for (int i = 0; i < LocalPlayerDatabase.HistoryAccounts.Count; i++)
        {
            // The entry at index 0 gets no sprite, while every later history entry reuses the
            // dropdown's item image sprite.
            Sprite sprite = i > 0 ? m_AccountDropdown.itemImage.sprite : null;
            data.Add(new Dropdown.OptionData(LocalPlayerDatabase.HistoryAccounts[i].accountName, sprite));
        }

        // The add-account entry is always last and has no sprite; OnSwitchAccount recognises it by
        // its text.
        data.Add(new Dropdown.OptionData(Localization.AddAccount));

        m_AccountDropdown.options = data;
        // The selection resets to the first history entry, or to the add entry when there is no
        // history.
        m_AccountDropdown.value = 0;
    }

    void UpdateBoundContent()
    {
        // Guests skip this, so the Bound fields keep whatever they held before.
        if (LocalPlayerDatabase.LoginPlatformID != GameMessages.PlatformID.Tourist)
        {
            GameMessages.HttpResponsePlayerInfo playerInfo = LocalPlayerDatabase.PlayerInfo;

            m_Account.text = LocalPlayerDatabase.LoginInfo.accountName;

            m_BoundPhoneText.text = playerInfo.phone;
            m_Age.text = playerInfo.publicInfo.age.ToString();

            // The cached values must match the shown values so that OnChangeSexOrAge sees no
            // change until the player edits something.
            sex = playerInfo.publicInfo.sex;
            age = playerInfo.publicInfo.age;

            if (sex == 0)
            {
                m_ToggleMale.isOn = true;
            }
            else
            {
                m_ToggleFemale.isOn = true;
            }
        }
    }

    #endregion

    #region Events
    public void OnBecomeButtonClicked()
    {
        m_Become.SetActive(false);
        m_Bind.SetActive(true);
        m_Bound.SetActive(false);
    }

    public void OnBindButtonClicked()
    {
        string password = m_Password.text.Trim();
        string authCode = m_PhoneAuthCode.text.Trim();
        string phone = m_Phone.text.Trim();

        if (phone.Length != GameSettings.Inst.m_PhoneDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhone);
            return;
        }

        if (authCode.Length != GameSettings.Inst.m_PhoneAuthDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhoneAuthCode);
            return;
        }

        if (password.Length < GameSettings.Inst.m_MinPasswordDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPassword);
            return;
        }

        // This binds the virtual device ID, sent with the Tourist platform ID, to the phone and
        // password; on success two tips are shown in turn.
        LocalPlayerDatabase.PlatformBind(VirtualUniqueDeviceID.Inst, phone, authCode, password, GameMessages.PlatformID.Tourist, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsAccountBound);
            UILobby.Current.ShowTips(Localization.RegisterDiamondReward);//注册钻石奖励
        });
    }

    public void OnChangeSexOrAge()
    {         
        if (LocalPlayerDatabase.LoginPlatformID != GameMessages.PlatformID.Tourist)
        {
            int tmpAge;
            if (!int.TryParse(m_Age.text, out tmpAge))
            {
                // Empty or non-numeric age text keeps the current age and shows it again.
                tmpAge = age;
                m_Age.text = age.ToString();
            }
            // Any state other than the male toggle being on counts as 1.
            int tmpSex = m_ToggleMale.isOn ? 0 : 1;

            // The cache is updated before the request goes out. The request is sent only when age
            // or sex actually differs, with null and UpdateBoundContent as its two callbacks.
            if (tmpAge != age || tmpSex != sex)
            {
                age = tmpAge;
                sex = tmpSex;
                LocalPlayerDatabase.ChangeSexAndAge(tmpSex, tmpAge, null, UpdateBoundContent);
            }
        }
    }

    public void OnToggleShowPassword()
    {
        if (m_Password.contentType == InputField.ContentType.Password)
        {
            m_Password.contentType = InputField.ContentType.Standard;
        }
        else
        {
            m_Password.contentType = InputField.ContentType.Password;
        }

        // Forces the field to redraw its text with the new content type right away.
        m_Password.ForceLabelUpdate();
    }

    /// <summary>
    /// request for phone authentication code.
    /// </summary>
    public void OnPhoneAuthCodeClicked()
    {
        string phone = m_Phone.text.Trim();
        if (phone.Length != GameSettings.Inst.m_PhoneDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhone);
            return;
        }

        // Uses the Register reason, unlike the Login reason that the login popup sends.
        LocalPlayerDatabase.PlatformPhoneAuthCode(phone, GameMessages.PhoneAuthCodeReason.Register, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsPhoneAuthCodeSent);
            m_AuthCodeButton.GetComponent<Button>().interactable = false;
            // InvokeRepeating calls CountTime at once and then once a second, while the button
            // stays disabled.
            InvokeRepeating("CountTime", 0, 1);
        });
    }
    /// <summary>
    /// 倒计时
    /// </summary>
    private void CountTime()
    {
        // Each tick shows the value before decrementing it: the first tick shows 60 and the
        // sixtieth shows 1. The next tick, about 60 seconds after the request, stops the repeat,
        // re-enables the button and restores the label.
        if (time > 0)
        {
            m_TimeLimit.text = (time--).ToString();
        }
        else{
            CancelInvoke("CountTime");
            m_AuthCodeButton.GetComponent<Button>().interactable = true;
            time = 60;
            m_TimeLimit.text = Localization.TipsGetAutoCode;
        }
        
    }


    public void OnDeleteAccount(Text text)
    {
        string accountName = text.text;

        // The account currently logged in cannot be deleted; choosing it does nothing, and the
        // dropdown is not even hidden.
        if (accountName != LocalPlayerDatabase.LoginInfo.accountName)
        {
            m_AccountDropdown.Hide();

            string message = string.Format(Localization.MsgBoxDeleteAccount, accountName);
            UILobby.Current.ShowMessageBoxYesNo(message, Localization.MsgBoxConfirm, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () =>
            {
                LocalPlayerDatabase.DeleteHistoryAccount(accountName);
            });
        }
    }

    public void OnSwitchAccount()
    {
        // The selected option's text is used as the account name.
        string accountName = m_AccountDropdown.options[m_AccountDropdown.value].text;

        if (accountName == Localization.AddAccount)
        {
            UILobby.Current.Popup(m_AccountLogin);//添加账号
            // Puts the selection back on the first entry so the add entry does not stay selected.
            m_AccountDropdown.value = 0;
        }
        else if (accountName != LocalPlayerDatabase.LoginInfo.accountName)
        {
            string message = string.Format(Localization.MsgBoxSwitchAccount, accountName);
            // Cancelling puts the selection back on the first entry, while confirming leaves it on
            // the chosen account. Picking the current account only hides the dropdown.
            UILobby.Current.ShowMessageBoxYesNo(message, Localization.MsgBoxConfirm, Localization.MsgBoxCancel, Localization.MsgBoxTitle, () =>
            {
                SwitchAccount(accountName);
            }, () => { m_AccountDropdown.value = 0; });
        }

        m_AccountDropdown.Hide();
    }

    void SwitchAccount(string accountName)
    {
        LocalPlayerDatabase.HistoryAccount info = LocalPlayerDatabase.FindHistoryAccount(accountName);
        if (info == null)
        {
            return;//no such account name
        }

        // Only Tourist and Official accounts are handled; any other platform ID does nothing, just
        // as an unknown name does.
        if (info.pfID == GameMessages.PlatformID.Tourist)
        {
            LocalPlayerDatabase.TouristLogin(OnLogined);//游客登录
        }
        else if (info.pfID == GameMessages.PlatformID.Official)
        {
            LocalPlayerDatabase.PlatformAutoLogin(accountName, info.loginKey, OnLogined);//账户登录
        }
    }

    void OnLogined()
    {
        string tips = string.Format(Localization.TipsAccountSwitched, LocalPlayerDatabase.LoginInfo.accountName);//账户切换
        UILobby.Current.ShowTips(tips);
    }
    #endregion
}
