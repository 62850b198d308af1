/*
 * Shows one shared waiting overlay with delays. A show becomes visible only after m_ShowDelay
 * seconds, so short waits never flash it, and a hide waits m_HideDelay before fading out. Update
 * drives a six-state machine and fades the CanvasGroup alpha over m_TweenDuration. Once hidden it
 * disables the object, which stops Update until the next show. The static Show and Hide act on a
 * single instance created on first use under the lobby's popup container.
 */
using UnityEngine;

public class UIWait : MonoBehaviour
{
    public CanvasGroup m_Alpha;
    public float m_ShowDelay = 1.0f;
    public float m_HideDelay = 0.1f;
    public float m_TweenDuration = 0.2f;

    private enum State
    {
        LogicallyShowing,
        ShowTweening,
        Show,
        LogicallyHiding,
        HideTweening,
        Hide,
    }
    private State _state = State.Hide;
    private float _startTime;

    void Start()
    {
        m_Alpha.alpha = 0.0f;
    }

    void Update()
    {
        switch (_state)
        {
            case State.LogicallyShowing:
                gameObject.SetActive(true);
                if (Time.time - _startTime > m_ShowDelay)
                {
                    _state = State.ShowTweening;
                }
                break;
            case State.ShowTweening:
                // Example: m_TweenDuration 0.2 with 0.05-second frames adds 0.25 per frame,
                // reaching full after four frames; the Min clamp lands exactly on 1, so the
                // equality test succeeds.
                m_Alpha.alpha = Mathf.Min(m_Alpha.alpha + Time.deltaTime / m_TweenDuration, 1.0f);
                if (m_Alpha.alpha == 1.0f)
                {
                    _state = State.Show;
                }
                break;
            case State.LogicallyHiding:
                if (Time.time - _startTime > m_HideDelay)
                {
                    _state = State.HideTweening;
                }
                break;
            case State.HideTweening:
                m_Alpha.alpha = Mathf.Max(m_Alpha.alpha - Time.deltaTime / m_TweenDuration, 0.0f);
                if (m_Alpha.alpha == 0.0f)
                {
                    _state = State.Hide;
                }
                break;
            case State.Hide:
                gameObject.SetActive(false);
                break;
        }
    }

    private void DoShow(bool isImmediate)
    {
        // Calls made while already showing, or on the way to showing, change nothing.
        switch (_state)
        {
            case State.LogicallyHiding:
                // The overlay is still fully visible, so it returns straight to Show without a new
                // fade.
                _state = State.Show;
                _startTime = Time.time;
                break;
            case State.HideTweening:
                // Reverses from the current alpha instead of restarting the fade.
                _state = State.ShowTweening;
                _startTime = Time.time;
                break;
            case State.Hide:
                // immediate skips the show delay and starts the fade-in at once.
                _state = isImmediate ? State.ShowTweening : State.LogicallyShowing;
                gameObject.SetActive(true);
                _startTime = Time.time;
                break;
        }
    }

    private void DoHide()
    { 
        // Calls made while already hidden, or on the way to hiding, change nothing.
        switch (_state)
        {
            case State.LogicallyShowing:
                // The overlay never became visible, so it is hidden without a fade.
                _state = State.Hide;
                _startTime = Time.time;
                break;
            case State.ShowTweening:
                _state = State.HideTweening;
                _startTime = Time.time;
                break;
            case State.Show:
                _state = State.LogicallyHiding;
                _startTime = Time.time;
                break;
        }
    }

    static UIWait _current;
    public static void Show(UIWait prefab, bool immediate = false)
    {
        // Unity's null test is true for a destroyed instance, so a destroyed overlay is recreated
        // on the next show.
        if (_current == null)
        {
            _current = Instantiate(prefab);
            _current.transform.SetParent(UILobby.Current.m_PopupContainer, false);
        }
        _current.DoShow(immediate);
    }

    public static void Hide()
    {
        if (_current != null)
        {
            _current.DoHide();
        }
    }
}
