/*
 * Drives a ranged unit that charges up and fires a laser projectile, turning a spine pivot bone
 * toward its target and playing charge, spark and freeze effects. Awake builds the pivot, the goal
 * list and the laser prefab lookup, and the attack and engage goals decide on targets through
 * _canAttack and _canEngage. SignalStartAttack and SignalEndAttack send the attack state as RPCs.
 * Receiving clients set the target and m_warbotAttacking in _onRPCEvent, then in Update turn the
 * pivot, raise the charge sound parameter and count down the line-of-sight timer.
 * EntityInAngularAndAttackRange and Update share m_lostLineOfSight, m_lineOfSightTimer and
 * m_lastKnownEntity, so a target that drops out of range stays valid until that timer runs out.
 */
using System;
using System.Collections.Generic;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using RALRENOR.Projectiles;
using RALRENOR.Units.Goals;
using UnityEngine;
using RALRENOR.OptNet;

namespace RALRENOR.Units
{
    public class WarBot : ProjectileUnit
    {
        /// <summary>
        /// RPC event ids for this unit; AttackStart and AttackEnd are the ones sent and handled
        /// below, and _onRPCEvent casts the incoming byte id to this type.
        /// </summary>
        public enum WarbotRPC : byte
        {
            AttackEnd = 15,
            AttackStart = 16,
            WARBOT_RPC_ENDATTACK = 17,
            WARBOT_NUM_RPC = 2
        }

        /// <summary>
        /// Spark timing: a burst starts a random MinInterval..MaxInterval seconds after the last,
        /// and each burst loops for OverheatSparkTime seconds before looping is switched off.
        /// </summary>
        [Header("Sparks")] 
        public ParticleSystem SparkEffect;
        public float MaxInterval;
        public float MinInterval;
        public float OverheatSparkTime;
        
        public Transform SpineTransform;
        public ParticleSystem OverheatEffect;
        public WarBotTargettingVisuals WarbotVisuals;
        public Explosion DeathExplosion;
        public ParticleSystem ChargeUpEffect;
        public ParticleSystem SmokeEffectLarge;
        public ParticleSystem SmokeEffectSmall;
        public float LanceTime;
        /// <summary>
        /// Seconds a lost target still counts as in range; copied into the running timer on Awake
        /// and whenever a lost-target window resets, and passed to the fired laser as its lifetime
        /// while the target is lost.
        /// </summary>
        public float LineOfSightTimer;
        /// <summary>
        /// Scales FlightTurnSpeed while tracking before the laser fires and while returning to
        /// forward; during firing the plain turn speed is used.
        /// </summary>
        public float TrackingSpeedMultiplier;
        /// <summary>
        /// Elevation limits in degrees, measured from the horizontal, for targets above (Upper) or
        /// below (Lower) the launch point; Awake copies them to m_upperAngleMax and
        /// m_lowerAngleMax.
        /// </summary>
        public float UpperTargetAngleLimit;
        public float LowerTargetAngleLimit;
        public float TargetInFrontAngleLimit;
        public float DeathGibForce;
        public float GibRange;

        /// <summary>
        /// True from attack start (RPC, projectile release or fire) until the AttackEnd RPC or
        /// SetAttacking(false); Update tracks the target while true and eases back to forward while
        /// false, and the range check switches to SecondaryAttackRadius.
        /// </summary>
        private bool m_warbotAttacking = false;
        /// <summary>
        /// Set when a projectile is fired at a unit and cleared when the laser reports its attack
        /// ended; while true the pivot turns at the plain turn speed and the charge parameter stops
        /// rising.
        /// </summary>
        private bool m_laserFiring = false;

        /// <summary>
        /// Frozen flag from the previous frame, so _handleFrozenState runs only when freezing
        /// starts or ends.
        /// </summary>
        private bool m_lastFrozenState = false;
        private float m_chargingElapsedTime = 0f;

        /// <summary>
        /// True while the charge loop sound is due to start; Update clears it once the loop starts
        /// and ListUpdate sets it again when an attack ends, so the loop starts once per attack
        /// cycle.
        /// </summary>
        private bool m_playChargingSfx = true;

