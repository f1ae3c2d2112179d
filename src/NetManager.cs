using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Photon;
using RALRENOR.Units;
using RALRENOR.Data;
using RALRENOR.Util;
using RALRENOR.OptNet.DataStatsImpl;
using FixedObjectSizeType = System.Byte;
using HeartbeatDeltaType = System.Byte;
using NetIdType = System.Int32;
using UnityEngine.Networking;

namespace RALRENOR.OptNet
{

    /// <summary>
    /// Singleton that drives all networking. Every 1/RPCsPerSecond seconds it sends a heartbeat
    /// holding entity creates, RPCs, destroys and, from the master, a state snapshot. Clients
    /// buffer the master's heartbeats and play them back a fixed delay behind.
    /// </summary>
    public class NetManager : PunBehaviour
    {
        public RALRENOR.Data.NetEntityList Entities;
        public bool EnableLogging;
        public bool VerboseLogging;
        private FileLogger m_logger; // NEW

        private GameNetWriter m_serializeNetWriter;    // NEW

        /// <summary>
        /// Sets the size of the static heartbeat pool. Every heartbeat that is queued or current
        /// holds a slot until it is marked not in use.
        /// </summary>
        private const int HEARTBEAT_CACHE_SIZE = 256;
        
        //CST: Telemetry and Stats hooks
        public INetTelemetry Telemetry
        {
            get { return m_telemetry; }
            set
            {
                // A null assignment becomes a NullTelemetry, so callers can always log without a
                // null check.
                m_telemetry = value;
                if (m_telemetry == null)
                {
                    m_telemetry = new NullTelemetry();
                }
            }
        }

        public IDataStats Stats
        {
            get { return m_dataStats; }
        }

        private NetTelemetryRequestManager m_NetTelemetryRequestManager;
        internal NetTelemetryRequestManager NetTelemetryRequestManager
        {
            get
            {
                // Created on first access rather than in Awake.
                if (m_NetTelemetryRequestManager == null)
                    m_NetTelemetryRequestManager = new NetTelemetryRequestManager(this);
                return m_NetTelemetryRequestManager;
            }
        }

        public static NetManager Instance { get; private set; }

        /// <summary>
        /// Keys come from three id ranges. Server ids count up from 0, client ids have bit 29 set,
        /// and static entities have bit 30 set.
        /// </summary>
        private Dictionary<NetIdType, NetEntity> m_entities = new Dictionary<NetIdType, NetEntity>();
        /// <summary>
        /// Keeps the exact creation bytes of each dynamic entity so that OnPlayerJoined can replay
        /// them to late joiners.
        /// </summary>
        private Dictionary<NetIdType, byte[]> m_entitiesInitData = new Dictionary<NetIdType, byte[]>();
        public float RPCsPerSecond = 10.0f;

        public int RequiredHeartbeatsToBegin = 3;

        //NetManager will keep track of ids as they request them, client ids have bit 29 set
        private NetIdType m_nextId = 0;
        private NetIdType m_nextClientId = 0;

        /// <summary>
        /// Double buffer. RPCs are appended to m_pendingRPCs[m_pendingRPCWriteIdx], and
        /// _sendNetworkHeartbeat flips the index before sending. RPCs raised while the outgoing
        /// list is being processed therefore land in the other list and are not wiped by its reset.
        /// </summary>
        private PendingRPCList[]            m_pendingRPCs               = new PendingRPCList[2];
        /// <summary>
        /// State shared by BeginRPC/EndRPC. Only one Begin can be open at a time, and a second
        /// Begin before End overwrites these.
        /// </summary>
        int                                 m_headerIndexAtBeginRPC     = -1;
        int                                 m_indexAtBeginRPC           = -1;       // Each RPC is serialized explicitly with size, for fast pass-through
        int                                 m_lastIdBegan               = -1;
        int                                 m_lastRPCIdBegan            = -1;

        private SeekableNetWriter			m_pendingEntityCreates;
        private int                         m_numPendingEntityCreates;
        private SeekableNetWriter			m_pendingEntityDeletes;
        private SeekableNetWriter			m_encodedStateWriter;
        private int                         m_numPendingEntityDestroys;

        private INetTelemetry               m_telemetry                 = new NullTelemetry();

        private Dictionary<string, int> m_reversePrefabStringTableLookup = new Dictionary<string, int>();
        private NetEntity[] m_cachedPrefabTable = null;
        
        /// <summary>
        /// This is -1 until the master has advanced it, and it is reset to -1 whenever the master
        /// client changes. Heartbeats numbered -1 skip client smoothing.
        /// </summary>
        private NetIdType                   m_heartbeatNumber                   = -1;
        /// <summary>
        /// On clients, this is the heartbeat number playback wants next. -1 means playback is not
        /// synced to the master yet.
        /// </summary>
        private NetIdType                   m_heartbeatNumberWanted             = -1;

        private int                         m_pendingRPCWriteIdx = 0;

        private IDataStats                  m_dataStats;

        //Heartbeat Delta
        private float m_timeSinceLastHeartbeat    = 0f;
        private float m_lastTimeSinceStartup      = 0f;

        public float CurrHeartbeatDelta
        {
            get 
            {
                // While locked, the current heartbeat is treated as fully played. Outgoing timing
                // bytes are then 255.
                if (m_heartbeatDeltaLocked)
                {
                    return 1.0f;
                }

                // This is the fraction of the heartbeat interval that has passed. At 10 RPCs per
                // second the interval is 0.1 s, so 0.05 s gives 0.5. A negative time, set during
                // the startup delay, clamps to 0.
                return Mathf.Clamp01(m_timeSinceLastHeartbeat / (1.0f / RPCsPerSecond));
            }
        }


        //The queue holds heartbeats that haven't been played back yet, m_currHeartbeat is the one being played back now
        private NetHeartbeatQueue m_heartbeatQueue;
        private NetHeartbeat m_currHeartbeat;
        /// <summary>
        /// Set when a client ran out of queued heartbeats, and cleared when one arrives.
        /// </summary>
        private bool m_heartbeatDeltaLocked = false;

        public bool IsServer {get {return PhotonNetwork.isMasterClient; } }

        private NetHeartbeat m_sendHeartbeat = new NetHeartbeat();
        private PhotonPlayer m_lastMasterClient;

        /// <summary>
        /// Pool shared by all heartbeats received through Photon. _getUnusedHeartbeat hands out
        /// entries and the InUse flag reserves them.
        /// </summary>
        private static NetHeartbeat[] s_reusableHeartbeats = new NetHeartbeat[HEARTBEAT_CACHE_SIZE];

