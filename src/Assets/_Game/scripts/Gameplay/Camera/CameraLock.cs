/*
 * Moves and turns a transform supplied by the caller so it trails a target at a set distance
 * behind it, easing toward that pose by a factor adjusted for frame time. The caller passes the
 * transform and the lerp strength on every call. Nothing happens while the target is destroyed or
 * inactive.
 */
using UnityEngine;

public class CameraLock
{
    public Transform Target
    {
        get;
        private set;
    }

    public float Distance;

    public CameraLock(Transform target, float distance)
    {
        Target = target;
        Distance = distance;
    }

    public void UpdateCameraLock(Transform outTransform, float lerp)
    {
        if(Valid == false)
        {
            return;
        }

        Transform target = Target;
        Vector3 targetPos = target.position;
        Vector3 posOffset = targetPos - (target.forward*Distance);

        Quaternion outRotation = outTransform.localRotation;
        Quaternion targetRotation = Quaternion.identity;

        // At (near) zero distance the transform sits on the target, so a LookAt would have no
        // direction and the target's own rotation is copied instead.
        if ( Distance <= 0.001f )
        {
            targetRotation = target.rotation;
        }
        else
        {
            // LookAt is used only to compute the wanted rotation; the rotation saved in
            // outRotation is the Slerp start, so the turn is eased rather than snapped.
            outTransform.LookAt(targetPos);
            targetRotation = outTransform.localRotation;
        }

        lerp = MathUtil.LerpFactor(lerp, Time.deltaTime);
        lerp = Mathf.Clamp01(lerp);

        outTransform.position = Vector3.Lerp(outTransform.position, posOffset, lerp);
        outTransform.localRotation = Quaternion.Slerp(outRotation, targetRotation, lerp);
    }

    public bool Valid => Target && Target.gameObject.activeInHierarchy;
}
