/*
 * Lets a player add an account from a popup, either with an account name and password or with a
 * phone, an SMS auth code and a new password. OnEnable resets the popup to the password panel each
 * time it opens. OnConfirmClicked picks a flow by which panel is active, so the two panel toggles
 * decide what gets checked and sent. Each flow checks trimmed input against GameSettings limits
 * and stops with a tip at the first failure. On success OnPlatformLogined reports the added
 * account and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountLoginUI : MonoBehaviour {

    public InputField m_Account;
    public InputField m_Password;
    public InputField m_Phone;
    public InputField m_PhoneAuthCode;
    public InputField m_NewPassword;

    public GameObject m_PasswordLogin;
    public GameObject m_PhoneAuthCodeLogin;

    void OnEnable()
    {
        UsePasswordLogin();
    }

    public void UsePasswordLogin()
    {
        m_PasswordLogin.SetActive(true);
        m_PhoneAuthCodeLogin.SetActive(false);
    }

    public void UsePhoneAuthCodeLogin()
    {
        m_PasswordLogin.SetActive(false);
        m_PhoneAuthCodeLogin.SetActive(true);
    }


    public void OnPhoneAuthCodeClicked()
    {
        // The trimmed phone must have exactly m_PhoneDigit characters; only its length is checked,
        // not whether the characters are digits.
        string phone = m_Phone.text.Trim();
        if (phone.Length != GameSettings.Inst.m_PhoneDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhone);
            return;
        }

        LocalPlayerDatabase.PlatformPhoneAuthCode(phone, GameMessages.PhoneAuthCodeReason.Login, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsPhoneAuthCodeSent);
        });
    }

    public void OnConfirmClicked()
    {
        if (m_PasswordLogin.activeSelf)
        {
            string account = m_Account.text.Trim();
            string password = m_Password.text.Trim();
            // A failed name check returns without showing any tip from this method.
            if (!GameSettings.Inst.ValidateName(account))
            {
                return;
            }
            // Only a minimum length is required, so any password at or above m_MinPasswordDigit
            // characters passes this step.
            if (password.Length < GameSettings.Inst.m_MinPasswordDigit)
            {
                UILobby.Current.ShowTips(Localization.TipsInvalidPassword);
                return;
            }
            LocalPlayerDatabase.PlatformPasswordLogin(account, password, OnPlatformLogined);
        }
        else
        {
            string phone = m_Phone.text.Trim();
            string authCode = m_PhoneAuthCode.text.Trim();
            string password = m_NewPassword.text.Trim();
            // The checks run in the order phone, auth code, password, and only the first failure
            // is reported.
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
            LocalPlayerDatabase.PlatformPhoneLogin(phone, authCode, password, OnPlatformLogined);
        }
    }

    void OnPlatformLogined()
    {
        // The tip names LoginInfo.accountName as it stands when the login callback runs.
        string tips = string.Format(Localization.TipsAccountAdded, LocalPlayerDatabase.LoginInfo.accountName);
        UILobby.Current.ShowTips(tips);

        // Closing needs a UIPopup component on this same GameObject.
        GetComponent<UIPopup>().GoBack();
    }
}
