/*
 * Tracks unit-type levels per god and syncs them over the network. On the machine holding the
 * data, AddEntityType creates a UnitLevelEntry in a fixed array of 16 slots per seat. It binds
 * level-up actions by reflection and subscribes entity callbacks that add to the entry's amount
 * and call CheckLevelUp. A level-up narrates, signals the local player and notifies clients.
 * Progress for gods that are not local is queued and sent from Update by the master client every
 * 0.25 seconds. Clients keep a separate UnitLevelAndProgress cache, filled by the two network
 * handlers registered in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using RALRENOR.Units.Data;
using RALRENOR.Rules;
using RALRENOR.UI;
using RALRENOR.UI.Tutorial;
using RALRENOR.Net;
using RALRENOR.Entities;
using RALRENOR.Audio;

namespace RALRENOR
{
    public class UnitLevelingManager : MonoBehaviour
    {
        /// <summary>
        /// Set once in Awake; a second manager throws.
        /// </summary>
        public static UnitLevelingManager Instance { get; private set; }
        public bool LevelingDisabled = false;
        /// <summary>
        /// Maps each unit type to the god whose progress changed since the last flush. Only the
        /// first god queued for a type is kept until Update clears the map.
        /// </summary>
        private Dictionary<EntityType, God> m_queuedNetworkUpdates;

        /// <summary>
        /// The client cache array is filled with objects here, so _getDesiredLevelAndProgress can
        /// reuse slots without null checks. Network handlers are registered only when a
        /// NetworkManager already exists.
        /// </summary>
        public void Awake()
        {
            if (Instance != null)
            {
                throw new Exception("More than one Unit Leveling Manager in the scene,  you have the manners of a goat, and you smell like a dung heap");
            }

            m_queuedNetworkUpdates = new Dictionary<EntityType, God>();

            Instance = this;

            if (NetworkManager.Instance != null)
            {
                NetworkManager.Instance.RegisterUnitLeveledUpHandler( _clientLevelUp );
                NetworkManager.Instance.RegisterLevelDataUpdate( _clientLevelDataUpdate );
            }

            for( int i = 0; i < m_clientLocalUnitLevels_ARRAY.Length; i++ )
            {
                m_clientLocalUnitLevels_ARRAY[i] = new UnitLevelAndProgress();
            }

            m_godIndexCounts[0] = 0;
            m_godIndexCounts[1] = 0;
        }

        /// <summary>
        /// Removes the two handlers added in Awake.
        /// </summary>
        private void OnDestroy()
        {
            NetworkManager.Instance.RemoveUnitLeveledUpHandler(_clientLevelUp);
            NetworkManager.Instance.RemoveLevelDataUpdate(_clientLevelDataUpdate);
        }

        /// <summary>
        /// Accumulated frame time toward the next progress flush; it advances only on the master
        /// client.
        /// </summary>
        private float m_currentTime = 0.0f;
        private const float LEVEL_DATA_DELAY = 0.25f;

        /// <summary>
        /// Example: at 60 fps the 0.25 second delay is reached after 15 frames. Every queued type
        /// is then sent with the level and progress of its queued god, and the queue is emptied.
        /// </summary>
        public void Update()
        {
            if (PhotonNetwork.isMasterClient)
            {
                m_currentTime += Time.deltaTime;
                if (m_currentTime >= UnitLevelingManager.LEVEL_DATA_DELAY)
                {
                    m_currentTime = 0.0f;

                    // The keys are copied to an array so the loop can index them while reading the
                    // dictionary.
                    var entityTypes = m_queuedNetworkUpdates.Keys.ToArray();

                    for (int i = 0; i < entityTypes.Length; i++)
                    {
                        var type = entityTypes[i];
                        var forGod = m_queuedNetworkUpdates[type];
                        var entryToUpdate = _getDesiredEntry(forGod, type);
                        NetworkManager.Instance.NotifyClientsOfLevelDataUpdate(entityTypes[i], entryToUpdate.CurrentLevel, entryToUpdate.GetLevelProgress());
                    }

                    m_queuedNetworkUpdates.Clear();
                }
            }
        }

        /// <summary>
        /// This is false when there is no entry or the level is 0. The level check keeps
        /// AtExactSpawnThreshold from indexing AmountPerLevel at -1.
        /// </summary>
        public bool AtExactSpawnThreshold(EntityType type, God forGod)
        {
            return _getDesiredEntry(forGod, type) is UnitLevelEntry _entry && ((_entry.CurrentLevel != 0) && _entry.AtExactSpawnThreshold());
        }

        /// <summary>
        /// Scans only the filled slots of the god's seat. A seat of -1 is treated as seat 0.
        /// </summary>
        public bool TypeAlreadySpawned(EntityType type, God forGod)
        {
            // Seat 1 starts at slot 16, so the two gods' entries never share a range.
            int seatNumber = forGod.SeatNumber == -1 ? 0 : forGod.SeatNumber;
            int seatOffset = UnitLevelingManager.ENTRIES_PER_GOD_MAX * seatNumber;
            int entryCount = m_godIndexCounts[seatNumber];

            for (int i = 0; i < entryCount; i++)
            {
                if( m_typesOfEntitiesSpawned_ARRAY[i + seatOffset].Type == type)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Throws on a null god and silently does nothing when LevelingDisabled is set. It does not
        /// check for duplicates, so a repeated type takes a new slot but lookups still find the
        /// first one.
        /// </summary>
        public void AddEntityType(EntityType type, [NotNull] God forGod, UnitKeywordStats stats, List<UnitBattleStats> battleStats)
        {
            if (forGod == null)
            {
                throw new ArgumentNullException(nameof(forGod));
            }

            if (LevelingDisabled)
                return;

            var entry = new UnitLevelEntry(stats, type, forGod);

            int seatNumber = forGod.SeatNumber == -1 ? 0 : forGod.SeatNumber;
            int seatOffset = UnitLevelingManager.ENTRIES_PER_GOD_MAX * seatNumber;
            // The post-increment claims the slot at the current count. Example: seat 1 holding 3
            // entries writes to slot 19 and its count becomes 4.
            seatOffset += m_godIndexCounts[seatNumber]++;

            m_typesOfEntitiesSpawned_ARRAY[seatOffset] = entry;
            
            // The list index doubles as the level. The action stored at index i runs when _levelUp
            // raises CurrentLevel to i.
            for (int i = 0; i < battleStats.Count; i++)
            {
                if( string.IsNullOrEmpty(battleStats[i].LevelUpFunction) == false )
                {
                    // The expected format is "Method:arg1,arg2". Example: "AddKeyword:Single"
                    // calls AddKeyword with ["Single"].
                    string[] parsed = battleStats[i].LevelUpFunction.Trim().Split(':');

                    if( parsed.Length == 0 )
                    {
                        Debug.LogError("Weird mess up, check for whitespace in LevelUpFunction of google sheets for entry " + battleStats[i].GoogleSheetUnitName + "!");
                        // Returning here leaves the entry in the array but skips the remaining
                        // actions and the level-up criteria.
                        return;
                    }

                    // Only a public method of this class with exactly the signature (List<string>,
                    // EntityType, God) is found. AddKeyword has that signature.
                    Type[] t = { typeof(List<string>), typeof(EntityType), typeof(God) };
                    var info = typeof(UnitLevelingManager).GetMethod(parsed[0], t);
                    if (info == null)
                    {
                        Debug.LogError("Looks like you're trying to invoke " + parsed[0] + " but it doesnt exist!  For unit " + battleStats[i].GoogleSheetUnitName);
                        return;
                    }

                    List<string> parameters = new List<string>();

                    if (parsed.Length > 1)
                    {
                        var split = parsed[1].Split(',');
                        for (int x = 0; x < split.Length; x++)
                        {
                            parameters.Add( split[x].Trim() );
                        }
                    }

                    // The delegate is bound to this manager instance. It is stored with the parsed
                    // parameters under level i.
                    entry.AddLevelUpAction(i, (Action<List<string>, EntityType, God>) Delegate.CreateDelegate(typeof(Action<List<string>, EntityType, God>), this, info), parameters);
                }
            }

            // Subscribes the counters that drive CheckLevelUp for this entry.
            _addLevelUpCriteria(type, forGod, stats.LevelUpStats);
        }

        /// <summary>
        /// Creates the entry if needed, then moves its viewer override up by half a level. After
        /// that, normal counting no longer sets the level.
        /// </summary>
        public void ForceUnitLevelUp( EntityType type, God forGod, UnitKeywordStats stats, List<UnitBattleStats> battleStats)
        {
            var entry = _debugEnsureValidEntry(forGod, type, stats, battleStats);
            entry.ForceLevelUp();
        }

        public void ForceUnitLevelDown(EntityType type, God forGod, UnitKeywordStats stats, List<UnitBattleStats> battleStats)
        {
            var entry = _debugEnsureValidEntry(forGod, type, stats, battleStats);
            entry.ForceLevelDown();
        }

        /// <summary>
        /// Reads the authoritative entry, which exists only where AddEntityType ran for this god
        /// and type.
        /// </summary>
        public float GetUnitLevelProgress(EntityType type, God forGod)
        {
            return _getDesiredEntry(forGod, type).GetLevelProgress();
        }

        /// <summary>
        /// The master returns the authoritative level. Other machines return the cached client
        /// level, but only when a local entry also exists; otherwise both return 0. Reading the
        /// cache may create a slot for the type.
        /// </summary>
        public int GetUnitLevel(EntityType type, God forGod)
        {
            var desiredEntry = _getDesiredEntry(forGod, type);

            if (PhotonNetwork.isMasterClient == true)
            {
                if (desiredEntry != null)
                {
                    return desiredEntry.CurrentLevel;
                }

                return 0;
            }

            if (desiredEntry != null)
            {
                return _getDesiredLevelAndProgress(forGod, type).Level;
            }

            return 0;
        }

        /// <summary>
        /// Used as a level-up action, and only parameters[0] is read. Names of AttackModifier
        /// values are OR'ed into the flags. Any other name must be a public bool field of the
        /// keyword stats, which is set to true. Changes apply to the entry's own copy of the stats.
        /// </summary>
        public void AddKeyword(List<string> parameters, EntityType type, God god)
        {
            string keywordString = parameters[0];

            var entry = _getDesiredEntry(god, type);

            // Enum.IsDefined needs the exact, case-sensitive member name.
            if( Enum.IsDefined( typeof(AttackModifier), keywordString ) == true )
            {
                AttackModifier attackMod = (AttackModifier) Enum.Parse(typeof(AttackModifier), keywordString);

                entry.keywordStats.AttackModifier = entry.keywordStats.AttackModifier | attackMod;

                if( attackMod == AttackModifier.Single )
                {
                    // Single and AreaOfEffect exclude each other. Example: flags of AreaOfEffect
                    // plus a new Single leave only Single.
                    entry.keywordStats.AttackModifier = entry.keywordStats.AttackModifier & ~AttackModifier.AreaOfEffect;
                }

                if( attackMod == AttackModifier.AreaOfEffect )
                {
                    entry.keywordStats.AttackModifier = entry.keywordStats.AttackModifier & ~AttackModifier.Single;
                }
            }
            else
            {
                // GetField finds public instance fields only. A misspelled name is logged and
                // nothing changes.
                FieldInfo sharedFieldInfo = entry.keywordStats.GetType().GetField(keywordString);

                if (sharedFieldInfo == null)
                {
                    Debug.LogError("Cannot find field " + keywordString + " when trying to set keyword, check spelling!");
                    return;
                }

                sharedFieldInfo.SetValue(entry.keywordStats, true);
            }
        }

        /// <summary>
        /// Returns the entry's instantiated copy, which includes keywords added by level-ups.
        /// </summary>
        public UnitKeywordStats GetKeywordStats(EntityType type, God god)
        {
            return _getDesiredEntry(god, type).keywordStats;
        }

        /// <summary>
        /// Handles a level-up message from the network. Spectators return before anything happens.
        /// Outside the unit viewer it narrates and raises the cached level by one. The local player
        /// is signalled in the unit viewer as well.
        /// </summary>
        private void _clientLevelUp(EntityType type, bool isClientsGod)
        {
            if (UnitViewerState.InUnitViewer == false)
            {
                var localGod = Player.LocalPlayer.God;
                if (localGod.IsSpectator())
                {
                    return;
                }

                var faction = localGod.Faction;

                if (isClientsGod == true)
                {
                    Narrator.Instance.Play(_getUnitLevelUpHook(type, faction));
                }
                else
                {
                    Narrator.Instance.Play(faction == Faction.Human ? NarratorAudioPlayer.Hook.EnemyUnitLevelUpHuman : NarratorAudioPlayer.Hook.EnemyUnitLevelUpUndead);
                }

                // Each message adds exactly one level to the cached record of the god it names.
                _getDesiredLevelAndProgress(isClientsGod == true ? localGod : localGod.GetOpponent(), type).Level++;
            }

            if( Player.LocalPlayer != null )
            {
                Player.LocalPlayer.SignalUnitLevelUp();
            }
        }

        /// <summary>
        /// Only progress is stored; the level argument is ignored. It always applies to the local
        /// player's god and is skipped when there is no god.
        /// </summary>
        private void _clientLevelDataUpdate(EntityType type, int level, float progress)
        {
            if (Player.LocalPlayer.God)
            {
                _getDesiredLevelAndProgress(Player.LocalPlayer.God, type).Progress = progress;
            }
        }

        /// <summary>
        /// Only Bomb depends on faction. Any type not listed gets the generic UnitLevelUp line.
        /// </summary>
        private NarratorAudioPlayer.Hook _getUnitLevelUpHook(EntityType entityType, Faction faction)
        {
            switch (entityType)
            {
                case EntityType.ArcherGuard:
                    return NarratorAudioPlayer.Hook.ArcherLevelUp;

                case EntityType.Bomb:
                    return (faction == Faction.Human) ? NarratorAudioPlayer.Hook.BomberLevelUpHuman : NarratorAudioPlayer.Hook.BomberLevelUpUndead;

                case EntityType.Giant:
                    return NarratorAudioPlayer.Hook.GiantLevelUp;

                case EntityType.HammerWarriorGuard:
                    return NarratorAudioPlayer.Hook.HammerKnightLevelUp;

                case EntityType.KnightGuard:
                    return NarratorAudioPlayer.Hook.KnightLevelUp;

                case EntityType.LightningCaster:
                    return NarratorAudioPlayer.Hook.WizardLevelUp;

                case EntityType.FleshLobber:
                    return NarratorAudioPlayer.Hook.FleshLobberLevelUp;

                case EntityType.Hulk:
                    return NarratorAudioPlayer.Hook.HulkLevelUp;

                case EntityType.Lich:
                    return NarratorAudioPlayer.Hook.LichLevelUp;

                case EntityType.Necromancer:
                    return NarratorAudioPlayer.Hook.NecromancerLevelUp;

                case EntityType.Skelemancer:
                    return NarratorAudioPlayer.Hook.SkeletonLevelUp;

                case EntityType.Witch:
                    return NarratorAudioPlayer.Hook.WitchLevelUp;

                case EntityType.Preserver:
                    return NarratorAudioPlayer.Hook.WarClericLevelUp;

                case EntityType.IceGolem:
                    return NarratorAudioPlayer.Hook.IceGolemLevelUp;

                case EntityType.Reaver:
                    return NarratorAudioPlayer.Hook.ReaverLevelUp;

                case EntityType.Behemoth:
                    return NarratorAudioPlayer.Hook.BehemothLevelUp;

                case EntityType.DemonLord:
                    return NarratorAudioPlayer.Hook.DemonLordLevelUp;

                case EntityType.DemonMage:
                    return NarratorAudioPlayer.Hook.DemonMageLevelUp;

                case EntityType.DemonWorm:
                    return NarratorAudioPlayer.Hook.DemonWormLevelUp;

                case EntityType.Ghoul:
                    return NarratorAudioPlayer.Hook.HorrorLevelUp;

                case EntityType.Womb:
                    return NarratorAudioPlayer.Hook.WarBotLevelUp;
            }

            return NarratorAudioPlayer.Hook.UnitLevelUp;
        }

        /// <summary>
        /// Subscribes one EntityCallback for the entry's criterion. The lambda captures the entry,
        /// adds the event value (1 per event for Spawned), calls CheckLevelUp and queues a sync.
        /// Kill, DealDamage and DamageOverTime pass this type and the opponent god and filter on
        /// stats.Type. The others pass Any and the owning god, and filter on stats.Type or on this
        /// type when stats.Type is Invalid. An unknown criterion subscribes nothing.
        /// </summary>
        private void _addLevelUpCriteria(EntityType type, [NotNull] God forGod, UnitLevelUpStats stats)
        {
            if (forGod == null)
            {
                throw new ArgumentNullException(nameof(forGod));
            }

            if (EntityManager.Instance == null)
            {
                throw new Exception($"{nameof(EntityManager)}.{nameof(EntityManager.Instance)}");
            }

            var entry = _getDesiredEntry(forGod, type);

            switch (stats.Criteria)
            {
                case UnitLevelUpStats.CriteriaType.Kill:
                    // The trailing true and the stats.Type filter are passed unchanged to
                    // AddToNewEntitiesCallback.
                    EntityManager.Instance.AddToNewEntitiesCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.DEATH,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += value;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod );
                            },
                            type,
                            forGod.GetOpponent()),
                                stats.Type,
                                true);
                    break;

                case UnitLevelUpStats.CriteriaType.Spawned:
                    var subjectType = stats.Type == EntityType.Invalid ? type : stats.Type;
                    // Spawned is the one criterion registered as a lifecycle callback, and it
                    // omits the trailing flag.
                    EntityManager.Instance.AddEntityLifecycleCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.SPAWN,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += 1;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod );
                            },
                            EntityType.Any,
                            forGod),
                        subjectType);
                    // Entities that already exist are counted at once. Example: 7 existing with
                    // thresholds [3, 5] gives amount 7, but this CheckLevelUp reaches only level
                    // 1. Each call raises at most one level, so level 2 waits for the next event.
                    entry.CurrentAmount += EntityManager.Instance.GetEntitiesOfGod(forGod, subjectType).Count;
                    entry.CheckLevelUp();
                    _queueNetworkEventIfNecessary(type, forGod );
                    break;

                case UnitLevelUpStats.CriteriaType.DealDamage:
                    EntityManager.Instance.AddToNewEntitiesCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.RECEIVED_DAMAGE,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += value;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod );
                            },
                            type,
                            forGod.GetOpponent()),
                                stats.Type,
                                true);
                    break;

                case UnitLevelUpStats.CriteriaType.Regenerate:
                    var subjectType2 = stats.Type == EntityType.Invalid ? type : stats.Type;
                    EntityManager.Instance.AddToNewEntitiesCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.REGENERATED_HEALTH,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += value;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod);
                            },
                            EntityType.Any,
                            forGod),
                        subjectType2,
                        true);
                    break;

                case UnitLevelUpStats.CriteriaType.Lifesteal:
                    var subjectType3 = stats.Type == EntityType.Invalid ? type : stats.Type;
                    EntityManager.Instance.AddToNewEntitiesCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.LIFESTEAL,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += value;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod);
                            },
                            EntityType.Any,
                            forGod),
                        subjectType3,
                        true);
                    break;

                case UnitLevelUpStats.CriteriaType.Heal:
                    var subjectType4 = stats.Type == EntityType.Invalid ? type : stats.Type;
                    EntityManager.Instance.AddToNewEntitiesCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.RECEIVED_HEALING,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += value;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod );
                            },
                            EntityType.Any,
                            forGod),
                        subjectType4,
                        true);
                    break;

                case UnitLevelUpStats.CriteriaType.DamageOverTime:
                    EntityManager.Instance.AddToNewEntitiesCallback(
                        new EntityCallback(
                            Entity.EntityCallbackType.RECEIVED_DOT_DAMAGE,
                            (entity, value) =>
                            {
                                entry.CurrentAmount += value;
                                entry.CheckLevelUp();
                                _queueNetworkEventIfNecessary(type, forGod );
                            },
                            type,
                            forGod.GetOpponent()),
                                stats.Type,
                                true);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// The master reads the local god's entry directly, so only other gods' changes need
        /// sending. A type already queued keeps its first god.
        /// </summary>
        private void _queueNetworkEventIfNecessary(EntityType type, God god)
        {
            if( god.IsLocalPlayer() == false && m_queuedNetworkUpdates.ContainsKey( type ) == false )
            {
                m_queuedNetworkUpdates[type] = god;
            }
        }

        /// <summary>
        /// Only the slot counts are reset. Old entries become unreachable because every scan stops
        /// at the count, and cache slots are reinitialised when reused.
        /// </summary>
        public void ClearLevelData()
        {
            m_godIndexCounts[0] = 0;
            m_godIndexCounts[1] = 0;
            m_clientLocalIndexCounts[0] = 0;
            m_clientLocalIndexCounts[1] = 0;
        }

        /// <summary>
        /// Never returns null; a missing type gets a fresh zeroed slot.
        /// </summary>
        public UnitLevelAndProgress GetLocalLevelProgress(EntityType type, God god)
        {
            return _getDesiredLevelAndProgress(god, type);
        }

        /// <summary>
        /// Returns the first matching entry in the god's seat, or null.
        /// </summary>
        private UnitLevelEntry _getDesiredEntry(God god, EntityType type)
        {
            int seatNumber = god.SeatNumber == -1 ? 0 : god.SeatNumber;
            int seatOffset = UnitLevelingManager.ENTRIES_PER_GOD_MAX * seatNumber;

            int entryCount = m_godIndexCounts[ seatNumber ];

            for( int i = 0; i < entryCount; i++ )
            {
                var entry = m_typesOfEntitiesSpawned_ARRAY[ i + seatOffset ];

                if( entry.Type == type )
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// On a miss it claims the next slot and resets it. Example: seat 0 with 2 cached types
        /// puts a new type in slot 2 and raises the count to 3.
        /// </summary>
        private UnitLevelAndProgress _getDesiredLevelAndProgress( God god, EntityType type)
        {
            int seatNumber = god.SeatNumber == -1 ? 0 : god.SeatNumber;
            int seatOffset = UnitLevelingManager.ENTRIES_PER_GOD_MAX * seatNumber;

            int entryCount = m_clientLocalIndexCounts[ seatNumber ];

            for( int i = 0; i < entryCount; i++ )
            {
                var entry = m_clientLocalUnitLevels_ARRAY[ i + seatOffset ];

                if( entry.Type == type )
                {
                    return entry;
                }
            }

            var newEntry = m_clientLocalUnitLevels_ARRAY[ seatOffset + entryCount ];
            m_clientLocalIndexCounts[ seatNumber ]++;
            newEntry.Type = type;
            newEntry.God = god;
            newEntry.Level = 0;
            newEntry.Progress = 0;

            return newEntry;
        }

        /// <summary>
        /// Two seats of 16 slots each, indexed by seat times 16 plus position.
        /// </summary>
        private UnitLevelEntry[] m_typesOfEntitiesSpawned_ARRAY = new UnitLevelEntry[UnitLevelingManager.ENTRIES_PER_GOD_MAX * 2];
        private UnitLevelAndProgress[] m_clientLocalUnitLevels_ARRAY = new UnitLevelAndProgress[UnitLevelingManager.ENTRIES_PER_GOD_MAX * 2];
        private int[] m_godIndexCounts = new int[2];
        private int[] m_clientLocalIndexCounts = new int[2];
        /// <summary>
        /// Capacity per seat in both arrays.
        /// </summary>
        private const int ENTRIES_PER_GOD_MAX = 16;

        /// <summary>
        /// When LevelingDisabled is set, AddEntityType returns early and the second lookup yields
        /// null.
        /// </summary>
        private UnitLevelEntry _debugEnsureValidEntry(God god, EntityType type, UnitKeywordStats stats, List<UnitBattleStats> battleStats)
        {
            var entry = _getDesiredEntry(god, type);

            if (entry == null)
            {
                AddEntityType(type, god, stats, battleStats);
                return _getDesiredEntry(god, type);
            }

            return entry;
        }

        /// <summary>
        /// Authoritative per-god, per-type leveling state. AmountPerLevel holds cumulative
        /// thresholds, and CurrentLevel counts how many have been passed.
        /// </summary>
        private class UnitLevelEntry
        {
            public int CurrentLevel;
            public float CurrentAmount;
            public UnitLevelUpStats Stats;
            /// <summary>
            /// Maps a level to the action and its string parameters, run by _levelUp on reaching
            /// that level.
            /// </summary>
            public Dictionary<int, KeyValuePair<Action<List<string>, EntityType, God>, List<string>>> LevelUpAction;
            public EntityType Type;
            public God ForGod;
            public UnitKeywordStats keywordStats;
            /// <summary>
            /// A value of -1 means normal progression. Otherwise it holds a forced level that moves
            /// in steps of 0.5 and is truncated in CheckLevelUp.
            /// </summary>
            private float m_unitViewerOverride = -1;

            public UnitLevelEntry(UnitKeywordStats stats, EntityType type, God forGod)
            {
                Stats = stats.LevelUpStats;
                CurrentLevel = 0;
                CurrentAmount = 0;
                LevelUpAction = new Dictionary<int, KeyValuePair<Action<List<string>, EntityType, God>, List<string>>>();
                Type = type;
                ForGod = forGod;
                keywordStats = UnityEngine.Object.Instantiate(stats);
            }

            public void AddLevelUpAction(int level, Action<List<string>, EntityType, God> action, List<string> param)
            {
                var entry = new KeyValuePair<Action<List<string>, EntityType, God>, List<string>>(action, param);
                LevelUpAction[level] = entry;
            }

            /// <summary>
            /// Returns the fraction of the current band. Example: thresholds [10, 25] at level 1
            /// with amount 16 give (16 - 10) / (25 - 10) = 0.4. At level 0 with amount 4 the result
            /// is 4 / 10. At the maximum level it returns 1.
            /// </summary>
            public float GetLevelProgress()
            {
                if (CurrentLevel == Stats.AmountPerLevel.Count)
                {
                    return 1f;
                }
                else
                {
                    float amountForCurrentLevel = (CurrentLevel != 0) ? (Stats.AmountPerLevel[CurrentLevel] - Stats.AmountPerLevel[CurrentLevel - 1]) : Stats.AmountPerLevel[CurrentLevel];
                    float amountTowardsCurrentLevel = (CurrentLevel != 0) ? (CurrentAmount - Stats.AmountPerLevel[CurrentLevel - 1]) : CurrentAmount;
                    return amountTowardsCurrentLevel / amountForCurrentLevel;
                }
            }

            /// <summary>
            /// With an override, the level is set from it and the amount from the previous
            /// threshold, and it returns true. This path runs no action and sends no network
            /// notice. Otherwise it raises at most one level when the amount reaches the next
            /// threshold.
            /// </summary>
            public bool CheckLevelUp()
            {
                if (m_unitViewerOverride != -1)
                {
                    CurrentLevel = (int) m_unitViewerOverride;
                    if( CurrentLevel > 0 )
                    {
                        CurrentAmount = Stats.AmountPerLevel[CurrentLevel - 1];
                    }
                    else
                    {
                        CurrentAmount = 0f;
                    }

                    if (Player.LocalPlayer)
                        Player.LocalPlayer.SignalUnitLevelUp();

                    return true;
                }

                if (CurrentLevel < Stats.AmountPerLevel.Count)
                {
                    if (CurrentAmount >= Stats.AmountPerLevel[CurrentLevel])
                    {
                        _levelUp();
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// True for the Spawned criterion when the amount equals the threshold just passed.
            /// Callers must ensure the level is at least 1.
            /// </summary>
            public bool AtExactSpawnThreshold()
            {
                return (Stats.Criteria == UnitLevelUpStats.CriteriaType.Spawned && CurrentAmount == Stats.AmountPerLevel[CurrentLevel - 1]);
            }

            /// <summary>
            /// The first call moves the override from -1 to 0.5, which truncates to level 0. A
            /// second call gives 1.0 and level 1, so two calls are needed per level. It stops at
            /// AmountPerLevel.Count.
            /// </summary>
            public void ForceLevelUp()
            {
                if(m_unitViewerOverride == -1)
                {
                    m_unitViewerOverride = 0f;
                }

                if( m_unitViewerOverride == Stats.AmountPerLevel.Count)
                {
                    return;
                }

                m_unitViewerOverride += 0.5f;
                CheckLevelUp();
            }

            /// <summary>
            /// Mirrors ForceLevelUp in half steps and stops at 0.
            /// </summary>
            public void ForceLevelDown()
            {
                if (m_unitViewerOverride == -1)
                {
                    m_unitViewerOverride = 0f;
                }

                if (m_unitViewerOverride == 0)
                {
                    return;
                }

                m_unitViewerOverride -= 0.5f;
                CheckLevelUp();
            }

            /// <summary>
            /// The level is raised before the action lookup, so the action runs for the new level.
            /// The final notice passes true when ForGod is not the local player, and clients read
            /// this as isClientsGod.
            /// </summary>
            private void _levelUp()
            {
                CurrentLevel++;

                if( LevelUpAction.ContainsKey( CurrentLevel ) == true )
                {
                    LevelUpAction[CurrentLevel].Key.Invoke( LevelUpAction[CurrentLevel].Value, Type, ForGod );
                }

                if (UnitViewerState.InUnitViewer == false)
                {
                    var faction = Player.LocalPlayer.God.Faction;

                    if(ForGod.IsLocalPlayer() )
                    {
                        Narrator.Instance.Play(UnitLevelingManager.Instance._getUnitLevelUpHook(Type, faction));
                    }
                    else
                    {
                        Narrator.Instance.Play(faction == Faction.Human ? NarratorAudioPlayer.Hook.EnemyUnitLevelUpHuman : NarratorAudioPlayer.Hook.EnemyUnitLevelUpUndead);
                    }
                }

                if ( Player.LocalPlayer != null)
                {
                    Player.LocalPlayer.SignalUnitLevelUp();
                }

                if (NetworkManager.Instance)
                    NetworkManager.Instance.NotifyClientsOfUnitLeveledUp(Type, !ForGod.IsLocalPlayer() );
            }
        }
    }
}
