using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Entities;
using RALRENOR.Projectiles;
using RALRENOR.Entities.AI;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
	/// <summary>
	/// Very similar to the regular attack entity goal, rotates the pivot to align with the attacking target. Fires
	/// a persisting laser along the cursor, with a large damage window and time between attacks.
	/// </summary>
	public class WarbotAttackEntityGoal : ProjectileAttackEntityGoal
	{
		private const string PLAY_CHARGE_LOOP = "Play_Warbot_Weapon_Charge_Loop";
		private const string STOP_CHARGE_LOOP = "Stop_Warbot_Weapon_Charge_Loop";
		private const string CHARGE_LOOP_RTPC = "Warbot_Weapon_Charge_Amount";
		private const string PLAY_WARBOT_CLANK = "Play_Warbot_Clank";

		//Necessary references
		private readonly IEventListener m_listener;
		private readonly Laser m_projectilePrefab;
		private Laser m_activeLaser;
		private ProjectileAttackParam m_attackParam;
		private WarBotTargettingVisuals m_visualsInstance;
		private WarBot m_warbot;
		private float m_timeBetweenTicks;

		/// <summary>
		/// Time before the lasers detect that there isn't a line of sight.
		/// By handling this time, misalignment between the unit's level of sight and the warbot's is mitigated.
		/// </summary>
		private float m_lineOfSightTimer;
		private float m_beamPowerUpTime;
		private bool m_bestEntityValid;
		private bool m_playingChargeUpSfx;
		private Vector3 m_lastKnownPos;
		private Transform m_pivotBone;
		private Quaternion m_initialRotation;

		/// <summary>
		/// Maps each entity inside the active laser to seconds left before its next damage tick.
		/// </summary>
		private Dictionary<Entity, float> m_entitiesInLaser = new Dictionary<Entity, float>();

		public WarbotAttackEntityGoal(WarBot owner, EntityType eligibleCategories,
			WarBotTargettingVisuals visuals, //Visuals for the beam ceiling
			Transform pivotBone, // Transform for the legs
			IEventListener listener = null, bool useNavmeshRaycast = false,
			Func<Entity, bool> unitDefinedFilter = null) : base(owner, eligibleCategories,
			listener: listener, useNavmeshRaycast: useNavmeshRaycast, unitDefinedFilter: unitDefinedFilter) {
			//Inits
			m_attackParam = new ProjectileAttackParam();
			m_warbot = owner;
			m_projectilePrefab = m_warbot.ProjectilePrefab.GetComponent<Laser>();

			//Cached references
			m_listener = listener;
			m_visualsInstance = visuals;

			//Overwriting Attack Hash
			m_overwrittenAttackHash = 1833220059;

			//Preventing override from the base goal
			m_rotateToFaceEntity = false;

			//Setting up the pivot
			m_pivotBone = pivotBone;
			m_initialRotation = m_pivotBone.transform.rotation;

			//Warbot parameters
			m_lineOfSightTimer = m_warbot.LineOfSightTimer;
			// The charge time is the first countdown, the reset value after each shot, and the
			// divisor of the charge RTPC.
			m_beamPowerUpTime = m_warbot.GetTimeToFirstAttack();
		}

		public override void Begin(ref GoalContext context)
		{
			base.Begin(ref context);
			m_warbot.PathDisable();

//Checking if the Warbot should use the last context for the attack cooldown
			if (context.WasAttacking) {
				TimeUntilNextAttack = context.TimeRemainingBeforeAttack;
			} else {
				//Setting the visuals turned on for the laser aiming UI
				TimeUntilNextAttack = m_beamPowerUpTime;

				Vector3 startingPos = m_unit.GetPos();
				startingPos.y += m_warbot.GetVerticalFiringOffset();

				//Checking to see if visuals exist
				if (m_visualsInstance) {
					m_visualsInstance.InitializeTargetting(startingPos, m_bestEntityToAttack, TimeUntilNextAttack);
				}

				//Checking if the warbot has a particle system, then playing that
				if (m_warbot.ChargeUpEffect) {
					m_warbot.ChargeUpEffect.Play();
				}

				// Cleared so that Update posts the charge loop again.
				if (m_playingChargeUpSfx) {
					m_playingChargeUpSfx = false;
				}
			}

			m_warbot.SetAttacking(true);

			//Starting the visual attack start
			m_warbot.SignalStartAttack(m_bestEntityToAttack);
		}

		public override void Pause() {
			base.Pause();
			//Freezing the lasers
			if (m_activeLaser != null) {
				m_activeLaser.Freeze(true);
			}
		}

		public override void Resume() {
			base.Resume();
			if (m_activeLaser != null) {
				m_activeLaser.Freeze(false);
			}
		}

		public override void End()
		{
			base.End();
			m_warbot.PathEnable();

			m_warbot.SetAttacking(false);

			m_warbot.SignalEndAttack();
			m_visualsInstance.EndTargetting();

			if (m_playingChargeUpSfx) {
				AkSoundEngine.PostEvent(STOP_CHARGE_LOOP, Owner.gameObject);
				m_playingChargeUpSfx = false;
			}

			//Checking if the warbot has a particle system, then turning off that
			if (m_warbot.ChargeUpEffect) {
				m_warbot.ChargeUpEffect.Stop();
			}
		}

		public override void Update(float delta)
		{
			//Updating the lifetime before damage application time
			if (m_activeLaser)
			{
				// Mirrors the laser's lifetime only while a laser exists.
				FiringTimeForAI = m_activeLaser.Lifetime;
			}

			//Checking if the target should be lost
			if(_checkTargetLost()) {
				//Checking if the unit should even continue to attack or should quit attacking
				if(!CanBegin()) {
					m_bestEntityValid = false;

					//Stopping the unit from firing early so the beam instantly stops
					if(m_activeLaser != null) {
						m_activeLaser.UpdateLifetime(m_warbot.LineOfSightTimer);
					}
				}
				else {
					// A new target qualifies, so the attack signal is sent again for it.
					m_warbot.SignalStartAttack(m_bestEntityToAttack);
				}
			}
			else {
				m_bestEntityValid = true;
				// This is the same aim point as the sight checks, the target offset plus the laser
				// radius. It is kept for aiming while the target is invalid.
				m_lastKnownPos = m_bestEntityToAttack.GetPos();
				m_lastKnownPos.y += m_bestEntityToAttack.GetVerticalTargetOffset() +
				                    m_projectilePrefab.LaserRadius;
			}

			//Checking the time between attacks
			if(!m_attacking && !m_unit.Renderer.IsScalingOut()) {
				//Displaying sound effects when powering up
				if (!m_playingChargeUpSfx) {
					m_playingChargeUpSfx = true;

					//Player SFX
					AkSoundEngine.PostEvent(PLAY_CHARGE_LOOP, m_warbot.gameObject);

					//Checking if the warbot has a particle system, then playing that
					if (m_warbot.ChargeUpEffect) {
						m_warbot.ChargeUpEffect.Play();
					}
				}

				TimeUntilNextAttack -= delta;

				//Setting the beam power
				AkSoundEngine.SetRTPCValue(CHARGE_LOOP_RTPC, 1 - TimeUntilNextAttack / m_beamPowerUpTime,  m_warbot.gameObject);

				//Checking if the targetted entity is in front of the warbot, charging up as needed
				if (TimeUntilNextAttack <= 0 && m_bestEntityToAttack != null && !m_bestEntityToAttack.IsDestroyed() && _isTargetInFront()) {
					_performAttack();
					// The ranges widen to the secondary radius while the laser lives.
					// UpdateEntityList restores them when the attack ends.
					m_maxUnitRange = m_warbot.CurrentBattleStats.SecondaryAttackRadius;
					m_maxTowerRange = m_warbot.CurrentBattleStats.SecondaryAttackRadius;

					TimeUntilNextAttack = m_beamPowerUpTime;
					m_playingChargeUpSfx = false;

					//Stopping the loop;
					AkSoundEngine.PostEvent(STOP_CHARGE_LOOP, m_warbot.gameObject);
				}
			}
			// Damage ticks every frame, whether or not the goal is charging.
			_tickDamage(delta);

			EntityUtil.UpdateProjectileEntityAttackParam(m_bestEntityToAttack, m_unit, ref m_attackParam);
			m_warbot.RotateAboutPivotTowardsEntity(delta, m_bestEntityToAttack, m_bestEntityValid, m_lastKnownPos, m_attacking);
		}

		/// <summary>
		/// Updater used by a Laser to decrease overall cost.
		/// </summary>
		/// <param name="entities">Entities within the laser.</param>
		public void UpdateEntityList(List<Entity> entities, bool attackEnded = false) {
			//If the attack ended, reset certain parameters that are dependent on the attack's status
			if (attackEnded) {
				// Runs once when the laser reports its end. It restores the normal ranges and
				// drops the laser reference.
				m_attacking = false;
				m_maxUnitRange = m_warbot.CurrentBattleStats.UnitAttackMaxRange;
				m_maxTowerRange = m_warbot.CurrentBattleStats.TowerAttackMaxRange;
				m_activeLaser = null;
				m_warbot.Renderer.SetAnim(2081823275, 1f, false);

				//Playing overheat effect for the warbot
				if (m_warbot.OverheatEffect != null) {
					m_warbot.OverheatEffect.Play();
				}
			}

			//Iterating backwards to remove stuff
			for(int i = m_entitiesInLaser.Count - 1; i >= 0; i--) {
				Entity stored = m_entitiesInLaser.Keys.ElementAt(i);
				if(!entities.Contains(stored)) {
					m_entitiesInLaser.Remove(stored);
				}
			}

			//Adding any missing units to the list
			foreach(Entity entity in entities) {
				if(!m_entitiesInLaser.ContainsKey(entity)) {
					// Zero makes a new entity take damage on the next tick.
					m_entitiesInLaser.Add(entity, 0);
				}
			}
		}

		protected override void _fireProjectile()
		{
			EntityUtil.UpdateProjectileEntityAttackParam(m_bestEntityToAttack, m_unit, ref m_attackParam);
			if (m_attackParam != null)
			{
				var enableHoming = true;

				var victimPosition = m_attackParam.Position;

				//Firing the projectile
				var shot = ProjectileManager.Instance.FireProjectile(m_warbot.GetProjectileLaunchPoint(),
					victimPosition, m_attackParam.Time, m_bestEntityToAttack ? m_bestEntityToAttack.NetId : -1, OnProjectileHit,
					m_warbot.ProjectilePrefab.name,
					trackTarget: enableHoming);

				m_activeLaser = shot as Laser;

				if (m_activeLaser != null) {
					//Setting the source
					m_activeLaser.SetSource(m_unit);
					// The laser reports its contained entities and its end back through
					// UpdateEntityList.
					m_activeLaser.UpdateEntityList += UpdateEntityList;
				}
			}

			//Checking if the warbot has a particle system, then turning off that
			if (m_warbot.ChargeUpEffect) {
				m_warbot.ChargeUpEffect.Stop();
			}
		}

		/// <summary>
		/// A missing or destroyed target counts as lost at once. Lost sight counts only after the
		/// timer runs out.
		/// </summary>
		private bool _checkTargetLost() {
			//Checking if the entity is even dead or null while advancing towards them
			if (m_bestEntityToAttack == null || m_bestEntityToAttack.IsDestroyed()) {
				return true;
			}
			//Checking if the unit has a line of sight
			else if(!_checkLinesOfSight()) {
				// Uses Time.deltaTime, not the delta given to Update.
				m_lineOfSightTimer -= Time.deltaTime;
				if(m_lineOfSightTimer <= 0) {
					// Restored so the next loss of sight needs the full duration again.
					m_lineOfSightTimer = m_warbot.LineOfSightTimer;
					//Triggering the laser's duration to end
					return true;
				}
			}
			else {
				m_lineOfSightTimer = m_warbot.LineOfSightTimer;
			}

			return false;
		}

		private bool _checkLinesOfSight() {
			bool isInSight = false;

			//Getting the target position depending on the firing offset, not the top of the entity
			Vector3 targetPos = m_bestEntityToAttack.GetPos();
			targetPos.y += m_bestEntityToAttack.GetVerticalTargetOffset() + m_projectilePrefab.LaserRadius;

			var param = new EntityUtil.SightCheckParams(0, 1 << 29, true, m_projectilePrefab.LaserRadius, 2, false);
			if (EntityUtil.CanSeeEntity(m_warbot.GetProjectileLaunchPoint(), targetPos, param) &&
			    m_warbot.EntityInAngularAndAttackRange(m_bestEntityToAttack)) {
				isInSight = true;
			}

			return isInSight;
		}

		/// <summary>
		/// Helper method to internally check if the target is in front of the unit.
		/// </summary>
		/// <returns></returns>
		private bool _isTargetInFront() {
			Vector3 targetPos = m_bestEntityToAttack.GetPos();
			targetPos.y += m_bestEntityToAttack.GetVerticalTargetOffset() + m_projectilePrefab.LaserRadius;
			Vector3 targetDir = targetPos - m_warbot.GetProjectileLaunchPoint();

			// Vector3.Angle is unsigned, 0 to 180 degrees. The limit itself is exclusive.
			if(Vector3.Angle(m_warbot.PivotBone.forward, targetDir) < m_warbot.TargetInFrontAngleLimit) {
				return true;
			}
			return false;
		}

		private void _rotateAboutPivotTowardsEntity(float delta)
		{
			//Checking if the entity is visible, otherwise returning to the original rotation
			if (m_bestEntityToAttack == null) {
				return;
			}

			//Setting the target position
			Vector3 targetPos;
			if (m_bestEntityValid) {
				targetPos = m_bestEntityToAttack.GetPos();
				targetPos.y += m_bestEntityToAttack.GetVerticalTargetOffset() + m_projectilePrefab.LaserRadius;
			}
			else {
				targetPos = m_lastKnownPos;
			}

			//Calculating the angle to the target
			Vector3 targetDir = targetPos - m_warbot.GetProjectileLaunchPoint();
			Vector3 pivotForward = m_pivotBone.forward;
			float signedAngle = Vector3.SignedAngle(pivotForward, targetDir, Vector3.up);
			if (signedAngle > 90) {
				targetDir = -Vector3.Cross(pivotForward, Vector3.up);
			}
			else if (signedAngle < -90) {
				targetDir = Vector3.Cross(pivotForward, Vector3.up);
			}

			//Applying a rotation speed based on the attack state
			float speed;
			if (m_attacking) {
				speed = delta * m_unit.CurrentBattleStats.FlightTurnSpeed * Mathf.Deg2Rad;
			}
			else {
				speed = delta * m_unit.CurrentBattleStats.FlightTurnSpeed * m_warbot.TrackingSpeedMultiplier *
				        Mathf.Deg2Rad;
			}
			m_pivotBone.forward = Vector3.RotateTowards(pivotForward, targetDir, speed, 1);
		}

		/// <summary>
		/// Ticks down all entities stored damage times, used to ensure that all entities are taking tick damage. Both Bosses and Commoners
		/// are affected by tick damage, unlike the rail gun's steady stream of damage.
		/// </summary>
		/// <param name="delta">Application Time.</param>
		private void _tickDamage(float delta) {
			// Works on a copy, because writing to the dictionary while enumerating it invalidates
			// the enumerator.
			List<KeyValuePair<Entity, float>> tempStore = m_entitiesInLaser.ToList();

			//Ticking down any units which are still there
			foreach(KeyValuePair<Entity, float> stored in tempStore) {
				float timeLeft = stored.Value;
				timeLeft -= delta;

				//Checking if the entity is ready for damage
				if(timeLeft <= 0) {
					Entity hitEntity = stored.Key;
					//Resetting the dictionary entry
					m_entitiesInLaser[hitEntity] = m_unit.CurrentBattleStats.TimeBetweenAttacksRandom;

					//Checking if the entity is still alive
					if(!hitEntity.IsDestroyed()) {
						//Actually applying damage
						float damage = m_unit.GetAttackDamageAgainst(hitEntity);
						m_unit.ApplyAttackModifiers(hitEntity);
						if (m_unit.AttackStatusEffect) {
							hitEntity.AddStatusEffect(m_unit.AttackStatusEffect, m_warbot.GetEntityType());
						}
						hitEntity.TakeDamage(m_unit.OwnerGod, hitEntity.GetPos(), damage, m_unit.DealsExplosive(),
							m_unit.CurrentBattleStats.DamageRadius, m_unit.CurrentBattleStats.ExplosiveForce, m_unit.GetSpecificEntityType());
					}
				}
				else {
					//Overwriting the value
					m_entitiesInLaser[stored.Key] = timeLeft;
				}
			}
		}
    }
}
