using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Turns the pointer events of a UI object into plain callbacks. Get adds the component on first
/// use and returns the same one afterwards.
/// </summary>
public class EventTriggerListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Delegates.VoidCallback onDown;
    public Delegates.VoidCallback onUp;
    public Delegates.VoidCallback onEnter;
    public Delegates.VoidCallback onExit;
    public Delegates.VoidCallback onClick;

    public static EventTriggerListener Get(GameObject go)
    {
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
            listener = go.AddComponent<EventTriggerListener>();
        return listener;
    }

    public void OnPointerDown(PointerEventData eventData) { if (onDown != null) onDown(); }
    public void OnPointerUp(PointerEventData eventData) { if (onUp != null) onUp(); }
    public void OnPointerEnter(PointerEventData eventData) { if (onEnter != null) onEnter(); }
    public void OnPointerExit(PointerEventData eventData) { if (onExit != null) onExit(); }
    public void OnPointerClick(PointerEventData eventData) { if (onClick != null) onClick(); }
}
