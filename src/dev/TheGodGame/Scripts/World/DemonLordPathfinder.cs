/*
 * Moves a unit either over the nav mesh with a NavMeshAgent or through the air by feeding
 * waypoints to an AmbientFlightMovement, behind one IPathfinder interface. The m_onGround flag
 * picks the mode. Most queries and commands forward to the agent on the ground, and in flight they
 * answer from stored position, destination and speed. The unit starts airborne and stopped. Land
 * and Fly switch modes: each turns one mover off and the other on, then resends the current
 * destination. While flying and not stopped, Update steers toward the destination, sidesteps
 * obstacles using raycasts and keeps the waypoint a set height above the ground.
 */
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using UnityEngine;
using UnityEngine.AI;
using static RALRENOR.Util.RALRENORTime;

public class DemonLordPathfinder : MonoBehaviour, IPathfinder
{
    /// <summary>
    /// Start overwrites this from the unit's battle stats. It is only read back through
    /// GetAngularSpeed.
    /// </summary>
    public float TurnSpeed = 20f;

    public AmbientFlightMovement FlightMovement;
    public RALRENOR.Units.Unit ThisUnit;

    /// <summary>
    /// The height kept above the ground in flight. Start replaces it with the unit's keyword stat.
    /// </summary>
    public float FlyHeight = 1f;
    /// <summary>
    /// The distance for obstacle checks and for placing the next waypoint. Clear-path checks look
    /// twice as far.
    /// </summary>
    public float LookAheadDist = 1.2f;
    public float SlamSpeed = 5f;

    public NavMeshAgent Agent;

    /// <summary>
    /// Chooses which mover is live. Awake sets it to false before any other call.
    /// </summary>
    bool m_onGround = true;
    Vector3 m_destination;
    Vector3 m_position;
    /// <summary>
    /// The sidestep picked when an obstacle is first seen. It is reused every frame until the
    /// direct way is free.
    /// </summary>
    Vector3 m_avoidanceDirection;
    Vector3 m_desiredDirection;
    Vector3 m_slamPos;
    bool m_avoidingObstacle;
    bool m_slammingToGround;
    bool m_stopped;
    bool m_isEnabled;
    /// <summary>
    /// The frame time of the last flight Update. GetNextPosition uses it to extrapolate.
    /// </summary>
    float m_lastDelta;
    float m_speed;

    /// <summary>
    /// Layer bit masks for raycasts: ground checks hit only layer 12, and obstacle checks hit only
    /// layer 15.
    /// </summary>
    private const int GROUND_MASK = 1 << 12;
    private const int OBSTACLE_MASK = 1 << 15;
    
    public void Awake()
    {
        // The agent is switched off so the unit begins in flight mode.
        Agent.enabled = false;
        m_onGround = false;
        m_isEnabled = true;
    }

    public void Start()
    {
        // Depends on ThisUnit's stats being ready by Start.
        TurnSpeed = ThisUnit.CurrentBattleStats.TurnSpeed;
        FlyHeight = ThisUnit.CurrentKeywordStats.FlyHeight;
        FlightMovement.RotateXSpeed = ThisUnit.CurrentBattleStats.FlightTurnSpeed;

        m_position = transform.position;
        m_destination = m_position;

        // The first waypoint hovers FlyHeight above the spawn point. Stop then holds the unit
        // there until MoveTo or Resume.
        Vector3 point = m_destination;
        point.y += FlyHeight;
        FlightMovement.SetWayPoint(point);

        Stop();
    }

    private const float ACCEPTABLE_NAV_MESH_CHECK = 0.5f;

    public NavMeshPath DirtyCalculatePath(Vector3 startPos, Vector3 endPos)
    {
        NavMeshPath path = new NavMeshPath();

        NavMeshQueryFilter filterSettings;

        filterSettings = new NavMeshQueryFilter
        {
            agentTypeID = Agent.agentTypeID,
            areaMask = Agent.areaMask
        };

        Agent.CalculatePath(endPos, path);
        return path;
    }

    public void Disable()
    {
        // Repeated calls do nothing. Both movers and this component's Update are switched off.
        if (!m_isEnabled)
            return;

        Agent.updatePosition = Agent.updateRotation = false;

        Agent.enabled = false;
        m_isEnabled = false;
        enabled = m_isEnabled;
        FlightMovement.enabled = false;
    }

    public void Enable()
    {
        if (m_isEnabled)
            return;

        m_isEnabled = true;
        Agent.updatePosition = Agent.updateRotation = true;
        enabled = m_isEnabled;

        // Only the mover for the current mode comes back. The flight mover is refreshed through
        // UpdatePointBeforeWobble before being re-enabled.
        if (m_onGround)
        {
            Agent.enabled = true;
        }
        else
        {
            FlightMovement.UpdatePointBeforeWobble();         
            FlightMovement.enabled = true;
        }
    }

