/*
 * A BasicUnitRenderer that forwards harden and freeze changes to a cocoon, when one has been
 * assigned through SetCocoonInstance. It also stops two looping sound events when the unit pops
 * out. The base behaviour always runs first, and the cocoon calls are skipped while no live cocoon
 * is set.
 */
using UnityEngine;

namespace RALRENOR.Units.Renderers
{
    public class UndyingHorrorRenderer : BasicUnitRenderer
    {
        private Entities.UndyingHorrorCocoon m_cocoonInstance;

        public override void SetHardenEnabled(bool enabled)
        {
            base.SetHardenEnabled(enabled);
            // Unity's object check also skips a cocoon whose object has been destroyed.
            if (m_cocoonInstance)
                m_cocoonInstance.Harden(enabled);
        }

        public void SetCocoonInstance(Entities.UndyingHorrorCocoon cocoon)
        {
            // Assigning null detaches the cocoon, so later harden and freeze calls affect only the
            // base renderer.
            m_cocoonInstance = cocoon;
        }

        public override void Freeze(bool freeze)
        {
            base.Freeze(freeze);
            if (m_cocoonInstance)
                m_cocoonInstance.Freeze(freeze);
        }

        public override void PopOut(float time, AnimationCurve curve)
        {
            base.PopOut(time, curve);

            // Manually stop the sounds on destroy since these are modified post-spawn.
            if (m_unit)
            {
                // The stop events are posted on the unit's GameObject, and are skipped when m_unit
                // is missing or destroyed.
                AkSoundEngine.PostEvent("Stop_Undying_Horror_Heartbeat_Loop", m_unit.gameObject);
                AkSoundEngine.PostEvent("Stop_Undying_Horror_Wings_Flap_Loop", m_unit.gameObject);
            }
        }
    }
}
