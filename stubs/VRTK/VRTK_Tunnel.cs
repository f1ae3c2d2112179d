// Stand-in for VRTK 3.x (VR Toolkit): the comfort vignettes (VRTK_TunnelOverlay and the older
// VRTK_TunnelEffect). Nothing is drawn; the settings are kept. Start and Update are left to the game's
// RALRENOR_TunnelOverlay, which declares its own.
using UnityEngine;

namespace VRTK
{
    public class VRTK_TunnelOverlay : MonoBehaviour
    {
        public float initialEffectSize = 0f;
        public float maximumEffectSize = 0.65f;
        public float featherSize = 0.1f;
        public float smoothingTime = 0.15f;
    }

    public class VRTK_TunnelEffect : MonoBehaviour
    {
    }
}
