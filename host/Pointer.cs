// A finger on the screen for the host's `touch` command: the engine's Input touches plus the
// pointer events that the event system would send to the UI under the finger.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public static class Pointer
    {
        public static void Touch(string phase, Vector2 position)
        {
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position };
            var targets = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToArray();
            switch (phase)
            {
                case "down":
                    Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
                    Input.SetMousePosition(position);
                    Input.SetMouseButton(0, true);
                    foreach (var h in targets.OfType<IPointerDownHandler>())
                        h.OnPointerDown(data);
                    break;
                case "drag":
                    Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Moved });
                    Input.SetMousePosition(position);
                    break;
                default:
                    Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Ended });
                    Input.SetMouseButton(0, false);
                    foreach (var h in targets.OfType<IPointerUpHandler>())
                        h.OnPointerUp(data);
                    break;
            }
        }
    }
}
