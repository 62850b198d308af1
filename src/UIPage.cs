/*
 * Lets a page close itself: GoBack asks its lobby, or UILobby.Current if it has none, to go back,
 * but only while this page is current.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage : UILobbyElement {
	public void GoBack() {
        var lobby = (this.lobby == null) ? UILobby.Current : this.lobby;
        if (lobby.IsCurrentPage(this)) {
            lobby.GoBack();
        }
    }
}
