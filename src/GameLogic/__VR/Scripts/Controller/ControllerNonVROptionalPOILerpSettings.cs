/*
 * Editor-created asset holding an animation curve and a duration for an optional interpolation.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/ControllerNonVROptionalPOILerpSettings")]
public class ControllerNonVROptionalPOILerpSettings : ScriptableObject
{
    public AnimationCurve LerpCurve;
    public float LerpTime = 1.0f;
}
