/*
 * Swimming: after the base move, adds vertical then horizontal sine motion, then finishes the
 * step.
 */
using UnityEngine;

public class AmbientSwimMovement : AmbientMovement
{
    protected override void _updateMoveToTarget(float distToTravel)
    {
        base._updateMoveToTarget(distToTravel);

        _updateYSin();

        _updateXSin();

        _finalUpdate(distToTravel);
    }
}
