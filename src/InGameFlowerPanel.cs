/*
 * Tracks flower gifts from witness messages, keeping one counter item per sender. Each item is
 * held both in a dictionary keyed by sender ID and in an ordered list capped at m_ListCount. A new
 * sender beyond the cap evicts the oldest entry. Items remove themselves through ClearFlowerItem,
 * which drops them from both collections, and Update shows any item whose count has reached
 * m_FlowerShowNum.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameFlowerPanel : GameNetBehaviour
{
    public static InGameFlowerPanel Inst;
    public GameObject m_FlowerItem;
    private Dictionary<uint, GameObject> itemDic = new Dictionary<uint, GameObject>();
    private List<GameObject> flowerList = new List<GameObject>();
    public int m_ListCount = 3;
    public int m_FlowerShowNum = 5;
    void Start()
    {
        // Set in Start, so items can call back through Inst only after this has run.
        Inst = this;
        // Copies of the template are therefore created inactive and stay hidden until shown.
        m_FlowerItem.SetActive(false);
    }

    void Update()
    {
        if (flowerList.Count > 0)
        {
            for (int i = 0; i < flowerList.Count; i++)
            {
                GameObject go = flowerList[i];
                if (go != null)
                {
                    var flowerItem = go.GetComponent<InGameFlowerItem>();
                    if (flowerItem.m_Num >= m_FlowerShowNum)
                    {
                        flowerItem.Show();
                    }
                }
            }
        }
    }

    public override void OnRpcWitnessWords(GameMessages.RpcWitnessWords msg)
    {
        // Only word ID 0 counts as a flower; other words are ignored here.
        if (msg.wordID == 0)
        {
            if (FindSender(msg.id))
            {
                itemDic[msg.id].GetComponent<InGameFlowerItem>().AddNum();
            }
            else
            {
                if (flowerList.Count >= m_ListCount)
                {
                    GameObject go = flowerList[0];
                    if (go != null)
                    {
                        // RemoveSelf calls back into ClearFlowerItem, which removes the item from
                        // the list and the dictionary before the new item is added.
                        go.GetComponent<InGameFlowerItem>().RemoveSelf();
                    }
                    else
                    {
                        // A destroyed item leaves a null slot, and dropping it frees room.
                        flowerList.RemoveAt(0);
                    }
                }
                GameObject temp = Instantiate(m_FlowerItem);
                // Starts at 1; with the default threshold of 5, the fifth gift from the same
                // sender makes the item visible.
                temp.GetComponent<InGameFlowerItem>().InitData(msg.id, msg.name, 1);
                temp.transform.SetParent(transform, false);
                itemDic[msg.id] = temp;
                flowerList.Add(temp);
            }
        }
    }

    public void ClearFlowerItem(uint playeID)
    {
        // Removes only the first list entry with this ID.
        for (int i = 0; i < flowerList.Count; i++)
        {
            GameObject go = flowerList[i];
            if (go.GetComponent<InGameFlowerItem>().m_ID == playeID)
            {
                flowerList.RemoveAt(i);
                break;
            }
        }
        if (itemDic.ContainsKey(playeID))
        {
            itemDic.Remove(playeID);
        }
    }

    private bool FindSender(uint PlayerID)
    {
        return itemDic.ContainsKey(PlayerID);
    }
}
