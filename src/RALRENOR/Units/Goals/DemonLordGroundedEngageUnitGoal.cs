/*
 * The ordinary EngageUnitGoal for a demon lord, restricted to when it is on the ground. The range
 * passed to the base class is the owner's UnitChargeRange, read once when the goal is constructed.
 */
using UnityEngine;
using UnityEngine.AI;
using System;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
	public class DemonLordGroundedEngageUnitGoal : EngageUnitGoal
	{
		public DemonLordGroundedEngageUnitGoal(Entity owner, Func<Entity, bool> filter = null) :
			base(owner, filter, owner.CurrentBattleStats.UnitChargeRange) { }

		public override bool CanBegin()
		{
			if(m_unit.CurrentKeywordStats.Flying)
			{
				return false;
			}

			return base.CanBegin();
		}
	}
}
