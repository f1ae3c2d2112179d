/*
 * Replaces the shared material on a unit's swappable renderers with the Visual material while the
 * status effect is active, and later asks a MaterialSwapper to restore the originals. Before
 * swapping, BeginVisual clears and locks the renderer's flashes and clears its Y-clip material.
 * EndVisual unlocks the flashes. Subclasses hook the Y-clip step and animation events through the
 * two virtual methods. Nothing happens when Visual is unset or the entity is not a unit.
 */
using UnityEngine;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Units.Renderers;

public class ShaderSwapVisual : StatusEffectVisual, IAnimEventListener
{
    public Material Visual; // The material that will be applied to the target.

    private MaterialSwapper m_swapper;

    private StatusEffect m_statusEffect;

    protected Renderer[] m_Renderers; // The renderers that the effect will target.

    public override void BeginVisual( Entity entity, StatusEffect parent, StatusEffectArea area = null )
    {
        m_swapper = new MaterialSwapper();

        if (Visual)
        {
            m_statusEffect = parent;
            
            if (entity.IsA(EntityType.Unit))
            {
                Unit unit = (Unit)entity;
                unit.Renderer.ClearFlashes();
                unit.Renderer.LockFlashes(true);
                unit.Renderer.ClearYClipMaterial();
                m_Renderers = unit.Renderer.GetRenderersToSwap();
                // The swapper is given the renderers before their shared material is replaced.
                // EndVisual later calls RestoreSharedMatMaterial on this same swapper.
                if (m_Renderers != null)
                {
                    m_swapper.SetMaterialInstance(m_Renderers);
                    _setSharedMaterialInstance(Visual);
                    _setYClipOnVisualInstance(unit);
                }
            }
        }
    }

    protected void _setSharedMaterialInstance( Material mat )
    {
        // Null entries in the array are skipped; every other renderer receives the same material
        // object, not a copy.
        for (int i = 0; i < m_Renderers.Length; i++)
        {
            if (m_Renderers[i])
            {
                m_Renderers[i].sharedMaterial = mat;
            }
        }
    }

    /// <summary>
    /// Called only after the swap has been applied to a non-null renderer array; the base version
    /// does nothing.
    /// </summary>
    protected virtual void _setYClipOnVisualInstance( Unit unit )
    {
    }

    public override void UpdateVisual( float deltaTime, Entity entity )
    {
    }

    public override void EndVisual( Entity entity )
    {
        if (Visual && entity.IsA(EntityType.Unit))
        {
            // Only runs under the same Visual and unit conditions as BeginVisual, so flashes are
            // unlocked just where they were locked.
            m_swapper.RestoreSharedMatMaterial();
            ((Unit)entity).Renderer.LockFlashes(false);
        }
    }

    public override void SetVisualScale( float scale )
    {
    }

    /// <summary>
    /// Empty handler for IAnimEventListener; subclasses override it to react to named animation
    /// events.
    /// </summary>
    public virtual void EventTriggered(string eventName)
    {
    }
}
