// Stand-in for VR Tunnelling Pro (Sigtrap): the comfort vignette driven by a motion target. Nothing is drawn;
// the settings are kept.
using UnityEngine;

namespace Sigtrap.VrTunnellingPro
{
    public class Tunnelling : MonoBehaviour
    {
        public Transform motionTarget;
    }
}
