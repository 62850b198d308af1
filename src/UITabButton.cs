/*
 * A tab header button that also shows or hides its tab content when selected or deselected, and
 * reports clicks to its owning UITabPage. Content with a UITweenElement is switched through the
 * page lobby's tween manager; otherwise it is simply activated or deactivated. The click goes to
 * the page before the base sound and event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITabButton : UISelectableButton {

	public GameObject m_TabContent;
	private UITabPage m_TabPage;

	public void Initialize(UITabPage tabPage) {
		m_TabPage = tabPage;
	}
	
	public override void Select(bool val) {
		base.Select(val);
		if (m_TabContent != null) {
            var tweenOn = m_TabContent.GetComponent<UITweenElement>();
            if (tweenOn != null) {
                // Uses m_TabPage, so Initialize must have run before Select on content that has a
                // UITweenElement.
                tweenOn.SetActiveUI(m_TabPage.lobby.m_NotifyUITweenManager, val);
            } else {
                m_TabContent.gameObject.SetActive(val);
            }
		}
	}

	protected override void OnClicked () {
        if (m_TabPage != null) {
            m_TabPage.OnTabButtonClicked(this);
        }
        base.OnClicked();
	}
}
