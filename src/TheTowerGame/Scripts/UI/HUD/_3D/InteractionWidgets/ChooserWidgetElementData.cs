/*
 * Holds the editor-authored definition of one chooser card: what it spawns, its costs and timings,
 * its sprites and its tooltip setup. GetStatsFromGoogleSheets overwrites the authored numbers with
 * spreadsheet values field by field, and keeps the authored value wherever the sheet has no entry.
 * It then flags the asset as loaded until OnEnable clears the flag. The VisualizerRange properties
 * instead read the first prefab's battle stats at the local player's current unit level and write
 * the result back into Range or MinRange, so whichever of the two ran last decides those fields.
 * Unit, tower and trap checks use EntityType, while spell checks use CardType.
 */
using System.Collections.Generic;
using System;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.OptNet;
using RALRENOR.Rules;
using RALRENOR.Units.Data;
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

namespace RALRENOR {
    [CreateAssetMenu(menuName = "RALRENOR/ChooserWidgetElement/ChooserWidgetElementData")]
    public class ChooserWidgetElementData : ScriptableObject {
        /// <summary>
        /// Values are bit flags tested by HasSpawnOption; DefaultSpawnBehaviour is zero, so
        /// HasSpawnOption reports it as present whatever SpawningOptions holds.
        /// </summary>
        public enum SpawnOptions {
            DefaultSpawnBehaviour       = 0,
            OnlySpawnOnNavMesh          = 1,
            OnlySpawnInUnclaimedRegion  = 2,
            SpawnAnywhere               = 4,
        }

        [FormerlySerializedAs("Type")]
        public EntityType          EntityType;
        public CardType            CardType;
        public bool                LockTest            = false;
        public string              GoogleSheetsName;
        public string              LocalizationKey;

        /// <summary>
        /// StatsPrefab and both range getters read index 0, so at least one prefab is needed;
        /// RandomizedPrefab picks among all entries.
        /// </summary>
        public NetEntity[]         EntityPrefabs       = null;
        public GameObject          FormationPrefab     = null;
        public float               FootprintRange      = 0.0f;
        public float               Range               = 0.0f;
        public float               MinRange            = 0.0f;
        public float               SpawnUnitsWithinRange = 0.0f;
        public float               RechargeTime;
        public bool                StartCharged;
        public float               QueueTime;
        public int                 SpawnCost;           // maps to M/m on the tooltips
        public int                 UnlockLevel         = 0;
        public int                 NumUnits;
        public int                 LimitedUsesNum;
        public int                 MaxPopulation;
        public bool                HasLimitedUses      = false;
        public bool                InvokeTrap          = false;
        public bool                IsRepairTower       = false;
        public Vector3             RewardOffset        = Vector3.zero;
        public GameObject          RewardText          = null;
        public SpawnOptions        SpawningOptions     = SpawnOptions.DefaultSpawnBehaviour;

        public Sprite              BlueTeamSprite      = null;          // NetPlayerTeam.One
        public Sprite              RedTeamSprite       = null;          // NetPlayerTeam.Two
        public Sprite              MenuSprite          = null;
        public Sprite              MenuSpriteFill      = null; // to be used etc to fill on/off images 

        [FoldoutGroup("Tooltip")]
        public List<WidgetTooltipInfo.TooltipStats> TooltipStatsToShow;

        [FoldoutGroup("Tooltip")]
        public string               TooltipTextKey;

        public CardName CardName {
            get {
                // Resolved lazily from GoogleSheetsName and cached in a private field that Unity
                // does not serialize; if the lookup yields Invalid, it is retried on every read.
                if (m_cardName == CardName.Invalid) {
                    m_cardName = AIUtil.GetCardName(GoogleSheetsName);
                }

                return m_cardName;
            }
        }

        private CardName    m_cardName  = CardName.Invalid;

        public NetEntity StatsPrefab {
            get { return EntityPrefabs[0]; }
        }

        public NetEntity RandomizedPrefab {
            get {
                // The int overload of Random.Range excludes its upper bound, so with three prefabs
                // this yields 0, 1 or 2 with equal chance.
                int randIndex = UnityEngine.Random.Range( 0, EntityPrefabs.Length );

                return EntityPrefabs[randIndex];
            }
        }


        public float VisualizerRange {

            get {return _getVisualizerRange();}
        }
        public float VisualizerMinRange {

            get {return _getMinVisualizerRange();}
        }
        
        public float MatchSpawnCost(bool isAI = false) {
            return ActiveRoomState.Instance.GetSpawnCost(this, isAI);
        }

        public int MatchMaxPopulation(bool isAI) {
            return ActiveRoomState.Instance.GetMaxPopulation(this, isAI);
        }

        bool    m_hasStats          = false;
        private bool    m_hasInitialized    = false;

        /// <summary>
        /// Clears the cached flags each time the asset is enabled, so Init and
        /// GetStatsFromGoogleSheets do their work again after every load.
        /// </summary>
        private void OnEnable() {
            m_hasStats          = false;
            m_hasInitialized    = false;
        }

