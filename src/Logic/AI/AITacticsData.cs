using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR.AI
{
    /// <summary>
    /// Tuning asset for the AI. The lookup methods forward to CommonData and IsActionDisabled reads
    /// DifficultyList, so both must be assigned in the asset.
    /// </summary>
    [CreateAssetMenu(menuName = "RALRENOR/AI/TacticsData")]
    public class AITacticsData : SerializedScriptableObject
    {
        public AIBrainOptions BrainOptions;
        public CommonData CommonData;
        public FormationManager FormationManager;
        public DifficultyList DifficultyList;
        public EntityExtraDataList EntityExtraData;
        /// <summary>
        /// May be left null. IsActionDisabled then applies only the per-difficulty list.
        /// </summary>
        public List<ActionType> DisabledActions;
        public AICache AICache;

        public List<CardName> WeakUnits;
        public List<CardName> IgnoreSpawnTime;

        //magic cost weight
        public class MagicCurve
        {
            public bool Enabled = false;
            public AnimationCurve AIManaValue;

            /// <summary>
            /// Returns 1 when disabled, so a disabled curve leaves the weight it multiplies
            /// unchanged. When enabled, the curve's x axis is magic divided by 12. For example, 6
            /// magic samples the curve at 0.5 and 12 magic samples it at 1. AIManaValue must be set
            /// whenever Enabled is true.
            /// </summary>
            public float GetValue(float magic)
            {
                if (Enabled)
                {
                    magic /= 12.0f; //assume that AI will focus on maximizaing their magic.
                    return AIManaValue.Evaluate(magic);
                }
                return 1.0f;
            }
        }

        public MagicCurve ActionCostWeight;
        public MagicCurve CurrentMagicWeight;

        //raw-score adjustments based on magic
        public float GetActionCostWeightAdjust(float magic)
        {
            // An unassigned curve counts as a neutral factor of 1, the same as a disabled one.
            return ActionCostWeight != null ? ActionCostWeight.GetValue(magic) : 1.0f;
        }

        public float GetCurrentMagicWeight(float magic)
        {
            return CurrentMagicWeight != null ? CurrentMagicWeight.GetValue(magic) : 1.0f;
        }

        //create a card mapping for the AI
        public class FactionInfo
        {
            public Dictionary<CardName, CardName> EquivalentCards;
        }

        public List<FactionInfo> FactionInfos;

        /// <summary>
        /// The difficulty list is checked first and can disable an action on its own. The
        /// asset-wide DisabledActions list can only add more disabled actions, never re-enable one.
        /// </summary>
        public bool IsActionDisabled(ActionType actionType, float skillLevel)
        {
            if (DifficultyList.GetDifficultyInfo(skillLevel).IsActionDisabled(actionType)) return true;
            return DisabledActions != null && DisabledActions.Contains(actionType);
        }

        /// <summary>
        /// These lookups hold no logic of their own and always defer to CommonData.
        /// </summary>
        public UnitBattleStats GetBattleStats(string name)
        {
            return CommonData.GetBattleStats(name);
        }

        public UnitBattleStats GetBattleStats(CardName card)
        {
            return CommonData.GetBattleStats(card);
        }

        public UnitBattleStats GetBattleStats(ChooserWidgetElementData card)
        {
            return CommonData.GetBattleStats(card);
        }

        public Formation GetFormation(ChooserWidgetElementData card)
        {
            return CommonData.GetFormation(card);
        }

        public Formation GetFormation(CardName cardName)
        {
            return CommonData.GetFormation(cardName);
        }

        //----------weights -----------

        [TitleGroup("Param")] public float ArcherApproxAttackRadius = 4f;
        [TitleGroup("Param")] public float WizardEffectiveRadius = 4f;
        [TitleGroup("Param")] public float CloseToKnightDist = 1f;
        [TitleGroup("Param")] public float ElecTowerRange = 2f;
        [TitleGroup("Param")] public float ElecTowerSafeRange = 2f;
        [TitleGroup("Param")] public float ElecTowerMaxSafeWeight = 5f;
        [TitleGroup("Param")] public float ElecTowerSafeWeightMod = 0.7f;
        [TitleGroup("Param")] public float DestroyerClearSpotRadius = 0.3f;
        [TitleGroup("Param")] public float TowerSeeHeight = 0.5f;
        [TitleGroup("Param")] public float CannonRange = 5.5f;
        [TitleGroup("Param")] public float CannonRangePenalty = 3f;
        [TitleGroup("Param")] public float WizardClumpRadius = 2f;
        [TitleGroup("Param")] public int WizardClumpCount = 10;
        [TitleGroup("Param")] public float CoverLackPenalty = 0.1f;
        [TitleGroup("Param")] public float FastUnitSpeed = 1.5f;
        [TitleGroup("Param")] public float MapEffectCheckDist = 0.3f;
        [TitleGroup("Param")] public float FireFromSkyRadius = 3f;
        [TitleGroup("Param")] public float GiantAttackRadius = 0.9f;
        [TitleGroup("Param")] public float NecroRequiredCover = 0.8f;

        [TitleGroup("Param")] public float RageTotemMinDist = 2f;
        [TitleGroup("Param")] public float RageTotemMaxDist = 3f;
        [TitleGroup("Param")] public float RageTotemMinDistToOther = 2f;




        [TitleGroup("Param")]
        public float SpawnDuration = 1f; //spawn derived from attackDuration? Or const like this?

        [TitleGroup("Weights")] public float WeightTowerDestroyer = 0.65f;
        [TitleGroup("Weights")] public float WeightRisenCrypt = 0.65f;
        [TitleGroup("Weights")] public float WeightRageTotem = 0.40f;
        [TitleGroup("Weights")] public float WeightElecTowerBulwark = 1f;
        [TitleGroup("Weights")] public float WeightElecTower = 0.7f;
        [TitleGroup("Weights")] public float WeightSpikesLowMagic = 1f;
        [TitleGroup("Weights")] public float WeightSpikesHighMagic = 0.25f;
        [TitleGroup("Weights")] public float WeightElecTowerComplement = 0.3f;
        [TitleGroup("Weights")] public float WeightCoffinCannonHack = 0.2f;
        [TitleGroup("Weights")] public float WeightDpsMult = 0.03f; //muliplier to raw damage
        [TitleGroup("Weights")] public float WeightDefenseMult = 1f; //muliplier to raw HP
        /// <summary>
        /// AttackBattleSimAction.Weight drops any best result below this to 0. With the default, a
        /// sim weight of 0.29 yields no attack.
        /// </summary>
        [TitleGroup("Weights")] public float WeightOffenseMin = 0.3f; //minimum offense to start offense
        [TitleGroup("Weights")] public float WeightDefenseMin = 0.6f; //minimum defense value to spawn unit not tower
        [TitleGroup("Weights")] public float WeightUndyingHorrorBonus = 0.1f; //adjust undying horror companion weights 

        [TitleGroup("Weights")] public bool WeightUseDps = false;

        public BattleSimData BattleSimData;

        [TitleGroup("Weights")] public bool UseActionClumping = true;
        public float PlacementJitter = 0.1f;
    }

    /// <summary>
    /// Serialized inline inside AITacticsData, so every field here is edited through that asset.
    /// </summary>
    [System.Serializable]
    public class BattleSimData
    {
        //simulation 
        [Range(0.0f, 15.0f)] public float SimTime = 5.0f;
        [Range(0.0f, 15.0f)] public float DefSimTime = 5.0f;
        public float SimDt = 0.1f;

        public bool RegenMagic = true;
        /// <summary>
        /// Read by AttackBattleSimAction.Calculate just before the bulk run. When false, test cases
        /// keep the times they were created with, which is 0.
        /// </summary>
        public bool AutoAdjustTimesToCosts = true; //auto adjust sim time to card cost (e.g. spell time are shortened since they are casted)
        public bool ProfileSim = false;
        public bool AddTracer = false; //debug only. Should be off all the time, cause GC alloc is per sim/unit update

        //--------------weights ------------
        [TitleGroup("Weights")]
        public float WeightBase = 0f; //minimum value for any AI action

        [TitleGroup("Weights")]
        public float MagicWeightAdjust = 1.0f; //value increase per magic using BattleSim. used to make mana more valuable

        [TitleGroup("Weights")] public float WeightMult = 50; //overrall game result weigths

        [TitleGroup("Weights")]
        public float HealthWeightMult = 0.02f; //muliplier to entity HP values. should account for non damage effects

        [TitleGroup("Weights")] public float TrapHealthWeightMult = 1.0f; //additional multiplier to trap

        [TitleGroup("Weights")]
        public float FlagTowerAdjust = 6f; //TOUGH: flag tower removal gives this much adjust to tth

        [TitleGroup("Weights")]
        public float NonunitInherentValue = 1f; //entities like tower do not lose value upon taking a damage.

        [TitleGroup("Weights")]
        public float UnitInherentValue = 0.1f;

        [TitleGroup("Weights")]
        public float WeightCostBaseMult =
            1.0f; //adjust for the entity inherent value so lower cost unit always preferred regardless of formation adjust

        [TitleGroup("Weights")] public float WeightTowerMult = 1f;
        [TitleGroup("Weights")] public float WeightTrapMult = 5f;
        [TitleGroup("Weights")] public float WeightFlagTowerCardCost = 20f; //value of flagtower card in terms of effective magic cost in term of flag retaining value

        //-------- companion effect weights
        [TitleGroup("Weights")]
        public float WeightFortifyAttackerCost =
            1f; //attacker cost effectivity (note that worker > 1)

        [TitleGroup("Weights")]
        public float WeightHulkBonus = 1.0f; //additional weights to hulk-upgraded unit (starting hp doubled)

        public float DamageLookAheadTime = 4.0f;
        public float BomberMaxDamageLookAhead = 4.0f; //bomber has special timed explode ability, don't factor its explode prop. to dps
    }
}
