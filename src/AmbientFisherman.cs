/*
 * Plays a stationary fisherman's idle animation loop. Awake switches to the instanced animator
 * when one is present, hiding the skinned model. Update counts down a timer and, when it expires,
 * picks an "Adjust" or "Idle" trigger with a new random duration.
 */
using System;
using RALRENOR;
using RALRENOR.Gfx;
using UnityEngine;

public class AmbientFisherman : AmbientEntity
{
    /// <summary>
    /// Static, so it applies to every fisherman; it is read only in Awake.
    /// </summary>
    public static bool UseAnimInstancing = true;

    [Sirenix.OdinInspector.Required]
    public Animator Animator;
    public GameObject SkinnedRoot;

    private float m_animTimer;
    private Animator m_anim;
    private AnimInst m_animInst;
    private bool m_animInstKicked;

    void Awake()
    {
        m_anim = Animator;
        m_animInst = GetComponentInChildren<AnimInst>();
        // Unlike the chicken, this checks only the AnimInst, so the Animator must be assigned when
        // instancing is on.
        if(m_animInst && UseAnimInstancing)
        {
            m_anim.enabled = false;
            SkinnedMeshRenderer skr = GetComponentInChildren<SkinnedMeshRenderer>();
            if (skr)
            {
                skr.enabled = false;
            }
            m_anim = null;
            // Disables the whole skinned hierarchy, not just its renderer.
            if (SkinnedRoot)
            {
                SkinnedRoot.SetActive(false);
            }
        }
    }

    void Update()
    {
        if(m_animInst && !m_animInstKicked)
        {
            m_animInst.BeginAnimations();
            m_animInstKicked = true;
        }

        // The timer starts at zero, so the first Update already picks an animation.
        m_animTimer -= Time.deltaTime;
        if (m_animTimer <= 0.0f)
        {
            _choooseBehaviour();
        }
    }

    void _choooseBehaviour()
    {
        // The integer roll is 1 to 99, so "Adjust" wins 50 times in 99 and lasts 4–6 s; "Idle"
        // lasts 10–20 s.
        if (UnityEngine.Random.Range(1, 100) <= 50.0f)
        {
            if (m_anim != null)
            {
                m_anim.SetTrigger("Adjust");
            }
            if (m_animInst != null)
            {
                m_animInst.SetTrigger("Adjust");
            }

            m_animTimer = UnityEngine.Random.Range(4.0f, 6.0f);
        }
        else
        {
            if (m_anim != null)
            {
                m_anim.SetTrigger("Idle");
            }
            if (m_animInst != null)
            {
                m_animInst.SetTrigger("Idle");
            }

            m_animTimer = UnityEngine.Random.Range(10.0f, 20.0f);
        }
    }
}
