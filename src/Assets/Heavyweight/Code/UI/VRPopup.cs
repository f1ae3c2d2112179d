using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI
{
    /// <summary>
    /// A base class for a simple world space 2D arm popup item
    /// </summary>
    public class VRPopup : MonoBehaviour
    {
        /// <summary>
        /// Settings only; this base class has no behaviour of its own.
        /// </summary>
        public float Duration;
        public float DistanceFromCamera;
        public float CameraAngleAdjust;
        public string VoiceEvent;
    }
}
