/*
 * Applies one StatusEffect to a chosen god's units and towers inside a circle around where the
 * area started, and keeps that set current as entities enter and leave until the timer runs out or
 * End is called. Awake clones the Status prefab, and Start creates the visual and calls Begin for
 * the first application. Update then adds the effect to newcomers and removes it from leavers each
 * frame. Effects are stripped once, through End or OnDestroy, and the object is destroyed after a
 * delay long enough for an area visual to finish.
 */
using System;
using System.Collections.Generic;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units.Data;
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

namespace RALRENOR {
	public class StatusEffectArea : MonoBehaviour {
		public float Radius = 1.0f;
		public bool Indefinite = false;
		[HideIf("Indefinite")]
		public float Time = 0.0f;
		public bool IgnoreInvulnerability = false;
		// true = flying units are affected as well
		public bool IsCylinder = false;
		public StatusEffect Status;
		public StatusEffectVisual Visual;

		/// <summary>
		/// Entities affected at the previous update, used to find leavers and to remove the effect
		/// at the end.
		/// </summary>
		private List<Entity> m_prevEntities;

		private float m_currentTime;
		private God m_opponentGod;
		private Vector3 m_pos;
		private StatusEffectVisual m_visual;
		private StatusEffect m_effect;
		private bool m_waitingOnDestroy = false;
		private bool m_hasEnded = false;
		private bool m_hasRemovedAllEffects = false;
		private NetEntity m_netEntity;

		private EntityType m_entityType = EntityType.Invalid;

		private void Awake() {
			m_prevEntities = new List<Entity>();
			// Each area owns its clone, parented under it so that it is destroyed along with the
			// area.
			m_effect = Instantiate(Status);
			m_effect.transform.parent = transform;
			m_hasEnded = false;
			m_netEntity = GetComponent<NetEntity>();
			m_entityType = EntityType.Invalid;
		}

		private void Start() {
			m_pos = transform.position;

			// create visuals
			if (Visual != null) {
				m_visual = Instantiate(Visual, transform);
				m_visual.transform.position = transform.position;
			}

			// Start runs after the frame of instantiation, so Time and Radius set right after
			// Instantiate are the values Begin uses.
			Begin();

			m_hasRemovedAllEffects = false;
		}

		public void SetFriendlyStatusStats( StatusEffect.StatusEffectStats statusStats ) {
			m_effect.SetFriendlyStatusStats(statusStats);
		}

		public void SetEnemyStatusStats(StatusEffect.StatusEffectStats statusStats) {
			m_effect.SetEnemyStatusStats(statusStats);
		}

		private void Update() {
			// first update ticking Status effects
			if (m_opponentGod != null && !m_waitingOnDestroy && !m_hasEnded ) {
				var entities = EntityManager.Instance.GetEntitiesOfGodWithinRange(m_opponentGod,
					m_pos, Radius, EntityType.Unit | EntityType.Tower, filter: _isValidEntity );

				for (int i = 0; i < entities.Count; i++) {
					// Adds the effect to newcomers, and re-adds it to entities still inside that
					// no longer have it.
					if (!m_prevEntities.Contains(entities[i]) || !entities[i].HasStatusEffect(m_effect)) {
						entities[i].AddStatusEffect(m_effect, m_entityType);
					}
				}

				for (int i = 0; i < m_prevEntities.Count; i++) {
					var ent = m_prevEntities[i];
					if (ent != null && !entities.Contains(ent) && !ent.IsDestroyed()) {
						ent.RemoveStatusEffect(m_effect);
					}
				}
				m_prevEntities = entities;
			}

			float dt = UnityEngine.Time.deltaTime;
			// The timer counts down even for Indefinite areas, but IsDone ignores it in that case.
			m_currentTime -= dt;

			if (m_visual) {
				m_visual.UpdateVisual(dt, null);
			}

			if (IsDone() && !m_waitingOnDestroy) {
				End();
				m_waitingOnDestroy = true;
				bool destroy = true;
				// networked areas are destroyed by the master client
				if (!PhotonNetwork.isMasterClient && m_netEntity != null) {
					destroy = false;	// NetEntity will destroy automatically
				}
				if (destroy) {
					// for area status effects (e.g. Landslide) that have long visuals
					// continue past the point of removing status effects
					if (Visual != null && Visual is StatusEffectAreaVisual ) {
						// Example: an area visual with EndTime 3 keeps the object for 3 more
						// seconds after the effects are removed.
						Destroy( gameObject, GetEndTime() );
					} else {
						Destroy( gameObject );
					}
				}
			}
		}

