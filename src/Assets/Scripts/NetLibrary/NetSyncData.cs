using UnityEngine;

namespace RALRENOR.OptNet
{
    public class NetSyncData
    {
        public enum SampleType { Interpolated, Point }


        public static void Init()
        {
            _initIfNecessary();
        }
        public static NetSyncData Alloc(NetSyncData prev)
        {
            _initIfNecessary();

            if (prev != null && prev.m_prev != null)
            {
                Free(prev.m_prev);
                prev.m_prev = null;
            }

            int idx = s_nextFreeSyncData;
            int numUnsuccessful = 0;
            while (numUnsuccessful < MAX_SYNC_DATA_IN_POOL)
            {
                if (!s_reusableSyncDatas[idx].m_used)
                {
                    s_reusableSyncDatas[idx]._reset(prev);
                    s_reusableSyncDatas[idx].m_used = true;
                    s_nextFreeSyncData = (idx + 1) % MAX_SYNC_DATA_IN_POOL;
                    return s_reusableSyncDatas[idx];
                }

                idx = (idx + 1) % MAX_SYNC_DATA_IN_POOL;
                numUnsuccessful++;
            }

            //Now we went past all our sync data without being able to find a free one. We need to alloc new :(
            return new NetSyncData(prev);
        }
        public static void Free(NetSyncData nsd)
        {
            if (nsd.m_idxInPool != -1)
            {
                //Free it for use if it was part of the pool.
                s_nextFreeSyncData = nsd.m_idxInPool;
                nsd.m_used = false;
            }

            if (nsd.m_prev != null)
            {
                //We need to free up the previous sync data as well.
                NetSyncData prev = nsd.m_prev;
                nsd.m_prev = null;
                Free(prev);
            }
        }



        public void SetValue(int id, Object value, SampleType sampleType)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
#endif
            m_values[id].ObjValue = value;
            m_values[id].SampleType = sampleType;
            m_values[id].ValueType = SyncValue.Type.Object;
        }
        public void SetValue(int id, bool value)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
#endif
            m_values[id].BoolValue = value;
            m_values[id].SampleType = SampleType.Point;
            m_values[id].ValueType = SyncValue.Type.Bool;
        }
        public void SetValue(int id, float value, SampleType sampleType)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
#endif
            m_values[id].FloatValue = value;
            m_values[id].SampleType = sampleType;
            m_values[id].ValueType = SyncValue.Type.Float;
        }
        public void SetValue(int id, int value, SampleType sampleType)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
#endif
            m_values[id].IntValue = value;
            m_values[id].SampleType = sampleType;
            m_values[id].ValueType = SyncValue.Type.Int;
        }
        public void SetValue(int id, Vector3 value, SampleType sampleType)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
#endif
            m_values[id].Vector3Value = value;
            m_values[id].SampleType = sampleType;
            m_values[id].ValueType = SyncValue.Type.Vector3;
        }
        public void SetValue(int id, Quaternion value, SampleType sampleType)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
#endif
            m_values[id].QuaternionValue = value;
            m_values[id].SampleType = sampleType;
            m_values[id].ValueType = SyncValue.Type.Quaternion;
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void _ensureValidId(int id)
        {
            if (id < 0 || id >= MAX_SYNC_VALUES)
            {
                throw new System.Exception("Invalid ID " + id + " passed to NetSyncData");
            }
        }
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void _ensureType(int id, SyncValue.Type t)
        {
            if (m_values[id].ValueType != t)
            {
                throw new System.Exception("Trying to get wrong type of SyncValue: " + t + " vs " + m_values[id].ValueType);
            }
        }
        public object GetObjectValue(int id)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
            _ensureType(id, SyncValue.Type.Object);
#endif
            return m_values[id].ObjValue;
        }
        public bool GetBoolValue(int id)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
            _ensureType(id, SyncValue.Type.Bool);
#endif
            return m_values[id].BoolValue;
        }
        public float GetFloatValue(int id, float heartbeatDelta)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
            _ensureType(id, SyncValue.Type.Float);
#endif
            if (m_values[id].SampleType == SampleType.Interpolated)
            {
                float thisValue = m_values[id].FloatValue;
                float prevValue = m_prev != null ? m_prev.m_values[id].FloatValue : thisValue;
                return prevValue + (thisValue - prevValue) * Mathf.Clamp01(heartbeatDelta);
            }
            else
            {
                if(m_prev != null && heartbeatDelta < 1f - Mathf.Epsilon)
                {
                    return m_prev.m_values[id].FloatValue;
                }

                return m_values[id].FloatValue;
            }
        }
        public Vector3 GetVector3Value(int id, float heartbeatDelta)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
            _ensureType(id, SyncValue.Type.Vector3);
