/*
 * Implements INetTelemetry by writing each network event to the Unity console with a "#optnet#"
 * prefix and keeping running counters. Serialization and RPC events update both a per-entity
 * record, created on first use, and totals across all entities. Creation and deletion only bump
 * global counts, and Commit and the match hooks keep no state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RALRENOR.OptNet
{
    public class BasicDebugNetTelemetry : INetTelemetry
    {
        /// <summary>
        /// Per-entity accumulator that LogEntitySerialize and LogRPC add to.
        /// </summary>
        class EntityTelemetryData
        {
            public int SerializeCount;
            public int BytesSerialized;
            public int RPCCount;
            public int BytesForRPCs;
        }

        /// <summary>
        /// Keyed by entity id. LogEntityDeleted leaves entries in place, so an id that is logged
        /// again keeps adding to its earlier totals.
        /// </summary>
        private Dictionary<int, EntityTelemetryData> m_telemetryDataByEntity = new Dictionary<int, EntityTelemetryData>();
        int m_totalSerializedBytes = 0;
        int m_totalRPCs = 0;
        int m_totalRPCBytes = 0;
        int m_numEntitiesCreated = 0;
        int m_numEntitiesDeleted = 0;

        public void LogEntitySerialize(int entityId, int serializeLength)
        {
            Debug.Log("#optnet# Entity " + entityId + " serialized with size = " + serializeLength);
            EntityTelemetryData etd = _getOrCreateEntityData(entityId);
            etd.SerializeCount++;
            etd.BytesSerialized += serializeLength;
            m_totalSerializedBytes += serializeLength;
        }

        /// <summary>
        /// Inserts a zeroed record the first time an id is seen, so callers can increment without
        /// checking whether it exists. For example, the first LogRPC for entity 5 creates its
        /// record and then sets RPCCount to 1.
        /// </summary>
        private EntityTelemetryData _getOrCreateEntityData(int entityId)
        {
            if (!m_telemetryDataByEntity.ContainsKey(entityId))
            {
                m_telemetryDataByEntity[entityId] = new EntityTelemetryData();
            }

            return m_telemetryDataByEntity[entityId];
        }

        public void LogRPC(int entityId, int eventId, int rpcDataLength)
        {
            Debug.Log("#optnet# RPC for Entity " + entityId + " event=" + eventId + " length=" + rpcDataLength);
            EntityTelemetryData etd = _getOrCreateEntityData(entityId);
            etd.RPCCount++;
            etd.BytesForRPCs += rpcDataLength;
            m_totalRPCs++;
            m_totalRPCBytes += rpcDataLength;
        }

        public void LogEntityCreated(int entityId, int initDataLength)
        {
            Debug.Log("#optnet# ENTITY CREATED " + entityId + " initDataLength=" + initDataLength);
            m_numEntitiesCreated++;
        }

        public void LogEntityDeleted(int entityId)
        {
            Debug.Log("#optnet# ENTITY DELETED " + entityId);
            m_numEntitiesDeleted++;
        }

        public void Commit()
        {
        }

        public void OnMatchBegin()
        {
            Debug.Log("#optnet# MATCH BEGIN");
        }

        public void OnMatchEnd()
        {
            Debug.Log("#optnet# MATCH END");
        }

    }
}
