/*
 * Shows a player profile page with ranks, counts, relations and actions, either for the local
 * player or for another player after UseOtherPlayerInfo is called. An ID of 0 means the local
 * player; a non-zero ID switches every read to the cached response and enables the follow and
 * watch/join controls. As in the other pages, changes only set a dirty flag, and Update redraws at
 * most once per frame. Follow and flower actions call UpdateRelationCount, which either
 * re-requests the other player's counts into the cache or asks the local database to refresh. The
 * photo, flower-rank and grade popups get the current player's data handed over after they open.
 */
using UnityEngine;
using UnityEngine.UI;

public class MySpaceUI : MonoBehaviour
{
    public GameObject m_Container;
    public Text m_Title;
    public UIRankText m_GradeRank;
    public Text m_TrophyCount;
    public UIRankText m_TrophyRank;
    public Text m_HistoryScore;
    public UIRankText m_ScoreRank;
    public Text m_KillCount;
    public UIRankText m_KillRank;
    public Text m_MaxContinueKill;
    public Text m_ChampionCount;
    public Text m_Follow;
    public Text m_Fans;
    public Text m_Flowers;
    public FollowStateItem m_FollowStatus;
    public FlowerButton m_FlowerButton;
    public UIStateItem m_WatchAndJoin;
    public PlayerInfoUI m_PlayerInfoUI;
    public UIPage m_PhotoUI;
    public UIPopup m_GradeInfoUI;
    public UIPopup m_FlowerRankUI;
    public GameObject m_RedPointAccount;
    private bool m_Dirty = false;
    /// <summary>
    /// 0 selects the local player; any other value is the ID of the player being viewed.
    /// </summary>
    private uint m_OtherPlayerID = 0;
    /// <summary>
    /// Cached server reply for the viewed player; UpdateRelationCount writes fresh counts into it.
    /// </summary>
    private GameMessages.HttpResponsePlayerInfo m_OtherPlayerInfo = null;

    void MarkDirty()
    {
        m_Dirty = true;
    }

    void Update()
    {
        if (m_Dirty)
        {
            UpdateContent();
            m_Dirty = false;
        }
    }

    void OnEnable()
    {
        // Marked before subscribing, so the page redraws on its first Update after activation even
        // with no change event.
        MarkDirty();
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
    }

    void OnDisable()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    void UpdateContent()
    {
        GameMessages.HttpResponsePlayerInfo playerInfo = (m_OtherPlayerID != 0 ? (m_OtherPlayerInfo) : (LocalPlayerDatabase.PlayerInfo));
        // A null result, such as local info that has not loaded yet, hides the whole page body.
        if (playerInfo == null)
        {
            m_Container.SetActive(false);
            m_PlayerInfoUI.gameObject.SetActive(false);
        }
        else
        {
            m_Container.SetActive(true);
            m_PlayerInfoUI.gameObject.SetActive(true);

            // A rank of 0 shows the not-in-rank text; rank 12 shows "12".
            m_GradeRank.m_Rank = (playerInfo.gradeRank == 0 ? Localization.NotInRank : playerInfo.gradeRank.ToString());
            m_TrophyCount.text = playerInfo.trophyCount.ToString();
            m_TrophyRank.m_Rank = (playerInfo.trophyRank == 0 ? Localization.NotInRank : playerInfo.trophyRank.ToString());
            m_HistoryScore.text = string.Format(Localization.ScoreFormat, playerInfo.historyScore);
            m_ScoreRank.m_Rank = (playerInfo.scoreRank == 0 ? Localization.NotInRank : playerInfo.scoreRank.ToString());
            m_KillCount.text = playerInfo.killCount.ToString();
            m_KillRank.m_Rank = (playerInfo.killRank == 0 ? Localization.NotInRank : playerInfo.killRank.ToString());
            m_MaxContinueKill.text = playerInfo.maxContinueKill.ToString();
            m_ChampionCount.text = playerInfo.championCount.ToString();
            m_Follow.text = string.Format(Localization.FollowNumFormat, playerInfo.followNum);
            m_Fans.text = string.Format(Localization.FansNumFormat, playerInfo.fansNum);
            m_Flowers.text = string.Format(Localization.FlowerNumFormat, playerInfo.flowerTotalNum);
            if (m_WatchAndJoin != null)
            {
                m_WatchAndJoin.gameObject.SetActive(m_OtherPlayerID != 0);
                // State 1 is used when the player is in a game, and 0 otherwise.
                m_WatchAndJoin.State = (playerInfo.isInGame ? (1) : (0));
            }

            if (m_FollowStatus != null)
            {
                m_FollowStatus.gameObject.SetActive(m_OtherPlayerID != 0);
                // The callback is set again on every redraw, so it always points at this page.
                m_FollowStatus.OnFollowStateChanged = UpdateRelationCount;
                m_FollowStatus.SetFollowInfo(m_OtherPlayerID, playerInfo.publicInfo.accountName);
            }

            if (m_FlowerButton != null)
            {
                m_FlowerButton.OnFlowerSent = UpdateRelationCount;
                m_FlowerButton.SetFlowerInfo(m_OtherPlayerID, playerInfo.publicInfo.accountName);
            }

            if (m_Title != null)
            {
                m_Title.text = string.Format(Localization.PlayerSpaceFormat, playerInfo.publicInfo.accountName);
            }

            if (m_RedPointAccount != null)
            {
                m_RedPointAccount.gameObject.SetActive(false);
                // The account red point depends only on the local player's login platform and
                // grade, even when another player's page is shown.
                if((LocalPlayerDatabase.LoginPlatformID == 0) && (LocalPlayerDatabase.PlayerInfo.publicInfo.grade >= LocalPlayerDatabase.Settings.redPointAccountGradeLimit))
                {
                    m_RedPointAccount.gameObject.SetActive(true);
                }
            }
        }
    }

