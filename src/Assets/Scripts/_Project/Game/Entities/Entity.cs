using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using RALRENOR.AI;
using RALRENOR.GameStates;
using RALRENOR.OptNet;
using RALRENOR.Units.Data;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace RALRENOR.Entities
{
	/// <summary>
	/// Base for pooled, networked battlefield entities. The owner is resolved after network
	/// instantiation, and stats are cloned per instance so runtime edits never touch the shared
	/// assets.
	/// </summary>
	[SelectionBase]
	public abstract class Entity : NetEntity, IPositionable
	{
		/// <summary>
		/// NUM_ENTITY_CALLBACK_TYPES must stay last, because it sizes the callback array in Awake
		/// and bounds the reset loop in OnReset.
		/// </summary>
		public enum EntityCallbackType
		{
			SPAWN, DEATH, RECEIVED_DAMAGE, REGENERATED_HEALTH, LIFESTEAL, TRAP_TRIGGERED, RECEIVED_DOT_DAMAGE, RECEIVED_HEALING, LEVEL_UP, NUM_ENTITY_CALLBACK_TYPES
		}

		[Title("Entity")]
		public bool ShouldInitiallyHide = false;
		public EntityManager EntMan;
		public float Opt_SquareDistance;
		
		[Header("Stats")]
		public UnitKeywordStats KeywordStats;
		[HideInInspector]
		public UnitKeywordStats CurrentKeywordStats;
		public string SpreadsheetName;
		public CardName CardName;
		[InlineEditor(InlineEditorModes.GUIOnly)]
		public BattleStatLevels AllBattleStats;
		[HideInInspector]
		public BattleStatLevels AllCurrentBattleStats;

		[Header("For attack speed slow")]
		public float PrimaryAttackAnimationOffset = 0.0f;
		public float SecondaryAttackAnimationOffset = 0;

		public Renderer[] RenderersToSwapOverride = null;

		public EntityInstanceModifiers Modifiers = new EntityInstanceModifiers();
		public float UnitFiringOffset = -1; // if this is -1, then we just default to the verticalOffset.. otherwise we want an override;

		protected bool Instantiated { get { return m_hasInstantiated; } }
		protected Transform m_transform;
		protected List<EntityCallback>[] m_callbackFunctions;
		God m_ownerGod;
		protected int m_ownerGodNumber = -1;
		protected bool m_isGroupSpawning = false; // this is only set to true if the entity is spawning from the CreateUnitGroup function in a held space
		string m_pendingOwnerGodGUID;
		protected bool m_hasInstantiated = false;
		protected float m_verticalTargetOffset;
		protected float m_verticalFiringOffset;
		protected StatusEffectManager m_statusEffectManager;
		bool m_shouldRemove = false;
		public EntityType m_entityType;
		CapsuleCollider[] m_colliders;
		protected int m_level = 0;

		public abstract bool IsDestroyed();
		public abstract void TakeDamage( God attackingGod, Vector3 pos, float damage, bool isExplosive, float explosionRange = 0.0f, float explosionForce = 0.0f, EntityType specificEntityType = EntityType.Invalid, bool ignoreInvulnerability = false, UnitKeywordStats attackerKeywordStats = null, bool ignoreArmor = false );
		public abstract void TakeDamageOverTime( God attackingGod, Vector3 pos, float damage, EntityType entityType );
		public abstract void Heal( God fromGod, float healthBack, EntityType byType = EntityType.Invalid );

		public abstract DamageableMaterial GetDamageableMaterial();
		public abstract Vector3 PredictPositionAfterTime( float time );
		public abstract Bounds GetBounds();
		public abstract void Die();

		public God OwnerGod
		{
			get
			{
				return m_ownerGod;
			}
			set
			{
				God oldOwner = m_ownerGod;
				m_ownerGod = value;
				_onOwnerChanged( oldOwner, m_ownerGod );
			}
		}

		public float Radius { get; private set; }
		
		/// <summary>
		/// m_level must be a valid index into BattleStats. The shared asset is read only when no
		/// per-instance copy was made in Awake.
		/// </summary>
		public UnitBattleStats CurrentBattleStats
		{
			get
			{
				if( AllCurrentBattleStats == null )
				{
					return AllBattleStats.BattleStats[ m_level ];
				}

				return AllCurrentBattleStats.BattleStats[ m_level ];
			}
		}


		

		public string Name { get { return GetSheetName(); } }
		public virtual Vector3 Position
		{
			get
			{
				return m_transform.position;
			}
			set
			{
				m_transform.position = value;
			}
		}

		public List<StatusEffect> ActiveStatusEffects
		{
			get
			{
				if(m_statusEffectManager == null) return null;
				return m_statusEffectManager.ActiveStatusEffects;
			}
		}

		/// <summary>
		/// Returns if the entity is targetable
		/// </summary>
		/// <value><c>true</c> if targetable; otherwise, <c>false</c>.</value>
		public bool Targetable
		{
			get
			{
				return this.Modifiers.Targetable && !KeywordStats.Untargetable;
			}
		}

		/// <summary>
		/// Gets the Popcap tag. Used for dev logging
		/// </summary>
		/// <value>The popcap tag.</value>
		public string PopCapTag
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance's owner god is fighting
		/// </summary>
		/// <value><c>true</c> if owner is fighting; otherwise, <c>false</c>.</value>
		public bool OwnerIsFighting { get { return OwnerGod && OwnerGod.IsFighting; } }


		/// <summary>
		/// Only the first CapsuleCollider found sets the radius and offsets. For example, a height
		/// of 2 gives a target offset of 1, and the firing offset uses that value unless
		/// UnitFiringOffset overrides it.
		/// </summary>
		public virtual void Awake()
		{
			m_transform = transform;
			m_colliders = gameObject.GetComponentsInChildren<CapsuleCollider>();
			if( m_colliders.Length > 0 && m_colliders[ 0 ] != null )
			{
				CapsuleCollider collider = m_colliders[ 0 ];
				Radius = collider.radius;
				m_verticalTargetOffset = collider.height * 0.5f;
				m_verticalFiringOffset = UnitFiringOffset == -1?m_verticalTargetOffset:UnitFiringOffset;
			}
			else
			{
				Radius = 0;
				m_verticalTargetOffset = 0.0f;
				m_verticalFiringOffset = UnitFiringOffset == -1?m_verticalTargetOffset:UnitFiringOffset;
			}
			// This must be allocated before OnReset runs below, because OnReset writes into every
			// slot.
			m_callbackFunctions = new List<EntityCallback>[(int)EntityCallbackType.NUM_ENTITY_CALLBACK_TYPES];
			EntMan = EntityManager.Instance;
			if( this.KeywordStats != null )
			{
				this.CurrentKeywordStats = Instantiate( this.KeywordStats );
			}
			if(this.AllBattleStats != null )
			{
				// Instantiate copies the container but still points at the shared per-level
				// assets, so each level entry is cloned as well.
				this.AllCurrentBattleStats = Instantiate( AllBattleStats );

				for(int i = 0; i < AllBattleStats.BattleStats.Count; ++i)
				{
					AllCurrentBattleStats.BattleStats[i] = Instantiate(AllBattleStats.BattleStats[i]);
				}
			}

			// This reads CurrentKeywordStats, which is only set when KeywordStats is assigned.
			this._addKeywordFlags();
			this.OnReset( false );
		}


		/// <summary>
		/// This runs on Awake and on every reuse from the pool. It drops all callbacks, status
		/// effects and modifiers. The owner is cleared through the field, so _onOwnerChanged is not
		/// raised.
		/// </summary>
		public override void OnReset( bool reincarnated )
		{
			base.OnReset( reincarnated );

			for( int i = 0; i < (int)EntityCallbackType.NUM_ENTITY_CALLBACK_TYPES; ++i )
			{
				m_callbackFunctions[i] = null;
			}
			m_statusEffectManager = new StatusEffectManager( this );
			this.Modifiers = new EntityInstanceModifiers();
			if( this.KeywordStats != null )
			{
				this.CurrentKeywordStats = Instantiate( this.KeywordStats );
			}
			m_ownerGod = null;
			m_pendingOwnerGodGUID = null;
			m_hasInstantiated = false;
			m_shouldRemove = false;
			m_level = 0;

			m_ownerGodNumber = -1;

			m_isGroupSpawning = false;
		}

		/// <summary>
		/// Moves all children on the default, captain or unit layers onto the owner god's entity layer
		/// </summary>
		void _resetLayers()
		{
			// OwnerGod must be set before this is called. Children on any other layer keep their
			// layer.
			EntityUtil.ApplyToAllChildren(transform, (Transform transform) => {

				switch( transform.gameObject.layer )
				{
					case 0:
					case 21:
					case 22:
					{
						transform.gameObject.layer = (int)OwnerGod.GetEntityLayer();
						break;
					}
				}

			} );
		}

		public void SetGroupSpawning( bool spawning )
		{
			m_isGroupSpawning = spawning;
		}

		public bool GetGroupSpawning()
		{
			return m_isGroupSpawning;
		}


		/// <summary>
		/// The manager hears about a return to the pool, and then _cleanup also reports it as
		/// destroyed.
		/// </summary>
		public override void OnReturnToPool()
		{
			base.OnReturnToPool();
			EntityManager.Instance.OnEntityReturnedToPool(this);
			CurrentKeywordStats = null;
			_cleanup();
		}

		void _cleanup()
		{
			// Objects created while pre-instantiating are never reported to the manager.
			if(PreInstantiate.IsPreInstantiating)
			{
				return;
			}

			EntityManager.Instance.OnEntityDestroyed(this);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

            _cleanup();
		}

		/// <summary>
		/// This is called before the Start() event is called in the PhotonView
		/// </summary>
		/// <param name="reader">Reader.</param>
		protected override bool _onNetInstantiate( GameNetReader reader )
		{
			base._onNetInstantiate( reader );

			// Only the ID is stored here. The god may not exist in the room yet, so the lookup
			// happens once _godsAreReady passes.
			m_pendingOwnerGodGUID = reader.ReadGodId();

			return true;
		}

		protected override void _onNetFinalizeInstantiation()
		{
			// have to wait until after the OnPhotonInstantiate callback because
			// we aren't ready to access other entities until then
			if( _godsAreReady() )
			{
				_godsReadyCallback();
			}
		}

		public virtual void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere( transform.position, this.CurrentBattleStats.UnitEngagementRange );
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere( transform.position, this.CurrentBattleStats.UnitAttackMaxRange );
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere( transform.position, this.CurrentBattleStats.UnitAttackMinRange );

			Gizmos.color = Color.magenta;
			Vector3 rayOrigin = transform.position;

			if( this.UnitFiringOffset != -1 )
			{
				rayOrigin.y += this.UnitFiringOffset;
			}

			Gizmos.DrawSphere( rayOrigin, 0.01f );
		}

		public bool HasOwner()
		{
			return m_ownerGod != null;
		}

		public EntityType GetEntityType()
		{
			return m_entityType;
		}

		public EntityType GetSpecificEntityType()
		{
			// This keeps only the type bits and drops the flags added by _addTypeFlag.
			return m_entityType & EntityType.TypeMask;
		}

		/// <summary>
		/// Gets the specific type of the entity and checks if it's the same as what is passed in
		/// </summary>
		/// <returns><c>true</c>, if is type was ofed, <c>false</c> otherwise.</returns>
		/// <param name="eType">E type.</param>
		public bool IsType( EntityType eType )
		{
			// Only the low 12 bits are compared. For example, 0x1003 and 0x2003 count as the same
			// type.
			return ( (int)m_entityType & 0xFFF ) == ( (int)eType & 0xFFF );
		}

		/// <summary>
		/// Returns whether the entity's type shares any bit with the passed in EntityType.
		/// </summary>
		/// <param name="eType">EntityType to check if an Entity a kind of.</param>
		/// <returns>True is entity is kind of EntityType, else false.</returns>
		public bool IsA( EntityType eType )
		{
			// A mask with several bits matches if any one of them is shared.
			return ( m_entityType & eType ) != 0;
		}

		public static EntityType GetSpecificType( EntityType type )
		{
			return type & EntityType.TypeMask;
		}

		/// <summary>
		/// Returns whether the entity type shares any bit with the mask.
		/// </summary>
		/// <param name="entityType">Entity type to check if a kind of.</param>
		/// <param name="mask">EntityType to check if the first entityType is a kind of.</param>
		/// <returns>True if the entityType is a kind of mask, else false.</returns>
		public static bool IsA( EntityType entityType, EntityType mask )
		{
			return ( entityType & mask ) != 0;
		}

		/// <summary>
		/// Formats the bits of an EntityType as hexadecimal groups: the upper 16 bits, bits 12 to 15 and the lower 12 bits.
		/// This function is used for debugging purposes only.
		/// </summary>
		/// <param name="eType">The entity's entity type found with GetEntityType.</param>
		/// <returns>A string of the EntityType's bit groups.</returns>
		public static string DebugString( EntityType eType )
		{
			// For example, 0x00012345 formats as "0001-2-345".
			return string.Format( "{0:X4}-{1:X1}-{2:X3}", ( (int)eType >> 16) & 0xFFFF, ((int)eType >> 12 ) & 0x000F, ( (int)eType & 0x00000fff ) );
		}


		/// <summary>
		/// Returns truw iff the entity deals damage that creates explosion effects
		/// </summary>
		/// <returns><c>true</c>, if explosive was dealsed, <c>false</c> otherwise.</returns>
		public bool DealsExplosive()
		{
			return this.CurrentBattleStats && this.CurrentBattleStats.ExplosiveForce > 0;
		}

		public static bool IsType( EntityType entityType, EntityType otherType )
		{
			return ( (int)entityType & 0xFFF ) == ( (int)otherType & 0xFFF );
		}

		/// <summary>
		/// This only marks the entity. Whatever polls ShouldRemove does the actual removal.
		/// </summary>
		public void Remove()
		{
			m_shouldRemove = true;
		}

		public virtual void AddStatusEffect( StatusEffect effect, EntityType originType )
		{
			m_statusEffectManager.AddStatusEffect( effect, originType );
		}

		public virtual Boolean HasStatusEffect( StatusEffect effect )
		{
			return m_statusEffectManager.HasStatusEffect( effect );
		}

		public virtual void RemoveAllStatusEffects()
		{
			m_statusEffectManager.RemoveAllStatusEffects();
		}

		public virtual void RemoveStatusEffect( StatusEffect effect )
		{
			m_statusEffectManager.RemoveStatusEffect( effect );
		}
		
		public float GetRadius()
		{
			return Radius;
		}

		public virtual float GetVerticalTargetOffset()
		{
			return m_verticalTargetOffset;
		}

		public virtual float GetVerticalFiringOffset()
		{
			return m_verticalFiringOffset;
		}

		public bool ShouldRemove()
		{
			return m_shouldRemove;
		}

		/// <summary>
		/// Checks for the flag in the Keyword Stats and then adds it to the entity
		/// </summary>
		protected virtual void _addKeywordFlags()
		{
			if(this.CurrentKeywordStats.Menace == true)
			{
				_addTypeFlag(EntityType.Menace);
			}

			if(this.CurrentKeywordStats.Stealth == true)
			{
				_addTypeFlag(EntityType.Stealth);
			}
		}

		public virtual string GetSheetName()
		{
			return CurrentBattleStats.GoogleSheetUnitName;
		}

		public virtual void OnVictory() {}
		public virtual void OnDefeat() {}

		public virtual void SetSpeedBuff( float factor ) {}
		public virtual void RemoveSpeedBuff() {}

		public virtual void SetSpeedSlowdown( float facor ) { }
		public virtual void RemoveSpeedSlowdown() { }

		public virtual void SetAttackSpeedFactor( float factor ) { }
		public virtual void RemoveAttackSpeedFactor() { }

		public virtual void SetAttackSlowFactor( float factor ) { }
		public virtual void RemoveAttackSlowFactor() { }

		public virtual void SetHighlighted( bool highlighted ) { }

		public virtual void SetRangedUntargetable( bool value ) { }
		public virtual void SetRangedAttacksDisabled ( bool value ) { }

		public virtual void DestroyEntity() {}

		public virtual void OnEntityDestroyed( Entity destroyedEntity ) {}

		/// <summary>
		/// Owner resolution is retried every frame until it succeeds.
		/// </summary>
		public virtual void Update()
		{
			if( !m_hasInstantiated && _godsAreReady() )
			{
				_godsReadyCallback();
			}

			m_statusEffectManager.Update( Time.deltaTime );
		}

		/// <summary>
		/// The owner must be found by the pending ID, and both the owner and its opponent must have
		/// seats.
		/// </summary>
		protected virtual bool _godsAreReady()
		{
			if( !ActiveRoomState.Instance )
				return false;

			var room = ActiveRoomState.Instance.Room;

			God owner = room.FindGodWithID( m_pendingOwnerGodGUID );

			return owner != null &&
				owner.Seat != null &&
				owner.GetOpponent() != null &&
				owner.GetOpponent().Seat != null;
		}

		/// <summary>
		/// m_hasInstantiated is set even when the owner lookup fails, so Update stops retrying
		/// after this.
		/// </summary>
		protected virtual void _godsReadyCallback()
		{
			God owner = ActiveRoomState.Instance.Room.FindGodWithID( m_pendingOwnerGodGUID );
			if( owner != null )
			{
				this.OwnerGod = owner;
				_resetLayers();
			}

			// Only the master client registers the type, and only once per type and owner. It
			// passes the shared level assets, not this instance's copies.
			if( ( PhotonNetwork.isMasterClient ) && ( !UnitLevelingManager.Instance.TypeAlreadySpawned( this.GetSpecificEntityType(), this.OwnerGod ) ) )
			{
				UnitLevelingManager.Instance.AddEntityType( this.GetSpecificEntityType(), this.OwnerGod, this.CurrentKeywordStats, this.AllBattleStats.BattleStats );
			}

			m_hasInstantiated = true;
		}
		public virtual Vector3 GetPos()
		{
			return m_transform.position;
		}

		public virtual Quaternion GetRotation()
		{
			return m_transform.rotation;
		}

		public virtual float GetAttackDamageAgainst(Entity entity)
		{
			return this.CurrentBattleStats.GetAttackDamageAgainst(entity.GetEntityType());
		}

		public virtual bool WithinRange(Entity target)
		{
			float minRange = this.GetAttackMinRangeAgainst(target);
			float maxRange = this.GetAttackMaxRangeAgainst(target);

			return MathUtil.WithinRange(this.GetPos(), target.GetPos(), minRange, maxRange);
		}

		public virtual float GetAttackMinRangeAgainst(Entity entity)
		{
			return this.GetAttackMinRangeAgainst(entity.GetEntityType());
		}

		/// <summary>
		/// Gets the attack minimum range against a certain type of enemy
		/// </summary>
		/// <returns>The attack minimum range against.</returns>
		/// <param name="type">Type.</param>
		public virtual float GetAttackMinRangeAgainst(EntityType type)
		{
			// Units are checked before towers, so a type with both bits gets the unit range. A
			// type with neither bit gets 0.
			if(IsA(type, EntityType.Unit))
			{
				return this.CurrentBattleStats.UnitAttackMinRange;
			}
			else if(IsA(type, EntityType.Tower))
			{
				return this.CurrentBattleStats.TowerAttackMinRange;
			}

			return 0;
		}

		public virtual float GetAttackMaxRangeAgainst(Entity entity)
		{
			return this.GetAttackMaxRangeAgainst(entity.GetEntityType());
		}

		/// <summary>
		/// Gets the attack maximum range against some type of enemy
		/// </summary>
		/// <returns>The attack maximum range against.</returns>
		/// <param name="type">Type.</param>
		public virtual float GetAttackMaxRangeAgainst(EntityType type)
		{
			if(IsA(type, EntityType.Unit))
			{
				return this.CurrentBattleStats.UnitAttackMaxRange;
			}
			else if(IsA(type, EntityType.Tower))
			{
				return this.CurrentBattleStats.TowerAttackMaxRange;
			}

			return 0;
		}

		/// <summary>
		/// This returns the first collider in array order that is hit within 100 units, not the
		/// nearest one. distance stays Infinity when nothing is hit.
		/// </summary>
		public bool RayIntersects(Ray ray, out float distance)
		{
			distance = Mathf.Infinity;
			for( int ii = 0; ii < m_colliders.Length; ii++ )
			{
				RaycastHit result;
				if( m_colliders[ii].Raycast( ray, out result, 100.0f ) )
				{
					distance = result.distance;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// This removes only the first entry equal under EntityCallback ==, which compares all four
		/// fields. An error is logged when nothing matches.
		/// </summary>
		public virtual void RemoveCallback( EntityCallbackType callbackType, EntityCallback callback )
		{
			if(m_callbackFunctions[(int)callbackType] != null)
			{
				List<EntityCallback> _callbackFunctions = m_callbackFunctions[(int)callbackType];
				for(int i=0, iend=_callbackFunctions.Count; i<iend; ++i)
				{
					if(_callbackFunctions[i] == callback)
					{
						_callbackFunctions.RemoveAt(i);
						return;
					}
				}
			}
			Debug.LogError("failed removing callback of type:"+callbackType);
		}

		/// <summary>
		/// The list is created lazily, and duplicate callbacks are kept.
		/// </summary>
		public virtual void AddCallback( EntityCallbackType callbackType, EntityCallback callback )
		{
			if(m_callbackFunctions[(int)callbackType] == null)
			{
				m_callbackFunctions[(int)callbackType] = new List<EntityCallback>();
			}

			m_callbackFunctions[(int)callbackType].Add(callback);
		}

		protected virtual void _invokeCallback( EntityCallbackType callbackType, EntityType entityType, float extraValue = 0.0f )
		{
			// The count is read once, so callbacks added during this loop are not called this
			// time. byType Any matches every type, and any other value is compared with IsType.
			for(int i=0, iend=m_callbackFunctions[(int)callbackType].Count; i<iend; ++i)
			{
				EntityCallback entityCallback = m_callbackFunctions[(int)callbackType][i];
				if(entityCallback.byType == EntityType.Any || IsType(entityType, entityCallback.byType ) )
				{
					entityCallback.callback(this, extraValue);
				}
			}
		}

		protected virtual void _onOwnerChanged( God oldOwner, God newOwner ) { }

		protected void _setType( EntityType entityType )
		{
			// This ORs bits in and never clears an earlier type.
			m_entityType |= entityType;
		}

		protected void _addTypeFlag( EntityType flags )
		{
			// Only flag bits are allowed here. Setting a type bit through this method throws.
			if( ( flags & EntityType.TypeMask ) != 0 )
			{
				throw new Exception( "eFlag has a specific type on it - should be just a flag" );
			}
			m_entityType |= flags;
		}

		protected void _createDamageNumber( GameObject prefab, Vector3 pos, float damage, float offset, bool healing = false )
		{
			bool c;
			Vector3 spawnPosition = pos + new Vector3( 0.0f, offset, 0.0f );
			Quaternion rotation = Quaternion.Euler( 0, 0, 0 );
			DamageNumber dmgNumber = ObjectPoolManager.GetPool( "DamageNumbers" ).Alloc( spawnPosition, rotation, out c, false ).GetComponent<DamageNumber>();
			// The pooled object may lack a DamageNumber component, in which case nothing is shown.
			if( dmgNumber != null )
			{
				dmgNumber.SetDamageNumber( damage, healing );
				dmgNumber.SetBasePos( pos + new Vector3( 0.0f, offset, 0.0f ) );
			}
		}

		public override void SetPopcapTag(string popcapTag)
		{
			PopCapTag = popcapTag;
		}

		[Conditional( "FILE_LOG" )]
		public void FileLog( System.Object o )
		{
		}
	}

	/// <summary>
	/// Equality needs the same delegate, filter type, god and callback type.
	/// </summary>
	public struct EntityCallback
	{
		public Action<Entity, float> callback;
		public EntityType byType;
		public Entity.EntityCallbackType callbackType;
		public God ofGod;
		public EntityCallback(Entity.EntityCallbackType callbackType, Action<Entity, float> callback, EntityType byType = EntityType.Any, God ofGod = null)
		{
			this.callbackType = callbackType;
			this.callback = callback;
			this.byType = byType;
			this.ofGod = ofGod;
		}

		public static bool operator ==( EntityCallback callback1, EntityCallback callback2 )
		{
			return ( callback1.callback == callback2.callback
				&& ( callback1.byType == callback2.byType )
				&& ( callback1.ofGod == callback2.ofGod )
				&& ( callback1.callbackType == callback2.callbackType ) );
		}

		public static bool operator !=( EntityCallback callback1, EntityCallback callback2 )
		{
			return !( callback1.callback == callback2.callback
				&& ( callback1.byType == callback2.byType )
				&& ( callback1.ofGod == callback2.ofGod )
				&& ( callback1.callbackType == callback2.callbackType ) );
		}
	}
}