        public void Awake()
        {
            // A second NetManager throws, so Instance always refers to the first one that woke.
            if (NetManager.Instance != null)
            {
                throw new Exception("There can be only one! OptNet.NetManager, that is.");
            }

            NetManager.Instance         = this;

            m_lastTimeSinceStartup      = Time.realtimeSinceStartup;

            NetData.CreatePools();
            m_heartbeatQueue = new NetHeartbeatQueue();

            this.m_logger               = null;

            // Must run before any prefab index is sent or received. Indices are positions in this
            // sorted table.
            _cacheEntityPrefabStringTable();                                    // Caches prefab names into table so we have a consistent ordering for all net machines             

            m_dataStats                 = new NullDataStats();
            m_pendingEntityCreates      = new SeekableNetWriter(1024 * 64);
            m_pendingEntityDeletes      = new SeekableNetWriter(1024 * 64);
            m_encodedStateWriter        = new SeekableNetWriter(1024 * 64);
            m_pendingRPCs[0]            = new PendingRPCList();
            m_pendingRPCs[1]            = new PendingRPCList();
            m_pendingRPCWriteIdx        = 0;

            for (int i = 0; i < HEARTBEAT_CACHE_SIZE; ++i)
            {
                // Fills the heartbeat pool up front so that receiving never allocates heartbeats.
                s_reusableHeartbeats[i] = new NetHeartbeat();
            }
        }

        // Simple caching to ensure all machines get the prefabs in the same order
        private void _cacheEntityPrefabStringTable()
        {
            List<NetEntity> localList = new List<NetEntity>(Entities.EntityPrefabs.Length);
            for (int i = 0; i < Entities.EntityPrefabs.Length; ++i)
            { localList.Add(Entities.EntityPrefabs[i]); }

            // Sorts by name so that every machine with the same prefab list gets the same indices,
            // whatever the order in the asset.
            localList.Sort(delegate (NetEntity a, NetEntity b) { return a.gameObject.name.CompareTo(b.gameObject.name); });
            m_cachedPrefabTable = localList.ToArray();

            m_reversePrefabStringTableLookup.Clear();
            for (int i = 0; i < Entities.EntityPrefabs.Length; ++i)
            {
                // Indices are looked up by name, so two prefabs with one name could not be told
                // apart. This is treated as a fatal setup error.
                if (m_reversePrefabStringTableLookup.ContainsKey(m_cachedPrefabTable[i].gameObject.name))
                { throw new Exception("Two (or more) prefabs of name " + m_cachedPrefabTable[i].gameObject.name + " exist. Name must be unique"); }
                else
                {
                    m_reversePrefabStringTableLookup[m_cachedPrefabTable[i].gameObject.name] = i;
                }
            }
        }

        // Photon manages streaming data itself -- turn it down to min to not compete with / slow down rpc strerams
        public void Start()
        {
            int photonBitsDownTo = 10;
            PhotonNetwork.sendRateOnSerialize = photonBitsDownTo;
            // 10 sends per second means one every 100 ms.
            PhotonNetwork.sendRate = photonBitsDownTo; // This means N sends per second e.g. 5 = once per 200 ms (1000/sendRate) -- how frequently do we send update messages
        }

        public float GetNetDelay()
        {
            // This is the playback buffer a client keeps behind the master. With 3 heartbeats at
            // 10 per second it is 0.3 s.
            return RequiredHeartbeatsToBegin * (1.0f / RPCsPerSecond);
        }

        public void Update()
        {
            //Resend heartbeats as master
            if (m_lastMasterClient != PhotonNetwork.masterClient)
            {
                //Reset yo joints
                m_timeSinceLastHeartbeat = 0;
                // Client playback numbering is tied to the old master, so it restarts from scratch
                // with the new one.
                m_heartbeatNumber = -1;
                m_heartbeatNumberWanted = -1;

                //Hack - empty queue of stuff we don't wanna play back
                NetHeartbeat hb;
                // Runs every queued heartbeat to completion so that no creates, RPCs or destroys
                // from the old master are lost before the queue is emptied.
                while (m_heartbeatQueue.TryFirst(out hb))
                {
                    hb = m_heartbeatQueue.Dequeue();
                    _processNetEvents(hb, 1.0f);
                }
                m_heartbeatQueue.Clear();

                m_lastMasterClient = PhotonNetwork.masterClient;
            }

            //If you're the server and we enumerate some situation where you don;t now own a view
            // like some photon bug
            if (PhotonNetwork.isMasterClient && !photonView.isMine)
            {
                // Heartbeats are sent through this photonView, so the master must own it.
                photonView.TransferOwnership(PhotonNetwork.player);
            }

            float heartbeatDelta = 1.0f / RPCsPerSecond;
            
            //Keep track of time so we can try and playback our queue of heartbeats at the correct interval
            if (!(PhotonNetwork.isMasterClient && Input.GetKey(KeyCode.P)))
            {
                m_timeSinceLastHeartbeat += (Time.realtimeSinceStartup - m_lastTimeSinceStartup);
            }

            m_lastTimeSinceStartup = Time.realtimeSinceStartup;

            //Send Clients herbeats as needed
            if (m_timeSinceLastHeartbeat >= heartbeatDelta)
            {
                //Server - should always send heartbeats unless paused
                if (PhotonNetwork.isMasterClient)
                {
                    //Accumulate heartbeat number based on time that has gone by since last added
                    while (m_timeSinceLastHeartbeat > heartbeatDelta)
                    {
                        m_heartbeatNumber++;
                        m_timeSinceLastHeartbeat -= heartbeatDelta;
                    }

                    _sendNetworkHeartbeat();
                }
                else
                {
                    //Client always sends heartbeats
                    _sendNetworkHeartbeat();

                    // Playback does not start until the first master heartbeat has set
                    // m_heartbeatNumberWanted.
                    if (m_heartbeatNumberWanted != -1)
                    {
                        // Clients can skip heartbeats when smoothing, but not locally generated ones, so use time delta
                        // instead of heartbeat number.
                        bool consumedHeartbeats = false;
                        while (m_timeSinceLastHeartbeat > heartbeatDelta)
                        {
                            m_heartbeatNumberWanted++;
                            m_timeSinceLastHeartbeat -= heartbeatDelta;
                            consumedHeartbeats = true;
                        }

                        //Fetch new heartbeat from queue if we ran out
                        if (consumedHeartbeats)
                        {
                            // When nothing arrived for the wanted number, the current heartbeat
                            // stays at delta 1.0 instead of interpolating past its end.
                            if (!_consumeHeartbeats())
                            {
                                //Didn't get any heartbeats, lock x .. this may be a mistake.
                                m_heartbeatDeltaLocked = true;
                            }
                            else
                            {
                                m_heartbeatDeltaLocked = false; //unlock ourselves to interpolate again
                            }
                        }

                    }
                }
            }

            //Interpolate across current heartbeat
            _processNetEvents(m_currHeartbeat, CurrHeartbeatDelta);
        }


