/*
 * Runs the AI player's decision-making on a background thread and hands the chosen card plays back
 * to the main thread. The main thread snapshots both players' entities and magic into an
 * AiGameStateUpdate under lock(this). Once per keepalive signal, the worker drains queued
 * callbacks, copies that snapshot into its own AiGameState of test gods, lets AITactics and the
 * action list score actions, and stores the winner in m_chosenActions. The main thread polls
 * PopChosenAction, gated by SpawnTimer and magic, and each pop queues an OnDone callback back to
 * the worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Steamworks;
using Tayx.Graphy.Graph_Management;
using RALRENOR.AI.Sim;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.Net;
using RALRENOR.Pathfinding;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Experimental.AI;
using Debug = UnityEngine.Debug;
using Random = System.Random;

namespace RALRENOR.AI
{
    public class AIBrain
    {
        /// <summary>
        /// Shared by every brain through RandRange; _getTimeBetweenSpawns uses UnityEngine.Random
        /// instead.
        /// </summary>
        public static Random Random = new Random();

        /// <summary>
        /// One card play for the main thread to carry out: which card and where. _updateAI builds
        /// these and PopChosenAction hands them out one at a time.
        /// </summary>
        public class ActionData
        {
            public CardName           Card;
            public Vector3            Position;
            public override string ToString()
            {
                return "[" + this.MembersString() + "]";
            }
            public ActionData(CardName card, Vector3 position)
            {
                Card      = card;
                Position = position;
            }
        }

        /// <summary>
        /// Static, so each AIBrain constructor replaces it with a new "ailog" logger and it refers
        /// to the most recently built brain's logger.
        /// </summary>
        public static RALRENOR.Util.FileLogger Log;
        /// <summary>
        /// Static queue of debug strings filled by _popChosenAction and _addDebugLog.
        /// </summary>
        public static BlockingQueue<string> DebugLog = new BlockingQueue<string>();

        private AIPlayer                    m_aiplayer;
        private Thread                      m_thread;
        private StaticPathFinder            m_staticPathFinder;
        /// <summary>
        /// Update counts this down by frame time, and PopChosenAction returns null while it is
        /// above zero. It is set by _onStateChange at state changes and by _popChosenAction after
        /// the last queued play.
        /// </summary>
        public float SpawnTimer { get; private set; }

        private TestGod               m_god;
        /// <summary>
        /// The scored action whose plays sit in m_chosenActions. It is set on the worker in
        /// _updateAI and reported back through OnDone and OnDoAction once a play is popped.
        /// </summary>
        private IAIAction             m_chosenActionActual;
        private AITactics             m_tactics;
        private List<ChooserWidgetElementData> m_cards;
        private IAIActionList m_actionList;
        public float SkillLevel
        {
            get { return m_aiplayer.DynamicSkillLevel; }
        }
        private float m_graphTimer;
        private AITacticsData         m_tacticsData;
        private AIMap                 m_aiMap;
        private IGroundTester         m_groundTester;
        private GameRegionManager     m_regionManager;
        private FormationCache        m_formationCache;
        public  bool NoGoodAction { get; private set; }
        public float BattleAdjudication = 1f;

        /// <summary>
        /// Sets up a private simulated match: a TestGod for the AI in seat 1 and one for the local
        /// player in seat 0, both sharing one TestEntityManager and one card info getter. It can
        /// fill m_gameState because field initializers run before this body. Tactics and the action
        /// list are not built here; the worker thread creates them when it starts.
        /// </summary>
        public AIBrain([NotNull] AIPlayer aiplayer, [NotNull] List<ChooserWidgetElementData> cardList, [NotNull] AITacticsData tacticsData, [NotNull] StaticPathFinder pathFinder)
        {
            if (aiplayer == null) throw new ArgumentNullException(nameof(aiplayer));
            if (cardList == null) throw new ArgumentNullException(nameof(cardList));
            if (tacticsData == null) throw new ArgumentNullException(nameof(tacticsData));
            if (pathFinder == null) throw new ArgumentNullException(nameof(pathFinder));

            Log = new FileLogger("ailog");
            m_aiplayer = aiplayer;
            m_staticPathFinder = pathFinder;

            // Card info comes from the current match settings, so GameManager.Instance must exist
            // before a brain is built.
            var cards = RALRENOR.Net.GameManager.Instance.MatchSettings.CreateCardInfoGetter();

            var entityManager = new TestEntityManager();
            
            // The AI's own god. Seat 1 matches the index AiGameState reads for magic, cards and
            // unit counts.
            var tgod = new TestGod(entityManager, cards)
            {
                SeatNumber           = 1,
                ID                   = "__IAMTHEAIGOD__",
                IsAI                 = true,
                Cards                = cardList,
                CardInstanceList     = aiplayer.GetCardInstanceList()
            };

            // The opponent mirror takes the local player's god ID, so Player.LocalPlayer must
            // already be set.
            var tgodVs = new TestGod(entityManager, cards)
            {
                SeatNumber           = 0,
                ID                   = Player.LocalPlayer.God.GodID
            };

            tgod.Opponent = tgodVs;
            tgodVs.Opponent = tgod;

            // Both stay in the prepare-for-war state until the first snapshot from UpdateGameState
            // is applied.
            tgod.PreparingForWar = tgodVs.PreparingForWar = true;

            m_gameState.Gods[tgod.SeatNumber] = tgod;
            m_gameState.Gods[tgodVs.SeatNumber] = tgodVs;
            m_gameState.EntityManager = entityManager;

            m_god = tgod;

            // Needs an AIMap in the loaded scene; FindObjectOfType returns null otherwise and the
            // next line would throw.
            m_aiMap = UnityEngine.Object.FindObjectOfType<AIMap>();
            m_formationCache = new FormationCache(m_aiMap.CommonData.FormationManager);

            m_groundTester = pathFinder;
            m_regionManager = new GameRegionManager(m_aiMap, m_groundTester);
            m_tacticsData = tacticsData;
            m_cards = cardList;
        }
        /// <summary>
        /// m_gods holds the real match gods indexed by seat. m_igods holds the test gods, with the
        /// opponent at 0 and the AI at 1. UpdateGameState pairs the two arrays by index.
        /// </summary>
        private God[]             m_gods = new God[2];
        private IGod[]            m_igods = new IGod[2];
        /// <summary>
        /// Both players' conversions in UpdateGameState share this patcher, and it patches targets
        /// only after both have run.
        /// </summary>
        private EntityTargetPatcher m_targetPatcher = new EntityTargetPatcher();
        /// <summary>
        /// Stores the card list; the action list is rebuilt only once tactics exist. Before that,
        /// the worker applies m_cards when it creates tactics.
        /// </summary>
        public void SetConfig(List<ChooserWidgetElementData> cardList)
        {
            m_cards = cardList;
            if (m_tactics != null)
            {
                SetupCards(m_cards);
            }
        }

        /// <summary>
        /// Runs on the worker thread at the start of _run, and the same StaticPathFinder is passed
        /// for both path-finding arguments. SetupCards then builds the action list, which needs
        /// m_tactics.
        /// </summary>
        private void _createTactics(AIMapData aiMap)
        {
            m_tactics = new AITactics(aiMap, m_god, m_gameState.EntityManager,
                m_groundTester, m_regionManager, m_staticPathFinder, m_staticPathFinder,
                m_tacticsData, m_formationCache);
                
            SetupCards(m_cards);
        }

        public void PrintGraph()
        {
            m_simpleGraph.PrintForSpreadsheet();
        }

        /// <summary>
        /// Returns a uniform float in [min, max) by scaling NextDouble by the span and shifting it.
        /// For example, min 2, max 5 and NextDouble 0.5 give 3.5.
        /// </summary>
        public static float RandRange(float min, float max)
        {
            return (float) (Random.NextDouble() * (max - min)) + min;
        }

        /// <summary>
        /// Main-thread snapshot of the match, written by UpdateGameState and read by
        /// _applyGameState, both under lock(this). Gods is indexed by seat.
        /// </summary>
        public class AiGameStateUpdate
        {
            public class GodState
            {
                public float                MagicPool;
                public float                MagicFillRate;
                public bool                 PreparingForWar;
                public bool                 BetweenRounds;
                /// <summary>
                /// Preallocated for 128 entries; Reset only clears it, so the same list is reused
                /// for every snapshot.
                /// </summary>
                public List<TestEntity> Entities = new List<TestEntity>(128);
                
                public void Reset()
                {
                    Entities.Clear();
                }
            }
            
            public void Reset()
            {
                foreach (var god in Gods)
                {
                    god.Reset();
                }
            }
            public      GodState[]       Gods     = new GodState[] { new GodState(), new GodState() };
            public SimGameInfo GameInfo = new SimGameInfo();
        }

        /// <summary>
        /// The worker's own view of the match, with Gods indexed by seat. The provider members all
        /// answer for the AI god in seat 1.
        /// </summary>
        public class AiGameState : IChooserWidgetProvider
        {
            public TestEntityManager EntityManager;
            public TestGod[] Gods  = new TestGod[2];
            /// <summary>
            /// AI unit counts keyed by lower-case name, rebuilt by AssignUnits on each applied
            /// snapshot.
            /// </summary>
            private Dictionary<string, int> m_myUnitPopulations = new Dictionary<string, int>();

            public float GetAvailableMagic()
            {
                return Gods[1].MagicPool;
            }

            public bool WarBegun()
            {
                return Gods[1].WarBegun();
            }

            public CardInstanceList GetCardInstanceList()
            {
                return Gods[1].GetCardInstanceList();
            }

            public bool IsAI
            {
                //hack
                get { return true; }
            }
            
            public ICardInfoProvider CardInfoProvider
            {
                get{ return Gods[1].CardInfoProvider; }
            }

            /// <summary>
            /// Case-insensitive because both stored and queried names are lower-cased, and unknown
            /// names give 0. For example, after two Knight entities are counted, "KNIGHT" returns
            /// 2.
            /// </summary>
            public int GetUnitCount(string unitName)
            {
                int count;
                if (m_myUnitPopulations.TryGetValue(unitName.ToLower(), out count))
                {
                    return count;
                }

                return 0;
            }

            public God GetGod()
            {
                return null;
            }
            
            /// <summary>
            /// Replaces every entity in the shared manager with the snapshot's entities, then
            /// recounts the AI's units. It runs on the worker inside lock(this) through
            /// _applyGameState.
            /// </summary>
            public void AssignUnits(AiGameStateUpdate nextGameState)
            {
                EntityManager.RemoveAllEntities();
                for (int i = 0; i < 2; i++)
                {
                    var godState = nextGameState.Gods[i];
                    var godVS = Gods[i];
                    for (int j = 0; j < godState.Entities.Count; j++)
                    {
                        // The manager receives the Clone() result rather than the snapshot entity
                        // itself, so the next UpdateGameState can clear the snapshot lists.
                        var ped = godState.Entities[j].Clone();
                        ped.Check();
                        EntityManager.AddEntity(godVS, ped);
                    }
                }
                
                m_myUnitPopulations.Clear();
                
                // Only seat 1, the AI, is counted.
                var entities = nextGameState.Gods[1].Entities;
                for (int i=0; i<entities.Count; ++i)
                {
                    string unitName = entities[i].Name.ToString().ToLower();
                    if (!m_myUnitPopulations.ContainsKey(unitName))
                    {
                        m_myUnitPopulations[unitName] = 0;
                    }
                    
                    ++m_myUnitPopulations[unitName];
                }
            }

            /// <summary>
            /// Calls to this compile only in DEBUG builds.
            /// </summary>
            [Conditional("DEBUG")]
            public void _checkEntityLists(AiGameStateUpdate nextGameState, bool assertNotEmpty = true)
            {
                for (int i = 0; i < 2; i++)
                {
                    var godState = nextGameState.Gods[i];
                    var god = Gods[i];
                }
            }
        }

        /// <summary>
        /// Main-thread tick that reports exceptions stored by the worker and counts SpawnTimer down
        /// by the frame time.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < m_exceptions.Count; i++)
            {
                UnityEngine.Debug.LogException(m_exceptions[i]);
            }
            
            m_exceptions.Clear();

            SpawnTimer -= Time.deltaTime;
        }

        /// <summary>
        /// Main-thread snapshot of the real match into m_nextGameState, which also resets the
        /// static AI pools. The lock stops the worker from applying a half-written snapshot in
        /// _applyGameState.
        /// </summary>
        public void UpdateGameState(AIPlayer god)
        {
            lock (this)
            {
                m_nextGameState.Reset();
                AICache.ResetStaticPools();
                m_gods[god.GetOpponent().SeatNumber] = god.GetOpponent();
                m_gods[god.SeatNumber]               = god;
                
                m_igods[0] = m_god.GetOpponent();
                m_igods[1] = m_god;
                
                m_targetPatcher.Reset();
                
                // A seat with no god keeps an empty GodState after Reset.
                for (int i = 0; i < 2; i++)
                {
                    if (m_gods[i] != null)
                        _updateGameStateForGod(m_gods[i], m_igods[i], m_nextGameState.Gods[i], m_targetPatcher);
                }

                // Runs after both players' entities are converted, then fills the game-wide info.
                m_targetPatcher.PatchTargets();
                SimGameInfo.CreateFromGame(m_nextGameState.GameInfo);
            }
        }

        /// <summary>
        /// Starts the worker only when none is running. Because _run clears m_thread on exit, a
        /// later call can start a new thread. With CreateThread off, no thread starts and _updateAI
        /// never runs.
        /// </summary>
        private void _startRunningIfNot()
        {
            if(m_thread == null && BrainOptions.CreateThread)
            {
                m_thread = new Thread(_run);
                m_thread.Name = "AIBrain";
                m_thread.Start();
            }
        }

        public AIBrainOptions BrainOptions => m_tacticsData.BrainOptions;
        /// <summary>
        /// Initialized before the constructor body, which then fills its Gods and EntityManager.
        /// </summary>
        private AiGameState   m_gameState = new AiGameState();

        /// <summary>
        /// Callbacks queued from the main thread. The worker runs them in order at the start of
        /// each pass under the same lock.
        /// </summary>
        private List<Action> m_actions = new List<Action>();

        /// <summary>
        /// Copies the latest snapshot into the worker's test gods and tactics. The caller holds
        /// lock(this) because UpdateGameState writes the same object.
        /// </summary>
        private void _applyGameState()
        {
            m_gameState.AssignUnits(m_nextGameState);
            for (int i = 0; i < 2; i++)
            {
                var god = m_gameState.Gods[i];
                var godState = m_nextGameState.Gods[i];
                god.PreparingForWar = godState.PreparingForWar;
                god.BetweenRounds = godState.BetweenRounds;
                god.MagicPool      = godState.MagicPool;
                god.MagicFillRate  = godState.MagicFillRate;
            }

            m_tactics.GameInfo = m_nextGameState.GameInfo.Clone();
        }

        private AiGameStateUpdate m_nextGameState = new AiGameStateUpdate();

        /// <summary>
        /// Plays waiting for the main thread, guarded by locking the list itself. It usually holds
        /// one play, or several for an all-in-one attack.
        /// </summary>
        private List<ActionData> m_chosenActions = new List<ActionData>(2);

        /// <summary>
        /// Converts one real god's entities into test entities in godState. It also copies the
        /// god's magic and whether it is between rounds or preparing for war.
        /// </summary>
        private static void _updateGameStateForGod(God god, IGod igod, AiGameStateUpdate.GodState godState, EntityTargetPatcher targetPatcher)
        {
            AITactics._createTestEntities(god, igod, targetPatcher, godState.Entities);
            godState.MagicPool      = god.MagicPool;
            godState.MagicFillRate  = god.MagicFillRate;
            godState.BetweenRounds  = god.State   == God.GodState.RoundOver;
            godState.PreparingForWar  = god.State    == God.GodState.PrepareForWar;
        }

        /// <summary>
        /// Keeps the list for later use and registers it with the worker's game state, which also
        /// rebuilds the action list.
        /// </summary>
        public void SetupCards(List<ChooserWidgetElementData> cards)
        {
            m_cards = cards;
            SetupCards(m_gameState, cards);
        }
        
        /// <summary>
        /// Worker thread body: builds tactics, then loops until ShutDown or an error clears
        /// m_thread. A pass runs only when AIPlayer.BrainKeepalive is set and clears that flag, so
        /// the main thread decides how often the AI thinks. SleepMs paces the polling between
        /// checks.
        /// </summary>
        private void _run()
        {
            double threadBeginTime = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            double totalTime = 0;
            bool profileThread = BrainOptions.ProfileThread;

            try
            {

                _createTactics(m_aiMap.AIMapData);
                while (m_thread != null)
                {
                    if (BrainOptions.SleepMs != 0)
                    {
                        Thread.Sleep(BrainOptions.SleepMs);
                    }

                    if (AIPlayer.BrainKeepalive)
                    {
                        if (BrainOptions.SkipUpdate == false)
                        {
                            // Cleared before any work, so one keepalive gives one pass.
                            AIPlayer.BrainKeepalive = false;
                            // Each _checkContinue call ends the pass early once its source line
                            // reaches BrainOptions.ContinueLineNumber.
                            if (_checkContinue())
                            {
                                continue;
                            }

                            m_timer.Start();

                                // Drained before the snapshot is applied, so events such as
                                // SignalGameStart reach tactics first.
                                lock (m_actions)
                                {
                                    for (int i = 0; i < m_actions.Count; i++)
                                    {
                                        m_actions[i]();
                                    }

                                    m_actions.Clear();
                                }
                                if (_checkContinue())
                                {
                                    continue;
                                }

                                lock (this)
                                {
                                    _applyGameState();
                                }
                                if (_checkContinue())
                                {
                                    continue;
                                }
                                m_tactics.ClearEntityCache();
                                if (_checkContinue())
                                {
                                    continue;
                                }

                                // totalBrainTime is the time in seconds since the previous pass
                                // ended, or since the thread started.
                                double threadEndTime = 0;
                                double totalBrainTime = 0;
                                if (BrainOptions.EnableTimer)
                                {
                                    threadEndTime = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                                    totalBrainTime = threadEndTime - threadBeginTime;
                                }

                                if (_checkContinue())
                                {
                                    continue;
                                }

                                if (BrainOptions.EnableTimer)
                                {
                                    totalTime += totalBrainTime;
                                    if (totalTime > 1) //reset every second
                                    {
                                        totalTime = 0;
                                    }
                                }
                                if (_checkContinue())
                                {
                                    continue;
                                }

                                // No scoring happens until path data is loaded, or while the AI
                                // god is between rounds; m_chosenActions is then left untouched.
                                if (m_staticPathFinder.DataLoaded() && m_god.BetweenRounds == false)
                                {
                                    _updateAI();
                                }
                                
                                m_timer.Stop();
                                if (BrainOptions.EnableTimer)
                                {
                                    // The next pass measures from this pass's end.
                                    threadBeginTime = threadEndTime;
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the thread, and it is stored for Update to log on the main
                // thread.
                m_exceptions.Add(e);
            }

            // Lets _startRunningIfNot start a fresh thread later.
            m_thread = null;
        }
        
        /// <summary>
        /// The compiler supplies the caller's source line. With ContinueLineNumber at 0 this is
        /// always false; otherwise, calls from that line onward return true, which cuts every later
        /// step of the pass.
        /// </summary>
        private bool _checkContinue([System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            int line = BrainOptions.ContinueLineNumber;
            return line != 0 && lineNumber >= line;
        }
        /// <summary>
        /// Adds the cards to the AI's card instance list, then recreates the action list for m_god
        /// and m_tactics at the current skill level. m_tactics must already exist.
        /// </summary>
        public void SetupCards(AiGameState dataProvider, List<ChooserWidgetElementData> cards)
        {
            dataProvider.GetCardInstanceList().AddCards(cards, dataProvider);

            m_actionList = AIActionList.CreateDefaultList(m_god, m_tactics, SkillLevel);
        }

        /// <summary>
        /// Drops pending plays and holds spawning for the round-start wait from the difficulty
        /// settings.
        /// </summary>
        private void _onStateChange()
        {
            m_chosenActions.Clear();
            SpawnTimer = m_aiplayer.DifficultyInfo.WaitForActionRoundStart;
        }

        /// <summary>
        /// The tactics callback is queued before the thread starts. The worker creates tactics
        /// first and then runs the queue on its first pass.
        /// </summary>
        public void SignalGameStart(AIPlayer god)
        {
            _onStateChange();
            UpdateGameState(god);
            _addThreadedAction(() => m_tactics.SignalGameStart());
            _startRunningIfNot();
        }
        
        public void SignalPrepareForWar()
        {
            _onStateChange();
            UpdateGameState(m_aiplayer);
        }

        public void SignalRoundOver()
        {
            _onStateChange();
            UpdateGameState(m_aiplayer);
        }
        
        /// <summary>
        /// Worker-side choice of the next play. It scores all actions and takes the best for the
        /// current skill level. If that action has a card, a position and a spawnable spot, its
        /// plays replace m_chosenActions. NoGoodAction is set only when the best action is missing,
        /// has no card or is delayed.
        /// </summary>
        private void _updateAI()
        {
            NoGoodAction = false;
            if (_checkContinue())
            {
                return;
            }

            m_tactics.ClearEntityCache();
            if (_checkContinue())
            {
                return;
            }

            m_actionList.CalculateActions();
            
            if (_checkContinue())
            {
                return;
            }

            var action = _getBestAction();
            _updateDebugInfo(action);
            if (_checkContinue())
            {
                return;
            }

            lock (m_chosenActions)
            {
                m_chosenActions.Clear();
                if( action != null && action.Card != CardName.Invalid && action.DelayAction==false)
                {
                    ChooserWidgetElementData card = AIUtil.GetCardData(m_cards, action.Card);
                    CardInstance cardInstance = m_gameState.GetCardInstanceList().GetCardInstance(action.Card);
                    
                    if(card != null )
                    {
                        var position = action.GetPosition();
                        if (position != null)
                        {
                            Vector3 pos = position.Value;
                            // Cards marked SpawnAnywhere skip the tactics spawn-position test.
                            bool canSpawn = card.SpawningOptions == ChooserWidgetElementData.SpawnOptions.SpawnAnywhere || _canSpawnAtPos(pos);
                            if (canSpawn == false)
                            {
                                action.GetPosition();
                                _canSpawnAtPos(pos);
                            }

                            if (canSpawn && m_chosenActions.Count == 0)
                            {
                                // An all-in-one attack queues all of its plays at once, each with
                                // its own position. Any other action queues a single play at the
                                // chosen position.
                                if (action is AttackBattleSimAction attackAction && attackAction.AllInOne)
                                {
                                    foreach (var a in attackAction.GetActions())
                                    {
                                        m_chosenActions.Add(new ActionData(a.Card, a.Position));
                                    }
                                }
                                else
                                {
                                    m_chosenActions.Add(new ActionData(action.Card, pos));
                                }

                                m_chosenActionActual = action;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    NoGoodAction = true;
                }
            }
        }
        
        private void _updateDebugInfo(IAIAction action)
        {
        }

        /// <summary>
        /// Returns the next play without removing it and without checking SpawnTimer or magic.
        /// </summary>
        public ActionData PeekChosenAction()
        {
            lock (m_chosenActions)
            {
                return m_chosenActions.Count > 0 ? m_chosenActions[0] : null;
            }
        }
        
        /// <summary>
        /// Main-thread poll that returns nothing while SpawnTimer runs, otherwise the next play if
        /// the AI can afford it.
        /// </summary>
        public ActionData PopChosenAction(float magic)
        {
            if (SpawnTimer > 0)
            {
                return null;
            }

            lock (m_chosenActions)
            {
                return _popChosenAction(magic);
            }
        }

        /// <summary>
        /// Leaves the play queued when its cost exceeds magic, so a later call with more magic gets
        /// the same play. Once a play is popped, the OnDone report is queued for the worker.
        /// </summary>
        public ActionData _popChosenAction(float magic)
        {
            if (m_chosenActions.Count > 0)
            {
                var action = m_chosenActions[0];
                if (action != null && m_god.GetCardCost(action.Card) > magic)
                {
                    return null;
                }

                m_chosenActions.RemoveAt(0);

                if (action == null)
                {
                    RALRENORLog.Error("null action");
                }

                // Runs on the worker's next pass and tells the action and the action list that the
                // play was made.
                _addThreadedAction(() =>
                {
                    if (m_chosenActionActual != null)
                    {
                        m_chosenActionActual.OnDone();
                        m_actionList.OnDoAction(m_chosenActionActual);
                    }

                    m_chosenActionActual = null;
                });
                // SpawnTimer restarts only after the last queued play, so the plays of an
                // all-in-one attack go out back to back. Cards listed in IgnoreSpawnTime never
                // restart it.
                if (m_tacticsData.IgnoreSpawnTime.Contains(action.Card) == false && m_chosenActions.Count == 0)
                {
                    SpawnTimer = _getTimeBetweenSpawns();
                }

                DebugLog.Enqueue("chosen action pulled:");
                return action;
            }

            return null;
        }

        public void OnTowerDestroyed(Tower tower)
        {
            _addThreadedAction(() =>
            {
                m_tactics.OnTowerDestroyed();
            });
        }

        /// <summary>
        /// Handled the same way as losing one of the AI's own towers.
        /// </summary>
        public void OnOpponentTowerDestroyed(Tower tower)
        {
            _addThreadedAction(() =>
            {
                m_tactics.OnTowerDestroyed();
            });
        }

        public void OnAddEntity(Entity entity)
        {
            // Queued so tactics see the entity on the worker thread.
            _addThreadedAction(() => { m_tactics.OnAddEntity(entity); });
        }

        private bool _canSpawnAtPos(Vector3 pos)
        {
            return m_tactics.CanSpawnAtPos(m_god, pos);
        }

        private IAIAction _getBestAction()
        {
            return m_actionList.GetBestAction(SkillLevel);
        }

        /// <summary>
        /// Gods[0] is the opponent: while it prepares for war the gap is half a second, otherwise
        /// it is a random time between the difficulty's min and max.
        /// </summary>
        private float _getTimeBetweenSpawns()
        {
            if (m_gameState.Gods[0].PreparingForWar)
            {
                return 0.5f;
            }
            
            var min = m_aiplayer.DifficultyInfo.MinTimeBeforeSpawning;
            var max = m_aiplayer.DifficultyInfo.MaxTimeBeforeSpawning;
            
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Calls compile only in the editor, and they enqueue only when AI debugging is on.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private static void _addDebugLog(string data)
        {
            if (RALRENORDebug.AIDebug)
            {
                DebugLog.Enqueue(data);
            }
        }
        /// <summary>
        /// Time measured by m_timer, which runs from the action drain through _updateAI in each
        /// pass.
        /// </summary>
        public float ProcessTime { 
            get { return m_timer.TimeTaken;} 
        }
        private SimpleGraph m_simpleGraph = new SimpleGraph(2f);
        private Timer m_timer = new Timer();
        /// <summary>
        /// The worker sees the null m_thread at its next loop check and exits after finishing its
        /// current pass.
        /// </summary>
        public void ShutDown()
        {
            m_thread = null;
        }

        /// <summary>
        /// Locked because the main thread adds while the worker drains.
        /// </summary>
        private void _addThreadedAction(Action a)
        {
            lock (m_actions)
            {
                m_actions.Add(a);
            }
        }

        [Conditional("UNITY_EDITOR")]
        private void _addNoCastReason(string noCastReason)
        {
            if (!RALRENORDebug.AIDebug)
            {
                return;
            }
        }
        
        /// <summary>
        /// Calls compile only when AI_LOG is defined; the hash code tells brains apart.
        /// </summary>
        [Conditional("AI_LOG")]
        private void _log(object o)
        {
            Debug.Log("#AI# " + o + " [" + GetHashCode() + "]");
        }
        /// <summary>
        /// Filled by the worker's catch block and emptied by Update.
        /// </summary>
        private List<Exception> m_exceptions = new List<Exception>();
    }
}
