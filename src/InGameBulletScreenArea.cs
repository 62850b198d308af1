/*
 * Queues incoming witness messages and, on a fixed timer, turns at most one per tick into a
 * scrolling text item. Each item is a copy of a hidden template, parented here and placed at the
 * right edge of this rect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameBulletScreenArea : GameNetBehaviour
{
    public GameObject m_InGameBulletSreenItem;
    private RectTransform m_RectTransform;
    public float m_ShowTimeInterval = 2.0f;

    private Queue<GameMessages.RpcWitnessWords> m_MsgList = new Queue<GameMessages.RpcWitnessWords>();
    // Use this for initialization
    void Start()
    {
        m_InGameBulletSreenItem.SetActive(false);
        m_RectTransform = GetComponent<RectTransform>();
        // Starts at once and repeats every m_ShowTimeInterval seconds; the interval is read only
        // here, so later edits don't change the rate.
        InvokeRepeating("ShowMsg", 0f, m_ShowTimeInterval);
    }

    void ShowMsg()
    {
        if (m_MsgList.Count > 0)
        {
            GameMessages.RpcWitnessWords msg = m_MsgList.Dequeue();
            if (m_InGameBulletSreenItem != null)
            {
                GameObject go = Instantiate(m_InGameBulletSreenItem);
                var rect = m_RectTransform.rect;
                go.SetActive(true);
                go.transform.SetParent(transform, false);
                float yPos = 0;
                // In witness mode items start at the top of the area (y equals the height);
                // otherwise they start at y = 0.
                if (GameRuntimeMP.WitnessMode)
                {
                    yPos = rect.height;
                }
                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(rect.width, yPos);
                // The table entry for the word ID supplies the format, and the sender name fills
                // {0}.
                string content = string.Format(LocalResources.BulletScreenTable.Get(msg.wordID).ContentOther, msg.name);
                go.transform.GetComponentInChildren<Text>().text = content;
            }
        }
    }

    public override void OnRpcWitnessWords(GameMessages.RpcWitnessWords msg)
    {
        m_MsgList.Enqueue(msg);
    }
}
