/*
 * Debris piece that falls under physics for CollisionTimeout seconds, then loses its rigidbody and
 * collider and, when ResizeGib is set, enables its ScaleOverTime component; the whole object is
 * destroyed ObjectTimeout seconds after Awake.
 */
using Kryz.CharacterStats;

using UnityEngine;

public class Gib : MonoBehaviour
{
    public bool ResizeGib;
    public float CollisionTimeout = 3.0f;
    public float ObjectTimeout = 5.0f;

    private bool m_disabledCollisions;
    private float m_currentTime;

    Rigidbody m_rigidbody;
    Collider m_collider;
    ScaleOverTime m_resizer;

    private void Awake()
    {
        gameObject.layer = 30;

        m_rigidbody = GetComponentInChildren<Rigidbody>();
        m_collider = GetComponentInChildren<Collider>();
        m_resizer = GetComponentInChildren<ScaleOverTime>();
        m_currentTime = 0;
        m_disabledCollisions = false;
        
        // Scheduled in Awake with the value at that moment, so it counts from spawn independently
        // of the collision timer.
        Destroy(gameObject, ObjectTimeout);
    }

    private void Update()
    {
        if (!m_disabledCollisions)
        {
            m_currentTime += Time.deltaTime;
            // Runs once: the flag stops the timer after the physics parts are removed.
            if (m_currentTime >= CollisionTimeout)
            {
                m_disabledCollisions = true;
                if (m_rigidbody)
                {
                    Destroy(m_rigidbody);
                }

                if (m_collider)
                {
                    Destroy(m_collider);
                }

                if (ResizeGib && m_resizer)
                {
                    m_resizer.enabled = true;
                }
            }
        }
    }
}
