using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

/// <summary>
/// The game's network manager. A ranked search joins a listed match with room or hosts one; the
/// tutorial hosts a match of its own. Either way the battle scene (onlineScene) is loaded by name,
/// each player who comes in gets a LobbyPlayer that the lobby hook copies onto the player's squad,
/// and the match starts once the host's own player is in: a missing opponent is played by the bot.
/// backDelegate ends the match and goes back to the lobby (offlineScene).
/// </summary>
public class NGNetworkManager : NetworkManager
{
    public static string serverVersion = "1";
    public static int server_domain = 0;

    public MatchCategory _matchCategory = MatchCategory.RankedMatch;
    public MatchType _matchType = MatchType.None;
    public ulong CurrentMatchID;
    public bool IsHosting;
    public Action backDelegate;

    readonly List<LobbyPlayer> _lobbyPlayers = new List<LobbyPlayer>();

    public static NGNetworkManager instance
    {
        get { return singleton as NGNetworkManager; }
    }

    void Start()
    {
        backDelegate = BackToLobby;
    }

    public static bool HasInternetConnection()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void TryToJoin(ListMatchResponse response)
    {
        foreach (MatchDesc match in response.matches)
        {
            if (match.currentSize > 0 && match.currentSize < match.maxSize)
            {
                matchMaker.JoinMatch(match.networkId, string.Empty, OnMatchJoined);
                return;
            }
        }
        matchMaker.CreateMatch("v" + serverVersion + "--" + ProfileManager.m_PlayerId, 2, true, string.Empty, OnMatchCreate);
    }

    public override void OnMatchCreate(CreateMatchResponse response)
    {
        if (!response.success)
        {
            GUIManager.instance.HideConnectingScreen();
            return;
        }
        CurrentMatchID = (ulong)response.networkId;
        IsHosting = true;
        base.OnMatchCreate(response);
    }

    void OnMatchJoined(JoinMatchResponse response)
    {
        if (!response.success)
        {
            GUIManager.instance.HideConnectingScreen();
            return;
        }
        CurrentMatchID = (ulong)response.networkId;
        IsHosting = false;
        StartClient(new MatchInfo(response));
    }

    /// <summary>
    /// The first-time tutorial, a match of the player's own.
    /// </summary>
    public void SetupTutorialMatch()
    {
        HostMatch(MatchCategory.Tutorial, MatchType.VictoryPointControl);
    }

    /// <summary>
    /// A match of the player's own on this device, without the matchmaker.
    /// </summary>
    public void HostMatch(MatchCategory category, MatchType type)
    {
        _matchCategory = category;
        _matchType = type;
        CurrentMatchID = 0;
        IsHosting = true;
        StartHost();
    }

    public override void OnStartServer()
    {
        foreach (LobbyPlayer player in _lobbyPlayers)
        {
            Destroy(player.gameObject);
        }
        _lobbyPlayers.Clear();
    }

    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        bool local = client != null && conn == client.connection;
        LobbyPlayer lobby = new GameObject("LobbyPlayer" + _lobbyPlayers.Count).AddComponent<LobbyPlayer>();
        lobby.transform.SetParent(transform, false);
        lobby.playerIndex = _lobbyPlayers.Count;
        lobby.playerName = local ? ProfileManager.m_PlayerName : "Player " + (lobby.playerIndex + 1);
        lobby.playerXP = local ? ProfileManager.m_PlayerXP : 0;
        _lobbyPlayers.Add(lobby);

        GameObject player = (GameObject)Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
        LobbyHook hook = GetComponent<LobbyHook>();
        if (hook)
        {
            hook.OnLobbyServerSceneLoadedForPlayer(this, lobby.gameObject, player);
        }
        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);

        if (local && MatchManager.instance)
        {
            MatchManager.instance.StartMatch();
        }
    }

    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        base.OnClientSceneChanged(conn);
        GUIManager.instance.HideConnectingScreen();
        GUIManager.instance.ChangeTo(GUIManager.Panel.Battle);
    }

    /// <summary>
    /// The opponent left: whoever stays wins a running match; one that had not started is dropped.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        MatchManager match = MatchManager.instance;
        if (!match || match.resultSequence)
        {
            return;
        }
        if (match.matchStarted)
        {
            match.WinMatch();
            match.RpcBaseCaptured();
        }
        else
        {
            match.ClearInvalidMatch();
            Leave();
        }
    }

    /// <summary>
    /// The host left, or could not be reached.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        MatchManager match = MatchManager.instance;
        if (match && !match.resultSequence && match.matchStarted)
        {
            match.WinMatch();
            backDelegate();
            return;
        }
        if (match && !match.resultSequence)
        {
            match.ClearInvalidMatch();
        }
        GUIManager.instance.HideConnectingScreen();
        base.OnClientDisconnect(conn);
    }

    /// <summary>
    /// Scores the match (the tutorial just ends), then leaves it; leaving loads the lobby again.
    /// </summary>
    void BackToLobby()
    {
        if (MatchManager.instance && Squad.playerInstance)
        {
            MatchManager.instance.CalculateScores();
        }
        if (_matchCategory == MatchCategory.Tutorial)
        {
            TutorialManager.Instance.EndTutorial();
            _matchCategory = MatchCategory.RankedMatch;
            _matchType = MatchType.None;
        }
        Leave();
    }

    void Leave()
    {
        if (NetworkServer.active)
        {
            StopHost();
        }
        else
        {
            StopClient();
        }
    }
}
