/*
 * Drives an ambient chicken that wanders a nav mesh and can be roasted by a nearby blast. Awake
 * picks between the Animator and the instanced animator and hooks the walk movement's
 * point-reached callback, then Start makes the first random behaviour choice. Each frame Update
 * counts down m_idleWaitTimer and re-rolls a behaviour when it expires. Walking ends only when the
 * movement reports the waypoint reached. An external call to FaceDestiny freezes the chicken,
 * turns it toward the blast and, 1.5 seconds later, swaps its model for a roast prefab; after
 * that, the Roasted state makes Update skip all behaviour.
 */
using System;
using RALRENOR;
using RALRENOR.Gfx;
using UnityEngine;

public class AmbientChicken : AmbientEntity
{
    /// <summary>
    /// Static, so one setting applies to every chicken; it is read only in Awake, so it must be set
    /// before chickens awaken to have any effect.
    /// </summary>
    public static bool UseAnimInstancing = true;

    [Sirenix.OdinInspector.Required]
    public Animator Animator;
    public GameObject ChickenModel;
    public GameObject RoastChickenPrefab;
    public GameObject SkinnedRoot;

    /// <summary>
    /// Wwise event posted on this chicken's GameObject once, when it first starts facing a blast.
    /// </summary>
    public string RoastedWwiseEvent;
    public Color Color = Color.white;

    public enum ChickenBehaviour
    {
        Idle,
        Walking,
        Pecking,
        Fluttering,
        FacingDestiny,
        Roasted
    }

    /// <summary>
    /// The three chances are cumulative upper bounds on a 1–100 roll in _chooseBehaviour, so they
    /// must ascend; the defaults give walk about 14%, idle 25%, peck 35% and flutter the remaining
    /// 25%.
    /// </summary>
    public float WalkChance = 15.0f;
    public float IdleChance = 40.0f;
    public float PeckChance = 75.0f;

    /// <summary>
    /// Seconds left in the current idle-type behaviour or in the facing countdown; walking sets it
    /// to zero.
    /// </summary>
    protected float m_idleWaitTimer;
    private UnityEngine.Vector3 m_Destiny;
    private AmbientChicken.ChickenBehaviour m_currentBehaviour;
    protected AmbientNavMeshWalkMovement m_movement;
    protected Animator m_anim;
    protected AnimInst m_animInst;
    /// <summary>
    /// Ensures AnimInst.BeginAnimations runs once, on the first Update rather than in Awake.
    /// </summary>
    private bool m_animInstKicked;

    public AmbientChicken.ChickenBehaviour CurrentBehaviour { get { return this.m_currentBehaviour; } }

    private void Awake()
    {
        m_anim = Animator;
        m_animInst = GetComponentInChildren<AnimInst>();
        // Instancing is used only when both animators exist and the static switch is on; the
        // skinned mesh and Animator are then disabled, so only the instanced renderer draws the
        // chicken.
        if (m_anim && m_animInst && UseAnimInstancing)
        {
            m_anim.enabled = false;
            SkinnedMeshRenderer skr = GetComponentInChildren<SkinnedMeshRenderer>();
            if (skr)
            {
                skr.enabled = false;
            }
            // With m_anim null, every later SetTrigger call goes to the AnimInst only.
            m_anim = null;
            m_animInst.teamColour = Color;
        }

        // AmbientMovement must be an AmbientNavMeshWalkMovement: the as-cast yields null
        // otherwise, and the registration on the next line would throw.
        m_movement = AmbientMovement as AmbientNavMeshWalkMovement;
        m_movement.RegisterPointReachedHandler(_pointReachedHandler);

        // Gives a fixed 10-degree pitch about X and a whole-degree random yaw from 0 to 359, so
        // chickens placed together don't all face the same way.
        transform.eulerAngles = new Vector3(10.0f, UnityEngine.Random.Range(0, 360), 0);
    }

    private void Start()
    {
        _chooseBehaviour();
    }

    void Update()
    {
        // Deferred to the first frame and guarded by the flag, so instanced animation starts
        // exactly once.
        if (m_animInst && !m_animInstKicked)
        {
            m_animInst.BeginAnimations();
            m_animInstKicked = true;
        }

        // Roasted is terminal: no timer, behaviour choice or turning happens after it.
        if (m_currentBehaviour == ChickenBehaviour.Roasted)
            return;

        m_idleWaitTimer -= Time.deltaTime;
        if (m_idleWaitTimer <= 0.0f)
        {
            m_idleWaitTimer = 0.0f;
            // Walking is ended by _pointReachedHandler and FacingDestiny by _faceDestiny, so
            // neither is cut short by the timer.
            if (m_currentBehaviour != ChickenBehaviour.Walking && m_currentBehaviour != ChickenBehaviour.FacingDestiny)
            {
                _chooseBehaviour();
            }
        }

        // ok. now i am facing destiny
        if(m_currentBehaviour == ChickenBehaviour.FacingDestiny )
        {
            // This runs after the timer was clamped above, so on the frame the 1.5-second
            // countdown expires, the chicken is roasted in the same Update.
            _faceDestiny();
        }
    }
    void _faceDestiny()
    {
        Vector3 direction = m_Destiny - transform.position;
        // Turns at up to 10 radians per second; a maxMagnitudeDelta of 0 keeps the forward
        // vector's unit length. The direction includes height, so the chicken can pitch toward the
        // target.
        float rotateWeight = 10.0f * Time.deltaTime;

        Vector3 rotateTowardsResult = Vector3.RotateTowards(transform.forward, direction, rotateWeight, 0.0f);

        transform.rotation = Quaternion.LookRotation(rotateTowardsResult);

        // The countdown set by FaceDestiny has expired: the roast is spawned at the chicken's
        // position with a random mesh rotation, and the live model is hidden.
        if (m_idleWaitTimer <= 0.0f)
        {
            m_currentBehaviour = ChickenBehaviour.Roasted;
            var roast = GameObject.Instantiate(RoastChickenPrefab, transform.position, Quaternion.identity);
            roast.GetComponentInChildren<MeshRenderer>().gameObject.transform.rotation = UnityEngine.Random.rotation;
            ChickenModel.SetActive(false);
        }
    }

