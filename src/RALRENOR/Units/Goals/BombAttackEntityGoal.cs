/*
 * A suicide attack done all at once in Begin. It damages the chosen target, marks the bomber
 * NotReallyDead, kills its own unit with a self-inflicted hit credited to the opponent god,
 * triggers the explosion prefab at the unit's position and notifies the optional Bomber. Update
 * does nothing, so the goal has no per-frame work once it has begun.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Net;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
	class BombAttackEntityGoal : AttackEntityGoal, IAnimEventListener
	{
		private GameObject m_specialDeath;
		private Bomber m_bomber;
		private readonly string m_explosionPrefab;
		private readonly float m_explosionScale;

		public BombAttackEntityGoal(Entity owner, EntityType eligibleCategories, string explosionPrefab, float explosionScale, Bomber bomber = null)
			: base(owner, eligibleCategories)
		{
			// Marks this goal as one that may follow a target, read through CanFollow.
			m_canFollow = true;
			m_explosionPrefab = explosionPrefab;
			m_explosionScale = explosionScale;
			m_bomber = bomber;
		}

		public override void Begin(ref GoalContext context)
		{
			base.Begin(ref context);

			m_unit.Renderer.SetAnim(AttackEntityGoal.s_idleHash);
			m_unit.Renderer.SetAnim(AttackEntityGoal.s_attackHash, 1.0f, true);
			m_unit.PathStop();
			// m_bestEntityToAttack comes from AttackEntityGoal and is used here without a null
			// check.
			float damage = m_unit.GetAttackDamageAgainst(m_bestEntityToAttack);
			m_bestEntityToAttack.TakeDamage(m_unit.OwnerGod, m_unit.GetPos(), damage, false, 0, 0, m_unit.GetSpecificEntityType());

			((Bomber)m_unit).NotReallyDead = true;
			// The damage is the unit's health plus its DamageReduction, so a reduction by that
			// amount still leaves enough to empty its health.
			m_unit.TakeDamage(m_unit.OwnerGod.GetOpponent(), m_unit.GetPos(), m_unit.Health + m_unit.CurrentKeywordStats.DamageReduction, false, 0, 0, EntityType.Invalid);

			ExplosionManager.Instance.TriggerExplosion(m_explosionPrefab, m_unit.GetPos());

			if (m_bomber != null)
			{
				m_bomber.OnSuccessfulAttack();
			}

		}

		public override void Update(float delta)
		{ }

		public override void End()
		{
			base.End();
		}
	}
}
