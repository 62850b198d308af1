/*
 * Fills a player detail card from public info. Follow and flower buttons are shown only for other
 * players outside a room, and the space button only when no in-game scene instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDetailUI : MonoBehaviour
{
    public PlayerInfoUI m_PlayerInfo;
    public PlayerSpaceButton m_PlayerSpaceButton;
    public FollowStateItem m_FollowStateItem;
    public FlowerButton m_FlowerButton;

    public void SetInfo(GameMessages.PlayerPublicInfo info, uint roleId, bool isInRoom = false)
    {
        var shouldActiveBtns = (roleId != LocalPlayerDatabase.LoginInfo.roleID && !isInRoom);
        m_FollowStateItem.gameObject.SetActive(shouldActiveBtns);
        // Both buttons get the role ID and name even when hidden, so they hold current data if
        // shown later.
        m_FollowStateItem.SetFollowInfo(roleId, info.accountName);
        m_FlowerButton.gameObject.SetActive(shouldActiveBtns);
        m_FlowerButton.SetFlowerInfo(roleId, info.accountName);
        m_PlayerInfo.UseOtherPlayerInfo(info);
        m_PlayerSpaceButton.gameObject.SetActive(InGameSceneMP.Inst == null);
        m_PlayerSpaceButton.SetPlayerID(roleId);
    }
}
