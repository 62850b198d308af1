/*
 * Hold-to-boost control. Pressing it starts the local player's acceleration, and releasing it or
 * leaving it stops the boost; on desktop the right mouse button does the same. Its horizontal
 * position follows the hand setting and is recomputed whenever that setting changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InGameAccelarateButton : Selectable
{
    public float m_XOffset;
    protected override void Awake()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnHandStatusChanged += UpdateSetting;
        }
        base.Awake();
    }
    protected override void Start()
    {
        UpdateSetting();
        base.Start();
    }
    protected override void OnDestroy()
    {
        if (GameSettings.Inst != null)
        {
            GameSettings.Inst.OnHandStatusChanged -= UpdateSetting;
        }
        base.OnDestroy();
    }
    void UpdateSetting()
    {
        // Moves the rect only in play mode.
        if (!Application.isPlaying) return;
        RectTransform rt = GetComponent<RectTransform>();
        Vector2 anchoredPosition = rt.anchoredPosition;
        // With the hand setting on, the button sits m_XOffset from the left edge; with it off, the
        // position is mirrored from the right. For example, a parent width of 1280 and an offset
        // of 150 give 1130.
        if (GameSettings.Inst != null && GameSettings.Inst.HandStatus)
        {
            anchoredPosition.x = m_XOffset;
        }
        else
        {
            anchoredPosition.x = rt.parent.GetComponent<RectTransform>().rect.width - m_XOffset;
        }
        rt.anchoredPosition = anchoredPosition;
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        SetAccelarating(false);
        base.OnPointerUp(eventData);
    }
    public override void OnPointerDown(PointerEventData eventData)
    {
        SetAccelarating(true);
        base.OnPointerDown(eventData);
    }
    /// <summary>
    /// Leaving the button ends the boost even if the pointer is still held down.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        SetAccelarating(false);
        base.OnPointerExit(eventData);
    }
    void SetAccelarating(bool status)
    {
        if (PlayerController.Inst != null)
        {
            PlayerController.Inst.SetAccelarating(status);
        }
    }
    void Update()
    {
        if (!Application.isMobilePlatform)
        {
            if (Input.GetMouseButtonDown(1))
            {
                SetAccelarating(true);
            }
            if (Input.GetMouseButtonUp(1))
            {
                SetAccelarating(false);
            }
        }
    }
}
