/*
 * Fills one row of a follow or fans list. SetInfo takes entry i of a follow details response and
 * stores the row's role ID and list index. Update uses the index every frame to check a shared
 * notification array for the new-fan marker. The role ID is used when the player chooses to watch
 * that player's game.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SocialItem : MonoBehaviour
{
    public Text m_AccountName;
    public RemoteTexture m_Icon;
    public Text m_Region; //登陆地区, 可空
    public UIStateItem m_OnlineStatus; //在线或者不在线状态
    public GradeItem m_Grade;
    public UIStateImage m_Sex;
    public GameObject m_FriendFlag;
    public FollowStateItem m_FollowStatus;
    public PlayerSpaceButton m_PlayerSpaceButton;
    public GameObject m_NewStatus;

    uint m_RoleID;
    int m_Index;

    public void SetInfo(GameMessages.HttpResponseFollowDetails info, int i, int index, GameMessages.FollowType followType)
    {
        // i picks the entry in the response arrays, while index is this row's position in the
        // list; index goes to the space button and is kept for the new-fan marker.
        m_RoleID = info.roleID[i];
        m_FollowStatus.SetFollowInfo(m_RoleID, info.names[i]);
        m_AccountName.text = info.names[i];
        string iconURL;
        // The logged-in player's own row uses the locally stored icon URL instead of the one in
        // the response.
        if (m_RoleID == LocalPlayerDatabase.LoginInfo.roleID)
        {
            iconURL = LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL;
        }
        else
        {
            iconURL = info.icons[i];
        }
        m_Icon.SetTexture(iconURL);
        m_Grade.SetGrade(info.grade[i]);
        m_Sex.state = info.sex[i];
        m_PlayerSpaceButton.SetPlayerID(m_RoleID, index);
        m_Index = index;
        if(m_OnlineStatus != null)
        {
            m_OnlineStatus.State = info.status[i];
        }
        if(m_FriendFlag != null)
        {
            m_FriendFlag.gameObject.SetActive(ArrayUtility.Contains(LocalPlayerDatabase.Follows.friendIDs, m_RoleID));
        }
        if(m_Region != null && info.ips[i] != "0.0.0.0")
        {
            var remoteIP = m_Region.GetComponent<RemoteIPRegion>();
            if(remoteIP == null)
            {
                remoteIP = m_Region.gameObject.AddComponent<RemoteIPRegion>();
            }
            remoteIP.SetRegion(info.ips[i]);
        }

        UpdateNewStaus();
    }

    void UpdateNewStaus()
    {
        if(m_NewStatus != null)
        {
            bool[] NewFansNotificationState = GameRuntimeMP.NewFansNotificationState;
            // An out-of-range index counts as no new status; for example, index 5 with an array of
            // length 5 hides the marker.
            bool status = NewFansNotificationState != null && NewFansNotificationState.Length > m_Index && NewFansNotificationState[m_Index];
            m_NewStatus.SetActive(status);
        }
    }

    void Update()
    {
        UpdateNewStaus();
    }

    public void OnClickWitness()
    {
        // Starts the game with the name typed in the lobby's name field, targeting this row's role
        // ID.
        EnterMainGame.Inst.StartGame(GameLobbyUI.Inst.m_NameField.text, m_RoleID, false);
    }
}
