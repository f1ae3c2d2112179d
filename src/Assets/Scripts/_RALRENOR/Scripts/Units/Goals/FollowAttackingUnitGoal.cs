/*
 * Picks a nearby unit whose current goal allows following and engages it, refreshing the choice
 * each update. GetBestUnitToFollow scans the units returned within the owner's charge range and
 * keeps only those passing _canFollowEntity. _updateEntityToEngage decides whether to swap the
 * held unit for that candidate, and Update hands the result to the unit's EngageEntity. When
 * preferMobileUnit is set, units with a positive max speed win over stationary ones, and a
 * stationary pick is dropped once a mobile one appears.
 */
using System;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Util;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RALRENOR.Units.Goals
{
    class FollowAttackingUnitGoal : BaseUnitGoal
    {
        private static int s_walkHash = Animator.StringToHash("isWalking");
        private Entity m_bestEntityToEngage;
        /// <summary>
        /// When true, mobile candidates are favoured and a held target is kept unless a better one
        /// appears; when false, the latest candidate always replaces the held one.
        /// </summary>
        private readonly bool m_preferMobileUnit;

        public FollowAttackingUnitGoal(Entity owner, bool preferMobileUnit = false) : base(owner)
        {
            m_preferMobileUnit = preferMobileUnit;
        }
    
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_walkHash, 1, false);
        }

        public override Entity GetEngagedEntity()
        {
            return m_bestEntityToEngage;
        }

        public override void Update(float delta)
        {
            // Selection runs every update, so the engaged unit can change from frame to frame.
            _updateEntityToEngage();
            if (m_bestEntityToEngage != null)
            {
                m_unit.EngageEntity(this, m_bestEntityToEngage);
            }
        }

        public override void End()
        {
            base.End();
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }
            
            if (!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }
            
            if (m_bestEntityToEngage == null)
            {
                _updateEntityToEngage();
            }
            
            return m_bestEntityToEngage != null;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }
            
            // The held unit is re-checked if it is missing, destroyed, out of range, no longer
            // followable, or stationary while mobile units are preferred.
            if (m_bestEntityToEngage == null || m_bestEntityToEngage.IsDestroyed() || 
                (!m_unit.IsEntityWithinEngagementRange(m_bestEntityToEngage, -1)) 
                || !_canFollowEntity(m_bestEntityToEngage)
                || (!IsMobile(m_bestEntityToEngage) && m_preferMobileUnit))
            {
                _updateEntityToEngage();
            }
            
            return m_bestEntityToEngage != null;
        }

        private void _updateEntityToEngage()
        { 
            Unit unitToProtect = GetBestUnitToFollow(m_unit, m_preferMobileUnit);
            if (unitToProtect != null)
            {
                // With preferMobileUnit false, the second test is true, so the candidate always
                // replaces the held unit. With it true, the held unit stays unless it is null,
                // destroyed, out of range, unfollowable, or stationary while the candidate moves.
                // Example: holding stationary A with mobile candidate B makes IsMobile(B) &&
                // !IsMobile(A) true, so B is taken.
                if (m_bestEntityToEngage == null || !m_preferMobileUnit || 
                    m_bestEntityToEngage.IsDestroyed() ||
                    !m_unit.IsEntityWithinEngagementRange(m_bestEntityToEngage, -1) ||
                    !_canFollowEntity(m_bestEntityToEngage) ||
                    IsMobile(unitToProtect) && !IsMobile(m_bestEntityToEngage))
                { 
                    m_bestEntityToEngage = unitToProtect;
                }
            }
            else
            {
                m_bestEntityToEngage = null;
            }
        }

        /// <summary>
        /// Makes two passes over the same results. The first returns the first followable unit that
        /// is mobile, or any followable unit when mobility is not preferred. The second falls back
        /// to the first followable unit of any speed. Example with preferMobileUnit true and
        /// results [A stationary, B mobile], both followable: the first pass skips A and returns B,
        /// and with only A present the second pass returns A. Returns null when nothing is
        /// followable.
        /// </summary>
        public static Unit GetBestUnitToFollow(Unit unit, bool preferMobileUnit)
        {
            float maxRange = unit.CurrentBattleStats.UnitChargeRange;
            var withinRangeParams = new EntityManager.WithinRangeParams(false, 0, unit.GetCachedAgentType(), 
                null, -1, false);

            int foundCount;
            var entitiesInRange = EntityManager.Instance.GetEntitiesWithinRange(out foundCount,
                unit.OwnerGod, unit.GetPos(), maxRange, EntityType.Unit, withinRangeParams);

            for (int i = 0; i < foundCount; i++)
            {
                // The query asked only for EntityType.Unit, which this cast relies on.
                Unit possibleUnitToProtect = (Unit) entitiesInRange[i];

                if (_canFollowEntity(possibleUnitToProtect))
                {
                    if (!preferMobileUnit || IsMobile(entitiesInRange[i]))
                    {
                        return possibleUnitToProtect;
                    }
                }
            }

            for (int i = 0; i < foundCount; i++)
            {
                Unit possibleUnitToProtect = (Unit) entitiesInRange[i];

                if (_canFollowEntity(possibleUnitToProtect))
                {
                    return possibleUnitToProtect;
                }
            }

            return null;
        }
        
        public override void Pause()
        {
            base.Pause();
            m_unit.PathDisable();
        }

        public override void Resume()
        {
            base.Resume();
            m_unit.PathEnable();
            
            if (!CanStillBeUsed())
            {
                return;
            }
            
            Begin(ref m_context);
        }

        /// <summary>
        /// Rejects sentry units and units with no current goal, and otherwise defers to that goal's
        /// CanFollow. The entity must be a Unit whose current goal is a BaseUnitGoal, or the casts
        /// throw.
        /// </summary>
        private static bool _canFollowEntity(Entity entity)
        {
            Unit possibleUnitToProtect = (Unit) entity;
            if (possibleUnitToProtect.CurrentKeywordStats.Sentry)
            {
                return false;
            }
            
            return possibleUnitToProtect.GetGoalSelector().CurrentGoal != null
                   && ((BaseUnitGoal) possibleUnitToProtect.GetGoalSelector().CurrentGoal).CanFollow();
        }         


        public static bool IsMobile(Entity entity)
        {
            // Mobility is judged purely by a current max speed above zero.
            return entity.CurrentBattleStats.MaxSpeed > 0;
        }
    }
}
