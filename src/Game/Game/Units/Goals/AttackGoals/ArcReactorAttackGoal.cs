/*
 * An attack goal for a FortifyAttacker. It turns off line of sight, path distance and following,
 * and drives a client-side beam. Start-fire is signalled while the time to the next attack is
 * below the beam warm time. Stop-fire is signalled when the goal ends, or when the target is
 * destroyed after an attack. Each attack resolves at once inside _performAttack instead of waiting
 * for the "meleeAttack" animation event.
 */
using System;
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    internal class ArcReactorAttackGoal : AttackEntityGoal
    {
        /// <summary>
        /// The cast cannot yield null here, because the constructor only accepts a FortifyAttacker
        /// owner.
        /// </summary>
        public FortifyAttacker FortifyAttacker => Owner as FortifyAttacker;

        public ArcReactorAttackGoal(FortifyAttacker owner, EntityType eligibleCategories,
            Func<RALRENOR.Entities.Entity, bool> filter) : base(owner, eligibleCategories, filter)
        {
            m_requiresLineOfSight = false;
            m_usePathDistance = false;
            m_canFollow = false;
        }

        public override bool CanFollow()
        {
            return false;
        }

        public override bool CanBegin()
        {
            return base.CanBegin();
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            // The check runs after base.Update has already counted the timer down and possibly
            // attacked. For example, with a warm time of 0.5 and 0.3 remaining, start-fire is
            // signalled again on every frame until the attack.
            if (TimeUntilNextAttack < FortifyAttacker.BeamWarmTime)
            {
                if (m_bestEntityToAttack)
                {
                    FortifyAttacker.SignalClientStartFire(m_bestEntityToAttack);
                }
            }
        }

        public override void End()
        {
            base.End();
            FortifyAttacker.SignalClientStopFire();
        }

        protected override void _performAttack()
        {
            if (m_bestEntityToAttack)
            {
                FortifyAttacker.SignalClientStartFire(m_bestEntityToAttack);
                base._performAttack();
                // Clearing m_attacking right away lets the base Update keep counting down and lets
                // CanInterrupt return true, with no wait for an "attackFinished" event.
                m_attacking = false;
                // Damage is applied directly here, so this goal never depends on the renderer
                // firing "meleeAttack".
                _attackLanded();
                m_attacking = false;
                
                //Unit is destroyed, but we have no callback for this, so check after each attack
                if (m_bestEntityToAttack.IsDestroyed())
                {
                    FortifyAttacker.SignalClientStopFire();
                }
            }
        }

        /// <summary>
        /// Serializable, so Unity can store these fields when this class is used as a serialized
        /// field.
        /// </summary>
        [Serializable]
        internal class ArcReactorAttackGoalParam
        {
            public GameObject Arc;
            public float DistOffset;
            public GameObject OnFirePrefab;
        }
    }
}
