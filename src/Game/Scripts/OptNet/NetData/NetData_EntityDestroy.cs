/*
 * Keeps a pooled record of one entity's destruction. Alloc takes an instance from a NetData pool,
 * sets its heartbeat delta, entity id and size, and returns a Handle marked InUse. Free hands the
 * pool handle back.
 */
namespace RALRENOR.OptNet {
public class EntityDestroyData : NetData {
    public int EntityId { get; private set; }
    
    public struct Handle {
        public EntityDestroyData Data;
        public NetData.Handle PoolHandle;
        public bool InUse;
    }

    private EntityDestroyData() : base() {
    }
    
    protected void _init(float heartbeatDelta, int entityId, int size) {
        _init(heartbeatDelta, size, null);
        EntityId = entityId;
    }

    public static EntityDestroyData.Handle Alloc(float heartbeatDelta, int entityId, int size) {
        EntityDestroyData.Handle handle = new EntityDestroyData.Handle();
        // The pooled object is cast to EntityDestroyData, so an object of another type in this
        // pool would throw InvalidCastException.
        handle.PoolHandle = NetData._alloc(_getPoolId());
	    var data = ((EntityDestroyData)handle.PoolHandle.Data);
        data._init(heartbeatDelta, entityId, size);
        handle.Data = data;
        handle.InUse = true;
        return handle;
    }

    public static void Free(EntityDestroyData.Handle handle) {
        // A handle whose InUse is false is left alone.
        if(!handle.InUse) 
        {
            return;
        }
        
        handle.InUse = false;
        NetData._free(handle.PoolHandle);
    }

    public static NetData _createInstance() {
        return new EntityDestroyData();
    }
    
    private static int _getPoolId() {
        return 2;
    }


}

} // namespace RALRENOR.OptNet
