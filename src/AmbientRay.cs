/*
 * Adds staggered wing animation to a boid. After a random start delay of up to 1.5 seconds it
 * triggers Flap, then alternates between Glide and Flap on random timers.
 */
using UnityEngine;

public class AmbientRay : AmbientBoid
{
    private float m_animOffset;
    private bool m_inited;
    private bool m_gliding = false;
    private float m_AnimTimer;
    private bool m_flapping = true;
    /// <summary>
    /// The first flap lasts 5 seconds; later durations are drawn at each switch.
    /// </summary>
    private float m_AnimTime = 5f;

    protected override void Awake()
    {
        base.Awake();

        m_animOffset = Random.Range(0f, 1.5f);
    }

    protected override void Update()
    {
        base.Update();

        m_animOffset -= Time.deltaTime;
        if(!m_inited && m_animOffset < 0f)
        {
            m_inited = true;
            m_animOffset = 0f;
            m_anim.SetTrigger("Flap");
        }

        if(m_inited)
        {
            m_AnimTimer += Time.deltaTime;
            if (m_AnimTimer > m_AnimTime)
            {              
                if(m_flapping)
                {
                    m_flapping = false;
                    m_gliding = true;
                    // Integer overload with an exclusive maximum, so glides last 5 to 14 whole
                    // seconds and later flaps 10 to 19.
                    m_AnimTime = Random.Range(5, 15);
                    m_AnimTimer = 0;
                    m_anim.SetTrigger("Glide");
                }
                else
                {
                    m_flapping = true;
                    m_gliding = false;
                    m_AnimTime = Random.Range(10, 20);
                    m_AnimTimer = 0;
                    m_anim.SetTrigger("Flap");
                }
            }
        
        }
    }

}
