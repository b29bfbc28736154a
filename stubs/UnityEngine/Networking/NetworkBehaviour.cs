// Stands in for UNet's UnityEngine.Networking.NetworkBehaviour: a script on a networked object, answering from its
// NetworkIdentity on this host; SyncVar setters only set the field and its dirty bit (there is no remote client).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] uint m_SyncVarDirtyBits;
        [NonSerialized] NetworkIdentity m_MyView;

        NetworkIdentity myView
        {
            get
            {
                if (!m_MyView)
                    m_MyView = NetworkIdentity.Of(gameObject);
                return m_MyView;
            }
        }

        /// <summary>
        /// This and isClient report whether the server or a client is running, even for an object
        /// that was never spawned; UNet's NetworkBehaviour answers both from the object's
        /// NetworkIdentity.
        /// </summary>
        public bool isServer { get { return NetworkServer.active; } }
        public bool isClient { get { return NetworkClient.active; } }
        public bool hasAuthority { get { return myView.hasAuthority; } }
        public NetworkInstanceId netId { get { return myView.netId; } }
        public NetworkConnection connectionToClient { get { return myView.connectionToClient; } }
        protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue))
                return;
            m_SyncVarDirtyBits |= dirtyBit;
            fieldValue = value;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState)
                writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState)
                reader.ReadPackedUInt32();
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStartLocalPlayer() { }
    }
}
