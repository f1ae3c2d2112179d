/*
 * The ordinary AttackEntityGoal for a demon lord, restricted to when it is not flying; every other
 * behaviour comes from the base class.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using System;

namespace RALRENOR.Units.Goals
{
	public class DemonLordGroundedAttackGoal : AttackEntityGoal
	{
		public DemonLordGroundedAttackGoal(Entity owner, EntityType eligibleCategories, Func<Entity, bool> unitDefinedFilter = null) : base(owner, eligibleCategories, unitDefinedFilter)
		{
		}

		public override bool CanBegin()
		{
			if (m_unit.CurrentKeywordStats.Flying)
			{
				return false;
			}

			return base.CanBegin();
		}
	}
}
