/*
 * Attacks one target chosen from outside through SetTarget, instead of searching for one. The goal
 * can start and stay active only while that target exists, is not destroyed and is within the
 * unit's attack range. It uses the same timer and animation-event cycle as AttackEntityGoal:
 * Update counts down between swings, _performAttack starts the swing and records the target's
 * position, "meleeAttack" lands damage and "attackFinished" ends the swing. End stores the
 * remaining time in the context for the next attack goal.
 */
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    internal class AttackTargetedEntityGoal : BaseUnitGoal, IAnimEventListener, ITargetEntityGoal
    {
        private static int s_attackHash = 1080829965;
        private static int s_idleHash = 2081823275;

        /// <summary>
        /// Stays null until SetTarget is called, which keeps CanBegin false.
        /// </summary>
        public Entities.Entity Target { get; private set; }

        protected Vector3 m_engagedEntityLastKnownPos;

        private float m_timeUntilNextAttack;
        private bool m_isAttacking;

        public AttackTargetedEntityGoal(Entity owner) : base(owner)
        {
            m_canFollow = true;
            m_attackingGoal = true;
        }

        public override bool CanBegin()
        {
            return base.CanBegin() && Target != null && !Target.IsDestroyed() &&
                   m_unit.IsEntityWithinAttackRange(Target, false, false, accountForRadius: false, overwriteMinRange: -1, overwriteMaxRange: -1);
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_isAttacking = false;

            m_unit.Renderer.SetAnim(s_idleHash);
            m_unit.Renderer.AddAnimEventListener("meleeAttack", this);
            m_unit.Renderer.AddAnimEventListener("attackFinished", this);
            m_unit.PathStop();
            // Unlike AttackEntityGoal, this reads the carried-over time straight from the incoming
            // context.
            m_timeUntilNextAttack = context.WasAttacking ? context.TimeRemainingBeforeAttack :
                m_unit.GetTimeToFirstAttack();
        }

        public override bool CanInterrupt()
        {
            return m_unit.IsDead() || !m_isAttacking;
        }

        public override bool CanStillBeUsed()
        {
            //Attacking goal uses different logic, so call up early
            return base.CanStillBeUsed() && Target != null && !Target.IsDestroyed() &&
                   m_unit.IsEntityWithinAttackRange(Target, false, false, accountForRadius: false, overwriteMinRange: -1, overwriteMaxRange: -1);
        }

        /// <summary>
        /// Turning happens only between swings, because there is no MeleeTargetLock exception here.
        /// </summary>
        public override void Update(float delta)
        {
            if (!m_isAttacking)
            {
                _rotateTowardsEngagedEntity(delta);
                m_timeUntilNextAttack -= delta;
                if (m_timeUntilNextAttack <= 0f)
                {
                    _performAttack();
                    m_timeUntilNextAttack = m_unit.GetTimeBetweenAttacks();
                }
            }
        }

        public override void End()
        {
            base.End();

            m_context.TimeRemainingBeforeAttack = m_timeUntilNextAttack;

            m_unit.Renderer.RemoveAnimEventListener("meleeAttack", this);
            m_unit.Renderer.RemoveAnimEventListener("attackFinished", this);
        }

        #region IAnimEventListener

        public void EventTriggered(string eventName)
        {
            if (eventName == "meleeAttack")
            {
                _attackLanded();
            }
            else if (eventName == "attackFinished")
            {
                m_isAttacking = false;
            }
        }

        #endregion

        /// <summary>
        /// Swapping the target does not reset the timer. The next CanStillBeUsed checks the new
        /// target's range and state.
        /// </summary>
        public void SetTarget(Entities.Entity newTarget)
        {
            Target = newTarget;
        }

        public override Entities.Entity GetEngagedEntity()
        {
            return Target;
        }

        private void _attackLanded()
        {
            if (m_unit.HasAttackModifier(AttackModifier.AreaOfEffect))
            {
                // The splash is centred on the position recorded when the swing started, not on
                // where the target is now.
                _splashAttackLanded();
            }
            else
            {
                if (_verifyTargetIsValid())
                {
                    _directAttackLanded();
                }
            }
        }

        private void _splashAttackLanded()
        {
            m_unit.PlayAudioHook(UnitAudioPlayer.Hook.MeleeAttackMetal);
            // Every opposing unit and tower within DamageRadius of that point is hit. Damage is
            // computed before attack modifiers are applied, and modifiers are applied before the
            // status effect.
            EntityManager.Instance.MapEntitiesOfGodWithinRange(m_unit.OwnerGod.GetOpponent(),
                m_engagedEntityLastKnownPos,
                m_unit.CurrentBattleStats.DamageRadius,
                (entity) =>
                {
                    float damage = m_unit.GetAttackDamageAgainst(entity);
                    m_unit.ApplyAttackModifiers(entity);
                    if (m_unit.AttackStatusEffect != null)
                    {
                        entity.AddStatusEffect(m_unit.AttackStatusEffect, m_unit.GetEntityType());
                    }

                    entity.TakeDamage(m_unit.OwnerGod, m_unit.GetPos(), damage, m_unit.DealsExplosive(),
                        m_unit.CurrentBattleStats.DamageRadius, damage * 18f, Owner.GetSpecificEntityType());
                },
                EntityType.Unit | EntityType.Tower);
        }

        protected bool _verifyTargetIsValid()
        {
            return Target != null && !Target.IsDestroyed() &&
                   m_unit.IsEntityWithinAttackRange(Target, false, false, accountForRadius: false, overwriteMinRange: -1, overwriteMaxRange: -1);
        }

        /// <summary>
        /// Damage is computed first, then the status effect is added before modifiers, which is the
        /// reverse of the order used in the splash path.
        /// </summary>
        private void _directAttackLanded()
        {
            m_unit.PlayAudioHook(UnitAudioPlayer.Hook.MeleeAttackMetal);
            float damage = m_unit.GetAttackDamageAgainst(Target);
            if (m_unit.AttackStatusEffect != null)
            {
                Target.AddStatusEffect(m_unit.AttackStatusEffect, m_unit.GetEntityType());
            }

            m_unit.ApplyAttackModifiers(Target);
            // Direct hits pass 0 for both the radius and the following value, where the splash
            // path passes its radius and scaled damage.
            Target.TakeDamage(m_unit.OwnerGod, m_unit.GetPos(), damage, m_unit.DealsExplosive(), 0, 0,
                m_unit.GetSpecificEntityType());
        }

        /// <summary>
        /// The recorded position is not clamped to the damage radius, unlike in AttackEntityGoal.
        /// </summary>
        protected virtual void _performAttack()
        {
            m_unit.Renderer.SetAnim(s_attackHash, 1, true);
            m_unit.SetAnimationSpeed(1);

            m_engagedEntityLastKnownPos = Target.GetPos();

            m_isAttacking = true;
        }

        /// <summary>
        /// Target is dereferenced without a check. Update only runs while CanStillBeUsed has
        /// confirmed the target exists.
        /// </summary>
        protected void _rotateTowardsEngagedEntity(float delta)
        {
            //normalize the target so the height doesn't affect the rotation vector
            Vector3 engagedEntity = Target.GetPos() - m_unit.GetPos();
            engagedEntity.y = 0;

            Vector3 updatedDirection = Vector3.Lerp(m_unit.GetForwardDirection(),
                engagedEntity, delta * m_unit.CurrentBattleStats.TurnSpeed);
            m_unit.SetDirection(updatedDirection.normalized);
        }
    }
}
