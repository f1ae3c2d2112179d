// Stand-in for Unity.Collections and UnityEngine.Experimental.AI: the game imports these namespaces without using
// their native-memory or navmesh-query types, so only their plain enums are here.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }
}

namespace UnityEngine.Experimental.AI
{
    public enum NavMeshPolyTypes
    {
        Ground = 0,
        OffMeshConnection = 1,
    }
}
