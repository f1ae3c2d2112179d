/*
 * Implements IDataStats with an empty body in every method, so each recording call accepts its
 * arguments, discards them and returns at once. No counters or other state are kept, and calls may
 * come in any order or number with nothing collected.
 */
using System;
using RALRENOR.OptNet;
using UnityEngine;

namespace RALRENOR.OptNet.DataStatsImpl {

    /// <summary>
    /// It has no fields, so a serialized instance carries no data.
    /// </summary>
    [Serializable]
    class NullDataStats : IDataStats
    {
        /// <summary>
        /// The value and its networkBytes size are both ignored here and in the methods that
        /// follow.
        /// </summary>
        public void RecordNetCompression(int naiveBytes, int networkBytes)
        { }

        public void RecordArbitraryVarInt(int value, int networkBytes)
        { }

        public void RecordNetId(int netId, int networkBytes)
        { }

        public void RecordObjectCount(int count, int networkBytes)
        { }

        public void RecordObjectSize(int size, int networkBytes)
        { }

        public void RecordPrefabIndex(int prefabIndex, int networkBytes)
        { }

        public void RecordRegionId(int regionId, int networkBytes)
        { }

        public void RecordAnimSpeed(float speed, int networkBytes)
        { }

        public void RecordArbitraryFloat(float f, int networkBytes)
        { }

        public void RecordDamage(float damage, int networkBytes)
        { }

        public void RecordHealth(float health, int networkBytes)
        { }

        public void RecordRotationY(float yRot, int networkBytes)
        { }

        public void RecordTimer(float timer, int networkBytes)
        { }

        public void RecordColorVec(Vector3 color, int networkBytes)
        { }

        public void RecordEntityPos(Vector3 pos, int networkBytes)
        { }

        public void RecordTargetPos(Vector3 pos, int networkBytes)
        { }

        public void RecordVelocity(Vector3 vel, int networkBytes)
        { }

        public void RecordRotationArbitrary(Quaternion q, int networkBytes)
        { }

        /// <summary>
        /// The array and the string below are never read, so null or empty arguments pass without
        /// error.
        /// </summary>
        public void RecordGuid(byte[] id, int networkBytes)
        { }

        public void RecordArbitraryString(string s, int networkBytes)
        { }

        /// <summary>
        /// These count-only methods take no byte size, and are equally no-ops.
        /// </summary>
        public void RecordArbitraryByteCount(int count)
        { }

        public void RecordBoolCount(int count)
        { }

        public void RecordPackedInt32Count(int count)
        { }
    }
}
