/*
 * Drives a witch's ranged attack on enemy units. CanBegin picks a target, but only on the witch's
 * load-balancer step. Update re-paths toward the target and counts down to the next attack.
 * _performAttack starts the attack animation, and the "projectileReleased" animation event then
 * fires the projectile. OnProjectileHit damages either the tracked target alone or every opponent
 * unit within the damage radius. m_attacking is true from animation start until release. The
 * listener lives from Begin to End, and End saves the unfinished cooldown in the GoalContext.
 */
using System;
using UnityEngine;

using RALRENOR.Entities.AI;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Pathfinding;
using RALRENOR.Projectiles;
using RALRENOR.Audio;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
	public class WitchAttackEntityGoal : BaseUnitGoal, IAnimEventListener
	{
		//---------- PROTECTED VARIABLES ----------

		protected bool m_loadBalancingEnabled = false;
		/// <summary>
		/// Must hold only category bits, because the constructor throws if any EntityType.TypeMask
		/// bit is set. CanBegin acts only on EntityType.Unit.
		/// </summary>
		protected EntityType m_eligibleCategories;                  // what entities can we pick?

		/// <summary>
		/// Reassigned by every CanBegin and may become null, so launch and damage code check for
		/// null.
		/// </summary>
		protected Entity m_bestEntityToAttack = null;           // who are we currently trying to attack?

		/// <summary>
		/// In seconds. It counts down only while m_attacking is false.
		/// </summary>
		protected float m_timeUntilNextAttack = 0f;                 // how much time before we strike?
		/// <summary>
		/// True from _performAttack until _launchProjectile. While it is true, the cooldown pauses
		/// and CanInterrupt refuses unless the unit is dead.
		/// </summary>
		protected bool m_attacking = false;

		/// <summary>
		/// Reused for every launch. EntityUtil fills its Position and Time by ref just before
		/// firing.
		/// </summary>
		protected ProjectileAttackParam m_attackParam;

		/// <summary>
		/// Animation identifiers handed to Renderer.SetAnim. s_walkHash is restored after each
		/// launch.
		/// </summary>
		protected static int s_attackHash = 1080829965;
		protected static int s_walkHash = 765711723;

		/// <summary>
		/// The owner cast to Witch, used for witch-only members such as the load balancer, target
		/// search and projectile prefab.
		/// </summary>
		private readonly Witch m_witchUnit;

		//---------- PUBLIC METHODS ----------

		public WitchAttackEntityGoal( Entity owner, EntityType targetedEntity )
			: base( owner, false )
		{
			m_eligibleCategories = targetedEntity;
			m_loadBalancingEnabled = true;
			// Throws on any TypeMask bit, so callers may pass category flags only.
			if( ( m_eligibleCategories & EntityType.TypeMask ) != 0 )
				throw new Exception( "AttackEntityGoal should only be given categories to choose from" );
			m_witchUnit = m_unit as Witch;
			m_attackParam = new ProjectileAttackParam();
			m_attackingGoal = true;
		}

		public override bool CanBegin()
		{
			if( !base.CanBegin() )
				return false;

			// Throttles the target search. Off-step frames return false before any search runs.
			if( m_loadBalancingEnabled && !m_witchUnit.IsOnLoadBalancerStep() )
				return false;

			Entity matchingEntity = null;

			// Only the Unit category triggers a search. With any other category matchingEntity
			// stays null and the goal can't begin.
			if( ( m_eligibleCategories & EntityType.Unit ) == EntityType.Unit )
			{
				matchingEntity = m_witchUnit.GetBestUnitToAttack( GetCachedAgentType(), null, false, false, false, m_witchUnit.DoesNotHaveStatusEffect );
			}

			// Assigns even a null result, so a failed search clears the old target.
			if( matchingEntity != m_bestEntityToAttack )
			{
				m_bestEntityToAttack = matchingEntity;
			}

			return m_bestEntityToAttack != null;
		}

		public override bool CanStillBeUsed()
		{
			if( !base.CanStillBeUsed() )
				return false;

			// A target that already carries the witch's attack status effect is treated as
			// finished, which forces a new search.
			bool isAttackStatusEffect = m_bestEntityToAttack != null && m_bestEntityToAttack.HasStatusEffect( m_witchUnit.AttackStatusEffect );

			if( m_bestEntityToAttack != null
			   && !m_bestEntityToAttack.IsDestroyed()
			   && m_unit.IsEntityWithinAttackRange( m_bestEntityToAttack, false, false, false )
			   && !isAttackStatusEffect
			)
				return true;

			// Re-searches at once with throttling off, then restores the flag. The goal also stays
			// usable while an attack animation is running, so the pending release still happens.
			m_loadBalancingEnabled = false;
			var result = CanBegin() || m_attacking;
			m_loadBalancingEnabled = true;

			return result;
		}

		public override bool CanInterrupt()
		{
			// Interruptible only between attacks, or once the unit is dead.
			return m_unit.IsDead() || !m_attacking;
		}

		public override void Begin( ref GoalContext context )
		{
			base.Begin( ref context );
			// Resumes a cooldown saved by an earlier attacking goal if the context says one was
			// running. Otherwise it waits the unit's first-attack delay.
			m_timeUntilNextAttack = context.WasAttacking ? context.TimeRemainingBeforeAttack : m_unit.GetTimeToFirstAttack();

			m_witchUnit.Renderer.AddAnimEventListener( "projectileReleased", this );

			m_attacking = false;
		}

		public override void End()
		{
			base.End();
			// Begin reads this value back when context.WasAttacking is set.
			m_context.TimeRemainingBeforeAttack = m_timeUntilNextAttack;

			m_witchUnit.Renderer.RemoveAnimEventListener( "projectileReleased", this );
		}

		public override void Update( float delta )
		{
			// Re-paths to the target's current position every frame, including while the attack
			// animation plays.
			if( m_bestEntityToAttack )
			{
				Vector3 targetPos = m_bestEntityToAttack.GetPos();
				m_unit.PathMoveTo( targetPos.x, targetPos.y, targetPos.z );
			}

			if( !m_attacking )
			{
				m_timeUntilNextAttack -= delta;

				if( m_timeUntilNextAttack <= 0.0f )
				{
					_performAttack();

					// Example: with 0.3 s left and a delta of 0.5, the timer reaches -0.2, the
					// attack starts, and the timer is replaced by a fresh interval, so the 0.2
					// overshoot is dropped.
					m_timeUntilNextAttack = m_unit.GetTimeBetweenAttacks();
				}
			}
		}

		/// <summary>
		/// Used by IAnimEventListener
		/// </summary>
		/// <param name="eventName"></param>
		public void EventTriggered( string eventName )
		{
			// The projectile leaves at the animation frame that raises this event, not when the
			// attack begins.
			if( eventName == "projectileReleased" )
			{
				_launchProjectile();
			}
		}

		public void OnProjectileHit( Projectile projectile, Entity entityHit )
		{
			var opponent = m_witchUnit.OwnerGod.GetOpponent();

			// Single-target mode: DealtDamage makes each projectile damage only once, even if the
			// hit callback fires again.
			if( m_witchUnit.HasAttackModifier( AttackModifier.Single ))
			{
				if( !projectile.DealtDamage )
				{
					projectile.DealtDamage = true;

					_damageTarget(entityHit, projectile);
				}

				return;
			}
			else 
			{
				// Area mode: an explosion effect at the projectile, then damage to opponent units
				// around it.
				ExplosionManager.Instance.TriggerLocalExplosion( m_witchUnit.Renderer.GetExplosionName(), projectile.transform.position );

				projectile.DealtDamage = true;

				var projPos = projectile.transform.position;

				float damage;
				
				// Damage is rolled per entity. The filter drops units whose keyword stats set
				// IgnoreProjectiles.
				EntityManager.Instance.MapEntitiesOfGodWithinRange( opponent, projPos, m_witchUnit.CurrentBattleStats.DamageRadius, ( Entity entity ) =>
				{
					damage = m_witchUnit.GetAttackDamageAgainst( entity );
					m_witchUnit.ApplyAttackModifiers( entity );
					
					if( m_witchUnit.AttackStatusEffect != null )
					{
						entity.AddStatusEffect( m_witchUnit.AttackStatusEffect, m_witchUnit.GetEntityType() );
					}

					// Passes DamageRadius and ExplosiveForce, whereas the single-target path
					// passes zero for both.
					entity.TakeDamage( m_witchUnit.OwnerGod, projPos, damage, m_witchUnit.DealsExplosive(), m_witchUnit.CurrentBattleStats.DamageRadius, m_witchUnit.CurrentBattleStats.ExplosiveForce, m_unit.GetSpecificEntityType() );
				}, EntityType.Unit, ( entity ) => !entity.IsA( EntityType.Unit ) || !( ( Unit )entity ).CurrentKeywordStats.IgnoreProjectiles );
			}
		}

		//---------- PRIVATE METHODS ----------

		private void _launchProjectile()
		{
			// Refreshes the aim point and flight time from the target's current position right
			// before firing.
			EntityUtil.UpdateProjectileEntityAttackParam( m_bestEntityToAttack, m_unit, ref m_attackParam );

			// Sends the target's NetId, or -1 when there is no target. OnProjectileHit becomes the
			// hit callback.
			ProjectileManager.Instance.FireProjectile( m_witchUnit.GetProjectileLaunchPoint(), m_attackParam.Position, m_attackParam.Time, m_bestEntityToAttack ? m_bestEntityToAttack.NetId : -1, OnProjectileHit, m_witchUnit.ProjectilePrefab.name, m_unit.Renderer.GetSharedMaterial(), true );
			// Ends the attack, so the cooldown resumes and the goal can be interrupted.
			m_attacking = false;
			m_witchUnit.Renderer.SetAnim( s_walkHash );
		}

		private void _performAttack()
		{
			// Only starts the animation. Damage waits for the projectileReleased event.
			m_unit.Renderer.SetAnim( s_attackHash, 1f, true );
			m_unit.SetAnimationSpeed();
			m_attacking = true;
			( m_unit as ProjectileUnit ).SignalClientFire( m_bestEntityToAttack );
		}

		private void _damageTarget( Entity entity, Projectile projectile )
		{
			// Damages the goal's current target, which is not necessarily the entity hit. Does
			// nothing if there is no target.
			Entity targetEntity = m_bestEntityToAttack;
			if( targetEntity == null )
			{
				return;
			}

			float damageRadius = m_witchUnit.CurrentBattleStats.DamageRadius;
			Vector3 projectilePos = projectile.transform.position;
			if( !targetEntity.CurrentKeywordStats.IgnoreProjectiles )
			{
				// A hit counts if the projectile struck the target directly or landed within
				// DamageRadius of it. Example: 0.3 away with a radius of 0.4 counts.
				if( entity == targetEntity || MathUtil.WithinDistance( projectilePos, targetEntity.GetPos(), damageRadius ) )
				{
					var damage = m_witchUnit.GetAttackDamageAgainst( targetEntity );
					m_witchUnit.ApplyAttackModifiers( targetEntity );

					if( m_unit.AttackStatusEffect )
					{
						targetEntity.AddStatusEffect( m_unit.AttackStatusEffect, m_unit.GetEntityType() );
					}

					targetEntity.TakeDamage( m_witchUnit.OwnerGod, projectilePos, damage, m_witchUnit.DealsExplosive(), 0f, 0f, m_witchUnit.GetSpecificEntityType() );
				}
			}
		}
	}
}
