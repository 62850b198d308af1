/*
 * Lets a UI callback reach the in-game scene's singleton to return to the lobby.
 */
using UnityEngine;

public class BackToLobbyCallback : MonoBehaviour {

	public void BackToLobby () {
		InGameScene.Inst.BackToLobby();
	}
}
