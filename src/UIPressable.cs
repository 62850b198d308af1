/*
 * A Selectable that raises onPressDown on pointer down and onPressUp on pointer up, before the
 * base Selectable handles each event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIPressable : Selectable {
    public UnityEvent onPressDown;
    public UnityEvent onPressUp;

    public override void OnPointerUp(PointerEventData eventData) {
        onPressUp.Invoke();
        base.OnPointerUp(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData) {
        onPressDown.Invoke();
        base.OnPointerDown(eventData);
    }
}
