/*
 * Runs a channeled attack for a ChannelingUnit. CanBegin picks a unit or tower target, and Begin
 * stops pathing, faces the target, starts the channel animation and the visuals, and listens for
 * two animation events. "onChannelStart" fixes where the channel aims, and from then on Update
 * checks the target, deals damage each time the attack timer runs out and passes the live engaged
 * entities to the visuals. The goal lasts until "onChannelEnd" clears m_channeling, because
 * CanStillBeUsed returns that flag. Area attacks damage what the visuals report as affected;
 * single-target attacks damage m_bestEntityToAttack.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Units.Renderers;
using RALRENOR.Net;

namespace RALRENOR.Units.Goals
{
	class ChanneledAttackEntityGoal : BaseUnitGoal, IAnimEventListener
	{
		public ChanneledAttackEntityGoal(Entity owner, EntityType eligibleCategories, IChannelingVisuals channelingVisuals)
			: base(owner, false)
		{
			m_channelingVisuals = channelingVisuals;
			m_timeUntilNextAttack = m_unit.CurrentBattleStats.TimeToFirstAttacksRandom;

			m_eligibleCategories = eligibleCategories;

			// Only category flags are accepted; any bit in EntityType.TypeMask makes the
			// constructor throw.
			if ((eligibleCategories & EntityType.TypeMask) != 0)
			{
				throw new System.Exception("AttackEntityGoal should only be given categories to choose from");
			}

			m_engagedEntities = new List<Entity>();

			// Null when the owner is not a ChannelingUnit, and the goal's other methods
			// dereference it.
			m_channelingUnit = m_unit as ChannelingUnit;
			m_attackingGoal = true;
			m_canFollow = true;
		}

		public override bool CanBegin()
		{
			if (m_unit.CurrentKeywordStats.UnableToAttackWithProjectiles) { return false; }
			if (!base.CanBegin()) { return false; }

			Entity bestEntityToAttack = null;

			// Units are tried first, and towers only when no unit was found and towers are
			// eligible.
			if ((m_eligibleCategories & EntityType.Unit) == EntityType.Unit)
			{
				bestEntityToAttack = m_channelingUnit.GetBestUnitToAttack(
					GetCachedAgentType(),
					bestEntityToAttack,
					true,
					false,
					false,
					m_channelingUnit.CanAttack,
					overwriteMinRange: m_channelingUnit.CurrentBattleStats.UnitAttackMinRange);
			}
			if (bestEntityToAttack == null && (m_eligibleCategories & EntityType.Tower) == EntityType.Tower)
			{
				bestEntityToAttack = m_channelingUnit.GetBestTowerToAttack(GetCachedAgentType(), true, false, m_channelingUnit.CanAttack, false, overwriteMinRange: m_channelingUnit.CurrentBattleStats.UnitAttackMinRange);
			}

			// Stored for Begin, so CanBegin has to succeed before Begin runs.
			m_bestEntityToAttack = bestEntityToAttack;
			return bestEntityToAttack != null;
		}

		public override void Begin(ref GoalContext context)
		{
			base.Begin(ref context);

			m_channelStarted = false;
			m_channeling = true;
			m_channelHasTicked = false;
			m_finishIsPending = false;

			m_channelingUnit.PathDisable();
			_lookAtEngagedEntity();

			m_channelingUnit.Renderer.AddAnimEventListener("onChannelEnd", this);
			m_channelingUnit.Renderer.AddAnimEventListener("onChannelStart", this);
			m_channelingUnit.Renderer.SetAnim(s_startChannelHash);

			m_channelingUnit.SignalChannelStart(m_bestEntityToAttack, m_eligibleCategories);

			// For area attacks the enemy god is stored, and the engaged list is refilled by
			// _updateChannelingStatus once the channel has started.
			if (m_channelingUnit.HasAttackModifier(AttackModifier.AreaOfEffect))
			{
				m_enemyGod = m_bestEntityToAttack.OwnerGod;

				_updateChannelingPosition();
				//Filter these entities later, when the channeling actually kicks off
			}
			else
			{
				m_engagedEntities.Add(m_bestEntityToAttack);
			}

			m_channelingVisuals.ChannelStart(m_channelingUnit, m_channelPosition);
			// Each channel waits the first-attack delay again, not the leftover time from the last
			// channel.
			m_timeUntilNextAttack = m_unit.CurrentBattleStats.TimeToFirstAttacksRandom;
		}

		public override void End()
		{
			base.End();
			m_channelingUnit.PathEnable();

			if (m_channelingVisuals != null)
			{
				m_channelingVisuals.ChannelEnd();
			}

			m_channelingUnit.SignalChannelEnd();

			m_channelingUnit.Renderer.RemoveAnimEventListener("onChannelEnd", this);
			m_channelingUnit.Renderer.RemoveAnimEventListener("onChannelStart", this);

			m_engagedEntities.Clear();
		}

		public override bool CanStillBeUsed()
		{
			if (!base.CanStillBeUsed()) { return false; }

			if (m_unit.CurrentKeywordStats.UnableToAttackWithProjectiles) { return false; }
			// Only the "onChannelEnd" event clears m_channeling, so a channel that is finishing
			// still runs until its animation sends that event.
			return m_channeling;
		}

		public override void Update(float delta)
		{
			_updateChannelingStatus();

			m_timeUntilNextAttack -= delta;
			// While a finish is pending the timer keeps counting down but no further hits land.
			if (m_timeUntilNextAttack <= 0 && !m_finishIsPending)
			{
				if (!m_channelHasTicked)
				{
					m_channelHasTicked = true;
				}

				_performAttack();
				m_timeUntilNextAttack = m_channelingUnit.CurrentBattleStats.TimeBetweenAttacksRandom;
			}

			if (m_channelingVisuals != null && !m_finishIsPending)
			{
				_filterEngagedEntities();
				m_channelingVisuals.ChannelUpdate(delta, s_filteredEntities, s_numFilteredEntities, m_channelPosition);
			}
		}

		/// <summary>
		/// Copies the engaged entities that still exist into the static buffer. The buffer is
		/// shared by every instance and is overwritten on each call, so its contents hold only
		/// until the next filter call.
		/// </summary>
		private void _filterEngagedEntities()
		{
			s_numFilteredEntities = 0;
			for (int i = 0; i < m_engagedEntities.Count; ++i)
			{
				var entity = m_engagedEntities[i];
				if(entity && !entity.IsDestroyed())
				{
					s_filteredEntities[s_numFilteredEntities++] = entity;
				}
			}
		}

		public IChannelingVisuals GetVisuals()
		{
			return m_channelingVisuals;
		}

		protected void _performAttack()
		{
			if (m_channelingUnit.HasAttackModifier(AttackModifier.AreaOfEffect))
			{

                // The visuals decide who is hit, so the damaged set follows the visual area and
                // not m_engagedEntities.
                foreach (Entity entity in GetVisuals().GetAffectedEntities())
				{
					m_channelingUnit.ApplyAttackModifiers(entity);
					if (m_channelingUnit.AttackStatusEffect)
					{
						entity.AddStatusEffect(m_channelingUnit.AttackStatusEffect, m_channelingUnit.GetEntityType());
					}
					// Each hit lands at the victim's own position with zero radius and zero force.
					entity.TakeDamage(m_channelingUnit.OwnerGod, entity.GetPos(), 
						m_channelingUnit.GetAttackDamageAgainst(entity), m_channelingUnit.DealsExplosive(), 0, 0, m_channelingUnit.GetSpecificEntityType());
				}
				if (m_channelingVisuals != null)
				{
					m_channelingVisuals.ChannelTick();
				}
			}
			else
			{
				m_channelingUnit.ApplyAttackModifiers(m_bestEntityToAttack);
				if (m_channelingUnit.AttackStatusEffect)
				{
					m_bestEntityToAttack.AddStatusEffect(m_channelingUnit.AttackStatusEffect, m_channelingUnit.GetEntityType());
				}

				m_bestEntityToAttack.TakeDamage(m_channelingUnit.OwnerGod, m_bestEntityToAttack.GetPos(), m_channelingUnit.GetAttackDamageAgainst(m_bestEntityToAttack), m_channelingUnit.DealsExplosive(), 0, 0,
					m_unit.GetSpecificEntityType());
				if (m_channelingVisuals != null)
				{
					m_channelingVisuals.ChannelTick();
				}
			}
		}

		/// <summary>
		/// "onChannelEnd" clears all channel flags so the goal ends. "onChannelStart" sets
		/// m_channelStarted, which lets _updateChannelingStatus run, and aims the channel.
		/// </summary>
		public void EventTriggered(string eventName)
		{
			if (eventName == "onChannelEnd")
			{
				m_channeling = false;
				m_channelHasTicked = false;
				m_finishIsPending = false;
			}
			else if (eventName == "onChannelStart")
			{
				m_channelStarted = true;
				_updateChannelingPosition();

			}
		}

		protected void _lookAtEngagedEntity()
		{
			Vector3 toDir = m_bestEntityToAttack.GetPos() - m_unit.GetPos();
			toDir.y = 0;

			m_channelingUnit.SetDirection(toDir.normalized);
		}

		/// <summary>
		/// Does nothing until the channel has started or after a finish is pending. Before the
		/// first tick it keeps re-aiming. An area channel re-queries enemies of the stored god
		/// within DamageRadius of the channel position; when none are left it goes idle, ends the
		/// visuals and signals the end. A single-target channel goes idle once its target becomes
		/// invalid.
		/// </summary>
		private void _updateChannelingStatus()
		{
			if (m_finishIsPending || !m_channelStarted) { return; }
			if (!m_channelHasTicked)
			{
				_updateChannelingPosition();
			}

			if (m_channelingUnit.HasAttackModifier(AttackModifier.AreaOfEffect))
			{
				m_engagedEntities = EntityManager.Instance.GetEntitiesOfGodWithinRange(m_enemyGod, m_channelPosition, m_channelingUnit.CurrentBattleStats.DamageRadius, m_eligibleCategories, 0f, m_channelingUnit.CanAttack);
				if (m_engagedEntities.Count == 0)
				{
                    m_channelingUnit.Renderer.SetAnim(s_idleHash);
					m_finishIsPending = true;
					if (m_channelingVisuals != null)
					{
						m_channelingVisuals.ChannelEnd();
					}

					m_channelingUnit.SignalChannelEnd();
				}
			}
			else if (_targetInvalid(m_bestEntityToAttack))
			{
                m_channelingUnit.Renderer.SetAnim(s_idleHash);
				m_finishIsPending = true;
			}
		}

		/// <summary>
		/// Retargets when the unit does not lock onto targets or when the current target is
		/// invalid. The channel position only moves before the first tick, so once damage has
		/// started the area stays where it is. With SelfTarget the channel sits on the unit itself.
		/// </summary>
		protected void _updateChannelingPosition()
		{
			Entity bestEntityToAttack = null;

			if (!m_unit.KeywordStats.LocksToTarget || _targetInvalid(m_bestEntityToAttack))
			{
				if ((m_eligibleCategories & EntityType.Unit) == EntityType.Unit)
				{
					bestEntityToAttack = m_channelingUnit.GetBestUnitToAttack(
						GetCachedAgentType(),
						bestEntityToAttack,
						true,
						false,
						false,
						m_channelingUnit.CanAttack,
						overwriteMinRange: m_channelingUnit.CurrentBattleStats.UnitAttackMinRange);
				}
				if (bestEntityToAttack == null && (m_eligibleCategories & EntityType.Tower) == EntityType.Tower)
				{
					bestEntityToAttack = m_channelingUnit.GetBestTowerToAttack(GetCachedAgentType(), true, false, m_channelingUnit.CanAttack, false, overwriteMinRange: m_channelingUnit.CurrentBattleStats.UnitAttackMinRange);
				}
				if (bestEntityToAttack != m_bestEntityToAttack)
				{
					m_bestEntityToAttack = bestEntityToAttack;
				}
			}

			if (m_channelingUnit && m_bestEntityToAttack && !m_channelHasTicked)
			{
				m_channelPosition = m_channelingUnit.HasAttackModifier(AttackModifier.SelfTarget) ? m_channelingUnit.GetPos() : m_channelingUnit.GetBestPositionForPlacement(m_bestEntityToAttack);
			}
		}

		/// <summary>
		/// A target is invalid when it is null, destroyed, out of attack range or rejected by
		/// CanAttack.
		/// </summary>
		private bool _targetInvalid(Entity bestEntity)
		{
			return (bestEntity == null || bestEntity.IsDestroyed() || !m_unit.IsEntityWithinAttackRange(bestEntity)
				|| !m_channelingUnit.CanAttack(bestEntity));
		}

		protected static int s_startChannelHash = Animator.StringToHash("StartChannel");
        protected static int s_idleHash = Animator.StringToHash("Idle");

		/// <summary>
		/// Fixed size of 128; _filterEngagedEntities writes into it without a bounds check.
		/// </summary>
		private static Entity[] s_filteredEntities = new Entity[128];
		private static int s_numFilteredEntities = 0;

		protected List<Entity> m_engagedEntities;

		protected EntityType m_eligibleCategories;
		protected bool m_channeling;
		protected bool m_channelStarted;
		protected bool m_channelHasTicked;

		protected bool m_finishIsPending;

		protected Entity m_bestEntityToAttack;

		private IChannelingVisuals m_channelingVisuals;
		protected ChannelingUnit m_channelingUnit;

		private float m_timeUntilNextAttack;
		private Vector3 m_channelPosition;

		//AoE channel needs to apply knowledge of the enemy god, in case all units die
		private God m_enemyGod;
	}
}
