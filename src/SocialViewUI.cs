/*
 * Shows a player's follow, fan or search results as a list of item rows instantiated from a
 * template and filled from HTTP responses. With a page selector assigned it works page by page: a
 * dirty flag makes Update recompute the page count from the local player's totals and request that
 * page's range. Without one it pulls more rows as the list is scrolled near its end, guarded by
 * m_bRequesting and m_bReachBottom. ClearItems resets all of this, and it runs on leaving the UI,
 * before a search and whenever the follow list changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialViewUI : UIEventListener
{
    public GameMessages.FollowType m_FollowType;
    public Transform m_Content;
    public GameObject m_ItemTemplate;
    public InputField m_SearchAccountName;
    public UIPageSelector m_PageSelector;

    private RectTransform m_ListRect;
    private RectTransform m_ViewPortRect;
    /// <summary>
    /// Set while a follow request is outstanding, so auto-pull doesn't send it again every frame;
    /// cleared by UpdateContent and ClearItems.
    /// </summary>
    private bool m_bRequesting;
    /// <summary>
    /// Set once a response returns fewer rows than m_PullCount, which stops further auto-pulls
    /// until ClearItems.
    /// </summary>
    private bool m_bReachBottom;
    private List<RectTransform> m_Items = new List<RectTransform>();
    // Starts dirty so the first open loads its page.
    private bool m_bPageDirty = true;

    // indicate how many items in each page, will request entries summary when player scroll to the bottom
    public int m_ItemNumPerPage = 5;
    // indicate how many browsing histories to request on the next request
    public int m_PullCount = 10;
    // threshold to trigger pull, 0 bound at pull bottom and 1 bound at pull top
    public float m_PullThreshold = 1.0f;

    private void Awake()
    {
        InitializeComponents();

        m_ItemTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Caches the list and viewport rects on first need; ClearItems calls it too, so it works even
    /// if it runs before Awake.
    /// </summary>
    private void InitializeComponents()
    {
        if (m_ListRect == null)
        {
            m_ListRect = m_Content.GetComponent<RectTransform>();
        }
        if (m_ViewPortRect == null)
        {
            m_ViewPortRect = m_Content.parent.GetComponent<RectTransform>();
        }
    }

    void Update()
    {
        if (m_PageSelector != null)
        {
            if (m_bPageDirty)
            {
                UpdatePageInfo();
                if (m_PageSelector.PageCount > 0)
                {
                    // Pages start at 1 and the requested IDs are 1-based and inclusive. Example:
                    // page 3 with 5 items per page requests 11 to 15.
                    int startIndex = (m_PageSelector.CurrentPage - 1) * m_ItemNumPerPage + 1;
                    int endIndex = startIndex + m_ItemNumPerPage - 1;
                    RequestPageContent(startIndex, endIndex);
                }
                m_bPageDirty = false;
            }
        }
        else
        {
            // auto pull version
            if (!m_bRequesting && !m_bReachBottom)
            {
                // Pulls once the scroll offset is within (1 + m_PullThreshold) viewport heights of
                // the list's end. Example: list height 1000, viewport 300 and threshold 1 trigger
                // above 400. The next range starts at the current row count, so 10 rows and
                // m_PullCount 10 request 10 to 20.
                if (m_ListRect.anchoredPosition.y > m_ListRect.rect.height - m_ViewPortRect.rect.height * (1 + m_PullThreshold))
                {
                    RequestPageContent(m_Items.Count, m_Items.Count + m_PullCount);
                }
            }
        }
    }

    public override void OnEnterUI()
    {
        // Follow-list changes throw away the rows and mark the page dirty so Update reloads it;
        // player-info changes only recompute the page count.
        LocalPlayerDatabase.OnFollowListChanged += ClearItems;
        LocalPlayerDatabase.OnPlayerInfoChanged += UpdatePageInfo;

        LocalPlayerDatabase.RefreshRelationCount();
    }

    public override void OnExitUI()
    {
        LocalPlayerDatabase.OnFollowListChanged -= ClearItems;
        LocalPlayerDatabase.OnPlayerInfoChanged -= UpdatePageInfo;

        ClearItems();
    }

    void RequestPageContent(int startIndex, int endIndex)
    {
        // In SEARCH mode nothing is sent here, so only OnClickSearch fills the list.
        if (m_FollowType != GameMessages.FollowType.SEARCH)
        {
            GameMessages.HttpRequestFollowDetails request = new GameMessages.HttpRequestFollowDetails();
            request.followType = (int)m_FollowType;
            request.startID = startIndex;
            request.endID = endIndex;
            m_bRequesting = true;
            GameHttpManager.Inst.Send<GameMessages.HttpResponseFollowDetails>(request, UpdateContent);
        }
    }

    /// <summary>
    /// Hides the visuals of rows outside the viewport and shows those inside. Row offsets are
    /// shifted by the scroll offset into viewport space, where 0 is the top and -height the bottom.
    /// Example: viewport 300, row offsets -150 to -50 and scroll 100 give -50 to 50, which
    /// overlaps, so the row stays shown.
    /// </summary>
    public void OnListVauleChange()
    {
        float height = m_ViewPortRect.rect.height;
        for (int i = 0; i < m_Items.Count; i++)
        {
            float itemMinY = m_Items[i].offsetMin.y + m_ListRect.anchoredPosition.y;
            float itemMaxY = m_Items[i].offsetMax.y + m_ListRect.anchoredPosition.y;
            bool isItemInvisible = itemMinY > 0 || itemMaxY < -height;
            ActiveItem(m_Items[i].gameObject, !isItemInvisible);
        }
    }

    /// <summary>
    /// Only the row's first child is toggled; the row object itself stays active.
    /// </summary>
    void ActiveItem(GameObject item, bool value)
    {
        GameObject circle = item.transform.GetChild(0).gameObject;
        // 如果状态相同，则不再设置激活状态
        if (circle.activeSelf != value)
        {
            circle.SetActive(value);
        }
    }

    void UpdateContent(GameMessages.HttpResponseFollowDetails followInfo)
    {
        if (followInfo.roleID == null)
        {
            return;
        }

        for (int i = 0; i < followInfo.roleID.Length; i++)
        {
            GameObject obj = GameObject.Instantiate(m_ItemTemplate);
            int historyIndex;
            // The index is zero-based: in page mode, page 2 with 5 per page gives 5 for the first
            // row; in auto-pull mode it is the row count before this row is added.
            if (m_PageSelector != null)
            {
                historyIndex = (m_PageSelector.CurrentPage - 1) * m_ItemNumPerPage + i;
            }
            else
            {
                historyIndex = m_Items.Count;
            }
            obj.GetComponent<SocialItem>().SetInfo(followInfo, i, historyIndex, this.m_FollowType);
            obj.gameObject.SetActive(true);
            obj.gameObject.transform.SetParent(m_Content, false);
            m_Items.Add(obj.GetComponent<RectTransform>());
        }

        // if the request count more than items we receive, that indicate the content has reach the bottom
        if (followInfo.roleID.Length < m_PullCount)
        {
            m_bReachBottom = true;
        }

        m_bRequesting = false;

        Debug.Log(name + ":UpdateContent");
    }
    public void ClearItems()
    {
        InitializeComponents();

        m_bReachBottom = false;
        m_bRequesting = false;
        m_bPageDirty = true;

        // Scrolls back to the top so the next page or pull starts from an empty, unscrolled list.
        m_ListRect.anchoredPosition = Vector2.zero;
        for (int i = 0; i < m_Items.Count; i++)
        {
            GameObject.Destroy(m_Items[i].gameObject);
        }
        m_Items.Clear();
    }

    /// <summary>
    /// Goes back to page 1 and keeps the page count.
    /// </summary>
    public void ResetPageIndex()
    {
        if (m_PageSelector != null)
        {
            m_PageSelector.SetPageNum(1, m_PageSelector.PageCount);
        }
    }

    void UpdatePageInfo()
    {
        if (m_PageSelector != null)
        {
            int pageCount = 0;
            if (m_FollowType == GameMessages.FollowType.FOLLOW)
            {
                // Ceiling division. Example: 12 follows at 5 per page give (12 + 4) / 5 = 3 pages;
                // 0 gives 0 pages, which hides the selector and makes Update skip the request.
                pageCount = (LocalPlayerDatabase.PlayerInfo.followNum + m_ItemNumPerPage - 1) / m_ItemNumPerPage;
            }
            else if (m_FollowType == GameMessages.FollowType.FANS)
            {
                pageCount = (LocalPlayerDatabase.PlayerInfo.fansNum + m_ItemNumPerPage - 1) / m_ItemNumPerPage;
            }
            else
            {
                pageCount = 0;
            }
            m_PageSelector.SetPageNum(m_PageSelector.CurrentPage, pageCount);
            m_PageSelector.gameObject.SetActive(pageCount > 0);
        }
    }

    public void OnClickSearch()
    {
        // Only a name that passes validation clears the list and sends the search; the response is
        // shown by the same UpdateContent as follow pages.
        if (GameSettings.Inst.ValidateName(m_SearchAccountName.text))
        {
            ClearItems();

            GameMessages.HttpRequestSearchAccount request = new GameMessages.HttpRequestSearchAccount();
            request.searchAccountName = m_SearchAccountName.text;
            GameHttpManager.Inst.Send<GameMessages.HttpResponseFollowDetails>(request, UpdateContent);
        }
    }
}
