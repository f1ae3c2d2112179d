/*
 * Passes trigger hits from a collider on this object or its children to the Trap found above it.
 * It also exposes that collider's bounds and a uniform scale setter.
 */
using UnityEngine;
using RALRENOR;

public class TrapTrigger : MonoBehaviour
{
    private Collider m_collider;
    private Trap m_parentTrap;

    public void Awake()
    {
        m_collider = GetComponentInChildren<Collider>();
        m_parentTrap = GetComponentInParent<Trap>();
    }

    public void OnTriggerEnter(Collider other)
    {
        m_parentTrap.TrapTriggered(other);
    }

    public Bounds GetTriggerBounds()
    {
        return m_collider.bounds;
    }

    public void SetTriggerScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
