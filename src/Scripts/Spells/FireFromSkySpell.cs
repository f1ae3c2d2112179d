/*
 * Drops a fireball from above the spell's position; when it lands, the master client damages the
 * opponent's units and towers within the spell radius. Awake spawns the fireball and hands it this
 * spell so that the hit can call OnFireballHit, after which the master destroys the spell object.
 * A tower kill earns an achievement for the spell's owner. The owner gets it directly when they
 * are the local player, and otherwise through an RPC that _onRPCEvent handles on the owner's
 * client.
 */
using System;
using RALRENOR.Achievement;
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR {
	public class FireFromSkySpell : Spell {
		public float DropHeight = 20.0f;
		public float ExplosiveForce = 2250.0f;

		public GameObject FireballPrefab;

		private FireFromSkyFireball m_fireball;

		private enum FireFromSkyRPC : byte {
			TowerDestroyedBySpell,	// a tower of the opponent was destroyed by this spell
			FIRE_FROM_SKY_RPC_END,
			/// <summary>
			/// Subclass RPC ids continue after the base spell's ids. SpellRPC has no entries, so
			/// SPELL_RPC_END is 0, TowerDestroyedBySpell is 0 and this count is 1.
			/// </summary>
			FIRE_FROM_SKY_NUM_RPCs = FIRE_FROM_SKY_RPC_END - (byte)Spell.SpellRPC.SPELL_RPC_END
		};

		public override void Awake() {
			base.Awake();

			GameObject fireball = Instantiate(FireballPrefab, _chooseRandomStartingPositionForFireball(), Quaternion.identity);
			m_fireball = fireball.GetComponent<FireFromSkyFireball>();
			if (Clips != null && Clips.Length > 0) {
				if (m_fireball.AudioSource != null) {
					m_fireball.AudioSource.clip = Clips[UnityEngine.Random.Range(0, Clips.Length)];
					m_fireball.AudioSource.Play();
				}
			}
			m_fireball.AudioEvent.Post(m_fireball.gameObject);
			m_fireball.SetFireFromSkySpell(this);
		}

		public void OnFireballHit() {
			if (PhotonNetwork.isMasterClient) {
				try {
					var pos = transform.position;
					EntityManager.Instance.MapEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), pos,
						SpellBattleStats.Radius,
						entity => {
							float damage = 0.0f;
							bool isTower = entity.IsA( EntityType.Tower );
							if (entity.IsA( EntityType.Unit )) {
								damage = SpellBattleStats.UnitDamage;
							}
							else if (isTower) {
								damage = SpellBattleStats.TowerDamage;
							}
							entity.TakeDamage(OwnerGod, pos, damage, true, SpellBattleStats.Radius,
								ExplosiveForce, EntityType.Invalid, false, null, false );

							if (entity.IsDestroyed() && isTower && entity.IsA( EntityType.Tower ) ) {
								// Only the master runs this damage pass, so an owner is awarded
								// here only when that owner is the master's local player; any
								// other owner is told by RPC.
								if (OwnerGod == Player.LocalPlayer.God) {
									AchievementManager.Instance.FireFlagTowerByFireball();
								}
								else {
									// send RPC
									_sendRPC( (byte)FireFromSkyRPC.TowerDestroyedBySpell );
								}
							}
						}, EntityType.Unit | EntityType.Tower);
				}
				finally {
					Destroy( gameObject );
				}
			}
		}

		private Vector3 _chooseRandomStartingPositionForFireball() {
			return transform.position + new Vector3(0f, DropHeight, 0f);
		}

		protected override bool _onRPCEvent( byte eventId, RALRENOR.OptNet.GameNetReader data ) {
			if (base._onRPCEvent( eventId, data ))
				return true;

			var rpcType = (FireFromSkyRPC)eventId;
			switch (rpcType) {
				case FireFromSkyRPC.TowerDestroyedBySpell:
					if (OwnerGod == Player.LocalPlayer.God) {
						AchievementManager.Instance.FireFlagTowerByFireball();
					}
					return true;
			}

			return false;
		}
	}
}
