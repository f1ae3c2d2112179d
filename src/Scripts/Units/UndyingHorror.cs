/*
 * Implements a ranged unit that turns cocooned instead of dying when a hit would be lethal:
 * untargetable, invulnerable and untargetable by projectiles. The RPC helpers send HorrorRPC ids.
 * On non-master clients, _onRPCEvent reacts by launching a body that flies to a landing point,
 * spawning the cocoon there when it lands, and hatching the cocoon. The cocoon's lifecycle
 * delegate then shows the unit again. Each unit instantiates one cocoon in Awake and destroys it
 * in OnDestroy; on non-master clients, event 8 also destroys it, with an explosion and gibs.
 */
using System.Linq;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;
using UnityEngine;
using RALRENOR.Util;
using RALRENOR.OptNet;
namespace RALRENOR.Units
{
	/// <summary>
	/// Ranged undead unit
	/// </summary>
	public class UndyingHorror : ProjectileUnit, RALRENOR.Units.Goals.ProjectileAttackEntityGoal.IEventListener
	{
		#region Editor Variables
		public UndyingHorrorCocoon HorrorCocoon;
		public UndyingHorrorBody HorrorBody;
		public Explosion CocoonExplosion;
		public float SpawnRiseSpeed;
		public float RiseDecelearation;
		public float CocoonExplosionForce;
		public float ExplosionRange;
		public float BlossomCocoonScale;
		public UnityEngine.ParticleSystem DripEffect;
		public UnityEngine.ParticleSystem RisingDripEffect;
		public string DripBone;
		#endregion

        /// <summary>
        /// Ids start at 16, so LaunchBody is 16, ShowUnit 17, HatchCocoon 18 and HORROR_RPC_END 19,
        /// giving HORROR_NUM_RPCs = 19 − 16 = 3. A new id must go before HORROR_RPC_END to be
        /// counted.
        /// </summary>
        public enum HorrorRPC : byte {
            LaunchBody = 16,
            ShowUnit, 
            HatchCocoon, 

            HORROR_RPC_END,

            HORROR_NUM_RPCs = HORROR_RPC_END - LaunchBody,
        }

		UndyingHorrorCocoon m_cocoonInstance;
		/// <summary>
		/// Set when a lethal hit is absorbed. While it is true, further damage skips the cocoon
		/// branch and the two blossom effects are scaled up.
		/// </summary>
		bool m_isCocooned;
		bool m_cocoonLanded;
		BasicUnitRenderer m_renderer;
		Vector3 m_landingPos;

		public override void Awake()
		{
			base.Awake();

			_setType( EntityType.UndyingHorror );

			// Each unit gets its own cocoon copy, which OnDestroy destroys.
			m_cocoonInstance = Instantiate( HorrorCocoon );
			m_goalSelector					= new GoalSelector();			
			m_goalSelector.AddGoal(			new DieGoal( this ) );
			m_goalSelector.AddGoal(			new CocoonedDieGoal( this, CocoonExplosion ) );
			m_goalSelector.AddGoal(			new UndyingHorrorRestGoal(this) );
			m_goalSelector.AddGoal(			new HeadToEnemyTowerGoal(this, -1, CurrentBattleStats.TowerAttackMinRange ) );
			m_goalSelector.AddGoal(			new HangOutInRangeGoal(this, EntityType.Any ) );
			m_goalSelector.AddGoal(			new UndyingHorrorAttackGoal(this, EntityType.Any, this ) );
			m_goalSelector.AddGoal(			new UndyingCocoonGoal( this, HorrorBody, m_cocoonInstance, SpawnRiseSpeed, RiseDecelearation, RisingDripEffect ) );

			m_goalSelector.AddGoal(			new CelebrateVictoryGoal(this) );
			m_goalSelector.AddGoal(			new HandleDefeatGoal(this) );
			m_goalSelector.AddGoal( 		new UndyingHorrorSpawnGoal( this, m_cocoonInstance, SpawnRiseSpeed, RiseDecelearation, RisingDripEffect ) );

			m_isCocooned = false;
			m_cocoonLanded = true;

			// The renderer is assumed to be both a BasicUnitRenderer and an UndyingHorrorRenderer;
			// with another type the casts yield null and the calls on them throw.
			m_renderer = Renderer as BasicUnitRenderer;
			// Only non-master clients subscribe to the cocoon lifecycle, so only they show the
			// unit through _cocoonHatched.
			if ( !PhotonNetwork.isMasterClient ) {
				m_cocoonInstance.AddLifecycleDelegate( _cocoonHatched );
			}

			(Renderer as UndyingHorrorRenderer).SetCocoonInstance(m_cocoonInstance);
		}

