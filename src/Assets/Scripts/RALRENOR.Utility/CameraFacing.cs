/*
 * Each frame, turns the object so its forward points opposite the camera's view direction, or
 * along it when reverseFace is set. Its up comes from the chosen axis in camera space. The camera
 * is taken once, in Awake.
 */
using UnityEngine;

/// <summary>
/// Rotates the attached game-object to face the camera.
/// Used for forcing an object to always face the camera
/// </summary>
public class CameraFacing : MonoBehaviour
{
    public enum Axis { up, down, left, right, forward, back };

    /// <summary>
    /// Private and unserialized, so it is only ever the Camera.main found in Awake; a camera added
    /// later is not picked up.
    /// </summary>
    Camera referenceCamera;
    public bool reverseFace = false;
    public Axis axis = Axis.up;

    public Vector3 GetAxis(Axis refAxis)
    {
        switch (refAxis)
        {
            case Axis.down:
                return Vector3.down;
            case Axis.forward:
                return Vector3.forward;
            case Axis.back:
                return Vector3.back;
            case Axis.left:
                return Vector3.left;
            case Axis.right:
                return Vector3.right;
        }

        // Axis.up, and any value not matched above, gives up.
        return Vector3.up;
    }

    void Awake()
    {
        if (!referenceCamera)
        {
            referenceCamera = Camera.main;
        }
    }

    void Update()
    {
        // The target lies one unit along the camera's back direction. LookAt therefore sets the
        // object's forward to the camera's backward, whatever the distance; reverseFace flips it
        // to match the camera's forward.
        Vector3 targetPos = transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.forward : Vector3.back);
        // The up hint is in camera space, so with Axis.up the object's roll follows the camera's
        // roll.
        Vector3 targetOrientation = referenceCamera.transform.rotation * GetAxis(axis);

        transform.LookAt(targetPos, targetOrientation);
    }
}