        public void OnDestroy()
        {
        }

        public void RegisterStaticEntity(NetEntity entity, NetIdType id)
        {
            // Bit 30 marks static entities. OnPlayerJoined leaves them out of its snapshot.
            entity.NetId = (1 << 30) | id;
            m_entities[entity.NetId] = entity;
        }

        public void RemoveAllEntities()
        {
            m_entities.Clear();
            m_entitiesInitData.Clear();
        }

        // Given a string prefab name ("Thragg"), return the int index for sending over the wire
        public int GetPrefabIndex(string prefabName)
        {
            if (m_reversePrefabStringTableLookup.ContainsKey(prefabName))
            { return m_reversePrefabStringTableLookup[prefabName]; }
            else
            { throw new Exception("Couldn't get index for " + prefabName + " - make sure it's added to the OptNetManager prefab list"); }
        }

        // Given a prefab index, return the prefab
        public NetEntity GetPrefabAtIndex(int prefabIndex)
        {
            // Bad indices from the wire throw here instead of indexing outside the table.
            if (prefabIndex >= m_cachedPrefabTable.Length || prefabIndex < 0)
            { throw new Exception("Invalid net entity prefab index: " + prefabIndex); }

            return m_cachedPrefabTable[prefabIndex];
        }

        public void RemoveEntity(NetEntity e)
        {
            //Sanity - only delete on server
            if (!PhotonNetwork.isMasterClient)
            {
                throw new Exception("Can only delete net entities on the master client.");
            }

            // Each destroy record is a net id followed by a timing byte. The server never handles
            // destroys from heartbeats, so removing the entity from m_entities below is its only
            // local removal.
            _writeNetId(m_pendingEntityDeletes, e.NetId);
            _writeHeartbeatDelta(m_pendingEntityDeletes);

            m_numPendingEntityDestroys++;

            if (m_entities.ContainsKey(e.NetId))
            {
                m_entities.Remove(e.NetId);
            }
            else
            {
                throw new Exception("Server trying to remove an entity that doesn't exist: " + e.NetId);
            }

            Telemetry.LogEntityDeleted(e.NetId);
        }

        /// <summary>
        /// Creates the entity locally at once and queues the same creation bytes for the next
        /// heartbeat. The caller supplies netId from AssignNetIdForClient or AssignNetIdForServer.
        /// </summary>
        public NetEntity CreateNetEntity(NetEntity entityPrefab, Vector3 initPos, Quaternion initRot, INetData customInitData, int netId, string popCapTag = "")
        {
            if (!m_reversePrefabStringTableLookup.ContainsKey(entityPrefab.gameObject.name))
            {
                throw new Exception("Cannot create net entity from " + entityPrefab.gameObject.name + " - make sure it's added to the NetEntityList scriptable object");
            }

            int prefabIdx           = m_reversePrefabStringTableLookup[entityPrefab.gameObject.name];

            NetWriter netWriter     = new NetWriter(0);
            GameNetWriter gameNetWriter = new GameNetWriter(netWriter, m_dataStats); // using our netwriter
            // The order here is popcap tag, position, rotation, then custom data. _createNetEntity
            // reads these in exactly this order, so the two must change together.
            gameNetWriter.BackingWriter.Write(popCapTag);
            gameNetWriter.WriteEffectPosition3d(initPos);
            gameNetWriter.WriteRotation(initRot);
            netWriter.Append(customInitData);

            byte[] initData = gameNetWriter.ToArray();
            GameNetReader reader = new GameNetReader(initData);

            NetEntity netEnt        = _createNetEntity(prefabIdx, reader, netId); 
            _writeEntityInitData (m_pendingEntityCreates, netId, prefabIdx, initData);
            m_numPendingEntityCreates++;

            // Stored for late joiners, who are sent these bytes by OnPlayerJoined.
            m_entitiesInitData[netId] = initData;

            Telemetry.LogEntityCreated(netId, initData.Length);
            return netEnt;
        }

        // Create a net entity on a client (no serialized data)
        // animHash/animStartTime: optional initial animation state (used to omit state from creation messages)
        private NetEntity _createNetEntity(int prefabIdx, GameNetReader reader, NetIdType netId, int animHash = -1, float animStartTime = 0.0f)
        {
            // The read order must match the write order in CreateNetEntity.
            string popCapTag = reader.BackingReader.ReadString();
            Vector3 pos = reader.ReadEffectPosition3d();
            Quaternion rot = reader.ReadRotation();
            ObjectPool pool = ObjectPoolManager.GetPool(m_cachedPrefabTable[prefabIdx].name);
            NetEntity netEnt;
            if (pool != null)
            {
                bool isNewObject = false;
                // Positions and rotations are set internally - as such we now move the prefab to it's spawn point before activating it
                // This means it won't run awake at the world origin which would cause weird teleports in prefabs that are at the origin normally
                GameObject item    = pool.Alloc(pos, rot, out isNewObject, false);
                netEnt = item.GetComponent<NetEntity>();
                netEnt.SetOwnerPool(pool);

                // Only freshly made pool objects are reset here. Reused ones are passed straight
                // to OnNetCreate.
                if(isNewObject)
                {
                    netEnt.OnReset(true);
                }
            }
            else
            {
                netEnt = (NetEntity) Instantiate(m_cachedPrefabTable[prefabIdx], pos, rot);
                Rigidbody netEntityRB = netEnt.GetComponent<Rigidbody>();
            }

            netEnt.SetPopcapTag(popCapTag);

            netEnt.OnNetCreate(netId, prefabIdx, reader);
            // Set initial state if we have an overriding state.
            // This is only used for initializing spectators which may be created after the 
            // entity has already begun playing its intro, and therefore not finish it.
            if (animHash != -1)
            {
                Unit unit = netEnt as Unit;
                if (unit != null)
                {
                    unit.Renderer.InternalOverrideAnim(animHash, animStartTime, 1.0f);
                    if (animHash != 1372578019) // CutscenePause
                        unit.Renderer.PreventYClipSet();
                }
            }

            // This overwrites any entity already registered under netId.
            m_entities[netId] = netEnt;
            return netEnt;
        }

