/*
 * Projectile attack for the Undying Horror that disables pathing while the goal runs and
 * re-enables it in End.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Attack goal for the Undying Horror
    /// </summary>
    public class UndyingHorrorAttackGoal : ProjectileAttackEntityGoal
    {
        /// <summary>
        /// Uses the base defaults: line of sight instead of a navmesh raycast, and untargetable
        /// filters applied.
        /// </summary>
        public UndyingHorrorAttackGoal(UndyingHorror owner, EntityType eligibleCatergories, IEventListener listener)
            : base(owner, eligibleCatergories, listener)
        {
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.PathDisable();
        }

        public override void End()
        {
            base.End();
            m_unit.PathEnable();
        }
    }
}
