/*
 * Tower-heading goal for a DemonLord. It limits the tower search to charge range while the unit
 * can launch into the air, and it never starts while the unit is flying.
 */
using System;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RALRENOR.Units.Goals
{
    public class HeadToEnemyTowerDemonLordGoal : HeadToEnemyTowerGoal
    {
        private DemonLord m_demonLord;

        public HeadToEnemyTowerDemonLordGoal(Entity owner) : base(owner, owner.CurrentBattleStats.UnitChargeRange) 
        {
            m_demonLord = owner as DemonLord;
        }

        public override bool CanBegin()
        {
            // Recomputed on each CanBegin before the base search reads it, so the range follows
            // the current launch ability; without that ability, any distance is allowed.
            m_engageMaxRange = m_demonLord.CanLaunchIntoAir() ? m_demonLord.CurrentBattleStats.UnitChargeRange : Mathf.Infinity;
            
            if (m_unit.CurrentKeywordStats.Flying)
            {
                return false;
            }
            return base.CanBegin();
        }
    }
}
