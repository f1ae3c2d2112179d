/*
 * Builds a growable byte buffer for network messages that NetReader can read back. A BinaryWriter
 * over a MemoryStream writes fixed-size values little-endian, strings, raw bytes, and ZigZag
 * varints staged in a reusable 5-byte scratch array. Other buffers can be appended, and the result
 * leaves either as a fresh array via ToArray or copied into a caller's array via CopyTo.
 */
using System.IO;
using UnityEngine;

namespace RALRENOR.OptNet
{
	public class NetWriter : INetData {
		public NetWriter(int initialCapacity = 0) {
			m_memStream = new MemoryStream(initialCapacity);
			m_binWriter = new BinaryWriter(m_memStream);

			// Maximum size for VarInt MIGHT BE this much. 
			m_valueBuffer = new byte[5];
		}

		public bool HasData() {
			return m_memStream.Length > 0;
		}

		/// <summary>
		/// Size is the stream length, the furthest byte written. Position is where the next write
		/// lands, and the two differ after a subclass seeks back.
		/// </summary>
		public int Size {
			get { return (int)m_memStream.Length;}
		}

		public int Position
		{
			get { return (int)m_memStream.Position; }
		}

		public void Write(byte b)
        {
			m_binWriter.Write(b);
        }
		
		public void Write(byte[] bytes, int start = 0, int maxLength = int.MaxValue) {
			if (bytes == null) {
				throw new System.ArgumentNullException();
			}

			if (start < 0) {
				throw new System.ArgumentOutOfRangeException();
			}

			// Clamps the count to the bytes left after start, so a 10-byte array with start 4
			// writes 6 bytes.
			maxLength = System.Math.Max(0, System.Math.Min(maxLength, bytes.Length - start));
			m_binWriter.Write(bytes, start, maxLength);
		}

        public void Write(string s)
        {
            m_binWriter.Write(s);
        }

        public void WriteInt32(int i)
        {
			m_binWriter.Write(i);
        }
        public void WriteInt32(uint i)
        {
            m_binWriter.Write(i);
        }
        public void WriteInt16(short i)
        {
            m_binWriter.Write(i);
        }
        public void WriteInt16(ushort i)
        {
            m_binWriter.Write(i);
        }

		public void Write(float f)
		{
			m_binWriter.Write(f);
		}

        public void Write(short s)
        {
            m_binWriter.Write(s);
        }

		public void WriteVec3Full(Vector3 v)
        {
			m_binWriter.Write(v.x);
			m_binWriter.Write(v.y);
			m_binWriter.Write(v.z);
        }

		/// <summary>
		/// ZigZag maps signed to unsigned so small negatives stay short (0→0, -1→1, 1→2), then
		/// emits 7-bit groups lowest first with 128 marking that more follow. For example, 64
		/// becomes 128, written as 0x80 then 0x01, and the method returns 2.
		/// </summary>
		public int WriteVarInt(int i) 
		{ 
			// ZigZag encoding 
			uint op = (uint)((i << 1) ^ (i >> 31)); 
			int idx = 0; 
			
			do { 
				byte b = (byte)(op & 127); 
				op >>= 7; 
				
				// add 128 if there are more bytes to come 
				if (op != 0) { 
					b |= 128; 
				} 
				m_valueBuffer[idx++] = b;

			} 
			while (op != 0);

			// Write those bytes into the underlying stream
			Write(m_valueBuffer, 0, idx);
			
			return idx;
		}
		
		public void Append(byte[] data)
		{
			if (data != null) {
				m_binWriter.Write(data);
			}
		}

		/// <summary>
		/// Empty sources are skipped. The cast selects the private Append(NetWriter) overload,
		/// which reads the other buffer in place instead of copying it through ToArray.
		/// </summary>
		public void Append(INetData netData)
		{
			if (netData.HasData())
			{
				if (netData is NetWriter)
				{
					Append(netData as NetWriter);
				}
				else
				{
					m_binWriter.Write(netData.ToArray());
				}
			}
		}

		public byte[] ToArray()
		{
			return m_memStream.ToArray();
		}

		/// <summary> Copies up to maxLength bytes from this NetWriter and copies it to dest.</summary>
		/// <returns> The number of bytes actually copied to dest. </returns>
		public int CopyTo(byte[] dest, int destIdx = 0, int srcIdx = 0, int maxLength = int.MaxValue)
		{
			if (destIdx < 0)
			{
				throw new System.ArgumentOutOfRangeException();
			}
			if (srcIdx < 0)
			{
				throw new System.ArgumentOutOfRangeException();
			}

			// Both limits clamp toCopy. With Length 10, dest length 8, destIdx 2 and srcIdx 3, the
			// result is min(6, 7) = 6 bytes. GetBuffer may hold more than Length, so the stream
			// length is the bound.
			maxLength = System.Math.Min(maxLength, dest.Length - destIdx);
			maxLength = System.Math.Min(maxLength, (int)(m_memStream.Length - srcIdx));

			int toCopy = System.Math.Max(maxLength, 0);
			if (toCopy > 0)
			{
				System.Array.Copy(m_memStream.GetBuffer(), srcIdx, dest, destIdx, toCopy);
			}
			return toCopy;
		}

		protected MemoryStream memoryStream
		{
			get { return m_memStream; }
		}

		protected BinaryWriter binaryWriter
		{
			get { return m_binWriter; }
		}

		private void Append(NetWriter other)
		{
			m_binWriter.Write(other.m_memStream.GetBuffer(), 0, (int)other.m_memStream.Length);
		}

		private readonly MemoryStream m_memStream;
		private readonly BinaryWriter m_binWriter;
		private readonly byte[] m_valueBuffer;
    }
}
