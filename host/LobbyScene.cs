// The lobby scene ("Lobby"): UILobby with its pages and popups, GameLobbyUI, EnterMainGame.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void Lobby()
        {
            var root = Host.Build.Root("LobbyCanvas");
            var lobby = Lobby(root);
            Host.Build.Add<GameLobbyUI>(root);
            root.AddComponent<BGMCtrl>();
        }
    }
}
