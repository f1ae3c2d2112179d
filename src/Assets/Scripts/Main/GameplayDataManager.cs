/*
 * Holds the game's CommonData and, when OnGoogleSheetsDataRetrieved runs, copies spreadsheet
 * numbers into each entity's per-level battle stats and each spell's stats. Awake publishes the
 * single scene instance through Instance and then initialises Data. OnGoogleSheetsDataRetrieved
 * walks Data.EntityData first. Each entry pulls its own sheet stats, and the type of its first
 * prefab decides whether Entity or Spell battle stats are copied by spreadsheet name.
 * Data.ExtraEntities get the Entity copy next, and the static OnDataUpdated event is raised last.
 * SetOnDataRetrieved lets callers hook a single callback onto GoogleSheetDatabase's retrieval
 * event.
 */
using System;
using UnityEngine;

using RALRENOR.Entities;
using RALRENOR.Units.Data;

namespace RALRENOR
{
	public class GameplayDataManager : MonoBehaviour
	{
		/// <summary>
		/// The game-wide data container: Awake calls its Init, and the stat refresh reads its
		/// EntityData and ExtraEntities lists.
		/// </summary>
		public CommonData Data;

		/// <summary>
		/// Stays null until the first instance's Awake runs.
		/// </summary>
		public static GameplayDataManager Instance { get; private set; }

		public void Awake()
		{
			// A second instance throws before reaching the assignment below, so the first instance
			// registered stays in Instance.
			if (Instance != null)
			{
				throw new System.Exception("More than one GameplayDataManager in the scene.  Like the highlander, there can be only one!");
			}

			Instance = this;
			// Init runs after Instance is assigned, so code reached from Init can already use
			// GameplayDataManager.Instance.
			Data.Init();
		}

		public void SetOnDataRetrieved(Action action)
		{
			GoogleSheetDatabase.ClearOnDataRetrieved();
			GoogleSheetDatabase.OnDataRetrieved += action;
		}

		public void OnGoogleSheetsDataRetrieved(bool addPrefix, bool saveAssets)
		{
			for (int i = 0, n = Data.EntityData.Count; i < n; i++)
			{
				// Null slots are skipped. Only the first prefab of an entry decides between the
				// Entity and Spell paths, and a prefab that is neither only gets
				// GetStatsFromGoogleSheets.
				if (Data.EntityData[i] != null)
				{
					Data.EntityData[i].GetStatsFromGoogleSheets(saveAssets);

					var netEntity = Data.EntityData[i].EntityPrefabs[0];
					if (netEntity is Entity)
	                {
		                var entity = netEntity as Entity;

						_assignBattleStatsEntity(entity, entity.SpreadsheetName, saveAssets);
					}
	                else if (netEntity is Spell)
	                {
		                var spell = netEntity as Spell;
		                _assignBattleStatsSpell(spell, spell.GoogleSheetSpellName, saveAssets);
					}
				}
			}

			// Extra entities get only the battle-stats copy, without the per-entry
			// GetStatsFromGoogleSheets step used above.
			for (int i = 0, n = Data.ExtraEntities.Count; i < n; i++)
			{
				var entity = Data.ExtraEntities[i];
				_assignBattleStatsEntity(entity, entity.SpreadsheetName, saveAssets);
			}

			// Raised once per refresh, after every entity and spell above has been written, so
			// listeners see the new values.
			if (OnDataUpdated != null)
			{
				OnDataUpdated.Invoke();
			}
		}

