/*
 * Drives an ambient pig as a timer-based state machine. Each behaviour sets m_idleWaitTimer, and
 * Update counts it down and picks a new random behaviour when it runs out. Walking is the
 * exception: it ends when the navmesh movement reports its waypoint reached. FaceDestiny, called
 * from outside with a blast point and radius, freezes a nearby ordinary pig and turns it toward
 * the point for 1.5 seconds. It then swaps in the demon model and animator, and the pig carries on
 * its normal cycle as a demon.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using RALRENOR;

public class AmbientPig : AmbientEntity
{
    public enum PigBehaviour
    {
        Idle,
        Walking,
        Splooting,
        Rolling,
        FacingDestiny,
        Roasted
    }

    /// <summary>
    /// These are cumulative thresholds on a 1 to 100 roll, not separate odds. With these defaults,
    /// a roll up to 15 walks, above 15 up to 40 idles, above 40 up to 75 sploots, and above 75
    /// rolls.
    /// </summary>
    public float WalkChance = 15f;
    public float IdleChance = 40f;
    public float LieChance = 75f;

    [Required]
    public Animator Animator;

    public GameObject PigModel;
    public GameObject DemonPigModel;
    public Animator DemonPigAnimator;

    public Vector2 IdleTimeRange;
    public Vector2 SplootTimeRange;
    public Vector2 RollTimeRange;

    public string RoastedWwiseEvent;
    public float PigMateMinDistance = 0.3f;
    public GameObject PigMate;
    public GameObject MutatePFX;
    public bool IsDemon;

    public PigBehaviour CurrentBehaviour { get { return m_currentBehaviour; } }

    protected float m_idleWaitTimer;

    private Vector3 m_Destiny;


    private PigBehaviour m_currentBehaviour;
    protected AmbientNavMeshWalkMovement m_movement;

    private void Awake()
    {
        // Expects the inherited AmbientMovement to be an AmbientNavMeshWalkMovement. The
        // registered handler is what ends Walking on arrival.
        m_movement = AmbientMovement as AmbientNavMeshWalkMovement;
        m_movement.RegisterPointReachedHandler(_pointReachedHandler);
        // Random yaw with a fixed 10 degree tilt about the x axis.
        transform.eulerAngles = new Vector3(10f, Random.Range(0, 360), 0f);
    }

    private void Start()
    {
        _chooseBehaviour();
    }

    private void Update()
    {
        if (m_currentBehaviour == PigBehaviour.Roasted)
        {
            return;
        }

        // idle wait
        m_idleWaitTimer -= Time.deltaTime;
        // The timer is clamped so a finished one stays at zero. Walking and FacingDestiny are
        // skipped here because they end through the point-reached handler and _faceDestiny.
        if (m_idleWaitTimer <= 0f)
        {
            m_idleWaitTimer = 0f;

            if ((m_currentBehaviour != PigBehaviour.Walking) && (m_currentBehaviour != PigBehaviour.FacingDestiny))
            {
                _chooseBehaviour();
            }

        }

        if(m_currentBehaviour == PigBehaviour.FacingDestiny)
        {
            _faceDestiny();

        }
    }

    private void _faceDestiny()
    {
        //Change Rotation
        Vector3 targetingDir = m_Destiny - transform.position;

        // Turns toward the blast point at up to 10 radians per second, without changing the
        // vector's length.
        var step = 10f * Time.deltaTime;
        Vector3 newDir = Vector3.RotateTowards(transform.forward, targetingDir, step, 0.0F);
        transform.rotation = Quaternion.LookRotation(newDir);

        // go to idle
        if (m_idleWaitTimer <= 0f)
        {
            _setIdle();
            PigModel.SetActive(false);
            DemonPigModel.SetActive(true);
            Animator = DemonPigAnimator;
            IsDemon = true;
            m_movement.Agent.isStopped = false;
        }
    }  

    public void FaceDestiny(Vector3 pos, float radius)
    {
        //Check the distance first.
        if(_caughtInBlast(pos, radius) && m_currentBehaviour != PigBehaviour.FacingDestiny && !IsDemon)
        {
            m_Destiny = pos;
            m_movement.Agent.ResetPath();
            m_movement.Agent.isStopped = true;
            Animator.SetTrigger("Idle");
            m_idleWaitTimer = 1.5f;
            m_currentBehaviour = PigBehaviour.FacingDestiny;
            MutatePFX.SetActive(true);
            if (!RoastedWwiseEvent.IsNullOrEmpty())
            {
                AkSoundEngine.PostEvent(RoastedWwiseEvent, gameObject);
            }

        }


    }

    private bool _caughtInBlast(Vector3 destinyPos, float damageRadius)
    {
        if(Vector3.Distance(destinyPos, transform.position) < damageRadius)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    protected virtual void _pointReachedHandler()
    {
        if (m_currentBehaviour == PigBehaviour.Walking)
        {
            _chooseBehaviour();
        }
    }

    private void _chooseBehaviour()
    {
        // The float range is inclusive, so the roll falls between 1 and 100 and the last branch
        // catches anything above LieChance.
        float rand = Random.Range(1f, 100f);

        if(rand <= WalkChance)
        {
            _setWalk();
        }
        else if(rand <= IdleChance)
        {
            _setIdle();
        }
        else if (rand <= LieChance)
        {
            _setSplooting();
        }
        else if (rand <= 100f)
        {
            _setRolling();
        }
    }

    protected virtual void _setIdle()
    {
        m_idleWaitTimer = Random.Range(IdleTimeRange.x, IdleTimeRange.y);
        m_currentBehaviour = PigBehaviour.Idle;
        Animator.SetTrigger("Idle");
    }

    protected virtual void _setSplooting()
    {
        m_idleWaitTimer = Random.Range(SplootTimeRange.x, SplootTimeRange.y);
        m_currentBehaviour = PigBehaviour.Splooting;
        Animator.SetTrigger("Sploot");
    }

    protected virtual void _setRolling()
    {
        // Rolling is replaced by walking when the pig is within PigMateMinDistance of PigMate on
        // the horizontal plane.
        if (!_isFarFromPigMate())
        {
            _setWalk();
            return;
        }

        m_idleWaitTimer = Random.Range(RollTimeRange.x, RollTimeRange.y);
        m_currentBehaviour = PigBehaviour.Rolling;
        Animator.SetTrigger("Roll");
    }

    private bool _isFarFromPigMate()
    {
        return MathUtil.DistanceXZ(transform.position, PigMate.transform.position) > PigMateMinDistance;
    }

    protected virtual void _setWalk()
    {
        // A zero timer leaves Update waiting; the next choice comes from _pointReachedHandler once
        // the waypoint is reached.
        m_idleWaitTimer = 0f;
        m_currentBehaviour = PigBehaviour.Walking;
        m_movement.SetWayPoint(m_movement.GetRandomPos());
        Animator.SetTrigger("Walk");
    }
}
