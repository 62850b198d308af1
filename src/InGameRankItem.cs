/*
 * Holds the rank, score and name widgets of one leaderboard row.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameRankItem : MonoBehaviour
{
    public UIRankText m_Rank;
    public Text m_Score;
    public Text m_SlitherName;
}
