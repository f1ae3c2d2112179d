/*
 * Serializable per-card row of targeting, engagement, radius and status-effect settings, edited as
 * a table row in BattleSimInfo; it holds data only.
 */
using System;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    [Serializable]
    public class EntityInfo
    {
        public CardName CardName;
        /// <summary>
        /// Starts at one for new rows, while the other fields start at their type defaults.
        /// </summary>
        public int NumPerCast = 1;
        public float Radius;
        public bool IsProjectileAttack;
        public bool UsePathForEngage;
        public bool TargetsUnits;
        public bool TargetsTowers;
        public bool LocksToTowers;
        public bool IsAoe;
        public bool HeadToFriendlyTowers;
        public bool EngageFriendlyUnits;
        public bool EngageAlongGround;
        public bool NoTargetAttacks;
        public bool AttackIsHeal;
        public bool IsLaser;
        public float TriggerRadius;
        public float DamageRadius;

        public StatusEffect AttackStatusEffect;
        public StatusEffectArea AttackEffectArea;
        public StatusEffect SpawnStatusEffect;
    }
}
