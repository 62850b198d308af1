/*
 * Changes the player's account name, checked with an SMS code sent to the phone on record unless a
 * free first change is still allowed. OnEnable picks the panel: while the current time is before
 * LoginInfo.changeAccountNameTimeStamp, the first-time panel is shown. In that mode
 * OnConfirmClicked reads the first-time name field and skips the auth-code check.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeAccountNameUI : MonoBehaviour
{

    public Text m_Phone;
    public InputField m_PhoneAuthCode;
    public InputField m_NewAccount;
    public InputField m_NewAccountFirstTime;

    public GameObject m_Normal;
    public GameObject m_FirstTime;

    void Start()
    {
        // Start runs once per object, so the label is not refreshed on later openings.
        m_Phone.text = LocalPlayerDatabase.PlayerInfo.phone;
    }

    void OnEnable()
    {
        bool free = UtcTimeStamp.Now < LocalPlayerDatabase.LoginInfo.changeAccountNameTimeStamp;
        m_Normal.SetActive(!free);
        m_FirstTime.SetActive(free);
    }

    public void OnConfirmClicked()
    {
        string newAccountName = m_Normal.activeSelf ? m_NewAccount.text.Trim() : m_NewAccountFirstTime.text.Trim();
        string authCode = m_PhoneAuthCode.text.Trim();
        string phone = LocalPlayerDatabase.PlayerInfo.phone;

        if (!GameSettings.Inst.ValidateName(newAccountName))
        {
            return;
        }
        // In first-time mode the auth code field is still passed to the request, but its length is
        // not checked.
        if (m_Normal.activeSelf && authCode.Length != GameSettings.Inst.m_PhoneAuthDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhoneAuthCode);
            return;
        }

        LocalPlayerDatabase.ChangeAccountName(newAccountName, phone, authCode, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsAccountNameChanged);
            GetComponent<UIPopup>().GoBack();
        });
    }

    public void OnPhoneAuthCodelicked()
    {
        string phone = LocalPlayerDatabase.PlayerInfo.phone;
        LocalPlayerDatabase.PlatformPhoneAuthCode(phone, GameMessages.PhoneAuthCodeReason.ChangeNickName, () =>
        {
            UILobby.Current.ShowTips(Localization.TipsPhoneAuthCodeSent);
        });
    }
}