        //We automatically determine whether the netEntity should receive the RPC based on it's location in the array
        // Clients get a different RPC than server e.g.
        public void RPC(NetIdType id, byte eventId, INetData data = null)
        {
            // a variant of BeginRPC/EndRPC for when we know how to serialize & the data is known ahead of time
            var dataStream = m_pendingRPCs[m_pendingRPCWriteIdx].m_rpcData;
            
            // write the object size
            int curOffset = _writeFixedObjectSize(dataStream, 0);

            GameNetWriter writer = new GameNetWriter(dataStream, m_dataStats);
            
            writer.WriteNetId(id);
            writer.WriteByte(eventId);
            _writeHeartbeatDelta(writer.BackingWriter);


            int size = 0;
            if (data != null)
            {
                size = data.Size;
                dataStream.Append(data);
            }

            // The size counts from the size byte to the end of the payload. For example, a 1-byte
            // net id, event byte, timing byte and 10 data bytes give 1 + 1 + 1 + 1 + 10 = 14.
            int bytes = dataStream.Position - curOffset;
            dataStream.Seek(curOffset, SeekOrigin.Begin);
            _writeFixedObjectSize(dataStream, bytes);
            // Returns to the end so that the next record is appended.
            dataStream.Seek(0, SeekOrigin.End);

            Telemetry.LogRPC(id, eventId, size);

            m_pendingRPCs[m_pendingRPCWriteIdx].m_numRPCs++;
        }

        //Explicit, low-level begin/end. Caveat: you *must* always call Begin and End targetting your net entity and rpc id, else you will corrupt the network stream.
        // BeginRPC - Utilizes explicitly serialized message lengths

        // Writes the header for this RPC 
        public GameNetWriter BeginRPC(NetIdType id, byte eventId)
        {
            var dataStream = m_pendingRPCs[m_pendingRPCWriteIdx].m_rpcData;

            // The returned offset is where EndRPC patches in the record size.
            m_headerIndexAtBeginRPC     = _writeFixedObjectSize(dataStream, 0);
            GameNetWriter writer        = new GameNetWriter(dataStream, m_dataStats);
            writer.WriteNetId(id);
            writer.WriteByte(eventId);
            _writeHeartbeatDelta(writer.BackingWriter);

            m_lastRPCIdBegan            = eventId;
            m_lastIdBegan               = id;
            // The payload starts here. EndRPC reports only the bytes after this point to
            // telemetry.
            m_indexAtBeginRPC           = writer.Position;      

            return writer;
        }

        //BeginRPC/EndRPC style is for cases where you don't know the packet data ahead of time... could possibly
        // just require the user to always put it into a giant cache and copy it over... so not *too* slow
        // might make the copy fast if can memcpy whole thing from one stream to the other using native calls?
        public void EndRPC(NetIdType id, byte eventId)
        {
            var dataStream = m_pendingRPCs[m_pendingRPCWriteIdx].m_rpcData;
            // A mismatched End means the open record belongs to another RPC. Patching it would
            // corrupt the stream, so this throws instead.
            if (id != m_lastIdBegan || eventId != m_lastRPCIdBegan)
            { 
                throw new Exception("EndRPC not called after BeginRPC - for Entity" + id + " rpc=" + eventId);
            }

            int bytes               = dataStream.Position - m_indexAtBeginRPC;
            // This is the record size used for the wire, from the size byte to the current end. It
            // is capped at 255.
            int objBytesNei         = dataStream.Position - m_headerIndexAtBeginRPC;

            dataStream.Seek(m_headerIndexAtBeginRPC, SeekOrigin.Begin);
            _writeFixedObjectSize(dataStream, objBytesNei);
            dataStream.Seek(0, SeekOrigin.End);

            Telemetry.LogRPC(id, eventId, bytes);
            m_pendingRPCs[m_pendingRPCWriteIdx].m_numRPCs++;

            m_lastRPCIdBegan        = -1;
            m_lastIdBegan           = -1;

            m_headerIndexAtBeginRPC = -1;
            m_indexAtBeginRPC       = -1;
        }

        public int GetNumEntities()
        {
            return m_entities.Count;
        }

        public NetEntity GetEntityWithNetId(NetIdType netId)
        {
            if (m_entities.ContainsKey(netId))
            {
                return m_entities[netId];
            }
            return null;
        }

        public void OnPlayerJoined(PhotonPlayer newPlayer)
        {
            // Build a heartbeat that contains all our pending created dudes and send it over
            if (m_entities.Count > 0)
            {
                SeekableNetWriter writer = new SeekableNetWriter(1024 * 64);
                int ent = 0;
                foreach (var netEntity in m_entities)
                {
                    // Entities with bit 30 set are left out, as are entities without stored init
                    // data.
                    if ((netEntity.Key & (1 << 30)) == 0)       
                    {
                        //Get the initialization data

                        byte[] initData;
                        if (m_entitiesInitData.TryGetValue(netEntity.Key, out initData))
                        {
                            int animHash = -1;
                            float animStartTime = 0.0f;
                            Unit unit = netEntity.Value as Unit;
                            bool isUnit = unit != null;
                            if (isUnit)
                            {
                                // The current animation state is sent so that the joiner does not
                                // restart intros that are already playing.
                                animHash = unit.Renderer.GetCurrentStateHash();
                                animStartTime = unit.Renderer.GetCurrentAnimationTime();
                            }
                            _writeEntityInitData(writer, netEntity.Key, netEntity.Value.PrefabIndex, initData, isUnit, animHash, animStartTime);
                            ++ent;
                        }
                    }
                }

                // Heartbeat number -1 makes the receiver apply the whole heartbeat at once,
                // bypassing the smoothing queue.
                NetHeartbeat hb = new NetHeartbeat(-1, ent, writer.ToArray(), 0, null, 0, null, null);
                _sendHeartbeat(hb, newPlayer);
                hb.FreeNetDataObjects();
            }
        }

        //SendNetworkHeartbeat/PhotonHeartbeat/event codes
        private static object[] s_objParams = new object[8];
        private static object[] _getObjParamsFromHeartbeat(NetHeartbeat h)
        {
            s_objParams[0] = h.HeartbeatNumber;
            s_objParams[1] = h.TotalEntityCreateEvents;
            s_objParams[2] = h.AllEntityCreateEventsData;
            s_objParams[3] = h.TotalRPCs;
            s_objParams[4] = h.AllRPCData;
            s_objParams[5] = h.TotalEntityDestroyEvents;
            s_objParams[6] = h.AllEntityDestroyEventsData;
            s_objParams[7] = h.StateData.ToArray();

