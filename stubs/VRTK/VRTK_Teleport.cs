// Stand-in for VRTK 3.x (VR Toolkit): the teleporters the game subclasses (RALRENOR_DashTeleport,
// RALRENOR_HeightAdjustTeleport override GetNewPosition). No headset is present: the headset offset used for
// position compensation is zero unless a headset transform is set, and the play area is the transform given
// to playArea (none by default).
using UnityEngine;

namespace VRTK
{
    public class VRTK_BasicTeleport : MonoBehaviour
    {
        public bool headsetPositionCompensation = true;

        protected Transform headset;
        protected Transform playArea;

        /// <summary>Moves the play area so that the headset ends over the given destination.</summary>
        public virtual void ForceTeleport(Vector3 destinationPosition, Quaternion? destinationRotation = null)
        {
            if (playArea == null)
            {
                return;
            }
            playArea.position = GetNewPosition(destinationPosition, null, false);
            if (destinationRotation.HasValue)
            {
                playArea.rotation = destinationRotation.Value;
            }
        }

        protected virtual Vector3 GetNewPosition(Vector3 tipPosition, Transform target, bool returnOriginalPosition)
        {
            if (returnOriginalPosition)
            {
                return tipPosition;
            }
            Vector3 offset = playArea != null ? playArea.position : tipPosition;
            return GetCompensatedPosition(tipPosition, offset);
        }

        /// <summary>The destination in x/z less the headset's offset from the play area; y from the given offset.</summary>
        protected virtual Vector3 GetCompensatedPosition(Vector3 givenPosition, Vector3 givenOffset)
        {
            float newX = givenPosition.x;
            float newZ = givenPosition.z;
            if (headsetPositionCompensation && headset != null && playArea != null)
            {
                newX -= headset.position.x - playArea.position.x;
                newZ -= headset.position.z - playArea.position.z;
            }
            return new Vector3(newX, givenOffset.y, newZ);
        }
    }

    public class VRTK_HeightAdjustTeleport : VRTK_BasicTeleport
    {
        protected override Vector3 GetNewPosition(Vector3 tipPosition, Transform target, bool returnOriginalPosition)
        {
            Vector3 basePosition = base.GetNewPosition(tipPosition, target, returnOriginalPosition);
            if (!returnOriginalPosition)
            {
                basePosition.y = tipPosition.y;
            }
            return basePosition;
        }
    }

    public class VRTK_DashTeleport : VRTK_HeightAdjustTeleport
    {
    }
}
