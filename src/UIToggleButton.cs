/*
 * Implements a switch that flips on click or when the pointer is dragged far enough along the
 * track. Pointer down records the start position and the event system's drag threshold. While
 * dragging, Update raises that threshold so parent scroll views don't scroll, and flips the switch
 * once the horizontal drag passes half the slide distance. Pointer up restores the threshold.
 * Slide plays a sound, cross-fades the on and off groups and moves the slider; Toggle sets the
 * state from code.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class UIToggleButton : UISelectableButton {

	public CanvasGroup m_On;
	public CanvasGroup m_Off;

	public RectTransform m_Slider;
	public bool m_IsOn;
	public float m_SlideFrom;
	public float m_SlideTo;

	public float m_SlideDuration = 0.2f;

	public AudioItem m_SoundOn;
	public AudioItem m_SoundOff;

	private bool dragging;
	private bool userInput;
	private Vector2 pointerBeginPos;
	private int previousThreshold;

	protected override void Start() {
		// Forcing the slide and snapping it makes the initial visuals match m_IsOn without
		// animation or a state check.
		Toggle(m_IsOn, true, true);
	}

	protected override void OnClicked() {
		// userInput is cleared on every pointer down, so a press that already flipped the switch
		// by dragging does not flip it again on the click that follows.
		if (!userInput) {
			userInput = true;
			m_IsOn = !m_IsOn;
			Slide(m_IsOn);
			base.OnClicked();
		}	
	}

	private void Slide(bool toggleOn) {
		SoundManager.PlayOnce(toggleOn ? m_SoundOn : m_SoundOff);
		if (m_On == null || m_Off == null) {
			return;
		}

		if (toggleOn) {
			m_On.gameObject.SetActive(true);
			m_On.DOKill(false);
			m_On.DOFade(1.0f, m_SlideDuration);
			m_Off.DOKill(false);
			// The off group is deactivated only after its fade ends, so both groups stay visible
			// during the cross-fade.
			m_Off.DOFade(0.0f, m_SlideDuration).OnComplete(()=> {
				m_Off.gameObject.SetActive(false);
			});
			if (m_Slider != null) {
				m_Slider.DOAnchorPosX(m_SlideTo, m_SlideDuration, false);
			}
		} else {
			m_Off.gameObject.SetActive(true);
			m_Off.DOKill(false);
			m_Off.DOFade(1.0f, m_SlideDuration);
			m_On.DOKill(false);
			m_On.DOFade(0.0f, m_SlideDuration).OnComplete(()=> {
				m_On.gameObject.SetActive(false);
			});
			if (m_Slider != null) {
				m_Slider.DOAnchorPosX(m_SlideFrom, m_SlideDuration, false);
			}

		}
	}

	void Update() {
		if (dragging) {
			UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = int.MaxValue;//禁止父级滚动
			Vector2 delta = GetPointerPosition() - pointerBeginPos;
			// Example: sliding from 0 to 80 gives a limit of 40, so an off switch flips after the
			// pointer moves more than 40 right and an on switch after more than 40 left.
			float limit = 0.5f * (m_SlideTo - m_SlideFrom);
			if ((!m_IsOn && delta.x > limit) || (m_IsOn && delta.x < -limit)) {
				OnClicked();
				dragging = false;
			}		
		}
	}

	public override void OnPointerUp(PointerEventData eventData) {
		if (m_Slider != null) {
			dragging = false;
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = previousThreshold;
        }
		base.OnPointerUp(eventData);
	}

	public override void OnPointerDown(PointerEventData eventData) {
		userInput = false;
		if (m_Slider != null) {
			dragging = true;
			pointerBeginPos = this.GetPointerPosition();
			previousThreshold = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold;

		}
		base.OnPointerDown(eventData);
	}

	private Vector2 GetPointerPosition() {
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
			return Input.touchCount > 0 ? Input.touches[0].position : Vector2.zero;
		} else {
			return Input.mousePosition;
		}
	}

	public void Toggle(bool toggle, bool toSlide = true, bool forceSlide = false) {
		if (m_IsOn != toggle || forceSlide) {
			m_IsOn = toggle;
			Slide(m_IsOn);
			if (toSlide) {
				// DOComplete jumps the tweens Slide just started to their end values, so toSlide
				// true applies the new state instantly.
				m_On.DOComplete(true);
				m_Off.DOComplete(true);
				if (m_Slider != null) {
					m_Slider.DOComplete(true);
				}
			}
		}
	}

	public bool IsOn {
		get {
			return m_IsOn;
		}
	}
}
