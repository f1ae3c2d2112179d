/*
 * Defines an asset type for unit and tower codex pages that holds two per-level stat tables, one
 * for the unit itself and one for its minions, plus an ordered list of entries to display. Each
 * entry pairs a display title with a stat picked from the Stats enum, an optional second stat, and
 * flags for showing per-level values or a percentage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR
{
    //Used for the Unit and Tower codex pages
    [CreateAssetMenu(menuName = "RALRENOR/Codex/CodexDataUnit")]
    public class CodexDataUnit : CodexDataStats
    {
        public bool UseTowerLayout;

        public Units.Data.BattleStatLevels UnitStats;
        public Units.Data.BattleStatLevels MinionUnitStats;
        public List<UnitStatAndTitle> StatsToShow;

        

        /// <summary>
        /// Unity stores enum fields as their integer value, so inserting or reordering members here
        /// changes which stat existing assets point to; appending after NONE keeps saved entries
        /// intact.
        /// </summary>
        public enum Stats
        {
            UnitAttackStrengthMin,
            UnitAttackStrengthMax,
            TowerAttackStrengthMin,
            TowerAttackStrengthMax,
            AttackSpeedMin,
            AttackSpeedMax,
            TimeToFirstAttacksMin,
            TimeToFirstAttacksMax,
            UnitAttackMinRange,
            UnitAttackMaxRange,
            TowerAttackMinRange,
            TowerAttackMaxRange,
            UnitChargeRange,
            UnitChargeRangeMin,
            UnitChargeCooldown,
            MinSpeed,
            MaxSpeed,
            MaxHealth,
            TurnSpeed,
            StartHealth,
            DamageRadius,
            ChargeModifier,
            DeathExplosionDamage,
            DeathExplosionRange,
            ExplosionForce,
            FootprintRange,
            MinionSpawnCap,
            MinionSpawnRate,
            NumUses,
            ResetTime,
            SecondaryAttackStrength,
            SecondaryAttackTime,
            SecondaryAttackStartup,
            SecondaryAttackRange,
            SecondaryAttackRadius,
            HealthDrainMax,
            HealthDrainTime,
            RadiusIncreaseMin,
            RadiusIncreaseMax,
            RadiusIncreaseTime,
            SpawnCost,
            MaxReserve,


            //MINIONS
            //Minion Stats
            MinionHealth,
            MinionTroopAttack,
            MinionTowerAttack,
            MinionAttackRate,
            MinionMovement,
            WitchProjectileSpeed,
            MaxTargets,
            UnitDPS,
            TowerDPS,
            MinionUnitDPS,
            MinionTowerDPS,
            EffectDoT,
            SecondaryAttackDPS,
            ManaToRestore,
            EnrageDamageTaken, 
            EnrageAttackIncrease, 
            EnrageMovementIncrease,

            StatusEffectDuration,

            //Lottery spells
            RespawnTime,
            CocoonHealth,

            //used to null out the second entry
            NONE,
        }
    }


    [System.Serializable]
    public class UnitStatAndTitle
    {
        public string Title;
        public CodexDataUnit.Stats Stat;
        /// <summary>
        /// Defaults to NONE so a newly created entry starts with no second stat selected.
        /// </summary>
        public CodexDataUnit.Stats SecondMixStat = CodexDataUnit.Stats.NONE;
        public bool ShowLevels;
        public bool ShowAsPercent;   
    }
        
    
}
