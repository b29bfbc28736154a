using UnityEngine;

/// <summary>
/// One player of a match as the lobby knows it; the lobby hook copies it onto the player's squad
/// when the battle scene is loaded. The index is also the team.
/// </summary>
public class LobbyPlayer : MonoBehaviour
{
    public int playerIndex;
    public string playerName = string.Empty;
    public int playerXP;
}
