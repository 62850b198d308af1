/*
 * Paged list of players who sent flowers, either to the local player or to another player given
 * through UseOtherPlayerInfo. Changes only set a dirty flag. The next Update turns that flag into
 * a single page request, which first recomputes the totals and page count and then asks the server
 * for one page of entries. The response rebuilds the rows from m_ItemTemplate. While the UI is
 * entered, player-info changes refresh the totals and page count.
 */
using System.Collections.Generic;
using GameMessages;
using UnityEngine;
using UnityEngine.UI;

public class FlowerRankUI : UIEventListener
{
    public Text m_TotalNum;
    public UIPageSelector m_PageSelector;
    public int m_ItemNumPerPage = 8;
    public FlowerRankItem m_ItemTemplate;
    public Transform m_Content;
    public GameObject m_Empty;
    public GameObject m_NoneEmpty;
    
    private bool dirty = false;
    
    private uint flowerTargetID = 0;
    private HttpResponsePlayerInfo flowerHttpResponsePlayerInfo;

    private readonly List<FlowerRankItem> items = new List<FlowerRankItem>();

    private void Awake()
    {
        m_ItemTemplate.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Several MarkDirty calls within one frame still lead to just one request.
        if (dirty)
        {
            RequestPageContent();
            dirty = false;
        }
    }

    private void RequestPageContent()
    {
        UpdatePageInfo();
        if (m_PageSelector.PageCount > 0)
        {
            var req = new HttpRequestFlowerDetails();
            req.requestRoleID = flowerTargetID != 0 ? flowerTargetID : LocalPlayerDatabase.LoginInfo.roleID;
            // Entry IDs are 1-based and inclusive. With 8 items per page, page 2 asks for IDs 9
            // through 16.
            req.startID = (m_PageSelector.CurrentPage - 1)*m_ItemNumPerPage + 1;
            req.endID = req.startID + m_ItemNumPerPage - 1;
            GameHttpManager.Inst.Send<HttpResponseFlowerDetails>(req, UpdateContent);
           m_Empty.SetActive(false);
           m_NoneEmpty.SetActive(true);
        }
        else
        {
            m_Empty.SetActive(true);
            m_NoneEmpty.SetActive(false);
        }
    }

    private void UpdateContent(HttpResponseFlowerDetails info)
    {
        ClearItems();
        for (int i = 0; i < info.publicInfo.Length; i++)
        {
            var item = Instantiate(m_ItemTemplate);
            // The three response arrays are read at the same index, so they must be the same
            // length and in the same order.
            item.SetInfo(info.publicInfo[i], info.flowerNum[i],info.roleID[i]);
            item.gameObject.SetActive(true);
            item.gameObject.transform.SetParent(m_Content,false);
            items.Add(item);
        }
        Debug.Log(name+":UpdateContent");
    }

    private void UpdatePageInfo()
    {
        
        // A nonzero target ID means the totals come from the stored response of the other player,
        // so UseOtherPlayerInfo must have supplied it.
        var info=flowerTargetID!= 0? flowerHttpResponsePlayerInfo :LocalPlayerDatabase.PlayerInfo;
        m_TotalNum.text =string.Format(Localization.FlowerReceiveNumFormat,info.flowerTotalNum);

        
        // This is ceiling division. For example, 17 senders at 8 per page gives (17 + 7) / 8 = 3
        // pages, and 0 senders gives 0 pages, which hides the selector and shows the empty view.
        int pageNum = (info.flowerSenderNum + m_ItemNumPerPage-1) / m_ItemNumPerPage;
        m_PageSelector.SetPageNum(m_PageSelector.CurrentPage, pageNum);
        m_PageSelector.gameObject.SetActive(pageNum > 0);
    }

    private void ClearItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();
    }

    public void UseOtherPlayerInfo(uint roleID,HttpResponsePlayerInfo httpResponsePlayerInfo)
    {
        flowerTargetID = roleID;
        flowerHttpResponsePlayerInfo = httpResponsePlayerInfo;
        MarkDirty();
    }

    public override void OnEnterUI()
    {
        ClearItems();
        m_PageSelector.SetPageNum(1, m_PageSelector.PageCount);
        LocalPlayerDatabase.OnPlayerInfoChanged += UpdatePageInfo;
        MarkDirty();
    }

    public override void OnExitUI()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= UpdatePageInfo;
    }

    public void MarkDirty()
    {
        dirty = true;
    }
}