        private float m_upperAngleMax;
        private float m_lowerAngleMax;

        /// <summary>
        /// Seconds until the next spark burst; m_sparkLoopStopCounter holds the seconds left before
        /// a running burst stops looping.
        /// </summary>
        private float m_sparkCounter;
        private float m_sparkLoopStopCounter;

        /// <summary>
        /// Transform created in Awake above SpineTransform; it is rotated instead of the spine
        /// itself.
        /// </summary>
        public Transform PivotBone { get; private set; }

        //store positions in case this warbot loses track of its target
        private Vector3 m_lastKnownPos;
        //store when target has been lost, this timer is in sync with laser
        private bool m_lostLineOfSight = false;
        /// <summary>
        /// Counts down from LineOfSightTimer while the target is lost and is clamped at zero.
        /// </summary>
        private float m_lineOfSightTimer;

        private WarBotTargettingVisuals m_targettingVisuals;

        /// <summary>
        /// Laser component of ProjectilePrefab; its radius is added to target heights whenever the
        /// aim point is computed.
        /// </summary>
        private RALRENOR.Projectiles.Laser m_projectilePrefab;
        
        /// <summary>
        /// Last entity that passed both the angle and range checks; only this entity gets the
        /// lost-sight grace window.
        /// </summary>
        private RALRENOR.Entities.Entity m_lastKnownEntity;

        /// <summary>
        /// Animation event names registered with Renderer in Awake and matched in EventTriggered;
        /// the step, clank and servo names are also posted as sound events.
        /// </summary>
        private const string DEATH_OCCURED = "deathOccured";
        private const string PLAY_WARBOT_STEP = "Play_Warbot_Step";
        private const string PLAY_WARBOT_CLANK = "Play_Warbot_Clank";
        private const string PLAY_WARBOT_SERVO = "Play_Warbot_Servo";

        private const string PLAY_CHARGE_LOOP = "Play_Warbot_Weapon_Charge_Loop";
        private const string STOP_CHARGE_LOOP = "Stop_Warbot_Weapon_Charge_Loop";
        private const string CHARGE_LOOP_RTPC = "Warbot_Weapon_Charge_Amount";

        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.WarBot);
            // Each warbot gets its own copy of the targeting visuals with itself as SourceWarbot;
            // OnDestroy destroys the copy.
            if (WarbotVisuals)
            {
                m_targettingVisuals = Instantiate(WarbotVisuals);
                m_targettingVisuals.SourceWarbot = this;
            }

            //insert a pivot above the spine so it can be rotated freely
            GameObject pivot = new GameObject("PseudoBoneForRotate");
            pivot.transform.SetParent(SpineTransform.parent, true);
            pivot.transform.forward = transform.forward;
            pivot.transform.position = SpineTransform.position;
            // Reparenting keeps world positions, and zeroing the spine's local position then sets
            // it exactly on the pivot, so turning PivotBone turns the spine and everything under
            // it.
            SpineTransform.SetParent(pivot.transform, true);
            SpineTransform.transform.localPosition = Vector3.zero;
            PivotBone = pivot.transform;

