/*
 * Proposes a Wizard play against an enemy tower: reading Weight after war begins asks tactics for
 * a ranged attack position and caches it, and GetPosition returns that cached spot.
 */
using UnityEngine;

namespace RALRENOR.AI
{
    class AttTowerByWizardAction : BaseAction
    {
        IGod m_god;
        AITactics m_tactics;
        Vector3? m_pos;

        public override CardName Card
        {
            get { return CardName.Wizard; }
        }

        public AttTowerByWizardAction(IGod god, AITactics tactics)
        {
            m_god = god;
            m_tactics = tactics;
        }

        public override Vector3? GetPosition()
        {
            return m_pos;
        }

        public override float Weight
        {
            get
            {
                if (m_god.WarBegun())
                {
                    m_pos = m_tactics.GetAttTowerRangedPos(m_god, EntityType.Tower);
                    // No ranged spot gives zero weight and leaves the cached position null.
                    if (m_pos.HasValue == false) return 0f;

                    return 1.1f;
                }
                return 0f;
            }
        }
    }
}
