/*
 * Lets a popup close itself: GoBack asks its lobby, or UILobby.Current, to go back only while this
 * popup is current.
 */
using UnityEngine;

public class UIPopup : UILobbyElement {
	public void GoBack() {
        var lobby = (this.lobby == null) ? UILobby.Current : this.lobby;
        if (lobby.IsCurrentPopup(this)) {
            lobby.GoBack();
        }
    }
}
