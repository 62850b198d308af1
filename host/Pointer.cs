// A finger on the screen for the host's `touch` command: the engine's Input touches plus the
// pointer events that the event system would send to the UI under the finger. The object hit is the
// topmost (last in hierarchy order) active one with a pointer handler whose rect holds the point,
// in screen pixels; up goes to the object that took the down, and a click when it is still under it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public static class Pointer
    {
        static GameObject s_Pressed;
        static readonly Vector3[] s_Corners = new Vector3[4];

        public static void Touch(string phase, Vector2 position)
        {
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position };
            switch (phase)
            {
                case "down":
                    Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
                    Input.SetMousePosition(position);
                    Input.SetMouseButton(0, true);
                    s_Pressed = Hit(position);
                    if (s_Pressed != null)
                        foreach (var h in s_Pressed.GetComponents<IPointerDownHandler>())
                            h.OnPointerDown(data);
                    break;
                case "drag":
                    Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Moved });
                    Input.SetMousePosition(position);
                    break;
                default:
                    Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Ended });
                    Input.SetMouseButton(0, false);
                    var pressed = s_Pressed;
                    s_Pressed = null;
                    if (pressed == null)
                        break;
                    foreach (var h in pressed.GetComponents<IPointerUpHandler>())
                        h.OnPointerUp(data);
                    if (Hit(position) == pressed)
                        foreach (var h in pressed.GetComponents<IPointerClickHandler>())
                            h.OnPointerClick(data);
                    break;
            }
        }

        /// <summary>The topmost active object with a pointer handler whose rect holds the point.</summary>
        public static GameObject Hit(Vector2 position)
        {
            var roots = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
            GameObject hit = null;
            foreach (var root in roots)
                foreach (var t in Walk(root))
                    if (t.gameObject.activeInHierarchy && t is RectTransform rt && Handles(t.gameObject) && Contains(rt, position))
                        hit = t.gameObject;
            return hit;
        }

        static IEnumerable<Transform> Walk(Transform t)
        {
            yield return t;
            for (int i = 0; i < t.childCount; i++)
                foreach (var c in Walk(t.GetChild(i)))
                    yield return c;
        }

        static bool Handles(GameObject go)
        {
            return go.GetComponents<MonoBehaviour>().Any(b => b.isActiveAndEnabled && (b is IPointerDownHandler || b is IPointerUpHandler || b is IPointerClickHandler));
        }

        static bool Contains(RectTransform rt, Vector2 p)
        {
            rt.GetWorldCorners(s_Corners);
            return p.x >= s_Corners[0].x && p.x <= s_Corners[2].x && p.y >= s_Corners[0].y && p.y <= s_Corners[2].y;
        }
    }
}