        /// <summary>
        /// Only sets the flag; a second call does nothing unless force is true.
        /// </summary>
        public void Init(bool force = false) {
            if(m_hasInitialized == true && force == false) {
                return;
            }

            m_hasInitialized = true;
        }

        public bool HasSpawnOption(SpawnOptions option) {
            // True only when every bit of option is set; for example, with SpawningOptions holding
            // 3, OnlySpawnOnNavMesh (1) and OnlySpawnInUnclaimedRegion (2) both pass but
            // SpawnAnywhere (4) does not.
            return ((SpawningOptions & option) == option);
        }

        public void GetStatsFromGoogleSheets(bool saveAssets) {
            // Runs once per load; passing saveAssets as true forces a reload even after the stats
            // were fetched.
            if(m_hasStats == true && saveAssets == false) {
                return;
            }

            _getSpawnCostFromGoogleSheets();
            _getUnlockLevelFromGoogleSheets();
            _getRechargeTimeFromGoogleSheets();
            _getStartChargedTimeFromGoogleSheets();
            _getQueueTimeFromGoogleSheets();
            _getPopCapFromGoogleSheets();
            _getLimitedUsesFromGoogleSheets();
            // Range and min range are looked up at the local player's unit level at this moment,
            // so the values fetched depend on when this runs.
            _getRangeFromGoogleSheets();

            m_hasStats = true; // we need this for the widget to disable it, but we don't need it for anything else
        }

        void _getSpawnCostFromGoogleSheets() {
            // The entity and spell tables are both queried; when both have an entry, the spell
            // cost is written last and wins.
            int? cost = GoogleSheetDatabase.GetCostForEntity(GoogleSheetsName);

            if(cost != null) {
                SpawnCost = (int)cost;
            }

            cost = GoogleSheetDatabase.GetCostForSpell(GoogleSheetsName);

            if(cost != null) {
                SpawnCost = (int)cost;
            }
        }

        void _getRechargeTimeFromGoogleSheets() {
            int? rechargeTime = GoogleSheetDatabase.GetRechargeForSpell(GoogleSheetsName);

            if(rechargeTime != null) {
                // The sheet stores recharge as an int, which is widened into the float field.
                RechargeTime = (int)rechargeTime;
            }
        }

        void _getStartChargedTimeFromGoogleSheets() {
            bool? startCharged = GoogleSheetDatabase.GetStartChargedForSpell(GoogleSheetsName);

            if(startCharged != null) {
                StartCharged = (bool)startCharged;
            }
        }
        void _getUnlockLevelFromGoogleSheets() {
            // As with cost, a spell entry written second overrides an entity entry for the same
            // name.
            int? unlockLevel = GoogleSheetDatabase.GetUnlockLevelForEntity(GoogleSheetsName);
            
            if(unlockLevel != null) {
                UnlockLevel = (int)unlockLevel;
            }
            
            unlockLevel = GoogleSheetDatabase.GetUnlockLevelForSpell(GoogleSheetsName);
            
            if(unlockLevel != null) {
                UnlockLevel = (int)unlockLevel;
            }
        }

        void _getQueueTimeFromGoogleSheets() {
            float? queueTime = GoogleSheetDatabase.GetQueueTimeForUnit(GoogleSheetsName);

            if(queueTime != null) {
                QueueTime = (float)queueTime;
            }
        }

        void _getPopCapFromGoogleSheets() {
            // Spell cards keep their authored MaxPopulation; only units, towers and traps read a
            // pop cap from the sheet.
            if(IsUnit() == false && IsTower() == false && IsTrap() == false) {
                return;
            }

            int? popCap = GoogleSheetDatabase.GetPopCapForEntity(GoogleSheetsName);

            if(popCap != null) {
                MaxPopulation = (int)popCap;
            }
        }

        void _getLimitedUsesFromGoogleSheets() {
            int? limitedUses = GoogleSheetDatabase.GetUsesForSpell(GoogleSheetsName);

            if(limitedUses != null) {
                LimitedUsesNum = (int)limitedUses;
            }
        }

