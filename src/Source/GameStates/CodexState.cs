/*
 * Shows the codex navigation page as a game state, and converts raw unit and spell battle stats
 * into the numbers the codex displays. On its first entry the state builds the navigation
 * controller once, registers its back and tutorial handlers, and loads the main page data. Every
 * entry then pushes that same controller onto the shared paper scroll. The static GetStatValue
 * overloads map a stat kind to a display value. Health, damage and armor values are multiplied by
 * 10, distances and speeds by 20, and times are returned raw. Rates are reciprocals of times, and
 * minion stats recurse into the summoned minion's battle stats at the same level.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Net;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Achievement;
using RALRENOR.Units.Data;

namespace RALRENOR.GameStates
{
    public class CodexState : GameState
    {
        /// <summary>
        /// Page data fed to the navigation controller only once, when the controller is first
        /// created.
        /// </summary>
        public CodexDataNavigation MainPageData;
        public CodexNavPageController NavControllerPrefab;
        public CodexStatPageController UnitStatsControllerPrefab;
        public CodexStatPageController SpellTowerStatsControllerPrefab;
        public CodexInfoPageController InfoPagePrefab;

        /// <summary>
        /// State switched to when the codex's back button is pressed.
        /// </summary>
        public GameState ReturnState;

        /// <summary>
        /// State switched to when the codex's tutorial button is pressed.
        /// </summary>
        public GameState TutorialState;

        /// <summary>
        /// Scale applied to health, damage and armor values before display, e.g. a MaxHealth of 12
        /// shows as 120.
        /// </summary>
        public const float HEALTH_MULTIPLIER = 10f;
        /// <summary>
        /// Scale applied to ranges, radii and speeds before display, e.g. an attack range of 1.5
        /// shows as 30.
        /// </summary>
        public const float DISTANCE_MULTIPLIER = 20f;
        
        /// <summary>
        /// Created on first entry and reused on every later entry, so its event handlers are
        /// registered only once.
        /// </summary>
        private CodexNavPageController m_controller;
        /// <summary>
        /// Built once alongside the controller from that controller and the shared paper scroll,
        /// and held for as long as this state lives.
        /// </summary>
        private CodexHandlers m_codexHandler;

        protected override void _onEnterState ()
        {
            // Setup runs only when no controller exists, so re-entering the state neither
            // duplicates handlers nor reloads the page data.
            if (m_controller == null)
            {
                m_controller = Instantiate(NavControllerPrefab);
                m_controller.AddEventHandler(CodexNavPageController.Event.BackButtonPressed, _onMainBackPressed);
                m_controller.AddEventHandler(CodexNavPageController.Event.TutorialPressed, _onTutorialPressed);
                // The handler object is created from the controller before the controller is
                // filled from MainPageData.
                m_codexHandler = new CodexHandlers(m_controller,MainUI.Instance.PaperScroll);
                m_controller.SetupFromData(MainPageData);
                m_controller.TutorialButton.gameObject.SetActive(true);
            }
            // Pushed on every entry, including when the controller is the reused instance from an
            // earlier visit.
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        private void _onMainBackPressed (Controller source)
        {
            // The controller outlives the state's active period, so presses that arrive while this
            // state's object is inactive are ignored.
            if (!gameObject.activeInHierarchy)
                return;



            // Leaves the state first, then removes the codex page from the paper scroll.
            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage();
        }

        private void _onTutorialPressed (Controller source)
        {

            // Unlike the back path, this neither checks the active flag nor pops the page, so the
            // codex page stays on the paper scroll.
            ParentState.SwitchState(TutorialState);
        }
        #region Static Stuff

        /// <summary>
        /// Unit overload: most stats are read from statsToTakeFrom, while spawn cost, reserve and
        /// prefab-based values come from unitData. level selects the minion's battle-stat row, and
        /// minionEntity replaces the first prefab in the DPS formulas. Stat kinds with no case
        /// return 0.
        /// </summary>
        public static float GetStatValue(CodexDataUnit.Stats statType, Units.Data.UnitBattleStats statsToTakeFrom, ChooserWidgetElementData unitData, int level =0, Entity minionEntity = null)
        {
            /** All the different types of unit stats we want to display */
            switch(statType)
            {
                // Damage values use the health scale, e.g. a minimum attack of 3 displays as 30.
                case CodexDataUnit.Stats.UnitAttackStrengthMin:
                    return statsToTakeFrom.UnitAttackStrengthMin * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.UnitAttackStrengthMax:
                    return statsToTakeFrom.UnitAttackStrengthMax * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.TowerAttackStrengthMin:
                    return statsToTakeFrom.TowerAttackStrengthMin * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.TowerAttackStrengthMax:
                    return statsToTakeFrom.TowerAttackStrengthMax * HEALTH_MULTIPLIER;
                // Attack speed is attacks per second, the reciprocal of time between attacks, e.g.
                // 0.5 s gives 2.
                case CodexDataUnit.Stats.AttackSpeedMin:
                    return 1f / statsToTakeFrom.TimeBetweenAttacksMin;
                case CodexDataUnit.Stats.AttackSpeedMax:
                    return 1f / statsToTakeFrom.TimeBetweenAttacksMax;
                // Time values are shown unscaled.
                case CodexDataUnit.Stats.TimeToFirstAttacksMin:
                    return statsToTakeFrom.TimeToFirstAttacksMin;
                case CodexDataUnit.Stats.TimeToFirstAttacksMax:
                    return statsToTakeFrom.TimeToFirstAttacksMax;
                // Ranges use the distance scale, e.g. 2 displays as 40.
                case CodexDataUnit.Stats.UnitAttackMinRange:
                    return statsToTakeFrom.UnitAttackMinRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.UnitAttackMaxRange:
                    return statsToTakeFrom.UnitAttackMaxRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.TowerAttackMinRange:
                    return statsToTakeFrom.TowerAttackMinRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.TowerAttackMaxRange:
                    return statsToTakeFrom.TowerAttackMaxRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.UnitChargeRange:
                    return statsToTakeFrom.UnitChargeRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.UnitChargeRangeMin:
                    return statsToTakeFrom.UnitChargeRangeMin * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.UnitChargeCooldown:
                    return statsToTakeFrom.UnitChargeCooldown;
                // Movement speeds use the distance scale like ranges.
                case CodexDataUnit.Stats.MinSpeed:
                    return statsToTakeFrom.MinSpeed * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.MaxSpeed:
                    return statsToTakeFrom.MaxSpeed * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.MaxHealth:
                    return statsToTakeFrom.MaxHealth * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.TurnSpeed:
                    return statsToTakeFrom.TurnSpeed;
                case CodexDataUnit.Stats.StartHealth:
                    return statsToTakeFrom.StartHealth * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.DamageRadius:
                    return statsToTakeFrom.DamageRadius * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.ChargeModifier:
                    return statsToTakeFrom.ChargeModifier;
                case CodexDataUnit.Stats.DeathExplosionDamage:
                    return statsToTakeFrom.DeathExplosionDamage * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.DeathExplosionRange:
                    return statsToTakeFrom.DeathExplosionRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.ExplosionForce:
                    return statsToTakeFrom.ExplosiveForce;
                case CodexDataUnit.Stats.FootprintRange:
                    return statsToTakeFrom.FootprintRange * DISTANCE_MULTIPLIER;
                // A count, returned without scaling.
                case CodexDataUnit.Stats.MinionSpawnCap:
                    return statsToTakeFrom.MinionSpawnCap;
                // Spawn rate is minions per second, e.g. a spawn time of 4 gives 0.25.
                case CodexDataUnit.Stats.MinionSpawnRate:
                    return 1.0f / statsToTakeFrom.MinionSpawnTime;
                case CodexDataUnit.Stats.NumUses:
                    return statsToTakeFrom.NumUses;
                case CodexDataUnit.Stats.ResetTime:
                    return statsToTakeFrom.ResetTime;
                case CodexDataUnit.Stats.SecondaryAttackStrength:
                    return statsToTakeFrom.SecondaryAttackStrength * HEALTH_MULTIPLIER;
                case CodexDataUnit.Stats.SecondaryAttackTime:
                    return statsToTakeFrom.SecondaryAttackTime;
                case CodexDataUnit.Stats.SecondaryAttackStartup:
                    return statsToTakeFrom.SecondaryAttackStartup;
                case CodexDataUnit.Stats.SecondaryAttackRange:
                    return statsToTakeFrom.SecondaryAttackRange * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.SecondaryAttackRadius:
                    return statsToTakeFrom.SecondaryAttackRadius * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.HealthDrainMax:
                    return statsToTakeFrom.HealthDrainMax;
                case CodexDataUnit.Stats.HealthDrainTime:
                    return statsToTakeFrom.HealthDrainTime;
                case CodexDataUnit.Stats.RadiusIncreaseMin:
                    return statsToTakeFrom.RadiusIncreaseMin* DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.RadiusIncreaseMax:
                    return statsToTakeFrom.RadiusIncreaseMax * DISTANCE_MULTIPLIER;
                case CodexDataUnit.Stats.RadiusIncreaseTime:
                    return statsToTakeFrom.RadiusIncreaseTime;
                // Read from the chooser data rather than the battle stats.
                case CodexDataUnit.Stats.SpawnCost:
                    return unitData.SpawnCost;
                // Reserve is total population divided by units per spawn, e.g. 12 / 3 gives 4.
                case CodexDataUnit.Stats.MaxReserve:
                    return unitData.MaxPopulation / unitData.NumUnits;
                // The minion is taken from the SummonProperties on the first entity prefab. Its
                // MaxHealth is computed by recursing with that minion's battle stats at the same
                // level. It returns 0 when no minion is set.
                case CodexDataUnit.Stats.MinionHealth:
                    Entity spawnedEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (spawnedEntity != null)
                    {
                        // unitData is passed as null, so the recursive stat must be one that reads
                        // only the battle stats.
                        return GetStatValue(CodexDataUnit.Stats.MaxHealth, spawnedEntity.AllBattleStats.BattleStats[level], null, level);
                    }
                    return 0.0f;
                case CodexDataUnit.Stats.MinionTroopAttack:
                    Entity spawnedTroopEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (spawnedTroopEntity != null)
                    {
                        return GetStatValue(CodexDataUnit.Stats.UnitAttackStrengthMax, spawnedTroopEntity.AllBattleStats.BattleStats[level], null, level);
                    }
                    return 0.0f;
                case CodexDataUnit.Stats.MinionTowerAttack:
                    Entity spawnedTowerEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (spawnedTowerEntity != null)
                    {
                        return GetStatValue(CodexDataUnit.Stats.TowerAttackStrengthMax, spawnedTowerEntity.AllBattleStats.BattleStats[level], null, level);
                    }
                    return 0.0f;
                // The DPS recursions also pass the minion as minionEntity, because their branch
                // would otherwise read the prefab from unitData, which is null here.
                case CodexDataUnit.Stats.MinionUnitDPS:
                    Entity spawnedUnitDPSEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (spawnedUnitDPSEntity != null)
                    {
                        return GetStatValue(CodexDataUnit.Stats.UnitDPS, spawnedUnitDPSEntity.AllBattleStats.BattleStats[level], null, level, spawnedUnitDPSEntity);
                    }
                    return 0.0f;
                case CodexDataUnit.Stats.MinionTowerDPS:
                    Entity spawnedTowerDPSEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (spawnedTowerDPSEntity != null)
                    {
                        return GetStatValue(CodexDataUnit.Stats.TowerDPS, spawnedTowerDPSEntity.AllBattleStats.BattleStats[level], null, level, spawnedTowerDPSEntity);
                    }
                    return 0.0f;
                case CodexDataUnit.Stats.MinionAttackRate:
                    Entity spawnedMinionAttackEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (spawnedMinionAttackEntity != null)
                    {
                        return GetStatValue(CodexDataUnit.Stats.AttackSpeedMax, spawnedMinionAttackEntity.AllBattleStats.BattleStats[level], null, level, spawnedMinionAttackEntity);
                    }
                    return 0.0f;
                case CodexDataUnit.Stats.MinionMovement:
                    Entity MinionMovementEntity = (Entity)unitData.EntityPrefabs[0].GetComponent<SummonProperties>().Minion;
                    if (MinionMovementEntity != null)
                    {
                        return GetStatValue(CodexDataUnit.Stats.MaxSpeed, MinionMovementEntity.AllBattleStats.BattleStats[level], null, level, MinionMovementEntity);
                    }
                    return 0.0f;
                // The witch's skull projectile speed is scaled as a distance; it is 0 when the
                // first prefab has no Witch component.
                case CodexDataUnit.Stats.WitchProjectileSpeed:
                    Witch witchEntity = unitData.EntityPrefabs[0].GetComponent<Witch>();
                    if (witchEntity)
                        return witchEntity.ProjectilePrefab.GetComponent<Projectiles.WitchSkull>().FlySpeed * DISTANCE_MULTIPLIER;
                    return 0.0f;
                // Damage over time comes from the unit's attack status effect modifier; it is 0
                // when the first prefab is not a Unit.
                case CodexDataUnit.Stats.EffectDoT:
                    Unit attackingUnit = unitData.EntityPrefabs[0] as Unit;
                    if (attackingUnit)
                        return attackingUnit.AttackStatusEffect.GetModifierValue(AttributeModifier.ModifierType.DamageOverTime);
                    return 0.0f;
                case CodexDataUnit.Stats.MaxTargets:
                    return statsToTakeFrom.MaxTargets;
                // Damage per second is strength × 10 / (time between attacks + primary animation
                // offset), e.g. strength 4, time 1.5, offset 0.5 gives 4 × 10 / 2 = 20.
                case CodexDataUnit.Stats.UnitDPS:
                    // A minion passed in takes precedence over the first prefab of unitData.
                    Entity unitEntity = minionEntity;
                    if (unitEntity == null)
                    {
                        unitEntity = (Entity)unitData.EntityPrefabs[0];
                    }
                    if (unitEntity)
                        return 1 / (statsToTakeFrom.TimeBetweenAttacksMax + unitEntity.PrimaryAttackAnimationOffset) * statsToTakeFrom.UnitAttackStrengthMax * HEALTH_MULTIPLIER;                        
                    return 0f;
                // Tower DPS is strength × 10 / time between attacks, with no animation offset
                // added, e.g. strength 5, time 2 gives 25.
                case CodexDataUnit.Stats.TowerDPS:
                    Entity towerentity = minionEntity;
                    if (towerentity == null)
                    {
                        towerentity = (Entity)unitData.EntityPrefabs[0];
                    }
                     if (towerentity)
                        return 1 / (statsToTakeFrom.TimeBetweenAttacksMax) * statsToTakeFrom.TowerAttackStrengthMax * HEALTH_MULTIPLIER;

                    return 0f;
                // Same shape as UnitDPS but uses the secondary attack time, secondary animation
                // offset and secondary strength.
                case CodexDataUnit.Stats.SecondaryAttackDPS:
                    Entity secondaryEntity = minionEntity;
                    if (secondaryEntity == null)
                    {
                        secondaryEntity = (Entity)unitData.EntityPrefabs[0];
                    }
                    if (secondaryEntity)
                        return 1 / (statsToTakeFrom.SecondaryAttackTime + secondaryEntity.SecondaryAttackAnimationOffset) * statsToTakeFrom.SecondaryAttackStrength * HEALTH_MULTIPLIER;
                    return 0f;
                // Converts a fraction to a percentage, e.g. 0.25 shows as 25.
                case CodexDataUnit.Stats.EnrageDamageTaken:

                    return statsToTakeFrom.EnragePercentTaken * 100f;
                // For example, damage 0.2 and speed 0.1 give (1.2 × 1.1 − 1) × 100 = 32.
                case CodexDataUnit.Stats.EnrageAttackIncrease:
                    //multiply the specified damage and speed modifiers (0.2f = 20% increase) and subtract one to remove the raw normal stat number
                    return ((1 + statsToTakeFrom.EnrageDamageIncrease) * (1 + statsToTakeFrom.EnrageAttackSpeed) - 1) * 100;
                // A fraction shown as a percentage, like the other enrage stats.
                case CodexDataUnit.Stats.EnrageMovementIncrease:
                    return statsToTakeFrom.EnrageMovement * 100;
                case CodexDataUnit.Stats.StatusEffectDuration:
                    return statsToTakeFrom.StatusEffectDuration;
                case CodexDataUnit.Stats.ManaToRestore:
                    return statsToTakeFrom.ManaPerUnit;
                case CodexDataUnit.Stats.RespawnTime:
                    return statsToTakeFrom.RespawnTime;
                case CodexDataUnit.Stats.CocoonHealth:
                    return statsToTakeFrom.CocoonHealth * HEALTH_MULTIPLIER;
                // Unhandled stat kinds display as 0.
                default:
                    return 0.0f;
             }
        }

        /// <summary>
        /// Spell overload: effect values come from the prefab's SpellBattleStats with the same
        /// scales as units. Recharge, cost and use count come from the chooser data, unscaled.
        /// Unhandled kinds return 0.
        /// </summary>
        public static float GetStatValue(CodexDataSpell.Stats statType, Spell spellPrefab, ChooserWidgetElementData spellData)
        {
            switch (statType)
            {
                case CodexDataSpell.Stats.DamageRadius:
                    return spellPrefab.SpellBattleStats.Radius * DISTANCE_MULTIPLIER;
                case CodexDataSpell.Stats.UnitDamageAmount:
                    return spellPrefab.SpellBattleStats.UnitDamage * HEALTH_MULTIPLIER;
                case CodexDataSpell.Stats.TowerDamageAmount:
                    return spellPrefab.SpellBattleStats.TowerDamage * HEALTH_MULTIPLIER;
                // Duration and EffectDuration both read the same Duration field.
                case CodexDataSpell.Stats.Duration:
                    return spellPrefab.SpellBattleStats.Duration;
                case CodexDataSpell.Stats.EffectDuration:
                    return spellPrefab.SpellBattleStats.Duration;
                case CodexDataSpell.Stats.EffectArmor:
                    return spellPrefab.SpellBattleStats.Armor * HEALTH_MULTIPLIER;
                case CodexDataSpell.Stats.EffectSlow:
                    return spellPrefab.SpellBattleStats.Slow;
                case CodexDataSpell.Stats.EffectDoT:
                    return spellPrefab.SpellBattleStats.DamageOverTime * HEALTH_MULTIPLIER;
                // Chooser-data values are returned as stored.
                case CodexDataSpell.Stats.RechargeTime:
                    return spellData.RechargeTime;
                case CodexDataSpell.Stats.SpawnCost:
                    return spellData.SpawnCost;
                case CodexDataSpell.Stats.Uses:
                    return spellData.LimitedUsesNum;
                // Only fortify spells whose spawned entity is a Unit yield DPS. The value is the
                // spawned unit's current strength / time between attacks × 10, with no animation
                // offset, e.g. 3 / 1.5 × 10 = 20.
                case CodexDataSpell.Stats.UnitDPS:
                    FortifySpell fortifySpell = spellPrefab.GetComponent<FortifySpell>();
                    if (fortifySpell)
                    {
                        Unit unit = fortifySpell.SpawnedEntity as Units.Unit;
                        if(unit!=null)
                        return unit.CurrentBattleStats.UnitAttackStrengthMax / unit.CurrentBattleStats.TimeBetweenAttacksMax * HEALTH_MULTIPLIER;
                    }
                    return 0.0f;

                default:
                    return 0.0f;
            }
        }
        #endregion
    }
}
