/*
 * Sets a new password after verifying an SMS code sent to the player's phone on record. The
 * password length is checked first, then the auth code; on success a tip is shown and the popup
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangePasswordUI : MonoBehaviour
{

    public Text m_Phone;
    public InputField m_PhoneAuthCode;
    public InputField m_NewPassword;

    void Start()
    {
        m_Phone.text = LocalPlayerDatabase.PlayerInfo.phone;
    }

    public void OnConfirmClicked()
    {
        // Unlike the other forms, these fields are not trimmed, so spaces count toward both length
        // checks.
        string password = m_NewPassword.text;
        string authCode = m_PhoneAuthCode.text;
        string phone = LocalPlayerDatabase.PlayerInfo.phone;

        if (password.Length < GameSettings.Inst.m_MinPasswordDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPassword);
            return;
        }
        if (authCode.Length != GameSettings.Inst.m_PhoneAuthDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhoneAuthCode);
            return;
        }

        LocalPlayerDatabase.ChangePassword(password, phone, authCode, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsPasswordChanged);
            GetComponent<UIPopup>().GoBack();
        });
    }

    public void OnPhoneAuthCodelicked()
    {
        string phone = LocalPlayerDatabase.PlayerInfo.phone;
        // The code is requested with the ChangePassword reason for
        // LocalPlayerDatabase.PlayerInfo.phone.
        LocalPlayerDatabase.PlatformPhoneAuthCode(phone, GameMessages.PhoneAuthCodeReason.ChangePassword, () => 
        {
            UILobby.Current.ShowTips(Localization.TipsPhoneAuthCodeSent);
        });
    }
}
