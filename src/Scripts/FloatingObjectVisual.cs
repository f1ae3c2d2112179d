/*
 * Shows a spinning object floating just above an entity's health bar while a status effect lasts.
 * BeginVisual finds the health bar transform, from the unit renderer for units or from a
 * TowerHealthBar child otherwise. UpdateVisual then follows that transform each frame, so the
 * visual stays in place if no health bar was found.
 */
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Units.Renderers;
using UnityEngine;

public class FloatingObjectVisual : StatusEffectVisual
{
    public GameObject Visual;
    public float OffsetFromHealthBar = 0.1f;
    public float SpinSpeed = 10f;

    private Transform m_healthBarTransform;
    private StatusEffect m_statusEffect;

    public override void BeginVisual(Entity entity, StatusEffect parent, StatusEffectArea area = null)
    {
        if (Visual)
        {
            Visual.SetActive(true);
            m_statusEffect = parent;

            if (entity.IsA(EntityType.Unit))
            {
                Unit unit = entity as Unit;

                // Assumes the unit's renderer is a BasicUnitRenderer, because the cast yields null
                // for any other renderer.
                m_healthBarTransform = (unit.Renderer as BasicUnitRenderer).HealthBarPosition;
                Vector3 modifyingVector = m_healthBarTransform.position;
                modifyingVector.y += OffsetFromHealthBar;
                Visual.transform.position = modifyingVector;
            }
            else
            {
                TowerHealthBar towerHealthBar = entity.GetComponentInChildren<TowerHealthBar>();

                if (towerHealthBar)
                {
                    m_healthBarTransform = towerHealthBar.transform;
                    Vector3 modifyingVector = m_healthBarTransform.position;
                    modifyingVector.y += OffsetFromHealthBar;
                    Visual.transform.position = modifyingVector;
                }
            }
        }
    }

    public override void UpdateVisual(float deltaTime, Entity entity)
    {
        if (Visual && m_healthBarTransform)
        {
            // Uses Unity's Time.deltaTime rather than the deltaTime parameter, turning SpinSpeed
            // degrees per second about the object's up axis.
            Visual.transform.Rotate(Vector3.up, SpinSpeed * Time.deltaTime);

            Vector3 upPos = m_healthBarTransform.position;
            upPos.y += OffsetFromHealthBar;
            Visual.transform.position = upPos;
        }
    }

    public override void EndVisual(Entity entity)
    {

    }

    public override void SetVisualScale(float scale)
    {
        //Does nothing for now
    }
}
