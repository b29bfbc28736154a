using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This hook is invoked when the game (level) is loaded so that you can 
/// apply lobby data to the game player object (eg. player name, color...).
/// The scripts on the lobby player prefab can be used to store this data 
/// until the game is loaded.
/// </summary>
public abstract class LobbyHook : MonoBehaviour
{
    /// <summary>
    /// Does nothing by default. Subclasses copy lobby player data onto the game player here.
    /// </summary>
    public virtual void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
    {
    }
}
