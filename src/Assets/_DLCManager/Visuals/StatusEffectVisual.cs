using UnityEngine;
using RALRENOR.Entities;

// Base class for all visual effects attached to status effects.
// When configuring a generic status effect in the inspector, if you need anything above this basic functionality
// that it provides you must create a subclass and override the methods you need to.
public abstract class StatusEffectVisual : MonoBehaviour
{
    // Called when the visual effect should be displayed.
    // parent is the status effect that the visual A) is attached to and B) initiated this call.
    public abstract void BeginVisual( Entity entity, StatusEffect parent, RALRENOR.StatusEffectArea area = null );

    // Called every frame when the visual is active.
    public abstract void UpdateVisual( float deltaTime, Entity entity );

    // Called when the visual effect should be turned off.
    public abstract void EndVisual( Entity entity );

    /// <summary>
    /// Applies a uniform scale to the visual. Subclasses may leave it empty.
    /// </summary>
    public abstract void SetVisualScale( float scale );
}