    public int GetAgentType()
    {
        return Agent.agentTypeID;
    }

    public float GetAngularSpeed()
    {
        return TurnSpeed;
    }

    public int GetAvoidancePriority()
    {
        return Agent.avoidancePriority;
    }

    public float GetCollisionRadius()
    {
        return Agent.radius;
    }

    public float GetDistanceToDestination()
    {
        if (m_onGround)
            return Agent.remainingDistance;

        // In flight this is straight-line distance, which ignores terrain.
        return Vector3.Distance(m_position, m_destination);
    }    

    public NavMeshPath GetNavPath()
    {
        if (m_onGround)
            return Agent.path;

        return null;
    }

    public Vector3 GetNextPosition()
    {
        if (m_onGround)
            return Agent.steeringTarget;

        // Extrapolates one frame along the facing direction. For example, speed 5 and a last delta
        // of 0.02 put the point 0.1 units ahead.
        return m_position + (transform.forward * (m_speed * m_lastDelta));
    }

    public Vector3[] GetPath()
    {
        if (m_onGround)
            return Agent.path.corners;

        // In flight the path is a single straight segment from the last stored position to the
        // destination.
        return new Vector3[] { m_position, m_destination };
    }

    public float GetSpeed()
    {
        return m_speed;
    }

    public Vector3 GetVelocity()
    {
        if (m_onGround)
            return Agent.velocity;

        return transform.forward * m_speed;
    }

    public bool HasPath()
    {
        if (m_onGround)
            return Agent.hasPath;

        // In flight a path always counts as present, and PathPending below is always false.
        return true;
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
        // In flight, the target is raised by FlyHeight and accepted at once with true. On the
        // ground, a stopped agent is restarted first, and the result is whatever SetDestination
        // returns.
        m_destination = new Vector3(x, y, z);

        if (m_onGround)
        {
            if (Agent.isStopped)
                Agent.isStopped = false;

            return Agent.SetDestination(m_destination);
        }
        else
        {
            m_destination.y += FlyHeight;
            m_stopped = false;
            FlightMovement.enabled = true;

            return true;
        }
    }

    public void OverridePath(NavMeshPath path)
    {
        if (m_onGround)
            Agent.path = path;
    }

    public bool PathPending()
    {
        if (m_onGround)
            return Agent.pathPending;

        return false;
    }

    public void SetAgentType(int agentType)
    {
        Agent.agentTypeID = agentType;
    }

    public void SetAngularSpeed(float speed)
    {
        TurnSpeed = speed;
    }

    public void SetAvoidancePriority(int priority)
    {
        Agent.avoidancePriority = priority;
    }

    public void SetCollisionRadius(float radius)
    {
        Agent.radius = radius;
    }

    /// <summary>
    /// Speed goes to both movers so it carries over a mode switch. Land later replaces it with
    /// MaxSpeed.
    /// </summary>
    public void SetSpeed(float speed)
    {
        m_speed = speed;

        FlightMovement.Speed = speed;
        Agent.speed = speed;
    }

    public void Stop()
    {
        m_stopped = true;

        // Uses the last stored position, not the live transform. A raycast on all layers, from 10
        // above down 50 units, puts the hover point FlyHeight above whatever it hits. With no hit,
        // the stored height is kept.
        Vector3 point = m_position;
        RaycastHit hitInfo;
        if (Physics.Raycast(new Vector3(point.x, point.y + 10f, point.z), Vector3.down, out hitInfo, 50f))
        {
            point.y = hitInfo.point.y + FlyHeight;
        }

        FlightMovement.enabled = false;
        FlightMovement.SetWayPoint(point);

        // On the ground the path is also cleared. Resume alone does not restart ground movement
        // until MoveTo gives a new destination.
        if (m_onGround)
        {
            Agent.ResetPath();
            Agent.isStopped = true;
        }
    }

    public void Resume()
    {
        m_stopped = false;

        if (m_onGround)
            Agent.isStopped = false;
        else
            FlightMovement.enabled = true;
    }

    public void Update()
    {
        if (m_stopped || m_onGround)
            return;
        
        m_position = transform.position;
        float delta = Time.deltaTime;
        m_lastDelta = delta;

        Vector3 direction = (m_destination - m_position).normalized;
        // The unsteered direction is kept before obstacle avoidance may change it.
        m_desiredDirection = direction;
        direction = _getDirection(direction, delta);

        // Check for hitting the ground ahead
        Vector3 point = m_position + (direction * LookAheadDist);
        RaycastHit hitInfo;
        // The waypoint sits LookAheadDist along the chosen direction. A ground-layer ray from 10
        // above it, reaching 50 down, lifts it to FlyHeight over the terrain. With no hit, the
        // waypoint keeps the height the direction gives it.
        if (Physics.Raycast(new Vector3(point.x, point.y + 10, point.z), Vector3.down, out hitInfo, 50f, GROUND_MASK))
        {
            point.y = hitInfo.point.y + FlyHeight;
        }

        FlightMovement.SetWayPoint(point);
    }

