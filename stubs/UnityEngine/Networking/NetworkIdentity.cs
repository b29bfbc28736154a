// Stands in for UNet's UnityEngine.Networking.NetworkIdentity: the net id of a spawned object and, on this host
// (server and local client at once), its server, client, authority and local-player state.
using System;
using System.Collections;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] bool m_LocalPlayerAuthority;
        [NonSerialized] NetworkInstanceId m_NetId;
        [NonSerialized] internal bool m_IsServer;
        [NonSerialized] bool m_HasAuthority;
        [NonSerialized] internal NetworkConnection m_ConnectionToClient;
        [NonSerialized] NetworkConnection m_ClientAuthorityOwner;
        [NonSerialized] NetworkBehaviour[] m_Behaviours = new NetworkBehaviour[0];

        public NetworkInstanceId netId { get { return m_NetId; } }
        public bool hasAuthority { get { return m_HasAuthority; } }
        public bool localPlayerAuthority { get { return m_LocalPlayerAuthority; } set { m_LocalPlayerAuthority = value; } }
        // On the host every client is the local one, so an object owned by a client answers with that connection.
        public NetworkConnection connectionToClient { get { return m_ConnectionToClient ?? m_ClientAuthorityOwner; } }

        // A NetworkBehaviour requires a NetworkIdentity on its object (Unity adds one with the behaviour).
        internal static NetworkIdentity Of(GameObject go)
        {
            NetworkIdentity id = go.GetComponent<NetworkIdentity>();
            return id ? id : go.AddComponent<NetworkIdentity>();
        }

        // Spawn on the server; with the local client on the same host there is no spawn message, so the client
        // starts here too. The server has authority unless a client is meant to.
        internal void OnStartServer(NetworkInstanceId id)
        {
            m_NetId = id;
            m_IsServer = true;
            m_HasAuthority = !m_LocalPlayerAuthority;
            m_Behaviours = gameObject.GetComponents<NetworkBehaviour>();
            Each(b => b.OnStartServer());
            if (NetworkClient.active)
                Each(b => b.OnStartClient());
            if (m_HasAuthority)
                Each(b => b.OnStartAuthority());
        }

        internal bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!m_LocalPlayerAuthority)
            {
                Debug.LogError("AssignClientAuthority can only be used for NetworkIdentity component with LocalPlayerAuthority set.");
                return false;
            }
            m_ClientAuthorityOwner = conn;
            // The local client handles the authority message on its next update.
            if (gameObject.activeInHierarchy)
                StartCoroutine(GrantAuthority());
            else
                ForceAuthority();
            return true;
        }

        IEnumerator GrantAuthority()
        {
            yield return null;
            ForceAuthority();
        }

        void ForceAuthority()
        {
            if (m_HasAuthority)
                return;
            m_HasAuthority = true;
            Each(b => b.OnStartAuthority());
        }

        internal void SetLocalPlayer()
        {
            ForceAuthority();
            Each(b => b.OnStartLocalPlayer());
        }

        // UNet logs what a callback throws and goes on with the others.
        void Each(Action<NetworkBehaviour> call)
        {
            foreach (NetworkBehaviour b in m_Behaviours)
            {
                if (!b)
                    continue;
                try { call(b); }
                catch (Exception e) { Host.LogException(e); }
            }
        }
    }
}
