/*
 * Makes a unit charge at an enemy unit. CanBegin finds the target, and only on the unit's
 * load-balancer step. Begin leaves the group, speeds the unit up by ChargeModifier and runs toward
 * the target. Update re-picks the target within UnitChargeRange, steers toward it, and switches to
 * the charge-attack animation once the target is in attack range, out of charge range, gone, or
 * the unit is stuck. Animation events then land the hit and end the charge, and End restores the
 * speed and removes the listeners.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Util;
using UnityEngine.UI;
using RALRENOR.Net;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
	class ChargeEntityGoal : BaseUnitGoal, IAnimEventListener
	{
		private Entity m_bestEntityToCharge;
		private bool m_chargeFinished;
		private bool m_attacking;
		/// <summary>
		/// Updated every frame while a target exists, so an area hit still has an aim point after
		/// the target is gone.
		/// </summary>
		private Vector3 m_lastKnownEntityPos;

		public ChargeEntityGoal(Entity owner, bool canRunWhenDead = false)
			: base(owner, canRunWhenDead)
		{
			m_canFollow = true;
		}

		public override void Begin(ref GoalContext context)
		{
			base.Begin(ref context);

			m_unit.LeaveGroup();
			m_unit.PathEnable();

			// For example, a speed of 4 with a ChargeModifier of 1.5 charges at 6 until End calls
			// ResetSpeed.
			m_unit.PathSetSpeed(m_unit.PathGetSpeed() * m_unit.CurrentBattleStats.ChargeModifier);

			m_unit.Renderer.SetAnim(CHARGE_HASH);
			m_unit.SetAnimationSpeed();
			// m_bestEntityToCharge is set by CanBegin, so CanBegin has to succeed before Begin
			// runs.
			m_unit.PathMoveTo(m_bestEntityToCharge.GetPos());
			m_unit.Renderer.AddAnimEventListener("meleeAttack", this);
			m_unit.Renderer.AddAnimEventListener("attackFinished", this);
			m_chargeFinished = false;
			m_attacking = false;

			if ( m_unit.IsInGroup() && m_unit.IsCommander() )
			{
				m_unit.UnitGroup.SetActive(false);
			}
		}

		public override bool CanBegin()
		{
			if (!base.CanBegin() || !m_unit.CanCharge())
			{
				return false;  //not using goal in this phase yet
			}

			// The target search only runs on the unit's load-balancer step; on other frames the
			// goal is not started.
			if (!m_unit.IsOnLoadBalancerStep())
			{
				return false;
			}

			m_bestEntityToCharge = m_unit.GetBestUnitToCharge(GetCachedAgentType(), m_bestEntityToCharge);

			return m_bestEntityToCharge != null;
		}

		public override bool CanStillBeUsed()
		{
			return base.CanStillBeUsed() && !m_chargeFinished;
		}

		public override void End()
		{
			base.End();
			m_unit.ResetSpeed();
			m_unit.Renderer.RemoveAnimEventListener("meleeAttack", this);
			m_unit.Renderer.RemoveAnimEventListener("attackFinished", this);
		}

		public override void Pause()
		{
			base.Pause();
			m_unit.PathDisable();
		}

		public override void Resume()
		{
			base.Resume();
			m_unit.PathEnable();
			CanStillBeUsed();
		}

		/// <summary>
		/// A charge cannot be interrupted until the unit dies or the "attackFinished" event has
		/// arrived.
		/// </summary>
		public override bool CanInterrupt()
		{
			return m_unit.IsDead() || m_chargeFinished;
		}

		public void EventTriggered(string eventName)
		{
			if (eventName == "meleeAttack")
			{
				_attackLanded();
			}
			else if (eventName == "attackFinished")
			{
				m_chargeFinished = true;
				m_unit.EndCharge();
			}
		}

		/// <summary>
		/// Area hits land at the last known target position, clamped to UnitAttackMaxRange from the
		/// unit. For example, with the unit at the origin, the target last seen at (5,0,0) and a
		/// max range of 2, the hit lands at (2,0,0). A direct hit lands only if the target is still
		/// valid.
		/// </summary>
		private void _attackLanded()
		{
			if (m_unit.HasAttackModifier(AttackModifier.AreaOfEffect))
			{
				float maxRange = m_unit.CurrentBattleStats.UnitAttackMaxRange;
				Vector3 attackPos = m_lastKnownEntityPos;

				if (!MathUtil.WithinDistance(attackPos, m_unit.GetPos(), maxRange))
				{
					attackPos = m_unit.GetPos() + (attackPos - m_unit.GetPos()).normalized * maxRange;
				}

				_splashAttackLanded(attackPos);
			}
			else
			{
				if (_verifyTargetIsValid(m_bestEntityToCharge))
				{
					_directAttackLanded(m_bestEntityToCharge);
				}
			}
		}

		public override void Update(float delta)
		{
			float range = m_unit.CurrentBattleStats.UnitChargeRange;
			m_bestEntityToCharge = m_unit.GetBestUnitWithinRange(GetCachedAgentType(), range, m_bestEntityToCharge);

			if (m_bestEntityToCharge == null || m_bestEntityToCharge.IsDestroyed() || m_unit.IsStuck())
			{
				m_unit.Renderer.SetAnim(CHARGE_ATTACK_HASH);
				return;
			}

			m_lastKnownEntityPos = m_bestEntityToCharge.GetPos();
			float distanceToTargetSq, minChargeRangeSq;
			distanceToTargetSq = (m_lastKnownEntityPos - m_unit.GetPos()).sqrMagnitude;
			float maxRange = m_unit.CurrentBattleStats.UnitAttackMaxRange;
			minChargeRangeSq = maxRange * maxRange;

			// For example, with an attack range of 2 and a charge range of 10, a target 1.5 away
			// gives 2.25 < 4, so the unit attacks. A target 6 away gives 36, which lies between 4
			// and 100, so the charge goes on.
			if (distanceToTargetSq < minChargeRangeSq ||
				distanceToTargetSq > range * range)
			{
				m_unit.Renderer.SetAnim(CHARGE_ATTACK_HASH);

				m_unit.PathStop();
				return;
			}

			m_unit.PathMoveTo(m_lastKnownEntityPos.x, m_lastKnownEntityPos.y, m_lastKnownEntityPos.z);
			Vector3 toDirection = m_lastKnownEntityPos - m_unit.GetPos();
			toDirection.y = 0;
			// Turns gradually: with a delta of 0.02 and a TurnSpeed of 5, each frame blends a
			// tenth of the way from the current facing toward the target direction.
			Vector3 newDirection = Vector3.Lerp(m_unit.GetForwardDirection(), toDirection, delta * m_unit.CurrentBattleStats.TurnSpeed);
			m_unit.SetDirection(newDirection.normalized);

		}

		private static int CHARGE_HASH = Animator.StringToHash("Charge");
		private static int CHARGE_ATTACK_HASH = Animator.StringToHash("ChargeAttack");
	}
}
