/*
 * Satisfies IPathfinder for units that never move: WarpTo is the only call with an effect, and it
 * sets the cached transform's position. Every other member either does nothing or reports a fixed
 * stationary state: stopped, zero speed and radius, no path, and disabled. The agent type is the
 * small agent id that UnityPathfinder caches into a static field.
 */
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
	public partial class ImmoblePathFinder : MonoBehaviour, IPathfinder
	{
		/// <summary>
		/// Set in Awake, so Awake must run before WarpTo.
		/// </summary>
		private Transform m_tranform;

        public void Awake()
        {
            m_tranform = transform;
        }

        public void WarpTo(float x, float y, float z)
        {
            m_tranform.position = new Vector3(x, y, z);
        }

        public void Stop()
        {

        }

        public bool IsStopped()
        {
            // Always true, so callers treat the unit as stationary.
            return true;
        }

        public Vector3 GetVelocity()
        {
            return Vector3.zero;
        }

        public float GetSpeed()
        {
            return 0;
        }

        public void SetSpeed(float speed)
        {
           
        }

        public float GetAngularSpeed()
        {
            return 0;
        }

        public void SetAngularSpeed(float speed)
        {
            
        }

        public void SetCollisionRadius(float radius)
        {
            
        }

        public float GetCollisionRadius()
        {
            return 0;
        }

        public float GetDistanceToDestination()
        {
            return 0;
        }

        public void Disable()
        {
            
        }

        public void Enable()
        {
            
        }

        public bool IsEnabled()
        {
            // Stays false even after Enable is called.
            return false;
        }

        public bool HasPath()
        {
            return false;
        }

        public bool PathPending()
        {
            return false;
        }

        public void SetAvoidancePriority(int priority)
        {
            
        }

        public int GetAvoidancePriority()
        {
            return 0;
        }

		/// <summary>
		/// One shared empty array, so GetPath allocates nothing per call.
		/// </summary>
		private Vector3[] m_emptyPath = new Vector3[0];

		public int GetAgentType()
		{
            // This static stays 0 until a UnityPathfinder Awake has cached it.
            return UnityPathfinder.SMALL_AGENT_ID;
		}

        public Vector3[] GetPath()
        {
            return m_emptyPath;
        }
    }
}