            return s_objParams;
        }

        private void _sendHeartbeat(NetHeartbeat h, PhotonTargets to)
        {
            // Sends are dropped silently while not in a room.
            if (!PhotonNetwork.connectedAndReady || PhotonNetwork.room == null)
            {
                return;
            }

            //1) Server has a *live* heartbeat event but sends a *delta*
            //2) Clients play back on *their* time-space but with the server's *heartbeat* time-space at the time it was generated
            object[] objparams = _getObjParamsFromHeartbeat(h);

            photonView.RPC("CmdNetworkHeartbeat", to, objparams);
        }

        private void _sendHeartbeat(NetHeartbeat h, PhotonPlayer to)
        {
            if(!PhotonNetwork.connectedAndReady || PhotonNetwork.room == null)
            {
                return;
            }

            //1) Server has a *live* heartbeat event but sends a *delta*
            //2) Clients play back on *their* time-space but with the server's *heartbeat* time-space at the time it was generated
            object[] objparams = _getObjParamsFromHeartbeat(h);

            photonView.RPC("CmdNetworkHeartbeat", to, objparams);
        }

        private int _netSerialize(NetEntity netEntity,SeekableNetWriter writer)
        {
            // Record layout: size byte, varint net id, then the entity's data. The size byte is
            // written as 0 and patched once the entity has written.
            int curIdx = _writeFixedObjectSize(writer, 0);
            _writeNetId(writer, netEntity.NetId); //This may seem backwards, but recpient has to know whose netId
            
            //Serialize properties if needed
            int bytesStart = writer.Position;
            int bytes = -1;

            // CST: Reuse NetWriter.
            if (m_serializeNetWriter == null)
                m_serializeNetWriter = new GameNetWriter(writer, m_dataStats);
            // One GameNetWriter is reused and re-pointed at this writer on every call.
            m_serializeNetWriter.Init(writer, m_dataStats);

            if (netEntity.NetSerialize(m_serializeNetWriter))
            {
                int bytesEnds = writer.Position;
                if (bytesEnds < bytesStart)
                {
                    throw new InvalidOperationException("NetEntity messed up the NetWriter position.");
                }
                // The size covers everything from the size byte onward. It must stay within 255
                // bytes or this throws.
                writer.Seek(curIdx, SeekOrigin.Begin);
                _writeFixedObjectSize(writer, bytesEnds - curIdx);
                writer.Seek(bytesEnds, SeekOrigin.Begin);

                bytes = bytesEnds - bytesStart;
            }
            else
            {
                // When the entity chooses not to serialize, its size byte and net id are cut off,
                // so no record is left. This returns -1.
                writer.Truncate(curIdx);
            }

            return bytes;
        }

        private void _unpackSyncDataForEntity(InPlaceBinaryReader reader)
        {
            int dataStart                           = reader.Position;
            int remBytes                            = reader.Remaining;

            // The size includes the size byte itself, matching _netSerialize. A size larger than
            // what is left in the buffer means the data is corrupt.
            int payloadSize                         = _readFixedObjectSize(reader);
            if (payloadSize < 0 || payloadSize > remBytes)
            {
                throw new BadDataException("Bad entity header in serialization.");
            }

            NetIdType netId;
            netId = _readNetId(reader);

            // Unknown ids and rejected payloads are skipped by size, so the following records are
            // still read correctly.
            if (!m_entities.TryGetValue(netId, out var entity) || !entity.NetDeserialize(new GameNetReader(reader)))
            { 
                reader.Position                     = dataStart + payloadSize;
                return;
            }

            // If the entity read more or less than its record, the position is realigned to the
            // next record.
            if (reader.Position - dataStart != payloadSize)
            {
                reader.Position                     = dataStart + payloadSize;
            }
        }

        // Our semantic differs from Photon's.
        // This serializes *world state* - events that describe position, health, and that don't loop
        // (e.g. coins which have an on/off toggle, barrels, etc.)
        // We do that for all entities.
        // While we do this we simultaneous stream over NetEntity commands (rpcs) that might happen more frequently
        // than this fairly loose world state update (which is meant to correct clients, deal with lag and 
        // "cover-up" imperfect serialization in some cases)
        private SeekableNetWriter _encodeGameState()
        {
            int numNetEnts                          = m_entities.Count;
            // Returns null when there are no entities, and _sendNetworkHeartbeat treats that as no
            // state to send.
            if (numNetEnts <= 0)
            {
                return null;
            }

            List<NetEntity> failedEnts              = null;
            m_encodedStateWriter.Reset();

            SeekableNetWriter writer                = m_encodedStateWriter;     // Reusing cached writer
            // This count is a single byte, so more than 255 entities throws here.
            _writeFixedObjectCount(writer, numNetEnts);
         
            foreach (var netEntity in m_entities)
            {
                int bytes                           = _netSerialize(netEntity.Value, writer);

                if (bytes >= 0)
                {
                    Telemetry.LogEntitySerialize(netEntity.Key, bytes);
                }
                else
                {
                    if (failedEnts == null)
                    { failedEnts = new List<NetEntity>(); }

                    failedEnts.Add(netEntity.Value);
                }
            }

            //Look for entities that failed to serialize
            if (failedEnts != null && failedEnts.Count > 0)
            {
                //Fix the serialized ent count
                writer.Seek(0, SeekOrigin.Begin);
                // The count is patched down to the number of records actually written, because
                // failed entities left no bytes.
                _writeFixedObjectCount(writer, m_entities.Count - failedEnts.Count);

                System.Text.StringBuilder msg = new System.Text.StringBuilder();
                GameObject customDebugCopyButtonObject = null;
                foreach (NetEntity failedEnt in failedEnts)
                {
                    GameObject gameObject = failedEnt.gameObject;
                    if (gameObject != null)
                    {
                        if (msg.Length > 0)
                            msg.Append(", ");
                        msg.AppendFormat("<{0}:{1}>", failedEnt.GetType().Name, gameObject.name);
                        customDebugCopyButtonObject = customDebugCopyButtonObject ?? gameObject;
                    }
                }
                RALRENORLog.Error($"{failedEnts.Count} NetEntities failed to serialize: {msg}.");
            }

            return writer;
        }

