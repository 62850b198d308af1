/*
 * Shows either the follow control or the followed control for one player. The visible control is
 * picked from the local follow list whenever SetFollowInfo is called or LocalPlayerDatabase
 * reports a follow-list change while enabled. Follow is sent directly. Cancelling asks for
 * confirmation first. Both paths raise OnFollowStateChanged and show a tip from their completion
 * callbacks.
 */
using UnityEngine;

public class FollowStateItem : MonoBehaviour
{
    public GameObject m_ToFollowStatus;
    public GameObject m_FollowedStatus;
    public Delegates.VoidCallback OnFollowStateChanged;

    private uint roleID;
    private string  nickName;

    private void OnEnable()
    {
        LocalPlayerDatabase.OnFollowListChanged += UpdateFollowStatus;
    }
    
    private void OnDisable()
    {
        LocalPlayerDatabase.OnFollowListChanged -= UpdateFollowStatus;
    }

    public void SetFollowInfo(uint roleID,string nickName)
    {
        this.roleID = roleID;
        this.nickName = nickName;
        UpdateFollowStatus();
    }

    private void UpdateFollowStatus()
    {
        // The local player's own row shows neither control, so the player cannot follow themselves
        // from here.
        if (roleID==LocalPlayerDatabase.LoginInfo.roleID)
        {
            m_ToFollowStatus.SetActive(false);
            m_FollowedStatus.SetActive(false);
            return;
        }
        if (LocalPlayerDatabase.IsInFollowList(roleID))
        {
            m_ToFollowStatus.SetActive(false);
            m_FollowedStatus.SetActive(true);
        }
        else
        {
            m_ToFollowStatus.SetActive(true);
            m_FollowedStatus.SetActive(false);
        }
    }

    private void InvokeChanged()
    {
        if (OnFollowStateChanged != null)
        {
            OnFollowStateChanged();
        }
    }

    /// <summary>
    /// The controls are not switched here. They change when the database raises
    /// OnFollowListChanged.
    /// </summary>
    public void OnFollowClicked()
    {
        LocalPlayerDatabase.Follow(roleID, () =>
        {
            InvokeChanged();

            UILobby.Current.ShowTips(string.Format(Localization.TipsFollowSuccess, nickName), 1);
        });
    }
    
    public void OnCancelFollowClicked()
    {
        string msg = string.Format(Localization.MsgBoxCancelFollow, nickName);
        // CancelFollow is sent only from the confirm choice of the yes/no box. Choosing the other
        // option does nothing.
        UILobby.Current.ShowMessageBoxYesNo(msg, Localization.MsgBoxConfirm, Localization.MsgBoxConsidering, Localization.MsgBoxTitle,
            () =>
            {
                LocalPlayerDatabase.CancelFollow(roleID, () =>
                {
                    InvokeChanged();
                    UILobby.Current.ShowTips(string.Format(Localization.TipsFollowCancel, nickName), 1);
                });
            }
        );
    }
}
