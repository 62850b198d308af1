/*
 * Fades the object's CanvasGroup for its UITweenElement, to m_To when shown and back to m_From
 * when hidden. Awake caches the group and can reset it to m_From, and the hide fade can deactivate
 * the object when it ends.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class UITweenAlpha : UITweener {

	public float m_From;
	public float m_To = 1.0f;
	public float m_Duration = 0.2f;
	public bool m_ResetOnAwake = true;
	public bool m_DeActiveOnComplete = true;

	private CanvasGroup m_CanvasGroup;

	void Awake() {
		m_CanvasGroup = GetComponent<CanvasGroup>();
		if (m_ResetOnAwake) {
			m_CanvasGroup.alpha = m_From;
		}
	}

    public override void OnActiveUI(UITweenElement te) {
		if (m_CanvasGroup != null) {
			m_CanvasGroup.DOKill(false);
			m_CanvasGroup.DOFade(m_To, m_Duration);
		}
    }

    public override void OnDeActiveUI(UITweenElement te) {
		UITweenElement te2 = te;
		if (m_CanvasGroup != null) {
			m_CanvasGroup.DOKill(false);
			Tweener t = m_CanvasGroup.DOFade(m_From, m_Duration);
			if (m_DeActiveOnComplete) {
				t.OnComplete(()=> {
					// The element may have been shown again while this fade ran; the object is
					// deactivated only if it is still meant to be hidden.
					if (!te2.IsActive) {
                        this.gameObject.SetActive(false);
                    }
				});
			}
		}
    }

    public override void CompleteUI(bool toActive) {
		if (m_CanvasGroup != null) {
			m_CanvasGroup.DOKill(false);
			// Kills any running fade first so it cannot overwrite the snapped alpha afterwards.
			m_CanvasGroup.alpha = toActive ? m_To : m_From;
		}
    }

    public override float Duration(bool toActive) {
        return m_Duration;
    }

	void OnDestroy() {
		if (m_CanvasGroup != null) {
			m_CanvasGroup.DOKill(false);
		}
	}
}
