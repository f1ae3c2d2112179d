/*
 * Wraps a NavMeshAgent behind IPathfinder, and most members read or write agent properties
 * directly. Its own m_isEnabled flag gates MoveTo, Stop and Resume, and makes repeated Enable or
 * Disable calls do nothing. When the static flag is unset, Awake resolves named agent types and
 * area masks through the hash provider into static fields that other code reads.
 * DirtyCalculatePath builds a path using the agent's type and area mask without touching its
 * current path, and OverridePath can then apply such a path.
 */
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
	/// <summary>
    /// A Pathfinder that uses Unity's NavMesh system.
    /// </summary>
    public class UnityPathfinder : MonoBehaviour, IPathfinder
    {
        /// <summary>
        /// These statics hold 0 until Awake has cached them.
        /// </summary>
        [HideInInspector]
        public static int SMALL_AGENT_ID;
        [HideInInspector]
        public static int MEDIUAgent_ID;
        [HideInInspector]
		public static int MEDIUM_FORMATION_AGENT_ID;
        [HideInInspector]
		public static int LARGE_FORMATION_AGENT_ID;

        /// <summary>
        /// This is cached explicitly on our Units. And this file itself doesn't actually reference it at all.
        /// But this could be broken if we don't guarentee UnityPathfinder is loaded.
        /// </summary>
        [HideInInspector]
        public static int WALKABLE_AREA;
        [HideInInspector]
		public static int SLOW_AREA;

        public NavMeshAgent Agent;

        /// <summary>
        /// Starts true, so Awake turns the agent on.
        /// </summary>
        protected bool m_isEnabled = true;

        /// <summary>
        /// We're somewhat thread safe. Since DirtyCalculatePath doesn't access NavMeshAgent
        /// But only things marked dirty should use it.
        /// </summary>
        private static bool s_cachedAgentIds = false;

        const float ACCEPTABLE_NAV_MESH_CHECK = .5f;

        public void Awake()
        {
            Agent.enabled = m_isEnabled;

            // Caching runs whenever this flag is unset at Awake.
            if (!s_cachedAgentIds)
            {
                _cacheAgentIds();
                _cacheNavMeshAreas();
            }
        }

        public void WarpTo(float x, float y, float z)
        {
            Vector3 toWarp = new Vector3(x, y, z);
            NavMeshHit hit;
            // Example: a target whose nearest nav mesh point is 0.3 away warps onto that point. If
            // the nearest point is farther than 0.5, the agent does not move and an error is
            // logged.
            if (NavMesh.SamplePosition(toWarp, out hit, ACCEPTABLE_NAV_MESH_CHECK, PathUtil.FilterSmallWalkable))
                Agent.Warp(hit.position);
            else
                RALRENORLog.Error($"No navmesh near {toWarp} while setting unit position");
        }

        public bool MoveTo(float x, float y, float z)
        {
            // Returns false without touching the destination when disabled.
            if (!m_isEnabled)
                return false;

            // Clears a stop left by Stop so that movement resumes.
            if (Agent.isStopped)
                Agent.isStopped = false;

            Vector3 dest = new Vector3(x, y, z);
            

            // A true result means the request was accepted; the path may still be pending.
            return Agent.SetDestination(dest);
        }

        public void Stop()
        {
            if (!m_isEnabled)
                return;

            _checkNavMesh();

            // The path is cleared as well as halted, so resuming needs a new MoveTo.
            Agent.ResetPath();
            Agent.isStopped = true;
        }

        public void Resume()
        {
            if (!m_isEnabled)
                return;

            _checkNavMesh();
            
            // Resume also clears the path, so the agent will not continue to the old destination.
            Agent.ResetPath();
            Agent.isStopped = false;
        }

        private void _checkNavMesh()
        {
        }

        public float GetSpeed()
        {
            return Agent.speed;
        }

        public void SetSpeed(float speed)
        {
            Agent.speed = speed;
        }

        public float GetAngularSpeed()
        {
            return Agent.angularSpeed;
        }

        public void SetAngularSpeed(float speed)
        {
            Agent.angularSpeed = speed;
        }

        public void SetAgentType(int agentType)
        {
            Agent.agentTypeID = agentType;
        }

        public int GetAgentType()
        {
            return Agent.agentTypeID;
        }

        public void Disable()
        {
            if (!m_isEnabled)
                return;
            // Releases control of the transform before the agent is switched off.
            Agent.updatePosition = Agent.updateRotation = false;
            Agent.enabled = false;

            m_isEnabled = false;
        }

        public void Enable()
        {
            if (m_isEnabled)
                return;

            Agent.updatePosition = Agent.updateRotation = true;
            Agent.enabled = true;

            m_isEnabled = true;
        }

        public bool IsEnabled()
        {
            return m_isEnabled;
        }

        public void SetCollisionRadius(float radius)
        {
            Agent.radius = radius;
        }

        public NavMeshPath DirtyCalculatePath(Vector3 startPos, Vector3 endPos)
        {
            NavMeshPath path = new NavMeshPath();

            // Uses the agent's own type and mask so the path fits what the agent can traverse.
            NavMeshQueryFilter filter = new NavMeshQueryFilter()
            {
                agentTypeID = Agent.agentTypeID,
                areaMask = Agent.areaMask
            };

            // The bool result is not used; callers can read path.status instead.
            NavMesh.CalculatePath(startPos, endPos, filter, path);
            return path;
        }

        public void OverridePath(NavMeshPath path)
        {
            Agent.SetPath(path);
        }

        public bool PathPending()
        {
            return Agent.pathPending;
        }

        public bool HasPath()
        {
            return Agent.hasPath;
        }

        public float GetDistanceToDestination()
        {
            // This is the distance along the agent's path, not a straight line.
            return Agent.remainingDistance;
        }

        public Vector3 GetNextPosition()
        {
            // This is the agent's next corner, not a one-frame position estimate.
            return Agent.steeringTarget;
        }

        public Vector3[] GetPath()
        {
            return Agent.path.corners;
        }

        public NavMeshPath GetNavPath()
        {
            return Agent.path;
        }

        public Vector3 GetVelocity()
        {
            return Agent.velocity;
        }

        private static void _cacheAgentIds()
        {
            // Each named agent type is resolved through the hash provider.
            SMALL_AGENT_ID = GlobalProviders.GetHashProvider().GetNavAgentID("Small");
            MEDIUAgent_ID = GlobalProviders.GetHashProvider().GetNavAgentID("Medium");
            MEDIUM_FORMATION_AGENT_ID = GlobalProviders.GetHashProvider().GetNavAgentID("MediumFormation");
            LARGE_FORMATION_AGENT_ID = GlobalProviders.GetHashProvider().GetNavAgentID("LargeFormation");
        }

        private static void _cacheNavMeshAreas()
        {
            WALKABLE_AREA = GlobalProviders.GetHashProvider().GetNavAreaMask("Walkable");
            SLOW_AREA = GlobalProviders.GetHashProvider().GetNavAreaMask("Slow");
        }

        public float GetCollisionRadius()
        {
            return Agent.radius;
        }

        public bool IsStopped()
        {
            // A disabled agent counts as stopped.
            return !Agent.enabled || Agent.isStopped;
        }

        public void SetAvoidancePriority(int priority)
        {
            Agent.avoidancePriority = priority;
        }

        public int GetAvoidancePriority()
        {
            return Agent.avoidancePriority;
        }
    }
}
