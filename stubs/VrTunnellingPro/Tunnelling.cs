// Stand-in for VR Tunnelling Pro (Sigtrap): the comfort vignette driven by a motion target. Nothing is drawn;
// the settings are kept.
using UnityEngine;

namespace Sigtrap.VrTunnellingPro
{
    public class Tunnelling : MonoBehaviour
    {
        public Transform motionTarget;
        public Color effectColor = Color.black;
        public float effectCoverage = 0.75f;
        public float effectFeather = 0.1f;
    }
}
