/*
 * Shows a tooltip frame with an arrow pointing at an optional target rect, placing the frame above
 * or below the arrow. Show stores the target, offset and side, hides the dialog with alpha zero,
 * activates it and starts the UpdateAnchor coroutine. The coroutine sets the text and places the
 * arrow. It then waits one frame, clamps the frame horizontally inside the dialog and fades in
 * through a UITweenElement if one is present. While a target is set, Update repeats the same
 * placement every frame so the tip follows it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(CanvasGroup))]
public class UITipsDialog : UILobbyElement {

	public RectTransform m_Frame;
	public RectTransform m_Anchor;
	public Text m_Text;
	public float m_FrameOffset;

	private RectTransform parentRectTrans;
    private RectTransform relative;
    private Vector2 offset;
    private bool upon;

	private IEnumerator UpdateAnchor(string msg) {
		
		m_Text.text = msg.Replace("<br>", "\n");
		// When upon is true the arrow is mirrored vertically and the frame is hung below it,
		// pivoted at its top; otherwise the frame sits above the arrow, pivoted at its bottom.
		float anchorSide = upon ? -1.0f : 1.0f;
		m_Anchor.transform.localScale = new Vector3(1.0f, anchorSide, 1.0f);

		if (relative == null) {
			m_Anchor.anchoredPosition = this.offset;
		} else {
			// Parenting without keeping world position lets the offset be set in the target's own
			// space, shifted half its height up or down. Reparenting with world position kept then
			// carries that spot back into this dialog's space.
			m_Anchor.transform.SetParent(relative.transform, false);
			m_Anchor.anchoredPosition = new Vector2(
				this.offset.x, this.offset.y + 0.5f * relative.rect.height * anchorSide);
			m_Anchor.transform.SetParent(this.transform, true);
		}
		// Waiting one frame lets layout resize m_Frame for the new text before its width is used
		// below.
		yield return null;
		// These bounds keep the frame's center far enough in that the whole frame stays inside the
		// dialog: with an 800-wide dialog and a 200-wide frame, x is clamped to -300..300.
		float left = (-parentRectTrans.rect.width + m_Frame.rect.width) * 0.5f;
		float right = (parentRectTrans.rect.width - m_Frame.rect.width) * 0.5f;
		float x = Mathf.Clamp(m_Anchor.anchoredPosition.x, left, right);
		if (upon) {
			m_Frame.pivot = new Vector2(0.5f, 1.0f);
			m_Frame.anchoredPosition = new Vector2(x, m_Anchor.offsetMin.y - m_Anchor.rect.height - m_FrameOffset);
		} else {
			m_Frame.pivot = new Vector2(0.5f, 0.0f);
			m_Frame.anchoredPosition = new Vector2(x, m_Anchor.offsetMax.y + m_FrameOffset);
		}
		UITweenElement te = GetComponent<UITweenElement>();
		if (te != null) {
			te.DeActiveUI(lobby.m_NotifyUITweenManager);
			te.ActiveUI(lobby.m_NotifyUITweenManager);
		} else {
			GetComponent<CanvasGroup>().alpha = 1.0f;
		}

    }

	void Update() {
		if (relative != null) {
			float anchorSide = upon ? -1.0f : 1.0f;
			m_Anchor.transform.localScale = new Vector3(1.0f, anchorSide, 1.0f);
			m_Anchor.transform.SetParent(relative.transform, false);
			m_Anchor.anchoredPosition = new Vector2(
				this.offset.x, this.offset.y + 0.5f * relative.rect.height * anchorSide);
			m_Anchor.transform.SetParent(this.transform, true);
			
			float left = (-parentRectTrans.rect.width + m_Frame.rect.width) * 0.5f;
			float right = (parentRectTrans.rect.width - m_Frame.rect.width) * 0.5f;
			float x = Mathf.Clamp(m_Anchor.anchoredPosition.x, left, right);
			if (upon) {
				m_Frame.pivot = new Vector2(0.5f, 1.0f);
				m_Frame.anchoredPosition = new Vector2(x, m_Anchor.offsetMin.y - m_Anchor.rect.height - m_FrameOffset);
			} else {
				m_Frame.pivot = new Vector2(0.5f, 0.0f);
				m_Frame.anchoredPosition = new Vector2(x, m_Anchor.offsetMax.y + m_FrameOffset);
			}
		}
	}
	
	public void Show(string msg, Vector2 offset, RectTransform relative, bool upon) {
		// Alpha zero keeps the dialog invisible during the frame the coroutine waits, so it is
		// never seen at its old position.
		GetComponent<CanvasGroup>().alpha = 0.0f;
		this.parentRectTrans = GetComponent<RectTransform>();
        this.relative = relative;
        this.offset = offset;
        this.upon = upon;
		
        gameObject.SetActive(true);
        StartCoroutine(UpdateAnchor(msg));

    }

	public void Hide() {
		UITweenElement te = GetComponent<UITweenElement>();
		if (te != null) {
			te.DeActiveUI(lobby.m_NotifyUITweenManager);
		} else {
			gameObject.SetActive(false);
		}
	}
}
