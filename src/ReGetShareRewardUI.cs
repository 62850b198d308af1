/*
 * Claims a share reward credited to another account by sending the trimmed name and phone number
 * once both pass checks. On success it shows a tip, refreshes the share info and closes its popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ReGetShareRewardUI : MonoBehaviour
{
    public Text m_OtherAccountName;
    public Text m_OtherPhone;


    public void ReGetShareReward()
    {
        string otherAccountName = m_OtherAccountName.text.Trim();

        // An invalid name stops here, and this method shows no tip.
        if (GameSettings.Inst.ValidateName(otherAccountName) == false)
        {
            return;
        }

        string otherPhone = m_OtherPhone.text.Trim();
        // After trimming, the phone number must have exactly m_PhoneDigit characters; any other
        // length shows a tip and sends nothing.
        if(otherPhone.Length != GameSettings.Inst.m_PhoneDigit)
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidPhone);
            return;
        }

        GameMessages.HttpRequestReGetShareReward request = new GameMessages.HttpRequestReGetShareReward();
        // The request takes the trimmed values that were validated above.
        request.otherAccount = otherAccountName;
        request.otherPhone = otherPhone;

        GameHttpManager.Inst.Send(request, OnHttpReGetShareReward);
    }

    void OnHttpReGetShareReward(GameMessages.HttpResponseReGetShareReward response)
    {
        UILobby.Current.ShowTips(Localization.TipsReGetRewardSuccess);
        LocalPlayerDatabase.RefreshShareInfo();
        GetComponent<UIPopup>().GoBack();
        Debug.Log("OnHttpReGetShareReward");
    }

}
