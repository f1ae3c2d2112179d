/*
 * Reads values back in the layout NetWriter produces, using a BinaryReader over a MemoryStream on
 * a caller's array, either the whole array or a window of it. Fixed-size reads are little-endian
 * as BinaryReader defines them, and ReadVarInt undoes NetWriter's ZigZag varint. GetRegion copies
 * raw bytes from the backing array by window-relative position without moving the read cursor.
 */
using System.IO;
using UnityEngine;

// Wraps around a BinaryReader.
namespace RALRENOR.OptNet
{
    public class NetReader
    {
        public NetReader(byte[] data)
        {
            m_binReader = new BinaryReader(new MemoryStream(data));
            m_data = data;
            m_initialOffset = 0;
        }
        /// <summary>
        /// Stream position 0 is data[index], and the stream is read-only.
        /// </summary>
        public NetReader(byte[] data, int index, int count)
        {
            m_binReader = new BinaryReader(new MemoryStream(data, index, count, false));
            m_data = data;
            m_initialOffset = index;
        }

        public int ReadInt32()
        {
            return m_binReader.ReadInt32();
        }
        public uint ReadUInt32()
        {
            return m_binReader.ReadUInt32();
        }
        public short ReadInt16()
        {
            return m_binReader.ReadInt16();
        }
        public float ReadFloat()
        {
            return m_binReader.ReadSingle();
        }
        public byte ReadByte()
        {
            return m_binReader.ReadByte();
        }
        public byte[] ReadBytes(int count)
        {
            return m_binReader.ReadBytes(count);
        }
        public string ReadString()
        {
            return m_binReader.ReadString();
        }

		/// <summary>
		/// Gathers 7-bit groups, lowest first, until it reads a byte without the 128 bit, then
		/// ZigZag-decodes. For example, a single byte 3 gives raw 3, and 1 ^ -1 yields -2.
		/// </summary>
		public int ReadVarInt() 
		{ 
			var i = 0; 
			var shift = 0;
			int b; 
			do { 
				b = m_binReader.ReadByte(); 
				var next = (b & 127) << shift; 
				i |= next; 
				shift += 7; 
			} 
			while ((b >> 7) != 0); 
			
			// ZigZag decoding 
			i = (int)((uint)i >> 1) ^ (i << 31 >> 31); 
			return i; 
		}
		
		public Vector3 ReadVec3Full()
		{
			float x = m_binReader.ReadSingle();
			float y = m_binReader.ReadSingle();
			float z = m_binReader.ReadSingle();
			return new Vector3(x, y, z);
		}
		
		private float ShortToSmall(short s)
        {
			return s / 4096f;
		}

		/// <summary>
		/// start is relative to the window's index: a reader built with index 10 copies
		/// data[12..15] for GetRegion(2, 4).
		/// </summary>
		public byte[] GetRegion(int start, int len)
		{
			byte[] region = new byte[len];
			System.Array.Copy(m_data, start + m_initialOffset, region, 0, len);
			return region;
		}

        protected Stream BaseStream
        {
            get { return m_binReader.BaseStream; }
        }
        protected BinaryReader m_binReader;

		private byte[] m_data;
		private int m_initialOffset;
	}
}
