/*
 * Makes a behemoth's NavMeshAgent radius alternate between its attack radius and its normal radius
 * every NavMeshSwapTime seconds while it attacks. The attack behaviour itself comes from
 * AttackEntityGoal. Begin starts with the attack radius and clears the toggle, so the first swap
 * sets the normal radius and the next one sets the attack radius again. End puts back the normal
 * radius, so no other goal inherits the widened agent.
 */
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using System;
using RALRENOR.Pathfinding;

namespace RALRENOR.Units.Goals
{
	public class BehemothAttackEntityGoal : AttackEntityGoal
	{
		public BehemothAttackEntityGoal(Entity owner, EntityType eligibleCategories, Func<Entity, bool> unitDefinedFilter = null) : base(owner, eligibleCategories, unitDefinedFilter)
		{
			 m_behemoth = (Behemoth)m_unit;
			 m_agent = m_behemoth.GetComponent<NavMeshAgent>();
			 m_attackingGoal = true;
		}

		public override void Begin(ref GoalContext context)
		{
			base.Begin(ref context);
			if (m_agent)
			{
				m_agent.radius = m_behemoth.AttackNevMeshRadius;
			}

			_reset();
		}

		public override void Update(float delta)
		{
			// The timer restarts at zero instead of carrying over the extra time, so a long frame
			// still gives only one swap.
			m_swapTimer += delta;
			if(m_swapTimer >= m_behemoth.NavMeshSwapTime)
			{
				m_swapTimer = 0.0f;
				_swap();
			}

			base.Update(delta);
		}

		/// <summary>
		/// m_swap decides which radius the next swap applies; it flips after every swap.
		/// </summary>
		private void _swap()
		{
			if (m_swap)
			{
				m_agent.radius = m_behemoth.AttackNevMeshRadius;
			}
			else
			{
				m_agent.radius = m_behemoth.NavMeshRadius;
			}

			m_swap = !m_swap;
		}

		public override void End()
		{
			base.End();
			if (m_agent )
			{
				m_agent.radius = m_behemoth.NavMeshRadius;
			}
			_reset();
			base.End();
		}

		private void _reset()
		{
			m_swap = false;
			m_swapTimer = 0.0f;
		}

		private Behemoth m_behemoth;

		NavMeshAgent m_agent;

		private bool m_swap;
		private float m_swapTimer;
	}
}
