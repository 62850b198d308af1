/*
 * Component the lobby links to itself: UILobby sets lobby on every instance under it. EnterUI and
 * ExitUI forward enter and leave notifications to the UIEventListener components beneath it and
 * then to its own delegates. PopUp and GoToPage pass navigation through to the lobby.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILobbyElement : MonoBehaviour
{
    public Delegates.VoidCallback OnEnterUI;
    public Delegates.VoidCallback OnExitUI;

    private UILobby m_Lobby;

    public UILobby lobby
    {
        get
        {
            return m_Lobby;
        }
        set
        {
            m_Lobby = value;
        }
    }

    private List<UIEventListener> m_Listeners = new List<UIEventListener>();

    /// <summary>
    /// Listeners are gathered once, including inactive ones; listeners added after Awake are not
    /// notified.
    /// </summary>
    void Awake()
    {
        GetComponentsInChildren<UIEventListener>( true, m_Listeners );
    }

    /// <summary>
    /// Sends a final exit notification on destruction, whether or not the element was ever entered.
    /// </summary>
    void OnDestroy()
    {
        ExitUI();
    }

    /// <summary>
    /// Needs lobby to have been set by UILobby first.
    /// </summary>
    public void PopUp(UIPopup popup)
    {
        lobby.Popup(popup);
    }

    public void GoToPage(UIPage page)
    {
        lobby.GoToPage(page);
    }

    public void EnterUI()
    {
        for( int i = 0; i < m_Listeners.Count; i++ )
        {
            m_Listeners[ i ].OnEnterUI();
        }

        if (OnEnterUI != null)
        {
            OnEnterUI();
        }
    }

    public void ExitUI()
    {
        for( int i = 0; i < m_Listeners.Count; i++ )
        {
            m_Listeners[ i ].OnExitUI();
        }

        if (OnExitUI != null)
        {
            OnExitUI();
        }
    }
}
