using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Keeps this unit standing still while it is within IDLE_RADIUS of a friendly unit it would
    /// otherwise follow.
    /// </summary>
    internal class IdleByFriendlyAttackingUnitGoal : BaseUnitGoal
    {
        private readonly bool m_preferMobileUnit;
        private const float IDLE_RADIUS = 0.5f;
        private static int s_idleHash = 2081823275;

        private int m_oldPriority;
        private Unit m_unitToIdleAround;
        private const int PRIORITY = 99;

        public IdleByFriendlyAttackingUnitGoal(Entity owner, bool preferMobileUnit = false) : base(owner)
        {
            m_preferMobileUnit = preferMobileUnit;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_idleHash);
            // Pathing is stopped so the unit stays put for as long as it idles.
            m_unit.PathStop();

            // Change the obstacle avoidance priority while waiting so others can push this unit out of the way
            m_oldPriority = m_unit.PathGetAvoidancePriority();
            m_unit.PathSetAvoidancePriority(PRIORITY);
        }

        public override void Update(float delta)
        {
            // do nothing
        }

        public override void End()
        {
            base.End();

            // The avoidance priority saved in Begin is restored, so the raised yield-priority only
            // lasts while idling.
            m_unit.PathSetAvoidancePriority(m_oldPriority);
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            // Only CanBegin waits for the load-balancer step. CanStillBeUsed re-checks every call,
            // so an active idle ends as soon as its condition fails.
            if (!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            return _canBeUsed();
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }

            return _canBeUsed();
        }

        private bool _canBeUsed()
        {
            BaseUnitGoal currentGoal = m_unitToIdleAround == null ? null : m_unitToIdleAround.GetGoalSelector().CurrentGoal as BaseUnitGoal;

            // A new unit is found when the current one is missing or destroyed, or when its
            // current goal reports CanFollow false.
            if (m_unitToIdleAround == null || m_unitToIdleAround.IsDestroyed() || (currentGoal != null && !currentGoal.CanFollow()))
            {
                // The std unit to idle around doesn't exist (or the unit we're supposed to idle around no longer wants to follow us), so find a new one
                m_unitToIdleAround = m_unit.GetBestUnitToFollow(GetCachedAgentType(), null, m_unit.CurrentBattleStats.UnitChargeRange);
            }

            // If we are supposed to prefer idling around mobile units, swap over to them if we can, but don't do this every frame
            if (m_preferMobileUnit && m_unitToIdleAround != null && !FollowAttackingUnitGoal.IsMobile(m_unitToIdleAround))
            {
                Unit unitToFollow = FollowAttackingUnitGoal.GetBestUnitToFollow(m_unit, m_preferMobileUnit);

                if (unitToFollow != null && FollowAttackingUnitGoal.IsMobile(unitToFollow))
                {
                    m_unitToIdleAround = unitToFollow;
                }
            }

            // The goal only holds while within 0.5 units of the chosen unit. Once it drifts
            // further, the goal ends and following can take over.
            return m_unitToIdleAround != null && MathUtil.WithinDistance(m_unit.GetPos(), m_unitToIdleAround.GetPos(), IDLE_RADIUS);
        }
    }
}
