/*
 * A ScrollRect with optional previous and next buttons that tween the content sideways by whole
 * steps. Each Update counts the content's active children. It shows each button only when the
 * content reaches past that edge by more than the layout spacing. A click snaps the position to
 * the nearest step, moves by m_ButtonScrollAmount steps and tweens there with DOTween, bounded so
 * it can overshoot by at most elasticity times one step.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class UIScrollRect : ScrollRect {
    public Button m_PreButtonHorizontal;
    public Button m_NextButtonHorizontal;
    public float m_ButtonScrollAmount = 1f;
    public float m_ButtonScrollDuration = 0.2f;


	/// <summary>
	/// Read once in Awake from the content's layout group; it stays 0 without one.
	/// </summary>
	private float m_Spacing;

    /// <summary>
    /// Treats the content as equal-width children. For example, 1200 wide with 4 active children
    /// gives 300. With no children it divides by 1.
    /// </summary>
    private float scrollStep {
        get { return content.rect.width / Mathf.Max(m_ChildCount, 1); }
    }

    /// <summary>
    /// Refreshed each Update; the click handlers use the count from the last Update.
    /// </summary>
    private int m_ChildCount;
    private int GetActiveChildCount() {
        int ret = 0;
        for (int i = 0; i < content.transform.childCount; ++i) {
            ret += content.transform.GetChild(i).gameObject.activeSelf ? 1 : 0;
        }
        return ret;
    }

    protected override void Awake() {
        if (m_PreButtonHorizontal != null) {
            m_PreButtonHorizontal.onClick.AddListener(OnPreHorizontalClicked);
        }
        if (m_NextButtonHorizontal != null) {
            m_NextButtonHorizontal.onClick.AddListener(OnNextHorizontalClicked);
        }
		var layout = content.GetComponent<HorizontalOrVerticalLayoutGroup>();
		if (layout != null) {
			m_Spacing = layout.spacing;
		}
		base.Awake();
    }

    private void Update() {
        m_ChildCount = GetActiveChildCount();
        float x = content.anchoredPosition.x;
        bool hasChildren = m_ChildCount > 0;
        if (m_PreButtonHorizontal != null) {
            // Shown once the content has moved left by more than the spacing. With spacing 10, x =
            // -5 keeps the button hidden.
            m_PreButtonHorizontal.gameObject.SetActive(hasChildren && (x < -m_Spacing));
        }
        if (m_NextButtonHorizontal != null) {
            // Shown while the content's right edge, x plus its width, lies beyond the viewport
            // width plus the spacing.
            m_NextButtonHorizontal.gameObject.SetActive(hasChildren && ((x + content.rect.width) > (viewport.rect.width + m_Spacing)));
        }
    }

    private void OnPreHorizontalClicked() {
        float step = scrollStep;
        float max = step * elasticity;
        // Example: step 300, x -420, elasticity 0.1. The position snaps to -300, moves to 0, and
        // the cap is 30, so the target is 0.
        float to = SnapPostion(content.anchoredPosition.x, step) + step * m_ButtonScrollAmount;
        content.DOAnchorPosX(Mathf.Min(to, max), m_ButtonScrollDuration);
    }

    private void OnNextHorizontalClicked() {
        float step = scrollStep;
        // Example: content 1200, viewport 600, step 300, elasticity 0.1 gives a floor of -630.
        // From x -500 the position snaps to -600 and the target -900 is raised to -630.
        float min = -content.rect.width + viewport.rect.width - step * elasticity;
        float to = SnapPostion(content.anchoredPosition.x, step) - step * m_ButtonScrollAmount;
        content.DOAnchorPosX(Mathf.Max(to, min), m_ButtonScrollDuration);
    }

    private float SnapPostion(float currPos, float step) {
        // Rounds to the nearest multiple of step. Mathf.Round sends halves to the even number, so
        // -1.5 steps becomes -2.
        return Mathf.Round(currPos / step) * step;
    }
}