		public override void Start() {
			base.Start();
			// Clients start with the cocoon spawned at the unit's position and the unit hidden,
			// until hatching shows it.
			if ( !PhotonNetwork.isMasterClient ) {
				m_cocoonInstance.SetPos( GetPos() );
				m_cocoonInstance.Spawn();
				m_renderer.HideUnit();
			}
		}

		override public void AddStatusEffect( StatusEffect effect, EntityType originType = EntityType.Invalid )
		{
			base.AddStatusEffect( effect, originType );

			if( m_isCocooned )
			{
				// Only these two effect names are enlarged, and only after the base has added
				// them.
				if( effect.EffectName == "BlossomFriendly" || effect.EffectName == "BlossomEnemy" )
				{
					m_statusEffectManager.ScaleUpEffect( effect, BlossomCocoonScale );
				}
			}
		}

        override public void Update() {
            base.Update();
            // Deactivating the drip effect makes this block run once after a winner is reported.
            if ( DripEffect.gameObject.activeInHierarchy && GameManager.Instance.GetWinner() ) {
                DripEffect.gameObject.SetActive( false );
                AkSoundEngine.PostEvent("Stop_Undying_Horror_Heartbeat_Loop", this.gameObject);
                AkSoundEngine.PostEvent("Stop_Undying_Horror_Wings_Flap_Loop", this.gameObject);
            }
        }

        public void OnProjectileReleased() {
			PlayAudioHook(UnitAudioPlayer.Hook.ArcherRelease);
		}

        public void LaunchGibs() {
            _launchGibs( CocoonExplosionForce, ExplosionRange, GetPos() );
        }

		public override void OnDestroy()
		{
			base.OnDestroy();

			if( m_cocoonInstance )
			{
				Destroy( m_cocoonInstance.gameObject );
			}
		}

		override public void TakeDamage( God attackingGod, Vector3 pos, float damage, bool isExplosive, float explosionRange = 0, float explosionForce = 0, 
			EntityType specificEntityType = EntityType.Invalid, bool ignoreInvulnerability = false, UnitKeywordStats attackerKeywordStats = null, bool ignoreArmor = false)
		{
			// damageTakenCheck keeps the damage as passed in. The adjusted value below decides
			// only whether the hit is lethal, and the base call receives the original.
			float damageTakenCheck = damage;
			if (UserInfo.Current.NoDamage)
			{
				damage = 0f;
			}

			if( !ignoreArmor )
			{
				damage -= CurrentKeywordStats.DamageReduction; // only use armor if this is not bypassed. Cocoons explode with armor penetration
			}

			// Example: damage 12 with DamageReduction 3 gives 9. With Health 8 the hit is absorbed
			// and the callback gets min(8, 9) = 8 times ExpDamageModifier; with Health 10 the base
			// call receives 12.
			if( !m_isCocooned && Health <= damage )
			{
				float healthTakenAmount = Mathf.Min( Health, damage );
				// The callback runs only when slot 2 of m_callbackFunctions is set.
				if( m_callbackFunctions[2] != null )
				{
					_invokeCallback( RALRENOR.Entities.Entity.EntityCallbackType.RECEIVED_DAMAGE, specificEntityType, healthTakenAmount * CurrentBattleStats.ExpDamageModifier );
				}

				m_isCocooned = true;
				// Later hits skip this branch and go to the base handler, with
				// Modifiers.Invulnerable now set.
				CurrentKeywordStats.Untargetable = true;
				Modifiers.Invulnerable = true;
				CurrentKeywordStats.UntargetableByProjectiles = true;
			}
			else
			{
				base.TakeDamage( attackingGod, pos, damageTakenCheck, isExplosive, explosionRange, explosionForce, specificEntityType, ignoreInvulnerability, attackerKeywordStats, ignoreArmor );
			}
		}

		override public void TakeDamageOverTime( God attackingGod, Vector3 pos, float damage, EntityType entityType )
		{
			if (UserInfo.Current.NoDamage)
			{
				damage = 0f;
			}

			// This is the same lethal-hit test as TakeDamage but with no armor step, and the base
			// receives the possibly zeroed damage.
			if( !m_isCocooned && Health <= damage )
			{
				float healthTakenAmount = Mathf.Min( Health, damage );
				// The callback runs only when slot 6 of m_callbackFunctions is set.
				if( m_callbackFunctions[6] != null )
				{
					_invokeCallback( RALRENOR.Entities.Entity.EntityCallbackType.RECEIVED_DOT_DAMAGE, entityType, healthTakenAmount * CurrentBattleStats.ExpDamageModifier);
				}

				m_isCocooned = true;
				CurrentKeywordStats.Untargetable = true;
				Modifiers.Invulnerable = true;
				CurrentKeywordStats.UntargetableByProjectiles = true;
			}
			else
			{
				base.TakeDamageOverTime( attackingGod, pos, damage, entityType );
			}
		}

