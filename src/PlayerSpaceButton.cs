/*
 * Opens a player's space page when clicked. The local player's own ID goes straight to the
 * own-space page. Any other ID first fetches that player's info, then opens the other-space page,
 * hands the info to its MySpaceUI and clears this slot's new-fans flag.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PlayerSpaceButton : MonoBehaviour
{
    [SerializeField]
    private uint m_PlayerID;
    [SerializeField]
    private int m_IdxInPage;
    public UIPage m_OtherSpaceUI;
    public UIPage m_MySpaceUI;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }
    void OnButtonClicked()
    {
        if (m_PlayerID == LocalPlayerDatabase.LoginInfo.roleID)
        {
            UILobby.Current.GoToPage(m_MySpaceUI);
        }
        else
        {
            var req = new GameMessages.HttpRequestPlayerInfo();
            req.requestRoleID = m_PlayerID;
            GameHttpManager.Inst.Send<GameMessages.HttpResponsePlayerInfo>(req, (playerInfo) => {
                UILobby.Current.GoToPage(m_OtherSpaceUI);
                // The page is opened first so CurrentPage returns the other-space page to fill.
                UILobby.Current.CurrentPage().GetComponent<MySpaceUI>().UseOtherPlayerInfo(m_PlayerID, playerInfo);
                // Clear new fans notification state.
                ClearNewFansState();
            });
        }
    }

    void ClearNewFansState()
    {
        // A negative index, a null array or an index past its end leaves the flags unchanged.
        if (m_IdxInPage >= 0 && (GameRuntimeMP.NewFansNotificationState != null) && (GameRuntimeMP.NewFansNotificationState.Length > m_IdxInPage))
        {
            GameRuntimeMP.NewFansNotificationState[m_IdxInPage] = false;
        }
    }

    /// <summary>
    /// Callers that pass no index get -1, so clicking never clears a new-fans flag.
    /// </summary>
    public void SetPlayerID(uint roleId, int idx = -1)
    {
        m_PlayerID = roleId;
        m_IdxInPage = idx;
    }
}
