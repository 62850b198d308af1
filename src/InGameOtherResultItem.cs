/*
 * Fills one result row from a player's summary and name info. It hides the follow control for
 * NPCs. It keeps the public info, slither id and NPC flag so ShowPlayerDetail can open the detail
 * popup later; SetInfo must therefore run before that button is used.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameOtherResultItem : MonoBehaviour
{
    public UIRankText m_Rank;
    public Text m_ItemName;
    public Text m_FinalLength;
    public Text m_MaxLength;
    public Text m_Kill;
    public Text m_AccountName;
    public FollowStateItem m_FollowStatus;

    public RemoteTexture m_HeadIcon;
    public UIStateImage m_Sex;

    public UIPopup m_PlayerDetailUI;

    GameMessages.PlayerPublicInfo remoteInfoCache;
    uint remoteInfoIdCache;
    bool isNpc;


    public void SetInfo(GameMessages.PlayerSummaryInfo playerInfo,GameMessages.NameInfo nameInfo,int rank,uint slitherId)
    {
        if (m_Rank!=null)
            m_Rank.m_Rank = rank.ToString();
        isNpc = InGameSceneMP.Inst.IsNpc(slitherId);

        m_ItemName.text = nameInfo.name;
        // Lengths are floored for display, so 123.9 shows as 123.
        m_FinalLength.text = Mathf.FloorToInt(playerInfo.length).ToString();
        m_MaxLength.text = Mathf.FloorToInt(playerInfo.maxLength).ToString();
        m_Kill.text = playerInfo.totalKillCount.ToString();
        m_AccountName.text = nameInfo.publicInfo.accountName;
        m_Sex.state = nameInfo.publicInfo.sex;


        m_HeadIcon.SetTexture(nameInfo.publicInfo.iconURL, null);
        m_FollowStatus.SetFollowInfo(slitherId,nameInfo.publicInfo.accountName);

        m_FollowStatus.gameObject.SetActive(!isNpc);

        // Kept only for ShowPlayerDetail, which has no other source for this player's data.
        remoteInfoCache = nameInfo.publicInfo;
        remoteInfoIdCache = slitherId;
    }

    public void ShowPlayerDetail()
    {
        UILobby.Current.Popup(m_PlayerDetailUI);
        // CurrentPopup is read right after Popup, so the popup just shown is the one whose
        // PlayerDetailUI is filled.
        UILobby.Current.CurrentPopup().GetComponent<PlayerDetailUI>().SetInfo(remoteInfoCache, remoteInfoIdCache, isNpc);
    }

}
