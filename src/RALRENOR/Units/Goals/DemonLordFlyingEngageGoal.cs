/*
 * Lets a flying demon lord pick what to engage by target type. When units are allowed, it uses the
 * base FlyingEngageUnitGoal search. When that search fails or units are not allowed, it falls back
 * to the best tower if towers are allowed. It never begins while the lord is grounded.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using System;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Units.Goals
{
	public class DemonLordFlyingEngageGoal : FlyingEngageUnitGoal
	{
		public DemonLordFlyingEngageGoal(Entity owner, Func<Entity, bool> filterToUse=null, EntityType target=EntityType.Unit | EntityType.Tower)
			: base(owner, filterToUse)
		{
			m_targetType = target;
		}

		public override bool CanBegin()
		{
			if (!m_unit.CurrentKeywordStats.Flying)
			{
				return false;
			}

			if ((m_targetType & EntityType.Unit) != 0 && base.CanBegin())
			{
				return true;
			}
			else if ((m_targetType & EntityType.Tower) != 0)
			{
				// Reached both when units are not targeted and when the base unit search found
				// nothing.
				m_bestEntityToEngage = m_unit.GetBestTowerToEngage(-1);
			}

			// When neither branch sets a target, the result depends on whatever the base search
			// left in m_bestEntityToEngage.
			return m_bestEntityToEngage != null;
		}

		EntityType m_targetType;
	}
}
