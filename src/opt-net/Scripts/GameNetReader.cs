/*
 * Decodes game values from a byte buffer through an InPlaceBinaryReader, in the formats
 * GameNetWriter produces. Many methods pass straight to a primitive read. Others undo fixed-point
 * packing, mapping small integers back to floats over fixed ranges for table positions, health,
 * timers and speeds. Nothing in the stream marks field boundaries, so callers must read fields in
 * exactly the order they were written.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RALRENOR.OptNet
{
    /// <summary>
    /// Thrown here when a decoded health value exceeds the 250 limit the writer enforces.
    /// </summary>
    public class BadDataException : System.Exception
    {
        public BadDataException() : base()
        {
        }
        public BadDataException(string message) : base(message)
        {

        }
    }

    internal class WonkyEntityPositionException : ArgumentException
    {
    }

    public class GameNetReader
    {
        public InPlaceBinaryReader BackingReader
        {
            get { return m_reader; }
        }

        public GameNetReader(InPlaceBinaryReader primitiveReader)
        {
            m_reader = primitiveReader;
        }

        public GameNetReader(byte[] data)
        {
            m_reader = new InPlaceBinaryReader(data, 0);
        }

        public byte ReadByte()
        {
            return m_reader.ReadByte();
        }

        public bool ReadBool()
        {
            byte b = m_reader.ReadByte();
            // A set bit above the lowest means the byte did not come from WriteBool; it is logged
            // and still read as true.
            if ((b & ~1) != 0)
            {
                Debug.LogWarningFormat("ReadBool() expected 0 or 1 but read {0}.", b);
            }
            return b != 0;
        }

        public int ReadNetId()
        {
            return ReadVarInt();
        }

        public int ReadRegionId()
        {
            return ReadVarInt();
        }

        public byte[] ReadGuidBytes()
        {
            return m_reader.ReadBytes(16);
        }

        public string ReadGodId()
        {
            return m_reader.ReadString();
        }

        public string ReadGodName()
        {
            return m_reader.ReadString();
        }

        public uint ReadPackedColor()
        {
            return m_reader.ReadUInt32();
        }

        public int ReadHash32()
        {
            return m_reader.ReadInt32();
        }

        public Vector3 ReadColorVec()
        {
            return m_reader.ReadVec3Full();
        }

        public Vector3 ReadNavMeshPosition3d()
        {
            return ReadVec3Small();
        }

        public Vector3 ReadEffectPosition3d()
        {
            return ReadVec3Small();
        }

        public Vector3 ReadTargetPosition3d()
        {
            return ReadVec3Small();
        }

        public Vector3 ReadVelocity3d()
        {
            return ReadVec3Small();
        }

        /// <summary>
        /// A clear top bit means a single byte holding only yaw. A set top bit means four bytes of
        /// a quantized quaternion, with w in the low seven bits of the first byte.
        /// </summary>
        public Quaternion ReadRotation()
        {
            byte quatBitField = m_reader.ReadByte();

            bool fullQuatFollows = (quatBitField & (1 << 7)) != 0;
            if (fullQuatFollows)
            {
                // Shifting the low seven bits to the top of an int and arithmetically back
                // sign-extends bit 6, so w ranges from -64 to 63.
                int w = (((int)quatBitField << (32 - 7)) >> (32 - 7));

                // This is an x, y, z, w tuple of bytes, where each represents an 8-bit signed
                // fraction of a 2x2x2x2 space. X, y, and z are scaled in 128ths, and w is in 64ths.
                int x = m_reader.ReadByte() << 24 >> 24;
                // Each byte is widened to int and sign-extended by the shift pair; 0xC0 becomes
                // -64, which is -0.5 after dividing by 128.
                int y = m_reader.ReadByte() << 24 >> 24;
                int z = m_reader.ReadByte() << 24 >> 24;

                return new Quaternion((float)x / 128.0f,
                                      (float)y / 128.0f,
                                      (float)z / 128.0f,
                                      (float)w / 64.0f);
            }
            else
            {
                // Yaw-only case: bytes 0..127 map to 0 up to just under 2π radians, and byte 32
                // gives π/2, a quarter turn about Y.
                float angle = (float)quatBitField / 64.0f * Mathf.PI;
                return new Quaternion(0.0f, Mathf.Sin(angle / 2.0f), 0.0f, Mathf.Cos(angle / 2.0f));
            }
        }

        public float ReadTimer()
        {
            // Tenths offset by one: a stored 33 reads as 33 / 10 - 1 = 2.3.
            return m_reader.ReadInt16() / HALF_TABLE_RADIUS - 1.0f;
        }

        public float ReadAnimationSpeed(out bool frozen)
        {
            // The top bit is the frozen flag; the lower 15 bits map 0..32767 onto 0 up to just
            // under 8, so 4096 reads back as 1.0.
            ushort netformat = (ushort)m_reader.ReadInt16();
            frozen = (netformat & 0x8000) != 0;
            float speed = (netformat & 0x7FFF) / (float)0x8000 * 8.0f;
            return speed;
        }

        public float ReadHealth()
        {
            short val = m_reader.ReadInt16();
            // Maps the signed 16-bit value onto 0..250; 16383 reads back as about 124.996.
            float health = 250.0f * val / 0x7fff;
            if (health > 250.0f)
            {
                throw new BadDataException();
            }
            return health;
        }

        public float ReadDamage()
        {
            return m_reader.ReadFloat();
        }

        public float ReadAnimSpeed()
        {
            // Stored in 64ths, so 96 reads as 1.5 and 255 as 3.984375.
            float animSpeed = (float)m_reader.ReadByte() / 64.0f;
            return animSpeed;
        }

        public float ReadArbitraryFloat()
        {
            return m_reader.ReadFloat();
        }

        public int ReadVarInt()
        {
            return m_reader.ReadVarInt();
        }

        public Vector3 ReadPackedPosition()
        {
            // X sits in the high 16 bits and Z in the low 16, each mapping 0..65535 onto -10..10
            // across the table; the height comes back as 0.
            uint UIntPos = m_reader.ReadUInt32();

            uint IntX = (UIntPos & 0xFFFF0000) >> 16;
            uint IntZ = (UIntPos & 0x0000FFFF);

            float x = (float)IntX / 65535 * TABLE_RADIUS - HALF_TABLE_RADIUS;
            float z = (float)IntZ / 65535 * TABLE_RADIUS - HALF_TABLE_RADIUS;

            return new Vector3(x, 0, z);
        }

        public void ReadPackedRotScale(out Quaternion q, out Vector3 s)
        {
            uint UIntRot = m_reader.ReadUInt32();

            // The high half is yaw over 0..360 degrees and the low half is a uniform scale over
            // 0..128.
            uint IntRot = (UIntRot & 0xFFFF0000) >> 16;
            uint IntScale = (UIntRot & 0x0000FFFF);

            float rot = (float)IntRot / 65535 * 360;
            float scale = (float)IntScale / 65535 * 128;

            q = Quaternion.Euler(0, rot, 0);
            s = new Vector3(scale, scale, scale);
        }

        private Vector3 ReadVec3Small()
        {
            short x = m_reader.ReadInt16();
            short y = m_reader.ReadInt16();
            short z = m_reader.ReadInt16();
            return MakeVec3FromSmall(x, y, z);
        }

        /// <summary>
        /// Fixed point with 1/2048 resolution, covering about -16 to just under 16 on each axis.
        /// </summary>
        private Vector3 MakeVec3FromSmall(short x, short y, short z)
        {
            return new Vector3(x / 2048.0f, y / 2048.0f, z / 2048.0f);
        }

        private const float TABLE_RADIUS = 20.0f;
        private const float HALF_TABLE_RADIUS = TABLE_RADIUS / 2.0f;

        private InPlaceBinaryReader m_reader;
    };
}
