/*
 * Reports whether any collider in layermask lies on the straight segment from from to to.
 */
using UnityEngine;

public static class PhysicsUtil
{
    public static bool Raycast(Vector3 from, Vector3 to, int layermask) {
        RaycastHit hit;
        float distance = MathUtil.Distance(from, to);
        return Physics.Raycast(from, to - from, out hit, distance, layermask);
    }
}
