/*
 * Runs a flag tower that claims its region when spawned, tells clients through RPCs when it is
 * being hit, and switches to a destroyed state with a skull and beam. The master client owns the
 * exclamation timer: each hit sends TriggerExclamation and extends the timer, and Update sends
 * HideExclamation when the timer runs out. When a hit first destroys the tower, it damages enemy
 * units and towers in range, and the master client sends FlagTowerDestroyed, which grants the
 * owner mana. A per-phase destroyed flag survives the combat and results states, and Update clears
 * it in any other game state.
 */
using System;
using UnityEngine;
using RALRENOR.UI.Controllers;
using RALRENOR.OptNet;
using RALRENOR.Entities;
using RALRENOR.UI;

namespace RALRENOR
{
	public class FlagTower : Tower
	{

		/// <summary>
		/// Ids start at 5, so FLAG_TOWER_NUM_RPCs is 8 - 5 = 3, the number of real entries.
		/// </summary>
		private enum FlagTowerRPC : byte
		{
			TriggerExclamation = 5,
			HideExclamation,
			FlagTowerDestroyed,
			FLAG_TOWER_RPC_END,
			FLAG_TOWER_NUM_RPCs = FLAG_TOWER_RPC_END - TriggerExclamation
		}

		public PlatformSettings PlatformSettings { get { return BootstrapMainUI.Instance.PlatformSettings; } }

		public TowerBeam Beam;
		public TowerSkull Skull;
		public Exclamation Exclamation;
		public GameObject ExplosionPrefab;
		public Transform CrownLocator;
		public Transform NumberLocator;
		public Transform ShieldLocator;
		
		public GameObject ManaShootObject;
		public LootShooterData ManaShootData;

		public bool IsTakingDamage;

		private const float EXCLAMATION_MIN_STAY_TIME = 2f;
		/// <summary>
		/// Seconds left before the exclamation is hidden; TakeDamage sets it, but only the master
		/// client counts it down.
		/// </summary>
		private float m_damageExclamationTimer;

		/// <summary>
		/// Set on entering the destroyed state and read only through WasDestroyedThisPhase, which
		/// also requires the tower to be destroyed.
		/// </summary>
		private bool m_wasDestroyedThisPhase;

		public override void Awake()
		{
			base.Awake();
			_setType(EntityType.FlagTower);
		}

		public override void OnReset(bool reincarnated)
		{
			base.OnReset(reincarnated);
			m_damageExclamationTimer = 0f;
			IsTakingDamage = false;
			// Removes every object parented under the three locators, so a reset tower starts with
			// none attached.
			Util.TransformExtensions.DestroyChildren(CrownLocator.transform);
			Util.TransformExtensions.DestroyChildren(NumberLocator.transform);
			Util.TransformExtensions.DestroyChildren(ShieldLocator.transform);
		}
		
		public override void Update()
		{
			base.Update();

			if (!Instantiated)
			{
				return;
			}

			if (PhotonNetwork.isMasterClient)
			{
				// Clients never count down; they hide the exclamation only when the
				// HideExclamation RPC arrives.
				if (m_damageExclamationTimer > 0f)
				{
					m_damageExclamationTimer -= Time.deltaTime;

					if( m_damageExclamationTimer <= 0f )
					{
						_sendRPC((int)FlagTowerRPC.HideExclamation);
						m_damageExclamationTimer = 0f;
					}
				}
			}

			// The beam is re-aimed every frame: at the skull once destroyed, otherwise at the
			// health bar.
			if( IsDestroyed() ) 
			{
				if(Beam != null && Skull != null)
				{
					Beam.SetEndPoints(GetPos(), Skull.transform.position);
				}
			}
			else
			{
				if (Beam != null)
				{
					Beam.SetEndPoints(GetPos(), HealthBar.transform.position);
				}
			}

			if( m_wasDestroyedThisPhase )
			{
				// The listed states keep the flag set; any other state clears it.
				switch( Net.GameManager.Instance.GameState )
				{
					case Net.GameManager.State.War:
					case Net.GameManager.State.SuddenDeath:
					case Net.GameManager.State.UnitViewer:
					case Net.GameManager.State.RoundBegin:
					case Net.GameManager.State.RoundOver:
					case Net.GameManager.State.Results:
						break;
					default:
						m_wasDestroyedThisPhase = false;
						break;
				}
			}
		}

		public override void DestroyEntity()
		{
			Net.GameManager.Instance.OnFlagTowerDestroyed(this);

			if( OwnerGod != null && m_region != null)
			{
				HUDController.Instance.DestroyTower(OwnerGod.SeatNumber, m_region.HUDIndex);
			}
		}

		protected override void _switchToDestroyedState()
		{
			base._switchToDestroyedState();
			_sendRPC((int)EntityComponentRPC.EntityDestroyed);

			if (OwnerGod)
			{
				RegionManager.Instance.UnclaimRegion(m_region, OwnerGod);
			}

			// The skull is found once in the destroyed-state hierarchy and cached, so tinting and
			// showing the beam happen only on the first destruction.
			if (Skull == null)
			{
				Transform skull = m_destroyedState.FindDeepChild("Skull");
				Skull = skull.GetComponent<TowerSkull>();

				// With the platform setting on, the skull takes the owner's team color; otherwise
				// it is hidden.
				if (PlatformSettings.TowerSkull)
				{

					MaterialCacheManager.Instance.CacheMaterialOnRenderer(Skull.SkullRenderer, OwnerGod.GetColor().ToString());

					TeamColors.SetTeamColorOnRenderer(Skull.SkullRenderer, OwnerGod.GetColor());

					if (Beam)
					{
						Beam.Show();
					}
				}
				else
				{
					Skull.gameObject.SetActive(false);
				}
			}

			m_wasDestroyedThisPhase = true;
		}

