/*
 * Moves the RectTransform's anchored position for its UITweenElement, to m_To when shown and back
 * to m_From when hidden. Awake caches the transform and can reset it to m_From, and the hide move
 * can deactivate the object when it ends.
 */
using UnityEngine;
using DG.Tweening;

public class UITweenPosition : UITweener {

    private RectTransform m_RectTrans;

    public Vector2 m_From = Vector2.zero;
    public Vector2 m_To = Vector2.zero;
	public float m_Duration = 0.2f;
	public bool m_ResetOnAwake = true;
	public bool m_DeActiveOnComplete = true;

	void Awake() {
		m_RectTrans = GetComponent<RectTransform>();
		if (m_ResetOnAwake) {
			m_RectTrans.anchoredPosition = m_From;
		}
	}

    public override void OnActiveUI(UITweenElement te) {
		if (m_RectTrans != null) {
			m_RectTrans.DOKill(false);
			m_RectTrans.DOAnchorPos(m_To, m_Duration);
		}
    }

    public override void OnDeActiveUI(UITweenElement te) {
    	UITweenElement te2 = te;
		if (m_RectTrans != null) {
			m_RectTrans.DOKill(false);
			Tweener t = m_RectTrans.DOAnchorPos(m_From, m_Duration);
			if (m_DeActiveOnComplete) {
				t.OnComplete(()=> {
					// The element may have been shown again during the move; the object is
					// deactivated only if it is still meant to be hidden.
					if (!te2.IsActive) {
                        this.gameObject.SetActive(false);
                    }
				});
			}
		}
    }

    public override void CompleteUI(bool toActive) {
		if (m_RectTrans != null) {
			m_RectTrans.DOKill(false);
			// Kills any running move first so it cannot overwrite the snapped position afterwards.
			m_RectTrans.anchoredPosition = toActive ? m_To : m_From;
		}
    }

    public override float Duration(bool toActive) {
        return m_Duration;
    }

	void OnDestroy() {
		// Tweens still targeting this transform are stopped when the component is destroyed.
		if (m_RectTrans != null) {
			m_RectTrans.DOKill(false);
		}
	}
}
