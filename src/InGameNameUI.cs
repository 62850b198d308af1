/*
 * Each frame, places a pooled name label over every slither whose head is active by turning the
 * head's world position plus an offset into viewport coordinates, then into this RectTransform's
 * local rect. ValidateCache runs first and moves the labels of slithers that have left the scene's
 * list into a reuse queue. AcquireItem then returns the slither's existing label, or dequeues or
 * instantiates one. The local player's label fades out after a delay whenever
 * PlayerController.Inst changes, while every other label is held at full alpha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class InGameNameUI : MonoBehaviour
{
    public InGameNameItem m_NameItemPrefab;
    public Vector2 m_Offset = new Vector2(0f, -0.5f);
    public float m_PlayerSelfHideDelay = 3f;

    RectTransform rectTransform;
    /// <summary>
    /// Pairs are searched linearly by slither, so each slither keeps the same label until
    /// ValidateCache releases it.
    /// </summary>
    List<KeyValuePair<Slither, InGameNameItem>> acquiredList = new List<KeyValuePair<Slither, InGameNameItem>>();
    Queue<InGameNameItem> cachedQueue = new Queue<InGameNameItem>();

    PlayerController prePlayer;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // The prefab is only a template: it is hidden, and each clone is activated explicitly in
        // AcquireItem.
        m_NameItemPrefab.gameObject.SetActive(false);
    }

    void Update()
    {
        List<Slither> allSlithers = InGameScene.Inst.Slithers;
        // Releasing stale labels before acquiring lets labels freed this frame be reused at once.
        ValidateCache(allSlithers);

        Rect rect = rectTransform.rect;
        for (int i = 0; i < allSlithers.Count; i++)
        {
            var slither = allSlithers[i];
            if (!slither.Body.m_Head.gameObject.activeSelf)
                continue;

            var item = AcquireItem(slither);
            // The label sits past the head along the offset direction, pushed out by half the
            // radius. Example: offset (0,-0.5) and radius 2 give (0,-1)*1 + (0,-0.5) = (0,-1.5)
            // below the head.
            Vector2 worldPos = (Vector2)slither.Body.m_Head.position + m_Offset.normalized * slither.Radius * 0.5f + m_Offset;
            Vector2 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
            var group = item.GetComponent<CanvasGroup>();
            item.SetName(slither.Name);
            if (slither.ID == InGameScene.Inst.NativeLocalPlayerID)
            {
                // The fade starts only when the player instance differs from the last one seen, so
                // after a respawn the label shows again and fades over 1 second after
                // m_PlayerSelfHideDelay.
                if (prePlayer != PlayerController.Inst)
                {
                    prePlayer = PlayerController.Inst;
                    group.alpha = 1f;
                    group.DOFade(0f, 1f).SetDelay(m_PlayerSelfHideDelay);
                }
            }
            else
            {
                group.alpha = 1f;
            }
            // MathUtility.Lerp gets the rect's corners with the viewport point as the weight, so
            // viewport (0.5,0.5) lands at the rect's centre.
            item.GetComponent<RectTransform>().anchoredPosition = MathUtility.Lerp(rect.min, rect.max, viewportPos);
        }
    }

    InGameNameItem AcquireItem(Slither s)
    {
        //从已分配的Item中找该slither，找到了就返回该Item
        for (int i = 0; i < acquiredList.Count; i++)
        {
            if (acquiredList[i].Key == s)
                return acquiredList[i].Value;
        }

        //如果该slither没有分配到Item，那么则尝试从可复用的Item列表中获取，否则就实例化一个新的Item
        InGameNameItem t;
        if (cachedQueue.Count > 0)
        {
            t = cachedQueue.Dequeue();
            t.gameObject.SetActive(true);
            acquiredList.Add(new KeyValuePair<Slither, InGameNameItem>(s, t));
        }
        else
        {
            t = Instantiate<InGameNameItem>(m_NameItemPrefab);
            t.gameObject.SetActive(true);
            t.transform.SetParent(transform, false);
            acquiredList.Add(new KeyValuePair<Slither, InGameNameItem>(s, t));
        }
        return t;
    }

    void ValidateCache(List<Slither> allSlithers)
    {
        // The index advances only when nothing is removed, because RemoveAt shifts the next pair
        // into slot i.
        for (int i = 0; i < acquiredList.Count; )
        {
            var pair = acquiredList[i];
            if (!allSlithers.Contains(pair.Key))
            {
                pair.Value.gameObject.SetActive(false);
                // Killing the tween without completing it stops a pending fade from changing the
                // label after it is reused.
                pair.Value.GetComponent<CanvasGroup>().DOKill(false);
                cachedQueue.Enqueue(pair.Value);
                acquiredList.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }
}
