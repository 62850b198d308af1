/*
 * Tracks one pointer's press on this UI object and exposes held, pressed-this-frame and
 * released-this-frame states, plus that pointer's position. OnPointerDown latches the first
 * pointer and its id, and only an OnPointerUp with the same id releases it. LateUpdate also ends a
 * hold once Input.anyKey is false, so a release still registers when no matching up event arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tracks one pointer at a time from press to release; m_IsDown and m_IsUp are true only
/// for the frame of that event, cleared in LateUpdate.
/// </summary>
public class UIPointerBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    /// <summary>
    /// Set at press time from pointerId &gt;= 0; the event system gives mouse pointers negative
    /// ids.
    /// </summary>
    private bool m_IsTouch = false;
    private bool m_ReceivedPointer = false;
    private bool m_BlockReleased = false;
    private bool m_BlockPressed = false;
    private bool m_IsPressed = false;
    /// <summary>
    /// Holds the finger id for touch, or the mouse button index for mouse.
    /// </summary>
    private int m_Key;
    private Vector2 m_Position;

    public bool m_IsDowning {
        get { return m_IsPressed; }
    }

    public bool m_IsUp {
        get { return m_BlockReleased; }
    }

    public bool m_IsDown {
        get { return m_BlockPressed; }
    }

    /// <summary>
    /// For touch, searches the live touches for the latched finger and falls back to the last event
    /// position once that finger is gone. For mouse, returns the live cursor position.
    /// </summary>
    public Vector2 m_InputPos {
        get {
            if (m_IsTouch) {
                for (int i = 0; i < Input.touchCount; ++i) {
                    Touch touch = Input.GetTouch(i);
                    if (touch.fingerId == m_Key) {
                        return touch.position;
                    }
                }
                return m_Position;
            }
            else {
                return Input.mousePosition;
            }
        }
    }

    /// <summary>
    /// Clears the one-frame flags first. A release detected here therefore stays visible through
    /// the next frame's Update.
    /// </summary>
    protected void LateUpdate() {
        m_BlockReleased = false;
        m_BlockPressed = false;
        if (m_IsPressed && !Input.anyKey) {
            m_ReceivedPointer = false;
            m_BlockReleased = true;
            m_IsPressed = false;
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        // GetPointerID reads m_IsTouch as set at press time, so the up event is decoded the same
        // way as the down event.
        if (m_ReceivedPointer && m_Key == GetPointerID(eventData)) {
            m_Position = eventData.position;
            m_ReceivedPointer = false;
            m_BlockReleased = true;
            m_IsPressed = false;
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        // A second pointer pressing while one is held is ignored.
        if (!m_ReceivedPointer) {
            m_Position = eventData.position;
            // Must be set before GetPointerID below, which branches on it.
            m_IsTouch = eventData.pointerId >= 0;
            m_Key = GetPointerID(eventData);
            m_ReceivedPointer = true;
            m_BlockPressed = true;
            m_IsPressed = true;
        }
    }

    private int GetPointerID(PointerEventData eventData) {
        if (m_IsTouch) {
            return eventData.pointerId;
        }
        else {
            return (int)eventData.button;
        }
    }
}
