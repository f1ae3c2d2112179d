using System.Collections.Generic;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Projectiles;
using UnityEngine;

namespace RALRENOR.Units.Goals {
	/// <summary>
	/// This goal's behavior is really simple - the warcleric moves towards nearby friendly units which are attacking
	/// and will latch on to their side.
	/// </summary>
	internal class WarClericFollowUnitGoal : BaseUnitGoal {
		/// <summary>
		/// Animator hash passed to SetAnim. It must match the walk state on the cleric's renderer.
		/// </summary>
		private static int s_walkHash = 765711723;
		private Unit m_unitToFollow;
		private WarCleric m_cleric;
		private int m_prevPriority;

		public WarClericFollowUnitGoal(WarCleric owner) : base(owner, canRunWhenDead: false) {
			m_cleric = owner;
		}

		public override bool CanBegin() {
			return base.CanBegin() && _checkValidity();
		}

		public override bool CanStillBeUsed() {
			return base.CanStillBeUsed() && _checkValidity();
		}

		public override void Pause()
		{
			base.Pause();
			// Pause and Resume toggle pathing as a pair, so Resume must re-enable it even when the
			// goal is no longer valid.
			m_unit.PathDisable();
		}

		public override void Resume()
		{
			base.Resume();
			m_unit.PathEnable();
		
			if (!CanStillBeUsed())
			{
				return;
			}

			// Put back the saved priority before Begin. Otherwise Begin would record 99 as the
			// previous value, and End would never restore the real one.
			m_cleric.PathSetAvoidancePriority(m_prevPriority);
			Begin(ref m_context);
		}

		public override void Begin(ref GoalContext context) {
			base.Begin(ref context);

			//Raising the avoidance priority while following
			m_prevPriority = m_cleric.PathGetAvoidancePriority();
			m_cleric.PathSetAvoidancePriority(99);

			//Checking if the unit exists and setting up the anim and path pursuit
			if (m_unitToFollow) {
				m_cleric.PathEnable();
				m_cleric.PathMoveTo(m_unitToFollow.GetPos());
				m_cleric.Renderer.SetAnim(s_walkHash, 1f, false);
			}
		}

		public override void Update(float delta)
		{
			//Checking if the followed unit still exists
			if (m_unitToFollow && !m_unitToFollow.IsDead()) {
				m_cleric.PathMoveTo(m_unitToFollow.GetPos());
			}
		}

		public override void End()
		{
			base.End();
			m_cleric.PathSetAvoidancePriority(m_prevPriority);
		}

		/// <summary>
		/// Internal method, checks if the entity is attacking.
		/// </summary>
		/// <param name="entity">Entity which is being checked.</param>
		/// <returns>Returns true if the unit is attacking.</returns>
		private bool _unitIsAttacking(Entity entity) {
			GoalSelector selector = ((Unit) entity).GetGoalSelector();
			Goal current = selector.CurrentGoal;

			// Other War Clerics are never followed, so clerics cannot chain onto each other. The
			// candidate's current goal must report CanFollow.
			return !entity.IsType(EntityType.WarCleric) && current != null && ((BaseUnitGoal) current).CanFollow();
		}

		/// <summary>
		/// Validity check for the goal to either start or continue.
		/// </summary>
		/// <returns></returns>
		private bool _checkValidity() {
			//Checking if the unit doesn't have an owner
			if (m_cleric.OwnerGod == null) {
				return false;
			}

			Vector3 startingPos = m_cleric.GetPos();
//Checking for any units within engagement range
			List<Entity> potEntities =
				EntityManager.Instance.GetAllEntitiesOfGod(m_cleric.OwnerGod);

			//Setting up the within range parameters
			var rangedParam = new EntityManager.WithinRangeParams(
				false,
				0.0f,
				m_unit.GetCachedAgentType(),
				_unitIsAttacking);

			m_unitToFollow = EntityManager.GetClosestEntityWithinRange(potEntities, startingPos,
				m_cleric.CurrentBattleStats.UnitEngagementRange, EntityType.Unit, rangedParam) as Unit;
			// Following stops once the cleric is within UnitAttackMinRange. That is the same
			// radius WarClericIdleByUnitGoal searches, so the idle goal takes over there.
			return m_unitToFollow != null && !m_unitToFollow.IsDead() &&
			       !MathUtil.WithinDistance(startingPos, m_unitToFollow.GetPos(), m_cleric.CurrentBattleStats.UnitAttackMinRange);
		}
	}

	/// <summary>
	/// Goal which keeps the warcleric unit near the target.
	/// </summary>
	internal class WarClericIdleByUnitGoal : BaseUnitGoal {
		/// <summary>
		/// Animator hash passed to SetAnim. It must match the idle state on the cleric's renderer.
		/// </summary>
		private static int s_idleHash = 2081823275;
		private Unit m_unitToFollow;
		private WarCleric m_cleric;
		private int m_prevPriority;

		public WarClericIdleByUnitGoal(WarCleric owner) : base(owner, false) {
			m_cleric = owner;
		}

		public override bool CanBegin() {
			return base.CanBegin() && _checkValidity();
		}

		public override bool CanStillBeUsed() {
			return base.CanStillBeUsed() && _checkValidity();
		}

		public override void Begin(ref GoalContext context) {
			base.Begin(ref context);
			m_prevPriority = m_cleric.PathGetAvoidancePriority();
			m_cleric.PathSetAvoidancePriority(99);

			//Checking if the unit exists and setting up the anim and path pursuit
			if (m_unitToFollow) {
				m_cleric.Renderer.SetAnim(s_idleHash, 1f, false);
				// Stops so the cleric stays beside the unit instead of walking on to an old
				// destination.
				m_cleric.PathStop();
			}
		}

		/// <summary>
		/// Intentionally idle. The goal ends through CanStillBeUsed when no valid unit remains
		/// within UnitAttackMinRange.
		/// </summary>
		public override void Update(float delta) {
		}

		/// <summary>
		/// internal method, checks if the unit is valid to latch onto.
		/// </summary>
		/// <param name="entity">Entity which is being checked.</param>
		/// <returns>Returns true if the unit is valid to latch onto.</returns>
		private bool _unitIsValid(Entity entity) {
			// Any targetable non-cleric ally qualifies, whether or not it is attacking.
			return !entity.IsType(EntityType.WarCleric) && entity.Targetable;
		}

		/// <summary>
		/// Validity check for the goal to either start or continue.
		/// </summary>
		/// <returns></returns>
		private bool _checkValidity() {
			//Checking if the unit doesn't have an owner
			if (m_cleric.OwnerGod == null) {
				return false;
			}

			Vector3 startingPos = m_cleric.GetPos();
//Checking for any units within engagement range
			List<Entity> potEntities =
				EntityManager.Instance.GetAllEntitiesOfGod(m_cleric.OwnerGod);

			//Setting up the within range parameters
			var rangedParam = new EntityManager.WithinRangeParams(
				false,
				0.0f,
				-1,
				_unitIsValid);

			m_unitToFollow = EntityManager.GetClosestEntityWithinRange(potEntities, startingPos,
				m_cleric.CurrentBattleStats.UnitAttackMinRange, EntityType.Unit, rangedParam) as Unit;
			return m_unitToFollow != null && !m_unitToFollow.IsDead();
		}

		public override void End()
		{
			base.End();

			// Restores the priority saved in Begin.
			m_cleric.PathSetAvoidancePriority(m_prevPriority);
		}
	}
}
