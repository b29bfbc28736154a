// Stands in for UNet's UnityEngine.Networking.NetworkWriter and NetworkReader: a byte buffer in UNet's format
// (little-endian floats, one-byte bools, UNet's packed uint).
using System.IO;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        /// <summary>
        /// The written bytes stay in this MemoryStream: unlike UNet's NetworkWriter, this one has
        /// no ToArray to pass them to a NetworkReader.
        /// </summary>
        readonly BinaryWriter m_Writer = new BinaryWriter(new MemoryStream());

        public void Write(float value) { m_Writer.Write(value); }
        public void Write(bool value) { m_Writer.Write(value); }

        // 1 byte up to 240, 2 up to 2287, 3 up to 67823, 4 up to 2^24-1, else 5.
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                m_Writer.Write((byte)value);
            }
            else if (value <= 2287)
            {
                m_Writer.Write((byte)((value - 240) / 256 + 241));
                m_Writer.Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                m_Writer.Write((byte)249);
                m_Writer.Write((byte)((value - 2288) / 256));
                m_Writer.Write((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                m_Writer.Write((byte)250);
                m_Writer.Write((byte)value);
                m_Writer.Write((byte)(value >> 8));
                m_Writer.Write((byte)(value >> 16));
            }
            else
            {
                m_Writer.Write((byte)251);
                m_Writer.Write(value);
            }
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader m_Reader;

        public NetworkReader(byte[] buffer) { m_Reader = new BinaryReader(new MemoryStream(buffer)); }

        public float ReadSingle() { return m_Reader.ReadSingle(); }
        public bool ReadBoolean() { return m_Reader.ReadByte() == 1; }

        public uint ReadPackedUInt32()
        {
            uint a0 = m_Reader.ReadByte();
            if (a0 < 241)
                return a0;
            uint a1 = m_Reader.ReadByte();
            if (a0 <= 248)
                return 240 + 256 * (a0 - 241) + a1;
            uint a2 = m_Reader.ReadByte();
            if (a0 == 249)
                return 2288 + 256 * a1 + a2;
            uint a3 = m_Reader.ReadByte();
            if (a0 == 250)
                return a1 | (a2 << 8) | (a3 << 16);
            return a1 | (a2 << 8) | (a3 << 16) | ((uint)m_Reader.ReadByte() << 24);
        }
    }
}