		private bool _isValidEntity (Entity entity) {
			UnitKeywordStats stats = entity.KeywordStats;
			if (entity.IsA( EntityType.Unit )) {
				// A unit qualifies unless it is invulnerable (when that isn't ignored), flies
				// while IsCylinder is false, or ignores all effects and spells; a tower only needs
				// to lack that last flag.
				return (IgnoreInvulnerability || !entity.Modifiers.Invulnerable)
					&& (!stats.Flying || IsCylinder) && !stats.IgnoreAllEffectsAndSpells;
			}
			// is tower
			return !stats.IgnoreAllEffectsAndSpells;
		}

		public void SetOpponentGod(God god) {
			m_opponentGod = god;
		}

		public void SetSourceEntityType( EntityType type ) {
			m_entityType = type;
		}

		public bool IsOpponentGodReady() {
			return m_opponentGod != null;
		}

		public void Begin() {
			StatusAreaEffectManager.Instance.Add(this);
			m_currentTime = Time;
			if (m_visual) {
				m_visual.BeginVisual(null, null, this );
			}

			// no need to check status
			if (m_opponentGod != null) {
				var entities = EntityManager.Instance.GetEntitiesOfGodWithinRange(m_opponentGod,
					m_pos, Radius, EntityType.Unit | EntityType.Tower, filter: _isValidEntity);

				for (int i = 0; i < entities.Count; i++) {
					entities[i].AddStatusEffect(m_effect, m_entityType );
				}
				m_prevEntities = entities;
			}
		}

		public void Reset() {
			m_currentTime = Time;
		}

		public bool IsDone() {
			// Example: with Time 4 and not Indefinite, the area is done once 4 seconds of
			// deltaTime have elapsed, or immediately after End.
			return (!Indefinite && m_currentTime <= 0.0f) || m_hasEnded;
		}

		public void End() {
			if (m_hasEnded)
				return;

			StatusAreaEffectManager.Instance.Remove(this);

			if (m_visual) {
				m_visual.EndVisual(null);
			}

			// The flag keeps removal from running a second time when OnDestroy follows End.
			if (!m_hasRemovedAllEffects ) {
				_removeStatusEffects();
				m_hasRemovedAllEffects = true;
			}

			m_hasEnded = true;
		}

		public float GetRemainingTime() {
			return m_currentTime;
		}

		public God GetOpponentGod() {
			return m_opponentGod;
		}

		public void OnDestroy() {
			StatusAreaEffectManager.Instance.Remove(this);

			if (!m_hasRemovedAllEffects) {
				_removeStatusEffects();
				m_hasRemovedAllEffects = true;
			}
		}

		private void _removeStatusEffects() {
			for (int i = 0; i < m_prevEntities.Count; i++) {
				if (m_prevEntities[i] != null) {
					m_prevEntities[i].RemoveStatusEffect(m_effect);
				}
			}
		}

		public float GetEndTime() {
			// extra visuals (e.g. landslide) may have longer run times than the actual spell itself
			if (Visual != null && Visual is StatusEffectAreaVisual ) {
				return ((StatusEffectAreaVisual)Visual).EndTime;
			}
			return 0.0f;
		}
	}
}
