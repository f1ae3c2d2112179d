/*
 * Reads primitive values straight out of a byte array from a base offset, advancing Position after
 * each read so values come out in stream order. Position counts from the base offset, so every
 * access indexes m_data[m_baseIdx + Position]. A static pool of 512 reusable readers is handed out
 * by Alloc and returned by Free. Multi-byte values go through BitConverter and so follow the
 * machine's byte order.
 */
using System.Text;
using UnityEngine;

namespace RALRENOR.OptNet
{
    public class InPlaceBinaryReader
    {
        public int Position
        {
            get;
            set;
        }

        /// <summary>
        /// Bytes left past the base offset and the current position.
        /// </summary>
        public int Remaining
        {
            get
            {
                return (m_data.Length - Position) - m_baseIdx;
            }
        }

        /// <summary>
        /// Fills the pool on first use, then searches from the next-free index for a slot not in
        /// use, wrapping at 512. The chosen reader is re-initialized on the given data and records
        /// its slot for Free.
        /// </summary>
        public static InPlaceBinaryReader Alloc(byte[] data, int initialOffset)
        {
            if (s_binaryReaderPoolNextFree == -1)
            {
                _initPool();
            }

            // If we've reached the end of the list, wrap around to the 
            // beginning and the best-case assumption is that we've completed
            // a "pass" through the pool.
            s_binaryReaderPoolNextFree %= MAX_BINARY_READERS_IN_POOL;

            // If this entry's in use, search for the next available one.
            // This is a disgusting n^2 search, so we detect and warn about
            // abuse of the system first. 
            int nanny = 0;
            while (s_binaryReaderPool[s_binaryReaderPoolNextFree].BeingUsedInPool)
            {
                ++s_binaryReaderPoolNextFree;
                s_binaryReaderPoolNextFree %= MAX_BINARY_READERS_IN_POOL;

                ++nanny;
                // Every one of the 512 slots has been checked and found in use.
                if (nanny == MAX_BINARY_READERS_IN_POOL)
                {
                    throw new System.Exception("Ran out of InPlaceBinaryReader objects in pool.");
                }
            }

            var ret = s_binaryReaderPool[s_binaryReaderPoolNextFree];
            ret.Init(data, initialOffset);
            ret.PoolEntryIdx = s_binaryReaderPoolNextFree;
            s_binaryReaderPool[s_binaryReaderPoolNextFree].BeingUsedInPool = true;

            return ret;
        }

        static void _initPool()
        {
            s_binaryReaderPool = new InPlaceBinaryReader[MAX_BINARY_READERS_IN_POOL];
            s_binaryReaderPoolNextFree = 0;
            for (int i = 0; i < MAX_BINARY_READERS_IN_POOL; ++i)
            {
                s_binaryReaderPool[i] = new InPlaceBinaryReader(null, 0);
            }
        }

        static int _countUsedPoolObjects()
        {
            int count = 0;
            for (int i = 0; i < MAX_BINARY_READERS_IN_POOL; ++i)
            {
                if (s_binaryReaderPool[i].BeingUsedInPool) ++count;
            }
            return count;
        }

        /// <summary>
        /// Only for readers from Alloc. The freed slot becomes the first one Alloc tries next.
        /// </summary>
        public static void Free(InPlaceBinaryReader reader)
        {
            s_binaryReaderPool[reader.PoolEntryIdx].BeingUsedInPool = false;
            s_binaryReaderPoolNextFree = reader.PoolEntryIdx;
        }


        //
        // Instance members
        //
        public InPlaceBinaryReader(byte[] data = null, int initialOffset = 0)
        {
            Init(data, initialOffset);
        }

        public void Init(byte[] data, int initialOffset = 0)
        {
            // A null array is replaced by a shared empty array, so a reader built without data
            // reports zero Remaining.
            if (data == null)
            {
                m_data = EMPTY_CONTENTS;
            }

            else
            {
                m_data = data;
            }

            // Later reads are offset by this, and Position restarts at 0 for the new data.
            m_baseIdx = initialOffset;

            Position = 0;
            m_stringBuilder.Clear();
        }

