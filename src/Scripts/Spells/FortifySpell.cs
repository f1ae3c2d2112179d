/*
 * On the master client, fortifies the owner god's towers as a delayed pulse spreads. After
 * PulseDelay the pulse visual starts and the owner's towers within the spell radius are collected.
 * Each frame, every collected tower inside the pulse's current radius gets a SpawnedEntity spawned
 * at it, may be healed, and is dropped from the list. The object destroys itself once the pulse
 * has started and then stopped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;
using RALRENOR.Net;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Util;
using ExitGames.Client.Photon;

namespace RALRENOR {
	public class FortifySpell : StatusEffectSpell {
		[TitleAttribute("Fortify")]
		public NetEntity SpawnedEntity;
		public bool HealAffectsStrongholds;
		public float HammerRotationY;
		public float HammerHeight;

		public float SpawnHeight = 1.7f;
		public float PulseDelay = 1.0f;

		public PulseVisual PulseVisual;

		private Entity m_lastTower;
		private List<Tower> m_towersInRange;
		private DelayedActionHandler m_actionHandler = new DelayedActionHandler();
		private bool m_pulseStarted = false;

		public override void Start() {
			base.Start();
			PulseVisual.Setup(SpellBattleStats.Radius);
		}

		protected override void _godsReadyCallback() {
			base._godsReadyCallback();

			// override spawn parameters
			if (!OwnerGod) {
				return;
			}
			float rotY = HammerRotationY + OwnerGod.transform.rotation.eulerAngles.y;
			if (rotY > 180.0f) {
				rotY -= 360.0f;
			}
			if (rotY < 180.0f) {
				rotY += 360.0f;
			}
			CastPrefabRotation = Quaternion.Euler(0.0f, rotY, 0.0f);
			// Spell.Update calls this before StatusEffectSpell.Update's one-time cast visual, and
			// only once because the base then sets m_hasInstantiated, so the height is added a
			// single time.
			CastPrefabPosOffset += Vector3.up * HammerHeight;

			var spellPos = transform.position;
			if (PhotonNetwork.isMasterClient) {
				m_actionHandler.Add(() => {
					PulseVisual.Pulse();

					m_towersInRange = new List<Tower>();
					EntityManager.Instance.MapEntitiesOfGodWithinRange(OwnerGod, spellPos, SpellBattleStats.Radius,
						(tower => { m_towersInRange.Add((Tower)tower); }), EntityType.Tower);
				}, PulseDelay);
			}
		}

		public override void Update() {
			base.Update();

			m_actionHandler.UpdateDelayedActions(Time.deltaTime);

			PulseVisual.Update();

			if (PulseVisual.Pulsing) {
				m_pulseStarted = true;
			}

			if (PhotonNetwork.isMasterClient && m_towersInRange != null) {
				// ToList snapshots the matches, so removing from m_towersInRange inside the loop
				// doesn't break the enumeration.
				foreach (var tower in m_towersInRange.Where(_withinRange).ToList()) {
					_AddToTower(tower);
					m_towersInRange.Remove(tower);
				}
			}

			// clean up after finish
			if (!PulseVisual.Pulsing && m_pulseStarted) {
				// m_pulseStarted keeps the object alive during PulseDelay, while Pulsing is still
				// false.
				Destroy(gameObject);
			}
		}

		private bool _withinRange(Tower tower) {
			return MathUtil.WithinDistanceXZ(transform.position, tower.Position, PulseVisual.CurrentRadius);
		}

		private void _AddToTower(Entity tower) {
			var options = new EntitySpawnOptions(SpawnedEntity, tower.Position);
			options.NetId = NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);
			m_lastTower = tower;
			EntityManager.Instance.SpawnEntities(OwnerGod, options, _onUnitsSpawned);
		}

		private void _onUnitsSpawned(GameObject[] units) {
			for (int i = 0; i < units.Length; ++i) {
				var fortifyAttacker = units[i].GetComponent<FortifyAttacker>();
				// m_lastTower is the tower most recently passed to _AddToTower.
				fortifyAttacker.Tower = m_lastTower;
				fortifyAttacker.Position = m_lastTower.Position + Vector3.up * SpawnHeight;
			}

			// heal
			if (SpellBattleStats.Heal > 0.0f) {
				// Strongholds are healed only when HealAffectsStrongholds is set; every other
				// tower is healed whenever Heal is positive.
				if (!(m_lastTower.IsType( EntityType.StrongholdTower ) && !HealAffectsStrongholds)) {
					m_lastTower.Heal( OwnerGod, SpellBattleStats.Heal );
				}
			}
		}
	}
}
