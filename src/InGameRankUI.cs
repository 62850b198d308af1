/*
 * Keeps an in-game leaderboard of ten rows plus a separate row for the local player. Awake builds
 * the ten rows in white and the player row in green under m_MyRank. OnRankSync rewrites the rows
 * from each server rank message, colours the local player's entry green and hides the player row
 * when that entry is in the top ten. Update refreshes the player row's score and rank, writing
 * text only when a value changes, and shows dashes while there is no live, ranked player.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class InGameRankUI : GameNetBehaviour
{
    /// <summary>
    /// The row count is fixed at ten; entries past this in a rank message are ignored.
    /// </summary>
    const int TOP_NUM = 10;
    public InGameRankItem m_RankItemPrefab;
    public GameObject m_MyRank;


    InGameRankItem m_MyRankItem;
    List<InGameRankItem> m_CacheList = new List<InGameRankItem>();
    bool foundMe;


    void Awake()
    {
        base.Awake();
        m_RankItemPrefab.gameObject.SetActive(false);
        for (var i=0; i < TOP_NUM;i++)
        {
            var item = Instantiate<InGameRankItem>(m_RankItemPrefab);
            item.gameObject.SetActive(true);
            item.transform.SetParent(transform, false);
            item.m_Rank.m_Rank = string.Empty;
            item.m_Score.text = string.Empty;
            item.m_SlitherName.text = string.Empty;
            // The chained assignment sets all three widget colours to white in one statement.
            item.m_Rank.m_Color = item.m_SlitherName.color = item.m_Score.color = Color.white;
            m_CacheList.Add(item);
        }

        var rankItem = Instantiate<InGameRankItem>(m_RankItemPrefab);
        rankItem.gameObject.SetActive(true);
        rankItem.transform.SetParent(m_MyRank.transform,false);
        rankItem.m_Rank.m_Rank = string.Empty;
        rankItem.m_Score.text = string.Empty;
        rankItem.m_SlitherName.text = string.Empty;
        // The player row is always green, which tells it apart from the white top-ten rows.
        rankItem.m_Rank.m_Color = rankItem.m_SlitherName.color = rankItem.m_Score.color = Color.green;
        m_MyRankItem = rankItem;

    }

    /// <summary>
    /// Last written score and rank, compared so unchanged values are not rewritten every frame.
    /// </summary>
    int preScore;
    int preRank;
    void Update()
    {
        if (PlayerController.Inst == null || PlayerController.Inst.Body.Dying || PlayerController.Inst.Snake.Rank==0)
        {
            m_MyRankItem.m_Score.text = "-";
            m_MyRankItem.m_Rank.m_Rank = "-";
            // The dash replaced the last written values, so the next ones are written again.
            preScore = preRank = -1;
        }
        else
        {
            // Live length is floored, e.g. 123.7 gives 123. Once a game-over summary exists, its
            // length and rank replace the live values.
            int finalScore = Mathf.FloorToInt(PlayerController.Inst.Snake.Length);
            int selfRank = PlayerController.Inst.Snake.Rank;
            var self = InGameOverUI.GetPlayerSummaryInfo(ref selfRank);
            if (self!=null)
            {
                finalScore = Mathf.FloorToInt(self.length);
            }

            if (finalScore!=preScore)
            {
                preScore = finalScore;
                m_MyRankItem.m_Score.text = finalScore.ToString();
            }
            if (selfRank!=preRank)
            {
                preRank = selfRank;
                m_MyRankItem.m_Rank.m_Rank = selfRank.ToString();
            }

        }

        // The name is written once, the first time the row is empty while a player exists.
        if (PlayerController.Inst != null && m_MyRankItem.m_SlitherName.text.Length==0)
        {
            m_MyRankItem.m_SlitherName.text = PlayerController.Inst.Snake.Name;
        }

    }

    public override void OnRankSync(GameMessages.RpcRankSync m)
    {
        foundMe = false;
        for (var i = 0; i < m.topRanks.Length;++i)
        {
            if (i<TOP_NUM)
            {
                m_CacheList[i].m_Rank.m_Rank = (i + 1).ToString();
                m_CacheList[i].m_Score.text = Mathf.FloorToInt(m.topRanks[i].score).ToString();
                if (GameRuntimeMP.TeamMode)
                {
                    // Team entries show the team name with its member count, e.g. "Red(3)", and
                    // the id is read as a team index.
                    m_CacheList[i].m_SlitherName.text = string.Format("{0}({1})", InGameSceneMP.Inst.GetTeamInfo((int)m.topRanks[i].id).name, m.topRanks[i].slitherNum);
                }
                else if (InGameSceneMP.Inst!=null)
                {
                    // Names come from the multiplayer scene's name info when it exists, otherwise
                    // from the slither found in the local scene; a missing name leaves the cell
                    // empty.
                    var nameInfo = InGameSceneMP.Inst.GetNameInfo(m.topRanks[i].id);
                    m_CacheList[i].m_SlitherName.text = nameInfo != null ? nameInfo.name : string.Empty;
                }
                else
                {
                    var slither = InGameScene.Inst.FindSlither(m.topRanks[i].id);
                    m_CacheList[i].m_SlitherName.text = slither!= null ? slither.Name : string.Empty;
                }

                var item = m_CacheList[i];
                if (m.topRanks[i].id == InGameScene.Inst.NativeLocalPlayerID)
                {
                    item.m_Rank.m_Color = item.m_SlitherName.color = item.m_Score.color = Color.green;
                    foundMe = true;
                }
                else
                {
                    item.m_Rank.m_Color = item.m_SlitherName.color = item.m_Score.color = Color.white;
                }
            }
        }
        // The player row is redundant when the local player already appears among the top ten
        // rows.
        m_MyRank.SetActive(!foundMe);

        if (TOP_NUM>m.topRanks.Length)
        {
            // Rows with no entry in this message are blanked, e.g. a list of 7 clears rows 7 to 9.
            for (var i = m.topRanks.Length; i <TOP_NUM;++i)
            {
                m_CacheList[i].m_Rank.m_Rank = string.Empty;
                m_CacheList[i].m_Score.text = string.Empty;
                m_CacheList[i].m_SlitherName.text = string.Empty;
            }
        }
    }
}
