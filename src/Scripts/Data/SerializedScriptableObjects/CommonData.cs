/*
 * Holds shared game data and builds lookup tables that map a card's name, its lowercase string
 * name or its card data to the card's widget, data, battle stats, keyword stats and formation.
 * Init fills the tables, and every lookup calls it through _checkInit the first time, so callers
 * can query without initializing first. The card-to-entity mapping runs both ways. CardToEntityMap
 * is indexed by the CardName value, and Init builds the reverse map from entity type to card name.
 * Editor helpers print unlock levels and label the card array rows.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.AI.Sim;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR
{
    public class CommonData : SerializedScriptableObject
    {
        public GameData GameData;
        public float MinimumSpawnDistance;
        public float MaximumSpawnDistance;
        public float MinimumSpectateAngle;
        public float MaximumSpectateAngle;

        public Dictionary<GameMode, GameModeData> GameModeDatas;

        public List<ChooserWidgetElementData>   EntityData;
        public List<Entity> ExtraEntities;

        /// <summary>
        /// Position i holds the entity type for the CardName whose value is i, so the order must
        /// follow the CardName enum; the begin and end callbacks label each row with that name.
        /// </summary>
        [ListDrawerSettings(ShowIndexLabels = true, OnBeginListElementGUI = "_onBeginCardArray", OnEndListElementGUI = "_onEndCardArray")]
        public List<EntityType>     CardToEntityMap;
        
        public Dictionary<string, TextObjects> LanguageTextObjectsMap;
        public List<ChooserWidgetElement> AllCards;

        public BattleSimInfo BattleSimInfo;

        public FactionInfoList FactionInfoList;
        public ChooserWidgetElementVisuals2D ChooserWidget2DVisuals;
        public SummonProperties NecromancerSummonProperties;

        public Util.LocalizationSettings LocalizationSettings;
        
        /// <summary>
        /// Filled by Init; keys are compared through CardNameComparer by their integer value.
        /// </summary>
        private Dictionary<CardName, CardInfo> m_statsByCardName;
        
        /// <summary>
        /// Keys are CardName.ToString() lowercased, so string lookups ignore case.
        /// </summary>
        private Dictionary<string, CardInfo>               m_statsByStringName;
        /// <summary>
        /// Maps an entity type's masked integer value to its card name; Init rebuilds it.
        /// </summary>
        private Dictionary<int, CardName>              m_entityToCardMap = new Dictionary<int, CardName>();
        /// <summary>
        /// Only cards from AllCards are keyed here; ExtraEntities get no entry.
        /// </summary>
        private Dictionary<ChooserWidgetElementData, CardInfo>        m_statsByCard;

        /// <summary>
        /// Compares and hashes CardName values by their underlying int; for example, a name with
        /// value 4 hashes to 4.
        /// </summary>
        public class CardNameComparer : IEqualityComparer<CardName>
        {
            public bool Equals(CardName x, CardName y)
            {
                return x == y;
            }

            public int GetHashCode(CardName obj)
            {
                return (int)obj;
            }
        }

        private bool _isGoodCard(ChooserWidgetElement obj)
        {
            return obj.name.StartsWith("human_")
                || obj.name.StartsWith("undead_");
        }


        public EntityType GetEntityType(CardName cardName)
        {
            // Throws if cardName's value is outside the list's range.
            return CardToEntityMap[(int)cardName];
        }

        public TextObjects GetTextObjects()
        {
            string sCurrentLanguage = LocalizationManager.CurrentLanguage;

            // Falls back to the English entry when the current language has none; that entry must
            // exist, or the indexer throws.
            if (LanguageTextObjectsMap.ContainsKey(sCurrentLanguage))
                return LanguageTextObjectsMap[sCurrentLanguage];

            return LanguageTextObjectsMap["English"];
        }
        public GameModeData GetGameModeData(GameMode gameMode)
        {
            // The dictionary indexer throws KeyNotFoundException for a game mode without an entry.
            return GameModeDatas[gameMode];

        }
        /// <summary>
        /// Per-card record shared by every map it is added to, so those maps return the same
        /// instance for a card.
        /// </summary>
        class CardInfo
        {
            public ChooserWidgetElement Card;
            public ChooserWidgetElementData CardData;
            public UnitBattleStats BattleStats;
            public UnitKeywordStats KeywordStats;
            public Formation Formation;
        }
        public CardName GetCardName(EntityType entityType)
        {
            _checkInit();
            // Only the DefineMask bits take part in the lookup; an unmapped type throws
            // KeyNotFoundException.
            entityType &= EntityType.DefineMask;
            return m_entityToCardMap[(int)entityType];
        }

        public ChooserWidgetElement GetCardByName(string googleName)
        {
            var stats = _getStats(googleName);
            return stats == null ? null : stats.Card;
        }

        public Entity GetEntity(CardName cardName)
        {
            var card = GetCardByName(cardName);

            if(card != null)
            {
                // Returns the first entity prefab, or null when that prefab is not an Entity.
                return card.Data.EntityPrefabs[0] as Entity;
            }

            return null;
        }

        public ChooserWidgetElement GetCardByName(CardName googleName)
        {
            var stats = _getStats(googleName);
            return stats == null ? null : stats.Card;
        }


        public ChooserWidgetElementData GetCardDataByName(string googleName)
        {
            var stats = _getStats(googleName);
            return stats == null ? null : stats.CardData;
        }
        public ChooserWidgetElementData GetCardDataByName(CardName googleName)
        {
            var stats = _getStats(googleName);
            return stats == null ? null : stats.CardData;

        }

        public List<ChooserWidgetElementData> GetCards(int level)
        {
            // Returns cards with UnlockLevel at or below level. For example, level 3 gives levels
            // 0 to 3, while GetCardsUnlocked gives only the cards at exactly 3.
            return EntityData.Where(c => c.UnlockLevel <= level).ToList();
        }

        public List<ChooserWidgetElementData> GetCardsUnlocked(int level)
        {
            return EntityData.Where(c => c.UnlockLevel == level).ToList();
        }

        public List<ChooserWidgetElement> GetChooserWidgetsUnlockedOnLevel(int level)
        {
            // Reads AllCards rather than EntityData.
            return AllCards.Where(c => c.Data.UnlockLevel == level).ToList();
        }

        [Button]
        public void Init()
        {
            m_statsByCardName = new Dictionary<CardName, CardInfo>(new CardNameComparer());
            m_statsByStringName = new Dictionary<string, CardInfo>();
            m_statsByCard = new Dictionary<ChooserWidgetElementData, CardInfo>();

            // ExtraEntities go in first, so a card in AllCards with the same CardName later
            // replaces their entry in both name maps.
            for (int i = 0; i < ExtraEntities.Count; ++i)
            {
                var entity = ExtraEntities[i];

                var stats = new CardInfo()
                {
                    BattleStats = entity.CurrentBattleStats,
                    KeywordStats = entity.KeywordStats
                };
                _addStats(entity.CardName, stats);
                // CardData is the first EntityData entry with this CardName, or null if there is
                // none.
                stats.CardData = EntityData.FirstOrDefault(cardData => cardData.CardName == entity.CardName);
            }

            for (int i = 0; i < AllCards.Count; ++i)
            {
                var chooserWidgetElement = AllCards[i];

                string googleName = chooserWidgetElement.Data.GoogleSheetsName;

                // Errors are caught per card, so one broken card is logged with its sheet name and
                // the rest still load. An entry already added by _addStats stays in the maps, with
                // fields set only up to the point of failure.
                try
                {
                    // Cards with no GoogleSheetsName get no entry at all.
                    if (googleName != null)
                    {
                        var stats = new CardInfo();

                        _addStats(chooserWidgetElement.Data.CardName, stats);                    
                        m_statsByCard[chooserWidgetElement.Data] = stats;
                        stats.Card = chooserWidgetElement;
                        stats.CardData = chooserWidgetElement.Data;
                        var f = chooserWidgetElement.Data.FormationPrefab;

                        stats.Formation = f ? f.GetComponent<Formation>() : null;

                        // Stats come from StatsPrefab, and only when the card has at least one
                        // entity prefab; a StatsPrefab without an Entity leaves both stats null.
                        if (chooserWidgetElement.Data.EntityPrefabs.Length > 0)
                        {
                            Entity entityData = chooserWidgetElement.Data.StatsPrefab.GetComponent<Entity>();
                            if (entityData)
                            {
                                stats.BattleStats = entityData.CurrentBattleStats;
                                stats.KeywordStats = entityData.KeywordStats;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Debug.LogError("card:" + googleName);
                    Debug.LogException(e);
                }
            }


            // Rebuilt from scratch; if two card slots hold the same entity type, the higher index
            // wins.
            m_entityToCardMap = new Dictionary<int, CardName>();
            for (int i = 0; i < CardToEntityMap.Count; ++i)
            {
                EntityType entityType = CardToEntityMap[i];
                m_entityToCardMap[(int)entityType] = (CardName)i;
            }
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        static void _checkEntity(Entity entity)
        {
        }

        /// <summary>
        /// Both name maps share the one record; a repeated card name overwrites the earlier entry.
        /// </summary>
        private void _addStats(CardName cardName, CardInfo stats)
        {
            m_statsByStringName[cardName.ToString().ToLower()] = stats;
            m_statsByCardName[cardName] = stats;
        }

        private void _checkInit()
        {
            // m_statsByCardName is not tested here; Init creates all three maps together.
            if(m_statsByStringName == null || m_statsByCard == null)
            {
                Init();
            }
        }



        private CardInfo _getStats(string name)
        {
            // Lowercased to match the keys written by _addStats.
            name = name.ToLower();
            _checkInit();
            if(m_statsByStringName.TryGetValue(name, out var info))
            {
                return info;
            }

            return null;
        }

        private CardInfo _getStats(CardName name)
        {
            _checkInit();
            if(m_statsByCardName.TryGetValue(name, out var info))
            {
                return info;
            }

            return null;
        }

        private CardInfo _getStats(ChooserWidgetElementData card)
        {
            _checkInit();

            if (m_statsByCard.TryGetValue(card, out var info))
            {
                return info;
            }

            return null;
        }

        public Formation GetFormation(ChooserWidgetElementData card)
        {
            var info = _getStats(card);
            if (info != null)
            {
                return info.Formation;
            }

            return null;
        }

        public Formation GetFormation(CardName card)
        {
            var info = _getStats(card);
            if (info != null)
            {
                return info.Formation;
            }

            return null;
        }

        public UnitKeywordStats GetKeywordStats(CardName cardName)
        {
            var stats = _getStats(cardName);
            // The second test uses the object's bool conversion, so a missing KeywordStats yields
            // null.
            if(stats != null && stats.KeywordStats)
            {
                return stats.KeywordStats;
            }

            return null;
        }

        public UnitKeywordStats GetKeywordStats(string name)
        {
            var stats = _getStats(name);
            if (stats != null && stats.KeywordStats)
            {
                return stats.KeywordStats;
            }

            return null;
        }

        public UnitBattleStats GetBattleStats(string name)
        {
            var stats = _getStats(name);
            return stats == null ? null : stats.BattleStats;
        }

        public UnitBattleStats GetBattleStats(CardName name)
        {
            var stats = _getStats(name);
            return stats == null ? null : stats.BattleStats;
        }

        public UnitBattleStats GetBattleStats(ChooserWidgetElementData c)
        {
            _checkInit();
            // Cards that came only from ExtraEntities are not found here and give null.
            if(m_statsByCard.TryGetValue(c, out var stats))
            {
                return stats.BattleStats;
            }
            return null;
        }

        public SpellBattleStats GetSpellStats(CardName card)
        {
            // The card must exist; if GetCardByName returns null, reading Data throws.
            return GetSpellStats(GetCardByName(card).Data);
        }

        //yes it's static. sorry
        public static SpellBattleStats GetSpellStats(ChooserWidgetElementData card)
        {
            // Requires the first entity prefab to be a Spell; the cast throws otherwise.
            return ((Spell)card.EntityPrefabs[0]).SpellBattleStats;
        }

        [Button]
        private void _printUnlocks()
        {
            Debug.Log(_unlockString());
        }

        private string _unlockString()
        {
            string ret = "";
            // Scans levels 0 to 29 only and skips empty ones; each line reads like "level:2
            // unlocks:a,b".
            for (int i = 0; i < 30; ++i)
            {
                var unlocks = GetCardsUnlocked(i);
                if (unlocks.Count == 0)
                {
                    continue;
                }

                ret += "level:" + i + " unlocks:" + string.Join(",", unlocks.Select(c => c.GoogleSheetsName).ToArray()) + "\n";
            }

            return ret;
        }

        private void _onBeginCardArray(int index)
        {
            // Opened here and closed in _onEndCardArray, so the label and the list element share
            // one row; each label is the CardName for that index.
            GUILayout.BeginHorizontal();
            GUILayout.Label(((CardName)index).ToString());
        }

        private void _onEndCardArray(int index)
        {
            GUILayout.EndHorizontal();
        }
    }
}
