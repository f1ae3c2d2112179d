/*
 * A shared base for unit goals: it holds the owning unit, the goal context and the flags that
 * other goals and the AI read through CanFollow, CanLeapAt and WasAttacking. Begin stores the
 * context and End writes m_attackingGoal back into it, so subclasses that override these two
 * methods call the base versions. The helper methods carry the shared mechanics: picking a navmesh
 * agent type for a trip, landing direct or splash hits, applying one hit's damage, and claiming an
 * attack slot around a target.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using System;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Util;
using UnityEngine.UI;
using RALRENOR.Net;

namespace RALRENOR.Units.Goals
{
	public abstract class BaseUnitGoal : Goal
	{
		/// <summary>
		/// Copy of the context given to Begin; End writes WasAttacking into this copy.
		/// </summary>
		protected GoalContext m_context;
		protected bool m_canFollow;
		protected bool m_canLeapAt;
		protected bool m_attackingGoal;
		/// <summary>
		/// Stays null when the unit has no movement formation; SetFormationType reads it.
		/// </summary>
		protected Formation m_unitFormation;

		private bool m_canRunWhenDead;
		protected Unit m_unit;

		private const float MAX_ALLOWED_DISTANCE_TO_PATH = 0.1f;

		protected BaseUnitGoal(Entity owner, bool canRunWhenDead = false)
			: base(owner)
		{
			// Only units may own these goals; any other entity makes the constructor throw.
			if (!owner.IsA(EntityType.Unit))
			{
				throw new Exception("This goal can only be used by units");
			}

			m_canRunWhenDead = canRunWhenDead;

			m_unit = (Unit)owner;

			m_canFollow = false;

			if (m_unit.MovementFormation != null)
			{
                m_unitFormation = FormationManager.Instance.GetFormation(m_unit.MovementFormation.name);
			}

			m_attackingGoal = false;
			m_canLeapAt = true;
		}

		public override void Begin(ref GoalContext context)
		{
			m_context = context;
		}

		public override void End()
		{
			m_context.WasAttacking = m_attackingGoal;
		}

		public override bool CanBegin()
		{
			return m_canRunWhenDead || !m_unit.IsDead(); //don't do anything if dead
		}

		public override bool CanStillBeUsed()
		{
			return m_canRunWhenDead || !m_unit.IsDead(); //don't do anything if dead
		}

		public string PrintOwnerName()
		{
			return m_unit.Name;
		}

		/// <summary>
		/// Plans a path to endPos with the formation's preferred agent type and with its fallback
		/// type, then keeps the preferred path only if it is complete, starts within
		/// MAX_ALLOWED_DISTANCE_TO_PATH of the unit, and is shorter than 1.3 times the fallback
		/// path. For example, a preferred length of 12 against a fallback of 10 gives a ratio of
		/// 1.2, so the preferred path is used; 13 against 10 gives 1.3, so the fallback is used.
		/// Flying units keep their current path.
		/// </summary>
		public void SetFormationType(Vector3 endPos)
		{
			if (m_unit.CurrentKeywordStats.Flying) { return; }

			// Try with the formationType
			m_unit.PathSetAgentType(m_unitFormation.PrefferedAgentType);
			NavMeshPath pathPreffered = m_unit.PathDirtyCalculatePath(m_unit.GetPos(), endPos);
			float lengthPreferred = PathUtil.PathLength(pathPreffered.corners);


			// Try with the fallback
			m_unit.PathSetAgentType(m_unitFormation.FallbackAgentType);
			NavMeshPath pathFallback = m_unit.PathDirtyCalculatePath(m_unit.GetPos(), endPos);
			float lengthFallback = PathUtil.PathLength(pathFallback.corners);


			// Float division, so a fallback length of zero gives infinity or NaN; neither is below
			// 1.3, so the fallback path wins.
			float lengthRatio = lengthPreferred / lengthFallback;
			float maxAllowedLengthRatio = 1.3f;

			// Have both a path for the preferred type then found valid
			bool preferTypeValid = false;
			if (pathPreffered.status != NavMeshPathStatus.PathInvalid && pathPreffered.status != NavMeshPathStatus.PathPartial && MathUtil.WithinDistance(pathPreffered.corners[0], m_unit.GetPos(), MAX_ALLOWED_DISTANCE_TO_PATH))
			{
				preferTypeValid = true;
			}

			// Path that we want exists, and is a reasonable path
			if (				  (pathPreffered.status != NavMeshPathStatus.PathInvalid && pathPreffered.status != NavMeshPathStatus.PathPartial && lengthRatio < maxAllowedLengthRatio) 
								 && preferTypeValid)
			{
				// The agent type is set again because the fallback type was the last one set
				// during planning.
				m_unit.PathSetAgentType(m_unitFormation.PrefferedAgentType);
				m_unit.PathOverridePath(pathPreffered);
			}
			else
			{
				m_unit.PathSetAgentType(m_unitFormation.FallbackAgentType);
				m_unit.PathOverridePath(pathFallback);
			}
		}

		/// <summary>
		/// A target is valid when it is not null, not destroyed and within the unit's attack range.
		/// </summary>
		protected bool _verifyTargetIsValid(Entity entityToAttack, bool addDamageRadius = false, bool accountForRadius = false)
		{
			return entityToAttack != null && !entityToAttack.IsDestroyed() && m_unit.IsEntityWithinAttackRange(entityToAttack, false, addDamageRadius, accountForRadius);
		}

		protected void _directAttackLanded(Entity entityToAttack)
		{
			_dealDamage(entityToAttack);
		}

		/// <summary>
		/// Damages enemy units and towers within DamageRadius of lastKnownPos. With LimitVictims
		/// set, damage stops after MaxTargets hits. numVictims only counts entities that were
		/// damaged, so entities outside the cone do not use up the limit.
		/// </summary>
		protected void _splashAttackLanded(Vector3 lastKnownPos)
		{
			bool isBehemoth = m_unit.IsType(EntityType.Behemoth);
			int numVictims = 0;
			EntityManager.Instance.MapEntitiesOfGodWithinRange(m_unit.OwnerGod.GetOpponent(),
				lastKnownPos, m_unit.CurrentBattleStats.DamageRadius, delegate (Entity entity)
				{
					if (m_unit.CurrentKeywordStats.LimitVictims && numVictims >= m_unit.CurrentBattleStats.MaxTargets)
					{
						return;
					}

					if (m_unit.HasAttackModifier(AttackModifier.Cone))
					{
						// Cone test: the cosine between the unit's forward direction and the
						// direction to the entity must reach 1 minus ConeDegrees/180, so a larger
						// ConeDegrees lowers the threshold and widens the cone.
						if (Vector3.Dot(m_unit.GetForwardDirection(), (entity.GetPos() - m_unit.GetPos()).normalized) >= 1 - m_unit.CurrentKeywordStats.ConeDegrees / 180)
						{
							_dealDamage(entity);

						}
						else
						{
							return;
						}

					}else{
						_dealDamage(entity);
					}

					// A behemoth scores a kill when the unit it just damaged is now dead and the
					// owner is not an AI god.
					if (isBehemoth)
					{
						var unit = entity as Unit;
						if (unit && unit.IsDead() && !m_unit.OwnerGod.IsAI())
						{
							(m_unit as Behemoth).AddKillForBehemoth();
						}
			
					}
					numVictims++;
				}, EntityType.Unit | EntityType.Tower);
		}

		/// <summary>
		/// Damage is computed before the attack modifiers and the status effect are applied, so
		/// they do not change the amount of this hit. The hit then lands at the attack explosion
		/// point.
		/// </summary>
		protected virtual void _dealDamage(Entity entity)
		{
			float damage = m_unit.GetAttackDamageAgainst(entity);
			m_unit.ApplyAttackModifiers(entity);

		if(m_unit.AttackStatusEffect != null){
			entity.AddStatusEffect(m_unit.AttackStatusEffect, m_unit.GetEntityType());
		}
			var stats = m_unit.CurrentBattleStats;
			entity.TakeDamage(m_unit.OwnerGod, m_unit.GetAttackExplosionPoint(entity), 
			   damage, m_unit.DealsExplosive(), stats.DamageRadius, stats.ExplosiveForce, m_unit.GetSpecificEntityType(), false, m_unit.CurrentKeywordStats);
		}

		/// <summary>
		/// Keeps a slot only while it belongs to the current target's game object. Otherwise it
		/// tries to claim a free slot on the target: the target must have UnitSlots, the unit must
		/// be in range and must not be flying. After claiming, a commander deactivates its group,
		/// any other grouped unit leaves its group, and the unit walks to the slot. The result can
		/// be null, and the caller stores it for the next call.
		/// </summary>
		protected static UnitSlots.SlotToken _updateSlot(UnitSlots.SlotToken slot, Unit unit, Entity target)
		{
			if (slot != null && target != null && slot.UnitSlots.gameObject != target.gameObject)
			{
				slot = null;
			}

			if (slot == null && target && !unit.CurrentKeywordStats.Flying)
			{
				UnitSlots unitSlots = target.GetComponent<UnitSlots>();
				if (unitSlots != null && unitSlots.WithinRange(unit))
				{
					slot = unitSlots.GetAndClaimSlot(unit);
					if (slot != null)
					{
						if (unit.IsInGroup())
						{
							if (unit.IsCommander())
							{
								unit.UnitGroup.SetActive(false);
							}
							else if (unit.IsInGroup())
							{
								unit.UnitGroup.LeaveGroup(unit);
								unit.UnitGroup = null;
							}
						}

						unit.PathEnable();
						unit.PathMoveTo(slot.Position);
						unit.Renderer.SetAnim(s_walkHash, 1.0f);
						unit.SetAnimationSpeed(unit.Renderer.GetMovementAnimationOffset());
					}
				}
			}

			return slot;
		}

		public void ResetFormationType()
		{
			m_unit.ResetFormationType();
		}

		protected int GetCachedAgentType()
		{
			return m_unit.GetCachedAgentType();
		}

		public virtual bool CanFollow()
		{
			return m_canFollow;
		}

		public virtual bool CanLeapAt()
		{
			return m_canLeapAt;
		}

		/// <summary>
		/// Hashes the walk animation name once for every instance; _updateSlot uses it.
		/// </summary>
		static BaseUnitGoal()
		{
			s_walkHash = Animator.StringToHash("Walk");
		}

		static int s_walkHash;
	}

}
