using UnityEngine;

public class UIPopup : UILobbyElement {
	/// <summary>
	/// Only pops when this popup is on top.
	/// </summary>
	public void GoBack() {
        var lobby = (parentLobby == null) ? UILobby.Current : parentLobby;
        if (lobby.IsCurrentPopup(this)) {
            lobby.GoBack();
        }
    }
}
