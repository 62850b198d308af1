/*
 * Runs the leaderboard screen: on entry both tab pages go back to their default tabs, and
 * switching list tabs empties every RankViewUI so that each one reloads from the top.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class RanksUI : UIEventListener
{
    //排行榜按钮
    public UITabPage m_RanksButtonTabPage;
    //排行榜列表
    public UITabPage m_RanksViewTabPage;

    private void Awake()
    {
        m_RanksViewTabPage.OnTabChanged.AddListener(OnTabChanged);
    }

    //当新页面选中时, 刷新新数据
    void OnTabChanged()
    {
        // Every tab's list is cleared, not only the newly selected one, so a tab opened again
        // later starts fresh.
        for (int i = 0; i < m_RanksViewTabPage.m_Buttons.Count; i++)
        {
            RankViewUI ranksUI = m_RanksViewTabPage.m_Buttons[i].m_TabContent.GetComponent<RankViewUI>();
            ranksUI.ClearItems();
        }
    }

    public override void OnEnterUI()
    {
        m_RanksButtonTabPage.SetSelectedTabIndex(m_RanksButtonTabPage.m_DefaultTabIndex);
        m_RanksViewTabPage.SetSelectedTabIndex(m_RanksViewTabPage.m_DefaultTabIndex);
    }
}