        //Send rpcs + state to server
        private void _sendNetworkHeartbeat()
        {
            int writeIdx = m_pendingRPCWriteIdx;
            // The index flips before anything is processed, so RPCs raised during _processRPCs
            // below go into the other list.
            m_pendingRPCWriteIdx = (m_pendingRPCWriteIdx == 0) ? 1 : 0;

            SeekableNetWriter stateWriter = null;
            if (PhotonNetwork.isMasterClient)
            {
                stateWriter = _encodeGameState();
            }

            // An empty heartbeat is not sent, but the pending buffers below are reset either way.
            bool canSend = (stateWriter != null && stateWriter.Size > 0) ||
                           (m_pendingRPCs[writeIdx].m_numRPCs > 0 ||
                            m_numPendingEntityCreates > 0 ||
                            m_numPendingEntityDestroys > 0);

            if (canSend)
            {
                int numEntityCreates = m_numPendingEntityCreates;
                byte[] entityCreateEventsData = m_pendingEntityCreates.HasData() ? m_pendingEntityCreates.ToArray() : null;

                int numRPCs = m_pendingRPCs[writeIdx].m_numRPCs;
                byte[] rpcData = m_pendingRPCs[writeIdx].m_rpcData.HasData() ? m_pendingRPCs[writeIdx].m_rpcData.ToArray() : null;

                int numEntityDestroys = m_numPendingEntityDestroys;
                byte[] entityDestroyEventsData = m_pendingEntityDeletes.HasData() ? m_pendingEntityDeletes.ToArray() : null;

                if (PhotonNetwork.isMasterClient)
                {
                    // The master sends to All, itself included. Its own copy comes back through
                    // CmdNetworkHeartbeat and is processed there.
                    m_sendHeartbeat.InitWithoutParsing(m_heartbeatNumber, numEntityCreates, entityCreateEventsData, numRPCs, rpcData, numEntityDestroys, entityDestroyEventsData, stateWriter != null ? stateWriter.ToArray() : null);
                    _sendHeartbeat(m_sendHeartbeat, PhotonTargets.All);
                }
                else
                {
                    m_sendHeartbeat.Init(m_heartbeatNumber, numEntityCreates, entityCreateEventsData, numRPCs, rpcData, numEntityDestroys, entityDestroyEventsData, stateWriter != null ? stateWriter.ToArray() : null);
                    _sendHeartbeat(m_sendHeartbeat, PhotonTargets.Others);

                    // Client heartbeats go to Others only, so the client runs its own RPCs here in
                    // full.
                    _processRPCs(m_sendHeartbeat, 1.0f);
                }
            }

            m_pendingEntityDeletes.Reset();
            m_pendingEntityCreates.Reset();
            m_pendingRPCs[writeIdx].m_rpcData.Reset();
            m_pendingRPCs[writeIdx].m_numRPCs = 0;
            m_numPendingEntityDestroys = 0;
            m_numPendingEntityCreates = 0;
        }

        public void ResetNetBuffer()
        {
            // This does not touch the net id counters or the queued heartbeats.
            m_heartbeatNumberWanted = -1;
            m_timeSinceLastHeartbeat = 0f;
            m_heartbeatNumber = -1;
        }

        // All computed on server, send to client, client deserializes 
        [PunRPC]
        private void CmdNetworkHeartbeat(
                                         NetIdType heartbeatNumber,                 // Using this as a "log" in net race conditions
                                         int numEntityCreates, byte[] entityCreateEventsData, 
                                         int numRPCs, byte[] rpcData, 
                                         int numEntityDestroys, byte[] entityDestroyEventsData, 
                                         byte[] stateData,
                                        PhotonMessageInfo info
                                        )
        {
            // This takes a pooled heartbeat and throws when all pool entries are in use.
            NetHeartbeat hb = _photonToHeartbeat(heartbeatNumber, numEntityCreates, entityCreateEventsData, numRPCs, rpcData, numEntityDestroys, entityDestroyEventsData, stateData);

            //Server, or we're receiving a heartbeat that doesn't need smoothing (these are ones that are sent/recived before game start or before a save is loaded)
            if (PhotonNetwork.isMasterClient || hb.HeartbeatNumber == -1 || info.sender != PhotonNetwork.masterClient)
            {
                _processNetEvents(hb, 1.0f); // 1.0 signifies we need to process all rpcs 
                                             // or else we end up missing the first set of rpcs from server
                                             // since our heartbeat #s are out of sync (little too much delay smoothing?)

                hb.InUse = false; //Mark for reuse

                return;
            }

            //Sync our starting heartbeat number for delay smoothing
            if (m_heartbeatNumberWanted == -1)
            {
                // The first master heartbeat sets the playback start. Time is set negative by the
                // net delay, so playback begins one delay later. With the defaults that is 0.3 s.
                m_heartbeatNumberWanted = hb.HeartbeatNumber;
                m_timeSinceLastHeartbeat = -GetNetDelay();
            }

            // The slot stays in use until _consumeHeartbeats releases it.
            m_heartbeatQueue.AddHeartbeat(hb);
        }

        //Gets the next heartbeat, interpolates current one over heartbeat delta
        private bool _consumeHeartbeats()
        {
            List<NetHeartbeat> hbs = m_heartbeatQueue.GetNextHeartbeats(m_heartbeatNumberWanted);
            for (int i = 0; i < hbs.Count; ++i)
            {
                // All but the last heartbeat returned are caught up fully and released. The last
                // becomes the current heartbeat and is interpolated.
                bool processAll = i < (hbs.Count - 1);

                NetHeartbeat hb = hbs[i];
                if (processAll)
                {
                    _processNetEvents(hb, 1.0f);
                    hb.InUse = false; //Mark for reuse
                }
                else
                {
                    if (m_currHeartbeat != null)
                    {
                        // The outgoing current heartbeat is run to 1.0 before it is released, so
                        // none of its remaining events are lost.
                        _processNetEvents(m_currHeartbeat, 1.0f);
                    }

                    //Mark for reuse
                    if (m_currHeartbeat != null)
                    {
                        m_currHeartbeat.InUse = false;
                    }

                    //Set our new interpolated heartbeat
                    m_currHeartbeat = hb;
                    _onNewHeartbeat(m_currHeartbeat);
                }
            }

            // false tells Update that nothing was due, which locks the delta.
            return hbs.Count > 0;
        }

