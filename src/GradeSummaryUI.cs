/*
 * Season summary popup. Its values are read once in Start from the stored grade summary: new
 * season start time, diamond and trophy rewards, and the last and new season grades.
 * OpenGradeRankRule opens the rank rules panel for the new season's rank.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradeSummaryUI : MonoBehaviour
{
    public Text m_NewStartTime;
    public Text m_DimandNum;
    public Text m_TrophyNum;
    public GradeItem m_LastGradeSummary;
    public GradeItem m_NewGradeSummary;
    public UIPopup m_GradeInfoUI;

    void Start()
    {
        m_NewStartTime.text = string.Format(Localization.NewSeasonStartTime, LocalPlayerDatabase.GradeSummaryInfo.newSeasonStartTime);
        m_DimandNum.text = string.Format(Localization.CountFormat, LocalPlayerDatabase.GradeSummaryInfo.rewardDiamond);
        m_TrophyNum.text = string.Format(Localization.CountFormat, LocalPlayerDatabase.GradeSummaryInfo.cupNum);
        m_LastGradeSummary.SetGrade(LocalPlayerDatabase.GradeSummaryInfo.lastSeasonRank);
        m_NewGradeSummary.SetGrade(LocalPlayerDatabase.GradeSummaryInfo.newSeasonRank);
    }

    public void OpenGradeRankRule()
    {
       int newSeasonRank = LocalPlayerDatabase.GradeSummaryInfo.newSeasonRank;
       UILobby.Current.Popup(m_GradeInfoUI);
       // SetGrade is called on the popup that was just opened, so the rules show the new season
       // rank, not the last one.
       UILobby.Current.CurrentPopup().GetComponent<GradeInfoUI>().SetGrade(newSeasonRank);
    }
}
