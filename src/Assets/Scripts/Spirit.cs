/*
 * Flies a spirit object around a tower, steering every frame toward an end point supplied by
 * SpiritManager. Each frame it first checks whether the current end point has been reached and, if
 * so, asks the manager for a new random waypoint. It then turns smoothly toward that point, adds a
 * sinusoidal vertical drift, and moves forward along its facing. Further helpers hold timed turn
 * states and a tower-seeking state, each controlled by its own flag and timer pair.
 */
using UnityEngine;

public class Spirit : MonoBehaviour
{
    public SpiritManager SpiritOverlord;
    public float WaypointDistance = 0f;
    public float RotateXSpeed = 1f;
    public float RotateYSpeed = 1f;
    public float Speed = 1f;
    public float SinSpeed = 1f;
    public float Frequency = 1f;

    private Vector3 dir = Vector3.forward;
    private bool m_rotateUp = false;
    private float m_rotateUpTime = 0f;
    private float m_rotateUpTimer = 0f;
    private bool m_rotateDown = false;
    private float m_rotateDownTime = 0f;
    private float m_rotateDownTimer = 0f;
    private bool m_rotateLeft = false;
    private float m_rotateLeftTime = 0f;
    private float m_rotateLeftTimer = 0f;
    private bool m_rotateRight = false;
    private float m_rotateRightTime = 0f;
    private float m_rotateRightTimer = 0f;
    /// <summary>
    /// Accumulates frame time until it passes m_DecisionTime, which is then redrawn from 5 to 20
    /// seconds.
    /// </summary>
    private float m_DecisionTimer = 0f;
    private float m_DecisionTime = 0f;
    private bool m_headToWitchesTower = false;
    private Vector3 m_startHeading;
    private Vector3 m_endPoint = Vector3.zero;
    private Vector3 m_currentFacing = Vector3.zero;
    int pathIndex = 0;
    /// <summary>
    /// Phase of the vertical sine drift, advanced by one unit per second of frame time.
    /// </summary>
    float m_theta;
    void Start()
    {
        // Needs SpiritOverlord assigned before the first frame, because the first end point comes
        // from it.
        m_endPoint = SpiritOverlord.GetRandomWaypoint();
    }