        //Interpolate across heartbeat,  delta = 0..1 where 1 = fully interpolated
        private void _processNetEvents(NetHeartbeat heartbeat, float heartbeatDelta)
        {
            if (heartbeat == null)
            {
                return;
            }

            // Creates run before RPCs, so an RPC can target an entity created in the same
            // heartbeat. Destroys run last, so an entity still gets its RPCs first. The server
            // already applied creates and destroys locally.
            if(!IsServer)
                _processEntityCreates(heartbeat, heartbeatDelta);

            _processRPCs(heartbeat, heartbeatDelta);

            if (!IsServer)
                _processEntityDestroys(heartbeat, heartbeatDelta);
        }

        private void _onNewHeartbeat(NetHeartbeat heartbeat)
        {
            if (heartbeat != null)
            {
                _logHeartbeat(heartbeat);
                // State snapshots are applied only on clients, and only once, when a heartbeat
                // becomes current.
                if (heartbeat.HasStateData() && !PhotonNetwork.isMasterClient)
                {
                    InPlaceBinaryReader reader = heartbeat.StateData;
                    int numEnts = _readFixedObjectCount(reader);
                    if (VerboseLogging)
                        _log("Heartbeat-ready, " + numEnts + " ents");
                    for (int i = 0; i < numEnts; ++i) 
                    {
                        _unpackSyncDataForEntity(reader);
                    }
                }
            }
        }

        /////////////////////////////
        // Conversion routines
        /////////////////////////////
        private NetHeartbeat _photonToHeartbeat(
                                                int heartbeatNumber, 
                                                int numEntityCreates, byte[] entityCreateEventsData, 
                                                int numRPCs, byte[] rpcData, 
                                                int numEntityDestroys, byte[] entityDestroyEventsData, 
                                                byte[] stateData
                                               )
        {
            NetHeartbeat h    = _getUnusedHeartbeat();
            if (h == null)
                throw new Exception("No unused heartbeats available");

            h.Init(heartbeatNumber, numEntityCreates, entityCreateEventsData, numRPCs, rpcData, numEntityDestroys, entityDestroyEventsData, stateData);
            return h;
        }

        private NetHeartbeat _getUnusedHeartbeat()
        {
            for (int i = 0; i < HEARTBEAT_CACHE_SIZE; ++i)
            {
                if(!s_reusableHeartbeats[i].InUse) //Cached data should be free to re-use, provided we're done with them
                {
                    s_reusableHeartbeats[i].InUse = true;
                    return s_reusableHeartbeats[i];
                }
            }

            // null means every pooled heartbeat is still marked in use.
            return null; //No free cached heartbeats, suggesting queue doesn't resend its heartbeats
        }

        private void _processRPCs(NetHeartbeat heartbeat, float heartbeatDelta)
        {
            List<RPCData.Handle> rpcData = heartbeat.GetRPCsForDelta(heartbeatDelta);

            for (int i = 0; i < rpcData.Count; ++i)
            {
                RPCData rd = rpcData[i].Data;

                try
                {
                    // The second check uses Unity's object test, so entities whose GameObject was
                    // already destroyed are skipped.
                    if (m_entities.ContainsKey(rd.RecipientId) && m_entities[rd.RecipientId])
                    {
                        m_entities[rd.RecipientId].HandleRPCEvent(rd.EventId, new GameNetReader(rd.Data));
                    }
                }
                catch(Exception e)
                {
                    RALRENORLog.Error("RPC Caused Exception: logging but carrying on. NetId = " + rd.RecipientId);
                    RALRENORLog.Error(e.ToString());
                }

                // Handles are freed even when the handler threw.
                RPCData.Free(rpcData[i]);
            }
        }

        private void _processEntityCreates(NetHeartbeat heartbeat, float heartbeatDelta)
        {
            List<EntityCreateData.Handle> entityCreateData = heartbeat.GetEntityCreateEventsForDelta(heartbeatDelta);

            for (int i = 0; i < entityCreateData.Count; ++i)
            {
                EntityCreateData ecd = entityCreateData[i].Data;

                try {
                    // Ids that already exist are ignored, so a create that arrives both in a join
                    // snapshot and in a heartbeat builds only one entity.
                    if (!m_entities.ContainsKey(ecd.EntityId))
                    {
                        _log("Processing create: " + ecd.EntityId + " for heartbeat:" + heartbeat.HeartbeatNumber);

                        m_entitiesInitData[ecd.EntityId] = ecd.InitData;
                        _createNetEntity(ecd.PrefabIndex, new GameNetReader(ecd.Data), ecd.EntityId, ecd.AnimHash, ecd.AnimTime);
                    }
                }
                catch(Exception e)
                {
                    RALRENORLog.Error("Entity Create Caused Exception: logging but carrying on. NetId = " + ecd.EntityId);
                    RALRENORLog.Error(e.ToString());
                }

                EntityCreateData.Free(entityCreateData[i]);
            }
        }

        private void _processEntityDestroys(NetHeartbeat heartbeat, float heartbeatDelta)
        {
            List<EntityDestroyData.Handle> entityDestroyData = heartbeat.GetEntityDestroyEventsForDelta(heartbeatDelta);

            for (int i = 0; i < entityDestroyData.Count; ++i)
            {
                EntityDestroyData ecd = entityDestroyData[i].Data;

                try
                {
                    _log("Processing destroy: " + ecd.EntityId + " for heartbeat:" + heartbeat.HeartbeatNumber + ", mgr has " + m_entities.Count + " entities");

                    if (m_entities.ContainsKey(ecd.EntityId))
                    {
                        // This is true when the stored reference is non-null but Unity already
                        // destroyed the object. The entry is then only removed from the map.
                        bool wasDestroyed = (object)m_entities[ecd.EntityId] != null && m_entities[ecd.EntityId] == null;
                        NetEntity entToDestroy = m_entities[ecd.EntityId];
                        m_entities.Remove(ecd.EntityId);
                        if (!wasDestroyed)
                        {
                            entToDestroy.DestroyOrReturnToPool();
                        }
                    }
                    else
                    {
                        RALRENORLog.Error("_processEntityDestroys has encountered an entity that doesn't exist: " + ecd.EntityId + ". Behaviour after this is undefined and likely very bad.");
                    }
                }
                catch(Exception e)
                {
                    RALRENORLog.Error("Entity Destroy Caused Exception: logging but carrying on. NetId = " + ecd.EntityId);
                    RALRENORLog.Error(e.ToString());
                }

                EntityDestroyData.Free(entityDestroyData[i]);
            }
        }

