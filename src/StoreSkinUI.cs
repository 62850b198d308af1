/*
 * Lists the skins currently on sale as StoreSkinItem entries under m_Content. Store or player-info
 * changes only set a dirty flag, so any number of them in a frame lead to one rebuild in the next
 * Update. A rebuild filters the store's skins by their sale window at server time, sorts them,
 * reuses or creates entries to match the count, and highlights the skin in use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreSkinUI : MonoBehaviour
{
    public Transform m_Content;
    public StoreSkinItem m_ItemPrefab;

    private List<StoreSkinItem> m_Items = new List<StoreSkinItem>();
    private List<GameMessages.SkinStoreItemInfo> m_OnSellItems = new List<GameMessages.SkinStoreItemInfo>();
    private bool m_Dirty = true;

    void Start()
    {
        // The prefab stays in the scene as a hidden template; copies are activated as they are
        // made.
        m_ItemPrefab.gameObject.SetActive(false);
        LocalPlayerDatabase.OnStoreInfoChanged += MarkDirty;
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;

        LocalPlayerDatabase.RefreshStore();
    }

    private void OnDestroy()
    {
        LocalPlayerDatabase.OnStoreInfoChanged -= MarkDirty;
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    void Update()
    {
        if (m_Dirty)
        {
            UpdateItems();
            m_Dirty = false;
        }
    }

    void MarkDirty()
    {
        m_Dirty = true;
    }

    void UpdateItems()
    {
        if (LocalPlayerDatabase.SkinStoreInfo != null)
        {
            int time = UtcTimeStamp.ServerTs;
            GameMessages.SkinStoreItemInfo[] skins = LocalPlayerDatabase.SkinStoreInfo.skins;
            m_OnSellItems.Clear();
            for (int i = 0; i < skins.Length; i++)
            {
                GameMessages.SkinStoreItemInfo skin = skins[i];
                // 没有开始时间或者在售卖时间内或者没有结束时间的才显示
                bool isStarted = (skin.sellStartTimeStamp <= 0) || (skin.sellStartTimeStamp > 0 && time >= skin.sellStartTimeStamp);
                // A start or end stamp of 0 or less means no limit on that side. Example: at
                // server time 100, a skin with start 50 and end 0 is shown, one with end 90 is
                // not.
                bool isEnded = (skin.sellEndTimeStamp <= 0) || (skin.sellEndTimeStamp > 0 && time <= skin.sellEndTimeStamp);
                if (isStarted && isEnded)
                {
                    m_OnSellItems.Add(skin);
                }
            }
            // 按优先级排序
            m_OnSellItems.Sort(new CompareSkinStoreItemInfo());

            ResizeItems(m_OnSellItems.Count);
            for (int i = 0; i < m_OnSellItems.Count; i++)
            {
                m_Items[i].UpdateInfo(this, m_OnSellItems[i]);
            }

            InitializeHighlight();
        }
    }

    /// <summary>
    /// Keeps existing entries and their order, appending clones of the prefab or destroying from
    /// the end until the count matches.
    /// </summary>
    void ResizeItems(int count)
    {
        // if skin num is too small, expand it
        while (m_Items.Count < count)
        {
            StoreSkinItem skinItem = GameObject.Instantiate(m_ItemPrefab);
            skinItem.gameObject.SetActive(true);
            skinItem.transform.SetParent(m_Content, false);
            m_Items.Add(skinItem);
        }
        // if skin num is too large, remove it
        while (m_Items.Count > count)
        {
            int index = m_Items.Count - 1;
            GameObject.Destroy(m_Items[index].gameObject);
            m_Items.RemoveAt(index);
        }
    }

    /// <summary>
    /// Highlights the entry whose skin is in use; if that skin isn't on sale, none is highlighted.
    /// </summary>
    void InitializeHighlight()
    {
        for (int i = 0; i < m_Items.Count; i++)
        {
            m_Items[i].m_IsHighlight = m_Items[i].IsSkinUsing();
        }
    }

    public void SetHighlight(StoreSkinItem item)
    {
        for (int i = 0; i < m_Items.Count; i++)
        {
            m_Items[i].m_IsHighlight = (m_Items[i] == item);
        }
    }

    private class CompareSkinStoreItemInfo : IComparer<GameMessages.SkinStoreItemInfo>
    {
        public int Compare(GameMessages.SkinStoreItemInfo x, GameMessages.SkinStoreItemInfo y)
        {
            // Ascending showPriority, and within equal priority descending skin ID. Example:
            // (priority 1, ID 3), (1, 7), (0, 2) sort to (0, 2), (1, 7), (1, 3).
            return (x.showPriority == y.showPriority) ? -x.skinID.CompareTo(y.skinID) : x.showPriority.CompareTo(y.showPriority);
        }
    }
}