        private float _getMinVisualizerRange() {
            int unitLevel = _getUnitLevel();

            // Spells keep whatever MinRange already holds, whether authored or loaded from the
            // sheet.
            if(IsUnit() == false && IsTower() == false && IsTrap() == false) {
                // spells don't have a min range

            } else {
                BattleStatLevels unitLevelBattleStats = ((EntityPrefabs[0] as Entity).AllBattleStats);

                // An empty level table logs and returns 0 without touching MinRange.
                if(unitLevelBattleStats.BattleStats.Count == 0) {
                    RALRENORLog.Error(__FUNCTION_._ + "  BattleStats.Count is 0 for entity: " + EntityPrefabs[0]);
                    return 0.0f;
                }

                // Clamps the level into the table: with three levels, 5 becomes 2 and -1 becomes
                // 0. The upper clamp runs first and can't go negative, because the table is known
                // to be non-empty here.
                if(unitLevel >= unitLevelBattleStats.BattleStats.Count) {
                    RALRENORLog.Error(__FUNCTION_._ + " unit level is greater than the count in BattleStats for entity: " + EntityPrefabs[0]);
                    unitLevel = unitLevelBattleStats.BattleStats.Count - 1;
                }

                if(unitLevel < 0) {
                    RALRENORLog.Error(__FUNCTION_._ + " unit level is less than ZERO for entity: " + EntityPrefabs[0]);
                    unitLevel = 0;
                }

                // Stores into the serialized field as well as returning it, replacing any sheet
                // value.
                MinRange = (unitLevelBattleStats.BattleStats[unitLevel]).UnitAttackMinRange;
            }
            
            return MinRange;
        }

        private float _getVisualizerRange() {
            int unitLevel = _getUnitLevel();

            // Entity cards use the max attack range at the clamped level; every other card treats
            // the first prefab as a Spell and uses its radius.
            if(IsUnit() == true || IsTower() == true || IsTrap() == true) {
                BattleStatLevels unitLevelBattleStats = ((EntityPrefabs[0] as Entity).AllBattleStats);

                if(unitLevelBattleStats.BattleStats.Count == 0) {
                    RALRENORLog.Error(__FUNCTION_._ + "  BattleStats.Count is 0 for entity: " + EntityPrefabs[0]);
                    return 0.0f;
                }

                if(unitLevel >= unitLevelBattleStats.BattleStats.Count) {
                    RALRENORLog.Error(__FUNCTION_._ + " unit level is greater than the count in BattleStats for entity: " + EntityPrefabs[0]);
                    unitLevel = unitLevelBattleStats.BattleStats.Count - 1;
                }

                if(unitLevel < 0) {
                    RALRENORLog.Error(__FUNCTION_._ + " unit level is less than ZERO for entity: " + EntityPrefabs[0]);
                    unitLevel = 0;
                }

                Range = (unitLevelBattleStats.BattleStats[unitLevel]).UnitAttackMaxRange;
            } else {
                Range = ((EntityPrefabs[0] as Spell).SpellBattleStats).Radius;
            }

            return Range;
        }

        void _getRangeFromGoogleSheets() {
            int unitLevel = _getUnitLevel();

            // Sheet lookups are keyed by name plus the local player's current unit level;
            // footprint is keyed by name only.
            if(IsUnit() == true || IsTower() == true || IsTrap() == true) {
                float? visualizerRange = GoogleSheetDatabase.GetVisualizerRangeForEntity(GoogleSheetsName, unitLevel);

                if(visualizerRange != null) {
                    Range = (float)visualizerRange;
                }

                float? visualizerMinRange = GoogleSheetDatabase.GetVisualizerMinRangeForEntity(GoogleSheetsName, unitLevel);

                if(visualizerMinRange != null) {
                    MinRange = (float)visualizerMinRange;
                }

                float? footprintRange = GoogleSheetDatabase.GetFootprintRange(GoogleSheetsName);

                if(footprintRange != null) {
                    FootprintRange = (float)footprintRange;
                }
            } else {
                // Spells only have a radius, which becomes Range; MinRange and FootprintRange stay
                // as they were.
                GoogleSheetDatabase.SpellBattleStats? battleStat = GoogleSheetDatabase.GetBattleStatsForSpell(GoogleSheetsName);

                if(battleStat != null) {
                    Range = battleStat.Value.Radius;
                }
            }
        }

        public bool IsUnit() {
            return Entity.IsA( this.EntityType, EntityType.Unit );
        }
        public bool IsTower() {
            return Entity.IsA( this.EntityType, EntityType.Tower );
        }

        public bool IsTrap() {
            return Entity.IsA( this.EntityType, EntityType.Trap );
        }

        /// <summary>
        /// Spell checks use CardType rather than EntityType, so they are independent of IsUnit,
        /// IsTower and IsTrap.
        /// </summary>
        public bool IsSpell() {
            return IsSpellMajor() || IsSpellMinor();
        }
        public bool IsSpellMajor() {
            return CardType == CardType.MajorSpell;
        }
        public bool IsSpellMinor() {
            return CardType == CardType.MinorSpell;
        }

        private int _getUnitLevel() {
            EntityType type = Entity.GetSpecificType(this.EntityType);

            // The leveled value is used only once the local player's god has spawned this type;
            // with no local player or god, or before the first spawn, level 0 is used.
            if( Player.LocalPlayer && Player.LocalPlayer.God && UnitLevelingManager.Instance.TypeAlreadySpawned( type, Player.LocalPlayer.God ) ) {
                return UnitLevelingManager.Instance.GetUnitLevel(type, Player.LocalPlayer.God );
            }
            
            return 0;
        }
    }
}
