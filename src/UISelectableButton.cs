/*
 * A button built on Selectable with its own click detection, a fading pressed overlay, a fading
 * selected overlay and text colour that follows selection. Enter and exit track whether the
 * pointer is over the button (m_IsOn), while down and up track the press. A click fires only on a
 * release over the button after a press, when no drag is in progress; it plays m_SoundClicked and
 * raises onButtonClicked. While pressed, the selected overlay gives way to the pressed one and
 * comes back on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UISelectableButton : Selectable {
	public Image m_Pressed;
	public Image m_Selected;
	public Text m_Text;
	public Color m_TextSelectedColor = Color.white;
	public float m_Fade = 0.2f;
	/// <summary>
	/// Set by Select. It also decides whether press fades hide and restore the selected overlay.
	/// </summary>
	public bool m_IsSelected = false;
    public AudioItem m_SoundClicked;

    public UnityEvent onButtonClicked;

    private bool m_IsPressed = false;
    private bool m_IsOn = false;
    private bool m_IsInitialized = false;
    /// <summary>
    /// Captured on the first Select that finds m_Text, from the text's colour at that moment. It is
    /// used as the unselected colour afterwards.
    /// </summary>
    private Color m_TextColor;

    protected override void OnDestroy() {
        if (m_Pressed != null) {
            // Stops running tweens without completing them, so none keep driving the images after
            // destruction.
            m_Pressed.DOKill(false);
        }
        if (m_Selected != null) {
            m_Selected.DOKill(false);
        }
        base.OnDestroy();
    }

    public virtual void Select(bool val) {
        m_IsSelected = val;
		if (m_Selected != null) {
			if (val) {
                m_Selected.gameObject.SetActive(true);
                // Killing first stops a running fade-out, whose OnComplete would otherwise
                // deactivate the overlay after this fade-in starts.
                m_Selected.DOKill(false);
                m_Selected.DOFade(1f, m_Fade);
            } else {
                m_Selected.DOKill(false);
                // The overlay is deactivated only once fully faded out.
                m_Selected.DOFade(0f, m_Fade).OnComplete(() => {
                    m_Selected.gameObject.SetActive(false);
                });
            }
		}
        if (m_Text != null) {
            // Runs before any DOColor below, so the colour recorded is the one the text had before
            // selection styling.
            if (!m_IsInitialized) {
                m_TextColor = m_Text.color;
                m_IsInitialized = true;
            }
            if (val) {
                m_Text.DOColor(m_TextSelectedColor, m_Fade);
            }
            else {
                m_Text.DOColor(m_TextColor, m_Fade);
            }
        }
	}

    /// <summary>
    /// Overridable; UITabButton runs its own step before calling this.
    /// </summary>
    protected virtual void OnClicked() {
        SoundManager.PlayOnce(m_SoundClicked);
        onButtonClicked.Invoke();
    }

    public override void OnPointerUp(PointerEventData eventData) {
        if (m_IsOn) {
            FadePressedOut();
            // Dragging is true once the pointer has moved into a drag, so releasing after a scroll
            // drag does not click.
            if (m_IsPressed && !eventData.dragging) {
                OnClicked();
            }
        }
        // Cleared even when released away from the button, so re-entering later does not show the
        // pressed overlay.
        m_IsPressed = false;
        base.OnPointerUp(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData) {
		m_IsPressed = true;
        if (m_IsOn) {
			FadePressedIn();
		}
        base.OnPointerDown(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData) {
        m_IsOn = false;
		// Leaving while pressed fades the pressed overlay out; re-entering while still pressed
		// fades it back in.
		if (m_IsPressed) {
			FadePressedOut();
		}
        base.OnPointerExit(eventData);
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        m_IsOn = true;
        if (m_IsPressed) {
            FadePressedIn();
        }
        base.OnPointerEnter(eventData);

    }

	private void FadePressedIn() {
		if (m_Pressed != null) {
			m_Pressed.gameObject.SetActive(true);
            m_Pressed.DOKill(false);
            m_Pressed.DOFade(1f, m_Fade);
		}
		if (m_Selected != null && m_IsSelected) {
            m_Selected.DOKill(false);
            m_Selected.DOFade(0f, m_Fade).OnComplete(() => {
                m_Selected.gameObject.SetActive(false);
            });
		}

	}

	private void FadePressedOut() {
		if (m_Pressed != null) {
            m_Pressed.DOKill(false);
            m_Pressed.DOFade(0f, m_Fade).OnComplete(() => {
                m_Pressed.gameObject.SetActive(false);
            });
		}
		if (m_Selected != null && m_IsSelected) {
			m_Selected.gameObject.SetActive(true);
            m_Selected.DOKill(false);
            m_Selected.DOFade(1f, m_Fade);
		}
	}
}
