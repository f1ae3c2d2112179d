/*
 * Steers a flying unit without a nav mesh by feeding short-range waypoints to
 * AmbientFlightMovement, which does the actual motion. While not stopped, Update aims at
 * m_destination and bends the heading around obstacles that raycasts detect. It then projects a
 * point LOOK_AHEAD_DIST ahead and snaps that point's height to the ground below plus FlyHeight.
 * MoveTo sets the destination and clears m_stopped, and Stop parks a hover waypoint above the last
 * sampled position. Speed is passed on to FlightMovement, while angular speed and collision radius
 * are only stored, and the nav-mesh members return null, -1 or do nothing.
 */
using UnityEngine;
using UnityEngine.AI;
using Sirenix.OdinInspector;
using RALRENOR.Units;

namespace RALRENOR.Pathfinding
{
	/// <summary>
    /// This looks complicated because it is. It never made it into production. Everything is still useful, but not complete.
    /// </summary>
    public partial class FlyingPathfinder : MonoBehaviour, IPathfinder
    {
        /// <summary>
        /// Supplies the position, turn speed and fly height, so it must be assigned before Awake
        /// runs.
        /// </summary>
        public Unit ThisUnit;

        /// <summary>
        /// Receives every waypoint; apart from WarpTo, this class never moves the transform itself.
        /// </summary>
        public AmbientFlightMovement FlightMovement;

        /// <summary>
        /// Set through SetSpeed and used only by GetNextPosition here.
        /// </summary>
        private float m_speed = 0;
        private float m_angularSpeed = 0;
        private float m_avoidanceRadius = 0;

        /// <summary>
        /// Gates Update: Stop sets it and MoveTo clears it. It starts false, so Update steers from
        /// the first frame, toward the destination that Start sets to the current position.
        /// </summary>
        private bool m_stopped = false;
        private bool m_isEnabled = false;
        private Vector3 m_position;
        private Vector3 m_velocity;
        private Vector3 m_destination;
        /// <summary>
        /// Holds the last frame's deltaTime so GetNextPosition can estimate one frame of travel.
        /// </summary>
        private float m_lastDelta;

        public void Awake()
        {
            // Copied once, so later changes to TurnSpeed are not reflected.
            FlightMovement.RotateXSpeed = ThisUnit.CurrentBattleStats.TurnSpeed;
        }

        public void Start()
        {
            m_position = ThisUnit.GetPos();
            m_destination = m_position;
            // The initial waypoint sits FlyHeight above the unit's own position, with no ground
            // raycast.
            var flightDest = m_destination;
            flightDest.y += ThisUnit.KeywordStats.FlyHeight;
            FlightMovement.SetWayPoint(flightDest);
        }

        public void Update()
        {
            if (!m_stopped)
            {
                m_position = ThisUnit.GetPos();
                var delta = Time.deltaTime;
                m_lastDelta = delta;

                // When the destination equals the position, Unity normalizes the zero vector to
                // zero, so the look-ahead point is the unit's own position and the unit hovers
                // over the ground beneath it.
                var dir = (m_destination - m_position).normalized;

                // Stored only for the cyan gizmo.
                m_desiredDirection = dir;

                dir = _getDirection(dir, delta);

                // hit boxes rotate around so we don't want a relative vector
                Vector3 flightDest = m_position + dir * LOOK_AHEAD_DIST;

                RaycastHit hit;
                // Casts down 50 units from 10 above the look-ahead point, so ground between +10
                // and -40 of it is found. Example: point y=5, ground y=0, FlyHeight 3 gives a cast
                // from y=15, a hit at 0 and a waypoint at y=3. On a miss the projected height is
                // kept.
                if (Physics.Raycast(new Vector3(flightDest.x, flightDest.y + 10, flightDest.z), Vector3.down, out hit, 50, 4096))
                {
                    flightDest.y = hit.point.y + ThisUnit.KeywordStats.FlyHeight;
                }

                // The waypoint is only 1.2 ahead and is replaced every frame, so FlightMovement
                // keeps chasing a moving point.
                FlightMovement.SetWayPoint(flightDest);
            }
        }

        public NavMeshPath DirtyCalculatePath(Vector3 startPos, Vector3 endPos)
        {
            return null;
        }

        public void Disable()
        {
            m_isEnabled = false;
            enabled = m_isEnabled;
            FlightMovement.enabled = false;
        }

        public void Enable()
        {
            m_isEnabled = true;
            enabled = m_isEnabled;
            FlightMovement.enabled = true;
            FlightMovement.UpdatePointBeforeWobble();
        }

        public int GetAgentType()
        {
            return -1;
        }

        public int GetAvoidancePriority()
        {
            return -1;
        }

        public float GetAngularSpeed()
        {
            return m_angularSpeed;
        }

        public float GetCollisionRadius()
        {
            return m_avoidanceRadius;
        }

        public float GetDistanceToDestination()
        {
            // Straight-line distance from the last sampled position, which stops updating while
            // stopped.
            return Vector3.Distance(m_position, m_destination);
        }

        public NavMeshPath GetNavPath()
        {
            return null;
        }

        public Vector3 GetNextPosition()
        {
            // Uses the facing direction, not the direction to the destination. Example: speed 4
            // and delta 0.02 give a point 0.08 ahead.
            return m_position + transform.forward * (m_speed * m_lastDelta);
        }

