/*
 * Record methods are grouped by the recorded value's type: integers, floats, Vector3s, then a
 * quaternion, a GUID and a string. Each pairs the value with networkBytes, the size it took once
 * written, so an implementation can relate value ranges to encoded size.
 */
using UnityEngine;

namespace RALRENOR.OptNet
{
    /// <summary>
    /// Receives per-field serialization statistics from GameNetWriter: the values written and the bytes they took.
    /// NullDataStats ignores them; DataStats (OPTNET_STATS) gathers ranges and byte use.
    /// </summary>
    public interface IDataStats
    {
        /// <summary>
        /// Takes two sizes of the same data, naiveBytes and networkBytes, so the difference between
        /// them can be tracked.
        /// </summary>
        void RecordNetCompression(int naiveBytes, int networkBytes);

        void RecordArbitraryVarInt(int value, int networkBytes);
        void RecordNetId(int netId, int networkBytes);
        void RecordObjectCount(int count, int networkBytes);
        void RecordObjectSize(int size, int networkBytes);
        void RecordPrefabIndex(int prefabIndex, int networkBytes);
        void RecordRegionId(int regionId, int networkBytes);

        void RecordAnimSpeed(float speed, int networkBytes);
        void RecordArbitraryFloat(float value, int networkBytes);
        void RecordDamage(float damage, int networkBytes);
        void RecordHealth(float health, int networkBytes);
        void RecordRotationY(float yRot, int networkBytes);
        void RecordTimer(float timer, int networkBytes);

        void RecordColorVec(Vector3 color, int networkBytes);
        void RecordEntityPos(Vector3 pos, int networkBytes);
        void RecordTargetPos(Vector3 pos, int networkBytes);
        void RecordVelocity(Vector3 velocity, int networkBytes);

        void RecordRotationArbitrary(Quaternion q, int networkBytes);
        void RecordGuid(byte[] guidBytes, int networkBytes);
        void RecordArbitraryString(string str, int networkBytes);

        /// <summary>
        /// Count-only records, carrying neither a value nor a byte size.
        /// </summary>
        void RecordArbitraryByteCount(int count);
        void RecordBoolCount(int count);
        void RecordPackedInt32Count(int count);
    }
}