		public override void OnSpawned(Region region)
		{
			base.OnSpawned(region);

			// The stored region is used later by DestroyEntity, the HUD link and
			// MoveCameraToTower.
			region.Claim(OwnerGod);
			m_region = region;

			if (Beam != null)
			{
				Beam.Hide();
			}
		}

		protected override void _godsReadyCallback()
		{
			base._godsReadyCallback();

			HUDController.Instance.LinkFlagTowerToUI(this, OwnerGod.SeatNumber, m_region.HUDIndex);
			if( OwnerGod.IsLocalPlayer() )
			{
				OwnerGod.AddFlagTowerPair();
			}
			
		}

		public override void TakeDamage(God attackerGod, Vector3 pos, float damage, bool isExplosive, float explosionRange = 0, float explosionForce = 0, EntityType entityType = EntityType.Invalid,
			bool ignoreInvulnerability = false, Units.Data.UnitKeywordStats attackerKeywordStats = null, bool ignoreArmor = false)
		{
			// Hits are ignored entirely while the owner is not fighting.
			if(!OwnerIsFighting)
			{
				return;
			}

			bool wasdestroyed = IsDestroyed();
			// The incoming explosion, invulnerability and keyword arguments are dropped: the base
			// always receives a plain, non-explosive hit.
			base.TakeDamage(attackerGod, pos, damage, false, 0, 0, entityType, false, null, ignoreArmor);
			
			// Comparing the state before and after the hit makes the death explosion fire only on
			// the hit that destroys the tower.
			if (!wasdestroyed && IsDestroyed())//just destroyed
			{
				ExplosionManager.Instance.TriggerExplosion(ExplosionPrefab.name, transform.position);
				
				Vector3 selfposition = transform.position;
				// Only the opponent's units and towers within DeathExplosionRange are hit, each
				// taking explosive damage from the tower's position.
				EntityManager.Instance.MapEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), selfposition, CurrentBattleStats.DeathExplosionRange, (Entity entity) =>
				{
					Debug.Log($"#FlagTowerBug# Blowing up with force {CurrentBattleStats.ExplosiveForce} and range {CurrentBattleStats.DeathExplosionRange}");
					entity.TakeDamage(OwnerGod, selfposition, CurrentBattleStats.DeathExplosionDamage, true, CurrentBattleStats.DeathExplosionRange, CurrentBattleStats.ExplosiveForce, EntityType.Invalid);
				}, EntityType.Unit | EntityType.Tower, null, false, false);

				if (PhotonNetwork.isMasterClient)
				{
					_sendRPC((int)FlagTowerRPC.FlagTowerDestroyed);
				}
			}
			
			_sendRPC((int)FlagTowerRPC.TriggerExclamation);
			// For damage 10 the timer becomes 2 + 0.15 * 10 = 3.5 s; Max keeps a longer time that
			// is still running.
			m_damageExclamationTimer = Math.Max(m_damageExclamationTimer, EXCLAMATION_MIN_STAY_TIME + 0.15f * damage);
		}

		protected override bool _onRPCEvent(byte eventId, GameNetReader data)
		{
			// The base class gets the first chance at every id; only ids it leaves unhandled are
			// read as FlagTowerRPC values.
			if (base._onRPCEvent(eventId, data))
			{
				return true;
			}

			switch ((FlagTowerRPC)eventId)
			{
				case FlagTowerRPC.TriggerExclamation:
					_rpcTriggerExclamation();
					return true;
				case FlagTowerRPC.HideExclamation:
					_rpcHideExclamation();
					return true;
				case FlagTowerRPC.FlagTowerDestroyed:
					_rpcFlagTowerDestroyed();
					return true;
			}

			return false;
		}

		// So the name of the function looks weird, but it's intentional since it's called from a remote
		// procedure call.
		public virtual void _rpcTriggerExclamation()
		{
			if (PlatformSettings.TowerAttackedExclamation)
			{
				// IsTakingDamage is set even when the setting is off or the tower is already
				// destroyed.
				if (!Exclamation.Visible && !IsDestroyed())
				{
					Exclamation.Show();
				}
			}
			IsTakingDamage = true;
		}

		// So the name of the function looks weird, but it's intentional since it's called from a remote
		// procedure call.
		public virtual void _rpcHideExclamation()
		{
			Exclamation.Hide();
			IsTakingDamage = false;
		}

		// So the name of the function looks weird, but it's intentional since it's called from a remote
		// procedure call.
		public void _rpcFlagTowerDestroyed()
		{
			// The owner gets 12 magic, coming from a point 2 units above the tower.
			Vector3 manaSource = Position + new Vector3(0f, 2f, 0f);
			OwnerGod.AddMagic(12, OwnerGod.SeatNumber, manaSource);
		}

		public void MoveCameraToTower()
		{
			CameraPosition pos = null;
			Player owner = Player.LocalPlayer;
			// Seat 0 uses the blue camera position and seat 1 the red one; any other seat leaves
			// pos null, so the camera does not move.
			if (owner.God.SeatNumber == 0)
			{
				pos = m_region.BlueCameraPosition;
			}
			else if (owner.God.SeatNumber == 1)
			{
				pos = m_region.RedCameraPosition;
			}

			if (pos != null)
			{
				owner.MoveCameraToTower(pos);
			}
		}

		public void SetDestroyedThisPhase(bool value)
		{
			m_wasDestroyedThisPhase = value;
		}

		public bool WasDestroyedThisPhase()
		{
			// A standing tower always reports false, even if the flag is still set.
			if( !IsDestroyed() )
				return false;
				
			return m_wasDestroyedThisPhase;
		}
	}
}
