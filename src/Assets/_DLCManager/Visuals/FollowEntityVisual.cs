using RALRENOR;
using RALRENOR.Entities;
using UnityEngine;

/// <summary>
/// Shows VisualPrefab as a child of the entity so it follows it. On end, emission stops and the
/// instance is destroyed after DeleteDelay so live particles can finish.
/// </summary>
public class FollowEntityVisual : StatusEffectVisual
{

    public GameObject VisualPrefab; // A particle system prefab that we will use to render the effect.

    public float HeightOffset = 0.1f;

    public float DeleteDelay = 0.5f;

    private Entity m_entity;

    private GameObject m_visual; // An instance of the above prefab (so we can manipulate it).

    public override void BeginVisual( Entity entity, StatusEffect parent, StatusEffectArea area = null )
    {
        m_entity = entity;
        // The instance is parented under the entity, so destroying the entity destroys it too.
        m_visual = Instantiate(VisualPrefab, entity.transform);
        m_visual.transform.localPosition = Vector3.up * HeightOffset;
    }

    public override void UpdateVisual( float deltaTime, Entity entity )
    {
    }

    public override void EndVisual( Entity entity )
    {
        // Must follow BeginVisual, since m_visual is only assigned there.
        ParticleSystem particleSystem = m_visual.GetComponentInChildren<ParticleSystem>();

        if (particleSystem)
        {
            // Stop(true) also stops child systems. Particles already emitted keep playing until
            // DeleteDelay runs out.
            particleSystem.Stop(true);
        }

        Destroy(m_visual, DeleteDelay);
    }

    public override void SetVisualScale( float scale )
    {
        if (m_visual)
        {
            m_visual.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
