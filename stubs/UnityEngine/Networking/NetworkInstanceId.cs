// Stands in for UNet's UnityEngine.Networking.NetworkInstanceId: the net id the server gives a spawned object.
namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        /// <summary>
        /// UNet exposes this number as Value; this stub shows it only through ToString and
        /// GetHashCode.
        /// </summary>
        readonly uint m_Value;

        public NetworkInstanceId(uint value) { m_Value = value; }

        public static NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);


        public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value == c2.m_Value; }
        public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value != c2.m_Value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId && ((NetworkInstanceId)obj).m_Value == m_Value; }
        public override int GetHashCode() { return (int)m_Value; }
        public override string ToString() { return m_Value.ToString(); }
    }
}
