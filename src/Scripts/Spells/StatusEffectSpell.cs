/*
 * Applies enemy and friendly status effect clones once to entities around the spell as soon as its
 * owner god is known, then lives for DestroyDelay seconds. Awake clones the configured effects and
 * Start gives them the spell's status stats. The first Update with an OwnerGod adds them to
 * qualifying units and towers of the opponent and of the owner, and has the master trigger the
 * cast visual.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.Entities;

namespace RALRENOR {
	public class StatusEffectSpell : Spell {
		[TitleAttribute("StatusEffectSpell")]
		public StatusEffect EnemyStatus;
		public StatusEffect FriendlyStatus;
		public bool IgnoreInvulnerability = false;
		public GameObject CastPrefab;
		public Quaternion CastPrefabRotation;
		public Vector3 CastPrefabPosOffset;
		public bool IsCylinder = true;
		public float DestroyDelay = 1.0f;
		// some extra height off the map
		public float VisualHeightOffset;

		private bool m_hasStarted = false;

		private StatusEffect m_friendlyStatusEffectInstance = null;
		private StatusEffect m_enemyStatusEffectInstance = null;

		public override void Awake() {
			base.Awake();
			// The lifetime starts counting at Awake, not when the effects are applied.
			Destroy(gameObject, DestroyDelay);
			if (EnemyStatus) {
				m_enemyStatusEffectInstance = Instantiate(EnemyStatus, transform);
			}
			if (FriendlyStatus) {
				m_friendlyStatusEffectInstance = Instantiate(FriendlyStatus, transform);
			}
		}

		public virtual void Start() {
			// Runs after Awake, so the effect clones exist and SpellStatusStats already holds the
			// copied battle stats.
			if (m_enemyStatusEffectInstance) {
				m_enemyStatusEffectInstance.SetEnemyStatusStats( SpellStatusStats );
			}
			if (m_friendlyStatusEffectInstance) {
				m_friendlyStatusEffectInstance.SetFriendlyStatusStats( SpellStatusStats );
			}
		}

		public override void Update() {
			base.Update();

			// used to wait until gods are set
			if (!m_hasStarted && OwnerGod != null) {
				// offset to a point where units or towers are
				Vector3 pos = transform.position + new Vector3(0, VisualHeightOffset, 0);
				// This runs only once, guarded by m_hasStarted, so entities that arrive later
				// aren't affected.
				if (m_enemyStatusEffectInstance != null) {
					List<Entity> enemyEntities = EntityManager.Instance.GetEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), pos, SpellBattleStats.Radius, EntityType.Unit | EntityType.Tower, 0.0f, _isValidEntity, !IsCylinder);
					for (int i = 0; i < enemyEntities.Count; i ++) {
						enemyEntities[i].AddStatusEffect(m_enemyStatusEffectInstance, EntityType.Invalid);
					}
				}
				if (m_friendlyStatusEffectInstance != null) {
					List<Entity> friendlyEntities = EntityManager.Instance.GetEntitiesOfGodWithinRange(OwnerGod, pos, SpellBattleStats.Radius, EntityType.Unit | EntityType.Tower, 0.0f, _isValidEntity, !IsCylinder);
					for (int i = 0; i < friendlyEntities.Count; i++) {
						friendlyEntities[i].AddStatusEffect(m_friendlyStatusEffectInstance, EntityType.Invalid);
					}
				}

				m_hasStarted = true;

				// add prefab visual
				if (PhotonNetwork.isMasterClient && CastPrefab != null) {
					// Only the master triggers it, by the prefab's name, using the offset and
					// rotation that subclasses may adjust in _godsReadyCallback.
					ExplosionManager.Instance.TriggerExplosion(CastPrefab.name,
						pos + CastPrefabPosOffset, CastPrefabRotation);
				}
			}
		}

		private bool _isValidEntity (Entity entity) {
			// Unlike StatusEffectArea's filter, this one doesn't check whether units fly.
			return (IgnoreInvulnerability || !entity.Modifiers.Invulnerable) && !entity.KeywordStats.IgnoreAllEffectsAndSpells;
		}
	}
}
