/*
 * One row of the flower ranking, filled by SetInfo with a player's public info, flower count and
 * role ID. It keeps the info and ID so that ShowPlayerDetail can open the player detail popup for
 * that row.
 */
using GameMessages;
using UnityEngine;
using UnityEngine.UI;

public class FlowerRankItem : MonoBehaviour
{
    public Text m_AccountName;
    public RemoteTexture m_AccountIcon;
    public UIStateImage m_SexImage;
    public Text m_FlowerNum;
    public UIPopup m_PlayerDetailUI;

    private PlayerPublicInfo info;
    private uint flowerTargetID;

    public void SetInfo(PlayerPublicInfo publicInfo,int flowerNum,uint roleID)
    {
        m_AccountName.text = publicInfo.accountName;
        m_AccountIcon.SetTexture(publicInfo.iconURL);
        // The sex enum value is used directly as the state index of the sex image.
        m_SexImage.state = (int) publicInfo.sex;
        m_FlowerNum.text = string.Format(Localization.FlowerReceiveNumFormat,flowerNum);
        info = publicInfo;
        flowerTargetID = roleID;
    }

    public void ShowPlayerDetail()
    {
        UILobby.Current.Popup(m_PlayerDetailUI);
        UILobby.Current.CurrentPopup().GetComponent<PlayerDetailUI>().SetInfo(info,flowerTargetID);
    }
}
