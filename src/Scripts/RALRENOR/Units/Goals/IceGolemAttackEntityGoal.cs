/*
 * Selects the nearest eligible enemy unit or tower, turns toward it, and on a timer plays an
 * attack animation whose animation events deal the damage. CanBegin searches for a target only on
 * the unit's load-balancer step. CanStillBeUsed keeps the current target while it is alive and in
 * range, and otherwise searches again at once. Begin registers for the "meleeAttack" and
 * "attackFinished" events and sets the first delay. Update counts down and starts a swing only
 * between swings. The "meleeAttack" event lands either a splash or a direct hit, and
 * "attackFinished" reopens the countdown.
 */
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
    internal class IceGolemAttackEntityGoal : BaseUnitGoal, IAnimEventListener
    {
        /// <summary>
        /// Category flags only (for example Unit and Tower); the constructor throws if any TypeMask
        /// bit is set.
        /// </summary>
        protected EntityType m_eligibleCategories;
        /// <summary>
        /// Seconds until the next swing; starts at the secondary-attack time and is reset to the
        /// time between secondary attacks each time a swing starts.
        /// </summary>
        protected float m_timeUntilNextAttack;

        /// <summary>
        /// Target position captured in _performAttack at the moment a swing starts.
        /// </summary>
        protected Vector3 m_engagedEntityLastKnownPos;
        /// <summary>
        /// True from _performAttack until the "attackFinished" animation event; while set, Update
        /// neither rotates nor counts down, and CanInterrupt returns false.
        /// </summary>
        protected bool m_attacking;
        /// <summary>
        /// Cleared only for the duration of the re-search inside CanStillBeUsed, so an active goal
        /// can retarget on any frame.
        /// </summary>
        protected bool m_loadBalancingEnabled;
        protected bool m_requiresLineOfSight;
        protected bool m_usePathDistance;

        protected static int ATTACK_HASH = 1680125592;
        protected static int IDLE_HASH = 2081823275;
        /// <summary>
        /// Current target: written by every CanBegin call and set to null by OnEntityDestroyed.
        /// </summary>
        protected Entity m_bestEntityToAttack;
        protected HashSet<Unit> m_unitsToIgnore = new HashSet<Unit>();

        public IceGolemAttackEntityGoal(Entity owner, EntityType eligibleCategories) : base(owner)
        {
            m_eligibleCategories = eligibleCategories;
            m_loadBalancingEnabled = true;
            m_requiresLineOfSight = false;
            m_usePathDistance = true;

            // Specific type bits are rejected because the selection below tests only the category
            // bits.
            if ((eligibleCategories & EntityType.TypeMask) != 0)
            {
                throw new System.Exception("AttackEntityGoal should only be given categories to choose from");
            }

            m_attackingGoal = true;
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            if (m_loadBalancingEnabled && !m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            Entity bestEntityToAttack = null;

            // Find the closest unit that's valid
            if ((m_eligibleCategories & EntityType.Unit) == EntityType.Unit)
            {
                bestEntityToAttack = m_unit.GetBestUnitToAttack(GetCachedAgentType(), null, m_requiresLineOfSight, m_usePathDistance, true);
            }

            // Find the closest tower that's valid
            if ((m_eligibleCategories & EntityType.Tower) == EntityType.Tower)
            {
                Tower closestTower = m_unit.GetBestTowerToAttack(GetCachedAgentType(), m_requiresLineOfSight, m_usePathDistance, null, true);

                // With no unit candidate, any tower found becomes the target outright.
                if (bestEntityToAttack == null)
                {
                    bestEntityToAttack = closestTower;
                }
                else if (closestTower != null)
                {
                    if (MathUtil.WithinDistance(m_unit.GetPos(), bestEntityToAttack.GetPos(), MathUtil.Distance(m_unit.GetPos(), closestTower.GetPos())))
                    {
                        bestEntityToAttack = closestTower;
                    }
                }
            }

            m_bestEntityToAttack = bestEntityToAttack;

            return m_bestEntityToAttack != null;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }

            // A living target that is still within attack range is kept without a fresh search.
            if (m_bestEntityToAttack != null && !m_bestEntityToAttack.IsDestroyed() &&
                m_unit.IsEntityWithinAttackRange(m_bestEntityToAttack, true, false, false))
            {
                return true;
            }

            // Load balancing is switched off so the CanBegin search runs now rather than waiting
            // for the unit's step, then switched back on.
            m_loadBalancingEnabled = false;
            bool result = CanBegin();
            m_loadBalancingEnabled = true;

            // A swing already in progress keeps the goal alive even when no target is found, so
            // its animation events still arrive.
            return result || m_attacking;
        }

        public override bool CanInterrupt()
        {
            // The goal can only be interrupted between swings, unless the unit has died.
            return m_unit.IsDead() || !m_attacking;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_attacking = false;
            m_unit.Renderer.SetAnim(IDLE_HASH);

            // Both listeners are removed again in End; the strings must match the animation event
            // names.
            m_unit.Renderer.AddAnimEventListener("meleeAttack", this);
            m_unit.Renderer.AddAnimEventListener("attackFinished", this);

            m_timeUntilNextAttack = m_unit.GetTimeToSecondaryAttack();
            
            if (m_unit.IsInGroup() && m_unit.IsCommander())
            {
                m_unit.UnitGroup.SetActive(false);
            }
        }

        public override void Update(float delta)
        {
            // Because the countdown pauses during a swing, the gap between swings is the animation
            // length plus the interval: with an interval of 2 s and a 1 s animation, swings start
            // 3 s apart.
            if (m_attacking == false)
            {
                _rotateTowardsEngagedEntity(delta);

                m_timeUntilNextAttack -= delta;

                // For example, with 0.3 s left and delta 0.5, the timer reaches -0.2, a swing
                // starts and the timer is reset to the full interval (the overshoot is discarded).
                if (m_timeUntilNextAttack <= 0)
                {
                    _performAttack();
                    m_timeUntilNextAttack = m_unit.GetTimeBetweenSecondaryAttacks();
                }
            }
        }

        public override void End()
        {
            base.End();
            m_unit.Renderer.RemoveAnimEventListener("meleeAttack", this);
            m_unit.Renderer.RemoveAnimEventListener("attackFinished", this);
        }

        public override Entity GetEngagedEntity()
        {
            return m_bestEntityToAttack;
        }

        public override void OnEntityDestroyed(Entity destroyedEntity)
        {
            if (m_bestEntityToAttack == destroyedEntity)
            {
                m_bestEntityToAttack = null;
            }
        }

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

        /// <summary>
        /// Area-of-effect units hit everything around them; other units hit the target only if it
        /// still passes the alive and in-range check.
        /// </summary>
        private void _attackLanded()
        {
            if (m_unit.HasAttackModifier(AttackModifier.AreaOfEffect))
            {
                _splashAttackLanded(m_engagedEntityLastKnownPos);
            }
            else if (_verifyTargetIsValid(m_bestEntityToAttack))
            {
                _directAttackLanded(m_bestEntityToAttack);
            }
        }

        protected virtual void _performAttack()
        {
            // The animation speed is reset to 1 so the event timing is not affected by earlier
            // speed changes.
            m_unit.Renderer.SetAnim(ATTACK_HASH, 1f, true);
            m_unit.SetAnimationSpeed(1f);

            m_engagedEntityLastKnownPos = m_bestEntityToAttack.GetPos();

            m_attacking = true;
        }

        protected void _rotateTowardsEngagedEntity(float delta)
        {
            // Height is zeroed so the unit only turns about the vertical axis.
            Vector3 vecToTarget = m_bestEntityToAttack.GetPos() - m_unit.GetPos();
            vecToTarget.y = 0;

            // Turning eases by delta × TurnSpeed each frame, for example 0.02 × 5 = 0.1 of the
            // way; Vector3.Lerp clamps its factor at 1, so a large product snaps straight to the
            // target direction.
            Vector3 toApply = Vector3.Lerp(m_unit.GetForwardDirection(), vecToTarget, delta * m_unit.CurrentBattleStats.TurnSpeed);

            m_unit.SetDirection(toApply.normalized);
        }

        public override string OnDrawGizmosSelected()
        {
            string result = base.OnDrawGizmosSelected();

            Gizmos.color = Color.red;

            // The Unity object test skips the debug line and sphere when there is no target.
            if (m_bestEntityToAttack)
            {
                Gizmos.DrawLine(m_unit.GetPos(), m_bestEntityToAttack.GetPos());
                Gizmos.DrawWireSphere(m_bestEntityToAttack.GetPos(), 0.2f);
            }

            return result;
        }

        protected bool _verifyTargetIsValid(Entity entityToAttack)
        {
            return entityToAttack != null && !entityToAttack.IsDestroyed() &&
                   m_unit.IsEntityWithinAttackRange(entityToAttack, true, false, false);
        }

        protected void _splashAttackLanded(Vector3 lastKnownPos)
        {
            int count = 0;
            // Opponent units and towers are gathered within SecondaryAttackRange of the golem's
            // own position, and each one is passed to the callback.
            EntityManager.Instance.MapEntitiesOfGodWithinRange(m_unit.OwnerGod.GetOpponent(), m_unit.GetPos(), m_unit.CurrentBattleStats.SecondaryAttackRange, (entity) =>
            {
                // When victims are limited, entities reached after MaxTargets hits are skipped;
                // the callback can only return early, not stop the mapping.
                if (m_unit.KeywordStats.LimitVictims && count >= m_unit.CurrentBattleStats.MaxTargets)
                {
                    return;
                }
                
                if (m_unit.HasAttackModifier(AttackModifier.Cone))
                {
                    Vector3 toEntity = (entity.GetPos() - m_unit.GetPos()).normalized;
                    // The cone test compares the dot product against 1 − ConeDegrees/180. For
                    // example, 90 gives a threshold of 0.5, which is about 60° either side of
                    // forward. Entities outside the cone return before count increments, so they
                    // do not use up the victim limit.
                    if (Vector3.Dot(m_unit.GetForwardDirection(), toEntity) >= (1.0f - (m_unit.CurrentKeywordStats.ConeDegrees / 180f)))
                    {
                        _dealDamage(entity);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    _dealDamage(entity);
                }

                ++count;
            }, EntityType.Unit | EntityType.Tower);
        }
        
        protected override void _dealDamage(Entity entity)
        {
            // Overrides the base damage with the secondary attack strength; attack modifiers and
            // any status effect are applied before TakeDamage.
            float damage = m_unit.CurrentBattleStats.SecondaryAttackStrength;
            m_unit.ApplyAttackModifiers(entity);
            if (m_unit.AttackStatusEffect)
            {
                entity.AddStatusEffect(m_unit.AttackStatusEffect, m_unit.GetEntityType());
            }
            entity.TakeDamage(m_unit.OwnerGod, m_unit.GetPos(), damage, m_unit.DealsExplosive(),
                m_unit.CurrentBattleStats.SecondaryAttackRadius, m_unit.CurrentBattleStats.ExplosiveForce,
                m_unit.GetSpecificEntityType());
        }
    }
}
