/*
 * Drives the social screen, which shows follow and fan counts above a tab page of SocialViewUI
 * lists. A player info change only sets a dirty flag, which Update turns into one refresh per
 * frame. Switching tabs clears every list and resets its paging. A tab index stored through the
 * static SetActiveTab is applied on the next OnEnterUI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SocialUI : UIEventListener
{
    //关注, 粉丝
    public Text m_Follow;
    public Text m_Fans;
    public UITabPage m_TabPage;

    /// <summary>
    /// Static, so a value set before the screen opens stays until it is entered; -1 means nothing
    /// is pending.
    /// </summary>
    private static int s_CachedActiveTabIndex = -1; //刚进入游戏前临时缓存名单序号,进入界面后清零

    private void Awake()
    {
        m_TabPage.OnTabChanged.AddListener(OnTabChanged);
    }

    //当新页面选中时, 刷新新数据
    void OnTabChanged()
    {
        for (int i = 0; i < m_TabPage.m_Buttons.Count; i++)
        {
            SocialViewUI socialUI = m_TabPage.m_Buttons[i].m_TabContent.GetComponent<SocialViewUI>();
            socialUI.ClearItems();
            socialUI.ResetPageIndex();
        }
    }

    bool m_IsMarkDirty = false;

    /// <summary>
    /// Several change events in one frame lead to a single UpdateItems call in Update.
    /// </summary>
    void MarkDirty()
    {
        m_IsMarkDirty = true;
    }

    private void Update()
    {
        if (m_IsMarkDirty)
        {
            UpdateItems();
            m_IsMarkDirty = false;
        }
    }

    public override void OnEnterUI()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
        // Counts are refreshed directly on entry, because the subscription above only reacts to
        // later changes.
        UpdateItems();
        UpdateTabIndex();
    }

    public override void OnExitUI()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    void UpdateItems()
    {
        m_Follow.text = string.Format(Localization.FollowNumFormat, LocalPlayerDatabase.PlayerInfo.followNum);
        m_Fans.text = string.Format(Localization.FansNumFormat, LocalPlayerDatabase.PlayerInfo.fansNum);
    }

    void UpdateTabIndex()
    {
        if(s_CachedActiveTabIndex != -1)
        {
            m_TabPage.SetSelectedTabIndex(s_CachedActiveTabIndex);
            // Reset so that later entries keep the tab page's own selection.
            s_CachedActiveTabIndex = -1;
        }
    }

    public void SetActiveTab(int activeTabIndex)
    {
        s_CachedActiveTabIndex = activeTabIndex;
    }
}
