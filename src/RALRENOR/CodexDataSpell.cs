using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR
{
    //Used for the spell/ability codex pages
    [CreateAssetMenu(menuName = "RALRENOR/Codex/CodexDataSpell")]
    public class CodexDataSpell : CodexDataStats
    {
        public Spell SpellPrefab; //associated spell prefab
        public bool InfiniteUses;
        public List<SpellStatAndTitle> StatsToShow;

        /// <summary>
        /// Unity saves enum fields as their integer value, so inserting or reordering members here
        /// changes which Stat existing SpellStatAndTitle entries refer to. Append new members at
        /// the end.
        /// </summary>
        public enum Stats
        {
            //Spell Impact
            DamageRadius,

            //Unit Damage in Area
            UnitDamageAmount,

            //Tower Damage in Area
            TowerDamageAmount,

            //Area Duration
            Duration,

            //Unit Effect Duration
            EffectDuration, //Duration of the time which the effect needs to stay on units in the area
            EffectArmor, //Value of the armor which the effect adds in the area.
            EffectSlow, //Value of the slowing effect (see Gravity) in the area
            EffectDoT, //Value of the damage over time effect applied in the area

            EffectAttackSpeedSlow, //How much slower the units can attack when affected by this spell

            //Spell Usage
            RechargeTime,
            SpawnCost,
            Uses,

            WitchProjectileSpeed,
            UnitDPS,
        }
    }

    /// <summary>
    /// Serializable so the StatsToShow list can be edited in the inspector and saved with the
    /// asset.
    /// </summary>
    [System.Serializable]
    public class SpellStatAndTitle
    {
        public string Title;
        public CodexDataSpell.Stats Stat;
    }
}