    void UpdateRelationCount()
    {
        if (m_OtherPlayerID != 0)
        {
            var req = new GameMessages.HttpRequestRelationCount();
            req.requestRoleID = m_OtherPlayerID;
            // The request object is captured, so its role ID can be compared with the player on
            // show when the reply arrives.
            GameHttpManager.Inst.Send<GameMessages.HttpResponseRelationCount>(req, (rsp) => {
                // Counts that come back after the page switched to another player are dropped.
                if (req.requestRoleID != m_OtherPlayerID)
                    return;
                m_OtherPlayerInfo.fansNum = rsp.fansNum;
                m_OtherPlayerInfo.followNum = rsp.followNum;
                m_OtherPlayerInfo.flowerTotalNum = rsp.flowerTotalNum;
                m_OtherPlayerInfo.flowerSenderNum = rsp.flowerSenderNum;
                MarkDirty();
            });
        }
        else
        {
            // In the local case the counts are not set here; the page depends on the local
            // database refresh.
            LocalPlayerDatabase.RefreshRelationCount();
        }
    }

    public void UseOtherPlayerInfo(uint playerID, GameMessages.HttpResponsePlayerInfo playerInfo)
    {
        m_OtherPlayerID = playerID;
        m_OtherPlayerInfo = playerInfo;
        // The nested info panel is switched at once; this page itself redraws on the next Update.
        m_PlayerInfoUI.UseOtherPlayerInfo(m_OtherPlayerInfo.publicInfo);
        MarkDirty();
    }

    public void OnClickWitness()
    {
        // Same as OnClickJoinRoom except that the last argument is false here.
        EnterMainGame.Inst.StartGame(GameLobbyUI.Inst.m_NameField.text, m_OtherPlayerID, false);
    }

    public void OnClickJoinRoom()
    {
        EnterMainGame.Inst.StartGame(GameLobbyUI.Inst.m_NameField.text, m_OtherPlayerID, true);
    }

    public void OnClickPhotoUI()
    {
        if(m_OtherPlayerID != 0)
        {
            var req = new GameMessages.HttpRequestPhotoList();
            req.requestRoleID = m_OtherPlayerID;
            GameHttpManager.Inst.Send<GameMessages.HttpResponsePhotoList>(req, (rsp) => {
                // The page is opened before the lookup, so CurrentPage is the photo page whose
                // MyPhotoUI receives the list.
                UILobby.Current.GoToPage(m_PhotoUI);
                UILobby.Current.CurrentPage().GetComponent<MyPhotoUI>().UseOtherPhotoList(m_OtherPlayerInfo.publicInfo, rsp);
            });
        }
        else
        {
            // For the local player, no list is handed over, so the photo page keeps whatever list
            // source it already has.
            UILobby.Current.GoToPage(m_PhotoUI);
        }
    }

    public void OnClickFlowerRank()
    {
        UILobby.Current.Popup(m_FlowerRankUI);
        // For the local player this passes ID 0 together with the cached info field.
        UILobby.Current.CurrentPopup().GetComponent<FlowerRankUI>().UseOtherPlayerInfo(m_OtherPlayerID, m_OtherPlayerInfo);
    }

    public void OnClickGradeInfo()
    {
        var grade = (m_OtherPlayerID != 0 ? m_OtherPlayerInfo.publicInfo.grade : LocalPlayerDatabase.PlayerInfo.publicInfo.grade);
        UILobby.Current.Popup(m_GradeInfoUI);
        UILobby.Current.CurrentPopup().GetComponent<GradeInfoUI>().SetGrade(grade);
    }

    public void ShowNotInGameTips()
    {
        UILobby.Current.ShowTips(Localization.TipsNotInGame, 1f);
    }
}