    private Vector3 _getDirection(Vector3 direction, float delta)
    {
        // An obstacle within LookAheadDist starts avoidance. While avoidance lasts, the first
        // sidestep chosen is returned every frame rather than picked again.
        if (Physics.Raycast(m_position, direction, LookAheadDist,
            OBSTACLE_MASK))
        {
            if (m_avoidingObstacle)
                return m_avoidanceDirection;

            m_avoidingObstacle = true;

            // Candidates alternate sides and bend further each time: left 0.33, right 0.33, left
            // 0.66, right 0.66 of the way from the direction to the side vector. For example,
            // direction (0,0,1) with right (1,0,0) gives (-0.33,0,0.67), which normalizes to about
            // (-0.44,0,0.90).
            Vector3 right = transform.right;

            // -right - 0.33
            Vector3 avoidDir = Vector3.Lerp(direction, -right, 0.33f).normalized;

            if (_checkForClearPath(avoidDir))
            {
                m_avoidanceDirection = avoidDir;
                return avoidDir;
            }

            // right + 0.33
            avoidDir = Vector3.Lerp(direction, right, 0.33f).normalized;

            if (_checkForClearPath(avoidDir))
            {
                m_avoidanceDirection = avoidDir;
                return avoidDir;
            }

            // -right - 0.66
            avoidDir = Vector3.Lerp(direction, -right, 0.66f).normalized;

            if (_checkForClearPath(avoidDir))
            {
                m_avoidanceDirection = avoidDir;
                return avoidDir;
            }

            // right + 0.66
            avoidDir = Vector3.Lerp(direction, right, 0.66f).normalized;

            if (_checkForClearPath(avoidDir))
            {
                m_avoidanceDirection = avoidDir;
                return avoidDir;
            }
        }

        // Reached when nothing blocks the way or when no candidate is clear. Either way, the
        // direct direction is used and the avoidance state resets.
        m_avoidingObstacle = false;
        return direction;
    }

    private bool _checkForClearPath(Vector3 direction)
    {
        // A direction counts as clear when no obstacle-layer hit lies within twice LookAheadDist.
        return !Physics.Raycast(m_position, direction, LookAheadDist * 2f,
             OBSTACLE_MASK);
    }

    public void WarpTo(float x, float y, float z)
    {
        if (m_onGround)
        {
            Vector3 target = new Vector3(x, y, z);
            NavMeshHit hit;
            // On the ground, the target must lie within 0.5 of the nav mesh; otherwise an error is
            // logged and the unit stays put. In flight, the transform is set directly.
            if (NavMesh.SamplePosition(target, out hit, ACCEPTABLE_NAV_MESH_CHECK, PathUtil.FilterSmallWalkable))
                Agent.Warp(hit.position);
            else
                RALRENORLog.Error("No navmesh near " + target + " while setting unit position");

            return;
        }

        transform.position = new Vector3(x, y, z);
    }

    public void Land()
    {
        // Switches to ground mode. It snaps down to a ground-layer hit if the ray from 10 above
        // finds one, swaps movers, sets agent speed from MaxSpeed and resends the stored
        // destination.
        m_onGround = true;

        m_slammingToGround = true;
        RaycastHit hit;
        if (Physics.Raycast(new Vector3(transform.position.x, transform.position.y + 10, transform.position.z), Vector3.down, out hit, 10f, GROUND_MASK))
        {
            transform.position = hit.point;
        }

        FlightMovement.enabled = false;

        m_speed = ThisUnit.CurrentBattleStats.MaxSpeed;

        Agent.speed = m_speed;        
        Agent.enabled = true;
        Agent.updatePosition = Agent.updateRotation = true;
        Agent.ResetPath();
        MoveTo(m_destination.x, m_destination.y, m_destination.z);
    }

    public void Fly()
    {
        // The mirror of Land. The flight mover's point is refreshed before the agent is turned
        // off. The stored destination is then resent, and MoveTo raises it by FlyHeight in flight.
        FlightMovement.UpdatePointBeforeWobble();
        m_onGround = false;

        Agent.enabled = false;
        Agent.updatePosition = Agent.updateRotation = false;
        FlightMovement.enabled = true;
        MoveTo(m_destination.x, m_destination.y, m_destination.z);
    }
}
