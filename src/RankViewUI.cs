/*
 * Shows one leaderboard as a scrolling list that loads pages from the server as the player scrolls
 * near the bottom. Update watches the scroll position and calls RequestRanks, whose HTTP reply
 * goes to OnHttpRanks. Each reply lists ranked players followed by one final entry for the local
 * player, which fills the fixed self row rather than a new list row. SetItemInfo fills either kind
 * of row and picks which columns to show from m_RankType. The count of created rows is also the
 * next start index, and ClearItems resets it along with both request flags, so the next Update
 * reloads from rank 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RankViewUI : UIEventListener
{
    //请求冲冠排行的类型

    public GameMessages.RankType m_RankType;
    /// <summary>
    /// Number of ranked rows asked for per page; a reply with fewer rows ends the loading.
    /// </summary>
    public int m_PullCount = 10;
    /// <summary>
    /// How close to the bottom, measured in viewport heights, scrolling must get before the next
    /// page is requested.
    /// </summary>
    public float m_PullThreshold = 1;

    public Transform m_Content; //ScrollRect 中包含列表元素的子节点
    public GameObject m_OtherItemTemplate;
    public ItemParams m_OtherItem;
    public GameObject m_SelfItemObject;
    public ItemParams m_SelfItem;
    public GameObject m_SelfNotInRankParam1;

    /// <summary>
    /// Rows created so far, in rank order; their count is both the next start index and the source
    /// of each new row's displayed rank.
    /// </summary>
    List<RectTransform> otherItems = new List<RectTransform>();
    RectTransform m_MaskerRectTransform;
    RectTransform m_ContentRectTransform;
    bool m_IsRequestRankRunning = false; //是否正在请求排行榜
    bool m_NoMoreRanks = false; //获取排行榜滚到底的标志

    [Serializable]
    public class ItemParams
    {
        public UIRankText m_Rank; //排行榜的排名数, 0==未上榜
        public RemoteTexture m_Icon; //玩家头像
        public UIStateImage m_Sex; //性别
        public Text m_Account; //玩家账号
        public PlayerSpaceButton m_PlayerSpaceButton;

        public GameObject m_Param1;
        public GameObject m_Param2;
    }

    private void Awake()
    {
        InitializeComponents();
        m_SelfItemObject.SetActive(false);
        m_OtherItemTemplate.SetActive(false);
    }

    private void Update()
    {
        // Only one page is in flight at a time, and none is asked for after a short page has ended
        // the list. For example, content 2000 high, a viewport of 500 and a threshold of 1 give
        // 2000 - 1000 = 1000, so scrolling past 1000, with 500 units of rows left below the view,
        // triggers a request.
        if (m_IsRequestRankRunning == false && m_NoMoreRanks == false)
        {
            //滚动条小于某个数, 继续拉取数据
            if (m_ContentRectTransform.anchoredPosition.y > (m_ContentRectTransform.rect.height - m_MaskerRectTransform.rect.height * (1 + m_PullThreshold)))
            {
                // With an empty list the content height is 0 and the right side is negative, so
                // the first page is requested at once: ranks 0 to 9 for a count of 10, then 10 to
                // 19.
                RequestRanks(otherItems.Count, otherItems.Count + m_PullCount - 1);
            }
        }
    }


    public void OnListVauleChange()
    {
        // Culls rows outside the viewport by comparing each row's edges, shifted by the scroll
        // offset, with the mask's top (0) and bottom (minus the mask height).
        float maskHight = m_MaskerRectTransform.rect.height;
        //减少绘制开支
        for (int i = 0; i < otherItems.Count; i++)
        {
            float minValue = otherItems[i].offsetMin.y + m_ContentRectTransform.anchoredPosition.y;
            float maxValue = otherItems[i].offsetMax.y + m_ContentRectTransform.anchoredPosition.y;

            // True when the row lies wholly above or below the visible area; those rows get their
            // content hidden.
            bool IsShow = minValue > 0 || maxValue < -maskHight;

            ActiveItem(otherItems[i].gameObject, !IsShow);
        }
    }

    void ActiveItem(GameObject target, bool isActive)
    {
        // Only the row's first child is toggled, so the row keeps its place and size in the
        // layout; the activeSelf check skips SetActive when nothing would change.
        GameObject arrow = target.transform.GetChild(0).gameObject;
        if (arrow.activeSelf != isActive)
        {
            arrow.SetActive(isActive);
        }
    }

    void RequestRanks(int startRank, int endRank)
    {
        GameMessages.HttpRequestRanks request = new GameMessages.HttpRequestRanks();
        request.rankType = (int)m_RankType;
        request.startID = startRank;
        request.endID = endRank;
        // Set before sending so that Update does not start a second request for the same page in
        // the following frames.
        m_IsRequestRankRunning = true;
        GameHttpManager.Inst.Send<GameMessages.HttpResponseRanks>(request, (rsp) =>
        {
            // A page that no longer starts where the list ends was asked for before ClearItems.
            if (startRank == otherItems.Count)
                OnHttpRanks(rsp);
        });
    }

    /// <summary>
    /// Lazily caches the content and viewport transforms, where the viewport is the content's
    /// parent. ClearItems also calls it, because ClearItems can run on a view whose Awake has not
    /// run yet, such as a tab page that was never shown.
    /// </summary>
    void InitializeComponents()
    {
        if (m_ContentRectTransform == null)
        {
            m_ContentRectTransform = m_Content.GetComponent<RectTransform>();
        }
        if (m_MaskerRectTransform == null)
        {
            m_MaskerRectTransform = m_Content.parent.GetComponent<RectTransform>();
        }
    }

    public override void OnExitUI()
    {
        ClearItems();
    }

    public void ClearItems()
    {
        InitializeComponents();
        // Resetting both flags lets Update start loading again from rank 0 on the next frame.
        m_NoMoreRanks = false;
        m_IsRequestRankRunning = false;
        // Scrolls back to the top so the emptied list starts at its first row.
        m_ContentRectTransform.anchoredPosition = Vector2.zero;
        for (int i = 0; i < otherItems.Count; i++)
        {
            UnityEngine.Object.Destroy(otherItems[i].gameObject);
        }
        otherItems.Clear();
    }

    void OnHttpRanks(GameMessages.HttpResponseRanks response)
    {
        // Every entry except the last becomes a list row; the last is the local player. Data is
        // written through m_OtherItem before the template is cloned. The rank shown is
        // otherItems.Count + 1, taken before the Add, so the first row reads 1 and the eleventh
        // reads 11.
        for (int i = 0; i < response.names.Length - 1; i++)
        {
            SetItemInfo(m_OtherItem, response, i);
            GameObject itemObject = UnityEngine.Object.Instantiate(m_OtherItemTemplate);
            itemObject.SetActive(true);
            itemObject.transform.SetParent(m_Content, false);
            otherItems.Add(itemObject.GetComponent<RectTransform>());
        }

        //为0时,不处理
        if (response.names.Length > 0)
        {
            m_SelfItemObject.SetActive(true);
            SetItemInfo(m_SelfItem, response, response.names.Length - 1);
        }

        // Example: 10 requested, 7 ranked entries plus self returned, and 7 < 10 stops loading. An
        // empty reply gives -1 and also stops it.
        if (response.names.Length - 1 < m_PullCount)
        {
            //本次拉取的数据小于规定数量, 认为拉完
            m_NoMoreRanks = true;
        }
        m_IsRequestRankRunning = false;

        Debug.Log(name + ":" + "OnHttpRanks");
    }

    void SetItemInfo(ItemParams itemParams, GameMessages.HttpResponseRanks info, int i)
    {
        // Day and week boards show two values, all-time and some other boards show one, and grade
        // boards render param1 through a GradeItem instead of as text.
        switch (m_RankType)
        {
            case GameMessages.RankType.CHAMPING_DAY_RANK:
            case GameMessages.RankType.KILL_DAY_RANK:
            case GameMessages.RankType.CHAMPING_WEEK_RANK:
            case GameMessages.RankType.KILL_WEEK_RANK:
            case GameMessages.RankType.FANS_DAY_RANK:
            case GameMessages.RankType.FANS_WEEK_RANK:
            case GameMessages.RankType.FLOWER_DAY_RANK:
            case GameMessages.RankType.FLOWER_WEEK_RANK:
                itemParams.m_Param1.GetComponent<Text>().text = info.param1[i].ToString(); //长度或者连胜数或击杀数或粉丝数
                itemParams.m_Param2.GetComponent<Text>().text = info.param2[i].ToString(); //绩点或击杀数
                break;
            case GameMessages.RankType.CHAMPING_ALL_RANK:
            case GameMessages.RankType.LENGTH_DAY_RANK:
            case GameMessages.RankType.LENGTH_ALL_RANK:
            case GameMessages.RankType.KILL_ALL_RANK:
            case GameMessages.RankType.LENGTH_WEEK_RANK:
            case GameMessages.RankType.GRADE_CUP_RANK:
            case GameMessages.RankType.FANS_ALL_RANK:
            case GameMessages.RankType.FLOWER_ALL_RANK:
                itemParams.m_Param1.GetComponent<Text>().text = info.param1[i].ToString(); //长度或者连胜数或击杀数或粉丝数
                break;
            case GameMessages.RankType.GRADE_RANK:
            case GameMessages.RankType.GRADE_LAST_RANK:
                itemParams.m_Param1.GetComponent<GradeItem>().SetGrade(info.param1[i]);
                break;
        }

        // The last entry describes the local player, whose rank comes from selfRank rather than
        // from list position; a selfRank of 0 means not ranked.
        if (i == info.names.Length - 1)
        {
            int selfRank = info.selfRank;
            if (selfRank == 0)
            {
                itemParams.m_Rank.m_Rank = Localization.NotInRank;
            }
            else
            {
                itemParams.m_Rank.m_Rank = selfRank.ToString();
            }

            // When a not-ranked placeholder exists, it takes the place of the param1 column
            // exactly while selfRank is 0.
            if (m_SelfNotInRankParam1 != null)
            {
                m_SelfNotInRankParam1.SetActive(selfRank == 0);
                itemParams.m_Param1.gameObject.SetActive(selfRank != 0);
            }


        }
        else
        {
            itemParams.m_Rank.m_Rank = (otherItems.Count + 1).ToString();
        }
        itemParams.m_Account.text = info.names[i];
        itemParams.m_Sex.state = info.sex[i];
        string iconURL;
        // For the logged-in player the locally stored icon URL is used instead of the one in the
        // response.
        if (info.roleID[i] == LocalPlayerDatabase.LoginInfo.roleID)
        {
            iconURL = LocalPlayerDatabase.PlayerInfo.publicInfo.iconURL;
        }
        else
        {
            iconURL = info.icons[i];
        }
        itemParams.m_Icon.gameObject.GetComponent<RemoteTexture>().SetTexture(iconURL);
        if (itemParams.m_PlayerSpaceButton != null)
        {
            itemParams.m_PlayerSpaceButton.SetPlayerID(info.roleID[i]);
        }
    }
}
