/*
 * Editor-created asset of tuning values for non-VR camera control: a curve, look and bounding
 * toggles, movement and rotation speeds, height and horizontal limits, and interpolation and reset
 * durations.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/ControllerNonVRSettings")]
public class ControllerNonVRSettings : ScriptableObject
{
    public AnimationCurve LerpCurve;

    public bool SnapLook = true;
    public bool BoundingBox = true;
    public bool AllowPauseMovement;

    public float CameraSpeed = 20;
    public float CameraRotSpeed = 25;

    public float MinHeight = 1.0f; 
    public float MaxHeight = 2.0f;
    public float MaxX = 10; 
    public float MaxZ = 8;

    public float TowerCameraLerpTime = 0.2f;
    public float RealmCameraLerpTime = 1.0f;
    public float CameraTransitionResetTime = 5.0f;
}