#endif
            if (m_values[id].SampleType == SampleType.Interpolated)
            {
                Vector3 thisValue = m_values[id].Vector3Value;
                return Vector3.Lerp(m_prev != null ? m_prev.m_values[id].Vector3Value : thisValue, thisValue, heartbeatDelta);
            }
            else
            {
                if (m_prev != null && heartbeatDelta < 1f - Mathf.Epsilon)
                {
                    return m_prev.m_values[id].Vector3Value;
                }

                return m_values[id].Vector3Value;
            }
        }
        public Quaternion GetQuaternionValue(int id, float heartbeatDelta)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
            _ensureType(id, SyncValue.Type.Quaternion);
#endif
            if (m_values[id].SampleType == SampleType.Interpolated)
            {
                Quaternion thisValue = m_values[id].QuaternionValue;
                return Quaternion.Lerp(m_prev != null ? m_prev.m_values[id].QuaternionValue : thisValue, thisValue, heartbeatDelta);
            }
            else
            {
                if (m_prev != null && heartbeatDelta < 1f - Mathf.Epsilon)
                {
                    return m_prev.m_values[id].QuaternionValue;
                }

                return m_values[id].QuaternionValue;
            }
        }
        public int GetIntValue(int id, float heartbeatDelta)
        {
#if UNITY_EDITOR
            _ensureValidId(id);
            _ensureType(id, SyncValue.Type.Int);
#endif
            if (m_values[id].SampleType == SampleType.Interpolated)
            {
                float thisValue = m_values[id].IntValue;
                float prevValue = m_prev != null ? m_prev.m_values[id].IntValue : thisValue;
                return (int)(prevValue + (thisValue - prevValue) * Mathf.Clamp01(heartbeatDelta));
            }
            else
            {
                if (m_prev != null && heartbeatDelta < 1f - Mathf.Epsilon)
                {
                    return m_prev.m_values[id].IntValue;
                }

                return m_values[id].IntValue;
            }
        }

        private void _reset(NetSyncData prev)
        {
            for (int i = 0; i < MAX_SYNC_VALUES; i++)
            {
                m_values[i].ValueType = SyncValue.Type.None;
            }

            m_prev = prev;
        }

        // To avoid allocation of new things on (de)serialization, keep a pool of 
        // reusable NetSyncData. Don't worry about these going stale -- old ones will be
        // requested once a network instance is out of sync with the server. We need to
        // make sure we always have >= n NetSyncData (where n == the number of network 
        // instances), so using this pool means that if a Netbody is out of sync, there
        // will be less garbage.
        private static int s_nextFreeSyncData = 0;
        private int m_idxInPool = -1;

        private SyncValue[] m_values = new SyncValue[MAX_SYNC_VALUES];

        private NetSyncData(NetSyncData prev)
        {
            m_prev = prev;
        }

        private void _log(string msg)
        {
            Debug.LogError("#optnet# " + msg);
        }

        private struct SyncValue
        {
            public enum Type
            {
                Object,
                Float,
                Int,
                Vector3,
                Quaternion,
                Bool,
                None,
            }

            public bool BoolValue { get; set; }
            public object ObjValue { get; set; }
            public float FloatValue { get; set; }
            public Vector3 Vector3Value { get; set; }
            public int IntValue { get; set; }
            public Quaternion QuaternionValue { get; set; }

            public Type ValueType { get; set; }
            public SampleType SampleType { get; set; }
        }

        private const int MAX_SYNC_VALUES = 16;
        private const int MAX_SYNC_DATA_IN_POOL = 256;
        private static NetSyncData[] s_reusableSyncDatas = new NetSyncData[MAX_SYNC_DATA_IN_POOL];
        private bool m_used = false;

        private static bool s_initializedPool = false;
        private NetSyncData m_prev = null;

        private static void _initIfNecessary()
        {
            if (!s_initializedPool)
            {
                for (int i = 0; i < MAX_SYNC_DATA_IN_POOL; i++)
                {
                    s_reusableSyncDatas[i] = new NetSyncData(null);
                    s_reusableSyncDatas[i].m_idxInPool = i;
                }
                s_initializedPool = true;
            }
        }

    }
}
