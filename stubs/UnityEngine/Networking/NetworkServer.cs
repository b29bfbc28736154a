// Stands in for UNet's UnityEngine.Networking.NetworkServer, ClientScene, NetworkClient, NetworkConnection and
// PlayerController: this one process is the host, so the server and its local client share one connection and one
// set of spawned objects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        static readonly Dictionary<NetworkInstanceId, GameObject> s_Objects = new Dictionary<NetworkInstanceId, GameObject>();
        static uint s_NextNetId = 1;
        // The host's local client, the only client connection in this process.
        internal static NetworkConnection s_LocalConnection;

        public static bool active { get; internal set; }

        public static void Spawn(GameObject obj) { SpawnObject(obj, null); }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            NetworkIdentity id = SpawnObject(obj, null);
            // A null connection gives authority to the host's local client here; UNet's
            // AssignClientAuthority refuses a null owner, logs an error and returns false.
            return id != null && id.AssignClientAuthority(conn ?? s_LocalConnection);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, GameObject player)
        {
            NetworkIdentity uv = player.GetComponent<NetworkIdentity>();
            if (uv == null || uv.connectionToClient == null)
            {
                Debug.LogError("SpawnWithClientAuthority player object is not a player.");
                return false;
            }
            return SpawnWithClientAuthority(obj, uv.connectionToClient);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            GameObject go;
            return s_Objects.TryGetValue(netId, out go) ? go : null;
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity id = SpawnObject(player, conn);
            if (id == null)
                return false;
            conn.playerControllers.RemoveAll(p => p.playerControllerId == playerControllerId);
            conn.playerControllers.Add(new PlayerController { playerControllerId = playerControllerId, gameObject = player });
            id.SetLocalPlayer();
            return true;
        }

        static NetworkIdentity SpawnObject(GameObject obj, NetworkConnection player)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return null;
            }
            NetworkIdentity id = NetworkIdentity.Of(obj);
            if (player != null)
                id.m_ConnectionToClient = player;
            if (!id.m_IsServer)
            {
                var netId = new NetworkInstanceId(s_NextNetId++);
                s_Objects[netId] = obj;
                foreach (NetworkBehaviour b in obj.GetComponents<NetworkBehaviour>())
                    s_SyncVarValues[b] = SyncVarValues(b);
                id.OnStartServer(netId);
            }
            return id;
        }

        // After a scene loads on the server the networked objects placed in it are spawned.
        internal static void SpawnObjects()
        {
            if (!active)
                return;
            // FindObjectsOfType here skips inactive objects, so disabled scene objects are never
            // spawned; UNet's SpawnObjects finds them through Resources.FindObjectsOfTypeAll,
            // activates them and spawns them.
            foreach (NetworkIdentity id in Object.FindObjectsOfType<NetworkIdentity>())
                SpawnObject(id.gameObject, null);
            foreach (NetworkBehaviour b in Object.FindObjectsOfType<NetworkBehaviour>())
                SpawnObject(b.gameObject, null);
        }

        internal static void Shutdown()
        {
            foreach (GameObject go in s_Objects.Values)
                if (go)
                    Object.Destroy(go);
            s_Objects.Clear();
            s_SyncVarValues.Clear();
            s_LocalConnection = null;
            active = false;
        }

