using UnityEngine;

/// <summary>
/// An ambient creature that reacts to a Fire From Sky impact near it (FireFromSkyManager.OnSpellTriggered).
/// </summary>
public interface ISpellListener
{
    /// <summary>
    /// Receives the impact position and the radius the impact reaches.
    /// </summary>
    void SpellTriggered(Vector3 pos, float radius);
}
