/*
 * Encodes game values into a NetWriter in the compact formats GameNetReader decodes, turning
 * floats into fixed-point bytes and shorts over known ranges. Encoders with range limits throw
 * ArgumentOutOfRangeException rather than write a value the format cannot carry. Each writer holds
 * an IDataStats object, used by the helpers that compile only under OPTNET_STATS. Append joins
 * another writer's output onto this one.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using RALRENOR.OptNet.DataStatsImpl;

namespace RALRENOR.OptNet
{
    public class GameNetWriter : INetData
    {
        public NetWriter BackingWriter
        {
            get { return m_writer; }
        }

        /// <summary>
        /// Without an explicit stats object, this uses the NetManager instance's stats if it
        /// exists, or else the shared null stats, so m_dataStats is never null here.
        /// </summary>
        public GameNetWriter(int initialCapacity = 0)
        {
            m_writer = new NetWriter(initialCapacity);

            NetManager netManager = NetManager.Instance;
            m_dataStats = (netManager != null) ? netManager.Stats : s_nullDataStats;
        }

        public GameNetWriter(NetWriter primitiveWriter, IDataStats stats)
        {
            Init(primitiveWriter, stats);
        }

        public void Init(NetWriter primitiveWriter, IDataStats stats)
        {
            m_writer = primitiveWriter;
            m_dataStats = stats;
        }

        public void Append(GameNetWriter other)
        {
            // Writers with different stats objects can still be joined; a warning is only logged.
            if (m_dataStats != null && m_dataStats != other.m_dataStats)
            {
                Debug.LogWarning("Appending one GameNetWriter's data to another, but they do not share a IDataStats object.");
            }
            m_writer.Append(other);
        }

        public int Position
        {
            get { return m_writer.Position; }
        }

        public void WriteByte(byte b) { m_writer.Write(b); }
        /// <summary>
        /// Writes 1 or 0, the two values ReadBool accepts without a warning.
        /// </summary>
        public void WriteBool(bool b) { m_writer.Write((byte)(b ? 1 : 0)); }
        public void WriteRegionId(int regionId) { m_writer.WriteVarInt(regionId); }
        public void WriteNetId(int netId) { m_writer.WriteVarInt(netId); }
        public void WriteGuidBytes(byte[] guidBytes)
        {
            // GUIDs go out as exactly 16 raw bytes with no length prefix, and the reader relies on
            // that fixed size.
            if (guidBytes == null) throw new ArgumentNullException();
            if (guidBytes.Length != 16) throw new ArgumentException();
            m_writer.Write(guidBytes);
        }
        public void WriteGodName(string name) { m_writer.Write(name); }
        public void WriteGodId(string id) { m_writer.Write(id); }
        /// <summary>
        /// The unsigned color is reinterpreted bit for bit as an int; ReadPackedColor reads it back
        /// as uint.
        /// </summary>
        public void WritePackedColor(uint color) { m_writer.WriteInt32((int)color); }
        public void WriteHash32(int hash) { m_writer.WriteInt32(hash); }
        public void WriteColorVec(Vector3 color) { m_writer.WriteVec3Full(color); }
        public void WriteNavMeshPosition3d(Vector3 pos) { WriteVec3Small(ref pos); }
        public void WriteEffectPosition3d(Vector3 pos) { WriteVec3Small(ref pos); }
        public void WriteTargetPosition3d(Vector3 pos) { WriteVec3Small(ref pos); }
        public void WriteVelocity3d(Vector3 vel) { WriteVec3Small(ref vel); }
        public void WriteArbitraryFloat(float f) { m_writer.Write(f); }
        public void WriteVarInt(int value) { m_writer.WriteVarInt(value); }

        public void WriteRotation(Quaternion q)
        {
            // Yaw is 2·acos(w), signed by y and divided by π, so one unit equals half a turn.
            float yaw = 2.0f * Mathf.Acos(q.w) * Mathf.Sign(q.y); yaw = yaw / Mathf.PI;
            // For a rotation purely about Y, w² + y² equals 1. Within 1/128 of that, x and z are
            // treated as zero and the one-byte form is used.
            float magSq = q.w * q.w + q.y * q.y - 1.0f;

            if (Mathf.Abs(magSq) < 0.0078125f)
            {
                // Yaw in 64ths of π, with the top bit cleared to mark the one-byte form; a quarter
                // turn (0.5) becomes 32.
                byte yawByte = unchecked((byte)(yaw * 64f));
                yawByte &= 0x7F;
                m_writer.Write(yawByte);
            }
            else
            {
                // Full form: x, y and z are scaled by 128 and w by 64, and the low 8 bits of each
                // are kept. The w byte gets its top bit set to mark the four-byte form.
                uint x = unchecked((uint)(int)(q.x * 128));
                uint y = unchecked((uint)(int)(q.y * 128));
                uint z = unchecked((uint)(int)(q.z * 128));
                uint w = unchecked((uint)(int)(q.w * 64));

                m_writer.Write(unchecked((byte)((w & 0xFF) | 0x80)));
                m_writer.Write(unchecked((byte)(x & 0xFF)));
                m_writer.Write(unchecked((byte)(y & 0xFF)));
                m_writer.Write(unchecked((byte)(z & 0xFF)));
            }
        }

        public void WriteTimer(float timer)
        {
            // The range -1..3000 keeps (timer + 1) * 10 at or below 30010, inside a short's 32767.
            if (timer < -1.0f || timer > 3000.0f)
            {
                throw new ArgumentOutOfRangeException("timer", cnst_msgValueOutOfRange);
            }

            // Floors to tenths after adding one, so 2.35 is sent as 33 and read back as 2.3.
            short netData = unchecked((short)Mathf.FloorToInt((timer + 1.0f) * HALF_TABLE_RADIUS));
            m_writer.WriteInt16(netData);
        }

        public void WriteAnimationSpeed(float speed, bool frozen)
        {
            // Speed in eighths of 0x8000, so 1.0 becomes 4096; the top bit is left for the frozen
            // flag.
            ushort netData = unchecked((ushort)(0x8000 * (speed / 8.0f)));
            if (frozen) netData |= 0x8000;
            m_writer.WriteInt16(unchecked((short)netData));
        }

        public void WriteHealth(float health)
        {
            if (health > 250)
            {
                throw new ArgumentOutOfRangeException("health", health, cnst_msgValueOutOfRange);
            }

            // Negative health is sent as 0. A health of 250 maps to 32767, so 125 becomes 16383.
            short netHealth = (short)(Mathf.Max(health, 0.0f) / 250.0f * 0x7fff);
            m_writer.Write(netHealth);
        }

        public void WriteDamage(float damage)
        {
            m_writer.Write(damage);
        }

        public void WriteAnimSpeed(float speed)
        {
            // 3.984375 is 255/64, the largest value a byte of 64ths can hold.
            if (speed < 0.0f || speed > 3.984375f)
            {
                throw new ArgumentOutOfRangeException("speed", speed, cnst_msgValueOutOfRange);
            }

            // Flooring means 1.51 is sent as 96 and read back as 1.5.
            byte data = (byte)Mathf.FloorToInt(speed * 64.0f);
            m_writer.Write(data);
        }

        public bool HasData()
        {
            return m_writer.HasData();
        }

        public int Size
        {
            get { return m_writer.Size; }
        }

        public byte[] ToArray()
        {
            return m_writer.ToArray();
        }

        public int CopyTo(byte[] dest, int destIdx = 0, int srcIdx = 0, int maxLength = int.MaxValue)
        {
            return m_writer.CopyTo(dest, destIdx, srcIdx, maxLength);
        }

        private short SmallToShort(float f)
        {
            // Floors to 2048ths, so 1.0 becomes 2048 and -0.0001 becomes -1.
            return unchecked((short)Mathf.FloorToInt(f * 2048.0f));
        }

        private void WriteVec3Small(ref Vector3 v)
        {
            short x = SmallToShort(v.x);
            m_writer.WriteInt16(x);

            short y = SmallToShort(v.y);
            m_writer.WriteInt16(y);

            short z = SmallToShort(v.z);
            m_writer.WriteInt16(z);
        }

        /// <summary>
        /// Calls to this method are removed, arguments included, unless OPTNET_STATS is defined.
        /// </summary>
        [System.Diagnostics.Conditional("OPTNET_STATS")]
        void UpdateValueStat<T>(Action<T, int> statRecorder, T value, int naiveBytes, int netBytes)
        {
            statRecorder(value, netBytes);
            m_dataStats.RecordNetCompression(naiveBytes, netBytes);
        }

        [System.Diagnostics.Conditional("OPTNET_STATS")]
        void UpdateCountStat(Action<int> statCounter, int count, int elementSize)
        {
            statCounter(count);

            // Count data is recorded with equal naive and net sizes, meaning no compression.
            int totalBytes = elementSize * count;
            m_dataStats.RecordNetCompression(totalBytes, totalBytes);
        }

        public void WritePackedPosition(Vector3 pos)
        {
            // Coordinates are clamped to the -10..10 table before scaling to 16 bits, so points
            // outside land on the edge; x = 0 becomes 32767.
            float FloatX = Mathf.Clamp01((pos.x + HALF_TABLE_RADIUS) / TABLE_RADIUS) * 65535;
            float FloatZ = Mathf.Clamp01((pos.z + HALF_TABLE_RADIUS) / TABLE_RADIUS) * 65535;

            uint IntX = (uint)FloatX;
            uint IntZ = (uint)FloatZ;

            // X fills the high 16 bits and Z the low 16, matching ReadPackedPosition.
            uint UInt = (IntX << 16) | IntZ;
            m_writer.WriteInt32((int)UInt);
        }

        public void WritePackedRotScale(Quaternion q, Vector3 s)
        {
            // Assuming 360 degrees only
            float yaw = q.eulerAngles.y / 360;

            // Scaling up to 128 only
            float scale = s.x / 128;

            // The yaw's fraction of a turn and the scale's fraction of 128 each fill 16 bits,
            // packed with yaw high and scale low; only s.x is sent.
            uint IntRot = (uint)(yaw * 65536);
            uint IntScale = (uint)(scale * 65536);

            uint UInt = (IntRot << 16) | IntScale;
            m_writer.WriteInt32((int)UInt);
        }

        private const float TABLE_RADIUS = 20.0f;
        private const float HALF_TABLE_RADIUS = TABLE_RADIUS / 2.0f;

        private const string cnst_msgValueOutOfRange = "Value exceeds range exchanged over network.";

        private NetWriter m_writer;
        private IDataStats m_dataStats;

        private static NullDataStats s_nullDataStats = new NullDataStats();
    }
}
