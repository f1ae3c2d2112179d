/*
 * Gathers network traffic telemetry for one play session and the matches inside it, and posts each
 * as tagged JSON through NetManager's telemetry request manager. SessionNetTelemetry forwards
 * entity creation, deletion, serialization and RPC logs to the current MatchInfo. While no match
 * is running, they go to a pseudo-match owned by SessionInfo, so traffic outside matches is still
 * measured. The expected call order per match is OnMatchBegin, SetMatchParameters, then
 * OnMatchEnd, which posts that match's JSON and folds its byte counts into the session totals.
 * Commit stamps the session end, closing any open match first, and posts the session JSON.
 * Out-of-order calls are reported through the log and ignored rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace RALRENOR.OptNet {
    /// <summary>
    /// Holds one SessionInfo for its whole lifetime; every public method delegates to it, with
    /// times taken from _getNow in UTC.
    /// </summary>
    internal class SessionNetTelemetry : INetTelemetry {
        #region Helpers classes.
        // These must be nested in this file to get nested classes in the JSON output.

        [Serializable]
        private class VersionInfo {
            /// <summary>
            /// The raw version string, plus the numbers parsed from it once at type initialization.
            /// </summary>
            public readonly string AppVer;
            public readonly int Major;
            public readonly int Minor;
            public readonly int Revision;
            public readonly BuildType BuildType;
            /// <summary>
            /// Marked non-serialized, so the editor/standalone distinction is not part of the
            /// telemetry JSON.
            /// </summary>
            [NonSerialized]
            public readonly Environment Env;

            /// <summary>
            /// Single shared instance built by the static constructor; both serializable info
            /// classes point their version field at it.
            /// </summary>
            public static readonly VersionInfo Instance;

            static VersionInfo() {
                string appVer = Application.version;
                // Everything before the first digit is treated as a prefix: for "dev1.2.3" ci
                // stops at 3, the prefix is "dev" and the numeric part is "1.2.3".
                int ci = 0;
                for (; ci < appVer.Length; ci++) {
                    if (Char.IsDigit(appVer[ci])) break;
                }

                // Missing parts stay 0, and TryParse leaves 0 for any part that fails to parse, so
                // "2.5" gives 2.5.0. A string with no digits leaves an empty numeric part, giving
                // 0.0.0 with the whole string as prefix.
                string[] versions = appVer.Substring(ci).Split('.');
                int major = 0;
                int minor = 0;
                int revision = 0;
                if (versions.Length > 0) {
                    int.TryParse(versions[0], out major);
                    if (versions.Length > 1) {
                        int.TryParse(versions[1], out minor);
                        if (versions.Length > 2) {
                            int.TryParse(versions[2], out revision);
                        }
                    }
                }

                // Only an exact lowercase "dev" prefix marks a development build; any other
                // prefix, including none, counts as production.
                BuildType buildType = (appVer.Substring(0, ci) == "dev") ? BuildType.development : BuildType.production;
                Environment env = Application.isEditor ? Environment.editor : Environment.standalone;

                Instance = new VersionInfo(appVer, major, minor, revision, buildType, env);
            }

            private VersionInfo(string appVer, int major, int minor, int revision, BuildType buildType, Environment env) {
                AppVer = appVer;
                Major = major;
                Minor = minor;
                Revision = revision;
                BuildType = buildType;
                Env = env;
            }

            private VersionInfo() {
            }
        }

        private enum BuildType {
            production,
            development,
        }

        private enum Environment {
            editor = -1,
            standalone = 0
        }

        [Serializable]
        private struct BytesTriple {
            public int Lifecycle;   // Initialization, deinitialization.
            public int Sern;        // Serialization, deserialization.
            public int Rpc;         // Remote procedure calls.

            /// <summary>
            /// This sum is the figure reported as total bytes in both the match and session
            /// records.
            /// </summary>
            public int ComputeTotal() { return Lifecycle + Sern + Rpc; }

            /// <summary>
            /// Accumulate changes this value in place, while operator+ returns a new sum and leaves
            /// both operands unchanged.
            /// </summary>
            public void Accumulate(BytesTriple addend) {
                Lifecycle += addend.Lifecycle;
                Sern += addend.Sern;
                Rpc += addend.Rpc;
            }

            static public BytesTriple operator+(BytesTriple lhs, BytesTriple rhs) {
                return new BytesTriple {
                    Lifecycle = lhs.Lifecycle + rhs.Lifecycle,
                    Sern = lhs.Sern + rhs.Sern,
                    Rpc = lhs.Rpc + rhs.Rpc,
                };
            }
        }

        /// <summary>
        /// Tracks a count that can go down. Total counts the starting value plus every Increment,
        /// Current follows increments and decrements, and Peak is the highest Current seen.
        /// Starting at 5, then increment, increment, decrement, increment gives Total 8, Current 7
        /// and Peak 7.
        /// </summary>
        private class AntimonotoneCount {
            public AntimonotoneCount(int initialCount = 0) {
                Current = Peak = Total = initialCount;
            }

            public void Increment() {
                ++Total;
                ++Current;
                if (Peak < Current) {
                    Peak = Current;
                }
            }

            public void Decrement() {
                // Only Current drops; Total and Peak never decrease.
                --Current;
            }

            public int Total { get; private set; }
            public int Current { get; private set; }
            public int Peak { get; private set; }
        }

        [Serializable]
        // We serialize to JSON for simplicity of screen and file logging, which both use strings.
        private class SerializableSessionInfo {
            /// <summary>
            /// Field initializers stamp each serialized record with its kind and the shared version
            /// info.
            /// </summary>
            public SernType SernType = SernType.session;
            public VersionInfo Version = VersionInfo.Instance;

            public string SessionGuid;

            public string RoomGuid;
            public string StartTime;    // Rendered timestamp with milliseconds.
            public string EndTime;      // Rendered timestamp with milliseconds.
            public int Seconds;         // Integer, about `EndTime - StartTime`.
            
            public int NumMatches;      // About `MatchGuids.Length`.
            public string[] MatchGuids; // The GUIDs of every observed match.

            public BytesTriple BytesXferNonMatch;           // Session data bytes transfer with no associated match.
            public BytesTriple BytesXferCompletedMatches;   // Data bytes transferred in matches.
            /// <summary>
            /// Sum of the two triples above, filled in by SessionInfo when the record is built.
            /// </summary>
            public BytesTriple BytesXferTotal;
            public int TotalBytes;                          // Defined to be total bytes transferred.
        }

        [Serializable]
        // We serialize to JSON for simplicity of screen and file logging, which both use strings.
        private class SerializableMatchInfo {
            public SernType SernType = SernType.match;
            public VersionInfo Ver = VersionInfo.Instance;

            public string MatchGuid;
            public string SessionGuid;
            public string RoomGuid;

            public SortedList<string, int> FactionUse; // Faction string name keys, use for value. For now, one seat per faction in each game.

            public int SeatNo;         // The seat ordinal of the logging client.
            public bool IsMc;          // Is the logging client the room's master client?

            // Derived values:
            public int Seconds;        // Integer, floor(MatchEndTimeUtc - MatchStartTimeUtc).
            public int BytesTotal;         // Defined to be total transferred bytes = LifecycleBytes + SernBytes + RpcBytes.
            public int BytesPerSecond;     // About BytesTotal/Seconds, with Seconds taken as at least 1.

            public int NeTotal;        // Total NetEntities observed in the match, including initial.
            public int NePeak;         // Most in existence at same time durign match.

            public BytesTriple BytesXfer;
            public SortedList<string, UseInfoWithAverage> RpcUseByType;      // Broken out by RPC receipient object type.
        }

        [Serializable]
        private struct RpcEventInfo {
            public int Id;
            public int Uses;
            public int NumBytes;
        }
        /// <summary>
        /// Running per-recipient-type totals kept while a match runs; they are converted to
        /// UseInfoWithAverage only when serialized.
        /// </summary>
        private struct UseInfo {
            public int UseCount;
            public int NumBytes;
        }
        private struct UseInfoWithAverage {
            public int UseCount;
            public int NumBytes;
            public int AvgBytes;
            public UseInfoWithAverage(UseInfo u) {
                UseCount = u.UseCount;
                NumBytes = u.NumBytes;
                // Average rounded to nearest, halves up, by adding half the count before dividing:
                // 10 bytes over 4 uses gives (10+2)/4 = 3. With zero uses the byte total is
                // reported as the average instead of dividing by zero.
                AvgBytes = UseCount > 0 ? (NumBytes + UseCount / 2) / UseCount : NumBytes;
            }
        }

        private enum SernType {
            session,
            match,
        }
        #endregion

        private readonly static string s_SessionInfoTag;
        private readonly static string s_MatchInfoTag;
        private readonly static string k_LogPrefix;
        /// <summary>
        /// Builds the two posting tags from enum names and the build type, such as
        /// ralrenor,session,production, so session and match records carry different tags.
        /// </summary>
        static SessionNetTelemetry() {
            k_LogPrefix = "#NetTelemetry# ";
            VersionInfo verInfo = VersionInfo.Instance;
            s_SessionInfoTag = String.Format("ralrenor,{0},{1}", SernType.session, verInfo.BuildType);
            s_MatchInfoTag = String.Format("ralrenor,{0},{1}", SernType.match, verInfo.BuildType);
        }

        /// <summary>
        /// Created in the constructor and never replaced, so one SessionNetTelemetry covers exactly
        /// one session.
        /// </summary>
        private SessionInfo m_SessionInfo;

        public SessionNetTelemetry(Guid sessionId, string roomId) {
            Guid roomGuid;
            // A room id that is null or not in a GUID format falls back to Guid.Empty instead of
            // failing construction.
            try {
                roomGuid = new Guid(roomId);
            } catch (Exception) {
                roomGuid = Guid.Empty;
            }

            // The session start time is taken here, so construction marks the beginning of the
            // session.
            m_SessionInfo = new SessionInfo(sessionId, roomGuid, _getNow());
        }

        public class MatchParameters {
            public MatchParameters(Guid matchId, int localSeatNumber, Faction faction0, Faction faction1, bool isMasterClient) {
                MatchId = matchId;
                SeatNumber = localSeatNumber;
                Faction0 = faction0;
                Faction1 = faction1;
                IsMasterClient = isMasterClient;
            }

            public readonly Guid MatchId;
            public readonly int SeatNumber;
            public readonly Faction Faction0;
            public readonly Faction Faction1;
            public readonly bool IsMasterClient;

            /// <summary>
            /// Used when a match is serialized without parameters: empty GUID, seat -1, invalid
            /// factions, not master client.
            /// </summary>
            public static MatchParameters INVALID = new MatchParameters(Guid.Empty, -1, Faction.Invalid, Faction.Invalid, false);
        }

        public void LogEntityCreated(int entityId, int initDataLength) {
            // Routes to the running match, or to the pseudo-match between matches; the initial
            // data length counts as lifecycle bytes.
            _getMatchInfo().OnEntityCreated(initDataLength);
        }

        public void LogEntityDeleted(int entityId) {
            _getMatchInfo().OnEntityDeleted();
        }

        public void LogEntitySerialize(int entityId, int serializeLength) {
            _getMatchInfo().OnEntitySerialized(serializeLength);
        }

        public void LogRPC(int recipientId, int eventId, int rpcDataLength) {
            _getMatchInfo().OnRpc(recipientId, eventId, rpcDataLength);
        }

        public void OnMatchBegin() {
            // Ignored with a logged error if a match is already in progress.
            m_SessionInfo.OnMatchBegin(_getNow());
        }

        public void SetMatchParameters(MatchParameters matchParameters) {
            m_SessionInfo.SetMatchParameters(matchParameters);
        }

        public void OnMatchEnd() {
            m_SessionInfo.OnMatchEnd(_getNow());
        }

        /// <summary>
        /// Sets the end time before serializing, because SetEndTime also ends any open match so its
        /// bytes join the completed-match totals and its GUID the match list. If SetEndTime rejects
        /// the time, the JSON is still built and posted with the previously stored end time.
        /// </summary>
        public void Commit() {
            m_SessionInfo.SetEndTime(_getNow());

            string json = m_SessionInfo.ToJson();
            NetManager.Instance.NetTelemetryRequestManager.PostTelemetry(json, s_SessionInfoTag);
        }

        private static DateTime _getNow() { return DateTime.UtcNow; }
        /// <summary>
        /// Never null: falls back to the pseudo-match when no match is running.
        /// </summary>
        private MatchInfo _getMatchInfo() { return m_SessionInfo.GetMatchInfo(); }

        // Class that manages tracking of common properties and logging across matches.
        private class SessionInfo {
            public readonly Guid SessionGuid;
            
            private readonly Guid m_RoomGuid;
            private readonly DateTime m_BeginTime;

            private DateTime m_EndTime;

            /// <summary>
            /// Non-null only between OnMatchBegin and OnMatchEnd; this null check is what blocks a
            /// second match from starting while one is open.
            /// </summary>
            private MatchInfo m_CurrentMatch;

            /// <summary>
            /// Collects traffic logged while no match runs, starting at session begin; its bytes
            /// are reported as BytesXferNonMatch.
            /// </summary>
            private MatchInfo m_PseudoMatch;

            /// <summary>
            /// GUIDs of ended matches in completion order; also used to reject a match id that was
            /// already used.
            /// </summary>
            List<Guid> m_CompletedMatchIdList;
            BytesTriple m_DataBytesTransferCompletedMatches;

            public SessionInfo(Guid sessionGuid, Guid roomGuid, DateTime beginTime) {
                SessionGuid = sessionGuid;
                m_RoomGuid = roomGuid;
                m_BeginTime = beginTime;

                m_PseudoMatch = new MatchInfo(sessionGuid, roomGuid, beginTime);
                m_CompletedMatchIdList = new List<Guid>();
            }

            public void OnMatchBegin(DateTime beginTime) {
                if (m_CurrentMatch != null) {
                    RALRENORLog.Error(k_LogPrefix + "Cannot begin match: already one in progress.");
                    return;
                }

                m_CurrentMatch = new MatchInfo(SessionGuid, m_RoomGuid, beginTime);
            }

            public void SetMatchParameters(MatchParameters matchParameters) {
                if (m_CurrentMatch == null) {
                    RALRENORLog.Error(k_LogPrefix + "Cannot set match id; no match in progress.");
                    return;
                }

                // Only ended matches are checked here; the current match is guarded by MatchInfo's
                // own set-once rule.
                if (m_CompletedMatchIdList.Contains(matchParameters.MatchId)) {
                    RALRENORLog.Error(k_LogPrefix + "Match id already used in session.");
                    return;
                }

                m_CurrentMatch.SetMatchParameters(matchParameters);
            }

            /// <summary>
            /// Order matters here. The match end time is set before its JSON is built, so Seconds
            /// and BytesPerSecond use it. The bytes are added to the session total, and the GUID is
            /// recorded, before the match is dropped; a match ended without parameters adds
            /// Guid.Empty to the list.
            /// </summary>
            public void OnMatchEnd(DateTime endTime) {
                if (m_CurrentMatch == null) {
                    RALRENORLog.Error(k_LogPrefix + "Cannot end match: none in progress.");
                    return;
                }

                // Perform deferred calculations.
                m_CurrentMatch.OnMatchEnd(endTime);

                // Add completed match data to aggregate for session.
                m_DataBytesTransferCompletedMatches.Accumulate(m_CurrentMatch.GetDataBytesTransfer());

                // Take snapshot.
                string json = m_CurrentMatch.ToJson();

                // Deliver match data.
                NetManager.Instance.NetTelemetryRequestManager.PostTelemetry(json, s_MatchInfoTag);

                // Let session (but not match!) know the match has completed.
                Guid matchGuid = m_CurrentMatch.GetMatchGuid();
                m_CompletedMatchIdList.Add(matchGuid);
                // Clearing the match sends later logs to the pseudo-match and allows a new
                // OnMatchBegin.
                m_CurrentMatch = null;
            }

            public void SetEndTime(DateTime endTime) {
                // default(DateTime) equals DateTime.MinValue, so the unset field acts as the
                // not-yet-ended marker and the end time can be set only once.
                if (m_EndTime != DateTime.MinValue) {
                    RALRENORLog.Error(k_LogPrefix + "Already set session end time.");
                    return;
                }

                if (endTime < m_BeginTime) {
                    RALRENORLog.Error(k_LogPrefix + "endTime precedes session start time.");
                    return;
                }

                // An open match is closed with the session end time, so its record is posted and
                // counted before the session record is built.
                if (GetCurrentMatch() != null) {
                    OnMatchEnd(endTime);
                }

                m_EndTime = endTime;
            }

            public MatchInfo GetCurrentMatch() { return m_CurrentMatch; }

            public MatchInfo GetMatchInfo() { return m_CurrentMatch ?? m_PseudoMatch; }

            public string ToJson(bool pretty = false) { return JsonUtil.Serialize(_makeSerializableInfo(), pretty); }

            // Helpers.
            private DateTime _getMillisecondFloor(DateTime dt) {
                // Drops sub-millisecond ticks: with 10,000 ticks per millisecond, a tick count
                // ending in 12,345 loses its last 2,345. The new DateTime has Unspecified kind, so
                // the "o" format below prints no Z or offset even though the times are UTC.
                return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerMillisecond);
            }

            private SerializableSessionInfo _makeSerializableInfo() {
                SerializableSessionInfo sessionInfoSer = new SerializableSessionInfo();

                sessionInfoSer.SessionGuid = SessionGuid.ToString("D");

                sessionInfoSer.RoomGuid = m_RoomGuid.ToString("D");
                sessionInfoSer.StartTime = _getMillisecondFloor(m_BeginTime).ToString("o");
                sessionInfoSer.EndTime = _getMillisecondFloor(m_EndTime).ToString("o");
                // Whole seconds rounded down: a 90.7 second session reports 90.
                sessionInfoSer.Seconds = Mathf.FloorToInt((float)(m_EndTime - m_BeginTime).TotalSeconds);

                sessionInfoSer.NumMatches = m_CompletedMatchIdList.Count;
                sessionInfoSer.MatchGuids = new string[sessionInfoSer.NumMatches];
                // Fills the array at the same indexes as the list, so GUIDs appear in completion
                // order.
                for (int i = m_CompletedMatchIdList.Count - 1; i >= 0; --i) sessionInfoSer.MatchGuids[i] = m_CompletedMatchIdList[i].ToString("D");

                sessionInfoSer.BytesXferNonMatch = m_PseudoMatch.GetDataBytesTransfer();
                sessionInfoSer.BytesXferCompletedMatches = m_DataBytesTransferCompletedMatches;
                // Session total equals bytes outside any match plus bytes of all ended matches,
                // each category added separately by operator+.
                sessionInfoSer.BytesXferTotal = sessionInfoSer.BytesXferNonMatch + sessionInfoSer.BytesXferCompletedMatches;
                sessionInfoSer.TotalBytes = sessionInfoSer.BytesXferTotal.ComputeTotal();

                return sessionInfoSer;
            }
        }

        // Class that manages tracking of a single match.
        private class MatchInfo {
            // Session state
            private readonly Guid m_SessionGuid;
            private readonly Guid m_RoomGuid;
            private readonly DateTime m_BeginTime;
            private DateTime m_EndTime;

            // Match, start state
            private MatchParameters m_MatchParameters;
            /// <summary>
            /// Starts at the entity count NetManager reports when this object is created, so
            /// NeTotal and NePeak include entities already present.
            /// </summary>
            private AntimonotoneCount m_EntityCount;

            // Match, running state
            private BytesTriple m_DataBytesTransfer;
            private Dictionary<string, UseInfo> m_RpcUseByRecipientType;

            public MatchInfo(Guid sessionGuid, Guid roomGuid, DateTime beginTime) {
                m_SessionGuid = sessionGuid;
                m_RoomGuid = roomGuid;
                m_BeginTime = beginTime;
                m_EndTime = DateTime.MinValue;      // A value that represents "not set."
                m_EntityCount = new AntimonotoneCount(NetManager.Instance.GetNumEntities());
                m_RpcUseByRecipientType = new Dictionary<string, UseInfo>();
            }

            public void SetMatchParameters(MatchParameters matchParameters) {
                if (m_MatchParameters != null) {
                    RALRENORLog.Error(k_LogPrefix + "Match parameters have already been set.");
                    return;
                }

                // Null parameters and an empty GUID are both refused, so GetMatchGuid returns
                // Guid.Empty only for a match that has no parameters.
                if (matchParameters == null || matchParameters.MatchId == Guid.Empty) {
                    RALRENORLog.Error(k_LogPrefix + "GUID must be specified.");
                    return;
                }

                m_MatchParameters = matchParameters;
            }

            public bool HasMatchParameters() { return m_MatchParameters != null; }
            public Guid GetMatchGuid() { return m_MatchParameters != null ? m_MatchParameters.MatchId : Guid.Empty; }

            public void OnEntityCreated(int initDataLength) {
                m_EntityCount.Increment();
                // Initial data sent on creation counts as lifecycle bytes; deletion adds no bytes.
                m_DataBytesTransfer.Lifecycle += initDataLength;
            }

            public void OnEntityDeleted() {
                m_EntityCount.Decrement();
            }

            public void OnEntitySerialized(int serializeLength) {
                m_DataBytesTransfer.Sern += serializeLength;
            }

            public void OnRpc(int recipientId, int eventId, int rpcDataLength) {
                m_DataBytesTransfer.Rpc += rpcDataLength;
                // Names the recipient by the runtime type of its NetEntity, so RPC totals are
                // grouped per entity class.
                String recpType = _resolveRecipientName(recipientId);
                UseInfo rpcUseInfo;
                if (!m_RpcUseByRecipientType.TryGetValue(recpType, out rpcUseInfo)) rpcUseInfo = new UseInfo();
                // UseInfo is a struct, so the entry is read, rebuilt with one more use and the
                // added bytes, and written back. For example, an entry at 2 uses and 40 bytes plus
                // a 12 byte RPC becomes 3 and 52.
                m_RpcUseByRecipientType[recpType] = new UseInfo { UseCount = rpcUseInfo.UseCount + 1, NumBytes = rpcUseInfo.NumBytes + rpcDataLength };
            }

            public void OnMatchEnd(DateTime endTime)
            {
                if (m_EndTime != DateTime.MinValue)
                {
                    RALRENORLog.Error(k_LogPrefix + "Match already ended.");
                    return;
                }

                // A rejected end time leaves m_EndTime unset, so a later call can still end the
                // match.
                if (endTime < m_BeginTime)
                {
                    RALRENORLog.Error(k_LogPrefix + "endTime precedes match start time.");
                    return;
                }

                m_EndTime = endTime;
            }

            public BytesTriple GetDataBytesTransfer() { return m_DataBytesTransfer; }

            public string ToJson(bool pretty = false) { return JsonUtil.Serialize(_makeSerializableInfo(), pretty); }

            // Helper.
            private SerializableMatchInfo _makeSerializableInfo() {
                MatchParameters mp = m_MatchParameters ?? MatchParameters.INVALID;

                // Floors elapsed seconds as the session record does. BytesPerSecond below divides
                // by at least 1, so 5000 bytes in 0 seconds gives 5000, and in 4 seconds gives
                // 1250.
                int numSeconds = Mathf.FloorToInt((float)(m_EndTime - m_BeginTime).TotalSeconds);
                int totalDataBytesTransfer = m_DataBytesTransfer.ComputeTotal();

                SerializableMatchInfo serMatchInfo = new SerializableMatchInfo {
                    MatchGuid = mp.MatchId.ToString("D"),
                    SessionGuid = m_SessionGuid.ToString("D"),
                    RoomGuid = m_RoomGuid.ToString("D"),
                    FactionUse = new SortedList<string, int>(3),
                    SeatNo = mp.SeatNumber,
                    IsMc = mp.IsMasterClient,
                    Seconds = numSeconds,
                    BytesTotal = totalDataBytesTransfer,
                    BytesPerSecond = totalDataBytesTransfer / Math.Max(numSeconds, 1),
                    NeTotal = m_EntityCount.Total,
                    NePeak = m_EntityCount.Peak,
                    BytesXfer = m_DataBytesTransfer,
                    RpcUseByType = new SortedList<string, UseInfoWithAverage>(m_RpcUseByRecipientType.Count),
                };

                // Steps the Faction value by one from Human through Demon, writing an entry for
                // each; a faction held by both seats gets 2, and a faction held by neither gets 0.
                for (Faction f = Faction.Human; f <= Faction.Demon; ++f) {
                    int factionUse = ((mp.Faction0 == f) ? 1 : 0) +
                                     ((mp.Faction1 == f) ? 1 : 0);

                    serMatchInfo.FactionUse[f.GetString()] = factionUse;
                }

                // Converts each running total to its rounded average; the SortedList orders the
                // recipient types by name in the output.
                foreach (KeyValuePair<string, UseInfo> use in m_RpcUseByRecipientType) {
                    serMatchInfo.RpcUseByType[use.Key] = new UseInfoWithAverage(use.Value);
                }

                return serMatchInfo;
            }

            private string _resolveRecipientName(int recipientId) {
                string name = null;
                try {
                    NetEntity entity = NetManager.Instance.GetEntityWithNetId(recipientId);
                    // A lookup that throws or returns null yields "unknown", so all unresolvable
                    // recipients share one bucket.
                    if (entity != null) name = entity.GetType().Name;
                } catch (Exception) { }

                return name ?? "unknown";
            }
        }
    }
}
