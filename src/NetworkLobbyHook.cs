/*
 * When the server loads the game scene for a lobby player, copies that player's index, name and
 * experience from the lobby object onto the Squad of the spawned game object. It also records the
 * name and experience in MatchManager's static slots and, with authority, sends the team name.
 */
using UnityEngine.Networking;

public class NetworkLobbyHook : LobbyHook
{
    public override void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, UnityEngine.GameObject lobbyPlayer, UnityEngine.GameObject gamePlayer)
    {
        LobbyPlayer lobby = lobbyPlayer.GetComponent<LobbyPlayer>();
        Squad squad = gamePlayer.GetComponent<Squad>();
        squad.playerIndex = lobby.playerIndex;
        squad._team = lobby.playerIndex;
        squad.name = "Squad_" + lobby.playerName;
        squad.playerName = lobby.playerName;
        squad.playerXP = lobby.playerXP;
        squad.isAuthorSquad = true;

        // Index 0 fills the first slot; any other index, not only 1, fills the second.
        if (lobby.playerIndex == 0)
        {
            MatchManager.initname0 = lobby.playerName;
            MatchManager.initxp0 = lobby.playerXP;
        }
        else
        {
            MatchManager.initname1 = lobby.playerName;
            MatchManager.initxp1 = lobby.playerXP;
        }

        if (MatchManager.instance && MatchManager.instance.hasAuthority)
        {
            MatchManager.instance.CmdSetTeamName(lobby.playerIndex, lobby.playerName);
        }

        return;
    }
}
