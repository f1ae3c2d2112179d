/*
 * Dash teleport whose destination is the pointer tip adjusted for the play area's current position
 * by GetCompensatedPosition; the target transform is ignored.
 */
using UnityEngine;
using VRTK;

public class RALRENOR_DashTeleport : VRTK_DashTeleport
{
    protected override Vector3 GetNewPosition(Vector3 tipPosition, Transform target, bool returnOriginalPosition)
    {
        if (returnOriginalPosition)
        {
            return tipPosition;
        }

        return GetCompensatedPosition(tipPosition, playArea.position);
    }
}
