/*
 * Height-adjust teleport whose destination is the pointer tip adjusted for the play area's
 * position, with the target transform ignored.
 */
using UnityEngine;
using VRTK;

public class RALRENOR_HeightAdjustTeleport : VRTK_HeightAdjustTeleport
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
