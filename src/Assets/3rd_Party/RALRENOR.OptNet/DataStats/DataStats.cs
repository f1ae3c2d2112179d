/*
 * Accumulates network-serialization statistics at runtime. For each kind of value written (ids,
 * counts, floats, vectors, rotations, strings, raw bytes) it keeps the observed minimum and
 * maximum, plus a running use count with a byte total. It also keeps overall naive-versus-network
 * lengths. Each Record method hands its value and byte cost to a helper that updates one MinMax
 * struct and one UseStats struct in place through ref parameters, so the totals live directly in
 * the DataStats fields. The constructor must run first to put every range into its empty sentinel
 * state. WriteJson derives the compression ratio, dumps all public fields as indented JSON, and
 * exists only in builds that define OPTNET_STATS.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace RALRENOR.OptNet.DataStatsImpl
{
    // for runtime profiling and data analytics
    #region for internal use

    #region nested data types

    [Serializable]
    internal struct MinMax_Int
    {
        public int Min;
        public int Max;
        
        public void Init()
        {
            // These are sentinels for an empty range: the first Include replaces both, because any
            // int is at most int.MaxValue and at least int.MinValue. A range that never receives a
            // value keeps these extremes, while a default struct without Init would hold 0 and 0
            // and hide positive minimums and negative maximums.
            Min = int.MaxValue;
            Max = int.MinValue;
        }

        public void Include(int value)
        {
            // The two tests are independent rather than else-if, so a single value can set both
            // bounds; after Init, including 7 gives Min 7 and Max 7.
            if (value < Min)
            {
                Min = value;
            }
            if (value > Max)
            {
                Max = value;
            }
        }
    }

    [Serializable]
    internal struct MinMax_Float
    {
        public float Min;
        public float Max;

        public void Init()
        {
            // Infinities play the same empty-range role as the int sentinels, so any finite first
            // value sets both bounds. A NaN fails both comparisons and is never recorded.
            Min = float.PositiveInfinity;
            Max = float.NegativeInfinity;
        }

        public void Include(float value)
        {
            if (value < Min)
            {
                Min = value;
            }
            if (value > Max)
            {
                Max = value;
            }
        }
    }

    [Serializable]
    internal struct MinMax_Vec3f
    {
        /// <summary>
        /// Each axis keeps its own range, so the Min fields together need not match any single
        /// recorded vector: including (1,5,0) and (3,2,0) gives x 1..3 and y 2..5.
        /// </summary>
        public MinMax_Float x, y, z;

        public void Init()
        {
            x.Init();
            y.Init();
            z.Init();
        }

        public void IncludeByMember(float x, float y, float z)
        {
            this.x.Include(x);
            this.y.Include(y);
            this.z.Include(z);
        }
    }

    [Serializable]
    internal struct MinMax_Vec4f
    {
        public MinMax_Float x, y, z, w;

        public void Init()
        {
            x.Init();
            y.Init();
            z.Init();
            w.Init();
        }

        public void IncludeByMember(float x, float y, float z, float w)
        {
            this.x.Include(x);
            this.y.Include(y);
            this.z.Include(z);
            this.w.Include(w);
        }
    }

    [Serializable]
    internal struct UseStats
    {
        /// <summary>
        /// Count is the number of recorded items and NetworkBytes their summed serialized size; Use
        /// adds to both, so Use(1, 4) called twice gives 2 and 8.
        /// </summary>
        public int Count;
        public int NetworkBytes;

        public void Use(int count, int networkBytes)
        {
            Count += count;
            NetworkBytes += networkBytes;
        }
    }

    [Serializable]
    internal struct MinMaxInfo
    {
        public MinMax_Int ObjSize;
        public MinMax_Int ObjCount;
        public MinMax_Int RegionId;
        public MinMax_Int NetId;
        public MinMax_Int PrefabIndex;
        public MinMax_Int ArbitraryVarInt;

        public MinMax_Vec3f EntityPos, TargetPos;
        public MinMax_Vec3f Velocity;
        public MinMax_Vec3f ColorVec;
        public MinMax_Vec3f RotationAsEulerAngles;
        public MinMax_Vec4f RotationQuat;

        public MinMax_Float RotationY;
        public MinMax_Float Timer;
        public MinMax_Float Health;
        public MinMax_Float Damage;
        public MinMax_Float AnimSpeed;
        public MinMax_Float ArbitraryFloat;

        /// <summary>
        /// Each range needs its own Init call, since a default struct value is zero rather than an
        /// empty range; the DataStats constructor calls this before any recording.
        /// </summary>
        public void Init()
        {
            ObjSize.Init();
            ObjCount.Init();
            RegionId.Init();
            NetId.Init();
            PrefabIndex.Init();
            ArbitraryVarInt.Init();
            EntityPos.Init();
            TargetPos.Init();
            Velocity.Init();
            ColorVec.Init();
            RotationAsEulerAngles.Init();
            RotationQuat.Init();
            RotationY.Init();
            Timer.Init();
            Health.Init();
            Damage.Init();
            AnimSpeed.Init();
            ArbitraryFloat.Init();
        }
    }

    [Serializable]
    internal struct UseInfo
    {
        public UseStats ObjSize;
        public UseStats ObjCount;
        public UseStats NetId;
        public UseStats PrefabIndex;
        public UseStats RegionId;
        public UseStats ArbitraryVarInt;
        public UseStats ArbitraryFloat;

        public UseStats RotationY;
        public UseStats Timer;
        public UseStats Health;
        public UseStats Damage;
        public UseStats AnimSpeed;

        public UseStats EntityPos;
        public UseStats TargetPos;
        public UseStats Velocity;
        public UseStats ColorVec3f;

        public UseStats Quaternion;

        public UseStats ArbitraryBytes;
        public UseStats Bool;
        public UseStats PackedInt32;

        public UseStats Guid;
        public UseStats ArbitraryString;

        public void Init()
        {
        }

        public int ComputeTotalNetworkBytes()
        {
            // Adds the byte totals of all 22 UseStats fields; a field added to the struct has to
            // be added here too, or its bytes are left out of the sum.
            return ObjSize.NetworkBytes
            + ObjCount.NetworkBytes
            + NetId.NetworkBytes
            + PrefabIndex.NetworkBytes
            + RegionId.NetworkBytes
            + ArbitraryVarInt.NetworkBytes
            + ArbitraryFloat.NetworkBytes
            + RotationY.NetworkBytes
            + Timer.NetworkBytes
            + Health.NetworkBytes
            + Damage.NetworkBytes
            + AnimSpeed.NetworkBytes
            + EntityPos.NetworkBytes
            + TargetPos.NetworkBytes
            + Velocity.NetworkBytes
            + ColorVec3f.NetworkBytes
            + Quaternion.NetworkBytes
            + ArbitraryBytes.NetworkBytes
            + Bool.NetworkBytes
            + PackedInt32.NetworkBytes
            + Guid.NetworkBytes
            + ArbitraryString.NetworkBytes
            ;
        }
    }

    [Serializable]
    internal class DataStats : IDataStats
    {
        /// <summary>
        /// Per-kind value ranges and per-kind use counts with bytes; both are struct fields that
        /// the Record methods update in place through ref.
        /// </summary>
        public MinMaxInfo MinMaxInfo;
        public UseInfo UseInfo;
        /// <summary>
        /// Running sums from RecordNetCompression: bytes before and after network encoding, across
        /// all calls.
        /// </summary>
        public int NaiveDataLength;
        public int NetworkDataLength;
        /// <summary>
        /// Computed only inside WriteJson, so between writes it reflects the totals as of the last
        /// write.
        /// </summary>
        public float NetworkRatio;
        /// <summary>
        /// Counts RecordNetId calls whose id has bit 30 set, so the same static id recorded twice
        /// counts twice.
        /// </summary>
        public int NumStaticEntityNetId;

        public string[] StringList; // keep track of the unique strings

        #region used but not accessed outside DataStats
        /// <summary>
        /// Number of filled slots at the front of StringList; it is kept out of serialization, so
        /// it does not appear in the JSON output.
        /// </summary>
        [NonSerialized]
        int m_numUniqueString;
        #endregion

        #endregion

        #region API implementation

        public DataStats()
        {
            MinMaxInfo.Init();
            UseInfo.Init();
            NaiveDataLength = NetworkDataLength = 0;
            NumStaticEntityNetId = 0;

            // keep track of unique strings (to profile NetworkStringWriter analytics)
            const int MAX_NUM_SERIALIZED_STRING = 10; // number defined by design decision
            // Fixed capacity: once ten distinct strings are stored, further new strings are still
            // counted in UseInfo but not listed.
            StringList = new string[MAX_NUM_SERIALIZED_STRING];
            for (int i = 0; i < StringList.Length; ++i) {
                StringList[i] = string.Empty; // very confusing to see null
            }
            m_numUniqueString = 0;
        }

        /// <summary>
        /// With OPTNET_STATS undefined the compiler drops every call to this method, so neither the
        /// ratio update nor the file write happens. The ratio divides as floats, so 300 network
        /// bytes over 1200 naive gives 0.25, and zero naive bytes yields NaN or infinity instead of
        /// an exception.
        /// </summary>
        [Conditional("OPTNET_STATS")]
        public void WriteJson(string path)
        {
            // for speed, we update this field only when data is logged
            NetworkRatio = (float)NetworkDataLength / NaiveDataLength;

            // JsonUtility writes the public serializable fields, so the output holds the ranges,
            // use counts, totals, ratio and string list.
            string json = JsonUtility.ToJson(this, true);
            File.WriteAllText(path, json);
        }

        public void RecordNetCompression(int naiveBytes, int networkBytes)
        {
            // Both arguments are checked before either total changes, so a rejected call leaves
            // the sums untouched.
            if (naiveBytes < 0 || networkBytes < 0) {
                throw new ArgumentOutOfRangeException();
            }
            NaiveDataLength += naiveBytes;
            NetworkDataLength += networkBytes;
        }

        public void RecordArbitraryVarInt(int value, int networkBytes)
        {
            CountMinMaxInt(value, networkBytes,
                ref MinMaxInfo.ArbitraryVarInt, ref UseInfo.ArbitraryVarInt);
        }

        public void RecordNetId(int netId, int networkBytes)
        {
            // 0x40000000 is bit 30; only such ids are counted here, and the full id still goes
            // into the NetId range and use totals below.
            if ((netId & 0x40000000) != 0) { // static entity bit
                ++NumStaticEntityNetId;
            }

            CountMinMaxInt(netId, networkBytes, ref MinMaxInfo.NetId, ref UseInfo.NetId);
        }

        public void RecordObjectCount(int count, int networkBytes)
        {
            CountMinMaxInt(count, networkBytes, ref MinMaxInfo.ObjCount, ref UseInfo.ObjCount);
        }

        public void RecordObjectSize(int size, int networkBytes)
        {
            CountMinMaxInt(size, networkBytes, ref MinMaxInfo.ObjSize, ref UseInfo.ObjSize);
        }

        public void RecordPrefabIndex(int prefabIndex, int networkBytes)
        {
            CountMinMaxInt(prefabIndex, networkBytes,
                ref MinMaxInfo.PrefabIndex, ref UseInfo.PrefabIndex);
        }

        public void RecordRegionId(int regionId, int networkBytes)
        {
            CountMinMaxInt(regionId, networkBytes, ref MinMaxInfo.RegionId, ref UseInfo.RegionId);
        }

        public void RecordAnimSpeed(float speed, int networkBytes)
        {
            CountMinMaxFloat(speed, networkBytes,
                ref MinMaxInfo.AnimSpeed, ref UseInfo.AnimSpeed);
        }

        public void RecordArbitraryFloat(float value, int networkBytes)
        {
            CountMinMaxFloat(value, networkBytes,
                ref MinMaxInfo.ArbitraryFloat, ref UseInfo.ArbitraryFloat);
        }

        public void RecordDamage(float damage, int networkBytes)
        {
            CountMinMaxFloat(damage, networkBytes,
                ref MinMaxInfo.Damage, ref UseInfo.Damage);
        }

        public void RecordHealth(float health, int networkBytes)
        {
            CountMinMaxFloat(health, networkBytes, ref MinMaxInfo.Health, ref UseInfo.Health);
        }

        public void RecordRotationY(float yRot, int networkBytes)
        {
            CountMinMaxFloat(yRot, networkBytes,
                ref MinMaxInfo.RotationY, ref UseInfo.RotationY);
        }

        public void RecordTimer(float timer, int networkBytes)
        {
            CountMinMaxFloat(timer, networkBytes, ref MinMaxInfo.Timer, ref UseInfo.Timer);
        }

        public void RecordColorVec(Vector3 color, int networkBytes)
        {
            // Same update as CountMinMaxVector, written out with the color's own fields.
            MinMaxInfo.ColorVec.IncludeByMember(color.x, color.y, color.z);
            UseInfo.ColorVec3f.Use(1, networkBytes);
        }

        public void RecordEntityPos(Vector3 pos, int networkBytes)
        {
            CountMinMaxVector(ref pos, networkBytes,
                ref MinMaxInfo.EntityPos, ref UseInfo.EntityPos);
        }

        public void RecordTargetPos(Vector3 pos, int networkBytes)
        {
            CountMinMaxVector(ref pos, networkBytes,
                ref MinMaxInfo.TargetPos, ref UseInfo.TargetPos);
        }

        public void RecordVelocity(Vector3 velocity, int networkBytes)
        {
            CountMinMaxVector(ref velocity, networkBytes,
                ref MinMaxInfo.Velocity, ref UseInfo.Velocity);
        }

        public void RecordRotationArbitrary(Quaternion q, int networkBytes)
        {
            // Records the raw quaternion components and, separately, Unity's Euler conversion in
            // degrees; both ranges share the single Quaternion use entry.
            MinMaxInfo.RotationQuat.IncludeByMember(q.x, q.y, q.z, q.w);
            Vector3 euler = q.eulerAngles;
            MinMaxInfo.RotationAsEulerAngles.IncludeByMember(euler.x, euler.y, euler.z);
            UseInfo.Quaternion.Use(1, networkBytes);
        }

        public void RecordGuid(byte[] guidBytes, int networkBytes)
        {
            UseInfo.Guid.Use(1, networkBytes);
        }

        public void RecordArbitraryString(string str, int networkBytes)
        {
            // keep track of unique strings ("ArbitraryString")
            int i;
            for (i = 0; i < m_numUniqueString; ++i) {
                // Ordinal comparison, so strings that differ only in case count as distinct.
                if (String.CompareOrdinal(str, StringList[i]) == 0) { // same string, don't store
                    break;
                }
            }
            // if different, append to list
            if (i == m_numUniqueString && m_numUniqueString < StringList.Length) {
                StringList[m_numUniqueString++] = str;
            }

            // Every call is counted, whether or not the string was new or fit in the list.
            UseInfo.ArbitraryString.Use(1, networkBytes);
        }

        public void RecordArbitraryByteCount(int count)
        {
            // Each counted byte costs one network byte, so count is passed as both figures.
            UseInfo.ArbitraryBytes.Use(count, count);
        }

        public void RecordBoolCount(int count)
        {
            // Recorded at one network byte per bool: 5 bools add 5 to both Count and NetworkBytes.
            UseInfo.Bool.Use(count, count);
        }

        public void RecordPackedInt32Count(int count)
        {
            // Four bytes per value: 3 packed ints add 3 to Count and 12 to NetworkBytes.
            UseInfo.PackedInt32.Use(count, count * 4);
        }
        #endregion

        /// <summary>
        /// Shared path for scalar ints: widen the range and add one use with its byte cost. The ref
        /// parameters make the updates land in the DataStats fields rather than on copies.
        /// </summary>
        private void CountMinMaxInt(int value, int networkBytes, ref MinMax_Int mm, ref UseStats us)
        {
            mm.Include(value);
            us.Use(1, networkBytes);
        }

        private void CountMinMaxFloat(float value, int networkBytes, ref MinMax_Float mm, ref UseStats us)
        {
            mm.Include(value);
            us.Use(1, networkBytes);
        }

        /// <summary>
        /// The vector is only read; each axis widens its own range and the whole vector counts as
        /// one use.
        /// </summary>
        private void CountMinMaxVector(ref Vector3 value, int networkBytes, ref MinMax_Vec3f mm, ref UseStats us)
        {
            mm.IncludeByMember(value.x, value.y, value.z);
            us.Use(1, networkBytes);
        }
    }
}
#endregion // internal use
