/*
 * Chooses the nearest eligible unit or tower, turns toward it and attacks on a timer. CanBegin
 * searches for a target through the filter chain, and CanStillBeUsed keeps the current target or
 * searches again. Begin registers for the "meleeAttack" and "attackFinished" animation events and
 * seeds the timer. Update counts the timer down, then _performAttack starts the swing and sets
 * m_attacking. The "meleeAttack" event lands damage through _attackLanded, and "attackFinished"
 * clears m_attacking so the countdown resumes. End stores the remaining time in the context so the
 * next attack goal can carry it over.
 */
using System;
using System.Collections.Generic;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    public class AttackEntityGoal : BaseUnitGoal, IAnimEventListener, ITargetEntityGoal
    {
        /// <summary>
        /// Animator state hashes passed to SetAnim. Subclasses can replace the attack hash through
        /// m_overwrittenAttackHash.
        /// </summary>
        protected static int s_attackHash = 1080829965;
        protected static int s_idleHash = 2081823275;

        /// <summary>
        /// The chain always starts with the ignore-list check. The unit-defined filter and any
        /// AddToFilter filters are ANDed after it.
        /// </summary>
        private Func<RALRENOR.Entities.Entity, bool> m_combinedFilter;

        /// <summary>
        /// Null or destroyed entries are pruned lazily, each time the filter runs.
        /// </summary>
        protected List<RALRENOR.Entities.Entity> m_entitiesToIgnore;
        protected Func<Entities.Entity, bool> m_additionalFilter;

        protected EntityType m_eligibleCategories;

        protected HashSet<Unit> m_unitsToIgnore = new HashSet<Unit>();

        protected bool m_rotateToFaceEntity = true;

        /// <summary>
        /// The centre of splash damage. It is captured, clamped, when the swing starts, so the
        /// splash can land there even if the target moves or dies mid-swing.
        /// </summary>
        protected Vector3 m_engagedEntityLastKnownPos;

        /// <summary>
        /// -1 means use s_attackHash.
        /// </summary>
        protected int m_overwrittenAttackHash = -1;

        public RALRENOR.Entities.Entity Target => m_bestEntityToAttack;

        protected bool m_attacking;
        /// <summary>
        /// When true, CanBegin searches only on the unit's load-balancer step. CanStillBeUsed turns
        /// it off briefly to force a search.
        /// </summary>
        protected bool m_loadBalancingEnabled;
        protected bool m_requiresLineOfSight;
        protected bool m_usePathDistance;
        protected bool m_accountForRadius;
        /// <summary>
        /// These ranges are copied from battle stats once, in the constructor. _clampToDamageRadius
        /// instead reads the live UnitAttackMaxRange.
        /// </summary>
        protected float m_minUnitRange;
        protected float m_maxUnitRange;
        protected float m_minTowerRange;
        protected float m_maxTowerRange;

        protected Entities.Entity m_bestEntityToAttack;

        /// <summary>
        /// The countdown pauses while a swing is in progress and resets to the time between attacks
        /// after each swing.
        /// </summary>
        public float TimeUntilNextAttack { get; protected set; }
        public float FiringTimeForAI { get; protected set; }

        public AttackEntityGoal(RALRENOR.Entities.Entity owner, EntityType eligibleCategories,
            Func<RALRENOR.Entities.Entity, bool> unitDefinedFilter = null) : base(owner)
        {
            m_eligibleCategories = eligibleCategories;
            m_loadBalancingEnabled = true;

            //Defaults
            m_requiresLineOfSight = false;
            m_usePathDistance = true;
            m_canFollow = true;
            
            //Should never use this AI for projectiles
            if ((eligibleCategories & EntityType.TypeMask) != 0)
            {
                throw new Exception($"AttackEntityGoal should only be given categories to choose from");
            }

            m_entitiesToIgnore = new List<RALRENOR.Entities.Entity>();
            if (unitDefinedFilter != null)
            {
                // The ignore-list check runs first, so its pruning happens on every call. The unit
                // filter is only evaluated for entities that are not ignored.
                m_combinedFilter = (entity) => _entityNotInIgnoreList(entity) && unitDefinedFilter(entity);
            }
            else
            {
                m_combinedFilter = _entityNotInIgnoreList;
            }

            m_attackingGoal = true;
            m_accountForRadius = false;
            
            m_minUnitRange = owner.CurrentBattleStats.UnitAttackMinRange;
            m_maxUnitRange = owner.CurrentBattleStats.UnitAttackMaxRange;
            m_minTowerRange = owner.CurrentBattleStats.TowerAttackMinRange;
            m_maxTowerRange = owner.CurrentBattleStats.TowerAttackMaxRange;
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
                return false;

            //Don't update if load balancing, and we are not on our update step
            if (m_loadBalancingEnabled && !m_unit.IsOnLoadBalancerStep())
                return false;

            RALRENOR.Entities.Entity candidateEntity = null;

            // EntityType is used as flags here, so one goal can look for units, towers, or both.
            if ((m_eligibleCategories & EntityType.Unit) == EntityType.Unit)
            {
                //Leverage flags to decide which filters to use
                candidateEntity = m_unit.GetBestUnitToAttack(
                    GetCachedAgentType(),
                    null,
                    requiresLineOfSight: m_requiresLineOfSight,
                    usePathDistance: m_usePathDistance,
                    filter: m_combinedFilter,
                    overwriteMaxRange: m_maxUnitRange,
                    overwriteMinRange: m_minUnitRange,
                    accountForRadius: m_accountForRadius);
            }

            if ((m_eligibleCategories & EntityType.Tower) == EntityType.Tower)
            {
                Tower towerEntity = m_unit.GetBestTowerToAttack(
                    GetCachedAgentType(),
                    requiresLineOfSight: m_requiresLineOfSight,
                    usePathDistance: m_usePathDistance,
                    filter: m_combinedFilter,
                    overwriteMaxRange: m_maxTowerRange,
                    overwriteMinRange: m_minTowerRange,
                    accountForRadius: m_accountForRadius);

                // When both kinds are found, the nearer one wins by squared distance, and a tie
                // keeps the unit. For example, a unit at distance 3 (squared 9) and a tower at 2
                // (squared 4) selects the tower.
                if (candidateEntity == null)
                {
                    candidateEntity = towerEntity;
                }
                else if (towerEntity)
                {
                    float distSqrEnt = Vector3.SqrMagnitude(m_unit.GetPos() - candidateEntity.GetPos());
                    if (Vector3.SqrMagnitude(m_unit.GetPos() - towerEntity.GetPos()) < distSqrEnt)
                        candidateEntity = towerEntity;
                }
            }

            // This is written even when nothing was found, so a failed search clears the previous
            // target.
            m_bestEntityToAttack = candidateEntity;
            
            return m_bestEntityToAttack != null;
        }

        /// <summary>
        /// The current chain is captured before it is replaced, so the new lambda does not call
        /// itself. Filters only accumulate and are never removed, and they also affect whether the
        /// current target is kept, through _canAttack.
        /// </summary>
        public void AddToFilter(Func<Entities.Entity, bool> filterToAdd)
        {
            var tempFilter = m_combinedFilter;
            m_combinedFilter = (entity) => { return tempFilter(entity) && filterToAdd(entity); };
        }

        public override bool CanStillBeUsed()
        {
            //Attacking goal uses different logic, so call up early
            if (!base.CanStillBeUsed())
                return false;

            // The current target is kept without a search while it is alive, within the min and
            // max range for its kind, and still passes the filter chain.
            if (m_bestEntityToAttack != null && !m_bestEntityToAttack.IsDestroyed())
            {
                //First check it's within our max range, we don't have to iterate all our candidate productTypes this way
                bool entityIsTower = m_bestEntityToAttack.IsA(EntityType.Tower);
                float maxDist = entityIsTower ? m_maxTowerRange : m_maxUnitRange;
                float minDist = entityIsTower ? m_minTowerRange : m_minUnitRange;
                
                if (m_unit.IsEntityWithinAttackRange(m_bestEntityToAttack, false, true, accountForRadius: m_accountForRadius,
                    overwriteMinRange: minDist, overwriteMaxRange: maxDist))
                {
                    //This entity is always eligible
                    return _canAttack(m_bestEntityToAttack);
                }
            }

            //Necessary since we may not be on our update step.
            m_loadBalancingEnabled = false;
            // This search can replace m_bestEntityToAttack, or set it to null when nothing
            // qualifies.
            bool hasNewEntity = CanBegin();
            m_loadBalancingEnabled = true;

            //Only acknowledge if a new entity is found, or if we are currently already attacking it.
            //Otherwise, our search and allegiance should be based on load balancing, to encourage group sticking.
            return hasNewEntity || m_attacking;
        }
        
        /// <summary>
        /// This is a virtual hook for subclasses. A null chain counts as eligible.
        /// </summary>
        protected virtual bool _canAttack(Entities.Entity entity)
        {
            //Any custom iteration should not depend upon priority, and should not be based on an arbitrary value that
            //may fluctuate on Update

            return m_combinedFilter == null || m_combinedFilter(entity);
        }

        /// <summary>
        /// This blocks interruption during a swing unless the unit has died.
        /// </summary>
        public override bool CanInterrupt()
        {
            return m_unit.IsDead() || !m_attacking;
        }

        public override void Begin(ref Entities.AI.GoalContext context)
        {
            base.Begin(ref context);
            m_attacking = false;

            m_unit.Renderer.SetAnim(s_idleHash);
            m_unit.Renderer.AddAnimEventListener("meleeAttack", this);
            m_unit.Renderer.AddAnimEventListener("attackFinished", this);
            
            m_unit.PathStop();

            // The countdown uses the time End stored when the previous goal was attacking, and
            // otherwise starts from the unit's first-attack delay.
            TimeUntilNextAttack = context.WasAttacking ? m_context.TimeRemainingBeforeAttack :
                m_unit.GetTimeToFirstAttack();

            if (m_unit.IsInGroup() && m_unit.IsCommander())
            {
                m_unit.UnitGroup.SetActive(false);
            }
        }

        public override void Update(float delta)
        {
            // With MeleeTargetLock the unit keeps turning during a swing. Without it, turning
            // stops until "attackFinished".
            if(m_unit.CurrentKeywordStats.MeleeTargetLock || !m_attacking)
                _rotateTowardsEngagedEntity(delta);

            if (!m_attacking)
            {
                TimeUntilNextAttack -= delta;
                // Overshoot is discarded. For example, with 0.1 left and a delta of 0.15 the timer
                // reaches -0.05, the attack fires, and the timer resets to the full time between
                // attacks.
                if (TimeUntilNextAttack <= 0f)
                {
                    _performAttack();
                    TimeUntilNextAttack = m_unit.GetTimeBetweenAttacks();
                }
            }
        }

        public override void End()
        {
            base.End();

            // This lets the next Begin whose context reports WasAttacking resume the countdown
            // instead of restarting it.
            m_context.TimeRemainingBeforeAttack = TimeUntilNextAttack;

            // These removals pair with the listeners added in Begin, so the renderer stops calling
            // back into this goal once it has ended.
            m_unit.Renderer.RemoveAnimEventListener("meleeAttack", this);
            m_unit.Renderer.RemoveAnimEventListener("attackFinished", this);
        }

        public override RALRENOR.Entities.Entity GetEngagedEntity()
        {
            return m_bestEntityToAttack;
        }

        public override void OnEntityDestroyed(RALRENOR.Entities.Entity destroyedEntity)
        {
            // Clearing the target makes the next CanStillBeUsed run a fresh search.
            if (m_bestEntityToAttack == destroyedEntity)
            {
                m_bestEntityToAttack = null;
            }
        }

        #region IAnimEventListener

        public virtual void EventTriggered(string eventName)
        {
            if (eventName == "meleeAttack")
            {
                _attackLanded();
            }
            else if (eventName == "attackFinished")
            {
                m_attacking = false;
            }
        }

        #endregion

        /// <summary>
        /// The splash path always fires, even without a target. With MeleeTargetLock it refreshes
        /// the centre to the target's current position, and otherwise it uses the position captured
        /// at swing start. The direct path deals damage only after the target passes
        /// _verifyTargetIsValid.
        /// </summary>
        protected void _attackLanded()
        {
            if (m_unit.HasAttackModifier(AttackModifier.AreaOfEffect))
            {
                if (m_unit.CurrentKeywordStats.MeleeTargetLock && m_bestEntityToAttack)
                {
                    m_engagedEntityLastKnownPos = m_bestEntityToAttack.GetPos();
                    m_engagedEntityLastKnownPos = _clampToDamageRadius(m_engagedEntityLastKnownPos);
                }
                
                _splashAttackLanded(m_engagedEntityLastKnownPos);
            }
            else
            {
                if (_verifyTargetIsValid(m_bestEntityToAttack, false, false))
                {
                    _directAttackLanded(m_bestEntityToAttack);
                }
            }

        }

        /// <summary>
        /// This reads m_bestEntityToAttack's position, so it expects a target to be set when the
        /// countdown expires.
        /// </summary>
        protected virtual void _performAttack()
        {
            m_unit.Renderer.SetAnim(m_overwrittenAttackHash == -1 ? s_attackHash : m_overwrittenAttackHash, 1, true);
            m_unit.SetAnimationSpeed(1);

            m_engagedEntityLastKnownPos = m_bestEntityToAttack.GetPos();
            m_engagedEntityLastKnownPos = _clampToDamageRadius(m_engagedEntityLastKnownPos);

            m_attacking = true;
        }

        /// <summary>
        /// Clamps rotation target to ensure enemy unit doesn't rotate further than total damage radius
        /// </summary>
        private Vector3 _clampToDamageRadius(Vector3 selectedPos)
        {
            // Nothing is clamped when the goal cannot pick units.
            if (((m_eligibleCategories & EntityType.Unit) != EntityType.Unit))
            {
                //Unit damage radius is only for units
                return selectedPos;
            }

            Vector3 unitPos = m_unit.GetPos();
            if (MathUtil.WithinDistance(unitPos, selectedPos, m_unit.CurrentBattleStats.UnitAttackMaxRange))
            {
                return selectedPos;
            }

            // The point is pulled back onto the max-range circle. For example, with the unit at
            // the origin, a max range of 5 and the target at (0,0,8), the result is (0,0,5).
            Vector3 dirUnitToTarget = (selectedPos - unitPos).normalized;
            return unitPos + dirUnitToTarget * m_unit.CurrentBattleStats.UnitAttackMaxRange;
        }

        protected bool _entityNotInIgnoreList(RALRENOR.Entities.Entity entity)
        {
            bool noMatches = true;
            // The loop runs backwards so that RemoveAt does not skip entries. It keeps going after
            // a match so every dead entry gets pruned. An empty list returns true.
            for (int k = m_entitiesToIgnore.Count - 1; k >= 0; k--)
            {
                Entities.Entity otherEntity = m_entitiesToIgnore[k];
                if (otherEntity == entity)
                {
                    noMatches = false;
                }

                if (otherEntity == null || otherEntity.IsDestroyed())
                {
                    // Don't find ones that are dead / destroyed
                    m_entitiesToIgnore.RemoveAt(k);
                }
            }

            return noMatches;
        }

        protected void _rotateTowardsEngagedEntity(float delta)
        {
            // Returns early with no target, or when a subclass has turned off facing.
            if (m_bestEntityToAttack == null || !m_rotateToFaceEntity)
                return;

            //normalize the target so the height doesn't affect the rotation vector
            Vector3 engagedEntity = m_bestEntityToAttack.GetPos() - m_unit.GetPos();
            engagedEntity.y = 0;

            // The blend factor is delta times TurnSpeed, and Vector3.Lerp clamps it to 1. For
            // example, a TurnSpeed of 5 and a delta of 0.02 give 0.1 of the way per frame.
            Vector3 updatedDirection = Vector3.Lerp(m_unit.GetForwardDirection(),
                engagedEntity, delta * (m_unit.CurrentBattleStats.TurnSpeed));
            m_unit.SetDirection(updatedDirection.normalized);
        }
        
        /// <summary>
        /// In the editor this draws a red line and a wire sphere to the target, and adds the target
        /// state and the timer to the debug text.
        /// </summary>
        public override string OnDrawGizmosSelected()
        {
            string debugMessage = base.OnDrawGizmosSelected();
            
            Gizmos.color = Color.red;

            if (m_bestEntityToAttack)
            {
                Gizmos.DrawLine(m_unit.GetPos(), m_bestEntityToAttack.GetPos());
                Gizmos.DrawWireSphere(m_bestEntityToAttack.GetPos(), 0.2f);
            }
            else
            {
                debugMessage += ("no target\n");
            }

            debugMessage += ("time:" + this.TimeUntilNextAttack + "\n");
            
            return debugMessage;
        }
    }
}
