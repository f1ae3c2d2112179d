/*
 * Plays a portal-framed entrance or exit for an attached object, then removes this holder.
 * SetParent puts the object under AnimatedObject. Enter spawns a scene-persistent portal at once,
 * while Exit spawns it only after PortalTimeDelay. In both cases Update counts up to PortalTime,
 * reparents the child to MyParent or the scene root, and destroys this holder and the portal. On
 * exit it destroys the child as well.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class GodEnterArena : MonoBehaviour
{
    public GameObject MyParent;
    public GameObject MyChild;
    public GameObject AnimatedObject;
    public GameObject PortalPrefab;

    /// <summary>
    /// The portal spawns this far below the holder; for a holder at y 5, it appears at y 3.
    /// </summary>
    public float PortalYOffset = -2.0f;
    public float PortalTime = 3.0f;
    public float PortalTimeDelay = 1.0f;

    private Animator m_anim;
    private bool m_running = false;
    private bool m_exiting = false;
    private float m_timer;
    private float m_portalDelayTimer;
    private Vector3 m_pos;
    private bool m_portalOut;
    private GameObject m_portal;


    private void Awake()
    {
        m_anim = GetComponent<Animator>();
    }

    public void SetParent(GameObject go)
    {
        if (!go)
        {
            return;
        }
        // The child is snapped onto AnimatedObject's origin, so it moves with the animated
        // transform.
        go.transform.parent = AnimatedObject.transform;
        MyChild = go;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
    }

    [Button]
    public void Enter()
    {
        m_pos = new Vector3(transform.position.x, transform.position.y + PortalYOffset, transform.position.z);
        
        m_portal = Instantiate(PortalPrefab, m_pos, Quaternion.identity);
        DontDestroyOnLoad(m_portal);

        m_running = true;
        if(m_anim)
        {
            m_anim.SetTrigger("Enter");
        }
        m_timer = 0;
    }

    [Button]
    public void Exit()
    {
        m_pos = new Vector3(transform.position.x, transform.position.y + PortalYOffset, transform.position.z);
        m_timer = 0;
        m_portalDelayTimer = 0;
        m_portalOut = false;
        m_running = true;
        m_exiting = true;
        if (m_anim)
        {
            m_anim.SetTrigger("Exit");
        }
    }

	// Use this for initialization
	void Start ()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
		if(m_running)
        {
            m_timer += Time.deltaTime;

            if(m_exiting)
            {
                m_portalDelayTimer += Time.deltaTime;
                // The null and flag checks allow at most one portal per exit, even if the spawned
                // portal destroys itself early.
                if (m_portalDelayTimer > PortalTimeDelay && m_portal == null && !m_portalOut)
                {
                    m_portal = Instantiate(PortalPrefab, m_pos, Quaternion.identity);
                    DontDestroyOnLoad(m_portal);
                    m_portalOut = true;
                }
            }

            // On exit the portal appears later than the timer started, so with PortalTimeDelay 1
            // and PortalTime 3 it lasts about 2 seconds.
            if (m_timer >= PortalTime)
            {
                m_timer = 0;
                if (MyChild != null)
                {
                    if (MyParent != null)
                    {
                        MyChild.transform.parent = MyParent.transform;
                    }
                    else
                    {
                        MyChild.transform.parent = null;
                    }
                    MyChild.transform.localPosition = Vector3.zero;
                    Destroy(this.gameObject);

                    // Destroy is deferred to the end of the frame, so MyChild is still reachable
                    // after this object's Destroy call.
                    if (m_exiting)
                    {
                        Destroy(MyChild.gameObject);
                    }
                }
                Destroy(m_portal.gameObject);
            }
        }
	}
}