        /// <summary>
        /// Base-128 varint: each byte contributes its low 7 bits at the next 7-bit shift, and a set
        /// high bit means another byte follows. The result is then zigzag-decoded. The bytes 0xAC
        /// 0x02 give 300, which decodes to 150; a single 0x03 decodes to -2.
        /// </summary>
        public int ReadVarInt()
        {
            int val = 0;
            int shift = 0;
            int nextByte;

            do
            {
                nextByte = m_data[m_baseIdx + Position];
                ++Position;
                int addOn = ((nextByte & 0x7F) << shift);
                val |= addOn;
                shift += 7;
            } while ((nextByte >> 7) != 0);

            // Now un-zigzag before returning.
            // v = (v >>> 1) ^ (-(v & 1));

            val = ((int)(((uint)val) >> 1)) ^ ((val << 31) >> 31);
            return val;
        }

        public int ReadInt32()
        {
            int i = (int)System.BitConverter.ToInt32(m_data, Position + m_baseIdx);
            Position += sizeof(int);
            return i;
        }

        public uint ReadUInt32()
        {
            uint ui = (uint)System.BitConverter.ToUInt32(m_data, Position + m_baseIdx);
            Position += sizeof(uint);
            return ui;
        }

        public short ReadInt16()
        {
            short s = (short)System.BitConverter.ToInt16(m_data, Position + m_baseIdx);
            Position += sizeof(short);
            return s;
        }

        public ushort ReadUInt16()
        {
            ushort us = (ushort)System.BitConverter.ToUInt16(m_data, Position + m_baseIdx);
            Position += sizeof(ushort);
            return us;
        }

        public byte ReadByte()
        {
            byte b = m_data[Position + m_baseIdx];
            Position += sizeof(byte);
            return b;
        }

        public float ReadFloat()
        {
            float f = (float)System.BitConverter.ToSingle(m_data, Position + m_baseIdx);
            Position += sizeof(float);
            return f;
        }

        public void Reset()
        {
            Position = 0;
        }

        /// <summary>
        /// Copies len bytes from start, measured from the base offset; Position is neither used nor
        /// changed.
        /// </summary>
        public byte[] GetRegion(int start, int len)
        {
            var bytes = new byte[len];
            System.Array.Copy(m_data, start + m_baseIdx, bytes, 0, len);
            return bytes;
        }

        public byte[] ReadBytes(int len)
        {
            var bytes = new byte[len];
            System.Array.Copy(m_data, Position + m_baseIdx, bytes, 0, len);
            Position += len;
            return bytes;
        }

        /// <summary>
        /// A one-byte length followed by one byte per character, each cast straight to char, so
        /// strings hold at most 255 characters in the 0..255 range.
        /// </summary>
        public string ReadString()
        {
            m_stringBuilder.Clear();

            int strLen = ReadByte();
            int charPosInData = Position + m_baseIdx;
            for (int i = 0; i < strLen; i++)
            {
                m_stringBuilder.Append((char)m_data[charPosInData]);
                ++charPosInData;
            }

            Position += strLen;

            return m_stringBuilder.ToString();
        }

        /// <summary>
        /// Reads three 4-byte floats in x, y, z order, 12 bytes in all.
        /// </summary>
        public Vector3 ReadVec3Full()
        {
            float x = (float)System.BitConverter.ToSingle(m_data, m_baseIdx + Position);
            float y = (float)System.BitConverter.ToSingle(m_data, m_baseIdx + Position + 4);
            float z = (float)System.BitConverter.ToSingle(m_data, m_baseIdx + Position + 8);
            Position += 12;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Returns the backing array itself, including any bytes before the base offset, not a copy
        /// of the unread part.
        /// </summary>
        public byte[] ToArray()
        {
            return m_data;
        }

        private const int MAX_BINARY_READERS_IN_POOL = 512;
        /// <summary>
        /// Starts with empty slots; the first Alloc sees a next-free index of -1 and has _initPool
        /// replace it with filled readers.
        /// </summary>
        private static InPlaceBinaryReader[] s_binaryReaderPool = new InPlaceBinaryReader[MAX_BINARY_READERS_IN_POOL];
        private static int s_binaryReaderPoolNextFree = -1;
        public int PoolEntryIdx;
        public bool BeingUsedInPool;

        private System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder(128);
        private byte[] m_data;
        private int m_baseIdx = 0;
        private static byte[] EMPTY_CONTENTS = new byte[0];
    }
}