    // Update is called once per frame
    void Update()
    {

        // The end point is refreshed before steering so the turn in the same frame already aims at
        // the new waypoint.
        _updatePath();
        _updateMoveToTarget(Speed * Time.deltaTime);

    }
    void _checkFloor()
    {
        if (transform.position.y < SpiritOverlord.WitchesTower.position.y)
        {
            _chooseRotateUp();
            Debug.Log("#SPIRIT# Hit Floor, going UP");

        }
    }
    void _checkCieling()
    {
        if (transform.position.y > SpiritOverlord.WitchesTowerCeiling.position.y)
        {
            _chooseRotateDown();
            Debug.Log("#SPIRIT# Hit Ceiling, going DOWN");
        }
    }
    void _makeDecision()
    {

        // A new decision is made only while no vertical turn or tower approach is active.
        if(m_rotateUp == false && m_rotateDown == false && m_headToWitchesTower==false)
        {
            m_DecisionTimer += Time.deltaTime;
            if (m_DecisionTimer > m_DecisionTime)
            {

                // The integer overload of Random.Range returns 0 to 99, so the first test fails
                // and the else branch sends the spirit toward the tower.
                int randomInt = Random.Range(0, 100);
                if (randomInt < 0)
                {

                    randomInt = Random.Range(0, 100);
                    if (randomInt <= 50)
                    {
                        _chooseRotateUp();
                        Debug.Log("#SPIRIT# Make Decision, going UP");

                    }
                    else if (randomInt <= 100)
                    {
                        _chooseRotateDown();
                        Debug.Log("#SPIRIT# Make Decision, going DOWN");

                    }
                    randomInt = Random.Range(0, 100);

                    if (randomInt <= 50)
                    {
                        _chooseRotateLeft();
                        Debug.Log("#SPIRIT# Make Decision, going LEFT");

                    }
                    else if (randomInt <= 100)
                    {
                        _chooseRotateRight();
                        Debug.Log("#SPIRIT# Make Decision, going RIGHT");

                    }
                }
                else
                {
                    _chooseHeadToWitchesTower();

                }

                m_DecisionTime = Random.Range(5f, 20f);
                m_DecisionTimer = 0f;

            }
        }
        
    }
    void _chooseRotateUp()
    {
        // The guard keeps a turn that is already running from having its duration and timer reset
        // by a repeated call.
        if(m_rotateUp==false)
        {
            m_rotateUp = true;
            m_rotateUpTime = Random.Range(2f, 5f);
            m_rotateUpTimer = 0f;

        }
    }
    void _chooseRotateDown()
    {
        if (m_rotateDown == false)
        {
            m_rotateDown = true;
            m_rotateDownTime = Random.Range(2f, 5f);
            m_rotateDownTimer = 0f;
        }
    }
    void _chooseRotateLeft()
    {
        if (m_rotateLeft == false)
        {
            m_rotateLeft = true;
            m_rotateLeftTime = Random.Range(2f, 5f);
            m_rotateLeftTimer = 0f;
        }
    }
    void _chooseRotateRight()
    {
        if (m_rotateRight == false)
        {
            m_rotateRight = true;
            m_rotateRightTime = Random.Range(2f, 5f);
            m_rotateRightTimer = 0f;
        }
    }
    void _chooseHeadToWitchesTower()
    {
        if(m_headToWitchesTower==false)
        {
            // Records the current heading and retargets the end point to the tower base; the flag
            // stops later calls from overwriting these.
            m_startHeading = transform.forward;
            m_currentFacing = m_startHeading;
            m_endPoint = SpiritOverlord.WitchesTower.transform.position;
            m_headToWitchesTower = true;
        }
    }
    void _updatePath()
    {
        // For example, with WaypointDistance 2 and the spirit 1.5 units from its end point, a new
        // random waypoint replaces it.
        if(Vector3.Distance(m_endPoint,transform.position)<WaypointDistance)
        {
            m_endPoint = SpiritOverlord.GetRandomWaypoint();

        }
    }
    void _updateHeadToWitchesTower()
    {
        if (m_headToWitchesTower)
        {
            // Compares each component of the facing direction with the end point's coordinate and
            // nudges pitch or yaw by RotateYSpeed degrees per second; the state ends once the
            // spirit is within 5 units of the end point.
            if (m_currentFacing.y > m_endPoint.y)
            {
                transform.RotateAround(transform.position, transform.right, RotateYSpeed * Time.deltaTime);

            }
            else if (m_currentFacing.y < m_endPoint.y)
            {
                transform.RotateAround(transform.position, transform.right, -(RotateYSpeed * Time.deltaTime));
            }
            if (m_currentFacing.x > m_endPoint.x)
            {
                transform.RotateAround(transform.position, transform.up, -(RotateYSpeed * Time.deltaTime));
            }
            else if (m_currentFacing.x < m_endPoint.x)
            {
                transform.RotateAround(transform.position, transform.up, RotateYSpeed * Time.deltaTime);
            }
            m_currentFacing = transform.forward;

            if (Vector3.Distance(m_endPoint, transform.position) < 5f)
            {

                m_headToWitchesTower = false;
            }
        }

    }
    void _updateRotateUp()
    {
        // Pitches about the local right axis at RotateXSpeed degrees per second until the timer
        // reaches the drawn duration, then resets the flag and both timing fields.
        if (m_rotateUp)
        {
            m_rotateUpTimer += Time.deltaTime;
            if (m_rotateUpTimer < m_rotateUpTime)
            {
                transform.RotateAround(transform.position, transform.right, -(RotateXSpeed * Time.deltaTime));

            }
            if (m_rotateUpTimer >= m_rotateUpTime)
            {
                m_rotateUp = false;
                m_rotateUpTime = 0f;
                m_rotateUpTimer = 0f;

            }

        }
    }
    void _updateRotateDown()
    {
        if (m_rotateDown)
        {
            m_rotateDownTimer += Time.deltaTime;
            if (m_rotateDownTimer < m_rotateDownTime)
            {
                transform.RotateAround(transform.position, transform.right, RotateXSpeed * Time.deltaTime);

            }
            if (m_rotateDownTimer >= m_rotateDownTime)
            {
                m_rotateDown = false;
                m_rotateDownTime = 0f;
                m_rotateDownTimer = 0f;

            }

        }
    }
    void _updateRotateLeft()
    {
        if (m_rotateLeft)
        {
            m_rotateLeftTimer += Time.deltaTime;
            if (m_rotateLeftTimer < m_rotateLeftTime)
            {
                transform.RotateAround(transform.position, transform.up, -(RotateYSpeed * Time.deltaTime));

            }
            if (m_rotateLeftTimer >= m_rotateLeftTime)
            {
                m_rotateLeft = false;
                m_rotateLeftTime = 0f;
                m_rotateLeftTimer = 0f;

            }

        }
    }
    void _updateRotateRight()
    {
        if (m_rotateRight)
        {
            m_rotateRightTimer += Time.deltaTime;
            if (m_rotateRightTimer < m_rotateRightTime)
            {
                transform.RotateAround(transform.position, transform.up, RotateYSpeed * Time.deltaTime);

            }
            if (m_rotateRightTimer >= m_rotateRightTime)
            {
                m_rotateRight = false;
                m_rotateRightTime = 0f;
                m_rotateRightTimer = 0f;

            }

        }
    }

    /// <summary>
    /// Takes the distance to move this frame; Update passes Speed * Time.deltaTime.
    /// </summary>
    protected void _updateMoveToTarget(float distToTravel)
    {
        Vector3 targetPosition = transform.position;
        // Rotate object to face to the next position.
        Quaternion rotateTo = Quaternion.LookRotation(m_endPoint - targetPosition);


        // Within 1 degree the rotation snaps to the target; otherwise Slerp covers a fraction
        // RotateXSpeed * deltaTime of the remaining angle, so with RotateXSpeed 1 at 60 frames per
        // second about 1.7 percent is covered per frame.
        if (Quaternion.Angle(transform.rotation, rotateTo)<1f)
        {
            transform.rotation = rotateTo;
        }
        else
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, rotateTo, RotateXSpeed * Time.deltaTime);

        }

        _updateSin();

        // Forward movement is applied after the turn, so the step follows the updated facing.
        transform.position += transform.forward * distToTravel;
    }

    void _updateSin()
    {
        // Mathf.Sin reads m_theta as radians, and it wraps back to 0 only after passing 360.
        m_theta += (1f * Time.deltaTime);
        if(m_theta>360f)
        {
            m_theta = 0f;
        }
        float Sin =  Mathf.Sin(m_theta) * Frequency;
        Debug.Log("#SPIRIT#y=" + Sin);
        Vector3 v3 = new Vector3(0, Sin,0);
        // The offset is added each frame rather than assigned, so it acts as a vertical speed: at
        // m_theta near 1.57 the spirit rises by about Frequency * SinSpeed units per frame.
        transform.position += v3 * SinSpeed;
    }

}
