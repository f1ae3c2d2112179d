using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace RALRENOR.OptNet {

/// <summary>
/// Base for networked objects. Derived classes override the protected _on* hooks, and this class
/// routes serialization, creation and RPCs to them.
/// </summary>
public class NetEntity : MonoBehaviour {
    [Title("NetEntity")]
    [LabelText("Net ID (don't change this)")]
    [ReadOnly] public int NetId = -1;

    public int PrefabIndex { get; private set; }
    
    private bool m_rpcBegun = false;
    protected NetSyncData m_syncData = null;
    private ObjectPool m_ownerPool = null;

    protected NetEntity() {
    }
    
    public virtual void OnReset(bool reincarnated) {
        m_syncData = null;
    }
    
    public bool IsFromPool() {
        return m_ownerPool != null;
    }
    
    public void SetOwnerPool(ObjectPool pool) {
        m_ownerPool = pool;
    }
    
    public virtual void OnReturnToPool() {
        _cleanup();
    }

    private void _cleanup() {
        // Pre-instantiated warm-up objects never registered with NetManager, so there is nothing
        // to remove or warn about.
        if(PreInstantiate.IsPreInstantiating) {
            return;
        }
        
        if(NetManager.Instance.VerboseLogging) {
            Debug.Log("#OptNet# DESTROYED NET ENTITY " + NetId);
        }
        

        // Only the master removes entities from the registry. If a non-master destroys an entity
        // that is still registered while it is connected, its view has diverged from the master's.
        if(PhotonNetwork.isMasterClient) {
            NetManager.Instance.RemoveEntity(this);
        }
        else {
            if(PhotonNetwork.connectionState == ConnectionState.Connected
                && NetManager.Instance.GetEntityWithNetId(NetId) != null) {
                Debug.LogWarningFormat("Non-master client just destroyed a NetEntity ({0}) of its own volition, thereby desynching itself from the master client.", GetType().Name);
            }
        }
    }

    /// <summary>
    /// Sync data is freed before the shared cleanup. OnReset only drops the reference without
    /// freeing it.
    /// </summary>
    public virtual void OnDestroy() {
        if(m_syncData != null) {
            NetSyncData.Free(m_syncData);
        }
        _cleanup();
    }

    public bool NetSerialize(GameNetWriter writer) {
        return _onNetSerialize(writer);
    }
    
    public bool NetDeserialize(GameNetReader reader) {
        return _onNetDeserialize(reader);
    }
    
    public virtual void SetPopcapTag(string popcapTag) {}

    /// <summary>
    /// NetId and PrefabIndex are set first so the hooks can use them. Finalize runs even when
    /// _onNetInstantiate returns false.
    /// </summary>
    public bool OnNetCreate(int netId, int prefabIdx, GameNetReader reader) {
        NetId = netId;
        PrefabIndex = prefabIdx;
        var r = _onNetInstantiate(reader);
        _onNetFinalizeInstantiation();
        return r;
    }

    // Returns whether the the OnReceiveRPC was handled (maybe indirectly)
    public bool HandleRPCEvent(byte eventId, GameNetReader data) {
        return _onRPCEvent(eventId, data);
    }

    public bool IsServer() {
        return PhotonNetwork.isMasterClient;
    }

    // Derived classes should call their base's method first, and then do their own stuff.
    // These functions need to jump through some hoops to produce the expected behavior in both 
    // offline or multiplayer, and so aren't straightforward base/derived class jobbies
    // Return "true" if the function actually did something 
    //   (serialize a state, or handle the event) 
    // Return "false" if it didn't do anything
    protected virtual bool _onNetSerialize(GameNetWriter writer) {
        return true;
    }

    protected virtual bool _onNetDeserialize(GameNetReader reader) {
        return true; 
    }

    protected virtual bool _onNetInstantiate(GameNetReader reader) {
        return true; 
    }

    protected virtual bool _onRPCEvent(byte eventId, GameNetReader data) {
        return false;
    }

    protected virtual void _onNetFinalizeInstantiation() 
    {}

    /// <summary>
    /// If _getRPCWriter already began this RPC with a payload, beginning again would restart it.
    /// Otherwise an empty RPC is begun here. The flag is cleared so the next send begins fresh.
    /// </summary>
    protected void _sendRPC(byte eventId) {
        if(!m_rpcBegun) {
            NetManager.Instance.BeginRPC(NetId, eventId);
        }
        NetManager.Instance.EndRPC(NetId, eventId);
        m_rpcBegun = false;
    }

    /// <summary>
    /// Marks the RPC as begun so the matching _sendRPC only ends it.
    /// </summary>
    protected GameNetWriter _getRPCWriter(byte eventId) {
        m_rpcBegun = true;
        return NetManager.Instance.BeginRPC(NetId, eventId);
    }
    
    public void DestroyOrReturnToPool() {
        // Unity's object check is false once the GameObject is destroyed. Pooled objects get
        // OnReturnToPool before going back to the pool. Unpooled ones are destroyed, which later
        // runs OnDestroy.
        if(gameObject)
        {
            if(m_ownerPool != null) {
                OnReturnToPool();
                m_ownerPool.Free(gameObject);
            } else {
                Destroy(gameObject);
            }
        }
        else
        {
            // so it seems like it doesn't make much sense for pooled objects to be destroyed without the OptNet knowing about it.
            // Destroying the objects *shoudl* do a proper OnReturnToPool, etc.
            if(m_ownerPool != null) {
                // but if something else does destroy them, throw up
                throw new System.Exception("Something destroyed an object that should've been returned to a pool: " + ((name != null) ? name : ""));
            }
        }
    } 
}

} // namespace RALRENOR.OptNet
