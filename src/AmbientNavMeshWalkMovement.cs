/*
 * Moves an entity over a Unity NavMesh through a NavMeshAgent. Start builds a query filter from
 * the agent type and area names, then places the entity at a random valid nav mesh point.
 * SetWayPoint hands destinations to the agent. Update copies the agent-driven position into the
 * unwobbled position before the base arrival check. The movement step is empty, so the agent alone
 * moves and turns the entity. Random points come from the bounds collider, or else from the
 * assigned mesh's bounds, and are snapped to the nav mesh with limited retries.
 */
using System;
using RALRENOR;
using UnityEngine;
using UnityEngine.AI;

public class AmbientNavMeshWalkMovement : AmbientMovement
{
    [Sirenix.OdinInspector.Required]
    public MeshFilter NavMesh;
    /// <summary>
    /// Names resolved to a nav agent type ID and an area mask through the global hash provider.
    /// </summary>
    public string AgentName = "ChickenAgent";
    public string NavAreaName = "NoMansLand";
    public float NavMeshSampleRadius = 1.0f;
    /// <summary>
    /// Caps nav mesh samples per GetValidPos call; the first sample always runs, even if this is 0.
    /// </summary>
    public int MaxNavMeshAttempts = 5;
    [Sirenix.OdinInspector.Required]
    public NavMeshAgent Agent;


    /// <summary>
    /// When set, random points come from this collider's world bounds instead of the nav mesh
    /// bounds.
    /// </summary>
    public BoxCollider BoundsCollider;
    private NavMeshQueryFilter m_filterChicken;
    Vector3 DebugSamplePos;
    public void Start()
    {
        // The filter must exist before GetRandomPos, because GetValidPos samples with it.
        _initNavMeshStuff();
        transform.position = this.GetRandomPos();
    }

    public override void Update()
    {
        // The agent moves the transform, so this syncs the unwobbled position the base arrival
        // check reads.
        m_positionWithoutWobble = transform.position;
        base.Update();
    }

    #region SetUp
    protected void _initNavMeshStuff()
    {
        m_filterChicken = _createFilter(GlobalProviders.GetHashProvider().GetNavAgentID(AgentName), GlobalProviders.GetHashProvider().GetNavAreaMask(NavAreaName));
    }
    #endregion

    #region Point
    public override void SetWayPoint(Vector3 waypoint)
    {
        // Does not set the base mode, since the agent does the steering; this also restarts an
        // agent stopped on arrival or by a blast.
        m_endPoint = waypoint;
        Agent.isStopped = false;
        Agent.SetDestination(m_endPoint);
    }

    protected virtual void _updatePath()
    {
        // Uses full 3D distance to the transform. On arrival, it clears and stops the agent before
        // calling the handler, so a handler that sets a new waypoint restarts it.
        if (Vector3.Distance(m_endPoint, transform.position) < DistanceToInterceptPoint && m_pointReachedHandler != null)
        {
            // Clear the path
            Agent.ResetPath();
            Agent.isStopped = true;
            // Call out to pointReached handler
            m_pointReachedHandler();
        }
    }

    public Vector3 GetRandomPos()
    {
        var randPoint = _generateRandomPosInBounds();
        DebugSamplePos = randPoint;
        return GetValidPos(randPoint);
    }

    private Vector3 _generateRandomPosInBounds()
    {
        float randX;
        float randZ;
        float randY;

        if (BoundsCollider == null)
        {
            // Mesh bounds are in the mesh's local space, so X and Z are drawn there at the top Y,
            // then transformed to world space.
            Vector3 worldPoint = NavMesh.transform.TransformPoint(new Vector3(
                UnityEngine.Random.Range(NavMesh.mesh.bounds.min.x, NavMesh.mesh.bounds.max.x),
                NavMesh.mesh.bounds.max.y,
                UnityEngine.Random.Range(NavMesh.mesh.bounds.min.z, NavMesh.mesh.bounds.max.z)));
            randX = worldPoint.x;
            randZ = worldPoint.z;
            randY = worldPoint.y;
        }
        else
        {
            // Collider bounds are already in world space; the top Y is used, so sampling starts
            // from above.
            randX = UnityEngine.Random.Range(BoundsCollider.bounds.min.x, BoundsCollider.bounds.max.x);
            randZ = UnityEngine.Random.Range(BoundsCollider.bounds.min.z, BoundsCollider.bounds.max.z);
            randY = BoundsCollider.bounds.max.y;
        }

        Vector3 randPoint = new Vector3(randX, randY, randZ);
        DebugSamplePos = randPoint;
        return randPoint;
    }

    public void OnDrawGizmos()
    {
    }

    protected NavMeshQueryFilter _createFilter(int agentId, int areaMask)
    {
        NavMeshQueryFilter filter = new NavMeshQueryFilter();
        filter.agentTypeID = agentId;
        filter.areaMask = areaMask;

        return filter;
    }

    /// <summary>
    /// Samples within NavMeshSampleRadius of pos. After each miss, it tries a fresh random point in
    /// the bounds. Example with 5 attempts: the given point plus up to four new ones. If all miss,
    /// the current position is returned, so the entity stays put.
    /// </summary>
    public virtual Vector3 GetValidPos(Vector3 pos)
    {
        NavMeshHit hit;
        int attempt = 0;

        bool found = false;
        do
        {
            found = UnityEngine.AI.NavMesh.SamplePosition(pos, out hit,
                                             NavMeshSampleRadius, m_filterChicken);

            ++attempt;
            if (!found)
            {
                pos = this._generateRandomPosInBounds();
            }
        } while (!found && attempt < MaxNavMeshAttempts);

        if (found)
        {
            return new Vector3(hit.position.x, hit.position.y, hit.position.z);
        }
        else
        {
            return transform.position;
        }
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Left empty, so the base rotation doesn't fight the agent's own steering.
    /// </summary>
    protected override void _updateMoveToTarget(float distToTravel)
    {
    }
    #endregion

    #region Debug
    void OnDrawGizmosSelected()
    {
        // Only in play mode, since the filter, sample point and agent path exist only then.
        if (DrawDebug && Application.isPlaying)
        {
            if (BoundsCollider == null)
            {
                DebugExtension.DrawBounds(NavMesh.mesh.bounds);
                DebugExtension.DrawPoint(NavMesh.mesh.bounds.min + NavMesh.transform.position, 1.0f);
                DebugExtension.DrawPoint(NavMesh.mesh.bounds.max + NavMesh.transform.position, 1.0f);
            }
            else
            {
                DebugExtension.DrawBounds(BoundsCollider.bounds);
                DebugExtension.DrawPoint(BoundsCollider.bounds.min + BoundsCollider.transform.position, 1.0f);
                DebugExtension.DrawPoint(BoundsCollider.bounds.max + BoundsCollider.transform.position, 1.0f);
            }

            DebugExtension.DrawPoint(DebugSamplePos, Color.yellow, Agent.radius);

            // Draws each path segment with a sphere at every corner, including the last.
            if (Agent.path.corners.Length > 1)
            {
                Gizmos.color = Color.blue;
                for (int i = 0; i < Agent.path.corners.Length - 1; i++)
                {
                    Gizmos.DrawLine(Agent.path.corners[i], Agent.path.corners[i + 1]);
                    Gizmos.DrawSphere(Agent.path.corners[i], 1.0f);
                }
                Gizmos.DrawSphere(Agent.path.corners[Agent.path.corners.Length - 1], 1.0f);
            }
        }
    }
    #endregion
}