    public void FaceDestiny(Vector3 pos,float radius)
    {
        // The state check ignores repeat blasts on a chicken already facing or roasted, so its
        // countdown and sound aren't restarted.
        if(_caughtInBlast(pos, radius) && m_currentBehaviour != ChickenBehaviour.FacingDestiny && m_currentBehaviour != ChickenBehaviour.Roasted)
        {
            m_Destiny = pos;
            // Clearing the path and stopping the agent keeps the chicken in place while it turns
            // and waits.
            m_movement.Agent.ResetPath();
            m_movement.Agent.isStopped = true; 

            if (m_anim != null)
            {
                m_anim.SetTrigger("Flutter");
            }

            if (m_animInst != null)
            {
                m_animInst.SetTrigger("Flutter");
            }

            // This countdown decides how long the chicken faces the blast before _faceDestiny
            // roasts it.
            m_idleWaitTimer = 1.5f;
            m_currentBehaviour = ChickenBehaviour.FacingDestiny;


            AkSoundEngine.PostEvent(RoastedWwiseEvent,gameObject);
        }
    }

    private bool _caughtInBlast(Vector3 destinyPos, float damageRadius)
    {
        // The test is strict: a chicken exactly 5 units away from a blast of radius 5 is not
        // caught.
        if( Vector3.Distance(destinyPos, transform.position) < damageRadius)
        {
            return true;
        }
        return false;
    }

    protected virtual void _pointReachedHandler()
    {
        // The movement reports reached points in any state, but only a walking chicken re-rolls
        // its behaviour here; idle-type states wait for their timer.
        if (m_currentBehaviour == ChickenBehaviour.Walking)
        {
            _chooseBehaviour();
        }
    }

    private void _chooseBehaviour()
    {
        // The roll is from 1 to 100. Example with the defaults: a roll of 50 fails 15 and 40 but
        // passes 75, so the chicken pecks.
        float rng = UnityEngine.Random.Range(1.0f, 100.0f);

        if (rng <= WalkChance)
        {
            _setWalk();
        }
        else if (rng <= IdleChance)
        {
            _setIdle();   
        }
        else if(rng <= PeckChance)
        {
            _setPecking();
        }
        else if (rng <= 100.0f)
        {
            _setFluttering();
        }
    }

    protected virtual void _setIdle()
    {
        m_idleWaitTimer = UnityEngine.Random.Range(4.0f, 8.0f);
        m_currentBehaviour = ChickenBehaviour.Idle;

        if ((bool)m_anim)
        {
            m_anim.SetTrigger("Idle");
        }
        if ((bool)m_animInst)
        {
            m_animInst.SetTrigger("Idle");
        }
    }

    protected virtual void _setPecking()
    {
        m_idleWaitTimer = UnityEngine.Random.Range(5.0f, 10.0f);
        // Pecking, like fluttering, records the Idle state, so CurrentBehaviour never reports
        // Pecking or Fluttering; only the trigger and the timer length differ.
        m_currentBehaviour = ChickenBehaviour.Idle;

        if ((bool)m_anim)
        {
            m_anim.SetTrigger("Peck");
        }
        if ((bool)m_animInst)
        {
            m_animInst.SetTrigger("Peck");
        }
    }

    protected virtual void _setFluttering()
    {
        m_idleWaitTimer = UnityEngine.Random.Range(1.0f, 3.0f);
        m_currentBehaviour = ChickenBehaviour.Idle;

        if ((bool)m_anim)
        {
            m_anim.SetTrigger("Flutter");
        }
        if ((bool)m_animInst)
        {
            m_animInst.SetTrigger("Flutter");
        }
    }

    protected virtual void _setWalk()
    {
        // A zero timer is harmless here, because Update doesn't re-roll while Walking; the next
        // choice comes from the point-reached handler.
        m_idleWaitTimer = 0.0f;
        m_currentBehaviour = ChickenBehaviour.Walking;
        // GetRandomPos returns a nav-mesh-snapped point, or the current position if sampling
        // fails.
        m_movement.SetWayPoint(m_movement.GetRandomPos());

        if ((bool)m_anim)
        {
            m_anim.SetTrigger("Walk");
        }
        if ((bool)m_animInst)
        {
            m_animInst.SetTrigger("Walk");
        }
    }
}
