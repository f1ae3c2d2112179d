/*
 * Accumulates per-commit network statistics and writes them as pretty-printed JSON to s3.json,
 * replacing the file on each Commit. Every logging call files its numbers under the host or client
 * SessionInfo, depending on NetManager.Instance.IsServer at that moment. Commit stamps the end
 * time, saves, then starts a fresh record whose start time is taken when it is built.
 */
using UnityEngine;
using System.IO;
using System;

namespace RALRENOR.OptNet
{
    public class S3Telemetry : INetTelemetry
    {
        [Serializable]
        class S3CommitInfo
        {
            public S3CommitInfo() {
                startDateTime = Now();
                StartTime = startDateTime.ToString(k_DateTimeFormat);
            }

            /// <summary>
            /// Standard .NET short time pattern, so StartTime and EndTime hold only the time of
            /// day; TotalSeconds is computed from the full DateTimes instead.
            /// </summary>
            const string k_DateTimeFormat = "t";

            /// <summary>
            /// Kept out of the JSON; it only feeds TotalSeconds in SetEndTime.
            /// </summary>
            [NonSerialized]
            readonly DateTime startDateTime;

            public string StartTime;
            public string EndTime;
            public float TotalSeconds;

            public int Version = 1;

            public SessionInfo HostSessionInfo = new SessionInfo();
            public SessionInfo ClientSessionInfo = new SessionInfo();

            public void SetEndTime() {
                var endDateTime = Now();
                TotalSeconds = (float)(endDateTime - startDateTime).TotalSeconds;
                EndTime = endDateTime.ToString(k_DateTimeFormat);
            }

            private DateTime Now() {
                return DateTime.Now;
            }
        }
        [Serializable]
        class DataGroupInfo
        {
            public int Count;
            public int TotalBytes;
        }

        [Serializable]
        class SessionInfo
        {
            /// <summary>
            /// Sum of serialization and RPC bytes, each of which is also kept in its own
            /// DataGroupInfo.
            /// </summary>
            public int TotalBytes;
            public int TotalEntities;
            public int CurrentEntities;
            public int PeakEntities;
            public DataGroupInfo RPCs = new DataGroupInfo();
            public DataGroupInfo Serialization = new DataGroupInfo();
        }

        private S3CommitInfo m_nextCommit = new S3CommitInfo();

        public void LogEntitySerialize(int entityId, int serializeLength)
        {
            var sessionInfo = _getSessionInfo();

            sessionInfo.TotalBytes += serializeLength;
            sessionInfo.Serialization.Count++;
            sessionInfo.Serialization.TotalBytes += serializeLength;
        }

        public void LogRPC(int recipientId, int eventId, int rpcDataLength)
        {
            var sessionInfo = _getSessionInfo();

            sessionInfo.TotalBytes += rpcDataLength;
            sessionInfo.RPCs.Count++;
            sessionInfo.RPCs.TotalBytes += rpcDataLength;
        }

        private SessionInfo _getSessionInfo()
        {
            if (NetManager.Instance.IsServer)
            {
                return m_nextCommit.HostSessionInfo;
            }

            return m_nextCommit.ClientSessionInfo;
        }

        /// <summary>
        /// TotalEntities only climbs, while CurrentEntities goes up and down and PeakEntities
        /// records its highest value. For example, create, create, delete, create gives current 2,
        /// peak 2 and total 3.
        /// </summary>
        public void LogEntityCreated(int entityId, int initDataLength)
        {
            var sessionInfo = _getSessionInfo();

            sessionInfo.CurrentEntities++;
            sessionInfo.TotalEntities++;

            if (sessionInfo.CurrentEntities > sessionInfo.PeakEntities)
            {
                sessionInfo.PeakEntities = sessionInfo.CurrentEntities;
            }
        }

        public void LogEntityDeleted(int entityId)
        {
            var sessionInfo = _getSessionInfo();

            sessionInfo.CurrentEntities--;
        }

        public void Commit()
        {
            // File.WriteAllText overwrites the file, and the path is relative to the process
            // working directory.
            _saveToFile("s3.json");
            m_nextCommit = new S3CommitInfo();
        }

        public void OnMatchBegin()
        {
        }

        public void OnMatchEnd()
        {
        }

        private void _saveToFile(string path)
        {
            File.WriteAllText(path, _toJson());
        }

        private string _toJson()
        {
            // Sets the end time as a side effect, so the recorded duration runs up to
            // serialization.
            m_nextCommit.SetEndTime();
            return JsonUtility.ToJson(m_nextCommit, true);
        }

    }
}