            // The tower and unit WarbotAttackEntityGoal instances share the same visuals, pivot
            // transform and _canAttack check.
            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this, null, -1f, true, false));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new WarBotHeadToEnemyTowerGoal(this, -1f));
            m_goalSelector.AddGoal(new WarbotAttackEntityGoal(this, EntityType.Tower, m_targettingVisuals, pivot.transform, null, false, _canAttack));
            m_goalSelector.AddGoal(new WarBotEngageUnitGoal(this, _canEngage, -1f, -1f));
            m_goalSelector.AddGoal(new WarbotAttackEntityGoal(this, EntityType.Unit, m_targettingVisuals, pivot.transform, null, false, _canAttack));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));

            m_forceTrackTarget = true;
            m_upperAngleMax = UpperTargetAngleLimit;
            m_lowerAngleMax = LowerTargetAngleLimit;
            // The line-of-sight window starts full.
            m_lineOfSightTimer = LineOfSightTimer;

            Renderer.AddAnimEventListener(DEATH_OCCURED, this);
            Renderer.AddAnimEventListener(PLAY_WARBOT_STEP, this);
            Renderer.AddAnimEventListener(PLAY_WARBOT_SERVO, this);
            Renderer.AddAnimEventListener(PLAY_WARBOT_CLANK, this);

            // ProjectilePrefab must carry a Laser component; its radius becomes
            // m_projectileRadius.
            m_projectilePrefab = ProjectilePrefab.GetComponent<RALRENOR.Projectiles.Laser>();
            m_projectileRadius = m_projectilePrefab.LaserRadius;
            // Random delay before the first spark burst.
            m_sparkCounter = UnityEngine.Random.Range(MinInterval, MaxInterval);
        }

        /// <summary>
        /// Writes the target's net id into the AttackStart writer before sending; _receivedTarget
        /// reads it back in the same order.
        /// </summary>
        public void SignalStartAttack(RALRENOR.Entities.Entity target)
        {
            GameNetWriter bitStream = _getRPCWriter((byte)WarBot.WarbotRPC.AttackStart);
            bitStream.WriteNetId(target.NetId);
            _sendRPC((byte)WarBot.WarbotRPC.AttackStart);
        }

        /// <summary>
        /// AttackEnd carries no payload; receivers only clear m_warbotAttacking.
        /// </summary>
        public void SignalEndAttack() {
            _sendRPC((byte)WarBot.WarbotRPC.AttackEnd);
        }

        /// <summary>
        /// Used by both attack goals: rejects targets untargetable by projectiles, then runs the
        /// angle and range check, which also updates the lost-sight state.
        /// </summary>
        protected bool _canAttack(Entity entity)
        {
            return !entity.CurrentKeywordStats.UntargetableByProjectiles && EntityInAngularAndAttackRange(entity);
        }

        /// <summary>
        /// Used by the engage goal: only the elevation angle is tested, with no range limit and no
        /// change to the lost-sight state.
        /// </summary>
        protected bool _canEngage(Entity entity)
        {
            return !entity.CurrentKeywordStats.IgnoreProjectiles 
                   && !entity.CurrentKeywordStats.UntargetableByProjectiles
                   && EntityInAngularRange(entity);
        }

        /// <summary>
        /// The base handler always runs first; the two ids handled here return true whatever it
        /// returned, and any other id returns the base result.
        /// </summary>
        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            bool result = base._onRPCEvent(eventId, data);
            switch ((WarBot.WarbotRPC)eventId)
            {
                case WarBot.WarbotRPC.AttackEnd:
                    m_warbotAttacking = false;
                    return true;
                case WarBot.WarbotRPC.AttackStart:
                    _receivedTarget(data);
                    return true;
            }

            return result;
        }

        /// <summary>
        /// Trace: A passes both checks, so m_lastKnownEntity becomes A and the result is true. A
        /// later fails, so m_lostLineOfSight is set and the result is still true. While lost with
        /// time left, the early return keeps A valid. Once Update has run the timer down to 0, the
        /// next failing call refills the timer, clears the flag and returns false. Any other entity
        /// that fails the checks returns false at once.
        /// </summary>
        public bool EntityInAngularAndAttackRange(Entity entity)
        {
            //Once in the line of sight timer, rotations are dependent on this warbot's target
            if (m_lostLineOfSight && m_lineOfSightTimer > 0f && entity == m_lastKnownEntity)
                return true;

            bool inAngle = EntityInAngularRange(entity);

            // While attacking, SecondaryAttackRadius replaces UnitAttackMaxRange, so keeping a
            // target uses a different range than acquiring one.
            float attackRadius = m_warbotAttacking ? CurrentBattleStats.SecondaryAttackRadius : CurrentBattleStats.UnitAttackMaxRange;
            bool inAttackRange = this.IsEntityWithinAttackRange(entity, false, false, false, -1f, attackRadius);
                             
            if (!(inAngle && inAttackRange) && entity == m_lastKnownEntity)
            {
                if (!m_lostLineOfSight)
                {
                    m_lostLineOfSight = true;
                }
                //after line of sight has become lost and timer has gotten to zero, 
                //reset to prepare for new target
                else if (m_lineOfSightTimer <= 0f)
                {
                    m_lineOfSightTimer = LineOfSightTimer;
                    m_lostLineOfSight = false;
                    return false;
                }

                return true;
            }
            
            if (inAngle && inAttackRange)
            {
                m_lastKnownEntity = entity;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the elevation of the target's aim point (position plus vertical target offset
        /// plus laser radius), seen from the launch point, with the limit for above or below.
        /// Example: 10 units away horizontally and 10 up gives 45°, which is tested against
        /// m_upperAngleMax. The horizontal heading is not tested.
        /// </summary>
        public bool EntityInAngularRange(Entity entity)
        {
            Vector3 warbotFiring = GetProjectileLaunchPoint();
            Vector3 entityPos = entity.GetPos();
            entityPos.y += entity.GetVerticalTargetOffset() + m_projectilePrefab.LaserRadius;
            //account for height difference between warbot's pivot point and the entity
            Vector3 launchPointToEntity = entityPos - warbotFiring;
            Vector3 xzToEntity = new Vector3(launchPointToEntity.x, 0f, launchPointToEntity.z);
            float angleToEntity = Vector3.Angle(xzToEntity, launchPointToEntity);
            //determines whether or not the entity is below or above the warbot
            if (entityPos.y - warbotFiring.y > 0f)
            {
                return angleToEntity < m_upperAngleMax;
            }

            return angleToEntity < m_lowerAngleMax;
        }

        /// <summary>
        /// After the base fires, hooks ListUpdate to the laser's UpdateEntityList so attack-end
        /// notices reach this unit, then stops the charge effect and sound.
        /// </summary>
        protected override void _releaseProjectile()
        {
            base._releaseProjectile();
            //cache event, update laser motor with event to make it fire at that position
            if(m_firedProjectile != null)
            {
                Laser laser = m_firedProjectile as Laser;
                laser.SetSource(this);
                laser.UpdateEntityList += ListUpdate;
            }
            m_warbotAttacking = true;

            if(ChargeUpEffect)
                ChargeUpEffect.Stop();
            
            AkSoundEngine.PostEvent(STOP_CHARGE_LOOP, gameObject);
        }

        /// <summary>
        /// On this fire path both flags are set, so Update turns the pivot at the firing speed and
        /// freezes the charge parameter.
        /// </summary>
        protected override void _fireProjectileAtUnit(GameNetReader reader)
        {
            base._fireProjectileAtUnit(reader);
            m_warbotAttacking = true;
            m_laserFiring = true;
        }


        /// <summary>
        /// Only attackEnded is read. On non-master clients it plays the overheat effect and resets
        /// the charge cycle, so the next attacking Update restarts the charge loop and effect.
        /// </summary>
        public void ListUpdate(List<Entity> entities, bool attackEnded = false)
        {
            if (attackEnded && !PhotonNetwork.isMasterClient)
            {
                OverheatEffect.Play();
                m_laserFiring = false;
                m_playChargingSfx = true;
                m_chargingElapsedTime = 0f;
            }
        }

        /// <summary>
        /// Aims at the live target's aim point, or at lastKnownPos when entityValid is false;
        /// returns without turning when there is no target.
        /// </summary>
        public void RotateAboutPivotTowardsEntity(float delta, Entity entityToAttack, bool entityValid,
             Vector3 lastKnownPos, bool laserFiring)
        {
            if (entityToAttack == null)
            {
                return;
            }

            Vector3 entityPos;
            if (entityValid)
            {
                entityPos = entityToAttack.GetPos();
                entityPos.y += entityToAttack.GetVerticalTargetOffset() + m_projectilePrefab.LaserRadius;
            }
            else
            {
                entityPos = lastKnownPos;
            }
            Vector3 heading = GetProjectileLaunchPoint();
            Vector3 higherDirection = entityPos - heading;
            Vector3 forward = PivotBone.forward;
            //get the angle of the warbot's forward direction and the relative point in space
            float angle = Vector3.SignedAngle(forward, higherDirection, Vector3.up);
            //if the angle is too high (technically too close to UP) flip the direction as if going over the too / singularity
            if (angle > 90f)
            {
                // For a target behind, the aim becomes the sideways vector on the target's side.
                // Example: forward +z with the target behind and to the right gives about +170°,
                // and -Cross(+z, up) = +x, so the pivot swings right.
                higherDirection = -Vector3.Cross(forward, Vector3.up);
            }
            else if (angle < -90f)
            {
                higherDirection = Vector3.Cross(forward, Vector3.up);
            }

            // Step in radians per frame: delta times the turn speed (degrees per second) times
            // π/180. Example: 90°/s at delta 0.02 gives 1.8°, about 0.0314 rad.
            float sTimesDForHigher;
            if (m_laserFiring)
            {
                sTimesDForHigher = delta *
                                    ( CurrentBattleStats.FlightTurnSpeed *
                                      0.0174532924f);
            }
            else
            {
                sTimesDForHigher = delta *
                                    ( CurrentBattleStats.FlightTurnSpeed * TrackingSpeedMultiplier *
                                      0.0174532924f);
            }

            PivotBone.forward = Vector3.RotateTowards(forward, higherDirection, sTimesDForHigher, 1f);
        }

        /// <summary>
        /// The death event launches gibs and plays DeathExplosion locally at the unit's position;
        /// the sound event names are posted unchanged.
        /// </summary>
        public override void EventTriggered(string eventName)
        {
            base.EventTriggered(eventName);
            if(eventName == DEATH_OCCURED)
            {
                Vector3 pos = GetPos();
                _launchGibs(DeathGibForce, GibRange, pos);
                ExplosionManager.Instance.TriggerLocalExplosion(DeathExplosion.name, pos);
            }
            else if (eventName == PLAY_WARBOT_STEP ||
                     eventName == PLAY_WARBOT_CLANK ||
                     eventName == PLAY_WARBOT_SERVO)
            {
                AkSoundEngine.PostEvent(eventName, gameObject);
            }
        }

        public override void Update()
        {
            base.Update();
            
            // Stops the charge loop on every frame while the renderer scales out or the game shows
            // results.
            if (Renderer.IsScalingOut() || GameManager.Instance.GameState == GameManager.State.Results)
            {
                AkSoundEngine.PostEvent(STOP_CHARGE_LOOP, gameObject);
            }
            
            // On the frame freezing starts or ends, effects are paused or resumed and Update
            // carries on; on later frozen frames it returns here, so rotation, timers and sparks
            // all halt.
            if (m_frozen && !m_lastFrozenState)
            {
                _handleFrozenState();
                m_lastFrozenState = m_frozen;
            }
            else if (!m_frozen && m_lastFrozenState)
            {
                _handleFrozenState();
                m_lastFrozenState = m_frozen;
            }
            else if (m_frozen)
            {
                return;
            }

            // When not attacking, the pivot eases back to forward on every peer; target tracking
            // below runs only on non-master clients.
            if (!m_warbotAttacking)
            {
                _rotateToForward();
            }
            else if (m_warbotAttacking && !PhotonNetwork.isMasterClient)
            {
                // A live target refreshes m_lastKnownPos; otherwise the pivot keeps aiming at the
                // last stored position.
                bool entityValid = false;
                if(m_target != null && !m_target.IsDestroyed()) {
                    entityValid = true;
                    m_lastKnownPos = m_target.GetPos();
                }
                RotateAboutPivotTowardsEntity(Time.deltaTime, m_target, entityValid, m_lastKnownPos, m_laserFiring);
                
                if (m_playChargingSfx && !Renderer.IsScalingOut())
                {
                    m_playChargingSfx = false;
                    AkSoundEngine.PostEvent(PLAY_CHARGE_LOOP, gameObject);
                    if(ChargeUpEffect)
                        ChargeUpEffect.Play();
                }

                // Charge parameter = elapsed time / GetTimeToFirstAttack, clamped to 0..1.
                // Example: with 2 s to the first attack, 0.5 s gives 0.25 and 3 s gives 1.
                if (!m_playChargingSfx && !m_laserFiring)
                {
                    m_chargingElapsedTime += Time.deltaTime;
                    
                    float rtpcVal = Mathf.Clamp(m_chargingElapsedTime / GetTimeToFirstAttack(), 0f, 1f);
                    AkSoundEngine.SetRTPCValue(CHARGE_LOOP_RTPC, rtpcVal, gameObject);
                }
                
                // On clients the window counts down while sight is lost or the target is gone, and
                // each such frame resets the laser's lifetime to LineOfSightTimer.
                if (m_lostLineOfSight || m_target == null || m_target.IsDestroyed())
                {
                    m_lineOfSightTimer -= Time.deltaTime;
                    if (m_lineOfSightTimer <= 0f)
                    {
                        m_lineOfSightTimer = 0f;
                    }
                    if (m_firedProjectile)
                    {
                        m_firedProjectile.GetComponent<Laser>().UpdateLifetime(LineOfSightTimer);
                    }
                }
            }

            // The master client counts the window down only while sight is lost and time remains.
            if (PhotonNetwork.isMasterClient && m_lostLineOfSight && m_lineOfSightTimer > 0f)
            {
                m_lineOfSightTimer = Mathf.Max(0f, m_lineOfSightTimer - Time.deltaTime);
            }

            // Once dead, the charge loop is stopped on each frame if it was started.
            if (IsDead() && !m_playChargingSfx)
            {
                AkSoundEngine.PostEvent(STOP_CHARGE_LOOP, gameObject);
            }
 
            float deltaTime = Time.deltaTime;
            _updateSparks(deltaTime);
        }

        public void SetAttacking(bool attacking)
        {
            m_warbotAttacking = attacking;
        }

        /// <summary>
        /// Arcs start from the projectile launch point.
        /// </summary>
        public override Vector3 GetBonePositionForArc()
        {
            return GetProjectileLaunchPoint();
        }

        /// <summary>
        /// Destroys this unit's copy of the targeting visuals and tells any live laser to destroy
        /// itself.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (m_targettingVisuals)
            {
                Destroy(m_targettingVisuals.gameObject);
            }

            if(m_firedProjectile)
            {
                (m_firedProjectile as Laser).SignalDestroyLaser();
            }
        }

        /// <summary>
        /// Resolves the target from the net id that SignalStartAttack wrote; a non-Entity result
        /// leaves m_target null.
        /// </summary>
        private void _receivedTarget(GameNetReader data) {

           
            int targetNetId = data.ReadNetId();
            m_target = RALRENOR.OptNet.NetManager.Instance.GetEntityWithNetId(targetNetId) as RALRENOR.Entities.Entity;

            // Only the first AttackStart while idle sets up the visuals and charge effect; later
            // ones just replace the target.
            if (!m_warbotAttacking)
            {
                m_warbotAttacking = true;
                //Start timer for aim
                Vector3 launchPoint = GetPos();
                // The visuals start from position plus vertical firing offset, not from
                // GetProjectileLaunchPoint.
                launchPoint.y += GetVerticalFiringOffset();
                //Initialize targetting visuals
                if (m_targettingVisuals)
                {
                    m_targettingVisuals.InitializeTargetting(launchPoint, m_target, GetTimeToFirstAttack());
                }
                if(ChargeUpEffect)
                    ChargeUpEffect.Play();
            }
        }

        /// <summary>
        /// Turns the pivot back toward the unit's forward at tracking speed, using the same
        /// behind-flip as RotateAboutPivotTowardsEntity.
        /// </summary>
        private void _rotateToForward()
        {
            Vector3 pivotForward = PivotBone.forward;
            Vector3 localForward = GetForwardDirection();
            //rotate at a fixed # of seconds
            float angleRotation = Time.deltaTime * CurrentBattleStats.FlightTurnSpeed * TrackingSpeedMultiplier *
                                  Mathf.Deg2Rad;
            
            float angle = Vector3.SignedAngle(pivotForward, localForward, Vector3.up);
            //if the angle is too high (technically too close to UP) flip the direction as if going over the too / singularity
            if (angle > 90f)
            {
                localForward = -Vector3.Cross(pivotForward, Vector3.up);
            }
            else if (angle < -90f)
            {
                localForward = Vector3.Cross(pivotForward, Vector3.up);
            }

            PivotBone.forward = Vector3.RotateTowards(pivotForward, localForward, angleRotation, 1f);

            // On clients, a destroyed target ends the targeting visuals, charge effect and loop;
            // this repeats on each frame while m_target stays destroyed.
            if (!PhotonNetwork.isMasterClient && m_target != null && m_target.IsDestroyed())
            {
                if (m_targettingVisuals)
                {
                    m_targettingVisuals.EndTargetting();
                }
                if(ChargeUpEffect)
                    ChargeUpEffect.Stop();
                AkSoundEngine.PostEvent(STOP_CHARGE_LOOP, gameObject);
            }
        }

        /// <summary>
        /// Expects all five particle systems to be assigned. On freeze it pauses the ones playing
        /// and freezes the client-side laser; on thaw it resumes only paused ones, so effects
        /// stopped before the freeze stay stopped.
        /// </summary>
        private void _handleFrozenState()
        {
            if (m_frozen)
            {
                if (ChargeUpEffect.isPlaying)
                {
                    ChargeUpEffect.Pause();
                }

                if (SmokeEffectLarge.isPlaying)
                {
                    SmokeEffectLarge.Pause();
                }

                if (SmokeEffectSmall.isPlaying)
                {
                    SmokeEffectSmall.Pause();
                }

                if (SparkEffect.isPlaying)
                {
                    SparkEffect.Pause();
                }

                if (OverheatEffect.isPlaying)
                {
                    OverheatEffect.Pause();
                }

                if (!PhotonNetwork.isMasterClient && m_firedProjectile != null)
                {
                    (m_firedProjectile as Laser).Freeze(true);
                }
            }
            else
            {
                if (ChargeUpEffect.isPaused)
                {
                    ChargeUpEffect.Play();
                }

                if (SmokeEffectLarge.isPaused)
                {
                    SmokeEffectLarge.Play();
                }

                if (SmokeEffectSmall.isPaused)
                {
                    SmokeEffectSmall.Play();
                }

                if (SparkEffect.isPaused)
                {
                    SparkEffect.Play();
                }

                if (OverheatEffect.isPaused)
                {
                    OverheatEffect.Play();
                }

                if (!PhotonNetwork.isMasterClient && m_firedProjectile != null)
                {
                    (m_firedProjectile as Laser).Freeze(false);
                }
            }
        }

        private void _updateSparks(float deltaTime)
        {
            // The countdown runs even while dead, but a burst starts only while the unit is alive
            // and not destroyed.
            m_sparkCounter -= deltaTime;
            if (m_sparkCounter <= 0f && !IsDestroyed() && !IsDead())
            {
                if (SparkEffect)
                {
                    SparkEffect.Play();
                    var main = SparkEffect.main;
                    main.loop = true;
                    m_sparkLoopStopCounter = OverheatSparkTime;
                }
                    
                // A new random delay is drawn even without a SparkEffect. Example: Min 3 and Max 6
                // give a burst every 3–6 s.
                m_sparkCounter = UnityEngine.Random.Range(MinInterval, MaxInterval);
            }

            if (m_sparkLoopStopCounter > 0f)
            {
                m_sparkLoopStopCounter -= deltaTime;
                // Turning looping off lets the current particle cycle finish and stop on its own.
                if (m_sparkLoopStopCounter <= 0f && SparkEffect) {
                    var main = SparkEffect.main;
                    main.loop = false;
                    m_sparkLoopStopCounter = 0f;
                }
            }
        }
    }
}
