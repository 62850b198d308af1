/*
 * Shows system announcements received over the network one at a time. The RPC override only queues
 * messages, and Update starts the next one only while m_IsShowing is false. The tween chain in
 * Show clears that flag after a scale-in, a three-second hold and a fade-out, so announcements
 * never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class InGameSysInfo : GameNetBehaviour
{
    public GameObject m_Content;

    private Queue<GameMessages.RpcSysInfoWords> m_MessageQueue = new Queue<GameMessages.RpcSysInfoWords>();
    private bool m_IsShowing;

    public FollowStateItem m_FollowStatus;
    private uint m_PlayerID;
    private string m_PlayerName;

    void Start()
    {
        m_Content.SetActive(false);
    }

    void Update()
    {
        if (m_MessageQueue.Count > 0 && m_IsShowing == false)
        {
            m_IsShowing = true;

            GameMessages.RpcSysInfoWords msg = m_MessageQueue.Dequeue();
            Show(msg);
        }
    }

    void ResetContent(GameMessages.RpcSysInfoWords msg)
    {
        m_Content.SetActive(true);
        // Each message restarts from 1.5x scale and full opacity, since the previous one ended
        // faded out; Show then tweens the scale down to 1.
        m_Content.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        m_Content.transform.GetComponent<CanvasGroup>().DOFade(1f, 0f);

        // Only messages carrying exactly two names and two IDs update the text and the follow
        // button; any other message still animates, but with the previous text.
        if (msg.names.Length == 2
            && msg.playerIDs.Length == 2)
        {
            string firstName = (string)msg.names[0];
            string secondName = (string)msg.names[1];
            uint firstID = msg.playerIDs[0];

            m_PlayerID = firstID;
            m_PlayerName = firstName;

            int param = (int)msg.param;
            string text = "";

            // Word ID 16 formats with both names and the parameter, 17 with the first name only,
            // and every other ID with the first name and the parameter.
            if (msg.wordID == 16)
            {
                text = string.Format(LocalResources.BulletScreenTable.Get(msg.wordID).ContentOther, firstName, secondName, param);
            }
            else if (msg.wordID == 17)
            {
                text = string.Format(LocalResources.BulletScreenTable.Get(msg.wordID).ContentOther, firstName);
            }
            else
            {
                text = string.Format(LocalResources.BulletScreenTable.Get(msg.wordID).ContentOther, firstName, param);
            }

            m_Content.transform.GetChild(0).GetComponent<Text>().text = text;

            m_FollowStatus.SetFollowInfo(m_PlayerID, m_PlayerName);
        }
    }

    void Show(GameMessages.RpcSysInfoWords msg)
    {
        ResetContent(msg);
        m_Content.transform.DOScale(1f, 0.5f).OnComplete(() =>
        {
            m_Content.transform.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).SetDelay(3).OnComplete(() =>
            {
                m_IsShowing = false;
            });
        });
    }

    //════════ Overriden methods ════════
    public override void OnRpcSysInfoWords(GameMessages.RpcSysInfoWords msg)
    {
        m_MessageQueue.Enqueue(msg);
    }
}
