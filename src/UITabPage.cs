/*
 * A tab group that keeps one UITabButton selected and the rest deselected. Clicks and
 * SetSelectedTabIndex change the selection. While the page is active a change applies at once;
 * otherwise it is queued, or only the index is kept, and applied in Update once the page is active
 * again. On each enable the stored index is reapplied. The other tabs are deselected between
 * PushDisableTweening and PopDisableTweening on the lobby's tween manager, and then the chosen tab
 * is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class UITabPage : UILobbyElement {
	public List<UITabButton> m_Buttons;
    public int m_DefaultTabIndex;
    public UnityEvent OnTabChanged;

    private UITabButton m_SelectedButton;
    /// <summary>
    /// -1 means nothing has been chosen yet. When set, it takes precedence over m_SelectedButton on
    /// enable.
    /// </summary>
    private int m_SelectedButtonIndex = -1;

    void Awake() {
        for (int i = 0; i < m_Buttons.Count; ++i) {
            m_Buttons[i].Initialize(this);
        }
    }

    /// <summary>
    /// Update only runs while the page is active and enabled, so queued work waits until then.
    /// </summary>
    private Queue<Delegates.VoidCallback> m_PendingUpdates = new Queue<Delegates.VoidCallback>();

    void Update() {
        while (m_PendingUpdates.Count > 0) {
            var item = m_PendingUpdates.Dequeue();
            item();
        }
    }

    void OnEnable() {
        // Selection on enable runs in the next Update rather than during OnEnable.
        m_PendingUpdates.Enqueue(DoEnableSelect);
    }

    private void DoEnableSelect() {
        if (m_Buttons.Count > 0) {
            // For example, after SetSelectedTabIndex(2) while inactive, only the index changed, so
            // button 2 is picked here.
            if (m_SelectedButtonIndex != -1) {
                m_SelectedButton = m_Buttons[m_SelectedButtonIndex];
            }
            if (m_SelectedButton == null) {
                // m_DefaultTabIndex must be a valid index into m_Buttons.
                m_SelectedButton = m_Buttons[m_DefaultTabIndex];
                m_SelectedButtonIndex = m_DefaultTabIndex;
            }
            // Only the deselection of the other tabs runs between the push and the pop; the final
            // Select(true) runs after the pop.
            lobby.m_NotifyUITweenManager.PushDisableTweening(true);
            for (int i = 0; i < m_Buttons.Count; ++i) {
                var button = m_Buttons[i];
                if (m_SelectedButton != button) {
                    button.Select(false);
                }
            }
            lobby.m_NotifyUITweenManager.PopDisableTweening();
            m_SelectedButton.Select(true);
        }
    }

    /// <summary>
    /// Unlike DoEnableSelect, this raises OnTabChanged.
    /// </summary>
    private void DoTabSelect() {
        for (int i = 0; i < m_Buttons.Count; ++i) {
            var button = m_Buttons[i];
            if (m_SelectedButton != button) {
                button.Select(false);
            }
        }
        m_SelectedButton.Select(true);
        OnTabChanged.Invoke();
    }

    /// <summary>
    /// Scans forward for a button whose own object is active. With buttons 1 and 2 hidden, idx 1
    /// returns 3. A negative idx, or none found, returns -1.
    /// </summary>
    private int FindActiveTabIndex(int idx) {
        while (0 <= idx && idx < m_Buttons.Count && !m_Buttons[idx].gameObject.activeSelf) {
            ++idx;
        }
        if (0 <= idx && idx < m_Buttons.Count) {
            return idx;
        } 
        return -1;
    }

	/// <summary>
	/// The new tab's content is hidden directly and the tab is not selected. m_TabContent must be
	/// set.
	/// </summary>
	public void AddTab(UITabButton button) {
		button.Initialize(this);
		button.m_TabContent.gameObject.SetActive(false);
		m_Buttons.Add(button);	
	}

	public void OnTabButtonClicked(UITabButton button) {
		if (m_SelectedButton != button) {
            m_SelectedButton = button;
            m_SelectedButtonIndex = m_Buttons.IndexOf(button);
            // If this page is inactive, DoTabSelect is queued. OnEnable later queues
            // DoEnableSelect behind it, and both run in that order.
            if (gameObject.activeInHierarchy) {
                DoTabSelect();
            } else {
                m_PendingUpdates.Enqueue(DoTabSelect);
            }
		}
	}

    public void SetSelectedTabIndex(int index) {
        index = FindActiveTabIndex(index);
        // With no active tab at or after index the selection stays as it is.
        if (index != -1 && m_SelectedButtonIndex != index) {
            m_SelectedButtonIndex = index;
            // While inactive, only the index is stored; DoEnableSelect resolves it to a button on
            // enable.
            if (gameObject.activeInHierarchy) {
                m_SelectedButton = m_Buttons[index];
                DoTabSelect();
            }
        }
    }

    public int GetSelectedTabIndex() {
        return m_SelectedButtonIndex;
    }
}
