/*
 * Fills the end-of-match summary once in Start from results held by GameRuntimeMP and names looked
 * up on InGameSceneMP. The local stats first show a waiting placeholder, ranked players become
 * rows cloned from a hidden template, and the last rank entry goes to the MVP item. If a self-rank
 * record is present, it then replaces the placeholders.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InGameSummaryUI : MonoBehaviour
{
    public Text m_MyName;

    public UIRankText m_MyRank;

    public Text m_MyLength;
    public Text m_MyMaxLength;
    public Text m_MyKill;

    public Text m_RewardCount;
    public GameObject m_Reward;

    public PlayerInfoUI m_PlayerInfoUI;

    public InGameOtherResultItem m_ResultItemTemplate;
    public InGameOtherResultItem m_MVPItem;
    public Transform m_Content;

    public string m_Waiting;

    void Start()
    {
        // The gameplay scene root is hidden so only the summary shows.
        InGameSceneMP.Inst.gameObject.SetActive(false);
        m_ResultItemTemplate.gameObject.SetActive(false);

        uint myID = InGameSceneMP.Inst.NativeLocalPlayerID;
        GameMessages.NameInfo self = InGameSceneMP.Inst.GetNameInfo(myID);

        StatisticsReport.Inst.ActiveStat("InGameUI_Summary");

        m_MyName.text = self.name;
        
        m_MyRank.m_Rank = m_Waiting;

        m_MyLength.text = m_Waiting;
        m_MyMaxLength.text = m_Waiting;
        m_MyKill.text = m_Waiting;

        // In witness mode there is no reward to show, so the reward panel is hidden and the player
        // info shows the watched player's public info.
        if (GameRuntimeMP.WitnessMode)
        {
            m_Reward.gameObject.SetActive(false);
            m_PlayerInfoUI.UseOtherPlayerInfo(self.publicInfo);
        }
        else
        {
            m_Reward.gameObject.SetActive(true);
            
            m_RewardCount.text = string.Format( Localization.CountFormat , GameRuntimeMP.GameRewards.rewardCoins);
        }

        // Every entry but the last becomes a row ranked by index plus one, so index 0 shows rank
        // 1. Entries with no name info are skipped, yet later rows keep their index-based rank, so
        // a gap in the numbers can appear.
        for (int i = 0; i < GameRuntimeMP.GameOverRanks.ranks.Length - 1; ++i)
        {
            GameMessages.PlayerSummaryInfo item = GameRuntimeMP.GameOverRanks.ranks[i];
            GameMessages.NameInfo name = InGameSceneMP.Inst.GetNameInfo(item.id);
            if (name == null)
            {
                continue;
            }

            InGameOtherResultItem result = GameObject.Instantiate(m_ResultItemTemplate);
            result.gameObject.SetActive(true);
            result.transform.SetParent(m_Content, false);

            result.SetInfo(item, name, i + 1, item.id);
        }

        GameMessages.PlayerSummaryInfo mvpItem = GameRuntimeMP.GameOverRanks.ranks[GameRuntimeMP.GameOverRanks.ranks.Length - 1];
        GameMessages.NameInfo mvpName = InGameSceneMP.Inst.GetNameInfo(mvpItem.id);
        m_MVPItem.SetInfo(mvpItem, mvpName, 0, mvpItem.id);
        
        // Without a self-rank record the waiting placeholders stay on screen.
        if (GameRuntimeMP.GameOverSelfRank != null)
        {
            GameMessages.PlayerSummaryInfo self2 = GameRuntimeMP.GameOverSelfRank.rank;
            m_MyRank.m_Rank = string.Format( Localization.RankFormat, self2.rank);

            // Lengths are floored, so 12.9 shows as 12.
            m_MyLength.text = Mathf.FloorToInt(self2.length).ToString();
            m_MyMaxLength.text = Mathf.FloorToInt(self2.maxLength).ToString();
            m_MyKill.text = self2.totalKillCount.ToString();
        }
        
    }


    public void BackToLobdy()
    {
        SceneManager.LoadScene("Lobby");
    }

}