		/// <summary>
		/// Copies spreadsheet row i into entity.AllBattleStats.BattleStats[i] for each row
		/// returned, so row order must match level order. A null lookup result leaves the entity
		/// untouched.
		/// </summary>
		private void _assignBattleStatsEntity(Entity entity, string spreadSheetName, bool saveAssets = true)
		{
			var battleStats = GoogleSheetDatabase.GetBattleStatsForEntity(spreadSheetName);

			if (battleStats == null)
				return;

			for (int i = 0; i < battleStats.Count; i++)
			{
				var currentUnitStats = entity.AllBattleStats.BattleStats[i];

				// The result of SetOverrides is stored back into the list before any field is
				// read, so every value copied below comes from the overridden row.
				battleStats[i] = battleStats[i].SetOverrides();
				// Single sheet values feed both ends of a min/max pair and collapse the range; for
				// example, a UnitAttackStrength of 12 gives Min = Max = 12, and Speed is handled
				// the same way further down.
				currentUnitStats.UnitAttackStrengthMin = currentUnitStats.UnitAttackStrengthMax = battleStats[i].UnitAttackStrength;
				currentUnitStats.TowerAttackStrengthMin = currentUnitStats.TowerAttackStrengthMax = battleStats[i].TowerAttackStrength;
				currentUnitStats.TimeBetweenAttacksMin = battleStats[i].TimeBetweenAttacksMin;
				currentUnitStats.TimeBetweenAttacksMax = battleStats[i].TimeBetweenAttacksMax;
				currentUnitStats.TimeToFirstAttacksMin = battleStats[i].TimeToFirstAttackMin;
				currentUnitStats.TimeToFirstAttacksMax = battleStats[i].TimeToFirstAttackMax;
				// Source and target names differ here: UnitAttackRange fills the unit max range,
				// AttackMinRange the tower min range and UnitTowerAttackRange the tower max range.
				currentUnitStats.UnitAttackMinRange = battleStats[i].UnitAttackMinRange;
				currentUnitStats.UnitAttackMaxRange = battleStats[i].UnitAttackRange;
				currentUnitStats.TowerAttackMinRange = battleStats[i].AttackMinRange;
				currentUnitStats.TowerAttackMaxRange = battleStats[i].UnitTowerAttackRange;
				currentUnitStats.UnitEngagementRange = battleStats[i].UnitEngagementRange;
				currentUnitStats.UnitChargeRange = battleStats[i].UnitChargeRange;
				currentUnitStats.UnitChargeRangeMin = battleStats[i].UnitChargeRangeMin;
				currentUnitStats.UnitChargeCooldown = battleStats[i].UnitChargeCooldown;
				currentUnitStats.MinSpeed = currentUnitStats.MaxSpeed = battleStats[i].Speed;
				currentUnitStats.DamageRadius = battleStats[i].DamageRadius;
				currentUnitStats.ChargeModifier = battleStats[i].ChargeModifier;
				currentUnitStats.MaxHealth = battleStats[i].Health;
				currentUnitStats.StartHealth = battleStats[i].StartHealth;
				currentUnitStats.TurnSpeed = battleStats[i].TurnSpeed;
				currentUnitStats.FlightTurnSpeed = battleStats[i].FlightTurnSpeed;
				currentUnitStats.DeathExplosionDamage = battleStats[i].DeathExplosionDamage;
				currentUnitStats.DeathExplosionRange = battleStats[i].DeathExplosionRange;
				currentUnitStats.ExplosiveForce = battleStats[i].ExplosiveForce;
				currentUnitStats.FootprintRange = battleStats[i].Footprint;
				currentUnitStats.MinionSpawnCap = battleStats[i].MinionSpawnCap;
				currentUnitStats.MinionSpawnTime = battleStats[i].MinionSpawnTime;
				currentUnitStats.NumUses = battleStats[i].NumUses;
				currentUnitStats.ResetTime = battleStats[i].ResetTime;
				currentUnitStats.Permanent = battleStats[i].Permanent;
				currentUnitStats.SecondaryAttackRadius = battleStats[i].SecondaryAttackRadius;
				currentUnitStats.SecondaryAttackRange = battleStats[i].SecondaryAttackRange;
				currentUnitStats.SecondaryAttackStartup = battleStats[i].SecondaryAttackTimeToFirst;
				currentUnitStats.SecondaryAttackStrength = battleStats[i].SecondaryAttackStrength;
				currentUnitStats.SecondaryAttackTime = battleStats[i].SecondaryAttackTimeBetween;
				currentUnitStats.HealthDrainMax = battleStats[i].HealthDrainMax;
				currentUnitStats.HealthDrainTime = battleStats[i].HealthDrainTime;
				currentUnitStats.RadiusIncreaseMin = battleStats[i].RadiusIncreaseMin;
				currentUnitStats.RadiusIncreaseMax = battleStats[i].RadiusIncreaseMax;
				currentUnitStats.RadiusIncreaseTime = battleStats[i].RadiusIncreaseTime;
				currentUnitStats.ChannelingOffset = battleStats[i].ChannelingOffset;
				currentUnitStats.EnragePercentTaken = battleStats[i].EnragePercentTaken;
				currentUnitStats.EnrageDamageIncrease = battleStats[i].EnrageDamageIncrease;
				currentUnitStats.EnrageMovement = battleStats[i].EnrageMovement;
				currentUnitStats.EnrageAttackSpeed = battleStats[i].EnrageAttackSpeed;
				currentUnitStats.MaxTargets = battleStats[i].MaxTargets;
				currentUnitStats.ManaPerUnit = battleStats[i].ManaPerUnit;
				currentUnitStats.StatusEffectDuration = battleStats[i].StatusEffectDuration;

				// Every level takes its unit name from level 0 rather than from its own sheet row.
				currentUnitStats.GoogleSheetUnitName = entity.AllBattleStats.BattleStats[0].GoogleSheetUnitName;
				// A missing LevelUpFunction is stored as an empty string, so readers never see
				// null.
				currentUnitStats.LevelUpFunction = battleStats[i].LevelUpFunction != null ? battleStats[i].LevelUpFunction : "";
				currentUnitStats.ExpKillModifier = battleStats[i].ExpKillModifier;
				currentUnitStats.ExpDamageModifier = battleStats[i].ExpDamageModifier;

				currentUnitStats.CocoonHealth = battleStats[i].CocoonHealth;
				currentUnitStats.RespawnTime = battleStats[i].RespawnTime;

				currentUnitStats.FiringTimer = battleStats[i].FiringTimer;
			}
		}

		/// <summary>
		/// GetBattleStatsForSpell returns a nullable value, and null leaves the spell unchanged.
		/// Otherwise eight combat values and the spell's name are written onto
		/// spell.SpellBattleStats.
		/// </summary>
		private void _assignBattleStatsSpell(Spell spell, string spreadSheetName, bool saveAssets = true)
		{
			var battleStats = GoogleSheetDatabase.GetBattleStatsForSpell(spreadSheetName);

			if (battleStats == null)
				return;

			var spellStats = spell.SpellBattleStats;
			Instantiate(spellStats);

			spellStats.Armor = battleStats.Value.Armor;
			spellStats.DamageOverTime = battleStats.Value.DamageOverTime;
			spellStats.Heal = battleStats.Value.Heal;
			spellStats.Duration = battleStats.Value.Duration;
			spellStats.Radius = battleStats.Value.Radius;
			spellStats.Slow = battleStats.Value.Slow;
			spellStats.TowerDamage = battleStats.Value.TowerDamage;
			spellStats.UnitDamage = battleStats.Value.UnitDamage;
			spellStats.GoogleSheetSpellName = spell.GoogleSheetSpellName;
		}

		/// <summary>
		/// Static, so listeners can subscribe before any GameplayDataManager exists.
		/// </summary>
		public static event System.Action OnDataUpdated;
	}
}
