/*
 * Wraps received network payloads in pooled objects. NetData records a heartbeat delta, a byte
 * size and a reader positioned at the payload start, and subclasses add their own header fields.
 * CreatePools builds three empty pools of 1024 entries, one per subclass, and each pool is filled
 * on its first allocation. A subclass's Alloc takes an instance through _alloc, re-initializes it
 * and wraps it in a handle; Free marks the slot free again. CreatePools must run before any Alloc,
 * because the pool lists are built only there.
 */
using RALRENOR.OptNet;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace RALRENOR.OptNet
{
  public class NetData
  {
    public float HeartbeatDelta
    {
        get;
        private set;
    }

    public int Size
    {
        get;
        private set;
    }

    public InPlaceBinaryReader Data
    {
        get;
        private set;
    }

    /// <summary>
    /// Lazily copies Size bytes from the reader, starting where it stood at init, and caches the
    /// copy until the next _init.
    /// </summary>
    public byte[] InitData
    {
        get
        {
            if (m_initData == null)
            {
                m_initData = Data.GetRegion(m_initialReaderPosition, (int)Size);
            }
            return m_initData;
        }
    }

    private int m_initialReaderPosition;
    private byte[] m_initData;

    protected NetData()
    {
    }

    protected NetData(float heartbeatDelta, int size, InPlaceBinaryReader data)
    {
        _init(heartbeatDelta, size, data);
    }

    protected void _init(float heartbeatDelta, int size, InPlaceBinaryReader data)
    {
        HeartbeatDelta = heartbeatDelta;
        Size = size;
        Data = data;
        // The reader's position at init marks the payload start, used by InitData and by the
        // consumed-byte count.
        if (Data != null) m_initialReaderPosition = data.Position;
        m_initData = null;
    }

    /// <summary>
    /// Size minus bytes already read: a 20-byte payload read 8 bytes in reports 12. Returns zero
    /// when there is no reader.
    /// </summary>
    public int GetRemainingBytes()
    {
      if (Data == null) return 0;
      return Size - GetConsumedBytes();
    }

    public int GetConsumedBytes()
    {
      if (Data == null) return 0;
      return Data.Position - m_initialReaderPosition;
    }

    public delegate NetData Creator();

    public struct Handle
    {
      public NetData Data;
      public int PoolEntryIdx;
      public int PoolId;
    }

    /// <summary>
    /// The capacity of every pool, not only the entity-create pool.
    /// </summary>
    private const int MAX_ENTITY_CREATE_DATAS = 1024;
    /// <summary>
    /// One pool per subclass: 0 for RPCData, 1 for EntityCreateData, 2 for EntityDestroyData.
    /// </summary>
    private const int MAX_NET_DATA_POOLS = 3;
    struct PoolEntry
    {
      public NetData Data;
      public bool InUse;
    }

    static List<PoolEntry[]> s_pools;
    static List<int> s_nextFrees;

    /// <summary>
    /// Searches round-robin from the pool's next-free index, wrapping at 1024, and throws once
    /// every slot has been checked. The handle records the pool and slot so _free can clear them.
    /// </summary>
    protected static Handle _alloc(int poolId)
    {
      if (s_nextFrees[poolId] == -1)
      {
        _initPool(poolId);
      }

      // If we've reached the end of the list, wrap around to the beginning and
      // the best-case assumption is that we've completed a "pass" through the pool.
      s_nextFrees[poolId] %= MAX_ENTITY_CREATE_DATAS;

      // If this entry's in use, search for the next available one.
      // This is a disgusting n^2 search, so we detect and warn about abuse of the system first.
      int nanny = 0;
      var pool = s_pools[poolId];
      while (pool[s_nextFrees[poolId]].InUse)
      {
        ++s_nextFrees[poolId];
        s_nextFrees[poolId] %= MAX_ENTITY_CREATE_DATAS;

        ++nanny;
        if (nanny == MAX_ENTITY_CREATE_DATAS)
        {
          throw new System.Exception("Ran out of EntityCreateData objects in pool.");
        }
      }

      var handle = new Handle();
      handle.Data = pool[s_nextFrees[poolId]].Data;
      handle.PoolEntryIdx = s_nextFrees[poolId];
      handle.PoolId = poolId;
      pool[s_nextFrees[poolId]].InUse = true;

      return handle;
    }

    static int _countFree(int poolId)
    {
      int free = 0;
      for (int i = 0; i < s_pools[poolId].Length; ++i)
      {
        if (!s_pools[poolId][i].InUse) ++free;
      }
      return free;
    }

    /// <summary>
    /// Clears the slot's in-use flag and makes it the next slot _alloc tries.
    /// </summary>
    protected static void _free(Handle data)
    {
      s_pools[data.PoolId][data.PoolEntryIdx].InUse = false;
      s_nextFrees[data.PoolId] = data.PoolEntryIdx;
    }

    static void _initPool(int poolId)
    {
      var pool = s_pools[poolId];
      // Do this everywhere so we can invalidate the contents for reuse
      for (int i = 0; i < MAX_ENTITY_CREATE_DATAS; ++i)
      {
        // The pool id chooses the subclass, so each pool holds only its own type.
        switch (poolId)
        {
          case 0:
            pool[i].Data = RPCData._createInstance();
            break;
          case 1:
            pool[i].Data = EntityCreateData._createInstance();
            break;
          case 2:
            pool[i].Data = EntityDestroyData._createInstance();
            break;
        }
        pool[i].InUse = false;
      }

      s_nextFrees[poolId] = 0;
    }

    public static void CreatePools()
    {
      s_pools = new List<PoolEntry[]>(MAX_NET_DATA_POOLS);
      s_nextFrees = new List<int>(MAX_NET_DATA_POOLS);
      for (int i = 0; i < MAX_NET_DATA_POOLS; ++i)
      {
        s_pools.Add(new PoolEntry[MAX_ENTITY_CREATE_DATAS]);
        // A next-free value of -1 tells _alloc to fill this pool on first use.
        s_nextFrees.Add(-1);
      }
    }

    protected static int _getNumUsedInPool(int poolId)
    {
      int numUsed = 0;
      var pool = s_pools[poolId];

      for (int j = 0; j < MAX_ENTITY_CREATE_DATAS; ++j)
      {
        if (pool[j].InUse)
        {
          ++numUsed;
        }
      }

      return numUsed;
    }
  }

    public class RPCData : NetData
    {
        public struct Handle
        {
            public RPCData Data;
            public NetData.Handle PoolHandle;
            public bool InUse;
        }

        public int RecipientId
        {
            get;
            private set;
        }

        public byte EventId
        {
            get;
            private set;
        }

        public RPCData()
        {}

        /// <summary>
        /// Sets the shared fields through the base _init, then the RPC's recipient and event id.
        /// </summary>
        protected void _init(float heartbeatDelta, int recipient, byte eventId, InPlaceBinaryReader data, int size)
        {
            _init(heartbeatDelta, size, data);
            RecipientId = recipient;
            EventId = eventId;
        }

        /// <summary>
        /// Takes a pooled RPCData from pool 0 and initializes it; the handle must later be passed
        /// to Free to release the slot.
        /// </summary>
        public static Handle Alloc(float heartbeatDelta, int recipient, byte eventId, InPlaceBinaryReader data, int size)
        {
            Handle handle = new Handle();
            handle.PoolHandle = _alloc(_getPoolId());
            handle.Data = (RPCData)handle.PoolHandle.Data;
            handle.Data._init(heartbeatDelta, recipient, eventId, data, size);
            handle.InUse = true;
            return handle;
        }

        public static void Free(Handle handle)
        {
            // A handle already marked free is ignored.
            if (!handle.InUse) return;

            // The reader goes back to the reader pool only if it came from
            // InPlaceBinaryReader.Alloc.
            if (handle.Data.Data != null && handle.Data.Data.BeingUsedInPool)
            {
                InPlaceBinaryReader.Free(handle.Data.Data);
            }

            handle.InUse = false;
            _free(handle.PoolHandle);
        }

        public static int GetNumUsedInPool()
        {
            return _getNumUsedInPool(_getPoolId());
        }

        public static NetData _createInstance()
        {
            return new RPCData();
        }

        static int _getPoolId()
        {
            return 0;
        }
    }

    public class EntityCreateData : NetData
    {
        public struct Handle
        {
            public EntityCreateData Data;
            public NetData.Handle PoolHandle;
            public bool InUse;
        }

        public int EntityId
        {
            get;
            private set;
        }

        public int PrefabIndex
        {
            get;
            private set;
        }

        public int AnimHash
        {
            get;
            private set;
        }

        public float AnimTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Private, so instances come only through _createInstance, which fills pool 1.
        /// </summary>
        private EntityCreateData()
        {}

        protected void _init(float heartbeatDelta, int entityId, int prefabIndex, InPlaceBinaryReader data, int size, int animHash, float animTime)
        {
            _init(heartbeatDelta, size, data);
            AnimHash = animHash;
            EntityId = entityId;
            PrefabIndex = prefabIndex;
            AnimTime = animTime;
        }

        public static Handle Alloc(float heartbeatDelta, int entityId, int prefabIndex, InPlaceBinaryReader data, int size, int animHash, float animTime)
        {
            Handle handle = new Handle();
            handle.PoolHandle = _alloc(_getPoolId());
            handle.Data = (EntityCreateData)handle.PoolHandle.Data;
            handle.Data._init(heartbeatDelta, entityId, prefabIndex, data, size, animHash, animTime);
            handle.InUse = true;
            return handle;
        }

        /// <summary>
        /// Releases the pool slot only; the reader is not returned to the reader pool here.
        /// </summary>
        public static void Free(Handle handle)
        {
            if (!handle.InUse) return;
            handle.InUse = false;
            _free(handle.PoolHandle);
        }

        public static NetData _createInstance()
        {
            return new EntityCreateData();
        }

        static int _getPoolId()
        {
            return 1;
        }
    }
}
