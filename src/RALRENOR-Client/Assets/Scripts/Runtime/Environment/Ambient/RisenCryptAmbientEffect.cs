/*
 * Rotates a child root by the spawn rotation and reports the effect's end when destroyed.
 */
using UnityEngine;

public class RisenCryptAmbientEffect : AmbientEffect
{
    public Transform RootForRotation;

    public override void SetupEffect(Vector3 rotation)
    {
        RootForRotation.Rotate(rotation);
    }
    
    private void OnDestroy()
    {
        _endEffect();
    }
}
