/*
 * Base kinematic mover for ambient entities, steering toward either a waypoint or a fixed heading.
 * Update first checks arrival and calls the single registered handler, then rotates toward the
 * target. Position is tracked without wobble in m_positionWithoutWobble; subclasses move it
 * forward in _finalUpdate and may add a sine bob or weave. The base movement step only rotates, so
 * subclasses must call _finalUpdate for the entity to move.
 */
using System;
using UnityEngine;

public class AmbientMovement : MonoBehaviour
{
    public enum Mode
    {
        Waypoint,
        Heading
    }

    public bool DrawDebug;

    /// <summary>
    /// Distance from the waypoint at which the handler fires; also used as the gizmo size.
    /// </summary>
    public float DistanceToInterceptPoint = 1.0f;

    [Header("Speeds")]
    public float RotateXSpeed = 1.0f;
    public float Speed = 1.0f;

    public bool WobbleObject = false;
    [Header("Bob Wobblers")]
    public float YSinSpeed = 1.0f;
    public float YAmplitude;

    [Header("Weave Wobblers")]
    public float XSinSpeed = 1.0f;
    public float XAmplitude;

    /// <summary>
    /// Sine phases for the bob and weave; they advance by speed times deltaTime and reset to 0
    /// above 360.
    /// </summary>
    protected float m_yTheta = 0.0f;
    protected float m_xTheta = 0.0f;

    protected Vector3 m_endPoint;
    protected Vector3 m_heading;
    /// <summary>
    /// Only one handler is held; registering again replaces the previous one.
    /// </summary>
    protected System.Action m_pointReachedHandler;

    protected AmbientMovement.Mode mode;
    /// <summary>
    /// The path position without oscillation; arrival checks and forward moves use this, not
    /// transform.position.
    /// </summary>
    protected Vector3 m_positionWithoutWobble;
    /// <summary>
    /// Despite its name, this holds the full wobbled world position that _finalUpdate writes to the
    /// transform.
    /// </summary>
    protected Vector3 m_wobbleOffset;

    public virtual void Start()
    {
        // Seeds the unwobbled position from the starting transform; without this, it would start
        // at the origin.
        m_positionWithoutWobble = transform.position;
    }

    public virtual void RegisterPointReachedHandler(System.Action handler)
    {
        m_pointReachedHandler = handler;
    }

    public virtual void UnRegisterPointReachedHandler()
    {
        m_pointReachedHandler = null;
    }

    /// <summary>
    /// Switches to waypoint mode, so a previous heading is ignored.
    /// </summary>
    public virtual void SetWayPoint(Vector3 waypoint)
    {
        mode = Mode.Waypoint;
        m_endPoint = waypoint;
    }

    public virtual void UpdatePointBeforeWobble()
    {
        m_positionWithoutWobble = transform.position;
    }

    /// <summary>
    /// Adding for the purposes of debugging
    /// </summary>
    public virtual Vector3 GetEndPoint()
    {
        return m_endPoint;
    }

    #region Heading
    /// <summary>
    /// The heading is stored normalized, so only its direction matters.
    /// </summary>
    public virtual void SetHeading(Vector3 heading)
    {
        mode = Mode.Heading;
        m_heading = heading.normalized;
    }

    public virtual Vector3 GetHeading()
    {
        return m_heading.normalized;
    }
    #endregion

    #region Mono
    /// <summary>
    /// The arrival check runs before the move, so a handler that sets a new waypoint steers this
    /// same frame. The travel distance is Speed per second.
    /// </summary>
    public virtual void Update()
    {
        _updatePath();

        float distanceToTravel = Speed * Time.deltaTime;
        _updateMoveToTarget(distanceToTravel);
    }
    #endregion

    #region Target Updates
    protected virtual void _updatePath()
    {
        // This fires every frame while in range, until the handler moves m_endPoint away; height
        // is ignored.
        if (MathUtil.WithinDistanceXZ(m_endPoint, m_positionWithoutWobble, DistanceToInterceptPoint) && m_pointReachedHandler != null)
        {
            // Call out to pointReached handler
            m_pointReachedHandler();
        }
    }

    protected virtual void _updateMoveToTarget(float distToTravel)
    {
        // Set pos without oscilation
        var myPos = m_positionWithoutWobble;

        // Check our current mode to see what type of update we are doing
        var moveTo = m_endPoint;
        switch (mode)
        {
            case Mode.Waypoint:
                moveTo = m_endPoint;
                break;
            case Mode.Heading:
                // In heading mode, the target is one unit ahead of the unwobbled position along
                // the heading.
                moveTo = m_positionWithoutWobble + m_heading.normalized;
                break;
        }

        Quaternion toRotation = Quaternion.LookRotation(moveTo - myPos);
        // Below 1 degree, the rotation snaps to the target, so the Slerp doesn't creep toward it
        // forever; otherwise it turns by a fraction of RotateXSpeed times deltaTime.
        if (Quaternion.Angle(transform.rotation, toRotation) < 1.0f)
        {
            transform.rotation = toRotation;
        }
        else
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, toRotation, RotateXSpeed * Time.deltaTime);
        }
    }

    protected virtual void _updateXSin()
    {
        if (WobbleObject)
        {
            m_xTheta += XSinSpeed * Time.deltaTime;
            if (m_xTheta > 360.0f)
                m_xTheta = 0.0f;
            float sinResult = Mathf.Sin(m_xTheta) * XAmplitude;
            // Replaces m_wobbleOffset outright, so if both the weave and the bob ran, the later
            // one would win.
            m_wobbleOffset = m_positionWithoutWobble + transform.right * sinResult;
        }
    }

    protected virtual void _updateYSin()
    {
        if (WobbleObject)
        {
            float deltaTime = Time.deltaTime;
            m_yTheta += YSinSpeed * deltaTime;
            if (m_yTheta > 360.0f)
                m_yTheta = 0.0f;
            float sinResult = Mathf.Sin(m_yTheta) * YAmplitude;

            // Example: with YAmplitude 0.5, the entity is drawn up to 0.5 units above or below its
            // path along its local up.
            m_wobbleOffset = m_positionWithoutWobble + transform.up * sinResult;
        }
    }

    /// <summary>
    /// Final update for any position or rotation needs that must occur
    /// Use this to move the entity WITHOUT wobble
    /// </summary>
    protected virtual void _finalUpdate(float distToTravel)
    {
        // Forward travel uses the current facing set in _updateMoveToTarget, not the direct line
        // to the target.
        m_positionWithoutWobble += transform.forward * distToTravel;

        if (WobbleObject)
        {
            transform.position = m_wobbleOffset;
        }
        else
        {
            transform.position = m_positionWithoutWobble;
        }
    }
    #endregion

    #region Debug
    protected virtual void OnDrawGizmosSelected()
    {
        if (DrawDebug)
        {
            DebugExtension.DrawPoint(m_endPoint, Color.blue, DistanceToInterceptPoint);
            DebugExtension.DrawPoint(transform.position + GetHeading(), Color.cyan, 0.05f);
        }
    }
    #endregion
}