        public void RPCHatchCocoon() {
            _sendRPC( (byte)HorrorRPC.HatchCocoon );
        }

        public void RPCSpawnBody( Vector3 landPos ) {
            // The landing position is written before sending; the LaunchBody case reads it back in
            // the same order.
            _getRPCWriter( (byte)HorrorRPC.LaunchBody ).WriteEffectPosition3d( landPos );
            _sendRPC( (byte)HorrorRPC.LaunchBody );
        }

        public void RPCShowUnit() {
             _sendRPC( (byte)HorrorRPC.ShowUnit );
        }

		/// <summary>
		/// Only the flag changes; Untargetable and Invulnerable are left as they are.
		/// </summary>
		public void SetCocooned( bool cocooned )
		{
			m_isCocooned = cocooned;
		}

		public bool IsCocooned()
		{
			return m_isCocooned;
		}

		protected override bool _onRPCEvent( byte eventId, GameNetReader data ) {
			// The base handler runs first, and its result is returned before the HorrorRPC switch,
			// so an id it claims is not handled below.
			bool processed = base._onRPCEvent( eventId, data );

            // Id 8 is acted on whether or not the base processed it. Clients destroy the cocoon,
            // play the cocoon explosion at the unit, disable DeathOMaticScript if present and
            // launch gibs; every peer stops both audio loops.
            if ( eventId == 8 ) {
                if ( !PhotonNetwork.isMasterClient ) {
                    if ( m_cocoonInstance.gameObject ) {
                        GameObject.Destroy( m_cocoonInstance.gameObject );
                    }
                    ExplosionManager.Instance.TriggerLocalExplosion( CocoonExplosion.name, GetPos() );
                    DeathOMaticScript helper = GetComponent<DeathOMaticScript>();
                    if ( helper ) {
                        helper.enabled = false;
                    }
                    LaunchGibs();
                }
                AkSoundEngine.PostEvent( "Stop_Undying_Horror_Heartbeat_Loop", this.gameObject );
                AkSoundEngine.PostEvent( "Stop_Undying_Horror_Wings_Flap_Loop", this.gameObject );
            }
            
            if ( processed ) {
                return true;
            }

			HorrorRPC msgType = (HorrorRPC)eventId;
			switch ( msgType ) {
				case HorrorRPC.HatchCocoon: {
                        if ( !PhotonNetwork.isMasterClient ) {
                            m_cocoonInstance.Hatch();
                        }
					    return true;
                    }
				case HorrorRPC.LaunchBody: {
                        // The position is read on every peer, master included, so the reader moves
                        // past it even where it goes unused.
                        Vector3 landPos = data.ReadEffectPosition3d();
                        if ( !PhotonNetwork.isMasterClient ) {
						    _launchBody( landPos );                            
                        }
					    return true;
                    }
                case HorrorRPC.ShowUnit: {
                        if ( !PhotonNetwork.isMasterClient ) {
                            m_renderer.ShowUnit();
                        }
                        return true;
                    }
                default: {
                        return false;
                    }
			}
		}

		void _launchBody( Vector3 pos )
		{
            // Stored before the body exists because _bodyLanded reads it when the body reports
            // landing.
            m_landingPos = pos;
			UndyingHorrorBody body = Instantiate( HorrorBody, GetPos(), GetRotation() );
			AkSoundEngine.PostEvent("Stop_Undying_Horror_Wings_Flap_Loop", this.gameObject);
			body.SetLandedCallback( _bodyLanded );
			body.SetLandingPosition( m_landingPos );
			body.SetColor( OwnerGod.GetColor() );
			Renderer.HideUnit();
			// The unit stays hidden and silent from launch until the cocoon hatches.
			DripEffect.gameObject.SetActive( false );
		}

		void _bodyLanded()
		{
 			// The cocoon moves to the stored landing point and spawns there; the heartbeat loop
 			// starts with it.
 			m_cocoonInstance.transform.position = m_landingPos;
			m_cocoonInstance.Spawn();
			m_cocoonLanded = true;
			AkSoundEngine.PostEvent("Play_Undying_Horror_Heartbeat_Loop", this.gameObject);
		}

		void _cocoonHatched( UndyingHorrorCocoon.CocoonStates state )
		{
			// Other lifecycle states are ignored.
			if( state == UndyingHorrorCocoon.CocoonStates.Hatched )
			{
				m_renderer.ShowUnit();
				RisingDripEffect.Play();
				AkSoundEngine.PostEvent("Play_Undying_Horror_Wings_Flap_Loop", this.gameObject);
				AkSoundEngine.PostEvent("Stop_Undying_Horror_Heartbeat_Loop", this.gameObject);
				// The unit reappears, the wing loop replaces the heartbeat, and the drip effect
				// turns back on.
				m_cocoonLanded = false;
				DripEffect.gameObject.SetActive( true );
			}
		}
	}
}
