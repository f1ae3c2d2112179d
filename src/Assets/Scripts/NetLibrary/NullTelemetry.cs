/*
 * Implements INetTelemetry with empty methods, so telemetry calls can be made unconditionally
 * while nothing is logged, counted or saved.
 */
using UnityEngine;

namespace RALRENOR.OptNet
{
    public class NullTelemetry : INetTelemetry
    {
        public void LogEntitySerialize(int entityId, int serializeLength)
        {
        }

        public void LogRPC(int recipientId, int eventId, int rpcDataLength)
        {
        }

        public void LogEntityCreated(int entityId, int initDataLength)
        {
        }

        public void LogEntityDeleted(int entityId)
        {
        }

        public void Commit()
        {
        }

        public void OnMatchBegin()
        {
        }

        public void OnMatchEnd()
        {
        }

    }
}
