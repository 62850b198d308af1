/*
 * Draws the minimap. Markers for other snakes come from sync messages, the local player's marker
 * comes from its head position every frame, and a death marker fades out after a kill. Other
 * markers come from a pool that grows to the largest count seen and never shrinks, with unused
 * entries hidden. All markers map world positions into this rect the same way, with y measured
 * down from the top.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InGameMiniMap : GameNetBehaviour
{
    public GameObject m_MiniPlayer;
    public GameObject m_MiniDeadPlayer;
    public GameObject m_MiniOtherTemplate;
    public Color m_RankFirstColor;
    public Color m_RankOtherColor;
    public float m_DeadRemainTime = 5.0f;
    public float m_DeadFadeTime = 2.0f;
    private RectTransform m_RecTransform;
    private List<GameObject> m_MiniOthers = new List<GameObject>();
    /// <summary>
    /// Assigned in Awake, so a later instance replaces it.
    /// </summary>
    public static InGameMiniMap Inst;
    void Awake()
    {
        Inst = this;
        m_RecTransform = GetComponent<RectTransform>();
        m_MiniOtherTemplate.SetActive(false);
        m_MiniDeadPlayer.SetActive(false);
        base.Awake();
    }

    public override void OnMiniMapSync(GameMessages.RpcMiniMapSync msg)
    {
        // Grows the pool just enough; for example, 8 snakes and 5 markers adds 3, each parented
        // here and left hidden until placed.
        if (msg.slithers.Length > m_MiniOthers.Count)
        {
            int t = msg.slithers.Length - m_MiniOthers.Count;
            for (int i = 0; i < t; i++)
            {
                GameObject go = Instantiate(m_MiniOtherTemplate);
                go.SetActive(true);
                go.transform.SetParent(transform, false);
                m_MiniOthers.Add(go);
                go.SetActive(false);
            }

        }
        // After growing, the pool is at least as long as the snake list, so every entry gets a
        // marker.
        for (int i = 0; i < msg.slithers.Length && i < m_MiniOthers.Count; i++)
        {
            GameObject go = m_MiniOthers[i];
            // The local player's entry is hidden because m_MiniPlayer already shows that snake.
            if (msg.slithers[i].id == InGameScene.Inst.NativeLocalPlayerID)
            {
                go.SetActive(false);
                continue;
            }
            go.SetActive(true);
            // The position divided by the full map size gives 0..1. For example, a head at (500,
            // 250) with RadiusLimit 500 gives (0.5, 0.25), and y is flipped so it is
            // measured down from the top.
            Vector2 normal = msg.slithers[i].head / (InGameScene.Inst.RadiusLimit * 2);
            var pos = go.transform.localPosition;
            // With a 200 by 200 rect, a normalized (0.5, 0.25) becomes local (100, -150).
            pos.x = normal.x * m_RecTransform.sizeDelta.x;
            pos.y = (1 - normal.y) * m_RecTransform.sizeDelta.y * -1;
            go.transform.localPosition = pos;
            // Team mode colours every marker alike; otherwise the snake at index 0 gets the
            // first-place colour.
            if (GameRuntimeMP.TeamMode)
            {//组队
                go.GetComponent<Image>().color = m_RankOtherColor;
            }
            else
            {//非组队
                if (i == 0)
                {//第一其他人
                    go.GetComponent<Image>().color = m_RankFirstColor;
                }
                else
                {//第二及以后
                    go.GetComponent<Image>().color = m_RankOtherColor;
                }
            }
        }
        // Hides pooled markers beyond this message's count, for example after snakes leave.
        if (m_MiniOthers.Count > msg.slithers.Length)
        {
            for (int i = msg.slithers.Length; i < m_MiniOthers.Count; i++)
            {
                m_MiniOthers[i].SetActive(false);
            }
        }
    }

    void Update()
    {
        // With no controller there is no local snake, so its marker is hidden.
        if (PlayerController.Inst == null)
        {
            m_MiniPlayer.gameObject.SetActive(false);
            return;
        }
        else
        {
            m_MiniPlayer.gameObject.SetActive(true);
        }
        Vector2 head = PlayerController.Inst.Body.m_Head.position;
        // Uses the same mapping as the sync markers, so local and remote marks line up.
        Vector2 normal = head / (InGameScene.Inst.RadiusLimit * 2);
        var pos = m_MiniPlayer.transform.localPosition;
        pos.x = normal.x * m_RecTransform.sizeDelta.x;
        pos.y = (1 - normal.y) * m_RecTransform.sizeDelta.y * -1;
        m_MiniPlayer.transform.localPosition = pos;
    }

    public override void OnRpcKiller(GameMessages.RpcKiller msg)
    {
        // Resets opacity and stops any running fade before showing the death marker at the
        // player's last marker position.
        CanvasGroup cg = m_MiniDeadPlayer.GetComponent<CanvasGroup>();
        cg.alpha = 1;
        cg.DOKill(false);
        m_MiniDeadPlayer.SetActive(true);
        m_MiniDeadPlayer.transform.localPosition = m_MiniPlayer.transform.localPosition;
        // Repeated kills restart the wait instead of stacking fades.
        CancelInvoke("ResetMiniDeadPlayer");
        Invoke("ResetMiniDeadPlayer", m_DeadRemainTime);
    }

    private void ResetMiniDeadPlayer()
    {
        CanvasGroup cg = m_MiniDeadPlayer.GetComponent<CanvasGroup>();
        cg.DOKill(false);
        // Fades to transparent over m_DeadFadeTime seconds, then hides the marker.
        cg.DOFade(0, m_DeadFadeTime).OnComplete(() =>
        {
            m_MiniDeadPlayer.SetActive(false);
        });
    }
}
