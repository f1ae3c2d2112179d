/*
 * Defines a networked combat unit. On the master client, or in the unit viewer, it drives goal
 * selection, pathfinding speed, stuck and special-zone checks, and it applies damage, healing and
 * death. Each net tick it writes health, animation speed, nav-mesh position and rotation; other
 * clients read these into NetSyncData and apply the interpolated values in Update. One-off visual
 * and audio events travel as byte-numbered RPCs through _getRPCWriter and _sendRPC, and
 * _onRPCEvent dispatches them. Target searches go through EntityManager with range parameters, a
 * shared static filter and a priority comparer. Awake sets up the renderer, pathfinder, stats and
 * speed that later calls rely on.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Maps;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.Projectiles;
using RALRENOR.UI;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;

namespace RALRENOR.Units
{
	/// <summary>
	/// Health comes from IEntityHealth. Position is cached once per frame in Update, so the getters
	/// return that frame's snapshot rather than the live transform.
	/// </summary>
	public class Unit : Entity, IEntityHealth
	{
		/// <summary>
		/// Slot indices into NetSyncData. _populateSyncData writes each slot and
		/// _updateFromSyncedData reads it back, so both must use the same slot for each value.
		/// </summary>
		private enum NetSyncSlot
		{
			Health		= 0,
			Position	= 1,
			Rotation	= 2,
			AnimSpeed	= 3,
			AnimFrozen	= 4
		};

		/// <summary>
		/// Byte ids for the unit RPCs, matched in _onRPCEvent. ClientFireProjectile, StartChannel,
		/// EndChannel, StartBeam, EndBeam, UNIT_RPC_END and UNIT_NUM_RPCs have no case there, so
		/// for this class they reach default and return false. Both end markers hold 15, one past
		/// ClearYClip.
		/// </summary>
		protected enum UnitRPC : byte
		{
			HideVisuals = 0,
			PlayHook = 1,
			TriggerBloodSplatter = 2,
			StartLeap = 3,
			EndLeap = 4,
			SetAnimation = 5,
			SetAnimationSpeed = 6,
			SetLevel = 7,
			Death = 8,
			ClientFireProjectile = 9,
			StartChannel = 10,
			EndChannel = 11,
			StartBeam = 12,
			EndBeam = 13,
			ClearYClip = 14,
			UNIT_RPC_END = 15,
			UNIT_NUM_RPCs = 15,
		};

		/// <summary>
		/// Orders menacing entities first and stealthed entities last, otherwise by distance.
		/// </summary>
		public class EntityRangeComparer : IComparer<Entity>
		{
			/// <summary>
			/// Negative means lhs comes first. Menace against non-menace: the menace wins, so
			/// (menace, other) gives -1. Between two non-menaces, a stealthed one sorts after an
			/// unstealthed one. Two menaces skip the stealth test. Ties fall back to
			/// Opt_SquareDistance, which this class reads but never sets.
			/// </summary>
			public int Compare(Entity lhs, Entity rhs)
			{
				bool lhsMenace = lhs.IsA(EntityType.Menace);
				bool rhsMenace = rhs.IsA(EntityType.Menace);
				if (lhsMenace != rhsMenace)
				{
					return lhsMenace ? -1 : 1;
				}

				if (!lhsMenace)
				{
					bool lhsStealth = lhs.IsA(EntityType.Stealth);
					bool rhsStealth = rhs.IsA(EntityType.Stealth);
					if (lhsStealth != rhsStealth)
					{
						return lhsStealth ? 1 : -1;
					}
				}

				return lhs.Opt_SquareDistance.CompareTo(rhs.Opt_SquareDistance);
			}
		}

		/// <summary>
		/// Checked for hooks in TakeDamage and _rpcDeath, and played by _rpcPlayHook on the unit's
		/// audio source.
		/// </summary>
		[Header("Audio"), Title("Unit")]
		public UnitAudioPlayer AudioPlayer;
		public AudioMixerGroup MixerGroup;
		public GameObject DamageNumberPrefab;

		public GameObject[] GibList;
		public StatusEffect AttackStatusEffect;
		public ExplosionData GibExplosionData;

		/// <summary>
		/// Damage at or above this plays the large-damage hook if AudioPlayer has one. With 8, a
		/// hit of 8 is large and a hit of 7.9 is small.
		/// </summary>
		public float LargeAudioDamageThreshold = 8.0f;
		/// <summary>
		/// Passed as the upwards modifier of Rigidbody.AddExplosionForce when gibs are launched.
		/// </summary>
		public float UpwardsGibForce = 0.5f;
		public float DamageNumberOffset = 0.7f;

		public const float DEFAULT_FLYING_HEIGHT_MIN = 0.8f;
		public const float DEFAULT_FLYING_HEIGHT_MAX = 1.2f;

		public GameObject MovementFormation;
		[HideInInspector]
		public int DesiredPosition;
		public UnitGroup UnitGroup;

		/// <summary>
		/// Bit flags. Awake and SetLevel copy them from CurrentKeywordStats, which replaces
		/// anything added through AddAttackModifier.
		/// </summary>
		protected AttackModifier m_attackModifiers;
		/// <summary>
		/// Cleared in OnEntityDestroyed when the referenced entity is destroyed.
		/// </summary>
		protected Entity m_thingBeingAttacked;
		/// <summary>
		/// Agent type read from the pathfinder in Awake. ResetFormationType restores it after
		/// formation logic has changed it.
		/// </summary>
		private int m_cachedAgentType;
		private DeathOMaticScript m_deathController;
		/// <summary>
		/// Set once by Launch. After that, blood effects and damage numbers use m_oldPos instead of
		/// the current position.
		/// </summary>
		private bool m_isLaunched = false;

		/// <summary>
		/// Recorded in _godsReadyCallback and copied into m_originalSpawnPos.
		/// </summary>
		protected Vector3 m_actualPosition;
		protected Rigidbody m_rigidBody;
		protected Vector3 m_originalSpawnPos;
		/// <summary>
		/// Transform snapshot refreshed in Update and _godsReadyCallback. Position and GetPos
		/// return this value, not the live transform.
		/// </summary>
		private Vector3 m_pos;
		private Quaternion m_rotation;
		private Vector3 m_forwardDirection;
		/// <summary>
		/// Written through the clamping Health setter, except in SetLevel, which assigns it
		/// directly.
		/// </summary>
		private float m_health;
		private AudioSource m_audioSource;
		private CapsuleCollider m_collider;
		/// <summary>
		/// Movement speed handed to the pathfinder. It is rerolled between MinSpeed and MaxSpeed,
		/// scaled by the map's UnitSpeedModifier, whenever speed is reset.
		/// </summary>
		protected float m_desiredSpeed = 0f;
		/// <summary>
		/// These two factors combine as 1 + (speed - slow) and divide every attack timing.
		/// </summary>
		private float m_attackSpeedFactor = 0f;
		private float m_attackSlowFactor = 0f;
		protected bool m_hasSpeedBuff = false;
		protected float m_speedBuffFactor = 0f;
		protected bool m_hasSlowBuff = false;
		protected float m_slowBuffFactor = 0f;
		/// <summary>
		/// Counts down by a clamped delta each frame. When it reaches 0 or below, that frame is a
		/// load-balancer step, and Update then rerolls it in [0, 1/15).
		/// </summary>
		protected float m_loadBalancerDelay = 0f;
		private bool m_onSpecialZone = false;
		/// <summary>
		/// Set from UnitChargeCooldown by EndCharge and counted down in Update. CanCharge is true
		/// once it is 0 or less.
		/// </summary>
		private float m_currentChargeCooldown = 0f;

		/// <summary>
		/// Default projectile radius. A unit that reports exactly this value turns sphere casting
		/// off in range searches; any other radius turns it on with that radius.
		/// </summary>
		private const float NO_PROJECTILE_RAD = 1f;
		protected const int NUM_LOAD_BALANCING_STEPS = 15;
		private const float IDEAL_DELTA_TIME = 1f / 90f;
		/// <summary>
		/// Upper clamp on the per-frame decrement of m_loadBalancerDelay, and the exclusive upper
		/// bound of its reroll.
		/// </summary>
		private const float LOWEST_DELTA_TIME = 1.0f / 15.0f;
		/// <summary>
		/// True only from the start to the end of Update. IsOnLoadBalancerStep throws when it is
		/// false.
		/// </summary>
		private bool m_allowedToCallLoadBalancer = false;

		public IUnitRenderer Renderer { get; protected set; }

		protected IPathfinder Pathfinder { get; set; }

		/// <summary>
		/// Created only for units with MaxSpeed above 0. The stuck helper is reset while not
		/// actively pathing; the stopped helper always samples.
		/// </summary>
		private IsStuckHelper m_isStuckHelper, m_isStoppedHelper;

		protected GoalSelector m_goalSelector;
		/// <summary>
		/// One comparer instance reused by every sort in _getBestUnitWithinRange.
		/// </summary>
		private EntityRangeComparer m_comparer = new EntityRangeComparer();

		protected bool m_isCommander;

		public bool ActiveInGroup
		{
			get { return m_activeInGroup; }
			set { m_activeInGroup = value; }
		}
		/// <summary>
		/// When set, goals are paused and IsStuck and IsNotMoving report false.
		/// </summary>
		protected bool m_frozen = false;
		private bool m_activeInGroup;

		/// <summary>
		/// Parallel to GibList: index i holds the Rigidbody of GibList[i], filled in Awake.
		/// </summary>
		private Rigidbody[] m_gibRigids;

		/// <summary>
		/// Position captured just before an explosive death launch. Hit visuals use it once
		/// m_isLaunched is set.
		/// </summary>
		private Vector3 m_oldPos;

		/// <summary>
		/// Client-only speed estimate built from successive network positions. GetRoughVelocity
		/// returns it on non-master clients.
		/// </summary>
		private Vector3 m_clientSideVelocity;
		private float m_oldClientTime;
		private float m_deltaClientTime;

		/// <summary>
		/// Set through SetDeathTime. It is sent in the Death RPC and handed to the death
		/// controller.
		/// </summary>
		private float m_timeToDie;

		/// <summary>
		/// The pending animation speed and freeze flag are written by SetAnimationSpeed and read by
		/// _onNetSerialize, so clients also get them through the regular sync.
		/// </summary>
		private bool m_initialAnimSpeedSet = false;
		private float m_pendingAnimSpeed = 1.0f;
		private bool m_pendingAnimFreeze = false;

		/// <summary>
		/// Cleared by _rpcStartLeap and set again by _rpcEndLeap, so networked positions do not
		/// fight the rigidbody during a leap.
		/// </summary>
		protected bool m_updatePositionFromNetwork = true;

		/// <summary>
		/// Layer that special zones are on. Cached -1 (invalid) value. Auto-calculated on the first use.
		/// </summary>
		private static int s_specialAreaMask = -1;

		/// <summary>
		/// Default ignores target and returns this unit's cached position.
		/// </summary>
		public virtual Vector3 GetAttackExplosionPoint(Entity target)
		{
			return GetPos();
		}

		/// <summary>
		/// Mirrors Health.
		/// </summary>
		public float AttackHealth
		{
			get { return Health; }
		}

		/// <summary>
		/// During pre-instantiation nothing below runs, so fields, pathfinder and stats stay unset.
		/// </summary>
		public override void Awake()
		{
			if (PreInstantiate.IsPreInstantiating)
			{
				return;
			}

			// Falls back to a dummy renderer so the many Renderer calls below never face null.
			Renderer = gameObject.GetComponent<UnitRenderer>();
			if (Renderer == null)
			{
				Renderer = new DummyUnitRenderer();
			}

			// The pathfinder must exist before PathSetSpeed, PathDisable and PathAgentType below,
			// which all call through it.
			_setPathfinderForUnit();

			m_oldClientTime = Time.time;
			base.Awake();

			if (!m_collider)
			{
				m_collider = GetComponent<CapsuleCollider>();
			}
			m_rigidBody = GetComponent<Rigidbody>();

			_assignLoadBalancingStep();

			m_attackModifiers = AttackModifier.Invalid;
			_assignAttackModifiers();
			m_currentChargeCooldown = 0;
			m_isCommander = false;
			ActiveInGroup = false;

			// Units start invulnerable and untargetable. Nothing in this class clears these flags.
			Modifiers.Invulnerable = true;
			Modifiers.Targetable = false;

			// Example: MinSpeed 2, MaxSpeed 4 and UnitSpeedModifier 1.5 give a speed between 3 and
			// 6.
			m_desiredSpeed = UnityEngine.Random.Range(CurrentBattleStats.MinSpeed, CurrentBattleStats.MaxSpeed);
			m_desiredSpeed *= Map.Instance.Config.UnitSpeedModifier;

			PathSetSpeed(m_desiredSpeed);

			// Sentries keep their pathfinder disabled from the start.
			if (CurrentKeywordStats.Sentry)
			{
				PathDisable();
			}
			m_health = CurrentBattleStats.InitialHealth();

			// Computed once and shared by all units. The area index from "Slow" is shifted into a
			// bit mask for NavMesh.SamplePosition.
			if ( s_specialAreaMask == -1 )
			{
				s_specialAreaMask = 1 << NavMesh.GetAreaFromName("Slow");
			}

			// Immobile units get no helpers, so IsStuck and IsNotMoving stay false for them.
			if (CurrentBattleStats.MaxSpeed > 0f)
			{
				m_isStuckHelper = new IsStuckHelper(0.1f, 0.5f);
				m_isStoppedHelper = new IsStuckHelper(0.1f, 0.5f);
			}

			m_cachedAgentType = PathAgentType();

			// Each gib's Rigidbody is looked up once here so _launchGibs can index it directly.
			if (GibList != null)
			{
				int gibCount = GibList.Length;
				m_gibRigids = new Rigidbody[gibCount];

				for (int i = 0; i < gibCount; i++)
				{
					m_gibRigids[i] = GibList[i].GetComponent<Rigidbody>();
				}
			}

			// The death controller stays disabled until a death path enables it and sets
			// TimeToDeath.
			m_deathController = GetComponent<DeathOMaticScript>();
			if (m_deathController)
			{
				m_deathController.SetUnit(this);
				m_deathController.enabled = false;
			}
		}

		/// <summary>
		/// Restores the agent type captured in Awake.
		/// </summary>
		public void ResetFormationType()
		{
			PathSetAgentType(m_cachedAgentType);
		}

		/// <summary>
		/// Used by the next Death RPC and passed to the death controller, so set it before damage
		/// can kill the unit.
		/// </summary>
		public void SetDeathTime(float deathTime)
		{
			m_timeToDie = deathTime;
		}

		/// <summary>
		/// Expects the current goal to implement ITargetEntityGoal and paths to its target's
		/// position.
		/// </summary>
		[Button("ResetDest")]
		public void ResetDest()
		{
			ITargetEntityGoal goal = m_goalSelector.CurrentGoal as ITargetEntityGoal;
			PathMoveTo(goal.Target.Position);
		}

		public int GetCachedAgentType()
		{
			return m_cachedAgentType;
		}

		/// <summary>
		/// On non-master clients the renderer is cast to BasicUnitRenderer to start animations,
		/// since those clients do not run goals that would drive them.
		/// </summary>
		public virtual void Start()
		{
			PlayAudioHook(UnitAudioPlayer.Hook.Spawned);
			_setYClipMaterial();

			if (!PhotonNetwork.isMasterClient)
			{
				(Renderer as BasicUnitRenderer).BeginAnimationsForClient();
			}
		}

		private void _setYClipMaterial()
		{
		}

		/// <summary>
		/// The load-balancer window opens before base.Update and closes at the end, so
		/// IsOnLoadBalancerStep works only for code called during this method.
		/// </summary>
		public override void Update()
		{
			m_allowedToCallLoadBalancer = true;

			base.Update();

			float deltaTime = Time.deltaTime;

			// Until instantiation finishes, nothing below runs, including the delay reroll.
			if (!Instantiated)
			{
				return;
			}

			// Snapshot the transform once, so getters read consistent values for the whole frame.
			m_pos = m_transform.position;
			m_rotation = m_transform.rotation;
			m_forwardDirection = m_transform.forward;

			// The delay is decremented before server logic, so _updateSpecialZoneFromNavMesh sees
			// this frame's step state.
			_updateLoadBalancer();

			// The master client and the unit viewer simulate; other clients only apply synced
			// state.
			if (PhotonNetwork.isMasterClient || UnitViewerState.InUnitViewer)
			{
				_updateServer();
			}
			else
			{
				_updateFromSyncedData();
			}

			// Regenerates only while alive and below max. Example: RegenerationAmount 2 and
			// deltaTime 0.02 add 0.04, and the Health setter clamps the sum at MaxHealth.
			if (CurrentKeywordStats.Regeneration && Health < CurrentBattleStats.MaxHealth && Health > .0001f)
			{
				float health = CurrentKeywordStats.RegenerationAmount * deltaTime;
				Health += health;

				if (m_callbackFunctions[(int)EntityCallbackType.REGENERATED_HEALTH] != null)
				{
					_invokeCallback(EntityCallbackType.REGENERATED_HEALTH, GetSpecificEntityType(), health);
				}
			}

			// Counts down past zero, then snaps to 0 on the next frame. For example 0.01 becomes
			// -0.006 and then 0.
			if (m_currentChargeCooldown >= 0)
			{
				m_currentChargeCooldown -= deltaTime;
			}
			else
			{
				m_currentChargeCooldown = 0;
			}

			// The rest of Update still runs after DestroyEntity in the same frame.
			if (ShouldRemove())
			{
				DestroyEntity();
			}

			// The reroll happens only after this frame's checks, and the random value spreads
			// units' steps across frames.
			if (m_loadBalancerDelay <= 0f)
			{
				m_loadBalancerDelay = UnityEngine.Random.Range(0f, LOWEST_DELTA_TIME);
			}

			m_allowedToCallLoadBalancer = false;
		}

		/// <summary>
		/// Only records the flag. Renderer and goals are left alone because the animation freeze
		/// reaches clients through net sync.
		/// </summary>
		public void ClientSetFrozen(bool frozen)
		{
			//frozen is handled in the animation via netsync		
			m_frozen = frozen;
		}

		[Button]
		public void Freeze(bool frozen)
		{
			Renderer.Freeze(frozen);

			m_frozen = frozen;

			if (IsCommander())
			{
				UnitGroup.Freeze(frozen);
			}
			else if (IsInGroup())
			{
				ActiveInGroup = !frozen;

				// If we no longer have a commander or are not within a close enough distance to the CommanderDistanceToLeave,
				// leave our group since we are being frozen.
				if (UnitGroup.GetCommander() == null || !MathUtil.WithinDistanceXZ(UnitGroup.GetCommander().GetPos(),
					GetPos(), UnitGroup.FormationObject.CatchUpDistanceCutoff))
				{
					LeaveGroup();
				}
			}

			if (m_frozen)
			{
				m_goalSelector.Pause();
			}
			else
			{
				m_goalSelector.Resume();
			}
		}

		public bool IsFrozen()
		{
			return m_frozen;
		}

		/// <summary>
		/// The setter clamps to [0, MaxHealth]. With MaxHealth 100, assigning 130 stores 100 and
		/// assigning -5 stores 0.
		/// </summary>
		public float Health
		{
			get
			{
				return m_health;
			}

			set
			{
				m_health = Mathf.Clamp(value, 0.0f, CurrentBattleStats.MaxHealth);
			}
		}

		/// <summary>
		/// When the owner is the local player, the population count is reduced here and also in
		/// _rpcDeath.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			if(OwnerGod != null && OwnerGod.IsLocalPlayer())
			{
				OwnerGod.ReduceUnitpopAlive(NetId, SpreadsheetName + PopCapTag, 1);
			}
		}

		#region NET SERIALIZE

		/// <summary>
		/// Write order is health, animation speed with freeze, nav-mesh position, rotation;
		/// _onNetDeserialize reads in the same order.
		/// </summary>
		protected override bool _onNetSerialize(GameNetWriter writer)
		{
			writer.WriteHealth(Health);
			writer.WriteAnimationSpeed(m_pendingAnimSpeed, m_pendingAnimFreeze);

			try
			{
				// A bad position raises WonkyEntityPositionException, which is caught so rotation
				// is still written. The error is logged only for units that are not dead.
				writer.WriteNavMeshPosition3d(transform.position);
			}
			catch (WonkyEntityPositionException)
			{
				// Currently, we see this happen every time a unit is defeated but not destroyed. If they're in a death state and return NavMesh.invalid, that's OK because it's expected.
				if (!IsDead())
				{
					RALRENORLog.Error(string.Format("Bad entity pos: NetId {0} Type {1} xformpos {2} (Position = {3}) Health {4} IsDead() {5} ShouldRemove() {6}.", NetId, GetType().Name, transform.position, Position, Health, IsDead(), ShouldRemove()));
				}
			}

			writer.WriteRotation(transform.rotation);

			return true;
		}

		/// <summary>
		/// Reads must follow the write order in _onNetSerialize exactly.
		/// </summary>
		protected override bool _onNetDeserialize(GameNetReader reader)
		{
			bool frozen;
			float health = reader.ReadHealth();
			float animSpeed = reader.ReadAnimationSpeed(out frozen);
			Vector3 position = reader.ReadNavMeshPosition3d();
			Quaternion rotation = reader.ReadRotation();
			_populateSyncData(health, position, rotation, animSpeed, frozen);

			return true;
		}

		/// <summary>
		/// Health uses point sampling so clients see jumps rather than blends. Position, rotation
		/// and animation speed are interpolated, and the frozen flag is stored as a plain bool.
		/// </summary>
		private void _populateSyncData(float health, Vector3 pos, Quaternion rot, float animSpeed, bool frozen)
		{
			NetSyncData syncData = NetSyncData.Alloc(m_syncData);
			syncData.SetValue((int)NetSyncSlot.Health, health, NetSyncData.SampleType.Point);
			syncData.SetValue((int)NetSyncSlot.Position, pos, NetSyncData.SampleType.Interpolated);
			syncData.SetValue((int)NetSyncSlot.Rotation, rot, NetSyncData.SampleType.Interpolated);
			syncData.SetValue((int)NetSyncSlot.AnimSpeed, animSpeed, NetSyncData.SampleType.Interpolated);
			syncData.SetValue((int)NetSyncSlot.AnimFrozen, frozen);
			m_syncData = syncData;
		}

		/// <summary>
		/// Sync data stays null until _onNetInstantiate or the first deserialize, so early frames
		/// skip.
		/// </summary>
		private void _updateFromSyncedData()
		{
			if (m_syncData == null)
			{
				return;
			}

			// Health goes through the clamping setter, so synced values stay within [0,
			// MaxHealth].
			Health = m_syncData.GetFloatValue((int)NetSyncSlot.Health, NetManager.Instance.CurrHeartbeatDelta);

			if (m_updatePositionFromNetwork)
			{
				// Store the old position so we can calculate speed after we set the position.
				Vector3 oldClientPos = transform.position;

				Vector3 objectPos = m_syncData.GetVector3Value((int)NetSyncSlot.Position, NetManager.Instance.CurrHeartbeatDelta);
				transform.position = objectPos;

				// Just rough estimation of speed with current time and pos.
				float currentTime = Time.time;
				Vector3 diff = objectPos - oldClientPos;
				// Rough velocity estimate. Moving 0.5 units over 0.1 seconds gives speed 5 along
				// the movement direction. With no movement, diff.normalized is zero, so the
				// velocity is zero. The time base advances only when positions are applied, so the
				// first sample after a leap spans the whole leap.
				float distSpeed = diff.magnitude / (currentTime - m_oldClientTime);
				m_clientSideVelocity = distSpeed * diff.normalized;
				m_oldClientTime = currentTime;
			}

			transform.rotation = m_syncData.GetQuaternionValue((int)NetSyncSlot.Rotation, NetManager.Instance.CurrHeartbeatDelta);

			float animSpeed = m_syncData.GetFloatValue((int)NetSyncSlot.AnimSpeed, NetManager.Instance.CurrHeartbeatDelta);
			bool animFrozen = m_syncData.GetBoolValue((int)NetSyncSlot.AnimFrozen);

			Renderer.SetAnimationSpeed(animSpeed, animFrozen);
		}

		// NOTE: animSpeed can be 0 to freeze the animations in place. Not shouldForce, use SetAnimationSpeed
		public void OnSetAnimCalled(int animNameHashCode, float speed, bool shouldForce)
		{
			// Only the server broadcasts. Receivers pass the hash, speed and force flag to
			// Renderer.InternalSetAnim in _onRPCEvent.
			if (!IsServer())
			{
				return;
			}

			GameNetWriter writer = _getRPCWriter((byte)UnitRPC.SetAnimation);
			writer.WriteHash32(animNameHashCode);
			writer.WriteAnimSpeed(speed);
			writer.WriteBool(shouldForce);
			_sendRPC((byte)UnitRPC.SetAnimation);
		}

		#endregion

		/// <summary>
		/// Seeds sync data with the current state, speed 1 and not frozen, so clients have values
		/// before the first deserialize.
		/// </summary>
		protected override bool _onNetInstantiate(GameNetReader reader)
		{
			bool retVal = base._onNetInstantiate(reader);
			_populateSyncData(Health, transform.position, transform.rotation, 1.0f, false);
			return retVal;
		}

		/// <summary>
		/// Non-master clients disable pathfinding because their transform comes from the network.
		/// _onSpawned registers the unit with the entity manager before its position is cached and
		/// warped.
		/// </summary>
		protected override void _godsReadyCallback()
		{
			base._godsReadyCallback();
			if (!PhotonNetwork.isMasterClient)
			{
				PathDisable();
			}

			_onSpawned();

			m_pos = m_actualPosition = transform.position;
			SetPos(transform.position);
			Renderer.ShowSpawnEffect();

			m_originalSpawnPos = m_actualPosition;
		}

		/// <summary>
		/// The setter warps through the pathfinder. The getter returns m_pos, which is refreshed
		/// only in Update and _godsReadyCallback, so a read right after a set can still return the
		/// old position.
		/// </summary>
		public override Vector3 Position
		{
			get
			{
				return m_pos;
			}

			set
			{
				SetPos(value);
			}
		}

		/// <summary>
		/// Returns a position that is used as the center of a projectile arc when this unit attacks.
		/// Override this to provide custom behavior for certain units.
		/// </summary>
		public virtual Vector3 GetBonePositionForArc()
		{
			return Vector3.zero;
		}

		/// <summary>
		/// Returning anything other than NO_PROJECTILE_RAD enables sphere casts of that radius in
		/// the target searches.
		/// </summary>
		public virtual float GetProjectileRadius()
		{
			return NO_PROJECTILE_RAD;
		}

		public override Vector3 GetPos()
		{
			return Position;
		}

		public virtual void SetPos(Vector3 pos)
		{
			// Warps through the pathfinder rather than setting the transform.
			Pathfinder.WarpTo(pos.x, pos.y, pos.z);
		}

		private void PathWarpTo(float x, float y, float z)
		{
			Pathfinder.WarpTo(x, y, z);
		}

		public override Quaternion GetRotation()
		{
			return m_rotation;
		}

		/// <summary>
		/// Clients use the network estimate. On the server an active group member reports its
		/// commander's pathfinder velocity, since EngageEntity disables a member's own pathfinding
		/// while the group moves it.
		/// </summary>
		public Vector3 GetRoughVelocity()
		{
			if (!PhotonNetwork.isMasterClient)
			{
				return m_clientSideVelocity;
			}

			if (ActiveInGroup && UnitGroup != null)
			{
				Unit commander = UnitGroup.GetCommander();
				if (commander != null)
				{
					return commander.Pathfinder.GetVelocity();
				}
			}
			return Pathfinder.GetVelocity();
		}

		/// <summary>
		/// Linear extrapolation. A velocity of (2,0,0) and time 1.5 give GetPos() + (3,0,0).
		/// </summary>
		public override Vector3 PredictPositionAfterTime(float time)
		{
			Vector3 velocity = GetRoughVelocity();

			// Doesn't account for rotation.
			return GetPos() + velocity * time;
		}

		public Vector3 GetForwardDirection()
		{
			return m_forwardDirection;
		}

		/// <summary>
		/// EndCharge starts the cooldown, and Update counts it down until CanCharge is true again.
		/// </summary>
		public bool CanCharge()
		{
			return m_currentChargeCooldown <= 0f;
		}

		public void EndCharge()
		{
			m_currentChargeCooldown = CurrentBattleStats.UnitChargeCooldown;
		}

		public void SetDirection(Vector3 dir)
		{
			m_transform.forward = dir;
		}

		/// <summary>
		/// Searches opponent units from 0 to range with no extra filter.
		/// </summary>
		public virtual Unit GetBestUnitWithinRange(int agentType,
												   float range,
												   Entity cachedValue,
												   bool requiresLineOfSight = false,
												   bool usePathDistance = true,
												   bool accountForRadius = false)
		{
			return _getBestUnitWithinRange(range,
										   0,
										   cachedValue,
										   requiresLineOfSight,
										   usePathDistance,
										   null,
										   true,
										   accountForRadius);
		}

		/// <summary>
		/// Looks only between UnitChargeRangeMin and UnitChargeRange.
		/// </summary>
		public virtual Unit GetBestUnitToCharge(	int agentType,
													Entity cachedValue,
													bool requiresLineOfSight = false,
													bool usePathDistance = true,
													Func<Entity, bool> filter = null)
		{
			return _getBestUnitWithinRange(	CurrentBattleStats.UnitChargeRange,
											CurrentBattleStats.UnitChargeRangeMin,
											cachedValue,
											requiresLineOfSight,
											usePathDistance,
											filter);
		}

		/// <summary>
		/// -1 in either overwrite means "use stats". The primary attack honours UnitAttackMinRange;
		/// the secondary attack uses SecondaryAttackRange with minimum 0.
		/// </summary>
		public virtual Unit GetBestUnitToAttack(int agentType,
												Entity cachedValue,
												bool requiresLineOfSight = false,
												bool usePathDistance = true,
												bool isSecondaryAttack = false,
												Func<Entity, bool> filter = null,
												float overwriteMaxRange = -1f,
												float overwriteMinRange = -1f,
												bool accountForRadius = false)
		{
			if (!isSecondaryAttack)
			{
				return _getBestUnitWithinRange(	overwriteMaxRange != -1f? overwriteMaxRange : CurrentBattleStats.UnitAttackMaxRange,
					overwriteMinRange != -1f? overwriteMinRange : CurrentBattleStats.UnitAttackMinRange,
					cachedValue,
					requiresLineOfSight,
					usePathDistance,
					filter,
					accountForRadius: accountForRadius);
			}
			else
			{
				return _getBestUnitWithinRange(	overwriteMaxRange != -1f? overwriteMaxRange : CurrentBattleStats.SecondaryAttackRange,
					0.0f,
					cachedValue,
					requiresLineOfSight,
					usePathDistance,
					filter,
					true,
					accountForRadius);
			}
		}

		/// <summary>
		/// Searches the unit's own god's units (useOpponentGod false). A candidate qualifies only
		/// if its current goal is a BaseUnitGoal whose CanFollow returns true, and, when mobileUnit
		/// is set, its MaxSpeed is above 0.
		/// </summary>
		public virtual Unit GetBestUnitToFollow(int agentType,
												Entity cachedValue,
												float range,
												bool requiresLineOfSight = false,
												bool usePathDistance = true,
												bool mobileUnit = false)
		{
			return _getBestUnitWithinRange(range,
										   0f,
										   cachedValue,
										   requiresLineOfSight,
										   usePathDistance,
										   entity =>
										   {
											   var unit = (Unit)entity;

											   if (mobileUnit && unit.CurrentBattleStats.MaxSpeed <= 0.0f)
											   {
												   return false;
											   }

											   return unit.GetGoalSelector().CurrentGoal is BaseUnitGoal ? ((BaseUnitGoal)unit.GetGoalSelector().CurrentGoal).CanFollow() : false;
										   },
										   false,
										   false);
		}

		/// <summary>
		/// Defaults are UnitEngagementRange and UnitAttackMinRange, each replaced by an overwrite
		/// that is not -1.
		/// </summary>
		public virtual Unit GetBestUnitToEngage(int agentType,
												Entity cachedValue,
												bool requiresLineOfSight = false,
												bool usePathDistance = true,
												Func<Entity, bool> filter = null,
												float overwriteMaxRange = -1f,
												float overwriteMinRange = -1f)
		{
			return _getBestUnitWithinRange(overwriteMaxRange == -1f? CurrentBattleStats.UnitEngagementRange : overwriteMaxRange,
										   overwriteMinRange == -1f? CurrentBattleStats.UnitAttackMinRange : overwriteMinRange,
										   cachedValue,
										   requiresLineOfSight,
										   usePathDistance,
										   filter);
		}

		/// <summary>
		/// Range comes from the overwrite, else SecondaryAttackRange or TowerAttackMaxRange. The
		/// caller's filter is ANDed with Targetable. With line of sight, the search origin is
		/// raised by the vertical firing offset.
		/// </summary>
		public virtual Tower GetBestTowerToAttack(	int agentType,
													bool requiresLineOfSight = false,
													bool usePathDistance = true,
													Func<Entity, bool> filter = null,
													bool isSecondaryAttack = false,
													float overwriteMaxRange = -1f,
													float overwriteMinRange = -1f,
													bool accountForRadius = false)
		{
			God godToFindEntityFrom = OwnerGod.GetOpponent();
			if (godToFindEntityFrom == null)
			{
				return null;
			}

			float range;

			if (overwriteMaxRange != -1f)
			{
				range = overwriteMaxRange;
			}
			else
			{
				range = isSecondaryAttack ? CurrentBattleStats.SecondaryAttackRange : CurrentBattleStats.TowerAttackMaxRange;
			}

			float minRange = overwriteMinRange == -1f ? CurrentBattleStats.UnitAttackMinRange : overwriteMinRange;

			// Combine filters so that we can ensure we're targetting only EntityType.Tower that isn't the Heart (the Heart is not Targetable).
			// Note: This isn't necessary, as the Heart has EntityType.Heart (not just EntityType.Tower), but don't want to rely on thay specifically.
			filter = _combinePredicateAND(filter, entity => entity.Targetable);

			float projRadius = GetProjectileRadius();
			EntityManager.WithinRangeParams rangeParams = new EntityManager.WithinRangeParams(requiresLineOfSight, minRange, -1, filter, sphereCast: projRadius != NO_PROJECTILE_RAD, sphereRadius: projRadius, accountForRadius: accountForRadius);
			if (this is ProjectileUnit projUnit)
			{
				rangeParams.ProjectileToFire = projUnit.ProjectilePrefab.GetComponent<Projectile>();
			}

			Vector3 pos = GetPos();

			if (requiresLineOfSight)
				pos.y += GetVerticalFiringOffset();

			return (Tower)EntMan.GetClosestEntityWithinRange(godToFindEntityFrom, pos, range, EntityType.Tower, rangeParams);
		}

		/// <summary>
		/// Both given: both must pass. One null: the other is returned as is. Both null: the result
		/// is null.
		/// </summary>
		private Func<T, bool> _combinePredicateAND<T>(Func<T, bool> pred1, Func<T, bool> pred2)
		{
			if (pred1 != null && pred2 != null)
				return param => pred1(param) && pred2(param);
			else
				return pred1 ?? pred2;
		}

		/// <summary>
		/// Without an overwrite the range is infinite. This search uses no line of sight, and only
		/// targetable towers qualify.
		/// </summary>
		public virtual Tower GetBestTowerToEngage(int agentType, float overwriteRange = -1f, float overwriteMinRange = 0f)
		{
			if (OwnerGod.GetOpponent() == null)
			{
				return null;
			}

			float range = overwriteRange == -1f ? float.PositiveInfinity : overwriteRange;

			float projRadius = GetProjectileRadius();
			EntityManager.WithinRangeParams rangeParams = new EntityManager.WithinRangeParams(minRange: overwriteMinRange, agentType: agentType, filter: entity => entity.Targetable, sphereCast: projRadius != NO_PROJECTILE_RAD, sphereRadius: projRadius);
			if (this is ProjectileUnit projUnit)
			{
				rangeParams.ProjectileToFire = projUnit.ProjectilePrefab.GetComponent<Projectile>();
			}

			return (Tower)EntMan.GetClosestEntityWithinRange(OwnerGod.GetOpponent(), GetPos(), range, EntityType.Tower, rangeParams);
		}

		/// <summary>
		/// Searches OwnerGod's own entities of the given type, not the opponent's, although it
		/// returns null when there is no opponent.
		/// </summary>
		public virtual Tower GetBestTowerToReturn(int agentType, EntityType type)
		{
			if (OwnerGod.GetOpponent() == null)
			{
				return null;
			}

			EntityManager.WithinRangeParams rangeParams = new EntityManager.WithinRangeParams(agentType: agentType);

			return (Tower)EntMan.GetClosestEntityWithinRange(OwnerGod, GetPos(), float.PositiveInfinity, type, rangeParams);
		}

		/// <summary>
		/// Returns true if the given entity is within a specific attack range.
		/// </summary>
		/// <param name="entity">The entity to check the range to.</param>
		/// <param name="isSecondaryAttack">True if the entity is checking secondary attack, false if the entity is checking default attack range.</param>
		/// <returns></returns>
		public virtual bool IsEntityWithinAttackRange(Entity entity, bool isSecondaryAttack = false, bool addDamageRadiusUnit = false, bool accountForRadius = false, float overwriteMinRange = -1f, float overwriteMaxRange = -1f)
		{
			// Non-melee attackers measure from a raised firing point. Example for a unit target:
			// max 5 plus DamageRadius 1 plus target Radius 0.5 gives 6.5, so distSqr must be at
			// most 42.25, and with min 1 it must be at least 1. Secondary attacks skip the
			// minimum; towers use no minimum and no damage radius.
			Vector3 srcPos = GetPos();
			bool isMelee = HasAttackModifier(AttackModifier.Melee);
			srcPos.y += isMelee ? 0f : GetVerticalFiringOffset();

			Vector3 otherPos = entity.GetPos();

			if (entity.IsA(EntityType.Unit))
			{
				float distSqr = Vector3.SqrMagnitude(otherPos - srcPos);

				float maxAllowedRange;
				float minRange = overwriteMinRange == -1f ? CurrentBattleStats.UnitAttackMinRange : overwriteMinRange;
				float oldMaxRange = overwriteMaxRange == -1f ? isSecondaryAttack ? CurrentBattleStats.SecondaryAttackRange : CurrentBattleStats.UnitAttackMaxRange : overwriteMaxRange;
				maxAllowedRange = addDamageRadiusUnit ? oldMaxRange + CurrentBattleStats.DamageRadius : oldMaxRange;

				if (accountForRadius)
				{
					maxAllowedRange += entity.Radius;
				}

				if (isSecondaryAttack == false)
					return distSqr <= (maxAllowedRange * maxAllowedRange) && distSqr >= (minRange * minRange);
				else
					return distSqr <= (maxAllowedRange * maxAllowedRange);
			}
			else if (entity.IsA(EntityType.Tower))
			{
				float towerRange = isSecondaryAttack ? CurrentBattleStats.SecondaryAttackRange : CurrentBattleStats.TowerAttackMaxRange;
				float maxRange = overwriteMaxRange == -1 ? towerRange : overwriteMaxRange;

				maxRange = accountForRadius ? maxRange + entity.Radius : maxRange;
				return Vector3.SqrMagnitude(otherPos - srcPos) <= (maxRange * maxRange);
			}

			// Entities that are neither units nor towers are never in range.
			return false;
		}

		/// <summary>
		/// Plain 3D distance from the cached position. -1 means UnitEngagementRange.
		/// </summary>
		public virtual bool IsEntityWithinEngagementRange(Entity entity, float maxEngageRange = -1f)
		{
			float maxRange = maxEngageRange == -1 ? CurrentBattleStats.UnitEngagementRange : maxEngageRange;
			return Vector3.SqrMagnitude(entity.GetPos() - GetPos()) <= (maxRange * maxRange);
		}

		/// <summary>
		/// Only Charger units can be in charge range, and the distance must fall between
		/// UnitChargeRangeMin and UnitChargeRange.
		/// </summary>
		public virtual bool IsEntityWithinChargeRange(Entity entity)
		{
			if (CurrentKeywordStats.Charger == false)
			{
				return false;
			}
			float distSqr = Vector3.SqrMagnitude(entity.GetPos() - GetPos());
			return distSqr <= (CurrentBattleStats.UnitChargeRange * CurrentBattleStats.UnitChargeRange) && distSqr >= (CurrentBattleStats.UnitChargeRangeMin * CurrentBattleStats.UnitChargeRangeMin);
		}

		#region Speed Modifiers

		/// <summary>
		/// Only the first factor is stored while a buff is active; later calls keep it but still
		/// recalculate, which rerolls the base speed.
		/// </summary>
		public override void SetSpeedBuff(float factor)
		{
			if (!m_hasSpeedBuff)
			{
				m_hasSpeedBuff = true;
				m_speedBuffFactor = factor;
			}

			_recalculateDesiredSpeed();
		}

		public override void SetSpeedSlowdown(float factor)
		{
			if (!m_hasSlowBuff)
			{
				m_hasSlowBuff = true;
				m_slowBuffFactor = factor;
			}

			_recalculateDesiredSpeed();
		}

		/// <summary>
		/// Immobile units are skipped. ResetSpeed rerolls the random base speed, so every buff
		/// change also picks a new base. A commander then refreshes its group's base speed.
		/// </summary>
		protected void _recalculateDesiredSpeed()
		{
			if (CurrentBattleStats.MaxSpeed != 0f)
			{
				ResetSpeed();

				// Recalculate animation speed to match new movement speed
				SetAnimationSpeed(Renderer.GetMovementAnimationOffset(0.0f));

				// Recalculate speed in unit group to match speed of unit currently applied.
				if (UnitGroup != null && m_isCommander)
				{
					UnitGroup.RefreshBaseSpeed();
				}
			}
		}

		public override void RemoveSpeedBuff()
		{
			if (m_hasSpeedBuff)
			{
				m_hasSpeedBuff = false;
				m_speedBuffFactor = 0.0f;
			}
			_recalculateDesiredSpeed();
		}
		public override void RemoveSpeedSlowdown()
		{
			if (m_hasSlowBuff)
			{
				m_hasSlowBuff = false;
				m_slowBuffFactor = 0.0f;
			}
			_recalculateDesiredSpeed();
		}

		/// <summary>
		/// Buff and slow combine additively. A buff of 0.3 and a slow of 0.1 multiply the rolled
		/// speed by 1.2.
		/// </summary>
		public virtual void ResetSpeed()
		{
			m_desiredSpeed = UnityEngine.Random.Range(CurrentBattleStats.MinSpeed, CurrentBattleStats.MaxSpeed);
			m_desiredSpeed *= Map.Instance.Config.UnitSpeedModifier;

			if (m_hasSpeedBuff || m_hasSlowBuff)
			{
				// Could optimize math here, but prefer descriptiveness.
				m_desiredSpeed *= (1.0f + (m_speedBuffFactor - m_slowBuffFactor));
			}
		
			Pathfinder.SetSpeed(m_desiredSpeed);
		}

		/// <summary>
		/// Each of these setters replaces the previous factor instead of stacking.
		/// </summary>
		public override void SetAttackSpeedFactor(float factor)
		{
			m_attackSpeedFactor = factor;
		}

		public override void RemoveAttackSpeedFactor()
		{
			m_attackSpeedFactor = 0f;
		}

		public override void SetAttackSlowFactor(float factor)
		{
			m_attackSlowFactor = factor;
		}

		public override void RemoveAttackSlowFactor()
		{
			m_attackSlowFactor = 0f;
		}

		/// <summary>
		/// Example: speed factor 0.5 and slow 0.25 give 1.25, so a 2-second interval becomes 1.6
		/// seconds.
		/// </summary>
		private float _getAttackSpeedModifier()
		{
			return 1f + (m_attackSpeedFactor - m_attackSlowFactor);
		}

		// Catch all functions for Time Between Attacks and Time To First Attacks since we currently share animation times
		public float GetTimeBetweenAttacks()
		{
			float modifier = _getAttackSpeedModifier();
			return CurrentBattleStats.TimeBetweenAttacksRandom / modifier;
		}

		public float GetTimeToFirstAttack()
		{
			float modifier = _getAttackSpeedModifier();
			return CurrentBattleStats.TimeToFirstAttacksRandom / modifier;
		}

		public float GetTimeBetweenSecondaryAttacks()
		{
			float modifier = _getAttackSpeedModifier();
			return CurrentBattleStats.SecondaryAttackTime / modifier;
		}

		public float GetTimeToSecondaryAttack()
		{
			float modifier = _getAttackSpeedModifier();
			return CurrentBattleStats.SecondaryAttackStartup / modifier;
		}

		#endregion
		#region UnitGroup Functions

		/// <summary>
		/// Commanders are also in a group, so this is true for them too.
		/// </summary>
		public bool IsInGroup()
		{
			return (UnitGroup != null);
		}

		[PureAttribute]
		public bool IsCommander()
		{
			return m_isCommander;
		}

		public void SetAsCommander()
		{
			m_isCommander = true;
		}

		/// <summary>
		/// Joining marks the unit active in the group. Commander status is set separately through
		/// SetAsCommander.
		/// </summary>
		public void PlaceInGroup(UnitGroup group)
		{
			UnitGroup = group;
			ActiveInGroup = true;
		}

		/// <summary>
		/// Requires UnitGroup to be set.
		/// </summary>
		public void UpdateFormationGroup(float delta)
		{
			UnitGroup.UpdateUnitFormation(delta);
		}

		public void SetGroupEngagedEntity(Entity entity)
		{
			if (UnitGroup != null)
			{
				UnitGroup.SetGroupEngagedEntity(entity);
			}
		}

		/// <summary>
		/// A commander deactivates the group and restores its agent type; a member re-enables its
		/// own pathfinding. Neither clears UnitGroup, so IsInGroup stays true.
		/// </summary>
		public void LeaveGroup()
		{
			if (IsCommander())
			{
				UnitGroup.SetActive(false);
				ResetFormationType();
			}
			else if (IsInGroup())
			{
				PathEnable();
				ActiveInGroup = false;
			}
		}

		// Note: This is TargetEntityGoal, while it is a UnitGoal, we don't want to include PatrolGoals, etc.
		public void EngageEntity(BaseUnitGoal unitGoal, Entity entity)
		{
			// An ungrouped unit paths straight at the target, and the pathfinder also serves as
			// its speed source.
			if (!IsInGroup() && entity)
			{
				// Enabled here so that we can use our pathfinding stuff just in case we can determine speed from it.
				PathEnable();
				
				// Still need to update our destination, as we're using pathfinding to help us determine the speed:
				PathMoveTo(entity.GetPos());
			}

			// If we are the new group leader.
			if (IsCommander())
			{
				PathEnable();
				UnitGroup.SetActive(true);
				unitGoal.SetFormationType(entity.GetPos());
				SetGroupEngagedEntity(entity);
			}
			else if (IsInGroup())
			{
				ActiveInGroup = true;
				PathDisable();
			}
		}

		#endregion
		#region Pathfinder Functions

		/// <summary>
		/// The Path* methods below forward to the pathfinder chosen in _setPathfinderForUnit.
		/// </summary>
		public int PathAgentType()
		{
			return Pathfinder.GetAgentType();
		}

		public bool PathHasPath()
		{
			return Pathfinder.HasPath();
		}

		public bool PathPending()
		{
			return Pathfinder.PathPending();
		}

		public Vector3 PathGetNextPosition()
		{
			return Pathfinder.GetNextPosition();
		}

		public bool PathMoveTo(Vector3 pos)
		{
			return Pathfinder.MoveTo(pos.x, pos.y, pos.z);
		}

		public bool PathMoveTo(float x, float y, float z)
		{
			return Pathfinder.MoveTo(x, y, z);
		}

		public float PathGetSpeed()
		{
			return Pathfinder.GetSpeed();
		}

		public void PathSetSpeed(float speed)
		{
			Pathfinder.SetSpeed(speed);
		}

		public NavMeshPath PathDirtyCalculatePath(Vector3 startPos, Vector3 endPos)
		{
			return Pathfinder.DirtyCalculatePath(startPos, endPos);
		}

		public void PathSetAgentType(int agentType)
		{
			Pathfinder.SetAgentType(agentType);
		}

		public void PathOverridePath(NavMeshPath path)
		{
			Pathfinder.OverridePath(path);
		}

		public Vector3[] PathGetPath()
		{
			return Pathfinder.GetPath();
		}

		[PureAttribute]
		public bool PathIsEnabled()
		{
			return Pathfinder.IsEnabled();
		}

		public void PathDisable()
		{
			Pathfinder.Disable();
		}

		public void PathEnable()
		{
			Pathfinder.Enable();
		}

		[Button]
		public void PathStop()
		{
			Pathfinder.Stop();
		}

		[Button]
		public void PathResume()
		{
			Pathfinder.Resume();
		}

		[Button]
		public void PathSetAvoidancePriority(int priority)
		{ 
			Pathfinder.SetAvoidancePriority(priority);
		}

		public int PathGetAvoidancePriority()
		{
			return Pathfinder.GetAvoidancePriority();
		}

		public bool IsStopped()
		{
			return Pathfinder.IsStopped();
		}

		#endregion

		public GoalSelector GetGoalSelector()
		{
			return m_goalSelector;
		}

		/// <summary>
		/// Level 0 is ignored. Health is reset directly to the new initial value, bypassing the
		/// setter, and the SetLevel RPC lets clients reroll speed and update the renderer. The
		/// keyword stats are replaced by an Instantiate copy, then attack modifiers are reloaded
		/// from it, dropping any added at runtime.
		/// </summary>
		public void SetLevel(int level)
		{
			if (level == 0)
			{
				return;
			}
			m_level = level;
			m_health = CurrentBattleStats.InitialHealth();

			_getRPCWriter((byte)UnitRPC.SetLevel).WriteVarInt(level);
			_sendRPC((byte)UnitRPC.SetLevel);

			CurrentKeywordStats = Instantiate(UnitLevelingManager.Instance.GetKeywordStats(GetSpecificEntityType(), OwnerGod));

			_assignAttackModifiers();
		}

		public int GetLevel()
		{
			return m_level;
		}

		#region Audio Functions

		public void SetAnimationSpeed(float speed = 1.0f, bool freeze = false)
		{
			// Pending values are stored first so the next _onNetSerialize carries them even when
			// no RPC is sent. The master applies them to its renderer right away.
			m_pendingAnimFreeze = freeze;
			m_pendingAnimSpeed = speed;
			if (PhotonNetwork.isMasterClient)
			{
				Renderer.SetAnimationSpeed(speed, freeze);
			}

			// Redundant calls are no-ops in this method.
			if (m_initialAnimSpeedSet)
			{
				if (Mathf.Abs(speed - m_pendingAnimSpeed) < 0.05f || m_pendingAnimFreeze != freeze)
				{
					return;
				}
			}

			// The first call marks the initial speed as set and broadcasts it by RPC.
			m_pendingAnimFreeze = freeze;
			m_pendingAnimSpeed = speed;
			m_initialAnimSpeedSet = true;

			GameNetWriter writer = _getRPCWriter((byte)UnitRPC.SetAnimationSpeed);
			writer.WriteAnimSpeed(speed);
			writer.WriteBool(freeze);
			_sendRPC((byte)UnitRPC.SetAnimationSpeed);
		}

		public void PlayAudioHook(UnitAudioPlayer.Hook hook)
		{
			// Only the master sends the hook id; playback happens in _rpcPlayHook when the RPC is
			// handled.
			if (PhotonNetwork.isMasterClient)
			{
				_getRPCWriter((byte)UnitRPC.PlayHook).WriteByte((byte)hook);
				_sendRPC((byte)UnitRPC.PlayHook);
			}
		}

		#endregion

		public void HideVisuals()
		{
			if (PhotonNetwork.isMasterClient)
			{
				_sendRPC((byte)UnitRPC.HideVisuals);
			}
		}

		/// <summary>
		/// Without a collider, a 0.1-unit box around the cached position stands in.
		/// </summary>
		public override Bounds GetBounds()
		{
			if (m_collider != null)
			{
				return m_collider.bounds;
			}
			return new Bounds(GetPos(), new Vector3(0.1f, 0.1f, 0.1f));
		}

		public override void TakeDamageOverTime(God attackingGod, Vector3 pos, float damage, EntityType entityType)
		{
			// NoDamage zeroes damage but keeps the flash and death checks.
			if (UserInfo.Current.NoDamage)
			{
				damage = 0;
			}

			// The flash happens before the invulnerability and death checks, so units that ignore
			// the hit still flash. No armor reduction applies to damage over time.
			Renderer.Flash(Color.red, 0.2f);
			if (!OwnerIsFighting || Modifiers.Invulnerable || Health <= 0f)
			{
				return;
			}

			// Reported damage is capped by remaining health: health 3 and damage 5 report 3.
			float actualDamageTaken = Mathf.Min(Health, damage);

			Health = Health - damage;

			if (Health > 0.0f)
			{
				if (damage > 4)
				{
					_triggerLargeBloodSplatter(pos, damage);
				}
				else
				{
					_triggerSmallBloodSplatter(pos, damage);
				}
			}

			if (Health <= 0.0f)
			{
				// The Death RPC here always sends gibbing false, followed by the timer and damage,
				// to match _rpcDeath's reads.
				GameNetWriter writer = _getRPCWriter((byte)UnitRPC.Death);
				writer.WriteBool(false);
				writer.WriteTimer(m_timeToDie);
				writer.WriteDamage(damage);
				_sendRPC((byte)UnitRPC.Death);

				if (m_callbackFunctions[(int)EntityCallbackType.DEATH] != null)
				{
					// Base 1 for now
					_invokeCallback(EntityCallbackType.DEATH, entityType, 1.0f * CurrentBattleStats.ExpKillModifier);
				}

				if (m_frozen)
				{
					Freeze(false);
				}

				// The server disables the collider and starts the death controller itself;
				// _rpcDeath does the same only on clients.
				m_collider.enabled = false;

				if (m_deathController)
				{
					m_deathController.TimeToDeath = m_timeToDie;
					m_deathController.enabled = true;
				}
			}

			if (m_callbackFunctions[(int)EntityCallbackType.RECEIVED_DOT_DAMAGE] != null)
			{
				_invokeCallback(EntityCallbackType.RECEIVED_DOT_DAMAGE, entityType, actualDamageTaken * CurrentBattleStats.ExpDamageModifier);
			}
		}

		public override void Heal(God fromGod, float healthBack, EntityType byType)
		{
			// Only the master changes health; other clients just show the heal number. Numbers and
			// the healing callback appear only when below max and show the full healthBack even
			// when the setter clamps it.
			if (!IsDead())
			{
				if (PhotonNetwork.isMasterClient)
				{
					if (Health < CurrentBattleStats.MaxHealth)
					{
						if (m_callbackFunctions[(int)EntityCallbackType.RECEIVED_HEALING] != null)
						{
							_invokeCallback(EntityCallbackType.RECEIVED_HEALING, byType, healthBack);
						}
						_createDamageNumber(DamageNumberPrefab, GetPos(), healthBack, DamageNumberOffset);
					}

					Health += healthBack;
					if (Health > CurrentBattleStats.MaxHealth)
					{
						Health = CurrentBattleStats.MaxHealth;
					}
				}
				else
				{
					if (Health < CurrentBattleStats.MaxHealth)
					{
						_createDamageNumber(DamageNumberPrefab, GetPos(), healthBack, DamageNumberOffset);
					}
				}
			}
		}

		public override void TakeDamage(	God attackingGod,
											Vector3 pos,
											float damage,
											bool isExplosive,
											float explosionRange = 0,
											float explosionForce = 0,
											EntityType specificEntityType = EntityType.Invalid,
											bool ignoreInvulnerability = false,
											UnitKeywordStats attackerKeywordStats = null,
											bool ignoreArmor = false)
		{
			// Armor comes before the zero clamp. Damage 10 with DamageReduction 3 gives 7; damage
			// 2 gives 0. A zero-damage hit still passes the checks below and plays audio.
			if (UserInfo.Current.NoDamage)
			{
				damage = 0;
			}

			// Check for keyword on stats
			if (!ignoreArmor)
			{
				damage -= CurrentKeywordStats.DamageReduction;
			}
			if (damage <= 0)
			{
				damage = 0;
			}

			// ignoreInvulnerability lets the hit through invulnerability, but never through an
			// owner that is not fighting or a unit that is already dead.
			if (!OwnerIsFighting || ((Modifiers.Invulnerable && ignoreInvulnerability == false) || Health <= 0f))
			{
				return;
			}

			Renderer.Flash(Color.red, 0.2f);

			float actualDamageTaken = Mathf.Min(Health, damage);

			Health = Health - damage;

			if (Health > 0.0f)
			{
				if (damage > 4)
				{
					_triggerLargeBloodSplatter(pos, damage);
				}
				else
				{
					_triggerSmallBloodSplatter(pos, damage);
				}
			}

			if (Health <= 0.0f)
			{
				GameNetWriter writer = _getRPCWriter((byte)UnitRPC.Death);

				// Check to see if a) I'm heavy and b) the attacker doesn't ignore heavies. If both these are true, then we ignore gibberise.
				bool shouldGib = CurrentKeywordStats.Heavy && (!attackerKeywordStats || !attackerKeywordStats.AttackIgnoresHeavy);
				bool isGibRetchingExplosionEnabled = isExplosive && !shouldGib;
				bool isGibbingEnabled = isGibRetchingExplosionEnabled || (GibExplosionData != null);

				// Write order is gib flag, timer, damage, then, only when gibbing, position, range
				// and force. _rpcDeath reads in the same order.
				writer.WriteBool(isGibbingEnabled);
				writer.WriteTimer(m_timeToDie);
				writer.WriteDamage(damage);
				if (isGibbingEnabled)
				{
					if (GibExplosionData != null)
					{
						// The gib asset sets floors: range and force are the larger of the asset's
						// values and the incoming ones.
						explosionRange = Mathf.Max(GibExplosionData.ExplosionRadius, explosionRange);
						explosionForce = Mathf.Max(GibExplosionData.ExplosionForce, explosionForce);
					}

					writer.WriteTargetPosition3d(pos);
					writer.WriteArbitraryFloat(explosionRange);
					writer.WriteArbitraryFloat(explosionForce);
				}
				else
				{
					m_collider.enabled = false;

					if (m_deathController)
					{
						m_deathController.TimeToDeath = m_timeToDie;
						m_deathController.enabled = true;
					}
				}

				_sendRPC((byte)UnitRPC.Death);

				if (m_callbackFunctions[(int)EntityCallbackType.DEATH] != null)
				{
					// Base 1 for now.
					_invokeCallback(EntityCallbackType.DEATH, specificEntityType, 1.0f * CurrentBattleStats.ExpKillModifier);
				}

				// A frozen unit is unfrozen on death, and the stasis-kill achievement fires when
				// the owner is not the local player.
				if (m_frozen)
				{
					Freeze(false);
					if (!OwnerGod.IsLocalPlayer())
					{
						Achievement.AchievementManager.Instance.FireStasisKill();
					}
				}

				m_statusEffectManager.RemoveAllStatusEffects();
			}

			// Damage audio only for survivors, since the death RPC plays its own hook.
			if (Health > 0.0f)
			{
				if (damage >= LargeAudioDamageThreshold && AudioPlayer.HasHook(UnitAudioPlayer.Hook.ReceivedDamageLarge))
				{
					PlayAudioHook(UnitAudioPlayer.Hook.ReceivedDamageLarge);
				}
				else
				{
					PlayAudioHook(UnitAudioPlayer.Hook.ReceivedDamageSmall);
				}
			}

			Audio.CombatImpactAudioManager.Instance.PlayAudioEvent(specificEntityType, this);

			if (m_callbackFunctions[(int)EntityCallbackType.RECEIVED_DAMAGE] != null)
			{
				_invokeCallback(EntityCallbackType.RECEIVED_DAMAGE, specificEntityType, actualDamageTaken * CurrentBattleStats.ExpDamageModifier);
			}

			// Explosive kills of non-Heavy units store the pre-launch position before Launch, so
			// hit visuals can use m_oldPos.
			if (isExplosive)
			{
				// Back away here. Since we're sending the damage still via refactoring, this will not get set in _rpcTriggerBloodSplatter on launched clients since
				// the state data hasn't been applied yet. Have to end up setting the local variable here.
				if (IsDead() && !CurrentKeywordStats.Heavy)
				{
					m_oldPos = GetPos();
					Launch(pos, explosionRange, explosionForce);
				}
			}
		}

		public void SetEnrageHealth(float percentLessThanMax)
		{
			// Example: MaxHealth 200 and 0.25 set health to 150.
			Health = CurrentBattleStats.MaxHealth * (1 - percentLessThanMax);
		}

		public override void Die()
		{
			// Only zeroes health: it sends no RPC, runs no callbacks and starts no death
			// controller.
			Health = 0.0f;
		}

		public bool IsDead()
		{
			// A threshold of 0.0001 treats tiny leftover health, such as from regeneration
			// rounding, as dead. IsDestroyed uses the same threshold.
			return m_health <= 0.0001f;
		}

		public override bool IsDestroyed()
		{
			return m_health <= .0001f;
		}

		#region Leap Logic

		public virtual void StartLeap(Vector3 velocity)
		{
			// The server sends only the velocity; clients switch to physics in _rpcStartLeap.
			_getRPCWriter((byte)UnitRPC.StartLeap).WriteVelocity3d(velocity);
			_sendRPC((byte)UnitRPC.StartLeap);
		}

		public virtual void EndLeap()
		{
			_sendRPC((byte)UnitRPC.EndLeap);
		}

		public void Launch(Vector3 pos, float range, float launchForce)
		{
			// Runs at most once per unit. It stops pathfinding and hides the health bar, and the
			// set flag redirects hit visuals to m_oldPos.
			if (m_isLaunched)
			{
				return;
			}

			m_isLaunched = true;
			PathDisable();

			Renderer.HideHealthBar();
		}

		#endregion

		public override void OnEntityDestroyed(Entity destroyedEntity)
		{
			base.OnEntityDestroyed(destroyedEntity);

			// Drops the attack target and lets the goal selector react to the destroyed entity.
			if (m_thingBeingAttacked == destroyedEntity)
			{
				m_thingBeingAttacked = null;
			}
			m_goalSelector.OnEntityDestroyed(destroyedEntity);
		}

		public override DamageableMaterial GetDamageableMaterial()
		{
			return DamageableMaterial.Flesh;
		}

		public override void DestroyEntity()
		{
			// Exceptions are logged rather than thrown, so the caller's Update keeps going.
			try
			{
				base.DestroyEntity();
				Renderer.HideHealthBar();
				Destroy(gameObject);
			}
			catch (Exception except)
			{
				Debug.LogException(except);
			}
		}

		#region Attack Modifiers
		public void AddAttackModifier(AttackModifier modifier)
		{
			// Flags accumulate by OR. Adding Single also clears Invalid, and adding AreaOfEffect
			// clears Single.
			m_attackModifiers = m_attackModifiers | modifier;

			// Cancel out Invalid if it is set anyway?
			if (modifier == AttackModifier.Single)
			{
				m_attackModifiers = m_attackModifiers & ~AttackModifier.Invalid;
			}
			else if (modifier == AttackModifier.AreaOfEffect)
			{
				m_attackModifiers = m_attackModifiers & ~AttackModifier.Single;
			}
		}

		public void ApplyAttackModifiers(Entity entityBeingAttacked)
		{
			if (entityBeingAttacked == null || entityBeingAttacked.IsDestroyed())
			{
				return;
			}

			// Lifesteal heals a flat keyword amount per call, and Heal changes health only on the
			// master.
			if (HasAttackModifier(AttackModifier.Lifesteal))
			{
				float lifestealAmount =  CurrentKeywordStats.LifestealAmount;
				Heal(OwnerGod, lifestealAmount, GetEntityType());

				if (m_callbackFunctions[(int)EntityCallbackType.LIFESTEAL] != null)
				{
					_invokeCallback(EntityCallbackType.LIFESTEAL, GetSpecificEntityType(), lifestealAmount);
				}
			}
		}

		public bool HasAttackModifier(AttackModifier attackModifier)
		{
			// True if any bit overlaps, so a combined mask passes when any of its flags is set.
			return (m_attackModifiers & attackModifier) != 0;
		}

		#endregion

		#region Stuck Detection

		public bool IsStuck()
		{
			// Immobile units have no helper and frozen units are never reported stuck.
			return m_isStuckHelper != null && !m_frozen && m_isStuckHelper.IsStuck();
		}

		public bool IsNotMoving()
		{
			return m_isStoppedHelper != null && !m_frozen && m_isStoppedHelper.IsStuck();
		}

		#endregion

		#region Group Spawn Functions

		public void OnGroupSpawnFinished()
		{
			// Looks up the collider if Awake has not, then re-enables it and ends the group-spawn
			// state.
			if (!m_collider)
			{
				m_collider = GetComponent<CapsuleCollider>();
			}

			if (m_collider)
			{
				m_collider.enabled = true;
			}

			m_isGroupSpawning = false;
		}

		#endregion

		/// <summary>
		/// Shared by all units. _getBestUnitWithinRange sets both right before its search calls
		/// _targetableFilter, so they describe only the search in progress.
		/// </summary>
		private static Func<Entity, bool> s_outerFilter;

		private static Unit s_filterTarget;

		/// <summary>
		/// Applies the caller's filter and then Targetable. Melee attackers also skip Flying
		/// targets.
		/// </summary>
		private static bool _targetableFilter(Entity entity)
		{
			bool isValid = true;

			if (s_outerFilter != null)
			{
				isValid = s_outerFilter(entity);
			}

			if (s_filterTarget.HasAttackModifier(AttackModifier.Melee))
			{
				return isValid && entity.Targetable && !entity.CurrentKeywordStats.Flying;
			}
			else
			{
				return isValid && entity.Targetable;
			}
		}

		// Check commander's for each unit. This got refactored since it allows for the use of a cached Unit that may
		// or may not be valid.
		protected virtual Unit _getBestUnitWithinRange(	float range,
														float minRange,
														Entity cachedValue,
														bool requiresLineOfSight,
														bool usePathDistance,
														Func<Entity, bool> filter = null,
														bool useOpponentGod = true,
														bool accountForRadius = false)
		{
			// A cached target survives only while not destroyed. Candidates come from the opponent
			// by default, or the own god when useOpponentGod is false, and path distance is
			// skipped with agent type -1. The first numEntitiesWithinRange results are sorted with
			// EntityRangeComparer and index 0 is taken. A new unit replaces the cache, no result
			// clears it, and finding the cached unit again keeps it.
			Unit bestUnit = cachedValue == null || cachedValue.IsDestroyed() ? null : (Unit)cachedValue;

			s_filterTarget = this;
			s_outerFilter = filter;

			int agentType = usePathDistance ? Pathfinder.GetAgentType() : -1;
			God godToFindEntityFrom = useOpponentGod ? OwnerGod.GetOpponent() : OwnerGod;

			Vector3 dronePos = GetPos();

			if (requiresLineOfSight == true)
			{
				dronePos.y += GetVerticalFiringOffset();
			}

			float projRadius = GetProjectileRadius();
			EntityManager.WithinRangeParams rangeParams = new EntityManager.WithinRangeParams(requiresLineOfSight,
																							minRange,
																							agentType,
																							_targetableFilter,
																							sphereCast: projRadius != NO_PROJECTILE_RAD,
																							sphereRadius: projRadius,
																							accountForRadius: accountForRadius);
			if (this is ProjectileUnit projUnit)
			{
				rangeParams.ProjectileToFire = projUnit.ProjectilePrefab.GetComponent<Projectile>();
			}

			int numEntitiesWithinRange;
			Entity[] returnValue = EntMan.GetEntitiesWithinRange(out numEntitiesWithinRange, godToFindEntityFrom, dronePos, range, EntityType.Unit, rangeParams);

			Array.Sort(returnValue, 0, numEntitiesWithinRange, m_comparer);

			Unit newBestUnit = (Unit)returnValue[0];

			// If the units are a different unit, now return the new unit
			if (newBestUnit != null && cachedValue != newBestUnit)
			{
				bestUnit = newBestUnit;
			}
			else if (newBestUnit == null && bestUnit != null)
			{
				bestUnit = null;
			}

			return bestUnit;
		}

		public bool IsOnLoadBalancerStep()
		{
			// The delay is reset at the end of Update, so a read outside the Update window could
			// see a stale or mismatched step.
			if (!m_allowedToCallLoadBalancer)
			{
				// Should only call this in Update. Have to ensure this cannot be changed in a multi-player environment, or it's dangerous to call in Update(), etc..
				throw new Exception("IsOnLoadBalancerStep is being called from a dangerous location and can't be guaranteed to be correct. Check yo self!");
			}

			return m_loadBalancerDelay <= 0f;
		}

		#region Update Functions

		private void _assignLoadBalancingStep()
		{
			// The first step lands at a random point within the first sixth of a second.
			m_loadBalancerDelay = UnityEngine.Random.Range(0f, 1f / 6f);
		}

		private void _assignAttackModifiers()
		{
			m_attackModifiers = CurrentKeywordStats.AttackModifier;
		}

		protected void _launchGibs(float force, float range, Vector3 sourcePos)
		{
			// Hides the unit, then activates each non-null gib and applies a velocity-change
			// explosion, using the rigidbody cached at the same index.
			Renderer.HideUnit();

			if ((GibList != null && GibList.Length != 0))
			{
				for (int i = 0, max = GibList.Length; i < max; i++)
				{
					if (GibList[i] != null)
					{
						GibList[i].SetActive(true);
						m_gibRigids[i].AddExplosionForce(force, sourcePos, range, UpwardsGibForce, ForceMode.VelocityChange);
					}
				}
			}
		}

		/// <summary>
		/// Order: goal update, then special-zone check, then stuck sampling.
		/// </summary>
		private void _updateServer()
		{
			m_goalSelector.Update(Time.deltaTime);

			_updateSpecialZoneFromNavMesh();
			_updateIsStuck();
		}

		public void FixedUpdate()
		{
			// Physics-rate goal work runs only where Update simulates.
			if (PhotonNetwork.isMasterClient || UnitViewerState.InUnitViewer)
			{
				m_goalSelector.FixedUpdate(Time.fixedDeltaTime);
			}
		}

		private void _updateIsStuck()
		{
			if (m_isStuckHelper != null)
			{
				// The stuck helper samples only while the unit is actively following a path;
				// otherwise it resets so pauses do not count as stuck.
				if (!Pathfinder.IsEnabled() || !Pathfinder.HasPath() || Pathfinder.IsStopped() )
				{
					m_isStuckHelper.Reset();
				}
				else
				{
					m_isStuckHelper.Update(GetPos(), Time.deltaTime);
				}
			}
			if (m_isStoppedHelper != null)
			{
				m_isStoppedHelper.Update(GetPos(), Time.deltaTime);
			}
		}

		private void _updateLoadBalancer()
		{
			// Get our delta time, clamped to the lowest allowed delta time.
			float delta = Time.deltaTime;
			// A delta of 0.2 seconds counts as only 1/15, so one long frame cannot skip several
			// steps at once.
			delta = Mathf.Clamp(delta, 0, LOWEST_DELTA_TIME);
			m_loadBalancerDelay -= delta;
		}

		private void _updateSpecialZoneFromNavMesh()
		{
			// Runs only on load-balancer steps, and is skipped while invulnerable or when the map
			// defines no zone effect.
			if (!IsOnLoadBalancerStep() || Modifiers.Invulnerable)
			{
				return;
			}

			if (Map.Instance.Config.SpecialZoneStatusEffect == null)
			{
				return;
			}

			// While a group is active, only the commander checks. On entry it adds the effect
			// once; on exit it removes it.
			if (UnitGroup == null || !UnitGroup.IsActive() || IsCommander())
			{
				NavMeshHit hit;
				// Samples within 0.1 units of the cached position, limited to the mask computed in
				// Awake.
				if (NavMesh.SamplePosition(GetPos(), out hit, 0.1f, s_specialAreaMask))
				{
					if (!m_onSpecialZone)
					{
						// In a special zone
						m_onSpecialZone = true;
						AddStatusEffect(Map.Instance.Config.SpecialZoneStatusEffect, EntityType.Invalid);
					}
				}
				else if (m_onSpecialZone)
				{
					m_onSpecialZone = false;
					RemoveStatusEffect(Map.Instance.Config.SpecialZoneStatusEffect);
				}
			}
		}

		private void _triggerSmallBloodSplatter(Vector3 fromPos, float damage)
		{
			// Only the master sends. The flag after the position tells receivers to use the large
			// effect.
			if (PhotonNetwork.isMasterClient)
			{
				GameNetWriter writer = _getRPCWriter((byte)UnitRPC.TriggerBloodSplatter);
				writer.WriteEffectPosition3d(fromPos);
				writer.WriteBool(false);
				writer.WriteDamage(damage);
				_sendRPC((byte)UnitRPC.TriggerBloodSplatter);
			}
		}

		private void _triggerLargeBloodSplatter(Vector3 fromPos, float damage)
		{
			if (PhotonNetwork.isMasterClient)
			{
				GameNetWriter writer = _getRPCWriter((byte)UnitRPC.TriggerBloodSplatter);
				writer.WriteEffectPosition3d(fromPos);
				writer.WriteBool(true);
				writer.WriteDamage(damage);
				_sendRPC((byte)UnitRPC.TriggerBloodSplatter);
			}
		}

		public void ClearYClipMaterial()
		{
			if (PhotonNetwork.isMasterClient)
			{
				_sendRPC((byte)UnitRPC.ClearYClip);
			}
		}

		#endregion

		private void _setPathfinderForUnit()
		{
			// Priority: DemonLord first, then Flying, then NoPathfinder, then the default
			// pathfinder. The choice reads KeywordStats, not CurrentKeywordStats.
			if (IsType(EntityType.DemonLord))
			{
				Pathfinder = GetComponent<DemonLordPathfinder>();
			}
			else if (KeywordStats.Flying)
			{
				Pathfinder = GetComponent<FlyingPathfinder>();
			}
			else if (KeywordStats.NoPathfinder)
			{
				Pathfinder = GetComponent<ImmoblePathFinder>();
			}
			else
			{
				Pathfinder = GetComponent<UnityPathfinder>();
			}
		}

		protected virtual void _onSpawned()
		{
			if (Renderer != null)
			{
				// Colours the renderer for the owner before the entity manager learns about the
				// unit.
				Renderer.ConfigureForGod(OwnerGod);
			}

			EntMan.AddEntity(this);
		}

		protected override bool _onRPCEvent(byte eventId, GameNetReader data)
		{
			// Each case must read fields in the same order the sender wrote them. Unknown ids
			// return false.
			switch ((UnitRPC)eventId)
			{
				case UnitRPC.HideVisuals:
					_rpcHideVisuals();
					break;
				case UnitRPC.PlayHook:
					_rpcPlayHook((UnitAudioPlayer.Hook)data.ReadByte());
					break;
				case UnitRPC.TriggerBloodSplatter:
					Vector3 hitPos = data.ReadEffectPosition3d();
					bool isLarge = data.ReadBool();
					float dmgAmt = data.ReadDamage();
					_rpcTriggerHitVisuals(hitPos, isLarge, dmgAmt);
					break;
				case UnitRPC.StartLeap:
					Vector3 velocity = data.ReadVelocity3d();
					_rpcStartLeap(velocity);
					break;
				case UnitRPC.EndLeap:
					_rpcEndLeap();
					break;
				case UnitRPC.SetAnimation:
					int animNameHashCode = data.ReadHash32();
					float animSpeed = data.ReadAnimSpeed();
					bool shouldForce = data.ReadBool();
					Renderer.InternalSetAnim(animNameHashCode, animSpeed, shouldForce, 0.0f);
					break;
				case UnitRPC.SetAnimationSpeed:
					animSpeed = data.ReadAnimSpeed();
					bool freeze = data.ReadBool();

					_rpcSetAnimationSpeed(animSpeed, freeze);
					break;
				case UnitRPC.SetLevel:
					_rpcSetLevel(data.ReadVarInt());
					break;
				case UnitRPC.Death:
					_rpcDeath(data);
					break;
				case UnitRPC.ClearYClip:
					_rpcClearYClip();
					break;
				default:
					return false;
			}

			return true;
		}

		private void _rpcHideVisuals()
		{
			Renderer.HideVisuals();
		}

		private void _rpcPlayHook(UnitAudioPlayer.Hook hook)
		{
			AudioPlayer.Play(hook, m_audioSource, gameObject);
		}

		private void _rpcTriggerHitVisuals(Vector3 fromPos, bool isLarge, float damage)
		{
			// Launched units show effects and numbers at the pre-launch position instead of the
			// current one.
			if (isLarge)
			{
				Renderer.TriggerLargeBloodSplatter(fromPos, m_isLaunched, m_oldPos);
			}
			else
			{
				Renderer.TriggerSmallBloodSplatter(fromPos, m_isLaunched, m_oldPos);
			}

			if (!m_isLaunched)
			{
				_createDamageNumber(DamageNumberPrefab, GetPos(), damage, DamageNumberOffset, false);
			}
			else
			{
				_createDamageNumber(DamageNumberPrefab, m_oldPos, damage, DamageNumberOffset, false);
			}
		}

		private void _rpcStartLeap(Vector3 leapVelocity)
		{
			// Only clients switch to non-kinematic continuous physics and stop taking network
			// positions until EndLeap. Layer 30 is assigned as is.
			if (!PhotonNetwork.isMasterClient)
			{
				m_rigidBody.isKinematic = false;
				m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;

				PathDisable();

				gameObject.layer = 30;

				// Disable playing position updates from network. It will get set back to true on EndLeap.
				m_updatePositionFromNetwork = false;

				m_rigidBody.velocity = leapVelocity;
			}
		}

		private void _rpcEndLeap()
		{
			if (!PhotonNetwork.isMasterClient)
			{
				// Restores the owner's entity layer by seat and kinematic movement, then resumes
				// network positions.
				gameObject.layer = GameManager.Instance.PlayerDataList.GetEntityLayerByIndex(OwnerGod.SeatNumber);
				m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
				m_rigidBody.isKinematic = true;
				PathEnable();

				// Allow updating from network again after leapt.
				m_updatePositionFromNetwork = true;
			}
		}
		
		private void _rpcSetAnimationSpeed(float animSpeed, bool freeze)
		{
			Renderer.SetAnimationSpeed(animSpeed, freeze);
		}

		/// <summary>
		/// Rerolls speed without buff factors and updates the renderer. Health and keyword stats
		/// are left as received through sync.
		/// </summary>
		protected virtual void _rpcSetLevel(int level)
		{
			m_level = level;

			m_desiredSpeed = UnityEngine.Random.Range(CurrentBattleStats.MinSpeed, CurrentBattleStats.MaxSpeed);
			m_desiredSpeed *= Map.Instance.Config.UnitSpeedModifier;

			PathSetSpeed(m_desiredSpeed);

			Renderer.SetLevel(level);
		}

		private void _rpcDeath(GameNetReader data)
		{
			// Clients disable the collider themselves, because the server did so in TakeDamage.
			if (!PhotonNetwork.isMasterClient)
			{
				m_collider.enabled = false;

				if (m_frozen && !Player.LocalPlayer.IsSpectating)
				{
					if (!OwnerGod.IsLocalPlayer())
					{
						Achievement.AchievementManager.Instance.FireStasisKill();
					}
				}
			}

			if (OwnerGod != null && OwnerGod.IsLocalPlayer())
			{
				OwnerGod.ReduceUnitpopAlive(NetId, SpreadsheetName + PopCapTag, 1);
			}

			// Reads must follow the writer order in TakeDamage and TakeDamageOverTime.
			bool isGibbed = data.ReadBool();
			float timeToDie = data.ReadTimer();
			float damage = data.ReadDamage();

			// Play the large audio event since we're dead anyway.
			UnitAudioPlayer.Hook hook = UnitAudioPlayer.Hook.ReceivedDamageSmall;
			if (AudioPlayer.HasHook(UnitAudioPlayer.Hook.ReceivedDamageLarge))
			{
				hook = UnitAudioPlayer.Hook.ReceivedDamageLarge;
			}
			_rpcPlayHook(hook);

			// Death always shows the large hit effect at the cached position, then hides the
			// visuals.
			_rpcTriggerHitVisuals(m_pos, true, damage);

			_rpcHideVisuals();

			if (isGibbed)
			{
				Vector3 targetPosition = data.ReadTargetPosition3d();
				float explosionRange = data.ReadArbitraryFloat();
				float explosionForce = data.ReadArbitraryFloat();

				// The gib range is doubled here. Example: a sent range of 3 launches gibs with
				// range 6.
				_launchGibs(explosionForce, explosionRange * 2f, targetPosition);
			}
			else
			{
				// On clients the death controller takes over, since the server started its own in
				// TakeDamage.
				if (!PhotonNetwork.isMasterClient && m_deathController)
				{
					m_deathController.TimeToDeath = timeToDie;
					m_deathController.enabled = true;
				}
			}

			m_statusEffectManager.RemoveAllStatusEffects();
		}

		private void _rpcClearYClip()
		{
			Renderer.ClearYClipMaterial();
		}

		/// <summary>
		/// Name, health and cached position, for logging.
		/// </summary>
		public override string ToString()
		{
			return name + " h:" + Health + " p:" + GetPos();
		}
	}
}
