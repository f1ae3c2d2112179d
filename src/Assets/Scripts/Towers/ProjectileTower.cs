/*
 * A turret tower that picks an opponent target, turns its pivot toward it and fires an arcing
 * projectile at where the target is predicted to be on impact. The master client runs target
 * choice and the attack timer in Update and sends ShootAt and NewTarget RPCs, which _onRPCEvent
 * decodes. ShootAt sets the "Fire" animation trigger; animation events then spawn the projectile
 * at the launch point and later flag it for release, and LateUpdate acts on that flag through
 * _fireProjectile. On impact, area damage is applied on the master client only, while explosion
 * effects play locally. During the prepare-for-war phase the local owner sees a targeting
 * indicator and a can't-see visual driven by a sight check.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Util;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.Projectiles;
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Maps;
using RALRENOR.OptNet;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using RALRENOR.Audio;

namespace RALRENOR
{
    public class ProjectileTower : Tower, IAnimEventHandler
    {
        /// <summary>
        /// Numbering starts at 5 and _onRPCEvent tries the base handler first, so these ids must
        /// not clash with ids the base class consumes. PROJECTILE_TOWER_NUM_RPCs works out to 8 - 5
        /// = 3.
        /// </summary>
        enum ProjectileTowerRPC : byte
        {
            ShootAt = 5, // (Vec3: Target Point, Short: Net ID, Float: Time to Target)
            ExplodeProjectile, // (Vector3: Impact Point)
            NewTarget, // (Int: NetID of target)
            PROJECTILE_TOWER_RPC_END,
            PROJECTILE_TOWER_NUM_RPCs = PROJECTILE_TOWER_RPC_END - ShootAt
        }
        /// <summary>
        /// Selects the unit or tower attack range in AttackMaxRange and the entity type that impact
        /// damage applies to. A tower-targeting tower also sets m_hasFiredAtTowerDuringWar when it
        /// fires.
        /// </summary>
        public enum TargetType
        {
            Unit,
            Tower
        }

        //================================================================================
        // Public Members
        //================================================================================
        public Transform Pivot;
        public Transform ProjectileLaunchPoint;
        public GameObject ProjectilePrefab;
        public GameObject DebugRangeVisualPrefab;
        /// <summary>
        /// At release this value is used both as the rigidbody's maxAngularVelocity and as its spin
        /// about the world X axis.
        /// </summary>
        public float ProjectileRotationSpin = 15f; // rotation in radians per second of the projectile
        public TargetType Target = TargetType.Unit;
        public float SightCheckHeight = 0.25f;
        /// <summary>
        /// Odin hides this field in the inspector whenever _doesNotTargetTowers returns true, that
        /// is, for unit-targeting towers.
        /// </summary>
        [HideIf("_doesNotTargetTowers")]
        public GameObject CantSeeVisual;

        public GameObject ExplosionPrefab;
        public float ExplosionScale = 1f;
        public GameObject ProjectileDeathPrefab;

        public bool ShowDebugVisual = false;
        public TargettingIndicator TargetIndicator;

        //================================================================================
        // Protected Members
        //================================================================================
        protected List<Entity> m_entitiesToIgnore; // entities the tower no longer targets
        /// <summary>
        /// Read from the prefab's SphereCollider in Awake and left at 0 if there is none; passed to
        /// the sight check as the projectile's clearance.
        /// </summary>
        protected float m_projectileRadius;

        //================================================================================
        // Private Members
        //================================================================================
        private const int INVALID_NET_ID = -1;

        /// <summary>
        /// The projectile spawned by the "projectileSpawn" event and held at the launch point until
        /// release. It is cleared after firing so the next spawn event creates a fresh one.
        /// </summary>
        private Projectile m_projectile;
        private bool m_projectileRadSet = false;
        /// <summary>
        /// While false, Update re-runs GetBestTarget every frame. Once a tower-targeting tower has
        /// fired, it keeps its lock until that target becomes invalid. Reset when war starts and in
        /// OnReset.
        /// </summary>
        private bool m_hasFiredAtTowerDuringWar;
        private TargettingIndicator m_towerTargettingIndicator;
        /// <summary>
        /// Target previewed by the targeting indicator during the prepare-for-war phase, kept
        /// separately from the combat lock.
        /// </summary>
        private Entity m_prepareForWarTarget;
        private bool m_targettingIndicatorHidden = false;

        /// <summary>
        /// Countdown to the next shot. It only ticks down while the pivot roughly faces the target,
        /// and is refilled with TimeBetweenAttacksMin after each shot or when no target is found.
        /// </summary>
        private float m_timer = 2f;
        /// <summary>
        /// Set by the ShootAt RPC, then overwritten each LateUpdate while a live target is locked,
        /// so the release uses the newest prediction.
        /// </summary>
        private Vector3 m_projectileTarget;
        private Entity m_thingLockedOnto;
        /// <summary>
        /// Net id received with ShootAt and passed on to the projectile when it is released.
        /// </summary>
        private int m_netIdOfTarget;
        private RadiusIndicator m_radiusIndicator;
        /// <summary>
        /// Flight time received with ShootAt and handed to ProjectileManager when the projectile
        /// fires.
        /// </summary>
        private float m_shotTime;

        /// <summary>
        /// Remembers the last seen war state so the switch into War is detected once, as an edge.
        /// </summary>
        private bool m_inWar = false;

        /// <summary>
        /// Set by the "projectileReleased" animation event and consumed by LateUpdate, so firing
        /// happens after that frame's pivot turn and target prediction.
        /// </summary>
        private bool m_releaseProjectile = false;
        /// <summary>
        /// Holds the full candidate list from the last GetBestTarget call, in the order EntityUtil
        /// returns it; index 0 is treated as the best target.
        /// </summary>
        private List<Entity> m_targetedTowers = null;

        /// <summary>
        /// Horizontal facing kept apart from Pivot.forward. LateUpdate turns it toward the target,
        /// and Update checks it before counting down the timer.
        /// </summary>
        private Vector3 m_pivotRot;
        private Vector3 m_spawnPivotRot;

        /// <summary>
        /// The prefab's own Projectile component, used only for arc-height math and GetProjectile;
        /// it is never fired.
        /// </summary>
        private Projectile m_projectileForMath;

        private GameObject m_currSpawnEffect;
        /// <summary>
        /// Starts at 1, so the first countdown runs out with no effect to free. Each "instantiate"
        /// event sets it back to 1 second.
        /// </summary>
        private float m_timeToDestroySpawnEffect = 1;
        
        private ObjectPool m_currSpawnEffectPool;

        private static bool s_hasCachedLayers = false;

        //================================================================================
        // Public Functions
        //================================================================================
        public float AttackMaxRange
        {
            // The range is taken from the current battle stats each time it is read, so it follows
            // stat changes.
            get { return Target == TargetType.Unit ? CurrentBattleStats.UnitAttackMaxRange : CurrentBattleStats.TowerAttackMaxRange; }
        }
        /// <summary>
        /// Editor validation callback that fills in missing references by child name. The launch
        /// point falls back to VisualsRoot when no "Projectile" child exists.
        /// </summary>
        public void OnValidate()
        {
            if (Pivot == null)
                Pivot = transform.FindDeepChild("Pivot");
            if (ProjectileLaunchPoint == null)
                ProjectileLaunchPoint = transform.FindDeepChild("Projectile");
            if (ProjectileLaunchPoint == null)
                ProjectileLaunchPoint = VisualsRoot;
        }

        /// <summary>
        /// Order matters: m_entitiesToIgnore and m_projectileRadius must exist before any targeting
        /// or sight checks. The pivot's spawn direction is captured here so OnReset can restore it.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            m_entitiesToIgnore = new List<Entity>();
            _cacheLayers();
            _setProjectileRadius();
            // Forwards animation events raised on the animator's object to this tower, whose
            // _onAnimEventTriggered drives projectile spawn and release.
            m_mainAnimator.gameObject.AddComponent<AnimEventProxy>().Proxy = this;

            var map = FindObjectOfType<Map>();
            var config = map.Config;
            m_hasFiredAtTowerDuringWar = false;
            m_targetedTowers = new List<Entity>();

            if (config.RadiusIndicatorPrefab != null)
            {
                var instance = Instantiate(config.RadiusIndicatorPrefab);
                instance.transform.SetParent(transform.transform, false);
                // Places the indicator 10 units above the tower and tilts it 90 degrees about X so
                // it lies flat over the ground.
                instance.transform.position = transform.position + new Vector3(0f, 10f, 0f);
                instance.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
                m_radiusIndicator = instance.GetComponent<RadiusIndicator>();
                m_radiusIndicator.SetRadius(AttackMaxRange, 0f, false, false, false);
                m_radiusIndicator.Hide();
            }

            if (TargetIndicator)
            {
                m_towerTargettingIndicator = Instantiate(TargetIndicator);
                m_towerTargettingIndicator.transform.parent = this.transform;
                // Starts hidden; Update shows it only for the local owner during the
                // prepare-for-war phase.
                _hideTargettingIndicator(true);
            }

            m_spawnPivotRot = Pivot.forward;
            m_pivotRot = m_spawnPivotRot;
            
            m_projectileForMath = ProjectilePrefab.GetComponent<Projectile>();
        }

        /// <summary>
        /// Returns a projectile still held at the launch point, so it is not left attached when the
        /// tower goes back to the pool.
        /// </summary>
        public override void OnReturnToPool()
        {
            base.OnReturnToPool();
            if (m_projectile != null)
                m_projectile.ReturnToPool();
        }

        /// <summary>
        /// Restores every per-life targeting field so a reused tower starts with no lock, no
        /// pending shot and its spawn facing. The timer falls back to 2 when there are no battle
        /// stats.
        /// </summary>
        public override void OnReset(bool reincarnated)
        {
            base.OnReset(reincarnated);
            if (m_entitiesToIgnore != null)
                m_entitiesToIgnore.Clear();
            if (m_targetedTowers != null)
                m_targetedTowers.Clear();
            m_projectile = null;
            m_prepareForWarTarget = null;
            m_targettingIndicatorHidden = false;
            m_projectileTarget = Vector3.zero;
            m_timer = CurrentBattleStats ? CurrentBattleStats.TimeBetweenAttacksMin : 2f;
            m_thingLockedOnto = null;
            m_netIdOfTarget = INVALID_NET_ID;
            m_shotTime = 0f;
            m_releaseProjectile = false;
            m_pivotRot = m_spawnPivotRot;
            m_hasFiredAtTowerDuringWar = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if(m_radiusIndicator && m_radiusIndicator.gameObject)
            {
                Destroy(m_radiusIndicator.gameObject);
            }

            // Frees a spawn effect still in use, since the Update countdown will no longer run for
            // it.
            if (m_currSpawnEffectPool && m_currSpawnEffect)
            {
                m_currSpawnEffectPool.Free(m_currSpawnEffect);
            }
        }

        public override void Update()
        {
            base.Update();

            if (!Instantiated)
            {
                return;
            }

            // Returns the last spawn effect to its pool one second after the "instantiate" event
            // created it.
            if (m_timeToDestroySpawnEffect > 0)
            {
                m_timeToDestroySpawnEffect -= Time.deltaTime;
                if (m_timeToDestroySpawnEffect <= 0)
                {
                    m_timeToDestroySpawnEffect = 0;
                    if (m_currSpawnEffect && m_currSpawnEffectPool)
                    {
                        m_currSpawnEffectPool.Free(m_currSpawnEffect);
                    }
                    m_currSpawnEffect = null;
                    m_currSpawnEffectPool = null;
                }
            }

            // Attacking needs the owner to be fighting, projectile attacks not to be blocked by
            // keywords, and the tower to have landed.
            bool notAttackable = OwnerGod.IsFighting == false || CurrentKeywordStats.UnableToAttackWithProjectiles || HasLanded() == false;
            // Only the master client picks targets and decides shots; other clients learn of them
            // through the NewTarget and ShootAt RPCs.
            if (PhotonNetwork.isMasterClient && !IsDestroyed() && notAttackable == false && OwnerGod.GetOpponent() != null)
            {
                if (m_thingLockedOnto != null && !_canAttack(m_thingLockedOnto))
                    m_thingLockedOnto = null;
                Entity bestTarget = null;
                // Re-evaluates when no tower shot has been fired yet this war, when nothing is
                // locked, or when the lock is destroyed. Otherwise the current lock is kept
                // without a search.
                if (m_hasFiredAtTowerDuringWar == false || m_thingLockedOnto == null || m_thingLockedOnto.IsDestroyed())
                {
                    bestTarget = GetBestTarget();
                    if (m_thingLockedOnto == null)
                    {
                        // Amounts to assigning bestTarget. A found target is broadcast at once so
                        // other clients aim at it too.
                        m_thingLockedOnto = bestTarget != null ? bestTarget : m_thingLockedOnto;
                        if (m_thingLockedOnto != null)
                            _sendTargetingRPC(m_thingLockedOnto.NetId);
                        else
                            m_timer = CurrentBattleStats.TimeBetweenAttacksMin;
                    }
                }
                if (m_thingLockedOnto != null)
                {
                    // acquire new target
                    if (bestTarget != null && bestTarget != m_thingLockedOnto)
                    {
                        m_thingLockedOnto = bestTarget;
                        if (m_thingLockedOnto != null)
                            _sendTargetingRPC(m_thingLockedOnto.NetId);
                    }

                    Vector3 diff = m_thingLockedOnto.GetPos() - GetPos();
                    // diff is not normalized, so this checks facing against projected distance.
                    // For example, a target 10 units away passes whenever the cosine of the angle
                    // between them is above 0.085.
                    if (Vector3.Dot(m_pivotRot, diff) > 0.85f)
                        m_timer -= Time.deltaTime;
                    if (m_timer <= 0)
                    {
                        float timeToTarget;
                        // estimate where the target would be right after the bullet would land...
                        Vector3 targetPos = _getPredictedTargetPos(m_thingLockedOnto, out timeToTarget);
                        // Fields are written as position, net id, then flight time; the ShootAt
                        // case in _onRPCEvent reads them in that same order.
                        var writer = _getRPCWriter((byte)ProjectileTowerRPC.ShootAt);
                        writer.WriteTargetPosition3d(targetPos);
                        writer.WriteNetId(m_thingLockedOnto.NetId);
                        writer.WriteTimer(timeToTarget);
                        _sendRPC((byte)ProjectileTowerRPC.ShootAt);
                        m_timer = CurrentBattleStats.TimeBetweenAttacksMin;
                    }

                    // An out-of-range lock is dropped here, and the next frame searches again.
                    if (!WithinRange(m_thingLockedOnto))
                        m_thingLockedOnto = null;
                }
            }

            var gameState = GameManager.Instance.GameState;
            // Entering War clears the tower-shot flag, so target search resumes every frame until
            // the first tower shot of this war.
            if (!m_inWar && gameState == GameManager.State.War)
            {
                m_inWar = true;
                m_hasFiredAtTowerDuringWar = false;
            }
            else if (m_inWar && gameState != GameManager.State.War)
            {
                m_inWar = false;
            }

            // The preview runs only on the owner's client, after landing, during the
            // prepare-for-war phase. Anywhere else the indicators are hidden once, and
            // m_targettingIndicatorHidden stops repeated hiding.
            if (OwnerGod.IsLocalPlayer() && m_towerTargettingIndicator && HasLanded() && gameState == GameManager.State.PrepareForWar)
            {
                _updatePrepareForWarVisuals();
            }
            else if (m_towerTargettingIndicator && !m_targettingIndicatorHidden)
            {
                _hideValidTargetIndicators();
                _hideTargettingIndicator(true);
            }

			// The can't-see marker is only meaningful during the prepare-for-war phase, so it is
			// switched off in any other state.
			if (CantSeeVisual && gameState != GameManager.State.PrepareForWar && CantSeeVisual.activeSelf) {
				CantSeeVisual.SetActive(false);
			}
        }

        public override void ShowTacticalViewElements()
        {
            if (m_radiusIndicator != null)
            {
                m_radiusIndicator.Show();
            }
        }

        public override void HideTacticalViewElements()
        {
            if (m_radiusIndicator != null)
            {
                m_radiusIndicator.Hide();
            }
        }

        /// <summary>
        /// Leaves the radius at 0 when the prefab has no SphereCollider, but still marks it as set
        /// so GetProjectileRadius returns the cached value.
        /// </summary>
        private void _setProjectileRadius()
        {
            SphereCollider sphereCollider = ProjectilePrefab.GetComponent<SphereCollider>();
            if (sphereCollider)
            {
                m_projectileRadius = sphereCollider.radius;
            }
            m_projectileRadSet = true;
        }

        private void _hideTargettingIndicator(bool hide)
		{
            m_towerTargettingIndicator.gameObject.SetActive(!hide);
            m_targettingIndicatorHidden = hide;
		}

        /// <summary>
        /// Prefers the live combat lock, then keeps the previous preview target while it survives,
        /// and only searches again when neither exists.
        /// </summary>
        private void _updatePrepareForWarVisuals()
        {
            if (m_thingLockedOnto != null && !m_thingLockedOnto.IsDestroyed())
            {
                m_prepareForWarTarget = m_thingLockedOnto;
            }
            else if(m_prepareForWarTarget == null || m_prepareForWarTarget.IsDestroyed())
            {
                m_prepareForWarTarget = GetBestTarget();
            }

            float timeToTarget;
            if (m_prepareForWarTarget != null)
            {
                if (m_targettingIndicatorHidden)
				{
                    _hideTargettingIndicator(false);
				}
                Vector3 pos = GetPos();
                // The preview starts from the tower's firing height, matching the origin that
                // WithinRange uses.
                pos.y += GetVerticalFiringOffset();

                Vector3 targetPos = _getPredictedTargetPos(m_prepareForWarTarget, out timeToTarget);
                float height = 1f;
                // The arc's mid height comes from the prefab projectile for the predicted flight,
                // with a default of 1 when no Projectile component exists.
                if (m_projectileForMath)
                    height = m_projectileForMath.CalculcateMidHeight(pos, targetPos, timeToTarget);
                EntityUtil.SightCheckParams parameters = new EntityUtil.SightCheckParams(height, 1 << 29, true, m_projectileRadius, 2, false);
                // If the arc is blocked, the indicator is still positioned but given a null
                // target, and the can't-see marker is shown.
                if (EntityUtil.CanSeeEntity(pos, m_prepareForWarTarget, parameters))
                {
                    if (CantSeeVisual)
                    {
                        CantSeeVisual.SetActive(false);
                    }
                    _showValidTargetIndicators();
                    m_towerTargettingIndicator.SetTarget(pos, m_prepareForWarTarget, height);
                }
                else
                {
                    if (CantSeeVisual)
                    {
                        CantSeeVisual.SetActive(true);
                    }
                    _hideValidTargetIndicators();
                    m_towerTargettingIndicator.SetTarget(pos, null, height);
                }
            }
            // tower is only thing we want from opponent - tower not within range
            else if (Target == TargetType.Tower)
            {
                if (CantSeeVisual)
                {
                    CantSeeVisual.SetActive(true);
                }
                _hideValidTargetIndicators();
            }
        }

        private void _showValidTargetIndicators()
        {
            for (int i = 0; i < m_targetedTowers.Count; i++)
            {
                ((Tower)m_targetedTowers[i]).ShowValidTargetIndicator();
            }
        }

        private void _hideValidTargetIndicators()
        {
            for (int i = 0; i < m_targetedTowers.Count; i++)
            {
                ((Tower)m_targetedTowers[i]).HideValidTargetIndicator();
            }
        }

        /// <summary>
        /// The filter requires attackable entities that are not ignored and, for towers, active and
        /// landed. As a side effect the call replaces m_targetedTowers. With no lock it returns the
        /// first candidate or null. With a lock it returns a different top candidate, otherwise the
        /// lock while it is alive, otherwise null. An empty list with a live lock therefore returns
        /// the lock.
        /// </summary>
        public override Entity GetBestTarget()
        {
            Func<Entity, bool> validEntityCheck = entity => _canAttack(entity) &&
                _entityNotInIgnoreList(entity) && _ensureTargetTowerLanded(entity);
            var sortedList = EntityUtil.GetBestTargetsForProjectileTower(GetPos(), this, validEntityCheck, OwnerGod);
            m_targetedTowers = sortedList.Values.ToList();
            if (m_thingLockedOnto == null)
            {
                return m_targetedTowers.Count > 0 ? m_targetedTowers[0] : null;
            }
            else if (m_targetedTowers.Count > 0 && m_targetedTowers[0] != m_thingLockedOnto)
			{
                return m_targetedTowers[0];
			}
            if (!m_thingLockedOnto.IsDestroyed())
			{
                return m_thingLockedOnto;
			}
            return null;
        }

        /// <summary>
        /// Falls back to reading the prefab directly when called before Awake has cached the
        /// component.
        /// </summary>
        public virtual Projectile GetProjectile()
        {
            if (m_projectileForMath)
            {
                return m_projectileForMath;
            }
            else
            {
                return ProjectilePrefab.GetComponent<Projectile>();
            }
        }

        /// <summary>
        /// Reads the prefab collider directly when called before Awake has cached the radius,
        /// giving 0 if there is no SphereCollider.
        /// </summary>
        public float GetProjectileRadius()
        {
            if (m_projectileRadSet)
            {
                return m_projectileRadius;
            }
            SphereCollider sphereCollider = ProjectilePrefab.GetComponent<SphereCollider>();
            return sphereCollider ? sphereCollider.radius : 0f;
        }

        private void _fireProjectile(int netId, Vector3 target)
        {
            // Reuses the projectile held at the launch point when one was spawned; otherwise it
            // creates one there and fires it in the same call.
            if (m_projectile == null)
            {
                m_projectile = ProjectileManager.Instance.FireProjectile(ProjectileLaunchPoint.position, target, m_shotTime, netId, _onProjectileHit, ProjectilePrefab.name, null);
            }
            else
			{
                ProjectileManager.Instance.FireProjectile(target, m_shotTime, netId, _onProjectileHit, m_projectile);
            }

            // update the projectile layer before it's fired
            m_projectile.gameObject.layer = GameManager.Instance.PlayerDataList.GetAttackLayerByIndex(OwnerGod.SeatNumber);

            // The held projectile was kinematic with discrete collision while carried. Release
            // gives it physics and continuous collision detection for the fast flight.
            Rigidbody body = m_projectile.GetComponent<Rigidbody>();
            body.isKinematic = false;
            body.collisionDetectionMode = CollisionDetectionMode.Continuous;

            m_projectile.transform.SetParent(null);
            m_projectile.GetComponentsInChildren<ParticleSystem>().ForEach(ps => ps.Play());
            body.maxAngularVelocity = ProjectileRotationSpin;
            body.angularVelocity = Vector3.right * ProjectileRotationSpin;

            // fire projectile in its own rotation. 
            m_projectile.GetComponent<Projectile>().Fire();
            // Dropping the reference hands the projectile over to ProjectileManager and lets the
            // next "projectileSpawn" event create a new one.
            m_projectile = null;
            _rpcPlayHook(TowerAudioPlayer.Hook.Shoot);

            if (Target == TargetType.Tower)
			{
                m_hasFiredAtTowerDuringWar = true;
			}
        }

        /// <summary>
        /// When a shot hits no entity while the lock is a live Sentry, that target is ignored until
        /// it is destroyed or the tower resets, and the lock is cleared.
        /// </summary>
        void _onProjectileHit(Projectile projectile, Entity entityHit)
        {
            if (entityHit == null && m_thingLockedOnto != null && !m_thingLockedOnto.IsDestroyed() && m_thingLockedOnto.KeywordStats.Sentry)
            {
                m_entitiesToIgnore.Add(m_thingLockedOnto);
                m_thingLockedOnto = null;
            }

            if (ProjectileDeathPrefab)
            {
                // The death effect is kept across scene loads, so it is not removed by a scene
                // change.
                DontDestroyOnLoad(Instantiate(ProjectileDeathPrefab, projectile.transform.position, Quaternion.identity));
            }

            Vector3 pos = projectile.transform.position;

            NavMeshHit hit;
            // Snaps the impact point to walkable navmesh within 4 units so the damage centre sits
            // on the ground. If none is found, the raw projectile position is used.
            if (NavMesh.SamplePosition(projectile.transform.position, out hit, 4f, PathUtil.FilterSmallWalkable))
            {
                pos = hit.position;
            }

            if (PhotonNetwork.isMasterClient)
            {
                // Damage is master-only. It hits the opponent's entities of the targeted type
                // within DamageRadius, skipping those that ignore projectiles or fail _canAttack.
                EntityManager.Instance.MapEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), pos, CurrentBattleStats.DamageRadius, delegate (Entity entity)
                {
                    float dmg = GetAttackDamageAgainst(entity);
                    entity.TakeDamage(OwnerGod, pos, dmg, DealsExplosive(), CurrentBattleStats.DamageRadius, CurrentBattleStats.ExplosiveForce, EntityType.Invalid);
                }, Target == TargetType.Unit ? EntityType.Unit : EntityType.Tower, 
                    entity => !entity.CurrentKeywordStats.IgnoreProjectiles && _canAttack(entity), true, false);
            }

            if (ExplosionPrefab != null)
            {
                ExplosionManager.Instance.TriggerLocalExplosion(ExplosionPrefab.name, pos);
            }
        }

        /// <summary>
        /// Non-tower entities always pass. A tower must have an active game object and must have
        /// landed.
        /// </summary>
        private bool _ensureTargetTowerLanded(Entity entity)
        {
            Tower towerEntity = entity as Tower;
            // if not tower entity of is tower entity and has landed, then we can target it.
            return towerEntity == null || entity.gameObject.activeSelf && towerEntity.HasLanded();
        }

        /// <summary>
        /// Returns true when the event was consumed. Unknown ids return false so other handlers can
        /// take them.
        /// </summary>
        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            if (base._onRPCEvent(eventId, data))
            {
                return true;
            }
            ProjectileTowerRPC projectileTowerRPC = (ProjectileTowerRPC)eventId;
            switch (projectileTowerRPC)
            {
                case ProjectileTowerRPC.ShootAt:
                {
                    var targetPos = data.ReadTargetPosition3d();
                    int netId = data.ReadNetId();
                    float timeToTarget = data.ReadTimer();
                    _rpcShootAt(targetPos, netId, timeToTarget);
                    return true;
                }

                case ProjectileTowerRPC.ExplodeProjectile:
                {
                    var explosionPos = data.ReadEffectPosition3d();
                    _rpcExplodeProjectile(explosionPos);
                    return true;
                }

                case ProjectileTowerRPC.NewTarget:
                {
                    int netId = data.ReadNetId();
                    _rpcNewTarget(netId);
                    return true;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip entries, and prunes null or destroyed
        /// entries along the way. A match still makes the result false even if that entry gets
        /// pruned.
        /// </summary>
        private bool _entityNotInIgnoreList(Entity entity)
        {
            bool valid = true;
            for (int i = m_entitiesToIgnore.Count - 1; i >= 0; i--)
            {
                Entity entityFromList = m_entitiesToIgnore[i];
                if (entityFromList == entity)
                {
                    valid = false;
                }
                if (entityFromList == null || entityFromList.IsDestroyed())
                {
                    m_entitiesToIgnore.RemoveAt(i);
                    continue;
                }
            }
            return valid;
        }

        /// <summary>
        /// The master already holds the lock, while other clients resolve it from the net id. The
        /// "Fire" trigger starts the animation whose events spawn and release the projectile.
        /// </summary>
        public void _rpcShootAt(Vector3 pos, int netId, float time)
        {
            m_projectileTarget = pos;
            m_shotTime = time;
            m_netIdOfTarget = netId;
            if(!PhotonNetwork.isMasterClient)
                m_thingLockedOnto = EntityManager.Instance.GetEntityWithId(m_netIdOfTarget);
            m_mainAnimator.SetTrigger("Fire");
        }

        /// <summary>
        /// An id with no matching entity leaves the current lock unchanged.
        /// </summary>
        public void _rpcNewTarget(int entityID)
        {
            Entity entity = EntityManager.Instance.GetEntityWithId(entityID);
            if (entity)
            {
                m_thingLockedOnto = entity;
            }
        }

        /// <summary>
        /// Measured from the tower's firing height to the target's centre, with the target's radius
        /// added to the maximum. For example, a max range of 10 and a target radius of 1 allow up
        /// to 11.
        /// </summary>
        public override bool WithinRange(Entity target)
        {
            float min = GetAttackMinRangeAgainst(target);
            float max = GetAttackMaxRangeAgainst(target) + target.Radius;
            Vector3 center = target.GetPos();
            center.y += target.GetVerticalTargetOffset();
            Vector3 pos = GetPos();
            pos.y += GetVerticalFiringOffset();
            return MathUtil.WithinRange(pos, center, min, max);
        }

        public void _onAnimEventTriggered(AnimationEvent animationEvent)
        {
            string eventName = animationEvent.stringParameter;

            // "projectileReleased" only sets a flag; LateUpdate performs the firing after that
            // frame's aim update.
            if (eventName == "projectileReleased")
			{
                m_releaseProjectile = true;
			}
            else if(eventName == "projectileSpawn")
			{
                // A projectile already held is kept. The new one is parented to the launch point
                // and made kinematic so it follows the animation until release.
                if(m_projectile == null)
				{
                    m_projectile = ProjectileManager.Instance.SpawnProjectile(ProjectileLaunchPoint.position, ProjectilePrefab.name, null);
                    m_projectile.gameObject.transform.parent = ProjectileLaunchPoint.gameObject.transform;
                    m_projectile.transform.rotation = ProjectileLaunchPoint.rotation;
                    Rigidbody body = m_projectile.GetComponent<Rigidbody>();
                    body.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    body.isKinematic = true;
                }
			}
            else if(eventName == "instantiate")
			{
                // A previous spawn effect still alive goes back to its pool first, so only one
                // effect is tracked at a time.
                bool isCached;
                GameObject obj = (GameObject)animationEvent.objectReferenceParameter;
                if (m_currSpawnEffectPool && m_currSpawnEffect)
                {
                    m_currSpawnEffectPool.Free(m_currSpawnEffect);
                }
                m_currSpawnEffectPool = ObjectPoolManager.GetPool(obj.name);
                GameObject spawnEffect = m_currSpawnEffectPool.Alloc(ProjectileLaunchPoint.position, Quaternion.identity, out isCached, false);
                m_currSpawnEffect = spawnEffect;
                m_timeToDestroySpawnEffect = 1f;
			}
        }

        /// <summary>
        /// Runs after Update each frame, turning the pivot at most 0.01 of a full turn (3.6
        /// degrees) per frame in the horizontal plane and refreshing the predicted impact point.
        /// </summary>
        private void LateUpdate()
        {
            if (m_thingLockedOnto != null && !m_thingLockedOnto.IsDestroyed())
            {
                Vector3 diff = m_thingLockedOnto.GetPos() - GetPos();
                diff.y = 0;
                diff.Normalize();

                // rotate towards target:
                m_pivotRot = Vector3.RotateTowards(m_pivotRot, diff, Mathf.Deg2Rad * 360 * 0.01f, 0);
                Pivot.forward = m_pivotRot;

                float estimatedTime;
                m_projectileTarget = _getPredictedTargetPos(m_thingLockedOnto, out estimatedTime);
            }

            // Release reuses the net id and flight time from the ShootAt RPC but uses the aim
            // point just recomputed above.
            if (m_releaseProjectile)
            {
                _fireProjectile(m_netIdOfTarget, m_projectileTarget);
                m_releaseProjectile = false;
            }
        }

        /// <summary>
        /// Shows a flat debug disc as wide as the damage area for 2 seconds. For example, a
        /// DamageRadius of 3 gives a 6 by 0.01 by 6 scale.
        /// </summary>
        public void _rpcExplodeProjectile(Vector3 pos)
        {
            GameObject visual = Instantiate(DebugRangeVisualPrefab);
            DontDestroyOnLoad(visual);
            visual.transform.position = pos;
            visual.transform.rotation = Quaternion.identity;
            float area = CurrentBattleStats.DamageRadius;
            visual.transform.localScale = new Vector3(area * 2.0f, 0.01f, area * 2.0f);
            Destroy(visual, 2f);
        }

        private bool _doesNotTargetTowers()
		{
            return Target != TargetType.Tower;
        }

        private static void _cacheLayers()
        {
            if (s_hasCachedLayers)
            {
                return;
            }
            s_hasCachedLayers = true;
        }

        /// <summary>
        /// A null target returns zero and a flight time of -1. Otherwise the flight time comes from
        /// the launch-point distance, the target is moved ahead by that time and then raised by its
        /// vertical target offset.
        /// </summary>
        private Vector3 _getPredictedTargetPos(Entity lockedOnTarget, out float estimatedTime)
        {
            if (lockedOnTarget == null)
            {
                estimatedTime = -1;
                return Vector3.zero;
            }

            float dist = Vector3.Distance(ProjectileLaunchPoint.transform.position, lockedOnTarget.GetPos());
            estimatedTime = EntityUtil.FlightTime(dist);
            Vector3 targetPos = lockedOnTarget.PredictPositionAfterTime(estimatedTime);
            targetPos.y += lockedOnTarget.GetVerticalTargetOffset();
            return targetPos;
        }

        private void _sendTargetingRPC(int entityID)
        {
            OptNet.GameNetWriter data = _getRPCWriter((byte)ProjectileTowerRPC.NewTarget);
            data.WriteNetId(entityID);
            _sendRPC((byte)ProjectileTowerRPC.NewTarget);
        }

        /// <summary>
        /// Rejects entities that are untargetable, untargetable by projectiles, or destroyed.
        /// </summary>
        protected bool _canAttack(Entity entity)
        {
            UnitKeywordStats keywordStats = entity.CurrentKeywordStats;
            if (!entity.Targetable || keywordStats.UntargetableByProjectiles || entity.IsDestroyed())
                return false;
            return true;
        }

        /// <summary>
        /// Empty virtual hook in this class.
        /// </summary>
        public virtual void OnFireAnimationStart()
        {
        }

        public virtual void OnFireAnimationEnd()
        {
        }
    }
}
