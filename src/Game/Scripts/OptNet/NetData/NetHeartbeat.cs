/*
 * Holds one received heartbeat: its number, its state bytes, and three byte blocks of
 * entity-create, RPC and entity-destroy events. Init stores the blocks, frees events left over
 * from a previous use, and parses each block into a fixed-capacity queue of pooled handles;
 * InitWithoutParsing only stores them. Callers then pull the events due by a delta between 0 and
 * 1, and the matching Get method dequeues them into a static list shared by every NetHeartbeat.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace RALRENOR.OptNet {
    
public class NetHeartbeat {

    /// <summary>
    /// These lists are returned directly and shared by all instances, so the next call to the same
    /// Get method on any heartbeat clears a list the caller may still hold.
    /// </summary>
    private static List<RPCData.Handle> s_reusableRPCDataList 
        = new List<RPCData.Handle>(1024);
    
    private static List<EntityDestroyData.Handle> s_reusableDestroyDataList 
        = new List<EntityDestroyData.Handle>(1024);
    
    private static List<EntityCreateData.Handle> s_reusableCreateDataList 
        = new List<EntityCreateData.Handle>(1024);

    public bool InUse { get; set; }

    public int HeartbeatNumber { get; private set; }

    public InPlaceBinaryReader StateData { get; private set; }

    public List<EntityCreateData.Handle> GetEntityCreateEventsForDelta(float delta) {
        s_reusableCreateDataList.Clear();
        var ret = s_reusableCreateDataList;
        
        // Stops at the first event whose delta is still ahead, so events are expected in
        // nondecreasing delta order. Example: deltas 0.2, 0.5 and 0.9 with delta 0.5 return the
        // first two and leave 0.9 queued.
        while (m_entityCreatesQueue.Count > 0 && delta >= m_entityCreatesQueue.Peek().Data.HeartbeatDelta) {
            ret.Add(m_entityCreatesQueue.Dequeue());
        }
        return ret;
    }
    
    public List<RPCData.Handle> GetRPCsForDelta(float delta) {
        s_reusableRPCDataList.Clear();
        var ret = s_reusableRPCDataList;

        while (m_rpcQueue.Count > 0 && delta >= m_rpcQueue.Peek().Data.HeartbeatDelta) {
            ret.Add(m_rpcQueue.Dequeue());
        }
        return ret;
    }

    public List<EntityDestroyData.Handle> GetEntityDestroyEventsForDelta(float delta) {
        s_reusableDestroyDataList.Clear();
        var ret = s_reusableDestroyDataList;

        while (m_entityDestroysQueue.Count > 0 && delta >= m_entityDestroysQueue.Peek().Data.HeartbeatDelta) {
            ret.Add(m_entityDestroysQueue.Dequeue());
        }
        return ret;
    }

    public int TotalEntityCreateEvents { get; private set; } = 0;
    public byte[] AllEntityCreateEventsData { get; set; }

    public int TotalRPCs { get; private set; } = 0;
    public byte[] AllRPCData { get; private set; }

    public int TotalEntityDestroyEvents { get; private set; } = 0;
    public byte[] AllEntityDestroyEventsData { get; set; }

    /// <summary>
    /// Parsing stops once a queue holds 512 events, and later events in that block are not queued.
    /// </summary>
    private const int QUEUE_CAPACITY = 512;

    private FixedQueue<EntityCreateData.Handle> m_entityCreatesQueue = new FixedQueue<EntityCreateData.Handle>(QUEUE_CAPACITY);
    private FixedQueue<RPCData.Handle> m_rpcQueue = new FixedQueue<RPCData.Handle>(QUEUE_CAPACITY);
    private FixedQueue<EntityDestroyData.Handle> m_entityDestroysQueue = new FixedQueue<EntityDestroyData.Handle>(QUEUE_CAPACITY);

    /// <summary>
    /// Scratch reader shared by the three parse methods; each one re-inits it on its own block, so
    /// they must run one after another.
    /// </summary>
    private InPlaceBinaryReader m_binaryReader = new InPlaceBinaryReader();

    // IMPORTANT: we don't initialize the state data with this empty state in the constructor
    // because we reuse these objects (so they would overwrite the state data that the heartbeat came with)
    private static byte[] EMPTY_STATE = new byte[0];
    
    public NetHeartbeat() {
        StateData = new InPlaceBinaryReader();
    }

    public NetHeartbeat(int heartbeatNumber, int numEntityCreates, byte[] entityCreateEventsData, 
        int numRPCs, byte[] rpcData,
        int numEntityDestroys, byte[] entityDestroyEventsData, 
        byte[] stateData) {
        
        // StateData must exist before Init runs, because Init calls StateData.Init on it.
        StateData = new InPlaceBinaryReader(stateData);
        Init(heartbeatNumber, numEntityCreates, entityCreateEventsData, 
            numRPCs, rpcData, 
            numEntityDestroys, entityDestroyEventsData,
            stateData);        
    }

    public void Init(int heartbeatNumber, int numEntityCreates, byte[] entityCreateEventsData, 
                        int numRPCs, byte[] rpcData,
                        int numEntityDestroys, byte[] entityDestroyEventsData, 
                        byte[] stateData) {
                        
        HeartbeatNumber = heartbeatNumber;

        TotalEntityCreateEvents = numEntityCreates;
        AllEntityCreateEventsData = entityCreateEventsData;

        TotalRPCs = numRPCs;
        AllRPCData = rpcData;

        TotalEntityDestroyEvents = numEntityDestroys;
        AllEntityDestroyEventsData = entityDestroyEventsData;

        // The state reader is re-initialised in place rather than replaced, so it stays the same
        // object across reuse.
        StateData.Init(stateData);
        
        // Free anything we have lying around from previous uses
        FreeNetDataObjects();

        _parseEntityCreates(numEntityCreates, entityCreateEventsData);
        _parseRPCData(numRPCs, rpcData);
        _parseEntityDestroys(numEntityDestroys, entityDestroyEventsData);
    }

    /// <summary>
    /// Leaves the queues untouched: events from an earlier Init stay queued, and the new blocks are
    /// not parsed.
    /// </summary>
    public void InitWithoutParsing(int heartbeatNumber, int numEntityCreates, byte[] entityCreateEventsData, 
                        int numRPCs, byte[] rpcData,
                        int numEntityDestroys, byte[] entityDestroyEventsData, 
                        byte[] stateData) {
                        
        HeartbeatNumber = heartbeatNumber;

        TotalEntityCreateEvents = numEntityCreates;
        AllEntityCreateEventsData = entityCreateEventsData;

        TotalRPCs = numRPCs;
        AllRPCData = rpcData;

        TotalEntityDestroyEvents = numEntityDestroys;
        AllEntityDestroyEventsData = entityDestroyEventsData;

        StateData.Init(stateData);
    }

    /// <summary>
    /// Returns each still-queued handle to its pool; events already dequeued through the Get
    /// methods are not freed here.
    /// </summary>
    public void FreeNetDataObjects() {
        while (m_entityCreatesQueue.Count > 0) {
            EntityCreateData.Free(m_entityCreatesQueue.Dequeue());
        }

        while (m_entityDestroysQueue.Count > 0) {
            EntityDestroyData.Free(m_entityDestroysQueue.Dequeue());
        }

        while (m_rpcQueue.Count > 0) {
            RPCData.Free(m_rpcQueue.Dequeue());
        }
    }
    
    /// <summary>
    /// False when the state reader has no unread bytes, for example after Init with an empty array.
    /// </summary>
    public bool HasStateData() {
        return StateData != null && StateData.Remaining > 0; 
    }

    /// <summary>
    /// Record layout: a size byte counting the whole record, entity id and prefab index as varints,
    /// a delta byte, and a flag byte. A flag of 1 adds an int32 data size and a float timer. The
    /// payload follows. Because the size is one byte, a record is at most 255 bytes.
    /// </summary>
    private void _parseEntityCreates(int numCreates, byte[] data) {
        if(numCreates > 0 && data != null) {
            var reader = m_binaryReader;
            reader.Init(data, 0);

            for(int i=0; i<numCreates && m_entityCreatesQueue.Count < QUEUE_CAPACITY; ++i) {
                int startPos = reader.Position;
                // Ends the loop when the previous record's size reached or passed the end of the
                // array.
                if(startPos < 0 || startPos >= data.Length) {
                    break;
                }

                int dataSize = reader.ReadByte();

                int entityId = reader.ReadVarInt();
                int prefabIdx = reader.ReadVarInt();
                float heartbeatDelta = _readHeartbeatDelta(reader);

                bool hasEntityData = reader.ReadByte() == 1;
                int entityDataSize = -1;
                float destructionTimer = 0.0f;
                if(hasEntityData) {
                    entityDataSize = reader.ReadInt32();
                    destructionTimer = reader.ReadFloat();
                }

                // Stops if the header took more bytes than the record's size allows, or if the
                // record would run past the array.
                if(reader.Position - startPos > dataSize || startPos + dataSize > data.Length) {
                    break;
                }

                // The payload begins after the header, and its length is the size minus the header
                // bytes. Example: size 20 with one-byte varints and flag 0 gives a 5-byte header
                // and 15 payload bytes.
                var createData = EntityCreateData.Alloc(heartbeatDelta, 
                                                        entityId,
                                                        prefabIdx,
                                                        new InPlaceBinaryReader(data, reader.Position),
                                                        dataSize - (reader.Position - startPos),
                                                        entityDataSize, destructionTimer);
                m_entityCreatesQueue.Enqueue(createData);

                // skip the reader to the next create
                reader.Position = startPos + dataSize;
            }
        }
    }

    /// <summary>
    /// RPC records use the same size prefix, followed by an entity id varint, an event id byte and
    /// a delta byte before the payload.
    /// </summary>
    private void _parseRPCData(int numRPCs, byte[] data) {
        if(numRPCs > 0 && data != null) {
            var reader = m_binaryReader;
            reader.Init(data, 0);

            for(int i=0; i<numRPCs && m_rpcQueue.Count < QUEUE_CAPACITY; ++i) {
                int startPos = reader.Position;
                if(startPos < 0 || startPos >= data.Length) {
                    break;
                }

                int dataSize = reader.ReadByte();

                int entityId = reader.ReadVarInt();
                byte eventId = reader.ReadByte();
                float heartbeatDelta = _readHeartbeatDelta(reader);

                if(reader.Position - startPos > dataSize || startPos + dataSize > data.Length) {
                    break;
                }

                // Example: size 10 with a one-byte entity id gives a 4-byte header and leaves 6
                // payload bytes.
                var rpcData = RPCData.Alloc(heartbeatDelta, 
                                            entityId,
                                            eventId,
                                            InPlaceBinaryReader.Alloc(data, reader.Position),
                                            dataSize - (reader.Position - startPos));

                m_rpcQueue.Enqueue(rpcData);

                // skip the reader to the next RPC
                reader.Position = startPos + dataSize;
            }
        }
    }

    /// <summary>
    /// Destroy records have no size prefix. Each is just an entity id varint and a delta byte,
    /// packed back to back, and the size stored is the number of bytes actually read.
    /// </summary>
    private void _parseEntityDestroys(int numDestroys, byte[] data) {
        if(numDestroys > 0 && data != null) {
            var reader = m_binaryReader;
            reader.Init(data, 0);

            for(int i=0; i<numDestroys && m_entityDestroysQueue.Count < QUEUE_CAPACITY; ++i) {
                int startPos = reader.Position;
                if(startPos < 0 || startPos >= data.Length) {
                    break;
                }

                int entityId = reader.ReadVarInt();
                float heartbeatDelta = _readHeartbeatDelta(reader);

                // Stops if reading the record went past the end of the array.
                if(reader.Position > data.Length) {
                    break;
                }

                int dataSize = reader.Position - startPos;
                
                var createData = EntityDestroyData.Alloc(heartbeatDelta,
                                                            entityId,
                                                            dataSize);

                m_entityDestroysQueue.Enqueue(createData);
            }
        }
    }
    
    /// <summary>
    /// Maps the byte onto 0..1 in steps of 1/255: 0 gives 0.0, 128 about 0.502, and 255 gives 1.0.
    /// </summary>
    private float _readHeartbeatDelta(InPlaceBinaryReader reader) {
        return ((float)reader.ReadByte()/255.0f);
    }
    
    [Conditional("RALRENOR_ENABLE_LOGGING")]
    private void _log(string log) {
    }
}

} // namespace RALRENOR.OptNet