#pragma warning disable CA2255 // Host.Reset clears this state in every process that loads the stand-ins
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register() { Host.onReset += Reset; Host.s_LateFrame += RunSyncVarHooks; }

        // What the weaver's SyncVar setters do on a host: a hooked field that changed is put back, its hook is called
        // with the new value, and then the new value is set.
        static readonly Dictionary<NetworkBehaviour, object[]> s_SyncVarValues = new Dictionary<NetworkBehaviour, object[]>();
        static readonly Dictionary<System.Type, KeyValuePair<System.Reflection.FieldInfo, System.Reflection.MethodInfo>[]> s_Hooks =
            new Dictionary<System.Type, KeyValuePair<System.Reflection.FieldInfo, System.Reflection.MethodInfo>[]>();

        static KeyValuePair<System.Reflection.FieldInfo, System.Reflection.MethodInfo>[] Hooks(System.Type type)
        {
            KeyValuePair<System.Reflection.FieldInfo, System.Reflection.MethodInfo>[] hooks;
            if (s_Hooks.TryGetValue(type, out hooks))
                return hooks;
            var list = new List<KeyValuePair<System.Reflection.FieldInfo, System.Reflection.MethodInfo>>();
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            for (System.Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (System.Reflection.FieldInfo f in t.GetFields(flags | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    var sv = (SyncVarAttribute)System.Attribute.GetCustomAttribute(f, typeof(SyncVarAttribute));
                    System.Reflection.MethodInfo hook = sv == null || string.IsNullOrEmpty(sv.hook) ? null : type.GetMethod(sv.hook, flags, null, new[] { f.FieldType }, null);
                    if (hook != null)
                        list.Add(new KeyValuePair<System.Reflection.FieldInfo, System.Reflection.MethodInfo>(f, hook));
                }
            return s_Hooks[type] = list.ToArray();
        }

        // The hooked fields' values as they are now, from which a later change is seen.
        static object[] SyncVarValues(NetworkBehaviour b)
        {
            var hooks = Hooks(b.GetType());
            object[] values = new object[hooks.Length];
            for (int i = 0; i < hooks.Length; i++)
                values[i] = hooks[i].Key.GetValue(b);
            return values;
        }

        /// <summary>
        /// Hooks run at most once per frame per changed field, so a SyncVar assigned several times
        /// in one frame gets one hook call with its last value; with UNet's weaver, each assignment
        /// through the setter on a host calls the hook.
        /// </summary>
        static void RunSyncVarHooks()
        {
            if (!active || !NetworkClient.active)
                return;
            foreach (GameObject go in new List<GameObject>(s_Objects.Values))
            {
                if (!go)
                    continue;
                foreach (NetworkBehaviour b in go.GetComponents<NetworkBehaviour>())
                {
                    var hooks = Hooks(b.GetType());
                    if (hooks.Length == 0)
                        continue;
                    object[] seen;
                    if (!s_SyncVarValues.TryGetValue(b, out seen))
                    {
                        s_SyncVarValues[b] = SyncVarValues(b);
                        continue;
                    }
                    for (int i = 0; i < hooks.Length && b; i++)
                    {
                        object now = hooks[i].Key.GetValue(b);
                        if (Equals(now, seen[i]))
                            continue;
                        hooks[i].Key.SetValue(b, seen[i]);
                        try { hooks[i].Value.Invoke(b, new[] { now }); }
                        catch (System.Reflection.TargetInvocationException e) { Host.LogException(e.InnerException); }
                        hooks[i].Key.SetValue(b, now);
                        seen[i] = now;
                    }
                }
            }
        }

        static void Reset()
        {
            s_SyncVarValues.Clear();
            s_Objects.Clear();
            s_NextNetId = 1;
            s_LocalConnection = null;
            active = false;
            NetworkClient.active = false;
            NetworkManager.singleton = null;
            NetworkManager.networkSceneName = "";
            NetworkMatch.Reset();
        }
    }

    public class ClientScene
    {
        // The host's client sees the server's objects.
        public static GameObject FindLocalObject(NetworkInstanceId netId) { return NetworkServer.FindLocalObject(netId); }
    }

    public class NetworkClient
    {
        readonly NetworkConnection m_Connection = new NetworkConnection();

        public NetworkClient() { active = true; }

        public static bool active { get; internal set; }
        public NetworkConnection connection { get { return m_Connection; } }
        public bool isConnected { get; internal set; }

        // The local client of a host has no round trip.
        public int GetRTT() { return 0; }
    }

    public class NetworkConnection
    {
        readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();

        public List<PlayerController> playerControllers { get { return m_PlayerControllers; } }
    }

    public class PlayerController
    {
        public short playerControllerId;
        public GameObject gameObject;
    }
}