        public Vector3[] GetPath()
        {
            // Always a two-point path, from the current position to the destination.
            return new Vector3[] { m_position, m_destination };
        }

        public float GetSpeed()
        {
            return m_speed;
        }

        public Vector3 GetVelocity()
        {
            return m_velocity;
        }

        public bool HasPath()
        {
            // True right after Start even if MoveTo was never called.
            return !m_stopped;
        }

        public bool IsEnabled()
        {
            return m_isEnabled;
        }

        public bool IsStopped()
        {
            return m_stopped;
        }

        public bool MoveTo(float x, float y, float z)
        {
            // The y given here only affects the steering direction, because Update re-derives each
            // waypoint's height from the ground raycast.
            m_destination = new Vector3(x, y, z);
            m_stopped = false;
            return true;
        }

        public void OverridePath(NavMeshPath path)
        {
            // no-op
        }

        public bool PathPending()
        {
            return false;
        }

        public void SetAgentType(int agentType)
        {
            // no-op
        }

        public void SetAngularSpeed(float speed)
        {
            m_angularSpeed = speed;
        }

        public void SetAvoidancePriority(int priority)
        {
            // no-op
        }

        public void SetCollisionRadius(float radius)
        {
            m_avoidanceRadius = radius;
        }

        public void SetSpeed(float speed)
        {
            m_speed = speed;
            FlightMovement.Speed = speed;
        }

        public void Stop()
        {
            // Setting this first keeps Update from overwriting the hover waypoint. The position
            // used is the one last sampled by Update.
            m_stopped = true;
            var hoverPos = m_position;

            RaycastHit hit;
            if (Physics.Raycast(new Vector3(hoverPos.x, hoverPos.y + 10, hoverPos.z), Vector3.down, out hit, 50, 4096))
            {
                hoverPos.y = hit.point.y + ThisUnit.KeywordStats.FlyHeight;
            }

            FlightMovement.SetWayPoint(hoverPos);
        }

        public void WarpTo(float x, float y, float z)
        {
            // The destination is kept, so unless stopped the next Update steers from the new spot
            // toward the old destination.
            m_position = new Vector3(x, y, z);
            ThisUnit.transform.position = m_position;
            FlightMovement.UpdatePointBeforeWobble();
        }

        Vector3 m_desiredDirection;
        Vector3 m_avoidanceDirection;
        /// <summary>
        /// This is the probe length for obstacles, the waypoint projection distance and the gizmo
        /// offset; the clear-path check uses twice this, 2.4.
        /// </summary>
        const float LOOK_AHEAD_DIST = 1.2f;
        /// <summary>
        /// Latch that makes _getDirection reuse m_avoidanceDirection while the way ahead stays
        /// blocked.
        /// </summary>
        bool m_avoidingObstacle = false;

        /// <summary>
        /// Cyan marks the desired heading and red the last chosen avoidance heading.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(transform.position + m_desiredDirection * LOOK_AHEAD_DIST, 0.1f);

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position + m_avoidanceDirection * LOOK_AHEAD_DIST, 0.1f);
        }

        /// <summary>
        /// If a ray along the heading hits within 1.2, it tries in order 33% left, 33% right, 66%
        /// left and 66% right, each checked clear to 2.4. The first clear one is stored and
        /// returned. While the latch is set it returns the stored heading without rechecking. If
        /// nothing is hit or all four are blocked, it clears the latch and returns the input.
        /// </summary>
        Vector3 _getDirection(Vector3 direction, float delta)
        {
            // We're going straight for an object.
            if (Physics.Raycast(m_position, direction, LOOK_AHEAD_DIST, 32768))
            {
                if (m_avoidingObstacle) // already avoiding obstacle
                    return m_avoidanceDirection;

                m_avoidingObstacle = true;

                // Left and right are taken relative to the unit's facing, not to the heading being
                // tested.
                var rightDir = ThisUnit.transform.right;

                // Example: heading (0,0,1) with right (1,0,0) blends to (-0.33,0,0.67), which
                // normalizes to about (-0.44,0,0.90); the 0.66 blend gives about (-0.89,0,0.46).
                Vector3 leftish = Vector3.Lerp(direction, -rightDir, 0.33f).normalized;
                if (_checkForClearPath(leftish))
                {
                    m_avoidanceDirection = leftish;
                    return leftish; // left+
                }

                Vector3 rightish = Vector3.Lerp(direction, rightDir, 0.33f).normalized;
                if (_checkForClearPath(rightish))
                {
                    m_avoidanceDirection = rightish;
                    return rightish; // right+
                }

                Vector3 leftishright = Vector3.Lerp(direction, -rightDir, 0.66f).normalized;
                if (_checkForClearPath(leftishright))
                {
                    m_avoidanceDirection = leftishright;
                    return leftishright; // left++
                }

                Vector3 rightishright = Vector3.Lerp(direction, rightDir, 0.66f).normalized;
                if (_checkForClearPath(rightishright))
                {
                    m_avoidanceDirection = rightishright;
                    return rightishright; // right++
                }
            }

            // Reached both when the way is clear and when no candidate was clear.
            m_avoidingObstacle = false;
            return direction;
        }

        bool _checkForClearPath(Vector3 direction)
        {
            return !Physics.Raycast(m_position, direction, LOOK_AHEAD_DIST * 2, 32768);
        }
    }
}
