/*
 * Keeps a unit idle beside the tower that GetBestTowerToReturn picks for it. The goal begins only
 * when the unit is within IDLE_RADIUS of that tower. Begin stops pathing, plays idle and raises
 * avoidance priority to 99, and End restores the saved priority. While idling, each Update turns
 * the unit to face away from the tower.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    internal class IdleByTowerGoal : BaseUnitGoal
    {
        /// <summary>
        /// For example, a unit 0.8 from the tower can idle here; one 1.2 away cannot.
        /// </summary>
        private const float IDLE_RADIUS = 1f;
        private int m_prevPriority;
        private Tower m_towerToHeadTo;

        private EntityType m_type;
        private static int s_idleHash = 2081823275;

        public IdleByTowerGoal(Entity owner, EntityType type) : base(owner)
        {
            m_type = type;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_idleHash);
            m_unit.PathStop();

            // The previous priority is saved so End can restore it exactly.
            m_prevPriority = m_unit.PathGetAvoidancePriority();
            m_unit.PathSetAvoidancePriority(99);
        }

        public override void Update(float delta)
        {
            _rotateAwayFromEngagedEntity(delta);
        }

        public override void End()
        {
            base.End();
            m_unit.PathSetAvoidancePriority(m_prevPriority);
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            m_towerToHeadTo = m_unit.GetBestTowerToReturn(GetCachedAgentType(), m_type);

            return m_towerToHeadTo != null && MathUtil.WithinDistance(m_unit.GetPos(), m_towerToHeadTo.GetPos(), IDLE_RADIUS);
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }

            // A new tower is chosen only when the current one has been destroyed; the distance
            // check below then decides whether idling continues.
            if (m_towerToHeadTo != null && m_towerToHeadTo.IsDestroyed())
            {
                m_towerToHeadTo = m_unit.GetBestTowerToReturn(GetCachedAgentType(), m_type);
            }

            return m_towerToHeadTo != null && MathUtil.WithinDistance(m_unit.GetPos(), m_towerToHeadTo.GetPos(), IDLE_RADIUS);
        }
        
        protected void _rotateAwayFromEngagedEntity(float delta)
        {
            Vector3 vecToTarget = m_towerToHeadTo.transform.position - m_unit.GetPos();
            vecToTarget.y = 0;

            // The vector is flipped so the unit turns to face away from the tower rather than
            // toward it.
            vecToTarget *= -1;

            Vector3 toApply = Vector3.Lerp(m_unit.GetForwardDirection(), vecToTarget, delta * m_unit.CurrentBattleStats.TurnSpeed);

            m_unit.SetDirection(toApply.normalized);
        }
    }
}
