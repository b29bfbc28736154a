// Stands in for UNet's UnityEngine.Networking.NetworkManager (Unity 5.3): this process is the host, server and local
// client at once; scene changes, the local player and the matchmaker hook-up go as a host's would.
using System;
using System.Collections;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static string networkSceneName = "";

        public string offlineScene { get; set; } = "";
        public string onlineScene { get; set; } = "";
        public GameObject playerPrefab { get; set; }
        [NonSerialized] public NetworkClient client;
        [NonSerialized] public NetworkMatch matchMaker;
        [NonSerialized] public MatchInfo matchInfo;
        [NonSerialized] string m_LoadingScene;

        void Awake()
        {
            if (singleton && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            InitializeSingleton();
        }

        void InitializeSingleton()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public bool StartServer()
        {
            bool change = StartServerCore();
            if (change)
                ServerChangeScene(onlineScene);
            return true;
        }

        // Returns whether the online scene is still to be loaded.
        bool StartServerCore()
        {
            InitializeSingleton();
            NetworkServer.active = true;
            OnStartServer();
            bool change = !string.IsNullOrEmpty(onlineScene) && onlineScene != networkSceneName && onlineScene != offlineScene;
            if (!change)
                NetworkServer.SpawnObjects();
            return change;
        }

        public virtual NetworkClient StartHost()
        {
            // The local client exists from the start, so what the server spawns starts on it too.
            client = new NetworkClient();
            bool change = StartServerCore();
            ConnectLocalClient();
            if (change)
                ServerChangeScene(onlineScene);
            return client;
        }

        public virtual NetworkClient StartHost(MatchInfo info)
        {
            matchInfo = info;
            return StartHost();
        }

        public NetworkClient StartClient() { return StartClient(null); }

        public NetworkClient StartClient(MatchInfo info)
        {
            InitializeSingleton();
            matchInfo = info;
            client = new NetworkClient();
            if (NetworkServer.active)
                ConnectLocalClient();
            else
                StartCoroutine(FailConnect(client));
            return client;
        }

        void ConnectLocalClient()
        {
            NetworkConnection conn = client.connection;
            NetworkServer.s_LocalConnection = conn;
            client.isConnected = true;
            if (string.IsNullOrEmpty(onlineScene) || onlineScene == offlineScene)
                ReadyAndAddPlayer(conn);
        }

        // No server runs elsewhere: a client's connect attempt fails on its next update.
        IEnumerator FailConnect(NetworkClient c)
        {
            yield return null;
            if (client == c)
                OnClientDisconnect(c.connection);
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
                return;
            // The matchmaker drops a match whose host has gone.
            if (matchInfo != null)
                NetworkMatch.Drop(matchInfo.networkId);
            NetworkServer.Shutdown();
            StopMatchMaker();
            LoadOfflineScene();
        }

        public void StopClient()
        {
            NetworkClient.active = false;
            client = null;
            StopMatchMaker();
            LoadOfflineScene();
        }

        void LoadOfflineScene()
        {
            if (string.IsNullOrEmpty(offlineScene) || networkSceneName == offlineScene)
                return;
            networkSceneName = offlineScene;
            SceneManager.LoadScene(offlineScene);
        }

        public void StartMatchMaker()
        {
            matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public void StopMatchMaker()
        {
            if (matchMaker)
                Destroy(matchMaker);
            matchMaker = null;
            matchInfo = null;
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName))
            {
                Debug.LogError("ServerChangeScene empty scene name");
                return;
            }
            InitializeSingleton();
            networkSceneName = newSceneName;
            m_LoadingScene = newSceneName;
            if (!GetComponent<SceneWatcher>())
                gameObject.AddComponent<SceneWatcher>();
            SceneManager.LoadScene(newSceneName);
        }

        // Once the scene is loaded: its networked objects spawn, then the local client hears of it.
        internal void FinishLoadScene()
        {
            if (m_LoadingScene == null)
                return;
            m_LoadingScene = null;
            if (NetworkServer.active)
                NetworkServer.SpawnObjects();
            if (client != null && client.isConnected)
                OnClientSceneChanged(client.connection);
        }

        // The local client gets ready and asks for its player, which the server creates at once.
        void ReadyAndAddPlayer(NetworkConnection conn)
        {
            if (!NetworkServer.active)
                return;
            foreach (PlayerController p in conn.playerControllers)
                if (p.gameObject)
                    return;
            OnServerAddPlayer(conn, 0);
        }

        public virtual void OnStartServer() { }
        // Called when a remote client leaves; on this single host there is none.
        public virtual void OnServerDisconnect(NetworkConnection conn) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn) { ReadyAndAddPlayer(conn); }

        public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }

        public virtual void OnMatchCreate(CreateMatchResponse matchInfo)
        {
            if (matchInfo.success)
                StartHost(new MatchInfo(matchInfo));
            else
                Debug.LogError("Create Failed:" + matchInfo);
        }
    }

    // Tells the kept network manager that a scene it asked for has loaded (before the scene's Start messages).
    sealed class SceneWatcher : MonoBehaviour
    {
        void OnLevelWasLoaded(int level)
        {
            NetworkManager manager = GetComponent<NetworkManager>();
            if (manager)
                manager.FinishLoadScene();
        }
    }
}
