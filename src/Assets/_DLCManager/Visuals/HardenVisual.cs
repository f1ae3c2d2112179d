/*
 * Extends the material-swap visual so that a unit under the effect also has harden mode switched
 * on in its renderer. If the unit is still spawning, it also gets a temporary Y-clip material,
 * which is restored once the renderer reports that spawning is complete. On end, it spawns an
 * optional shatter effect at the entity and turns harden mode off again.
 */
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Units.Goals;
using UnityEngine;
using RALRENOR.Units.Renderers;

public class HardenVisual : ShaderSwapVisual
{
    public GameObject ShatterEffect;

    private Unit m_unit;
    private MaterialSwapper m_sinkSwapper;

    public override void BeginVisual( Entity entity, StatusEffect parent, StatusEffectArea area = null )
    {
        base.BeginVisual(entity, parent, area);

        if (entity is Unit)
        {
            // Harden mode is toggled only when the unit's renderer is a BasicUnitRenderer; a unit
            // with any other renderer gets the material swap alone.
            BasicUnitRenderer unitRenderer = (entity as Unit).Renderer as BasicUnitRenderer;
            if (unitRenderer != null)
            {
                unitRenderer.SetHardenEnabled(true);
            }
        }
    }

    public override void EndVisual( Entity entity )
    {
        base.EndVisual(entity);

        if (ShatterEffect)
        {
            // DontDestroyOnLoad keeps the shatter instance alive across scene loads; it is not
            // parented to the entity, so it stays in the world after the entity is removed.
            DontDestroyOnLoad(Instantiate(ShatterEffect, entity.transform.position, Quaternion.identity));
        }

        if (entity is Unit)
        {
            BasicUnitRenderer unitRenderer = (entity as Unit).Renderer as BasicUnitRenderer;
            if (unitRenderer != null)
            {
                unitRenderer.SetHardenEnabled(false);
            }
        }
    }

    protected override void _setYClipOnVisualInstance( Unit unit )
    {
        // Only applies while the unit's current goal is a SpawnGoal and its renderer uses Y-clip.
        // The listener registered here is removed again in EventTriggered.
        if (unit.Renderer.UsesYClip() && unit.GetGoalSelector().CurrentGoal is SpawnGoal)
        {
            // A second swapper is set up on the same renderers, so that EventTriggered can call
            // RestoreSharedMatMaterial on it once spawning finishes, separately from the base
            // class's swapper.
            m_sinkSwapper = new MaterialSwapper();
            m_sinkSwapper.SetMaterialInstance(m_Renderers);
            m_unit = unit;
            m_unit.Renderer.AddAnimEventListener("SpawnComplete", this);
            m_unit.Renderer.SetYClipMaterial("RALRENOR/Effects/HardenYClip");
        }
    }

    public override void EventTriggered(string eventName) {
        if (eventName == "SpawnComplete") {
            m_sinkSwapper.RestoreSharedMatMaterial();
            m_unit.Renderer.RemoveAnimEventListener("SpawnComplete", this);
        }
    }
}