        private void _writeEntityInitData(SeekableNetWriter writer,
                                          NetIdType netId,
                                          int prefabIndex,
                                          byte[] entityInitData,
                                          bool spectatorEntCreate = false,      // omit state data unless these flags are set (new).
                                          int animHash = -1,
                                          float animTime = 0.0f)
        {
            // Layout: size byte, varint net id, varint prefab index, timing byte, spectator flag,
            // then an optional int32 anim hash and float time, then the init bytes. With 1-byte
            // varints the header is 5 bytes, or 13 with the spectator fields, and the whole record
            // must fit in 255.
            int bytesIndex              = _writeFixedObjectSize(writer, 0);
            _writeNetId                  (writer, netId);
            _writeVarInt                 (writer, prefabIndex, m_dataStats.RecordPrefabIndex);
            _writeHeartbeatDelta         (writer);

            // write normal initial state only for normal entity creates (for things that are created 
            // or enabled after the entity is created, the entity must handle their state internally).
            byte isSpectatorByte        = (byte)((spectatorEntCreate) ? 1 : 0);
            writer.Write(isSpectatorByte);
            // For spectators, write out the current state and time, since the entity has already
            // existed before (and the init may have changed depending on the animation).
            if (spectatorEntCreate)
            {
                writer.WriteInt32(animHash);
                writer.Write(animTime);
            }

            writer.Append(entityInitData);

            int bytes = writer.Position - bytesIndex;
            writer.Seek(bytesIndex, SeekOrigin.Begin);
            _writeFixedObjectSize(writer, bytes);
            writer.Seek( 0, SeekOrigin.End);
        }

        private void _logHeartbeat(NetHeartbeat heartbeat)
        {
            if (VerboseLogging)
                _log("NetManager full state for heartbeat " + heartbeat.HeartbeatNumber + " creates " + heartbeat.TotalEntityCreateEvents + " rpcs " + heartbeat.TotalRPCs + ".");
        }

        /// <summary>
        /// Calls are compiled out unless RALRENOR_ENABLE_LOGGING is defined.
        /// </summary>
        [System.Diagnostics.Conditional("RALRENOR_ENABLE_LOGGING")]
        private void _log(string log)
        {
            if (!EnableLogging)
            {
                return;
            }
        }

        public void SendWebRequest(Func<UnityWebRequest> requestFactory, Action<UnityWebRequest> requestInitializer, Action<UnityWebRequest> successCallback, Action<UnityWebRequest> failCallback)
        {
            StartCoroutine(_sendWebRequestCoroutine(requestFactory, requestInitializer, successCallback, failCallback));
        }

        private IEnumerator _sendWebRequestCoroutine(Func<UnityWebRequest> requestFactory, Action<UnityWebRequest> requestInitializer, Action<UnityWebRequest> successCallback, Action<UnityWebRequest> failCallback)
        {
            // The request is disposed after the callback returns, so callbacks must not keep it.
            using (UnityWebRequest request = requestFactory())
            {
                if (requestInitializer != null)
                    requestInitializer(request);

                yield return request.SendWebRequest();

                // Network and HTTP errors both go to failCallback. Either callback may be null.
                var handler = request.isNetworkError || request.isHttpError ? failCallback : successCallback;

                if (handler != null)
                {
                    handler(request);
                }
            }
        }

        //For writing to the outgoing network stream
        private int _writeFixedObjectSize(NetWriter netWriter, int objSize)
        {
            // Sizes are a single byte, so any record over 255 bytes throws.
            if (objSize < 0 || objSize > 255)
            {
                throw new ArgumentOutOfRangeException("objSize", objSize, "Out of range");
            }

            // The returned offset lets callers seek back and patch the real size.
            int curIndex = netWriter.Position;
            netWriter.Write((FixedObjectSizeType)objSize);
            return curIndex;
        }

        private static int _readFixedObjectSize(InPlaceBinaryReader netReader)
        {
            return netReader.ReadByte();
        }
        //For writing to the outgoing network stream
        private int _writeFixedObjectCount(NetWriter netWriter, int objCount)
        {
            // Counts are a single byte, so 255 is the maximum.
            if (objCount < 0 || objCount > 255)
            {
                throw new ArgumentOutOfRangeException("objCount", objCount, "Out of range");
            }

            int curIndex = netWriter.Position;
            netWriter.Write((FixedObjectSizeType)objCount);
            return curIndex;
        }

        private static int _readFixedObjectCount(InPlaceBinaryReader netReader)
        {
            return netReader.ReadByte();
        }

        private void _writeNetId(NetWriter netWriter, int netId)
        {
            _writeVarInt(netWriter, netId, null);
        }

        private void _writeHeartbeatDelta(NetWriter netWriter)
        {
            // Quantize 0-1 for written time since last heartbeat to be 0..255, the timing byte, sent with each rpc and create
            HeartbeatDeltaType timeByte = (HeartbeatDeltaType)( CurrHeartbeatDelta * 255);

            netWriter.Write(timeByte);
        }

        private static int _readNetId(InPlaceBinaryReader netReader)
        {
            return _readVarInt(netReader);
        }

        private void _writeVarInt(NetWriter netWriter, int value, Action<int, int> updateStatFunction)
        {
            netWriter.WriteVarInt(value);
        }

        private static int _readVarInt(InPlaceBinaryReader netReader)
        {
            return netReader.ReadVarInt();
        }

        /// <summary>
        /// Calls are compiled out unless OPTNET_STATS is defined.
        /// </summary>
        [System.Diagnostics.Conditional("OPTNET_STATS")]
        private void _updateStat<T>(Action<T, int> f, T v, int naiveBytes, int networkBytes)
        {
            f(v, networkBytes);
            m_dataStats.RecordNetCompression(naiveBytes, networkBytes);
        }

        public int AssignNetIdForClient(int numIds)
        {
            // This returns the first id of a block of numIds with bit 29 set. The first call with
            // 4 yields ids 0x20000000 to 0x20000003.
            int netId = (1 << 29)|m_nextClientId;
            m_nextClientId += numIds;
            return netId;
        }
        public int AssignNetIdForServer(int numIds)
        {
            // Server ids start at 0 and have neither bit 29 nor bit 30 set. The block is numIds
            // long.
            int netId = m_nextId;
            m_nextId += numIds;
            return netId;
        }
        /// <summary>
        /// One side of the RPC double buffer: the encoded RPC records and how many there are.
        /// </summary>
        private class PendingRPCList
        {
            public SeekableNetWriter m_rpcData;
            public int m_numRPCs;

            public PendingRPCList()
            {
                m_rpcData = new SeekableNetWriter(1024 * 128);
                m_numRPCs = 0;
            }
        }
    }
}
