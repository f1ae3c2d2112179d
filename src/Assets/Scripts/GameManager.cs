/*
 * Runs the match flow for a two-seat arena. A networked state machine moves play from arena and
 * faction choice through rounds of preparation, war, sudden death and results, and it also manages
 * the queue of waiting gods, seat invitations, pausing, scoring, the leaderboard, telemetry and
 * achievements. Each frame, Update calls _updateState, which applies a state requested through
 * _switchState by running the old state's exit method, the new state's enter method and then the
 * new state's update. The master client decides seats, invitations, state changes and winners, and
 * sends them out as RPC events and in the packed snapshot from _onNetSerialize, which other
 * clients apply in _onNetDeserialize. Per-seat data lives in two MatchState entries indexed by
 * seat number, and waiting gods live in QueueEntry objects ordered by time since their last
 * invite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using I2.Loc;
using JetBrains.Annotations;
using Photon;
using Sirenix.OdinInspector;
using SSTP;
using RALRENOR.AI;
using RALRENOR.Achievement;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.OptNet;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Units;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Timeline;
using OVRTouchpad = OVRInput;

namespace RALRENOR.Net
{
    /// <summary>
    /// Singleton set up in Awake. Its state machine, queue and seat states are driven from Update
    /// and kept in step across clients through the snapshot and RPC overrides near the end of the
    /// class.
    /// </summary>
    public class GameManager : NetEntity
    {
        /// <summary>
        /// Curve and duration passed to each unit's PopOut when the units are cleared at round
        /// over.
        /// </summary>
        public AnimationCurve                                            UnitPopoutCurve;
        /// <summary>
        /// UnitPopoutTimeMin and UnitPopoutTimeMax bound the random delay before units pop out at
        /// round over. The later unit cleanup waits for the larger of the two plus
        /// UnitPopoutDuration, so with these defaults it runs after 2 + 0.3 = 2.3 seconds.
        /// </summary>
        public float                                                     UnitPopoutTimeMax                     = 1f;
        public float                                                     UnitPopoutTimeMin                     = 2f;
        public float                                                     UnitPopoutDuration                    = 0.3f;
        /// <summary>
        /// Index of the last round. RoundNumber counts from 0, and the match ends when a round
        /// finishes with RoundNumber at or above this value, so the default of 2 allows rounds 0, 1
        /// and 2 before time decides the result.
        /// </summary>
        public int                                                       NumberOfRounds                        = 2;
        /// <summary>
        /// Seconds an invited god has to accept. The master cancels the invite once the timer falls
        /// below -3, so the default gives about 33 seconds; the network packing keeps only whole
        /// seconds 0 to 31 of this timer.
        /// </summary>
        public float                                                     InvitationTime                        = 30.0f;
        public float                                                     InitialMagicPool;
        public float                                                     MenuCameraDistance                    = 7.0f;
        /// <summary>
        /// Upper bound used by ClampMagic.
        /// </summary>
        public float                                                     MaxMagic;
        public const int                                                 MAX_MATCHES_PLAYED                    = 1000;
        public const int                                                 MAX_UNIQUE_VISITORS                   = 1000;
        public const int                                                 MAX_TEAM_SCORE                        = 50000;
        /// <summary>
        /// Seat number meaning no seat; it is compared with a god's cached seat number after an
        /// arena reload.
        /// </summary>
        public const int                                                 INVALID_SEAT_NUMBER                   = -1;
        public const string                                              UNKNOWN_ENTRY_KEY                     = "MNU_THREE_QUESTIONS";
        
        /// <summary>
        /// Used as seat index 0 in every mode, not only single-player, just as AI_SEAT_NUMBER is
        /// used as seat index 1. Scores, telemetry, faction display and win checks all read the
        /// seats through these two constants.
        /// </summary>
        private const int                                                LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER = 0;
        private const int                                                AI_SEAT_NUMBER                        = 1;
        
        public PlayerDataList                                            PlayerDataList;
        public ChooseFactionController                                   ChooseFactionControllerPrefab;
        public ChooseArenaController                                     ChooseArenaControllerPrefab;
        public BeginNextRoundController                                  BeginRoundControllerPrefab;
        public Controller                                                WaitingForPlayersControllerPrefab;
        /// <summary>
        /// Magic fill-rate schedule. _initMagicFillRates groups these entries by their Round value,
        /// so each war round can switch rates at set elapsed seconds.
        /// </summary>
        public List<MagicFillrateCheckpoint>                             FillrateCheckpoints;
        /// <summary>
        /// Zero-based round counter. It is reset to 0 at the start of a match, incremented by the
        /// master when both seats are ready for the next round, and sent to clients in 8 bits.
        /// </summary>
        public int                                                       RoundNumber;
        /// <summary>
        /// Length of the preparation countdown in seconds. The countdown starts only after the
        /// prepare message has been shown.
        /// </summary>
        public float                                                     PrepareForWarTime;
        /// <summary>
        /// Magic amount each seated god is set to when preparation starts.
        /// </summary>
        public float                                                     PrepareForWarMagic;
        /// <summary>
        /// Length of each war round in seconds. It is also used to compute elapsed war time for
        /// fill-rate checkpoints and the reported match duration.
        /// </summary>
        public float                                                     WarTime;
        /// <summary>
        /// ArenaChoiceTime, FactionChoiceTime and NextRoundTime are the whole-second countdowns
        /// shown on the auto-press button of each choice scroll.
        /// </summary>
        public int                                                       ArenaChoiceTime;
        public int                                                       FactionChoiceTime;
        public int                                                       NextRoundTime;
        public float                                                     TimeToDisplayWarText;
        public float                                                     TimeToDisplaySuddenDeathText;
        public float                                                     TimeToDisplayPrepareTextVR;
        public float                                                     TimeToDisplayPrepareTextNonVR;
        public FactionInfoList                                           FactionInfoList;
        public XpRewards                                                 Rewards;

        /// <summary>
        /// Entries copied into a fresh leaderboard by CreateDebugLeaderboard.
        /// </summary>
        public List<LeaderboardEntry>                                    DebugLeaderBoardEntries;

        private bool                                                     m_unitViewerReady;
        /// <summary>
        /// Seats found in the scene, ordered by SeatNumber. The array is set to null when an arena
        /// starts loading, so the new scene's seats are collected on next use.
        /// </summary>
        private Seat[]                                                   m_seats;
        private IInfoMessageDisplay                                      m_matchInfoText;
        private State                                                    m_currState;
        /// <summary>
        /// Meaning depends on the state: it counts up in DisplayingFactionChoices, RoundBegin and
        /// Results, and counts down in PrepareForWar and War. It holds -1 while an intro message
        /// delays the start of a countdown.
        /// </summary>
        private float                                                    m_stateTimer;
        /// <summary>
        /// Fill-rate checkpoints keyed by round number, kept in the order they appear in
        /// FillrateCheckpoints.
        /// </summary>
        private Dictionary<int, List<MagicFillrateCheckpoint>>           m_fillRatesPerRound;
        /// <summary>
        /// Next fill-rate checkpoint of the current round. It is only valid while
        /// m_fillrateChangesExist is true, and m_currMagicFillrateIdx is its index.
        /// </summary>
        private MagicFillrateCheckpoint                                  m_nextFillrate;
        private bool                                                     m_fillrateChangesExist;
        private int                                                      m_currMagicFillrateIdx;
        private PaperScroll                                              m_resultsMenu;
        /// <summary>
        /// Seat of the declared winner, set by _declareWinner or when a player quits. It is sent to
        /// clients as 0 or 1, or as 3 for any other value.
        /// </summary>
        private int                                                      m_winningSeatNumber;
        /// <summary>
        /// Human god count last published to the room properties; a change triggers a property
        /// update.
        /// </summary>
        private int                                                      m_numGodsPreviouslyInRoom;
        private bool                                                     m_messageShown;
        /// <summary>
        /// Running totals for this arena. In the snapshot, matches played and unique visitors are
        /// sent in 10 bits each and the point totals in 16 bits each.
        /// </summary>
        private int                                                      m_numMatchesPlayed;
        private int                                                      m_numUniqueVisitors;
        private int                                                      m_numTotalBluePoints;
        private int                                                      m_numTotalRedPoints;
        /// <summary>
        /// Set when a pause is requested while an arena is still loading. Update stops time once
        /// loading has finished.
        /// </summary>
        private bool                                                     m_queueTimeStop;
        private Leaderboard                                              m_leaderBoard;
        /// <summary>
        /// Set on the master after the leaderboard changes, so _updateRoomInfo publishes it once
        /// and then clears it.
        /// </summary>
        private bool                                                     m_leaderBoardUpdated;
        /// <summary>
        /// Set when a seated god leaves while an arena is loading. It is checked after loading so
        /// that the neutral arena is reloaded instead of play continuing.
        /// </summary>
        private bool                                                     m_gameAbortedDuringTransition;
        /// <summary>
        /// True from any VR focus loss until the matching focus gain; read by CanResumeGame.
        /// </summary>
        private bool                                                     m_vrHeadsetOff;
        /// <summary>
        /// Controller of the scroll page that currently owns the auto-press countdown. Setting it
        /// to null stops the countdown in _updateStateTimer.
        /// </summary>
        private AutoPressController                                      m_autoPressController;
        /// <summary>
        /// Seconds accumulated toward the next one-second tick of the auto-press countdown.
        /// </summary>
        private float                                                    timeOutTimer;
        private bool                                                     m_matchBegun;
        /// <summary>
        /// Match id shared through room properties. It is null until the master assigns one after
        /// the match begins, or until a client reads it.
        /// </summary>
        private string                                                   mMatchId;
        /// <summary>
        /// Seconds the results menu stays up before the master closes it. It is set to zero once
        /// the close has been triggered, so the close happens once.
        /// </summary>
        private float                                                    m_resultsInMenuSeconds;
        /// <summary>
        /// Raised by the extra close button on the results menu and consumed by _updateFailsafes.
        /// </summary>
        private bool                                                     FAILSAFE_endMatch;
        /// <summary>
        /// Set while a trials match ends early after a quit. It is passed to SpawnAIPlayer and
        /// cleared when the next round begins.
        /// </summary>
        private bool                                                     m_restartingMatch;
        private List<MinimapSpell>                                       m_minimapSpells;

        /// <summary>
        /// One entry per seat, indexed by seat number. The code relies on exactly two entries and
        /// uses (i + 1) % 2 to find the opposing seat.
        /// </summary>
        private MatchState[]                                             m_playingGods                         = new MatchState[2];
        /// <summary>
        /// Gods present in the arena in join order, including the ones currently seated. Invite
        /// order comes from TimeSinceLastInvite, not from list position.
        /// </summary>
        private List<QueueEntry>                                         m_playerQueue                         = new List<QueueEntry>();
        /// <summary>
        /// State requested by _switchState and applied on the next _updateState; INVALID means no
        /// change is pending.
        /// </summary>
        private State                                                    m_pendState                           = State.INVALID;
        /// <summary>
        /// Timed callbacks for intro messages and round-over effects. Every accepted _switchState
        /// clears them, so callbacks scheduled by a state that has been left do not fire.
        /// </summary>
        private DelayedActionHandler                                     m_delayedActions                      = new DelayedActionHandler();
        /// <summary>
        /// Arena stored as a byte of Faction; Neutral means no arena has been chosen. It is sent to
        /// clients in 4 bits, so values must stay below 16.
        /// </summary>
        private byte                                                     m_finalMapChoice                      = (byte)Faction.Neutral;
        /// <summary>
        /// Cleared on non-master clients while an arena loads, so network state cannot switch them
        /// to another state mid-load. It is set again when loading completes.
        /// </summary>
        private bool                                                     m_allowedToSwitchState                = true;
        /// <summary>
        /// Starts at -1 and grows by frame time on every Update.
        /// </summary>
        private float                                                    m_arenaAge                            = -1f;
        /// <summary>
        /// God ids reported by clients that entered AssigningMasterClient; the list is filled on
        /// the master only.
        /// </summary>
        private List<string>                                             m_godsInAssigningMCState              = new List<string>();
        /// <summary>
        /// Ids of every god that has entered, used to count each unique visitor once.
        /// </summary>
        private HashSet<string>                                          m_godsSeenInArena                     = new HashSet<string>();
        /// <summary>
        /// False while an arena load is in progress; Pause and Update read it to defer stopping
        /// time.
        /// </summary>
        private bool                                                     m_finishedLoadingArena                = true;
        /// <summary>
        /// Backing list returned by _trimQueueByRemovingPlayers. Each call overwrites it, so a
        /// caller must not hold the result across another call.
        /// </summary>
        private List<QueueEntry>                                         m_reusableTrimmedQueue                = new List<QueueEntry>(16);
        /// <summary>
        /// Per-seat deploy records for telemetry, filled by the callbacks registered in
        /// _setupMatchTelemetry.
        /// </summary>
        private List<MatchPlayerData>                                    m_matchData                           = new List<MatchPlayerData>();
        /// <summary>
        /// Callbacks registered at match start and removed again in _sendMatchTelemetry.
        /// </summary>
        private List<EntityCallback>                                     m_entityLifeCycleCallbacks            = new List<EntityCallback>();
        private List<SpellCallBack>                                      m_spellCallbacks                      = new List<SpellCallBack>();
        /// <summary>
        /// Handlers invoked from _enterRoundOverState after every round except round 2.
        /// </summary>
        private List<RoundOverHandler>                                   m_roundOverHandlers                   = new List<RoundOverHandler>();
        /// <summary>
        /// Whole seconds left on the auto-press countdown.
        /// </summary>
        private int                                                      timeToDisplay                         = 10;
        
        #region properties
        /// <summary>
        /// When true, Update returns at once and nothing in this manager advances.
        /// </summary>
        public bool                                                      Disabled                              { get; set; }
        /// <summary>
        /// Set on entering War or SuddenDeath. It is cleared by _declareWinner and by any
        /// _switchState to a state other than War, SuddenDeath and UnitViewer.
        /// </summary>
        public bool                                                      FightingEnabled                       { get; private set; }
        /// <summary>
        /// Set once a winner is decided or a player quits mid-match, and cleared on the next
        /// applied state change.
        /// </summary>
        public bool                                                      PendingWinnerDeclaration              { get; private set; }
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        public static GameManager                                        Instance                              { get; private set; }
        public GameManagerViewController                                 ViewController                        { get; private set; }
        public IInfoMessageDisplay                                       InfoMessageDisplay                    { get => m_matchInfoText; }
        /// <summary>
        /// Null when there is no ActiveRoomState instance or it has no settings; most mode checks
        /// below go through this property.
        /// </summary>
        public IMatchSettings                                            MatchSettings                         => ActiveRoomState.Instance?.MatchSettings;
        public bool                                                      AIPlayerPresent                       => MatchSettings != null && MatchSettings.HasAI;
        public bool                                                      IsTheTrials                           => MatchSettings is TheTrialsMatchSettings;
        public State                                                     GameState                             => m_currState;
        /// <summary>
        /// Paused is set by any Pause call. The three PausedBy flags record which sources hold the
        /// pause, and Resume clears Paused only when all three are false.
        /// </summary>
        public bool                                                      Paused                                { get; private set; }
        public bool                                                      PausedByGame                          { get; private set; }
        public bool                                                      PausedByUniversalMenu                 { get; private set; }
        public bool                                                      PausedByHMDRemoval                    { get; private set; }
        public bool                                                      ResumedByHMDRemoval                   { get; private set; }
        public bool                                                      ResumedByUniversalMenu                { get; private set; }
        public bool                                                      ResumedByGame                         { get; private set; }
        public IGameModeInstance                                         GameModeInstance                      => MatchSettings?.GameModeInstance;
        private static PlatformSettings                                  PlatformSettings                      => BootstrapMainUI.Instance.PlatformSettings;
        #endregion
        
        #region Initiation
        /// <summary>
        /// Registers the singleton and the VR focus handlers, builds the two seat states and the
        /// fill-rate table, and then requests the starting state: unit viewer, trials hub, faction
        /// choice when an AI is present, or arena choice otherwise. The request is applied by the
        /// first _updateState after the room is joined. This manager and the NetworkManager are
        /// registered as static net entities 0 and 1, so those ids must match on every client.
        /// </summary>
        public virtual void Awake()
        {
            // A second instance throws before Instance is touched, which leaves the first instance
            // registered.
            if (Instance != null)
            {
                throw new Exception("There's more than one SeatManager instantiated. There should only be one. Check yo'self.");
            }
            Instance = this;

            // OVRManager focus events feed the pause logic; OnDestroy removes the same four
            // handlers.
            OVRManager.VrFocusLost      += VRHMDPause;
            OVRManager.VrFocusAcquired  += VRHMDResume;
            OVRManager.InputFocusLost   += VRInputPause;
            OVRManager.InputFocusAcquired += VRInputResume;

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i] = new MatchState();
            }

            _initMagicFillRates();
            
            // Setting INVALID first keeps _switchState from treating the starting state as already
            // current.
            m_currState = State.INVALID;
            if (UnitViewerState.InUnitViewer)
            {
                _switchState(State.UnitViewer);
            }
            else if (IsTheTrials)
            {
                _switchState(State.TheTrialsChooseMatch);
            }
            else if (AIPlayerPresent) // enter after state is set to INVALID
            {
                _switchState(State.WaitingForFactionChoices);
            }
            else
            {
                _switchState(State.WaitingForArenaChoices);
            }

            NetManager.Instance.RegisterStaticEntity(this,                              0);
            NetManager.Instance.RegisterStaticEntity(NetworkManager.Instance,           1);

            // Starts from the room's current map, so a later mismatch in _onNetDeserialize
            // triggers an arena reload.
            m_finalMapChoice   = (byte)ActiveRoomState.Instance.Room.Map;
            m_minimapSpells    = new List<MinimapSpell>();
            m_roundOverHandlers = new List<RoundOverHandler>();
            PendingWinnerDeclaration = false;
            m_queueTimeStop          = false;
        }
        
        /// <summary>
        /// Clears the singleton, reports a quit result to the match settings when both seats are
        /// filled, hides the match text and unsubscribes the VR handlers added in Awake.
        /// </summary>
        public override void OnDestroy()
        {
            if ( Instance != this )
            {
                RALRENORLog.Error( "SeatManager is somehow not the singleton instance. How?" );
            }
            Instance = null;
            
            if ( MatchSettings != null && GameHasBothPlayers() )
            {
                _notifyMatchSettings( MatchResult.Quit );
            }
            
            if ( m_matchInfoText != null )
            {
                m_matchInfoText.HideAll();
            }

            OVRManager.VrFocusLost      -= VRHMDPause;
            OVRManager.VrFocusAcquired  -= VRHMDResume;
            OVRManager.InputFocusLost   -= VRInputPause;
            OVRManager.InputFocusAcquired -= VRInputResume;
        }

        /// <summary>
        /// Reports the match result with seat 0 as the player and seat 1 as the opponent. Duration
        /// is estimated as full rounds of WarTime minus the time left: with WarTime 120,
        /// RoundNumber 1 and 30 seconds left, it reports 2 × 120 − 30 = 210.
        /// </summary>
        private void _notifyMatchSettings( MatchResult matchResult )
        {
            var playerScore   = GetScoreForSeat( LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER );
            var opponentScore = GetScoreForSeat( AI_SEAT_NUMBER );
            
            MatchSettings.OnMatchOver( new MatchResults( matchResult,
                                                         playerScore,
                                                         opponentScore,
                                                         ( RoundNumber + 1 ) * WarTime - m_stateTimer,
                                                         RoundNumber ) );
        }

        /// <summary>
        /// Clamps the caller's value in place to the range 0 to MaxMagic.
        /// </summary>
        public void ClampMagic(ref float magicPoints)
        {
            magicPoints = Mathf.Clamp(magicPoints, 0, MaxMagic);
        }
        #endregion
        
        /// <summary>
        /// Handles a god entering the room on every client. It queues the god, loads the
        /// leaderboard from the room properties if none is held, and on the master ejects any AI
        /// for a human arrival and tries to seat the god. Unique visitors are counted once per god
        /// id.
        /// </summary>
        public void OnGodAddedToRoom(God god)
        {
            if ( god != null && !god.IsLocalPlayer() && !AIPlayerPresent )
            {
                Narrator.Instance.Play( NarratorAudioPlayer.Hook.GodEntered );
            }
            
            // Measured before this god is queued: with one god already waiting the count is 1 < 2
            // and the newcomer may be seated, while with two waiting it is not.
            bool assignIfPossible = m_playerQueue.Count < 2; // don't assign to seat if there's someone ahead in the queue that's waiting to join
            
            // the god is not in the queue/game yet
            _addGodToQueue(god);
            _setLeaderboard();

            if (PhotonNetwork.isMasterClient)
            {
                bool   ejectedAI     = false;

                // A human arrival ends any AI match in progress. The returned flag makes the
                // seated human auto-join instead of waiting for an invitation.
                if ( !god.IsAI() )
                {
                    ejectedAI = _ejectAnyAI();
                }
                
                if ( assignIfPossible )
                {
                    _tryToAssignInitialSeatOnEntry( god , ejectedAI || AIPlayerPresent );
                }
            }
            
            if ( !_hasSeenGodInArena( god ) )
            {
                m_godsSeenInArena.Add( god.GodID );
                m_numUniqueVisitors++;
            }
        }

        /// <summary>
        /// Loads the leaderboard from the room property that _updateRoomInfo writes. Once a
        /// leaderboard is held, later room updates do not reload it.
        /// </summary>
        private void _setLeaderboard()
        {
            if ( m_leaderBoard == null && PhotonNetwork.room.CustomProperties != null && PhotonNetwork.room.CustomProperties.ContainsKey( "lb" ) )
            {
                string leaderboardRaw = (string)PhotonNetwork.room.CustomProperties[ "lb" ];
                m_leaderBoard         = JsonUtility.FromJson<Leaderboard>( leaderboardRaw );
            }
        }

        private bool _hasSeenGodInArena( God god )
        {
            return m_godsSeenInArena.Contains(god.GodID);
        }
        
        /// <summary>
        /// Returns Faction.Invalid for an out-of-range seat or an empty seat.
        /// </summary>
        public Faction GetPlayerFaction(int playerNum)
        {
            if (playerNum < 0 || playerNum >= m_playingGods.Length)
            {
                return Faction.Invalid;
            }

            if (!m_playingGods[playerNum].HasGod())
            {
                return Faction.Invalid;
            }


            return m_playingGods[playerNum].Faction;
        }

        /// <summary>
        /// Truncates the state timer toward zero, so the -1 sentinel used during intros reads as -1
        /// and 0.9 reads as 0.
        /// </summary>
        public int GetPhaseTimer()
        {
            return (int)m_stateTimer;
        }

        /// <summary>
        /// Whole seconds of arena age, truncated.
        /// </summary>
        public int GetArenaAge()
        {
            return (int) m_arenaAge;
        }
        
        public int GetNumMatchesPlayed()
        {
            return m_numMatchesPlayed;
        }
        
        public int GetNumUniqueVisitors()
        {
            return m_numUniqueVisitors;
        }
        
        public int GetTotalBluePoints()
        {
            return m_numTotalBluePoints;
        }
        
        public int GetTotalRedPoints()
        {
            return m_numTotalRedPoints;
        }
       
        /// <summary>
        /// Ends the match in favour of the other seat when a seat holds an AI. It marks the
        /// opponent as winner, drops HasAI from the settings, clears entities on the master, ends
        /// the match and closes the results UI. Only the first AI seat found is handled, and the
        /// method returns whether an AI was ejected.
        /// </summary>
        private bool _ejectAnyAI()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState g = m_playingGods[i];
                if (g.IsAI)
                {
                    // (i + 1) % 2 picks the other of the two seats: an AI in seat 1 makes seat 0
                    // the winner.
                    m_playingGods[(i + 1) % 2].Winner = true;
                    MatchSettings.HasAI               = false;
                    
                    if ( PhotonNetwork.isMasterClient )
                    {
                        EntityManager.Instance.RemoveAllEntities();
                    }
                    
                    _cleanupMatchObjects();
                    _endMatch( false );
                    
                    m_matchInfoText.HideAll();
                    _forceCloseResults();
                    
                    // Restores normal time if the AI match was paused; otherwise the time scale
                    // would stay at 0 for the next match.
                    if (Paused)
                    {
                        Time.timeScale = 1.0f;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Closes the results scroll if it is open or opening, leaving cleanup to its close
        /// callback; otherwise it destroys it directly and drops the reference.
        /// </summary>
        private void _forceCloseResults()
        {
            if ( m_resultsMenu )
            {
                if ( m_resultsMenu.IsOpened() || m_resultsMenu.IsOpening() )
                {
                    m_resultsMenu.Close();
                }
                else
                {
                    Destroy( m_resultsMenu );
                    m_resultsMenu = null;
                }
            }
        }
        
        public bool IsGodInQueue( God god )
        {
            return _isGodInQueue( god );
        }
        
        /// <summary>
        /// Linear search that compares God references.
        /// </summary>
        private bool _isGodInQueue(God god)
        {
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                if (m_playerQueue[i].God == god)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a god once. A repeated call for a god already queued does nothing, so the existing
        /// entry keeps its timers.
        /// </summary>
        private void _addGodToQueue(God god)
        {
            if (_isGodInQueue(god))
            {
                return;
            }

            QueueEntry entry = new QueueEntry(god);
            m_playerQueue.Add(entry);
        }

        /// <summary>
        /// Removes the first entry for the god; a god not in the queue is ignored.
        /// </summary>
        private void _removeGodFromQueue( God god )
        {
            int idxFound = -1;
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                if (m_playerQueue[i].God == god)
                {
                    idxFound = i;
                    break;
                }
            }

            if (idxFound != -1)
            {
                m_playerQueue.RemoveAt(idxFound);
            }
        }

        /// <summary>
        /// Seats an arriving god unless the match is showing results. An AI takes the seat flagged
        /// AISeat and a human takes a seat from _getFreeSeat; with no seat found, the god just
        /// waits in the queue.
        /// </summary>
        private void _tryToAssignInitialSeatOnEntry( God god , bool autoJoin)
        {
            Seat seat = null;
            
            if (m_currState != State.Results) 
            {
                if (god.IsAI()) {
                    seat = _getAISeat();
                } else {
                    seat = _getFreeSeat();
                }
            }

            if (seat)
            {
                _assignGodToSeat(seat, god, autoJoin);
            }
        }

        /// <summary>
        /// Runs on every client when a god leaves: it drops the god from the queue and flags its
        /// seat as left. Only the master, and only for a human god, cancels a pending invite,
        /// settles the match through _godQuitGame with LeftRoom and clears entities.
        /// </summary>
        public void OnGodLeftRoom(God god)
        {
            if (_isGodInQueue(god))
            {
                _removeGodFromQueue(god);
            }

            // note: MatchState.LeftMatch MUST be set to true for all match states if any are present
            foreach (MatchState ms in m_playingGods)
            {
                if (ms.GodID == god.GodID)
                {
                    ms.LeftMatch = true;
                }
            }
            
            // A departing local player clears the entities on this client right away.
            if (god.IsLocalPlayer())
            {
                EntityManager.Instance.RemoveAllEntities();
            }

            // Only the master client should change the game state
            if (!PhotonNetwork.isMasterClient) 
                return;

            if (god.IsAI()) 
                return;

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState ms = m_playingGods[i];

                if (ms.GodID == god.GodID)
                {
                    if ( ms.InvitationSent )
                    {
                        _cancelInviteForGod( god , ms , false );
                    }

                    _godQuitGame( god , LeaveReason.LeftRoom );

                    EntityManager.Instance.RemoveAllEntities();

                    break;
                }
            }           
        }
        
        /// <summary>
        /// Marks the quitting god's seat as left. During a match the other seat becomes the winner:
        /// in trials, unless the god left the room, entities and seat scores are cleared and
        /// _endMatch runs (restarting the trial for Restart, returning to the hub for Forfeit), and
        /// other modes go to Results. Before the match starts, the seat is freed through
        /// _godLeftGameDuringSetup instead.
        /// </summary>
        private void _godQuitGame( God god , LeaveReason reason = LeaveReason.Forfeit)
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].GodID == god.GodID)
                {
                    m_playingGods[i].LeftMatch = true;
                    
                    // Decided from the state before any switch below, because _switchState only
                    // queues the change.
                    bool triggerDisconnectReset = IsGameInProgress();
                    if (triggerDisconnectReset)
                    {
                        PendingWinnerDeclaration = true;
                        m_playingGods[(i + 1) % 2].Winner = true;
                        m_winningSeatNumber = ((i + 1) % 2);
                    }
                    
                    if (triggerDisconnectReset)
                    {
                        if ( IsTheTrials )
                        {
                            if ( reason != LeaveReason.LeftRoom )
                            {
                                m_restartingMatch = true;
                                EntityManager.Instance.RemoveAllEntities();
                                RoundNumber = 0;
                                foreach ( var gods in m_playingGods )
                                {
                                    gods.ClearAtStartOfMatch();
                                }
                                _endMatch( reason == LeaveReason.Restart );
                            }
                        }
                        else
                        {
                            _switchState(State.Results);
                        }
                    }
                    else
                    {
                        _godLeftGameDuringSetup(m_playingGods[i], god);
                    }
                }
            }
        }

        /// <summary>
        /// Frees a seat when its god leaves before a match. During an arena load it flags the load
        /// as aborted; outside Results, a versus game with a chosen arena reloads the neutral
        /// arena, and anything else returns to arena choices. The seat state is then reset, the
        /// god's queue wait restarts and the god leaves the seat.
        /// </summary>
        private void _godLeftGameDuringSetup(MatchState ms, God god)
        {
            if (m_currState == State.ChangingArenas)
            {
                m_gameAbortedDuringTransition = true;
            }

            if (m_currState != State.Results && m_currState != State.ChangingArenas)
            {
                if (!AIPlayerPresent && m_finalMapChoice != (int)Faction.Neutral)
                {
                    m_finalMapChoice = (int)Faction.Neutral;
                    _switchState(State.ChangingArenas);
                }
                else
                {
                    _switchState(State.WaitingForArenaChoices);
                }
            }
            
            if (ms != null)
            {
                ms.Reset();
            }
            
            _resetTimeWaitingInQueue(god);
            if (god != null)
            {
                god.VacateSeat();
            }
        }

        /// <summary>
        /// VR input focus loss pauses with the universal-menu flag, and HMD focus loss pauses with
        /// the headset-removal flag.
        /// </summary>
        public void VRInputPause()
        {
            _vrPause(true, false);
        }

        public void VRHMDPause()
        {
            _vrPause(false, true);
        }

        /// <summary>
        /// Pauses only AI matches that are not already paused, and records the pause source. In
        /// every case it marks the headset as off, so CanResumeGame reports false until focus
        /// returns.
        /// </summary>
        private void _vrPause(bool umPause = false, bool hmdPause = false)
        {
            if (!Paused)
            {
                if ( AIPlayerPresent )
                {
                    PausedByUniversalMenu = umPause;
                    PausedByHMDRemoval    = hmdPause;

                    Pause(umPause, hmdPause);    
                }
            }

            m_vrHeadsetOff = true;
        }

        public void VRInputResume()
        {
            _vrResume(true, false);
        }

        public void VRHMDResume()
        {
            _vrResume(false, true);
        }
        
        /// <summary>
        /// Clears the matching pause source and calls Resume, which unpauses only if no other
        /// source still holds the pause. Focus gain always marks the headset as back on.
        /// </summary>
        private void _vrResume(bool umResume = false, bool hmdResume = false)
        {
            if (Paused)
            {
                if ( AIPlayerPresent )
                {
                    if ( umResume )
                    {
                        PausedByUniversalMenu = false;
                    }

                    if ( hmdResume )
                    {
                        PausedByHMDRemoval = false;
                    }

                    Resume(umResume, hmdResume);
                }
            }

            m_vrHeadsetOff = false;
        }

        public bool CanResumeGame()
        {
            return !m_vrHeadsetOff;
        }

        /// <summary>
        /// Treats every state outside setup and results as in progress, including
        /// AssigningMasterClient, UnitViewer and INVALID. This decides whether a leaving god
        /// forfeits or just frees its seat.
        /// </summary>
        public bool IsGameInProgress()
        {
            switch (m_currState)
            {
                case State.WaitingForArenaChoices:
                case State.ChangingArenas:
                case State.TheTrialsChooseMatch:
                case State.WaitingForFactionChoices:
                case State.Results:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Sends a leave-queue request; only the master acts on it, in _rpcRequestLeaveQueue.
        /// </summary>
        public void RemoveGodFromQueue( God god )
        {
            GameNetWriter writer = _getRPCWriter( (byte)RPCEvent.RequestLeaveQueue );
            writer.BackingWriter.Write(god.GodIDString);
            _sendRPC( (byte)RPCEvent.RequestLeaveQueue );
        }
        
        /// <summary>
        /// Sends an add-to-queue request. The master queues the god and fills any empty seat in
        /// _rpcRequestAddToQueue.
        /// </summary>
        public void AddGodToQueue( God god )
        {
            var writer = _getRPCWriter((byte)RPCEvent.RequestAddToQueue);
            writer.BackingWriter.Write(god.GodIDString);
            _sendRPC((byte)RPCEvent.RequestAddToQueue);
        }

        /// <summary>
        /// Flips ReadyToPlay, so two presses cancel each other out.
        /// </summary>
        private void _toggleGodReadyForWar(God god)
        {
            MatchState mc = _getMatchState(god);
            if (mc != null)
            {
                mc.ReadyToPlay = !mc.ReadyToPlay;
            }
        }

        /// <summary>
        /// Sends an RPC rather than changing state here; the flag changes in
        /// _rpcReadyButtonPressed.
        /// </summary>
        public void GodPressedReadyButton()
        {
            _godPressedReadyButton( Player.LocalPlayer.God );
        }

        /// <summary>
        /// Tells the other clients that the local god declined. leavingQueue decides whether the
        /// master skips this god when it invites the next one.
        /// </summary>
        public void GodRejectedInvitationToPlay( bool leavingQueue )
        {
            var writer = _getRPCWriter((Byte) RPCEvent.InvitationRejected );
            writer.WriteGodId( Player.LocalPlayer.God.GodID );
            writer.WriteBool( leavingQueue );
            _sendRPC((byte)RPCEvent.InvitationRejected);
        }

        public void GodAcceptedInvitationToPlay( God god )
        {
            _getRPCWriter( (byte)RPCEvent.InvitationAccepted ).WriteGodId( god.GodID );
            _sendRPC( (byte)RPCEvent.InvitationAccepted );
        }

        public void  AIGodPressedReadyButton(AIPlayer player)
        {
            _godPressedReadyButton(player);
        }

        public bool IsGodReadyToPlay(God god)
        {
            MatchState mc = _getMatchState(god);
            if (mc != null)
            {
                return mc.ReadyToPlay;
            }

            return false;
        }
        
        /// <summary>
        /// Returns the god of the first seat flagged Winner, which is null if that god has left the
        /// room. It returns null when no seat is flagged.
        /// </summary>
        public God GetWinner()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState mc = m_playingGods[i];
                if (mc.Winner) 
                {
                    God god = _findGodWithGUID(mc.GodID);
                    return god;
                }
            }

            return null;
        }

        /// <summary>
        /// Last value set by a quit or by _declareWinner; it is not cleared between matches.
        /// </summary>
        public int GetWinnerSeatNumber()
        {
            return m_winningSeatNumber;
        }

        /// <summary>
        /// Counts seats held by humans; AI seats are excluded.
        /// </summary>
        public int GetNumPlayingGods()
        {
            int gods = 0;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                var mc = m_playingGods[i];

                if ( mc.HasGod() && !mc.IsAI)
                {
                    gods++;
                }
            }

            return gods;
        }

        /// <summary>
        /// Looks up the god by the id stored for that seat. An out-of-range number is logged and
        /// gives null, and so does an empty seat or a god no longer in the room.
        /// </summary>
        public God GetGodInSeat(int seatNumber)
        {
            if (seatNumber >= 0 && seatNumber < m_seats.Length)
            {
                var seatState = m_playingGods[seatNumber];
                God god = _findGodWithGUID( seatState.GodID );
                return god;  
            }
            else
            {
                RALRENORLog.Error("no seat found with seatNumber:" + seatNumber);
            }

            return null;
        }

        /// <summary>
        /// Counts queued gods who have not accepted a seat, rebuilding the shared trimmed list on
        /// each call.
        /// </summary>
        public int GetNumQueuedGods()
        {
            List<QueueEntry> queue = _trimQueueByRemovingPlayers();
            return queue.Count;
        }

        /// <summary>
        /// Returns the god at a zero-based position in the wait order, longest since last invite
        /// first, or null when idx is out of range.
        /// </summary>
        public God GetGodAtQueuePosition( int idx )
        {
            if (idx < 0 || idx >= GetNumQueuedGods())
            {
                return null;
            }

            List<QueueEntry>       queue       = _trimQueueByRemovingPlayers();
            List<QueueEntry>       sortedQueue = _sortPlayerQueue(queue);
            QueueEntry entry = sortedQueue[idx];
            return entry.God;
        }

        /// <summary>
        /// Removes gods from the queue that are actually playing the match right now.
        /// </summary>
        /// <returns>A QueueEntry array that holds gods that are not players right now.</returns>
        private List<QueueEntry> _trimQueueByRemovingPlayers()
        {
            // Reuses one list so no allocation is needed per call. Gods with no seat state, and
            // seated gods who have not yet accepted, both stay in the result.
            m_reusableTrimmedQueue.Clear();
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                God         god = m_playerQueue[i].God;
                MatchState  mc  = _getMatchState(god);

                if (mc == null || !mc.AcceptedInvitationToPlay)
                {
                    m_reusableTrimmedQueue.Add(m_playerQueue[i]);
                }
            }

            return m_reusableTrimmedQueue;
        }

        /// <summary>
        /// Sorts the given list in place, longest TimeSinceLastInvite first, and returns that same
        /// list. List.Sort is not stable, so entries with equal times may swap places.
        /// </summary>
        private List<QueueEntry> _sortPlayerQueue( List<QueueEntry> queue )
        {
            queue.Sort((QueueEntry a, QueueEntry b)=>
            {
                return b.TimeSinceLastInvite.CompareTo(a.TimeSinceLastInvite);
            });

            return queue;
        }

        /// <summary>
        /// Returns a 1-based place in the wait order, or -1 when the god is not waiting because it
        /// is not queued or has already accepted a seat.
        /// </summary>
        public int GetPositionInQueue( God god )
        {
            List<QueueEntry> queue       = _trimQueueByRemovingPlayers();
            List<QueueEntry> sortedQueue = _sortPlayerQueue(queue);
            for (int i = 0; i < sortedQueue.Count; ++i)
            {
                if (sortedQueue[i].God== god)
                {
                    return (i + 1);
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds a seat by its SeatNumber field rather than by array index; returns null when no
        /// seats are in the scene.
        /// </summary>
        public Seat GetSeat(int seatNumber)
        {
            _collectSeatsIfNeeded();

            if (m_seats == null)
            {
                return null;
            }

            for (int i = 0; i < m_seats.Length; ++i)
            {
                if (m_seats[i].SeatNumber == seatNumber)
                {
                    return m_seats[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Runs every frame unless Disabled. The deferred time stop comes first, and scene
        /// references are refreshed before the delayed actions and the state machine run, so state
        /// code sees the current seats and HUD objects.
        /// </summary>
        public virtual void Update()
        {
            if (Disabled) 
                return;
            
            // Applies a pause that was requested while the arena was loading.
            if (m_queueTimeStop && m_finishedLoadingArena)
            {
                Time.timeScale = 0f;
                m_queueTimeStop = false;
            }
            
            _collectMatchInfoTextIfNecessary();
            _collectViewControllerIfNecessary();
            m_delayedActions.UpdateDelayedActions();
            _updateState();
            _updateViewController();
            _updateInvitationTimers();
            _updateRoomInfo();
            _updateQueue();
            _updateArenaAge();
            _updateGameMode();
            _updateMinimapSpells();
            _updateFailsafes();
        }
        
        /// <summary>
        /// Marks the game paused. In AI games it also stops time, or defers the stop until the
        /// arena finishes loading, and disables the local chooser widget; versus games only set the
        /// flags. A call with neither source flag marks the pause as owned by the game. Always
        /// returns true.
        /// </summary>
        public bool Pause(bool pausedByUniversalMenu = false, bool pausedByHMDRemoval = false)
        {
            if (!Paused)
            {
                // make sure we're still NOT in the middle of loading the level
                if ( AIPlayerPresent )
                {
                    if ( m_finishedLoadingArena )
                    {
                        Time.timeScale = 0;
                    }
                    else
                    {
                        m_queueTimeStop = true;
                    }

                    m_matchInfoText.PauseGame();
                    Player.LocalPlayer.SetChooserWidgetEnabled( false );
                }
            }

            Paused = true;

            if ( !pausedByUniversalMenu && !pausedByHMDRemoval )
            {
                RALRENORLog.Critical("#OCULUS# " + __FUNCTION_._ + " Game Paused by game PausedByGame: " + PausedByGame);
                PausedByGame = true;
            }

            return true;
        }

        /// <summary>
        /// Releases the game-owned pause when called without source flags, then unpauses only if no
        /// source still holds the pause. In AI games unpausing restores time scale 1 and cancels
        /// any deferred stop.
        /// </summary>
        public void Resume(bool resumedByUniversalMenu = false, bool resumeByHMDRemoval = false)
        {
            if(!resumedByUniversalMenu && !resumeByHMDRemoval)
            {
                RALRENORLog.Critical("#OCULUS# " + __FUNCTION_._ + " Game Resumed by game PausedByGame: " + PausedByGame);
                PausedByGame = false;
            }

            if ( !PausedByUniversalMenu && !PausedByHMDRemoval && !PausedByGame )
            {
                RALRENORLog.Critical( "#OCULUS# " + __FUNCTION_._ + " Resuming game NORMAL PausedByUniversalMenu: " + PausedByUniversalMenu + ", PausedByHMDRemoval:" + PausedByHMDRemoval );
                Paused = false;
                if ( AIPlayerPresent )
                {
                    Time.timeScale  = 1;
                    m_queueTimeStop = false;
                    m_matchInfoText.ResumeGame();
                    Player.LocalPlayer.SetChooserWidgetEnabled( true );
                }
            }
        }

        /// <summary>
        /// Returns the god in the other seat. It returns null when the given god is not seated or
        /// the other seat's god is not in the room.
        /// </summary>
        public God GetOpponent( God god )
        {
            int myIdx = -1;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].GodID == god.GodID)
                {
                    myIdx = i;
                    break;
                }
            }

            if (myIdx == -1)
            {
                return null;
            }

            God opponent = _findGodWithGUID(m_playingGods[(myIdx + 1) % 2].GodID);
            return opponent;
        }

        /// <summary>
        /// seatNumber must be 0 or 1, as other values throw IndexOutOfRangeException. It reads the
        /// last name stored for the seat, which Reset does not clear.
        /// </summary>
        public string GetNameInSeat(int seatNumber)
        {
            return m_playingGods[seatNumber].Name;
        }
        
        /// <summary>
        /// On the master only, gives a point to the tower owner's opponent. It throws when that
        /// opponent has no seat state, treating that as a logic error.
        /// </summary>
        public void OnFlagTowerDestroyed(FlagTower twr)
        {
            if (PhotonNetwork.isMasterClient)
            {
                MatchState opponent = _getMatchState(twr.OwnerGod.GetOpponent());

                if (opponent == null)
                {
                    throw new Exception("Logic Error - somehow a flag tower was destroyed but that god wasn't playing a game, according to the GameManager. Dafuck?");
                }

                opponent.Score += 1;
            }
        }

        // We're not allowed to lose towers if someone isn't playing...
        public bool GameHasBothPlayers()
        {
            // True when both seats report HasGod, with AI seats counting as filled.
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (!m_playingGods[i].HasGod())
                {
                    return false;
                }
            }

            return true;
        }

        //note: consider changing this hack so that we don't differentiate local player from remote.. if the networking is perfect... years away?
        public bool IsLocalGodPlaying()
        {
            // Checks each seated god that is still in the room for local ownership.
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState ms = m_playingGods[i];

                if (ms.HasGod())
                {
                    God god = _findGodWithGUID(ms.GodID);
                    if (god && god.IsLocalPlayer())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // note: consider changing this hack so that we don't differentiate local player from remote.. if the networking is perfect... years away?
        public God GetLocalPlayingGod()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState ms = m_playingGods[i];

                if (ms.HasGod())
                {
                    God god = _findGodWithGUID(ms.GodID);
                    if (god && god.IsLocalPlayer())
                    {
                        return god;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// No bounds check: seatNumber must be 0 or 1.
        /// </summary>
        public int GetScoreForSeat(int seatNumber)
        {
            return m_playingGods[seatNumber].Score;
        }

        /// <summary>
        /// Handlers run from _enterRoundOverState only after rounds other than round 2.
        /// </summary>
        public void AddRoundOverHandler( RoundOverHandler handler )
        {
            m_roundOverHandlers.Add( handler );
        }

        public void RemoveRoundOverHandler( RoundOverHandler handler )
        {
            m_roundOverHandlers.Remove( handler );
        }
        
        /// <summary>
        /// Publishes room properties on the master and picks up the shared match id on clients; it
        /// is skipped without a room or in the unit viewer. The master batches every changed value
        /// into one SetCustomProperties call. The property read below is cast directly, so the room
        /// must already carry it.
        /// </summary>
        private void _updateRoomInfo()
        {
            if (PhotonNetwork.room == null || UnitViewerState.InUnitViewer)
                return;

            if ( PhotonNetwork.isMasterClient )
            {
                int numRoomGods       = (int)PhotonNetwork.room.CustomProperties["C0"];
                int numGodsInLobby    = ActiveRoomState.Instance.Room.GetNumHumanGodsInRoom();

                // Compares the published value with the local profile's MPRating and republishes
                // the value when they differ.
                bool roomHasDifferentNumberOfGodsThanOurRoom = PlayerProfile.CurrentPlayer.MPRating != numRoomGods;
                bool roomHasDifferentGodsThanOurRoom         = numGodsInLobby != m_numGodsPreviouslyInRoom;
                bool leaderboardUpdated                      = m_leaderBoardUpdated;
                // A match id is created once per match, because _beginMatch clears mMatchId and
                // sets m_matchBegun.
                bool shouldAssignMatchId                     = mMatchId == null && m_matchBegun;
    
                if ( roomHasDifferentNumberOfGodsThanOurRoom || roomHasDifferentGodsThanOurRoom || leaderboardUpdated || shouldAssignMatchId )
                {
                    var updateRoom = new ExitGames.Client.Photon.Hashtable();
                    if (roomHasDifferentNumberOfGodsThanOurRoom)
                    {
                        updateRoom.Add("C0", PlayerProfile.CurrentPlayer.MPRating);
                    }

                    if (roomHasDifferentGodsThanOurRoom)
                    {
                        m_numGodsPreviouslyInRoom = numGodsInLobby;
                        updateRoom.Add("C1", m_numGodsPreviouslyInRoom);
                    }
                    
                    if (leaderboardUpdated)
                    {
                        string leaderboardRaw = JsonUtility.ToJson( m_leaderBoard );
                        updateRoom.Add("lb" , leaderboardRaw);
                        m_leaderBoardUpdated = false;                                                                                                            
                    }
                    
                    if ( shouldAssignMatchId )
                    {
                        // The "N" format gives the Guid as 32 hex digits without hyphens.
                        var guid = System.Guid.NewGuid();
                        mMatchId = guid.ToString("N");
                        _onMatchIdAssigned( guid );

                        updateRoom.Add( "idm" , mMatchId );
                    }

                    PhotonNetwork.room.SetCustomProperties( updateRoom, null, false );
                }
            } 
            else if ( mMatchId == null && m_matchBegun )
            {
                // Clients poll here until the master's id appears. When the value read is null, it
                // equals the null mMatchId, so nothing happens and polling continues next frame.
                string newMatchId = (string) PhotonNetwork.room.CustomProperties["idm"];
                if ( newMatchId != mMatchId )
                {
                    _onMatchIdObtained( newMatchId );
                }
            }
        }

        /// <summary>
        /// Passes the match id, the local seat and both seats' factions to session telemetry; for
        /// any other telemetry type it does nothing.
        /// </summary>
        private void _onMatchIdAssigned( Guid matchGuid )
        {
            if ( NetManager.Instance.Telemetry is SessionNetTelemetry smt )
            {
                var matchParameters = new SessionNetTelemetry.MatchParameters( matchGuid, Player.LocalPlayer.God.SeatNumber, GetPlayerFaction( LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER ), GetPlayerFaction( AI_SEAT_NUMBER ), PhotonNetwork.isMasterClient );
                smt.SetMatchParameters( matchParameters );
            }
        }

        /// <summary>
        /// Stores the id and parses it. A null or malformed string throws inside the try and is
        /// replaced with Guid.Empty, so telemetry still receives a value.
        /// </summary>
        private void _onMatchIdObtained( string matchId )
        {
            mMatchId = matchId;

            Guid guid;
            try
            {
                guid = new Guid( matchId );   
            }
            catch ( Exception )
            {
                guid = Guid.Empty;
            }
            
            _onMatchIdAssigned( guid );
        }

        /// <summary>
        /// Same check as IsGodReadyToPlay.
        /// </summary>
        public bool IsGodPreparedForWar(God god)
        {
            MatchState mc = _getMatchState(god);
            if (mc != null)
            {
                return mc.ReadyToPlay;
            }

            return false;
        }

        /// <summary>
        /// Sends a leave request that the master resolves in _rpcRequestLeaveGame. The local god's
        /// scrolls are closed at once, without waiting for the reply.
        /// </summary>
        public void RequestLeaveGame(God god, LeaveReason reason)
        {
            GameNetWriter writer = _getRPCWriter( (byte)RPCEvent.RequestLeaveGame );
            writer.WriteGodId( god.GodID );
            writer.WriteByte( (byte)reason );
            _sendRPC( (byte)RPCEvent.RequestLeaveGame );
            if(god == Player.LocalPlayer.God)
            {
                ScrollManager.Instance.RemoveAllScrolls();
            }
        }
        
        /// <summary>
        /// Returns the first seat flagged AISeat, or null when there is none.
        /// </summary>
        private Seat _getAISeat()
        {
            // Seats are numbered left to right, 0 to 1.
            _collectSeatsIfNeeded();

            for (int i = 0; i < m_seats.Length; ++i)
            {
                if (m_seats[i].AISeat)
                {
                    return m_seats[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Picks an empty seat: the only empty one whatever its kind, otherwise the first non-AI
        /// one, and null when none qualifies. Emptiness is read from m_playingGods by array index
        /// while the seat comes from GetSeat by number, so seats are expected to be numbered 0 and
        /// 1.
        /// </summary>
        private Seat _getFreeSeat()
        {
            // Seats are numbered left to right, 0 to 1.
            _collectSeatsIfNeeded();

            if (m_seats == null)
            {
                return null;
            }

            List<Seat> availableSeats = new List<Seat>();
            for (int i = 0; i < m_seats.Length; ++i)
            {
                if (!m_playingGods[i].HasGod())
                {
                    // We found an empty seat
                    availableSeats.Add(GetSeat(i));
                }
            }
            
            // if only one is available, they get it
            if (availableSeats.Count == 1)
            {
                return availableSeats[0];
            }

            // Prioritize human seats
            for (int i = 0; i < availableSeats.Count; ++i)
            {
                if (!availableSeats[i].AISeat)
                {
                    return availableSeats[i];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Reserves the seat, tells all clients who sits there, and records the god in the seat
        /// state. The seat number and the auto-join flag share one varint: seat 1 with auto-join is
        /// 1 | 0xF0 = 0xF1, which _rpcSeatAssignedByMaster splits back, so seat numbers must fit in
        /// the low 4 bits.
        /// </summary>
        private void _assignGodToSeat(Seat seat, God god, bool autoJoin)
        {
            if ( UnitViewerState.InUnitViewer )
            {
                autoJoin = true;    // In the UnitViewer everyone auto-joins because there is no invitation screen
            }

            // NETWORK OUT
            // The master client knows who is going to sit in the seat so it tells everyone else
            seat.Reserve();
            GameNetWriter writer = _getRPCWriter( (byte)RPCEvent.SeatAssigned );
            writer.WriteVarInt( seat.SeatNumber | ( autoJoin ? 0xF0 : 0 ) );
            writer.WriteGodId( god.GodID );
            _sendRPC( (byte)RPCEvent.SeatAssigned );
            
            // Clears per-seat flags left by a previous occupant; Score and Faction stay until the
            // match-start clear.
            m_playingGods[seat.SeatNumber].LeftMatch = false;
            m_playingGods[seat.SeatNumber].GodID      = god.GodID;
            m_playingGods[seat.SeatNumber].ReadyToPlay = false;
            m_playingGods[ seat.SeatNumber ].Name = god.Name;
        }

        /// <summary>
        /// Positive infinity outranks any finite wait, so the god sorts first and is the next one
        /// picked by _getGodWaitingLongestInQueue.
        /// </summary>
        private void _ensureFrontOfQueue(God god)
        {
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                if (m_playerQueue[i].God == god)
                {
                    m_playerQueue[i].TimeSinceLastInvite = float.PositiveInfinity;
                }
            }
        }

        /// <summary>
        /// Zero puts the god at the back of the invite order.
        /// </summary>
        private void _resetTimeWaitingInQueue(God god)
        {
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                if (m_playerQueue[i].God == god)
                {
                    m_playerQueue[i].TimeSinceLastInvite = 0.0f;
                }
            }
        }

        /// <summary>
        /// Shows the next-round scroll with an auto-press countdown of NextRoundTime seconds.
        /// Pressing sends ReadyForNextRound, closes the scroll, releases the camera and stops the
        /// countdown by clearing m_autoPressController.
        /// </summary>
        private void _openAdvanceRoundScrollForSeat(Seat seat, God god)
        {
            var scrollController = Instantiate(BeginRoundControllerPrefab);
            m_autoPressController = scrollController.InitAutoPress();
            scrollController.AddEventHandler(BeginNextRoundController.Event.BeginPressed,(controller) =>
            {
                GameNetWriter writer = _getRPCWriter((byte)RPCEvent.ReadyForNextRound);
                writer.WriteGodId(god.GodID);
                _sendRPC((byte)RPCEvent.ReadyForNextRound);
                
                seat.Scroll.Close();
                m_autoPressController = null;

                seat.Scroll.UnlockCameraIfNonVR();
            });
            
            _resetStateTimerVars(NextRoundTime);

            seat.Scroll.ClearPages();
            seat.Scroll.PushPage(scrollController);
            seat.Scroll.Open("AdvanceRoundScroll");

            // The camera is locked to the scroll only when nothing else holds it.
            if (Player.LocalPlayer.CameraLock == null)
            {
                Player.LocalPlayer.CancelPOILerp();
                seat.Scroll.LockCameraIfNonVR(MenuCameraDistance);
            }
        }

        /// <summary>
        /// Shows the faction scroll with a FactionChoiceTime countdown and routes the choice to
        /// FactionChosenForGod. A scroll already in the stack is refused, so one seat cannot get
        /// two faction pages.
        /// </summary>
        private void _openChooseFactionForSeat(Seat seat, God god)
        {
            if (ScrollManager.Instance.IsInStack(seat.Scroll))
            {
                Debug.LogError( ("#GM#" + __FUNCTION_._ + "ERROR: Scroll trying to be opened that is ALREADY in the stack, not adding it, you should find out WHY it's adding it twice and stop this - " + seat.Scroll.name));
                return;
            }
            
            var chooseFactionController = Instantiate(ChooseFactionControllerPrefab);
            m_autoPressController = chooseFactionController.InitAutoPress();
            chooseFactionController.OnFactionChosen += (faction) => { FactionChosenForGod(god, seat, faction); };
            
            Narrator.Instance.Play( NarratorAudioPlayer.Hook.FactionSelect );

            _resetStateTimerVars(FactionChoiceTime);

            seat.Scroll.ClearPages();
            seat.Scroll.PushPage(chooseFactionController);
            seat.Scroll.Open("ChooseFactionScroll");

            if (Player.LocalPlayer.CameraLock == null)
            {
                Player.LocalPlayer.CancelPOILerp();
                seat.Scroll.LockCameraIfNonVR(MenuCameraDistance);
            }
        }

        /// <summary>
        /// Same pattern for the arena choice, using ArenaChoiceTime; the chosen arena travels as a
        /// Faction value.
        /// </summary>
        private void _openChooseArenaForSeat(Seat seat, God god)
        {
            var chooseArenaController = Instantiate(ChooseArenaControllerPrefab);
            m_autoPressController = chooseArenaController.InitAutoPress();
            chooseArenaController.OnArenaChosen += (faction) => { _arenaChosenForGod(god, seat, faction); };
            
            Narrator.Instance.Play( NarratorAudioPlayer.Hook.TableSelect );
            
            _resetStateTimerVars(ArenaChoiceTime);

            seat.Scroll.ClearPages();
            seat.Scroll.PushPage(chooseArenaController);
            seat.Scroll.Open("ChooseArenaScroll");

            if (Player.LocalPlayer.CameraLock == null)
            {
                Player.LocalPlayer.CancelPOILerp();
                seat.Scroll.LockCameraIfNonVR(MenuCameraDistance);
            }
        }

        private void _closeChooseArenaForSeat(Seat seat, God god)
        {
            seat.Scroll.Close();
        }

        /// <summary>
        /// Creates the trials hub under the room state. Its PlayMatch event marks both seats ready,
        /// and _updateTheTrialsChooseMatch turns that into a match start.
        /// </summary>
        private void _openTrialHubMenu()
        {
            TheTrialsInstance trialsInstance = TheTrialsInstance.Instance;
            
            var theTrialsController = TheTrialsController.Create( ActiveRoomState.Instance.transform,  trialsInstance );
            theTrialsController.AddEventHandler( TheTrialsController.Event.PlayMatch, ( controller ) =>
            {
                TrialsGotoChooseFaction();
            } );
        }
        
        /// <summary>
        /// Used for both humans and AI; the toggle happens when the RPC is handled.
        /// </summary>
        private void _godPressedReadyButton(God god)
        {
            GameNetWriter writer = _getRPCWriter( (byte)RPCEvent.ReadyButtonPressed );
            writer.WriteGodId( god.GodID );
            _sendRPC( (byte)RPCEvent.ReadyButtonPressed );
        }

        /// <summary>
        /// Sends the choice to all clients. The local chooser also gets a waiting page, and its
        /// countdown stops because the auto-press controller is cleared.
        /// </summary>
        public void FactionChosenForGod(God god, Seat seat, Faction faction)
        {
            GameNetWriter writer = _getRPCWriter( (byte)RPCEvent.FactionChosen );
            writer.WriteByte( (byte)faction );
            writer.WriteGodId( god.GodID );
            _sendRPC( (byte)RPCEvent.FactionChosen );

            if (god.IsLocalPlayer())
            {
                var pendingController = Instantiate(WaitingForPlayersControllerPrefab);
                seat.DisableBeam();
                seat.Scroll.PushPage(pendingController);
                m_autoPressController = null;
            }
        }

        private void _arenaChosenForGod(God god, Seat seat, Faction faction)
        {
            GameNetWriter writer = _getRPCWriter( (byte)RPCEvent.ArenaChosen );
            writer.WriteByte( (byte)faction );
            writer.WriteGodId( god.GodID );
            _sendRPC( (byte)RPCEvent.ArenaChosen );

            if (god.IsLocalPlayer())
            {
                var pendingController = Instantiate(WaitingForPlayersControllerPrefab);
                seat.DisableBeam();
                seat.Scroll.PushPage(pendingController);
                m_autoPressController = null;
            }
        }
        
        /// <summary>
        /// Copies the god's current Faction into its seat state, so the god's Faction must already
        /// be set.
        /// </summary>
        private void _setGodReadyToPlay(God god)
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].GodID == god.GodID)
                {
                    m_playingGods[i].ReadyToPlay = true;
                    m_playingGods[i].Faction = god.Faction;
                }
            }
        }

        /// <summary>
        /// Sets both seats' factions from the trial's round data and marks both seats ready: seat 0
        /// takes the user's first faction and seat 1 the opponent's.
        /// </summary>
        public void TrialsGotoChooseFaction()
        {
            var roundData = ((TheTrialsMatchSettings)MatchSettings).RoundData;
            
            Faction gods0faction = roundData.User.FirstFaction;
            Faction gods1faction = roundData.Opponent.FirstFaction;

            Faction[] gods_factions = new Faction[] { gods0faction, gods1faction };
            for ( int i = 0; i < m_playingGods.Length; ++i )
            {
                m_playingGods[i].ReadyToChooseFaction = true;
                m_playingGods[i].Faction              = gods_factions[i];
            }
        }

        /// <summary>
        /// Records the arena choice and marks the seat as having chosen.
        /// </summary>
        private void _setGodChosenTable( God god )
        {
            for ( int i = 0; i < m_playingGods.Length; ++i )
            {
                if ( m_playingGods[i].GodID == god.GodID )
                {
                    m_playingGods[i].ReadyToChooseFaction = true;
                    m_playingGods[i].ArenaChosen          = god.ArenaChosen;
                }
            }
        }

        /// <summary>
        /// Marks the god's seat ready, and every AI seat as well, so AI seats are marked as soon as
        /// the human is ready. The god's OnGodReadyForNextRound runs once for each seat marked. A
        /// null god is ignored.
        /// </summary>
        private void _setGodReadyForNextRound(God god)
        {
            if(god == null)
            {
                return;
            }
            
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].GodID == god.GodID || m_playingGods[i].IsAI)
                {
                    m_playingGods[i].ReadyForNextRound = true;
                    god.OnGodReadyForNextRound();
                }
            }
        }

        /// <summary>
        /// Finds the seats again when none are cached or the first cached one has been destroyed
        /// (Unity compares destroyed objects equal to null), and orders them by SeatNumber.
        /// </summary>
        private void _collectSeatsIfNeeded()
        {
            if (m_seats == null || m_seats.Length == 0 || m_seats[0] == null)
            {
                m_seats = FindObjectsOfType<Seat>().OrderBy(s => s.SeatNumber).ToArray();
            }
        }

        /// <summary>
        /// On platforms that use the match info text, it is found once; otherwise the HUD
        /// controller serves as the display and is reassigned every frame.
        /// </summary>
        private void _collectMatchInfoTextIfNecessary()
        {
            if (PlatformSettings.UseMatchInfoText)
            {
                if (m_matchInfoText == null)
                {
                    m_matchInfoText = FindObjectOfType<MatchInfoText>();
                }
            }
            else
            {
                m_matchInfoText = HUDController.Instance;
            }
        }

        /// <summary>
        /// Keeps searching each frame until a view controller exists, then shows it once.
        /// </summary>
        private void _collectViewControllerIfNecessary()
        {
            if (ViewController == null)
            {
                ViewController = FindObjectOfType<GameManagerViewController>();
                if (ViewController != null)
                {
                    ViewController.Show();
                }
            }
        }

        //note: Can we just keep an instance of the god around that doesn't get destroyed? 
        private void _rpcSeatAssignedByMaster( GameNetReader data )
        {
            // Splits the packed seat number and auto-join flag, seats the god locally, and on the
            // master starts the invitation countdown. An id that resolves to no god is ignored.
            int seatAndMetadata = data.ReadVarInt();
            string godId        = data.ReadGodId();
            uint   godHash      = God.StringToHash(godId);

            // Any bit of 0xF0 means auto-join, and clearing those bits leaves the seat number:
            // 0xF1 becomes 1.
            bool autoJoin = (seatAndMetadata & 0xF0) != 0;
            seatAndMetadata &= ~0xF0;
            Seat seat = GetSeat(seatAndMetadata);

            God god = _findGodWithGUID( godId );
            if ( god == null )
            {
                return;
            }
            
            god.AssignSeat(seat, seatAndMetadata, autoJoin);

            MatchState ms = _getMatchState( god );
            if (PhotonNetwork.isMasterClient)
            {
                // Only the master tracks invitation timers; clients receive InvitationSent through
                // the snapshot.
                ms.InvitationSent  = true;
                ms.InvitationTimer = InvitationTime;
            }

            if (god.IsAI())
            {
                ms.IsAI = true;
            }
        }

        /// <summary>
        /// Applies a faction choice by setting it on the god, then marks the seat ready with that
        /// faction.
        /// </summary>
        private void _rpcFactionChosen( GameNetReader data )
        {
            byte faction  = data.ReadByte();
            string godId = data.ReadGodId();

            God choosingGod = _findGodWithGUID(godId);
            choosingGod.Faction = (Faction) faction;

            _setGodReadyToPlay(choosingGod);
        }

        /// <summary>
        /// Only the master edits the queue; clients see the result in the next snapshot.
        /// </summary>
        private void _rpcRequestLeaveQueue( GameNetReader data )
        {
            string godId = data.ReadGodId();

            if (PhotonNetwork.isMasterClient)
            {
                God god = _findGodWithGUID(godId);
                if (god && _isGodInQueue(god))
                {
                    _removeGodFromQueue(god);
                }
            }
        }

        /// <summary>
        /// Records on the master which gods reached AssigningMasterClient; an empty id is stored as
        /// null.
        /// </summary>
        private void _rpcEnteredAssigningMCState( GameNetReader data )
        {
            string godId = data.ReadGodId();
            if(string.IsNullOrEmpty(godId))
            {
                godId = null;
            }

            if (PhotonNetwork.isMasterClient)
            {
                m_godsInAssigningMCState.Add(godId);
            }
        }

        /// <summary>
        /// The master queues the requester if needed and, when a seat is empty, invites the
        /// longest-waiting god.
        /// </summary>
        private void _rpcRequestAddToQueue( GameNetReader data )
        {
            string godId = data.ReadGodId();
            if (PhotonNetwork.isMasterClient)
            {
                God god = _findGodWithGUID(godId);
                if (!_isGodInQueue(god))
                {
                    _addGodToQueue(god);
                }

                
                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    if (!m_playingGods[i].HasGod())
                    {
                        _inviteNextPlayerInQueue(null);
                        break;
                    }
                }
                
            }
        }

        /// <summary>
        /// Stores the arena choice on the god and copies it into its seat state.
        /// </summary>
        private void _rpcArenaChosen(GameNetReader data)
        {
            byte      faction = data.ReadByte();
            string    godId   = data.ReadGodId();
            
            God choosingGod = _findGodWithGUID(godId);
            choosingGod.ArenaChosen = (Faction)faction;

            _setGodChosenTable(choosingGod);
        }

        /// <summary>
        /// On the master, the leaving god forfeits or frees its seat through _godQuitGame, and any
        /// AI is destroyed. Other clients only flag the seat and, outside a match, free it locally.
        /// </summary>
        private void _rpcRequestLeaveGame( GameNetReader data )
        {
            string godId      = data.ReadGodId();
            LeaveReason reason = (LeaveReason)data.ReadByte();

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].GodID == godId)
                {
                    if (PhotonNetwork.isMasterClient) // left after game has started, set the winner
                    {
                        God god = _findGodWithGUID(godId);
                        if (god != null)
                        {
                            _godQuitGame(god, reason);
                        }

                        ActiveRoomState.Instance.DestroyAllAI();
                    }
                    else
                    {
                        m_playingGods[i].LeftMatch = true;
                        if (!IsGameInProgress())
                        {
                            God god = _findGodWithGUID(godId);
                            if (god != null)
                            {
                                god.VacateSeat();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the named god ready for the next round; an unknown id gives null, which
        /// _setGodReadyForNextRound ignores.
        /// </summary>
        private void _rpcReadyForNextRound(GameNetReader data)
        {
            string godId = data.ReadGodId();
            God god = _findGodWithGUID(godId);
            _setGodReadyForNextRound(god);
        }

        /// <summary>
        /// Toggles the named god's ready flag for preparation.
        /// </summary>
        private void _rpcReadyButtonPressed(GameNetReader data)
        {
            string godId = data.ReadGodId();
            God god = _findGodWithGUID(godId);
            _toggleGodReadyForWar(god);
        }
        
        /// <summary>
        /// Marks the invitation accepted, restarts the god's queue wait and notifies the god. For
        /// the local god, when the mode opens scrolls on seating, it opens the first choice scroll:
        /// faction in AI games, or arena in versus games when the room has no arena and none is
        /// loading.
        /// </summary>
        private void _rpcInvitationAccepted( GameNetReader data )
        {
            string godId     = data.ReadGodId();
            God god             = _findGodWithGUID(godId);

            if (god != null)
            {
                MatchState ms = _getMatchState(god);
                if (ms != null)
                {
                    ms.AcceptInvitation();
                }

                _resetTimeWaitingInQueue(god);
                god.OnDecidedToPlay();

                if (god.IsLocalPlayer() && MatchSettings.InitialScrollOptions == RALRENOR.GameModes.InitialScrollOptions.ShowOnSeatAssignment) // don't auto-assign faction in AI games or UnitViewer
                {
                    if (AIPlayerPresent)
                    {
                        if (god.Seat != null && !god.Seat.Scroll.IsOpened())
                        {
                            _openChooseFactionForSeat(god.Seat, god);
                        }
                    }
                    else if (ActiveRoomState.Instance.Room.Map == Faction.Neutral && m_currState != State.ChangingArenas ) 
                    {
                        // if there's already an arena in mind we don't need to ask for it
                        _openChooseArenaForSeat(god.Seat, god);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the invite named in the RPC, passing leavingQueue through.
        /// </summary>
        private void _rpcInvitationRejected(GameNetReader data)
        {
            string godId = data.ReadGodId();
            bool leavingQueue = data.ReadBool();

            God god = _findGodWithGUID(godId);
            if (god != null)
            {
                _cancelInviteForGod(god, _getMatchState(god), leavingQueue);
            }
        }

        /// <summary>
        /// Frees the seat, resets its state and restarts the god's queue wait. The master then
        /// invites the next god, passing the cancelled god as the one to skip only when it is
        /// leaving the queue.
        /// </summary>
        private void _cancelInviteForGod(God god, MatchState ms, bool leavingQueue)
        {
            // Cancel invite
            if (god != null)
            {
                god.VacateSeat();
                god.CancelInvite(!leavingQueue);
            }

            if (ms != null)
            {
                ms.Reset();
            }

            _resetTimeWaitingInQueue(god);

            if (PhotonNetwork.isMasterClient)
            {
                _inviteNextPlayerInQueue(leavingQueue ? god : null);
            }
        }

        /// <summary>
        /// Does nothing until a room is joined. A pending state runs the current state's exit
        /// method, becomes current (clearing PendingWinnerDeclaration), runs its enter method, and
        /// then the new state's update runs in the same frame. A switch requested from an enter
        /// method stays pending until the next frame, because m_pendState is cleared before enter
        /// runs.
        /// </summary>
        private void _updateState()
        {
            if (ActiveRoomState.Instance.Room == null)
            {
                return;
            }
            
            if (!ActiveRoomState.Instance.Room.Joined)
            {
                return;
            }

            // Switch scene if necessary
            if (m_pendState != State.INVALID)
            {
                switch (m_currState)
                {
                    case State.WaitingForArenaChoices:
                    {
                        _exitWaitingForArenaChoiceState();
                    } break;
                    case State.ChangingArenas:
                    {
                        _exitChangingArenasState();
                    } break;
                    case State.WaitingForFactionChoices:
                    {
                        _exitWaitingForFactionState();
                    } break;
                    case State.AssigningMasterClient:
                    {
                        _exitAssigningMasterClientState();
                    } break;
                    case State.DisplayingFactionChoices:
                    {
                        _exitDisplayingFactionChoicesState();
                    } break;
                    case State.PrepareForWar:
                    {
                        _exitPrepareForWarState();
                    } break;
                    case State.War:
                    {
                        _exitWarState();
                    } break;
                    case State.RoundBegin:
                    {
                        _exitRoundBeginState();
                    } break;
                    case State.RoundOver:
                    {
                        _exitRoundOverState();
                    } break;
                    case State.SuddenDeath:
                    {
                        _exitSuddenDeathState();
                    } break;
                    case State.Results:
                    {
                        _exitResultsState();
                    } break;
                    case State.UnitViewer:
                    {
                        _exitUnitViewerState();
                    } break;
                    case State.TheTrialsChooseMatch:
                    {
                        _exitTheTrialsChooseMatch();
                    } break;
                    // Leaving INVALID needs no cleanup; this is the first transition after Awake.
                    case State.INVALID:
                    {
                    } break;
                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                // The new state becomes current before its enter method runs, so enter code that
                // reads m_currState or GameState sees the new value.
                m_currState   = m_pendState;
                PendingWinnerDeclaration = false;
                m_pendState   = State.INVALID;

                switch (m_currState)
                {
                    case State.WaitingForArenaChoices:
                    {
                        _enterWaitingForArenaChoiceState();
                    } break;
                    case State.ChangingArenas:
                    {
                        _enterChangingArenasState();
                    } break;
                    case State.WaitingForFactionChoices:
                    {
                        _enterWaitingForFactionChoiceState();
                    } break;
                    case State.AssigningMasterClient:
                    {
                        _enterAssigningMasterClientState();
                    } break;
                    case State.DisplayingFactionChoices:
                    {
                        _enterDisplayingFactionChoicesState();
                    } break;
                    case State.PrepareForWar:
                    {
                        _enterPrepareForWarState();
                    } break;
                    case State.War:
                    {
                        _enterWarState();
                    } break;
                    case State.RoundBegin:
                    {
                        _enterRoundBeginState();
                    } break;
                    case State.RoundOver:
                    {
                        _enterRoundOverState();
                    } break;
                    case State.SuddenDeath:
                    {
                        _enterSuddenDeathState();
                    } break;
                    case State.Results:
                    {
                        _enterResultsState();
                    } break;
                    case State.UnitViewer:
                    {
                        _enterUnitViewerState();
                    } break;
                    case State.TheTrialsChooseMatch:
                    {
                        _enterTheTrialsChooseMatch();
                    } break;
                    // INVALID is not a valid target, and requesting it would throw here.
                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

            }

            // Update current state
            switch (m_currState)
            {
                case State.WaitingForArenaChoices:
                {
                    _updateWaitingForArenaChoiceState();
                } break;
                case State.ChangingArenas:
                {
                    _updateChangingArenasState();
                } break;
                case State.WaitingForFactionChoices:
                {
                    _updateWaitingForFactionState();
                } break;
                case State.AssigningMasterClient:
                {
                    _updateAssigningMasterClientState();
                } break;
                case State.DisplayingFactionChoices:
                {
                    _updateDisplayingFactionChoicesState();
                } break;
                case State.PrepareForWar:
                {
                    _updatePrepareForWarState();
                } break;
                case State.War:
                {
                    _updateWarState();
                } break;
                case State.RoundBegin:
                {
                    _updateRoundBeginState();
                } break;
                case State.RoundOver:
                {
                    _updateRoundOverState();
                } break;
                case State.SuddenDeath:
                {
                    _updateSuddenDeathState();
                } break;
                case State.Results:
                {
                    _updateResultsState();
                } break;
                case State.UnitViewer:
                {
                    _updateUnitViewerState();
                } break;
                case State.TheTrialsChooseMatch:
                {
                    _updateTheTrialsChooseMatch();
                } break;
                // INVALID is current only before the first transition and has no per-frame work.
                case State.INVALID:
                {
                } break;
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Entry point of the trials hub: resets the HUD, the round and the seat flags, then opens
        /// the hub menu.
        /// </summary>
        private void _enterTheTrialsChooseMatch()
        {
            _initHud();
            RoundNumber             = 0;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i].ClearAtStartOfMatch();
            }

            _openTrialHubMenu();
        }

        /// <summary>
        /// Starts the selected trial. It sets the arena from the trial data, updates telemetry,
        /// restarts the settings when asked, and pre-readies seat 0 with the user's first faction
        /// when the trial skips faction choice. It then loads the arena when the trial asks for it
        /// or on restart, and otherwise goes straight to faction choice.
        /// </summary>
        private void _beginCurrentTrial( bool restart )
        {
            TheTrialsMatchSettings settings = (TheTrialsMatchSettings)MatchSettings;
            m_finalMapChoice = (byte) settings.MatchData.Map;

            TheTrialsController.UpdateTelemetryData( settings );
            
            if ( restart )
            {
                settings.Restart();
            }
            
            if ( settings.DoChooseFaction == false )
            {
                // Seat 0 holds the player in trials. With an empty faction list, the god keeps its
                // current faction.
                var testGod = _findGodWithGUID( m_playingGods[0].GodID );
                if ( settings.RoundData.User.Factions.Length > 0 )
                {
                    testGod.Faction = settings.RoundData.User.Factions[0];
                }
                _setGodReadyToPlay( testGod );
            }
            
            if ( settings.DoArenaLoad || restart)
            {
                if ( restart )
                {
                    MusicManager.Instance.Play( MusicManager.Category.Peacetime , 2f );
                    m_matchInfoText.HideAll();
                    m_matchInfoText.ToggleReadyVisibility( false );                
                }
                _switchState( State.ChangingArenas );
            }
            else
            {
                _switchState( State.WaitingForFactionChoices );
            }
        }
        
        /// <summary>
        /// One ready seat is enough here, unlike the two needed in versus arena choice.
        /// </summary>
        private void  _updateTheTrialsChooseMatch()
        {
            var godsReadyCount = m_playingGods.Count( ( g ) => g.ReadyToChooseFaction && g.AcceptedInvitationToPlay );
            if ( godsReadyCount >= 1)
            {
                _beginCurrentTrial( false );
            }               
        }

        private void _exitTheTrialsChooseMatch()
        {
        }
        
        /// <summary>
        /// Queues a state change for the next _updateState. FightingEnabled is cleared for
        /// non-combat targets before the duplicate check, so even a repeated request turns fighting
        /// off. Requests for the current state are ignored unless forced, and non-master clients
        /// are blocked while an arena loads. An accepted request drops all delayed actions, and a
        /// later request before the next update replaces it.
        /// </summary>
        private void _switchState(State state, bool force = false)
        {
            switch (state)
            {
                case State.War:
                case State.SuddenDeath:
                case State.UnitViewer:
                {

                }
                break;
                default:
                {
                    FightingEnabled = false;
                }
                break;
            }

            if (m_currState == state && !force)
            {
                return;
            }

            if (!PhotonNetwork.isMasterClient && !m_allowedToSwitchState)
            {
                return;
            }

            m_allowedToSwitchState = true;
            m_delayedActions.Clear();
            m_pendState = state;           
        }

        /// <summary>
        /// Starts a fresh match cycle: the HUD is reset, the round set to 0 and the seat flags
        /// cleared. The master invites into empty seats and, in AI games, moves straight on to
        /// faction choice. A seated local god without a pending invite gets the arena scroll, and
        /// peacetime music starts if it is not already playing.
        /// </summary>
        private void _enterWaitingForArenaChoiceState()
        {
            _initHud();
            InfoMessageDisplay.ShowTimerDashes();

            RoundNumber = 0;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i].ClearAtStartOfMatch();
            }

            if (PhotonNetwork.isMasterClient)
            {
                _inviteNextPlayerInQueue(null);
                if ( AIPlayerPresent )
                {
                    _switchState( State.WaitingForFactionChoices );
                    return;
                }
            }

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState ms = m_playingGods[i];
                if(ms.HasGod())
                {
                    God              god   = _findGodWithGUID(m_playingGods[i].GodID);

                    if (god != null && god.IsLocalPlayer() && god.Seat != null && !ms.InvitationSent)
                    {
                        _openChooseArenaForSeat(god.Seat, god);
                    }
                }
            }

            if ( MusicManager.Instance.LastMusicPlaying != MusicManager.Category.Peacetime )
            {
                MusicManager.Instance.Play(MusicManager.Category.Peacetime, 2f);
            }
        }

        /// <summary>
        /// Resets the HUD pieces and shows the minimap of the room's current map.
        /// </summary>
        private void _initHud()
        {
            m_matchInfoText.HideMessage();
            HUDController.Instance.SetTopUIVisible( true );
            HUDController.Instance.HideStateInfo();
            HUDController.Instance.HideStateImage();
            HUDController.Instance.ResetTowersToFull();
            HUDController.Instance.SetMinimap( FactionInfoList.GetFactionInfoForFaction( ActiveRoomState.Instance.Room.Map ).MinimapPrefab );
        }
        
        /// <summary>
        /// Runs the auto-press countdown and counts the seats that accepted and chose an arena.
        /// Once two are ready, the master picks the final map and loads it. Missing gods are polled
        /// every frame.
        /// </summary>
        private void _updateWaitingForArenaChoiceState()
        {
            _updateStateTimer();

            int godsReadyCount = 0;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                bool godIsReady = m_playingGods[i].ReadyToChooseFaction &&
                                  m_playingGods[i].AcceptedInvitationToPlay;
                // An AI seat counts as ready without choosing.
                godsReadyCount += godIsReady || m_playingGods[i].IsAI ? 1 : 0;
            }

            if (godsReadyCount >= 2)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    // Only the master decides the map; clients receive it through the snapshot.
                    m_finalMapChoice   = _decideOnFinalMap();
                    _switchState(State.ChangingArenas);
                }
            }
            _pollForMissingGods();
        }

        /// <summary>
        /// Master only: resets any seat whose god has left the room, then fills empty seats from
        /// the queue without logging.
        /// </summary>
        private void _pollForMissingGods()
        {
            if (PhotonNetwork.isMasterClient)
            {
                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    MatchState ms = m_playingGods[i];

                    if (ms.HasGod())
                    {
                        God godObject = _findGodWithGUID(ms.GodID);

                        if (godObject == null)
                        {
                            ms.Reset();
                        }
                    }
                }

                _inviteNextPlayerInQueue(null /*god */, false /*log*/); 
            }
        }
        
        /// <summary>
        /// Master only, called in versus play: if any seat empties during faction choice, the
        /// neutral arena is reloaded, with the switch forced even if an arena load is already the
        /// current state.
        /// </summary>
        private void _pollForGodLeavingDuringTableTransition()
        {
            if (PhotonNetwork.isMasterClient )
            {
                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    MatchState ms = m_playingGods[i];

                    if (!ms.HasGod())
                    {
                        m_finalMapChoice = (byte)Faction.Neutral;
                        _switchState(State.ChangingArenas, true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Uses seat 0's arena when every human seat agrees with it; otherwise it asks
        /// FactionInfoList for a random map given the two differing choices. AI seats are skipped
        /// in the comparison, so an AI's choice does not cause a mismatch.
        /// </summary>
        private byte _decideOnFinalMap()
        {
            byte finalMapChoice     = (byte)m_playingGods[0].ArenaChosen;
            Faction       godsMismatchMapChosen = Faction.Invalid;
            bool          godsAgree     = true;
    
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if ( finalMapChoice != (byte)m_playingGods[i].ArenaChosen && !m_playingGods[i].IsAI )
                {
                    godsMismatchMapChosen = m_playingGods[i].ArenaChosen;
                    godsAgree   = false;
                }
            }

            if (!godsAgree)
            {
                FactionInfoList.FactionMap randomArena = FactionInfoList.GetRandomFactionMap((Faction)finalMapChoice, godsMismatchMapChosen , true);
                finalMapChoice = (byte)randomArena.Faction;
            }

            return finalMapChoice;
        }


        /// <summary>
        /// Closes the arena scroll of each seated god still in the room.
        /// </summary>
        private void _exitWaitingForArenaChoiceState()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                var god = _findGodWithGUID(m_playingGods[i].GodID);
                if ( god && god.Seat )
                {
                    _closeChooseArenaForSeat(god.Seat, god);
                }                
            }
        }
        
        // This is safe to be called by the Master Client only since its only called internally from the Master client.
        private void _inviteNextPlayerInQueue( God godToIgnore , bool log = true )
        {
            // Fills each empty seat with the queued god who has waited longest since an invite,
            // skipping godToIgnore. In AI games the new occupant auto-joins.
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (!m_playingGods[i].HasGod())
                {
                    // Seat is empty, plug in whoever has been in the game the longest
                    if (m_playerQueue.Count > 0)
                    {
                        QueueEntry nextInvitee = _getGodWaitingLongestInQueue(godToIgnore);
                        if (nextInvitee != null)
                        {
                            _assignGodToSeat(GetSeat(i), nextInvitee.God, AIPlayerPresent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the eligible entry with the largest TimeSinceLastInvite, skipping godToIgnore,
        /// null gods and gods already seated. Starting from -1 lets a god with zero wait be chosen,
        /// and ties keep the earlier list entry. Returns null when nobody qualifies.
        /// </summary>
        private QueueEntry _getGodWaitingLongestInQueue(God godToIgnore)
        {
            if (m_playerQueue.Count == 0)
            {
                return null;
            }

            float maxTime = -1.0f;
            int maxTimeGod = -1;
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                if (m_playerQueue[i].God == godToIgnore)
                {
                    continue;
                }

                if (m_playerQueue[i].God != null && m_playerQueue[i].TimeSinceLastInvite > maxTime)
                {
                    bool alreadyPlaying = false;
                    for (int k = 0; k < m_playingGods.Length; ++k)
                    {
                        if (m_playingGods[k].HasGod() && m_playingGods[k].GodID == m_playerQueue[i].God.GodID)
                        {
                            alreadyPlaying = true;
                            break;
                        }
                    }

                    if (!alreadyPlaying)
                    {
                        maxTime = m_playerQueue[i].TimeSinceLastInvite;
                        maxTimeGod = i;
                    }
                }
            }

            if (maxTimeGod == -1)
            {
                return null;
            }

            return m_playerQueue[maxTimeGod];
        }

        /// <summary>
        /// Starts an arena load. Clients lock out network state switches, the seats are dropped for
        /// re-collection, the room records the map, and LoadNewArena calls LoadingNewArenaDone when
        /// finished.
        /// </summary>
        private void _enterChangingArenasState()
        {
            if ( !PhotonNetwork.isMasterClient )
            {
                m_allowedToSwitchState = false;
            }
            
            m_seats = null;
            Faction sceneData = (Faction) m_finalMapChoice;
            ActiveRoomState.Instance.Room.SetMapChosen( sceneData );
            m_finishedLoadingArena = false;
            ActiveRoomState.Instance.LoadNewArena(sceneData, LoadingNewArenaDone );
        }

        public bool MatchHasBegun()
        {
            return m_matchBegun;
        }

        /// <summary>
        /// Load callback. It points seated gods at the new scene's seats and allows switching
        /// again. On the master, it reloads the neutral arena if a god left during the load;
        /// otherwise it goes to arena choice for the neutral map or to faction choice for any other
        /// map.
        /// </summary>
        public void LoadingNewArenaDone()
        {
            _reassignGodsNewlyLoadedSeats();
            m_allowedToSwitchState = true;
            m_finishedLoadingArena = true;
            if (PhotonNetwork.isMasterClient)
            {
                if (m_gameAbortedDuringTransition)
                {
                    m_gameAbortedDuringTransition = false;
                    m_finalMapChoice = (byte) Faction.Neutral;
                    _switchState(State.ChangingArenas, true);
                }
                else
                {
                    if (ActiveRoomState.Instance.Room.Map == Faction.Neutral)
                    {
                        _switchState(State.WaitingForArenaChoices);
                    }
                    else
                    {
                        _switchState(State.WaitingForFactionChoices);
                    }
                } 
            }
        }

        /// <summary>
        /// Reattaches each seated god to the newly loaded Seat with its cached seat number. The
        /// loop stops at the first god missing from the room or without a cached seat.
        /// </summary>
        private void _reassignGodsNewlyLoadedSeats()
        {
            for ( int i = 0; i < m_playingGods.Length; i++ )
            {
                if(m_playingGods[i].HasGod())
                {
                    var g = _findGodWithGUID(m_playingGods[i].GodID);
                    if(g == null)
                    {
                        return;
                    }

                    if(g.GetCachedSeatNumber() == GameManager.INVALID_SEAT_NUMBER)
                    {
                        return;
                    }

                    Seat associatedSeat = GetSeat(g.GetCachedSeatNumber());
                    g.ReassignSeatToNewRef(associatedSeat);
                }
            }
        }
        
        /// <summary>
        /// While the master sits in a loaded arena, a flagged abort with the other seat empty
        /// triggers a forced neutral reload. The other seat is computed from the local god's
        /// SeatNumber.
        /// </summary>
        private void _updateChangingArenasState()
        {
            if (PhotonNetwork.isMasterClient && m_finishedLoadingArena && !m_playingGods[(Player.LocalPlayer.God.SeatNumber + 1)%2].HasGod() && m_gameAbortedDuringTransition)
            {
                m_gameAbortedDuringTransition = false;
                m_finalMapChoice = (byte) Faction.Neutral;
                _switchState(State.ChangingArenas, true);
            }
        }

        private void _exitChangingArenasState()
        {
            
        }
           
        /// <summary>
        /// Pre-instantiates gameplay objects, and on the master spawns the AI when the mode spawns
        /// it at this point, passing the restart flag. It opens the faction scroll for a seated
        /// local god when the mode uses faction choice and the scroll is not already open.
        /// </summary>
        private void _enterWaitingForFactionChoiceState()
        {
            _initHud();
                        
            PreInstantiate.PreInstantiateGameplayObjects();
            
            if ( PhotonNetwork.isMasterClient && MatchSettings.SpawnAIAtChooseFaction )
            {
                ActiveRoomState.Instance.SpawnAIPlayer( m_restartingMatch );
            }

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].HasGod() && MatchSettings.DoChooseFaction)
                {
                    God god = _findGodWithGUID( m_playingGods[i].GodID );
                    if (god != null && god.IsLocalPlayer() && god.Seat != null && !god.Seat.Scroll.IsOpened())
                    {
                        _openChooseFactionForSeat(god.Seat, god);
                    }                    
                }
            }
        }

        /// <summary>
        /// Both seats must have accepted and be ready with a faction; then the master moves on to
        /// choosing which client runs the match. Versus games also watch for a seat emptying.
        /// </summary>
        private void _updateWaitingForFactionState()
        {
            _updateStateTimer();

            int godsReadyCount = 0;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                godsReadyCount += ( m_playingGods[i].ReadyToPlay && m_playingGods[i].AcceptedInvitationToPlay ) ? 1 : 0;
            }

            if (godsReadyCount >= 2 )
            {
                if (PhotonNetwork.isMasterClient)
                {                    
                    _switchState(State.AssigningMasterClient);
                }
            }

            if(!AIPlayerPresent)
            {
                _pollForGodLeavingDuringTableTransition();
            }
        }

        private void _exitWaitingForFactionState()
        {
            
        }

        /// <summary>
        /// Clients report their god id to the master, as an empty string when there is none. The
        /// master clears the list first, so only reports sent after this entry count.
        /// </summary>
        private void _enterAssigningMasterClientState()
        {
            m_godsInAssigningMCState.Clear();

            if(!PhotonNetwork.isMasterClient)
            {
                var writer = _getRPCWriter( (byte)RPCEvent.EnteredAssigningMCState);
                writer.BackingWriter.Write(Player.LocalPlayer.God.GodID.IsNullOrEmpty() ? "" : Player.LocalPlayer.God.GodID);
                _sendRPC( (byte)RPCEvent.EnteredAssigningMCState);
            }
        }

        /// <summary>
        /// On the master: if the master's own player sits in a match seat, the match display
        /// starts. Otherwise it waits until both seated gods have reported entering this state,
        /// then hands master control to the first seated god still in the room.
        /// </summary>
        private void _updateAssigningMasterClientState()
        {
            if(PhotonNetwork.isMasterClient)
            {
                bool masterClientIsPlaying = false;
                _mapGods(god =>
                {
                    // Comparing Photon players finds whether this master is one of the seated
                    // gods.
                    if(PhotonNetwork.masterClient == god.GetPhotonPlayer())
                    {
                        _switchState(State.DisplayingFactionChoices);
                        masterClientIsPlaying = true;
                    }
                });


                if(!masterClientIsPlaying)
                {
                    bool bothGodsInAssigningState = true;
                    _mapGods(god =>
                    {
                        if(!m_godsInAssigningMCState.Contains(god.GodID))
                        {
                            bothGodsInAssigningState = false;
                        }
                    });

                    if(bothGodsInAssigningState && m_godsInAssigningMCState.Count >= 2)
                    {
                        _reassignMasterClientToPlayingGod();
                        m_godsInAssigningMCState.Clear();
                    }

                }
            }
        }

        private void _reassignMasterClientToPlayingGod()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].HasGod())
                {
                    God god = _findGodWithGUID(m_playingGods[i].GodID);
                    if (god != null)
                    {
                        PhotonNetwork.SetMasterClient(god.GetPhotonPlayer());
                        break;
                    }           
                }
            }
        }
        
        /// <summary>
        /// Logs which role this client has as the match begins.
        /// </summary>
        private void _exitAssigningMasterClientState()
        {
            if (PhotonNetwork.isMasterClient)
            {
                Debug.Log( "#GM# Game is beginning. I am the master client " + Player.LocalPlayer.God.GodIDHash );
            }
            else
            {
                Debug.Log( "#GM# Game is beginning. I am NOT the master client " + Player.LocalPlayer.God.GodIDHash);
            }
        }

        /// <summary>
        /// Zeroes the timer, starts the match and shows both factions.
        /// </summary>
        private void _enterDisplayingFactionChoicesState()
        {
            m_stateTimer = 0.0f;
            m_matchInfoText.HideAll();
            
            _beginMatch();
            
            _displayFactionChoices();            
        }

        /// <summary>
        /// The master counts 2.5 seconds of faction display before the round intro.
        /// </summary>
        private void _updateDisplayingFactionChoicesState()
        {
            if (PhotonNetwork.isMasterClient)
            {
                m_stateTimer += Time.deltaTime;
                if (m_stateTimer > 2.5f)
                {
                    _switchState(State.RoundBegin);
                }
            }
        }

        private void _exitDisplayingFactionChoicesState()
        {
            
        }

        /// <summary>
        /// Resets the round flags and, after 0.5 seconds, shows the round's message and the HUD
        /// round number; rounds past index 2 get no narrator line or message. A nested action
        /// zeroes the state timer 0.5 seconds after the message, which restarts the count used by
        /// the update.
        /// </summary>
        private void _enterRoundBeginState()
        {
            m_restartingMatch = false;
            m_messageShown = false;
            m_currMagicFillrateIdx = 0;
            m_stateTimer = 0.0f;
            m_matchInfoText.HideAll();
            m_delayedActions.Add(() =>
            {
                // RoundNumber 0, 1 and 2 map to the first, second and third round messages.
                switch (RoundNumber)
                {
                    case 0:
                    {
                        Narrator.Instance.Play( NarratorAudioPlayer.Hook.Round1 );
                        m_matchInfoText.ShowMessage( MatchInfoText.Message.Round1Begin);
                    } break;
                    case 1:
                    {
                        Narrator.Instance.Play( NarratorAudioPlayer.Hook.Round2 );
                        m_matchInfoText.ShowMessage( MatchInfoText.Message.Round2Begin);
                    } break;
                    case 2:
                    {
                        Narrator.Instance.Play( NarratorAudioPlayer.Hook.Round3 );
                        m_matchInfoText.ShowMessage( MatchInfoText.Message.Round3Begin);
                    } break;
                }
                
                m_messageShown = true;
                
                HUDController.Instance.SetStateInfo( "MNU_RoundNumber" , RoundNumber );

                m_delayedActions.Add(() =>
                {
                    m_stateTimer = 0f;
                }, 0.5f);

                m_matchInfoText.SetRoundNumber(RoundNumber + 1);
            }, 0.5f);
        }

        /// <summary>
        /// Once the message is up, the master waits at least 0.5 seconds for it to finish
        /// animating, or 1.25 seconds at most, before preparation starts.
        /// </summary>
        private void _updateRoundBeginState()
        {
            if (PhotonNetwork.isMasterClient && m_messageShown)
            {
                m_stateTimer += Time.deltaTime;
                if ( ( m_stateTimer > 0.5f && m_matchInfoText.HasMessageFinishedAnimating() ) || m_stateTimer > 1.25f )
                {
                    _switchState(State.PrepareForWar);
                }
            }
        }

        private void _exitRoundBeginState()
        {
            
        }

        /// <summary>
        /// The master clears leftover units, and every client signals a round start. The timer
        /// holds -1, so the countdown waits: after 1 second the prepare message shows, and after a
        /// further VR or non-VR display time the timer is set to PrepareForWarTime. Gods get their
        /// magic set to PrepareForWarMagic.
        /// </summary>
        private void _enterPrepareForWarState()
        {
            if ( PhotonNetwork.isMasterClient)
            {
                EntityManager.Instance.DestroyAllEntities(EntityType.Unit);
            }

            EntityManager.Instance.SignalStartOfRound();
            
            m_stateTimer = -1.0f;

            MusicManager.Instance.Play(MusicManager.Category.PrepareForWar, 1f);
            
            m_matchInfoText.HideAll();
            m_matchInfoText.ShowTimer((int)PrepareForWarTime);
            
            if(!HUDController.Instance.StateInfoText.IsActive())
            {
                HUDController.Instance.SetStateInfo( "MNU_RoundNumber" , RoundNumber );
            }
            
            HUDController.Instance.SetStateInfoImage(State.PrepareForWar);
            HUDController.Instance.ResetTimerColor();
            
            m_matchInfoText.ToggleReadyVisibility(true);

            _mapGods(( god ) =>
            {
                god.OnPrepareForWarStarted();
                god.SetMagic( PrepareForWarMagic );
            });
            
            if ( Player.LocalPlayer && Player.LocalPlayer.God)
            {
                Player.LocalPlayer.God.ResetHiddenTowersBool();
            }

            if ( GameModeInstance != null )
            {
                GameModeInstance.OnPrepareForWarStart(RoundNumber);
            }

            m_delayedActions.Add(() =>
            {
                Narrator.Instance.Play(NarratorAudioPlayer.Hook.PrepareForWar);
                m_matchInfoText.ShowMessage(MatchInfoText.Message.PrepareForWar);

                float prepareForWarTime = TimeToDisplayPrepareTextNonVR;
                if(BootstrapMainUI.Instance.isVRMode)
                {
                    prepareForWarTime = TimeToDisplayPrepareTextVR;
                }

                m_delayedActions.Add(() =>
                {
                    m_stateTimer = PrepareForWarTime;
                    m_matchInfoText.HideMessage();                    
                }, prepareForWarTime);
            }, 1.0f);
        }

        /// <summary>
        /// Skips while the timer is -1. Otherwise it counts down, clamps at 0 and shows the timer,
        /// and the master starts War when time is up or both seated gods are ready.
        /// </summary>
        private void _updatePrepareForWarState()
        {
            if (m_stateTimer >= 0)
            {
                int godsReadyCount = 0;

                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    if (m_playingGods[i].HasGod())
                    {
                        godsReadyCount += m_playingGods[i].ReadyToPlay ? 1 : 0;
                    }
                }

                m_stateTimer -= Time.deltaTime;
                if (m_stateTimer < 0)
                {
                    m_stateTimer = 0;
                }

                m_matchInfoText.SetTimer( m_stateTimer);

                if (PhotonNetwork.isMasterClient)
                {
                    if (m_stateTimer <= 0 || godsReadyCount >= 2)
                    {
                        _switchState(State.War);
                    }
                }
            }
        }

        private void _exitPrepareForWarState()
        {
            
        }

        /// <summary>
        /// Enables fighting, applies the round's first magic fill rate, and starts music and
        /// narration. The timer holds -1 until 0.5 seconds plus TimeToDisplayWarText have passed
        /// and then becomes WarTime, so the update and the fill-rate changes start only after the
        /// intro.
        /// </summary>
        private void _enterWarState()
        {
            GameModeData modeData = MatchSettings.ModeData;
            FightingEnabled = true;

            m_stateTimer = -1.0f;
            _initMagicRateForRound();
            m_matchInfoText.HideAll();
            Narrator.Instance.Play( modeData.WarStartVO );
            MusicManager.Instance.Play(MusicManager.Category.War, 2f);

            m_matchInfoText.ShowTimer( (int)WarTime);
            
            if(!HUDController.Instance.StateInfoText.IsActive())
            {
                HUDController.Instance.SetStateInfo( "MNU_RoundNumber" , RoundNumber );
            }
            
            HUDController.Instance.SetStateInfoImage(State.War);
            HUDController.Instance.ResetTimerColor();

            m_matchInfoText.ToggleReadyVisibility(false);

            _mapGods(( god ) =>
            {
                god.OnWarStarted();
            });

            if (GameModeInstance != null)
            {
                GameModeInstance.OnWarStart();
            }

            m_delayedActions.Add(() =>
            {
                m_matchInfoText.ShowMessage( modeData.WarMatchInfoText );

                m_delayedActions.Add(() =>
                {
                    m_matchInfoText.HideMessage();
                    m_matchInfoText.ShowTowerScore();
                    m_stateTimer = WarTime;
                }, TimeToDisplayWarText);
            }, 0.5f);
        }

        /// <summary>
        /// Counts the war timer down and applies fill-rate changes. On the master it checks, in
        /// order: a game-mode win or loss for seat 0, a first-to-fall score lead, then time-up and
        /// tower scores. A round ending with RoundNumber at or above NumberOfRounds, or any seat
        /// reaching the tower count, ends the match; otherwise time-up goes to RoundOver.
        /// </summary>
        private void _updateWarState()
        {
            if (m_stateTimer > 0)
            {
                m_stateTimer -= Time.deltaTime;
                if (m_stateTimer < 0)
                {
                    m_stateTimer = 0;
                }

                m_matchInfoText.SetTimer( m_stateTimer);

                _updateMagicRate();

                if (PhotonNetwork.isMasterClient)
                {
                    IGameModeInstance instance = GameModeInstance;
                    if ( instance != null )
                    {
                        bool userWon  = instance.UserWon;
                        bool userLost = instance.UserLost;

                        if ( userWon || userLost )
                        {
                            // UserWon gives the win to seat 0 and UserLost to seat 1; a god
                            // missing from the room lets the checks below run instead.
                            int winningPlayerIndex = userWon ? LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER : AI_SEAT_NUMBER;
                            God winningGod         = _findGodWithGUID( m_playingGods[winningPlayerIndex].GodID );
                            if ( winningGod )
                            {
                                _declareWinner( winningGod );
                                return;
                            }
                        }
                    }

                    if ( MatchSettings.ModeData.GameMode == GameMode.FirstToFall )
                    {
                        God winner = _determineFirstToFallWinner();
                        if ( winner )
                        {
                            _declareWinner( winner );
                            return;
                        }
                    }

                    bool roundIsOver = m_stateTimer <= 0;

                    bool matchOver = roundIsOver && RoundNumber >= NumberOfRounds;            // Match is over after a full round with no super early game over found above.               

                    // early match over if someone scores all possible towers in the middle of a round
                    for ( int i = 0; i < m_playingGods.Length; ++i )
                    {
                        // For example, with 3 regions per seat, a score of 3 ends the match early.
                        if ( m_playingGods[i].Score >= GetTotalTowersPerSide() )
                        {
                            matchOver       = true;
                        }
                    }

                    // Time to pull the end results
                    if (matchOver)
                    {
                        God winner = _determineWinner();

                        // A tie goes to sudden death where the mode has it; otherwise the local
                        // god's opponent is declared winner.
                        if (winner == null)
                        {
                            if ( MatchSettings.ModeData.SuddenDeath )
                            {
                                _switchState(State.SuddenDeath);
                            }   
                            else
                            {
                                God god = Player.LocalPlayer.God;
                                _declareWinner(god.GetOpponent() );
                            }
                        }
                        else
                        {
                            _declareWinner(winner);
                        }
                    }
                    else if (roundIsOver)
                    {
                        _switchState(State.RoundOver);
                    }
                }
            }
        }

        private void _exitWarState()
        {
            
        }

        /// <summary>
        /// Clears per-round readiness, notifies the gods and schedules the round-over message after
        /// 1 second. Unless RoundNumber is 2, units pop out after a random delay between the popout
        /// bounds and are destroyed after the larger bound plus UnitPopoutDuration, flagged towers
        /// are destroyed on the master, and round-over handlers run. The next-round scroll opens
        /// after 2 seconds, or after 5 when the game mode returns a message, which plays at 3
        /// seconds.
        /// </summary>
        private void _enterRoundOverState()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i].ReadyForNextRound = false;
                m_playingGods[i].ReadyToPlay = false;
            }

            m_stateTimer = -1.0f;
            m_matchInfoText.HideAll();

            Narrator.Instance.Play( NarratorAudioPlayer.Hook.RoundOver );
            MusicManager.Instance.Play(MusicManager.Category.Peacetime, 2f);

            _mapGods(( god ) =>
            {
                god.OnRoundFinished();
            });
            
            _clearMinimapSpells();
            
            HUDController.Instance.HideStateInfo();
            HUDController.Instance.HideStateImage();
            
            m_matchInfoText.ShowTimerDashes();
            
            m_delayedActions.Add(() =>
            {
                m_matchInfoText.ShowMessage( MatchInfoText.Message.RoundOver);
            }, 1.0f);

            if ( RoundNumber != 2 )
            {
                m_delayedActions.Add( () =>
                                      {
                                          EntityManager.Instance.MapEntities( ( entity ) =>
                                                                              {
                                                                                  if ( entity != null && !entity.IsDestroyed() )
                                                                                  {
                                                                                      // The cast relies on every entity passed for
                                                                                      // EntityType.Unit being a Unit.
                                                                                      Unit unit = (Unit) entity;
                                                                                      unit.PathDisable();
                                                                                      unit.HideVisuals();
                                                                                      unit.Renderer.PopOut(UnitPopoutDuration, UnitPopoutCurve);
                                                                                  }
                                                                              }, EntityType.Unit );

                                          if ( PhotonNetwork.isMasterClient )
                                              EntityManager.Instance.DestroyFlaggedTowers();
                                      }, UnityEngine.Random.Range( UnitPopoutTimeMin, UnitPopoutTimeMax ) );

                float maxWaitTime = Mathf.Max( UnitPopoutTimeMin, UnitPopoutTimeMax );
                maxWaitTime += UnitPopoutDuration;
                m_delayedActions.Add( () =>
                                      {
                                          EntityManager.Instance.DestroyAllEntities( EntityType.Unit );
                                      }                                      , maxWaitTime );


                for ( int i = 0; i < m_roundOverHandlers.Count; i++ )
                {
                    m_roundOverHandlers[i].Invoke();
                }
            }
            
            float openScrollDelay = 2.0f;
            
            if ( GameModeInstance != null)
            {
                var      message  = GameModeInstance.OnRoundOver();
                if ( message != null )
                {
                    m_delayedActions.Add( () =>
                                          {
                                              _playMessage( message );
                                          } , 3f );
                    openScrollDelay = 5f;
                }
            }

            m_delayedActions.Add(() =>
            {
                if ( Player.LocalPlayer.God && Player.LocalPlayer.God.Seat )
                {
                    _openAdvanceRoundScrollForSeat( Player.LocalPlayer.God.Seat, Player.LocalPlayer.God );
                }

                m_matchInfoText.HideMessage();
            }, openScrollDelay);
        }
        
        /// <summary>
        /// The master starts the next round once both seats report ready, incrementing RoundNumber
        /// before RoundBegin reads it.
        /// </summary>
        private void _updateRoundOverState()
        {
            _updateStateTimer();
            
            int godsReadyCount = 0;
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                godsReadyCount += m_playingGods[i].ReadyForNextRound ? 1 : 0;
            }

            if (godsReadyCount >= 2)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    ++RoundNumber;
                    _switchState(State.RoundBegin);
                }
            }
        }

        /// <summary>
        /// Drives the whole-second auto-press countdown in versus games while a scroll owns it; at
        /// zero the button is pressed and the countdown resets to 10. Each tick adds 8 to
        /// timeToDisplay − 1, and when the sum is 8 to 12 (timeToDisplay 1 to 5 after the
        /// decrement) it is cast to a narrator hook: with 3 seconds left the hook value is 10.
        /// </summary>
        private void _updateStateTimer()
        {
            if ( m_autoPressController != null && !AIPlayerPresent)
            {
                m_autoPressController.SetTimerText( timeToDisplay );
                
                timeOutTimer += Time.deltaTime;
                if ( timeOutTimer >= 1.0f )
                {
                    timeOutTimer = 0.0f;
                    timeToDisplay--;
                    
                    m_autoPressController.SetTimerText( timeToDisplay );
                    int offset = 8;
                    int val    = ( timeToDisplay - 1 );
                    if ( ( offset + val ) >= 8 && ( offset + val ) <= 12 )
                    {
                        Narrator.Instance.Play((NarratorAudioPlayer.Hook)(offset+val) );
                    }

                    if ( timeToDisplay <= 0 )
                    {
                        m_autoPressController.PressButton();
                        _resetStateTimerVars(10);
                    }
                }
            }
        }

        /// <summary>
        /// The default of 10 seconds matches the reset used after an auto-press.
        /// </summary>
        private void _resetStateTimerVars(int time = 10)
        {
            timeOutTimer     = 0.0f;
            timeToDisplay = time;
        }

        private void _exitRoundOverState()
        {
            
        }
        
        /// <summary>
        /// Enables fighting and replaces the timer with dashes; the tower score returns after
        /// TimeToDisplaySuddenDeathText.
        /// </summary>
        private void _enterSuddenDeathState()
        {
            FightingEnabled = true;

            Narrator.Instance.Play( NarratorAudioPlayer.Hook.SuddenDeath );
            MusicManager.Instance.Play(MusicManager.Category.SuddenDeath, 2f);

            m_matchInfoText.HideTimer();
            m_matchInfoText.HideTowerScore();
            m_matchInfoText.ShowMessage( MatchInfoText.Message.SuddenDeath);
            
            HUDController.Instance.SetStateInfo( "MNU_SuddenDeath" , -1 );
            HUDController.Instance.HideStateImage();
            
            m_matchInfoText.ShowTimerDashes();

            m_delayedActions.Add(() =>
            {
                m_matchInfoText.HideMessage();
                m_matchInfoText.ShowTowerScore();
            }, TimeToDisplaySuddenDeathText);
        }

        /// <summary>
        /// The first score difference ends sudden death.
        /// </summary>
        private void _updateSuddenDeathState()
        {
            God winner = _determineFirstToFallWinner();

            if (winner)
            {
                _declareWinner(winner);
            }
        }

        /// <summary>
        /// On the master, returns the god in the higher-scoring seat when the scores differ, so 1
        /// to 0 gives seat 0. Returns null on equal scores or on clients.
        /// </summary>
        private God _determineFirstToFallWinner()
        {
            if (PhotonNetwork.isMasterClient && m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Score != m_playingGods[AI_SEAT_NUMBER].Score)
            {
                int winningSeatIdx = m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Score > m_playingGods[AI_SEAT_NUMBER].Score
                                            ? LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER
                                            : AI_SEAT_NUMBER;
                return _findGodWithGUID(m_playingGods[winningSeatIdx].GodID);
            } 

            return null;
        }

        private void _exitSuddenDeathState()
        {
            
        }

        /// <summary>
        /// Tells each seated god whether it won, updates the leaderboard, notifies all room gods
        /// and plays audio for the local outcome; spectators get the game-over line. Non-spectators
        /// report a win or loss to the match settings. It then builds the results menu, resets the
        /// timer for _updateResultsState and reports achievements.
        /// </summary>
        private void _enterResultsState()
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].HasGod())
                {
                    God god = _findGodWithGUID(m_playingGods[i].GodID);
                    if (god != null)
                    {
                        if (m_playingGods[i].Winner)
                        {
                            god.OnGodWonGame();
                        }
                        else
                        {
                            god.OnGodLostGame();
                        } 
                    }
                }
            }

            _updateLeaderboard();
            _informEveryoneMatchEnded();

            HUDController.Instance.SetTopUIVisible( false );
            HUDController.Instance.UnlinkTowers();            
            m_matchInfoText.ToggleReadyVisibility(false);
            
            if ( Player.LocalPlayer.IsSpectating )
            {
                Narrator.Instance.Play( NarratorAudioPlayer.Hook.GameOver );
                MusicManager.Instance.Play(MusicManager.Category.Win, 1f);
            }
            else if ( GetWinner() && GetWinner().IsLocalPlayer() )
            {
                Narrator.Instance.Play( NarratorAudioPlayer.Hook.YouWon );
                MusicManager.Instance.Play(MusicManager.Category.Win, 1f);
                
                _notifyMatchSettings( MatchResult.Win );
            }
            else
            {
                Narrator.Instance.Play( NarratorAudioPlayer.Hook.YouLost );
                MusicManager.Instance.Play(MusicManager.Category.Lost, 1f);
                
                _notifyMatchSettings( MatchResult.Loss );
            }

            _createEndOfMatchMenu();
            m_matchInfoText.HideAll();
            m_stateTimer = 0;
            
            _processMatchResultsForAchievements();
        }   
        
        /// <summary>
        /// Runs only after a real match start and builds the achievement summary. Domination means
        /// one seat holds every tower and the other none; marginal means the winner's opponent fell
        /// one tower short. With 3 towers, 3–0 is a domination and a win with the loser on 2 is
        /// marginal.
        /// </summary>
        private void _processMatchResultsForAchievements()
        {
            if ( !m_matchBegun )
                return;
            
            PublicMatchState[] matchStates = new PublicMatchState[m_playingGods.Length];
            for ( int i = m_playingGods.Length - 1; i >= 0; --i )
            {
                matchStates[i] = m_playingGods[i].MakePublicMatchState();
            }
            
            God localPlayersGod = Player.LocalPlayer.GetGod();

            
            int towersPerSide = GetTotalTowersPerSide();
            
            AchievementManager.MatchResults results = new AchievementManager.MatchResults()
            {
                MatchType = _getMatchType(),
                Map = (Faction) m_finalMapChoice,
                MatchStates = matchStates,
                LocalPlayerGodId = localPlayersGod != null ? localPlayersGod.GodID : null,
                LocalGodLeaderboardScore = 0,
                IsDomination = ( matchStates[0].Score == towersPerSide && matchStates[1].Score == 0 ) || ( matchStates[1].Score == towersPerSide && matchStates[0].Score == 0 ) ,
                IsMarginal = (matchStates[0].IsWinner && matchStates[1].Score + 1 == towersPerSide) || (matchStates[1].IsWinner && matchStates[0].Score + 1 == towersPerSide)
            };

            if ( results.LocalPlayerGodId != null )
            {
                // Needs a loaded leaderboard; the local god's score is taken from its first
                // matching entry.
                foreach ( LeaderboardEntry entry in m_leaderBoard.Entries )
                {
                    if ( entry.GodID == results.LocalPlayerGodId )
                    {
                        results.LocalGodLeaderboardScore = entry.Score;
                        break;
                    }
                }
            }
            AchievementManager.Instance.FireMatchHasResults(results);
        }

        private void _cleanupMatchObjects()
        {
            HUDController.Instance.SetTopUIVisible( false );            
            HUDController.Instance.ResetTowersToFull();
        }

        /// <summary>
        /// Notifies every god in the room, seated or not.
        /// </summary>
        private void _informEveryoneMatchBegan()
        {
            Room room = ActiveRoomState.Instance.Room;

            if (room != null)
            {
                for (int i = 0; i < room.Gods.Count; ++i)
                {
                    room.Gods[i].OnMatchStarted();
                }
            }
        }

        /// <summary>
        /// Notifies every god in the room, seated or not, that the match is complete.
        /// </summary>
        private void _informEveryoneMatchEnded()
        {
            Room room = ActiveRoomState.Instance.Room;

            if (room != null)
            {
                for (int i = 0; i < room.Gods.Count; ++i)
                {
                    room.Gods[i].OnMatchComplete();
                }
            }
        }

        /// <summary>
        /// Counts time in results. When TimeForRewards has passed on the master, the menu gets an
        /// extra close button, the camera is released and the menu closes, ending the match in its
        /// close callback; without a menu the match ends at once. A non-positive TimeForRewards
        /// means no automatic close.
        /// </summary>
        private void _updateResultsState()
        {
            m_stateTimer += Time.deltaTime;
            if (m_stateTimer > m_resultsInMenuSeconds && m_resultsInMenuSeconds > 0 && PhotonNetwork.isMasterClient)
            {
                m_resultsInMenuSeconds = 0;

                if ( m_resultsMenu )
                {
                    // stay open for a bit If no one selects play again, close after a bit and go back to arena select state
                    EndOfMatchController endOfMatchController = m_resultsMenu.GetComponentInChildren<EndOfMatchController>(true);
                    if ( endOfMatchController )
                    {
                        endOfMatchController.AddCloseButton( () =>
                                                             {
                                                                 FAILSAFE_endMatch = true;
                                                             } );
                    }
                    
                    Player.LocalPlayer.UnlockCamera( m_resultsMenu.transform );
                    m_resultsMenu.Close( () =>
                    {
                        _endMatch();
                        
                        Destroy( m_resultsMenu.gameObject );
						m_resultsMenu = null;
                    } );
                }
                else
                {
                    _endMatch();
                }
            }

        }

        /// <summary>
        /// The master removes all entities. Clients clear theirs locally and close the results
        /// menu; in its close callback a local god with no seat state leaves its seat, and a
        /// winning one gets OnGameOver(true).
        /// </summary>
        private void _exitResultsState()
        {
            if (PhotonNetwork.isMasterClient)
            {
                EntityManager.Instance.RemoveAllEntities();
            }
            else
            {
                EntityManager.Instance.ClientRemoveAllEntities();

                if (m_resultsMenu != null)
                {
                    m_resultsMenu.Close(() =>
                    {
                        Destroy(m_resultsMenu.gameObject);
						m_resultsMenu = null;
                        if (Player.LocalPlayer.God != null)
                        {
                            GameManager.MatchState ms = _getMatchState(Player.LocalPlayer.God);
                            if (ms == null && Player.LocalPlayer.God.Seat != null)
                            {
                                Player.LocalPlayer.God.VacateSeat();
                            }
                            else if (ms != null && ms.Winner)
                            {
                                Player.LocalPlayer.God.OnGameOver(true);
                            }
                        }
                    });
                }
            }
        }
        
        // This function exists to make sure we have no units left in the scene when returning to the arena mode select
        // This is guarded with a try-catch because we don't wanna crash when close to match end
        private void _destroyAllUnitsSafeGuard()
        {
            // Finds every Unit in the scene and destroys its object, logging each one; any
            // exception is logged instead of thrown.
            try
            {
                Unit[] units = FindObjectsOfType<Unit>();

                foreach (Unit t in units)
                {
                    Debug.LogError("destroying unit with safeguard");
                    Destroy(t.gameObject);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Builds the menu setup from the seat states, replaces any open results menu, and takes
        /// the auto-close time from the new menu's controller.
        /// </summary>
        private void _createEndOfMatchMenu()
        {
            EndOfMatchController.MenuSetup setup = _getEndOfMatchSettings();
            setup.WinnerSeat = m_winningSeatNumber;
            setup.MoveCamera = _shouldMoveCameraToEndOfMatch();
            setup.MaxTowers = GetTotalTowersPerSide();
            setup.DoLevelUp = true;
            setup.DoOnly1stSeat = IsTheTrials;
            setup.RoundNumber = RoundNumber;

            if ( m_resultsMenu )
            {
                Destroy( m_resultsMenu );
            }
            m_resultsMenu          = EndOfMatchController.Create(transform, setup);
            m_resultsInMenuSeconds = m_resultsMenu.GetComponentInChildren<EndOfMatchController>().TimeForRewards;
        }

        /// <summary>
        /// Uses seat 0's region count as the tower count for each side; returns 0 with no seats.
        /// </summary>
        public int GetTotalTowersPerSide()
        {
            _collectSeatsIfNeeded();

            if (m_seats == null || m_seats.Length == 0)
            {
                return 0;
            }

            return m_seats[0].Regions.Length;
        }

        /// <summary>
        /// Records stats and telemetry when a match began, clears unit counts and tells each seated
        /// god whether it won. On the master it drops seats whose god left, evicts seated gods when
        /// the mode evicts losers, destroys the AI, and picks the next state: a trials restart or
        /// the hub, arena choice for AI games, or a neutral arena reload for versus. m_matchBegun
        /// is cleared on every client.
        /// </summary>
        private void _endMatch(bool restart = false)
        {
            if ( m_matchBegun )
            {
                // Seat 0's score counts toward the blue total and seat 1's toward red.
                ++m_numMatchesPlayed;
                m_numTotalBluePoints += m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Score;
                m_numTotalRedPoints += m_playingGods[AI_SEAT_NUMBER].Score;

                NetManager.Instance.Telemetry.OnMatchEnd();
            }

            for ( int i = 0; i < m_playingGods.Length; ++i )
            {
                if ( m_playingGods[i].HasGod() )
                {
                    God god = _findGodWithGUID( m_playingGods[i].GodID );
                    if ( god != null )
                    {
                        god.ClearUnitCount();
                    }
                }
            }

            _mapGods( ( god ) =>
                  {
                      // Runs before the seat resets below, which clear the Winner flags that
                      // GetWinner reads.
                      god.OnGameOver( god == GetWinner() );
                  } );

            if (PhotonNetwork.isMasterClient)
            {
                if (m_matchBegun)
                {
                    _sendMatchTelemetry();
                }
                
                // clean up old god references
                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    if (m_playingGods[i].HasGod())
                    {
                        God god = _findGodWithGUID(m_playingGods[i].GodID);
                        if (god == null)
                        {
                            m_playingGods[i].Reset();
                        }
                        
                        // With EvictLoser set, every seated god still in the room leaves its seat
                        // and its state is reset, whether it won or lost.
                        if (god != null && MatchSettings.EvictLoser) 
                        {
                            if ( god.Seat != null )
                            {
                                god.VacateSeat();
                            }
                            _resetTimeWaitingInQueue(god);
                            m_playingGods[i].Reset();
                        }
                    }
                }
                
                ActiveRoomState.Instance.DestroyAllAI(); // ensures room state not updated on all clients until the AI controller is destroyed
                FortificationManager.Instance.Reset();
                
                if (IsTheTrials)
                {
                    if ( restart )
                    {
                        _beginCurrentTrial( true );
                    }
                    else
                    {
                        MusicManager.Instance.Play( MusicManager.Category.Peacetime, 2f );
                        m_matchInfoText.HideAll();
                        m_matchInfoText.ToggleReadyVisibility(false);
                        _switchState( State.TheTrialsChooseMatch );
                    }
                }
                else if (AIPlayerPresent)
                {
                    _switchState(State.WaitingForArenaChoices);
                }
                else
                {
                    m_finalMapChoice = (byte) Faction.Neutral;
                    _switchState(State.ChangingArenas);
                }

                _clearMinimapSpells();         
            }

            m_matchBegun       = false;
        }

        /// <summary>
        /// Needs both seats filled and a loaded leaderboard. Each seat earns XP from its score, the
        /// tower count, its win, and whether it quit without winning; both entries are added and
        /// the board is sorted. The master then marks the board for publishing.
        /// </summary>
        private void _updateLeaderboard()
        {
            if (!m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].HasGod() || !m_playingGods[AI_SEAT_NUMBER].HasGod() )
            {
                return;
            }

            int xp;

            const int localGodIdx    = LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER;
            xp                       = Rewards.GetTotalXpReward(m_playingGods[localGodIdx].Score, GetTotalTowersPerSide(), m_playingGods[localGodIdx].Winner, m_playingGods[localGodIdx].LeftMatch && !m_playingGods[localGodIdx].Winner);
            m_leaderBoard.Add( new LeaderboardEntry(m_playingGods[localGodIdx].GodID, m_playingGods[localGodIdx].Name, xp) );
            _updateOnlineLeaderboard( m_playingGods[localGodIdx] , m_playingGods[AI_SEAT_NUMBER] , xp);
            
            const int remoteGodIdx = AI_SEAT_NUMBER;
            xp                     = Rewards.GetTotalXpReward(m_playingGods[remoteGodIdx].Score, GetTotalTowersPerSide(), m_playingGods[remoteGodIdx].Winner, m_playingGods[remoteGodIdx].LeftMatch && !m_playingGods[remoteGodIdx].Winner);
            m_leaderBoard.Add( new LeaderboardEntry(m_playingGods[remoteGodIdx].GodID, m_playingGods[remoteGodIdx].Name, xp) );
            _updateOnlineLeaderboard( m_playingGods[remoteGodIdx], m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER], xp );

            m_leaderBoard.Sort();

            if ( PhotonNetwork.isMasterClient )
            {
                m_leaderBoardUpdated = true;
            }
        }

        /// <summary>
        /// Only the local god's own entry, in a match between two humans, updates the online
        /// statistic.
        /// </summary>
        private void _updateOnlineLeaderboard( MatchState god , MatchState opponentGod , int xp )
        {
            if ( Player.LocalPlayer.God != null && Player.LocalPlayer.God.GodID == god.GodID && !god.IsAI && !opponentGod.IsAI )
            {
                LeaderboardManager.Instance.UpdateStatistic( "xp" , xp );
            }
        }

        public Leaderboard Leaderboard => m_leaderBoard;

        /// <summary>
        /// Shown as an inspector button by Odin. It replaces the leaderboard with
        /// DebugLeaderBoardEntries, sorted.
        /// </summary>
        [Button]
        public void CreateDebugLeaderboard()
        {
            m_leaderBoard = new Leaderboard();
            foreach ( var debugLeaderBoardEntry in DebugLeaderBoardEntries )
            {
                m_leaderBoard.Add(debugLeaderBoardEntry);
            }
            
            m_leaderBoard.Sort();
        }


        
        /// <summary>
        /// Only non-VR players who hold a non-spectator god have the camera moved.
        /// </summary>
        private bool _shouldMoveCameraToEndOfMatch()
        {
            return ( !BootstrapMainUI.Instance.isVRMode && Player.LocalPlayer.God && !Player.LocalPlayer.God.IsSpectator() );
        }

        /// <summary>
        /// Builds one seat entry per match state, with team colours taken by seat index;
        /// disableAIFlag is set for seat 1 in AI games.
        /// </summary>
        private EndOfMatchController.MenuSetup _getEndOfMatchSettings()
        {
            EndOfMatchController.MenuSetup setup = new EndOfMatchController.MenuSetup();
            setup.MoveCamera = _shouldMoveCameraToEndOfMatch();

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                var playState = m_playingGods[i];
                Color scrollColor = PlayerDataList.GetColorByIndex( i , TeamColors.ColorType.Scroll);
                TeamColors colorData  = PlayerDataList.GetTeamColors( i );
                
                bool disableAIFlag = i == 1 && AIPlayerPresent;
                bool leftMatch     = m_playingGods[i].LeftMatch;

                God god = _findGodWithGUID(playState.GodID);
                bool isLocalPlayer = god != null ? god.IsLocalPlayer() : false;
    
                setup.Seats.Add(new EndOfMatchController.MenuSetup.SeatInfo( playState.Score, colorData.TeamColor, scrollColor, playState.Faction, disableAIFlag, leftMatch, isLocalPlayer, playState.XPAtMatchStart, playState.LevelAtMatchStart));
            }

            return setup;
        }

        private void _enterUnitViewerState()
        {
           
        }

        /// <summary>
        /// Waits until both seated gods have left GodState.NONE, then clears winner flags and runs
        /// their game, prepare and war start hooks once.
        /// </summary>
        private void _updateUnitViewerState()
        {
            if (m_unitViewerReady == false)
            {
                int godsReadyCount = 0;

                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    if (m_playingGods[i].HasGod())
                    {
                        God god = _findGodWithGUID(m_playingGods[i].GodID);
                        if (god && god.State != God.GodState.NONE)
                        {
                            godsReadyCount++;
                        }
                    }
                }

                if (godsReadyCount >= 2)
                {
                    for (int i = 0; i < m_playingGods.Length; ++i)
                    {
                        m_playingGods[i].Winner = false;
                        if (m_playingGods[i].HasGod())
                        {
                            God god = _findGodWithGUID(m_playingGods[i].GodID);
                            if (god)
                            {
                                god.OnEnterGame();
                                god.OnPrepareForWarStarted();
                                god.OnWarStarted();
                            }
                        }
                    }

                    m_unitViewerReady = true;
                }
            }
        }

        private void _exitUnitViewerState()
        {
            
        }

        /// <summary>
        /// Writes the snapshot that clients read in _onNetDeserialize, in the same order. The
        /// second int packs queue count (4 bits), map (4 bits), winning seat (2 bits, 3 for none),
        /// and matches played and unique visitors (10 bits each), so values past 15 or 1023 lose
        /// their high bits. Blue and red totals take 16 bits each.
        /// </summary>
        protected override bool _onNetSerialize(GameNetWriter writer)
        {
            // For example, War (7) in round 2 packs as 7 | 2 << 8 = 0x207.
            int packed = (((int)m_currState) & 0xFF) | (RoundNumber & 0xFF) << 8;
            writer.BackingWriter.WriteInt32(packed);
            writer.BackingWriter.Write(m_stateTimer);
            writer.BackingWriter.Write(m_arenaAge);
            
            // A winning seat outside 0 and 1, such as the initial value, is sent as 3.
            int packed2 = (m_playerQueue.Count & 0x0F) | ((m_finalMapChoice & 0x0F) << 4) | (((m_winningSeatNumber == LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER || m_winningSeatNumber == AI_SEAT_NUMBER) ? m_winningSeatNumber : 0x03) << 8) | ((m_numMatchesPlayed & 0x3FF) << 10) | (m_numUniqueVisitors & 0x3FF) << 20;
            writer.BackingWriter.WriteInt32(packed2);
            
            int packed3 = (m_numTotalBluePoints & 0xFFFF) | ((m_numTotalRedPoints & 0xFFFF) << 16);
            writer.BackingWriter.WriteInt32(packed3);

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i].Serialize(writer);
            }

            // Each entry is a flag byte, then either the full id (when another god shares its
            // hash) or the 32-bit hash, followed by both queue timers.
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                if ( _hashConflictExistsFor( m_playerQueue[i].God.GodID , m_playerQueue[i].God.GodIDHash) )
                {
                    writer.BackingWriter.Write( (byte) 0x01 );
                    writer.WriteGodId(m_playerQueue[i].God.GodID);
                }
                else
                {
                    writer.BackingWriter.Write( (byte) 0x00 );
                    writer.BackingWriter.WriteInt32(m_playerQueue[i].God.GodIDHash);
                }
                
                writer.BackingWriter.Write(m_playerQueue[i].TimeInQueue);
                writer.BackingWriter.Write(m_playerQueue[i].TimeSinceLastInvite);
            }

            return true;
        }       
        
        /// <summary>
        /// True when a different god in the room has the same hash, in which case the hash alone
        /// cannot name this god.
        /// </summary>
        private static bool _hashConflictExistsFor( string preHash , uint hash )
        {
            List<God> gods = ActiveRoomState.Instance.Room.Gods;
            for ( int i = 0; i < gods.Count; i++ )
            {
                if ( gods[i].GodIDHash == hash && gods[i].GodID != preHash )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the master's snapshot. A changed map forces ChangingArenas so the new arena
        /// loads. Seat states are read in place, and the queue is rebuilt from ids that resolve to
        /// gods in this room. The received state is queued unless it is already current or pending,
        /// and a same-state reload is forced when the map changed.
        /// </summary>
        protected override bool _onNetDeserialize(GameNetReader reader)
        {
            int packed = reader.BackingReader.ReadInt32();
            State newState = (State)(packed & 0xFF);
            RoundNumber = (packed >> 8) & 0xFF;
            
            m_stateTimer = reader.BackingReader.ReadFloat();
            m_arenaAge = reader.BackingReader.ReadFloat();
            
            int packed2 = reader.BackingReader.ReadInt32();
            int playerQueueCount = packed2 & 0x0F;
            // The previous map is kept for the change check below.
            int finalMapChoice = m_finalMapChoice;
            m_finalMapChoice = (byte)((packed2 >> 4) & 0x0F);
            // A value of 3 here means there is no valid winner seat.
            m_winningSeatNumber = (packed2 >> 8) & 0x03;
            m_numMatchesPlayed = (packed2 >> 10) & 0x3FF;
            m_numUniqueVisitors = (packed2 >> 20) & 0x3FF;
            
            int packed3 = reader.BackingReader.ReadInt32();
            m_numTotalBluePoints = packed3 & 0xFFFF;
            m_numTotalRedPoints = (packed3 >> 16) & 0xFFFF;
            
            // If finalMapChoice is different, we need to switch state to reload the correct level
            if (finalMapChoice != m_finalMapChoice && newState != State.ChangingArenas)
            {
                // A map change is handled as an arena reload even if the master reports another
                // state.
                newState = State.ChangingArenas;
            }

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i].Deserialize(reader);
            }

            // Entries whose god is not found in this client's room are dropped along with their
            // timers.
            m_playerQueue.Clear();
            for (int i = 0; i < playerQueueCount; ++i)
            {
                bool   hashConflictExists     = reader.BackingReader.ReadByte() == 0x01;
                string godId                  = null;

                if (hashConflictExists)
                {
                    godId = reader.ReadGodId();
                }
                else
                {
                    godId = _hashToGodId(reader.BackingReader.ReadUInt32());
                }
                
                float    timeInQueue          = reader.BackingReader.ReadFloat();
                float    timeSinceLastInvite  = reader.BackingReader.ReadFloat();

                God god = _findGodWithGUID(godId);
                if (god != null)
                {
                    _addGodToQueue(god);
                    m_playerQueue[m_playerQueue.Count - 1].TimeInQueue        = timeInQueue;
                    m_playerQueue[m_playerQueue.Count - 1].TimeSinceLastInvite = timeSinceLastInvite;
                }
            }

            if (newState != m_currState && newState != m_pendState)
            {
                if (newState == State.Results)
                {
                    GetWinner();
                }

                _switchState(newState);
            }
            else if (newState == State.ChangingArenas && finalMapChoice != m_finalMapChoice)
            {
                _switchState(newState, true);
            }

            return true;
        }

        /// <summary>
        /// Dispatches incoming RPCs by id; ids not listed are ignored. Returns false in every case.
        /// </summary>
        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            switch ((RPCEvent)eventId)
            {
                case RPCEvent.SeatAssigned:
                {
                    _rpcSeatAssignedByMaster( data );
                }
                break;
                case RPCEvent.FactionChosen:
                {
                    _rpcFactionChosen( data );
                }
                break;
                case RPCEvent.RequestLeaveGame:
                {
                    _rpcRequestLeaveGame(data);
                }
                break;
                case RPCEvent.ReadyForNextRound:
                {
                    _rpcReadyForNextRound(data);
                }
                break;
                case RPCEvent.ReadyButtonPressed:
                {
                    _rpcReadyButtonPressed(data);
                }
                break;
                case RPCEvent.InvitationAccepted:
                {
                    _rpcInvitationAccepted(data);
                }
                break;
                case RPCEvent.InvitationRejected:
                {
                    _rpcInvitationRejected(data);
                }
                break;
                case RPCEvent.RequestLeaveQueue:
                {
                    _rpcRequestLeaveQueue(data);
                }
                break;
                case RPCEvent.RequestAddToQueue:
                {
                    _rpcRequestAddToQueue(data);
                }
                break;
                case RPCEvent.EnteredAssigningMCState:
                {
                    _rpcEnteredAssigningMCState(data);
                }
                break;
                case RPCEvent.ArenaChosen:
                {
                    _rpcArenaChosen(data);
                }
                break;
            }

            return false;
        }
        
        /// <summary>
        /// Marks the match as begun, resets match-scoped systems and clears the match id so a new
        /// one is assigned. It records each seated god's XP and level, closes seat scrolls, then
        /// removes all scrolls and any leftover results scroll. Finally it updates the tower count
        /// and minimap, clears the local god's cards and registers telemetry.
        /// </summary>
        private void _beginMatch()
        {
            PendingWinnerDeclaration = false;
            m_matchBegun = true;
            EntityManager.Instance.ClearCallbacks();
            UnitLevelingManager.Instance.ClearLevelData();
            AchievementManager.Instance.BeginMatch();
            mMatchId = null;
            NetManager.Instance.Telemetry.OnMatchBegin();
            
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_playingGods[i].ReadyToPlay = false;
                m_playingGods[i].Winner      = false;

                if (m_playingGods[i].HasGod())
                {
                    God god = _findGodWithGUID(m_playingGods[i].GodID);
                    if ( god )
                    {
                        m_playingGods[i].XPAtMatchStart = god.XP;
                        m_playingGods[i].LevelAtMatchStart = god.Level;
                        god.ClearUnitCount();
                        god.OnEnterGame();
                    }

                    Seat seat = GetSeat(i);
                    
                    if (seat != null && seat.Scroll != null)
                    {
                        // Closes a seat's scroll unless the scroll belongs to the local god and is
                        // not the top scroll.
                        if ( !god || !god.IsLocalPlayer() || ScrollManager.Instance.Peek() == m_seats[i].Scroll )
                        {
                            m_seats[i].Scroll.Close();
                        }
                    }
                }
            }

            _informEveryoneMatchBegan();

            ScrollManager.Instance.RemoveAllScrolls();
            if ( m_resultsMenu )
            {
                Destroy( m_resultsMenu.gameObject );
            }
            m_resultsMenu = null;
            
            // Destroys the first remaining scroll that holds an end-of-match controller.
            PaperScroll[] paperScrolls = FindObjectsOfType<PaperScroll>();
            for ( int i = 0; i < paperScrolls.Length; i++ )
            {
                if ( paperScrolls[i].GetComponentInChildren<EndOfMatchController>() != null )
                {
                    Destroy(paperScrolls[i].gameObject);
                    break;
                }
            }

            HUDController.Instance.SetNumberOfTowers( GetTotalTowersPerSide());
            HUDController.Instance.SetMinimap(FactionInfoList.GetFactionInfoForFaction(ActiveRoomState.Instance.Room.Map).MinimapPrefab);
            
            var localPlayerGod = Player.LocalPlayer.God;
            if ( localPlayerGod )
            {
                var cardInstanceList = localPlayerGod.GetCardInstanceList();
                if ( cardInstanceList != null )
                {
                    cardInstanceList.ClearCards();
                }
            }
            _setupMatchTelemetry();

        }

        /// <summary>
        /// Opens the end-of-match telemetry event with placeholder values. It then registers, for
        /// each seated god in the room, spawn and spell callbacks that record deployments under the
        /// current RoundNumber. Exceptions while recording are caught and dropped.
        /// </summary>
        private void _setupMatchTelemetry()
        {
            /* End-of-match event is antipated here, these are overwritten with final values when the event is sent. */
            var eventParams = new Dictionary< string, object >()
                              {
                                  // End of match params
                                  {"mt" , _getMatchType()}, 
                                  
                                  {"p0cf" , (byte) m_playingGods[0].Faction}, 
                                  {"p1cf" , (byte) m_playingGods[1].Faction}, 
                                  
                                  {"p0ca" , (byte) m_playingGods[0].ArenaChosen}, 
                                  {"p1ca" , (byte) m_playingGods[1].ArenaChosen}, 
                                  {"ap" , m_finalMapChoice},

                                  {"p0s" , 0}, 
                                  {"p1s" , 0}, 
                                  
                                  {"p0d" , new MatchPlayerData() /*becomes : json blob of MatchPlayerData */}, 
                                  {"p1d" , new MatchPlayerData() /*becomes : json blob of MatchPlayerData */}, 
                                  
                                  {"lr" , RoundNumber}, 
                                  {"wf" , -1 /*becomes : faction id as int*/}, 
                                  {"md" , DateTime.Now}, 
                              };
            Telemetry.Instance.BeginEvent( "end_of_match" ,eventParams );
            
            
            // The following event attachments are set up - match player data
            m_matchData = new List<MatchPlayerData>();

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                m_matchData.Add( new MatchPlayerData() );
                
                God god = _findGodWithGUID(m_playingGods[i].GodID);

                int playerIndex = i; // important to make a copy of the index for closure capture later on
                if ( god )
                {
                    var entityCallback = new EntityCallback( Entity.EntityCallbackType.SPAWN,
                                                             (entity, value) =>
                                                             {
                                                                 try
                                                                 {
                                                                     int unitLevel = entity is Unit ? ( (Unit) entity ).GetLevel() : 0;
                                                                     // round_data is indexed by the RoundNumber current
                                                                     // at the time of the spawn.
                                                                     m_matchData[playerIndex].round_data[RoundNumber].DeployUnit( entity.SpreadsheetName, unitLevel );
                                                                 }
                                                                 catch ( Exception )
                                                                 {
                                                                 }
                                                             },
                                                             EntityType.Any,
                                                             god );
                    
                    m_entityLifeCycleCallbacks.Add( entityCallback );
                    EntityManager.Instance.AddEntityLifecycleCallback( entityCallback, EntityType.Any );

                    var spellCallback = new SpellCallBack(
                        (spell) =>
                        {
                            try
                            {
                                m_matchData[playerIndex].round_data[RoundNumber].DeployUnit( spell.GoogleSheetSpellName, 0 /*Spells don't have levels */ );
                            }
                            catch ( Exception )
                            {
                            }
                        },
                        god );
                    
                    m_spellCallbacks.Add( spellCallback );
                    SpellManager.Instance.RegisterSpellCallBack(spellCallback);
                }
            }
        }

        /// <summary>
        /// Removes all telemetry callbacks. Clients drop the event, while the master fills in
        /// scores, packed deploy data, the last round ("sd" in sudden death), the winning faction
        /// and the duration, then dispatches it.
        /// </summary>
        private void _sendMatchTelemetry()
        {
            for ( int i = 0; i < m_entityLifeCycleCallbacks.Count; i++ )
            {
                EntityManager.Instance.RemoveEntityLifecycleCallback( m_entityLifeCycleCallbacks[i], EntityType.Any );
            }
            m_entityLifeCycleCallbacks.Clear();
            
            for (int i = 0; i < m_spellCallbacks.Count; i++)
            {
                SpellManager.Instance.UnRegisterSpellCallBack( m_spellCallbacks[i] );
            }
            m_spellCallbacks.Clear();

            if ( !PhotonNetwork.isMasterClient )
            {
                /* Remove of none is sent to avoid parameter changes and subsequent bugs if the presence of the match event is conditional to the context, in the future */
                Telemetry.Instance.RemoveEvent( "end_of_match" );
                return;
            }
            
            Telemetry.Instance.SetParam("p0s" , m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Score );
            Telemetry.Instance.SetParam("p1s" , m_playingGods[AI_SEAT_NUMBER].Score );

            Telemetry.Instance.SetParam("p0d" , m_matchData.Count > LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER ? m_matchData[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Pack() : "" );
            Telemetry.Instance.SetParam("p1d" , m_matchData.Count > AI_SEAT_NUMBER ? m_matchData[AI_SEAT_NUMBER].Pack() : "" );
            
            Telemetry.Instance.SetParam("lr" , GameState ==  State.SuddenDeath ? "sd" : RoundNumber.ToString() );
            // Seat 0's faction when seat 0 won, otherwise seat 1's, including when nobody won.
            Telemetry.Instance.SetParam("wf" , m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Winner ? (byte)m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Faction : (byte)m_playingGods[AI_SEAT_NUMBER].Faction );

            TelemetryHelper.SetDuration( "md" , DateTime.Now );

            Telemetry.Instance.EndEvent( "end_of_match" );
            Telemetry.Instance.DispatchEvents();
        }
        
        /// <summary>
        /// Versus gives MP, practice gives SPPrac, and trials map by game mode; anything else,
        /// including a trials mode not listed, gives Unknown.
        /// </summary>
        private MatchType _getMatchType()
        {
            if ( MatchSettings is VersusMatchSettings )
            {
                return MatchType.MP;
            }
            if ( MatchSettings is PracticeMatchSettings )
            {
                return MatchType.SPPrac;
            }
            if ( MatchSettings is TheTrialsMatchSettings )
            {
                TheTrialsMatchSettings trialsSettings = (TheTrialsMatchSettings) MatchSettings;
                
                switch ( trialsSettings.ModeData.GameMode )
                {
                    case GameMode.War:
                        return MatchType.SPWar;
                    case GameMode.FirstToFall:
                        return MatchType.SPFTF;
                    case GameMode.OrderlyDestruction:
                        return MatchType.SPOD;
                    case GameMode.KillTheKing:
                        return MatchType.SPKTK;
                }
            }

            return MatchType.Unknown; // could not determine the match type
        }

        /// <summary>
        /// Groups checkpoints by Round, keeping list order within a round, so the first checkpoint
        /// listed for a round is that round's starting rate.
        /// </summary>
        private void _initMagicFillRates()
        {
            m_fillRatesPerRound = new Dictionary<int, List<MagicFillrateCheckpoint>>();
            for (int i = 0; i < FillrateCheckpoints.Count; ++i)
            {
                MagicFillrateCheckpoint checkpoint = FillrateCheckpoints[i];
                if (!m_fillRatesPerRound.ContainsKey(checkpoint.Round))
                {
                    m_fillRatesPerRound.Add(checkpoint.Round, new List<MagicFillrateCheckpoint>());
                }
                m_fillRatesPerRound[checkpoint.Round].Add(checkpoint);
            }
        }

        /// <summary>
        /// Sets each god's fill rate to the round's first checkpoint and queues the next one, if
        /// any. Every round that reaches War needs at least one checkpoint, because the dictionary
        /// lookup throws for a missing round.
        /// </summary>
        private void _initMagicRateForRound()
        {
            m_currMagicFillrateIdx = 0;
            MagicFillrateCheckpoint currentFillrate = m_fillRatesPerRound[RoundNumber][m_currMagicFillrateIdx++];
            _mapGods((god) =>
            {
                god.SetMagicFillrate(currentFillrate.FillRate);
            });

            m_fillrateChangesExist = m_currMagicFillrateIdx < m_fillRatesPerRound[RoundNumber].Count;
            if (m_fillrateChangesExist)
            {
                m_nextFillrate = m_fillRatesPerRound[RoundNumber][m_currMagicFillrateIdx];
            }
        }

        /// <summary>
        /// Applies at most one checkpoint per frame once elapsed war time reaches it. With WarTime
        /// 120 and 90 seconds left, elapsed time is 30, so a checkpoint at 30 seconds applies.
        /// </summary>
        private void _updateMagicRate()
        {
            if (m_stateTimer <= 0.0f)
            {
                return;
            }

            if (m_fillrateChangesExist && (WarTime - m_stateTimer) >= m_nextFillrate.ElapsedSeconds)
            {
                _mapGods((god) => { god.SetMagicFillrate( m_nextFillrate.FillRate ); });
                Narrator.Instance.Play( NarratorAudioPlayer.Hook.FillrateChangeBite );

                ++m_currMagicFillrateIdx;
                m_fillrateChangesExist = m_currMagicFillrateIdx < m_fillRatesPerRound[RoundNumber].Count;
                if (m_fillrateChangesExist)
                {
                    m_nextFillrate = m_fillRatesPerRound[RoundNumber][m_currMagicFillrateIdx];
                }
            }
        }

        /// <summary>
        /// Calls func for each seated god still present in the room; empty seats and departed gods
        /// are skipped.
        /// </summary>
        private void _mapGods(Action<God> func)
        {
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].HasGod())
                {
                    God god = _findGodWithGUID(m_playingGods[i].GodID);
                    if (god)
                    {
                        func.Invoke(god);
                    }
                }
            }
        }

        /// <summary>
        /// Calls func for every god in the room, seated or not.
        /// </summary>
        private void _mapRoomGods(Action<God> func)
        {
            Room room = ActiveRoomState.Instance.Room;

            if (room != null)
            {
                for (int i = 0; i < room.Gods.Count; ++i)
                {
                    God god = room.Gods[i];
                    func.Invoke(god);
                }
            }
        }

        /// <summary>
        /// Finds the seat state holding the god's id; returns null for a null god or a god that is
        /// not seated.
        /// </summary>
        private MatchState _getMatchState(God god)
        {
            if (god == null)
            {
                return null;
            }

            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                if (m_playingGods[i].GodID == god.GodID)
                {
                    return m_playingGods[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A game mode that makes the user lose at the end hands the win to seat 1. Otherwise the
        /// higher score wins, and an equal score ends the scan as a tie: scores 4 and 2 give seat
        /// 0, while 3 and 3 give null. Seats whose god left the room are ignored.
        /// </summary>
        private God _determineWinner()
        {
            if ( GameModeInstance != null )
            {
                bool userLosesAtEnd = GameModeInstance.UserLosesAtEnd;
                if ( userLosesAtEnd )
                {
                    return _findGodWithGUID( m_playingGods[(LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER + 1) % 2].GodID );
                }
            }

            // By default find the player with the highest score.
            int highScore = -10000;
            God winner      = null;
            bool tie      = false;

            for (int i = 0; i < m_playingGods.Length && !tie; ++i)
            {
                God god = _findGodWithGUID(m_playingGods[i].GodID);

                if (god != null)
                {
                    int score = m_playingGods[i].Score;
                    if (score == highScore)
                    {
                        tie = true;
                    }
                    else if (score > highScore)
                    {
                        highScore = score;
                        winner = god;
                    }
                }
            }

            if (!tie)
            {
                return winner;
            }

            return null;
        }

        /// <summary>
        /// Resolves an id through the current room, so a room must exist.
        /// </summary>
        private God _findGodWithGUID(string guid)
        {
            God god = ActiveRoomState.Instance.Room.FindGodWithID(guid);
            return god;
        }

        /// <summary>
        /// Refreshes the arena name and type and each seat's name and score every frame. An empty
        /// seat shows the localized UNKNOWN_ENTRY_KEY text, and a seat whose god is missing keeps
        /// its previous display.
        /// </summary>
        private void _updateViewController()
        {
            if (ViewController == null)
            {
                return;
            }

            ViewController.SetArenaName(ActiveRoomState.Instance.Room.Name);
            ViewController.SetArenaType(ActiveRoomState.Instance.Room.ArenaType);
            for (int i = 0; i < m_playingGods.Length; ++i)
            {
                MatchState ms = m_playingGods[i];
                if (ms.HasGod())
                {
                    God god = ActiveRoomState.Instance.Room.FindGodWithID(ms.GodID);
                    if (god == null)
                    {
                        continue;
                    }

                    _setViewPlayerName( i, god.Name, god.IsAI());
                    ViewController.SetPlayerScore(i, ms.Score);
                }
                else
                {
                    string waitingForPlayerText = LocalizationManager.GetTranslation(UNKNOWN_ENTRY_KEY);
                    _setViewPlayerName( i, waitingForPlayerText, false);
                }
            }
        }

        private void _setViewPlayerName( int seat, string playerName , bool isAI)
        {
            ViewController.SetPlayerName( seat , playerName );
            HUDController.Instance.SetPlayerName( playerName , seat , isAI);
        }
        
        /// <summary>
        /// The master counts down each pending invite and cancels it 3 seconds after the timer
        /// reaches zero, leaving the god in the queue.
        /// </summary>
        private void _updateInvitationTimers()
        {
            if (PhotonNetwork.isMasterClient)
            {
                for (int i = 0; i < m_playingGods.Length; ++i)
                {
                    MatchState ms = m_playingGods[i];
                    if (ms.InvitationSent)
                    {
                        ms.InvitationTimer -= Time.deltaTime;
                        if (ms.InvitationTimer < -3)
                        {
                            ms.InvitationTimer = 0.0f;
                            God godBeingCancelled = _findGodWithGUID(ms.GodID);
                            _cancelInviteForGod(godBeingCancelled, ms, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the winner, stops fighting and moves to Results; it throws when the winner holds
        /// no seat. The game mode is told whether seat 0 won.
        /// </summary>
        private void _declareWinner(God winner)
        {
            PendingWinnerDeclaration = true;
            FightingEnabled = false;

            MatchState ms = _getMatchState(winner);
            if (ms == null)
            {
                throw new Exception("Logic error somewhere as the game winner wasn't playing. Whaaa?");
            }

            if ( GameModeInstance != null )
            {
                GameModeInstance.OnGameOver(winner.SeatNumber == 0);
            }            
            
            ms.Winner = true;
            m_winningSeatNumber = winner.SeatNumber;

            _switchState(State.Results);
        }
        
        /// <summary>
        /// Shows the seat 0 and seat 1 factions and plays the narrator hook chosen for that pair.
        /// </summary>
        private void _displayFactionChoices()
        {
            Faction          player1Faction = m_playingGods[LOCAL_PLAYER_SINGLE_PLAYER_SEAT_NUMBER].Faction;
            Faction          player2Faction = m_playingGods[AI_SEAT_NUMBER].Faction;
            m_matchInfoText.ShowFactionChoicesMessage(player1Faction, player2Faction);
            
            var hook = NarratorAudioPlayer.GetFactionChoiceHook( player1Faction, player2Faction );
            Narrator.Instance.Play( hook );
        }

        /// <summary>
        /// Returns the local god's invitation timer truncated to whole seconds, or 0 when the local
        /// god is not seated.
        /// </summary>
        public int GetLocalInvitationTimer()
        {
            if (!Player.LocalPlayer.God)
            {
                return 0;
            }
            for (int i = 0; i < m_playingGods.Length; i++)
            {
                MatchState ms = m_playingGods[i];
                if (ms.HasGod() && ms.GodID == Player.LocalPlayer.God.GodID)
                {
                    return (int)ms.InvitationTimer;
                }
            }

            return 0;
        }
        
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless
        /// RALRENOR_ENABLE_LOGGING is defined.
        /// </summary>
        [System.Diagnostics.Conditional("RALRENOR_ENABLE_LOGGING")]
        private static void _log( string log )
        {
        }

        /// <summary>
        /// Builds a text snapshot for logs: both seat states, the queue (hash, god state and
        /// timers), and the current state and timer, each as base64 of its serialized bytes. It
        /// reads through the static Instance, so an instance must exist.
        /// </summary>
        private static string _addLogContext()
        {
            string log = "{";
            
            // game states log context
            log += "ms=(";
            GameNetWriter writer = new GameNetWriter(0);
            Instance.m_playingGods[0].Serialize( writer );
            Instance.m_playingGods[1].Serialize( writer );
            log += Convert.ToBase64String( writer.ToArray() );
            log += ")";
            
            // queue log context
            log += "pq=(";
            GameNetWriter pqWriter = new GameNetWriter(0);
            pqWriter.BackingWriter.WriteInt32( Instance.m_playerQueue.Count );
            for (int i = 0; i < Instance.m_playerQueue.Count; i++)
            {
                God god = Instance.m_playerQueue[i].God;
                pqWriter.BackingWriter.WriteInt32( god.GodIDHash );
                pqWriter.BackingWriter.WriteInt32( (int)god.State );
                
                pqWriter.BackingWriter.Write(Instance.m_playerQueue[i].TimeInQueue);
                pqWriter.BackingWriter.Write(Instance.m_playerQueue[i].TimeSinceLastInvite);
            }
            log += Convert.ToBase64String( pqWriter.ToArray() );
            log += ")";
            
            // game states log context
            log += "gs=(";
            NetWriter generalWriter = new NetWriter(0);
            generalWriter.WriteInt32((int)Instance.m_currState);
            generalWriter.Write(Instance.m_stateTimer);
            log += Convert.ToBase64String( generalWriter.ToArray() );
            log += ")";
            
            log += "}";
            
            return log;
        }

        /// <summary>
        /// Advances every entry's timers by frame time and drops entries whose god has been
        /// destroyed.
        /// </summary>
        private void _updateQueue()
        {
            for (int i = 0; i < m_playerQueue.Count; ++i)
            {
                m_playerQueue[i].Update(Time.deltaTime);
            }

            m_playerQueue.RemoveAll( (entry) => entry.God == null );
        }

        /// <summary>
        /// Advances the arena age by frame time.
        /// </summary>
        private void _updateArenaAge()
        {
            m_arenaAge += Time.deltaTime;
        }

        /// <summary>
        /// Lets the game mode tick and plays any message it returns.
        /// </summary>
        private void _updateGameMode()
        {
            if (GameModeInstance != null)
            {
                MessageInfo message = GameModeInstance.Update();
                if (message != null)
                {
                    _playMessage(message);
                }
            }
        }

        /// <summary>
        /// When the results menu's extra close button was pressed, reruns the menu's registered
        /// callback once.
        /// </summary>
        private void _updateFailsafes()
        {
            if (FAILSAFE_endMatch) // FAILSAFE for a bug that doesnt let the matchover paper scroll to close. It forces it by reseting the restart button in this case.
            {
                FAILSAFE_endMatch = false;
                m_resultsMenu.RunRegisteredCallback();
            }
        }

        private void _playMessage(MessageInfo message)
        {
            Narrator.Instance.Play( message.NarratorHook);
            m_matchInfoText.ShowMessage(message.Message );
        }
        
        /// <summary>
        /// Hash 0 stands for an empty seat and maps to null. Otherwise it returns the first room
        /// god with that hash, or null when none matches.
        /// </summary>
        private static string _hashToGodId( uint hash )
        {
            if ( hash == 0 )
            {
                return null;
            }
            
            List<God> gods = ActiveRoomState.Instance.Room.Gods;
            for ( int i = 0; i < gods.Count; i++ )
            {
                if ( gods[i].GodIDHash == hash )
                {
                    return gods[i].GodID;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Counts durations down and removes expired spells; iterating backward keeps indices valid
        /// after RemoveAt.
        /// </summary>
        private void _updateMinimapSpells()
        {
            float deltaTime = Time.deltaTime;
            for ( int i = m_minimapSpells.Count - 1; i >= 0; i-- )
            {
                m_minimapSpells[i].duration -= deltaTime;
                if ( m_minimapSpells[i].duration <= 0f )
                {
                    m_minimapSpells.RemoveAt( i );
                }
            }
        }
        
        private void _clearMinimapSpells()
        {
            m_minimapSpells.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<MinimapSpell> GetMinimapSpells()
        {
            return m_minimapSpells;
        }

        /// <summary>
        /// Adds a spell marker that _updateMinimapSpells removes after duration seconds, or that is
        /// cleared earlier at round over or match end.
        /// </summary>
        public void RegisterMinimapSpell( CardName type, Vector3 position, float duration, float radius)
        {
            MinimapSpell spell = new MinimapSpell();
            spell.type = type;
            spell.position = position;
            spell.duration = duration;
            spell.radius = radius;
            m_minimapSpells.Add(spell);
        }

        /// <summary>
        /// Values are the wire ids of the RPCs, so they must match on all clients.
        /// </summary>
        enum RPCEvent
        {
            SeatAssigned = 0,
            FactionChosen = 1,
            RequestLeaveGame = 2,
            ReadyForNextRound = 3,
            ReadyButtonPressed = 4,
            InvitationAccepted = 5,
            InvitationRejected = 6,
            RequestLeaveQueue = 7,
            RequestAddToQueue = 8,
            EnteredAssigningMCState = 9,
            ArenaChosen = 10,
        }
        
        /// <summary>
        /// Sent as the low byte of the snapshot, so numeric values must match across clients and
        /// stay below 256.
        /// </summary>
        public enum State
        {
            WaitingForArenaChoices     = 0,
            ChangingArenas             = 1,
            TheTrialsChooseMatch       = 2,
            WaitingForFactionChoices   = 3,
            AssigningMasterClient      = 4,
            DisplayingFactionChoices   = 5,
            PrepareForWar              = 6,
            War                        = 7,
            RoundBegin                 = 8,
            RoundOver                  = 9,
            SuddenDeath                = 10,
            Results                    = 11,
            UnitViewer                 = 12,
            INVALID                    = 13,
        }

        /// <summary>
        /// Sent as a byte in RequestLeaveGame.
        /// </summary>
        public enum LeaveReason
        {
            Forfeit     = 0,
            Restart     = 1,
            LeftRoom    = 2,
        }

        /// <summary>
        /// Read-only copy of a seat's result, used for achievement reporting.
        /// </summary>
        public class PublicMatchState
        {
            public readonly string  GodId;
            public readonly bool    IsWinner;
            public readonly bool    LeftMatch;
            public readonly Faction Faction;
            public readonly int     Score;

            public PublicMatchState(string godId, bool isWinner, bool leftMatch, Faction faction, int score)
            {
                GodId     = godId;
                IsWinner  = isWinner;
                LeftMatch = leftMatch;
                Faction   = faction;
                Score     = score;
            }
        }

        public delegate void RoundOverHandler();

        /// <summary>
        /// Per-seat match data, shared with clients through Serialize and Deserialize. IsAI,
        /// LeftMatch and ArenaChosen are not part of the snapshot, so each client keeps its own
        /// values for them.
        /// </summary>
        private class MatchState
        {
            public string    GodID;
            public Faction   Faction = Faction.Invalid;
            public Faction   ArenaChosen = Faction.Invalid;
            /// <summary>
            /// Seat name shown until a god is assigned.
            /// </summary>
            public string    Name = "none";

            public bool      AcceptedInvitationToPlay;
            public bool      ReadyToPlay;
            public bool      ReadyToChooseFaction;
            public bool      ReadyForNextRound;
            public bool      Winner;
            public bool      LeftMatch;
            public int       Score;
            public int       XPAtMatchStart;
            public int       LevelAtMatchStart;

            public bool IsAI;
            public bool      InvitationSent;
            public float     InvitationTimer;

            /// <summary>
            /// Empties the seat; Faction, ArenaChosen and Name keep their old values.
            /// </summary>
            public void Reset()
            {
                IsAI = false;
                LeftMatch = false;
                GodID = null;
                Score = 0;
                ReadyToPlay = ReadyToChooseFaction = ReadyForNextRound = Winner = false;
                AcceptedInvitationToPlay = false;
                InvitationSent    = false;
                InvitationTimer   = 0.0f;
            }
            
            /// <summary>
            /// Clears per-match flags and score but keeps the occupant and the invitation state.
            /// </summary>
            public void ClearAtStartOfMatch()
            {
                ReadyForNextRound    = false;
                ReadyToChooseFaction     = false;
                ReadyToPlay          = false;
                Score                = 0;
                LeftMatch            = false;
            }

            /// <summary>
            /// Writes a flag byte with either the full id or its hash, then the packed flags, XP
            /// and level at match start, and the name. An empty seat sends hash 0.
            /// </summary>
            public void Serialize(GameNetWriter writer)
            {
                string godId = GodID.IsNullOrEmpty() ? "" : GodID;      // this value is used in hash conflict, so we have to make sure it isn't null because it's used there.
                uint godIdHash = GodID.IsNullOrEmpty() ? 0 : God.StringToHash(GodID);

                if ( GameManager._hashConflictExistsFor( godId , godIdHash) )
                {
                    writer.BackingWriter.Write( (byte)0x01 );
                    writer.WriteGodId( godId );
                }
                else
                {
                    writer.BackingWriter.Write( (byte)0x00 );
                    writer.BackingWriter.WriteInt32( godIdHash );
                }

                writer.BackingWriter.WriteInt32(_packFields());
                writer.BackingWriter.WriteInt32(XPAtMatchStart);
                writer.BackingWriter.WriteInt32(LevelAtMatchStart);
                writer.WriteGodName(Name != null ? Name : "" );
            }
            
            /// <summary>
            /// Reads fields in the order Serialize writes them. An unknown hash gives a null id,
            /// which empties the seat on this client unless it is an AI seat.
            /// </summary>
            public void Deserialize(GameNetReader reader)
            {

                bool   hashConflictExists     = reader.BackingReader.ReadByte() == 0x01;
                string godId                  = null;

                if (hashConflictExists)
                {
                    godId = reader.ReadGodId();
                }
                else
                {
                    godId = _hashToGodId(reader.BackingReader.ReadUInt32());
                }
                
                
                int packed = reader.BackingReader.ReadInt32();
                _unpackFields(packed);

                XPAtMatchStart = reader.BackingReader.ReadInt32();
                LevelAtMatchStart = reader.BackingReader.ReadInt32();
                Name = reader.ReadGodName();
                
                if ( godId == null )
                {
                    GodID = null;
                }
                else if ( godId != GodID )
                {
                    GodID = godId;
                }
            }

            /// <summary>
            /// AI seats count as occupied even without an id.
            /// </summary>
            public bool HasGod()
            {
                return IsAI || !GodID.IsNullOrEmpty();
            }

            /// <summary>
            /// Stops the invitation countdown, since InvitationSent is what the master's timer loop
            /// checks.
            /// </summary>
            public void AcceptInvitation()
            {
                AcceptedInvitationToPlay = true;
                InvitationSent = false;
                InvitationTimer = 0.0f;
            }

            /// <summary>
            /// Bits 0–5 hold the six flags, bits 8–11 the score, bits 12–15 the faction, and bits
            /// 16–21 the invitation timer in whole seconds. Scores above 15 lose their high bits,
            /// so 17 is sent as 1.
            /// </summary>
            private int _packFields()
            {
                int packed = 0;
                if (ReadyToPlay)
                {
                    packed |= 1 << 0;
                }

                if (ReadyForNextRound)
                {
                    packed |= 1 << 1;
                }

                if (Winner)
                {
                    packed |= 1 << 2;
                }

                if (AcceptedInvitationToPlay)
                {
                    packed |= 1 << 3;
                }

                if (InvitationSent)
                {
                    packed |= 1 << 4;
                }

                if (ReadyToChooseFaction)
                {
                    packed |= 1 << 5;
                }

                packed |= ((Score & 0x0F) << 8);
                packed |= (((int)Faction & 0x0F) << 12);
                packed |= (((int)InvitationTimer & 0x3F) << 16);

                return packed;
            }

            /// <summary>
            /// Reverses _packFields. Faction 15 becomes -1, matching how -1 was packed (-1 &amp;
            /// 0x0F = 15). A timer value with bit 0x20 set, which covers negatives and 32 or more,
            /// reads as -1, while 0 to 31 come back as whole seconds.
            /// </summary>
            private void _unpackFields(int packed)
            {
                ReadyToPlay = (packed & (1 << 0)) != 0;
                ReadyForNextRound = (packed & (1 << 1)) != 0;
                Winner = (packed & (1 << 2)) != 0;
                AcceptedInvitationToPlay = (packed & (1 << 3)) != 0;
                InvitationSent = (packed & (1 << 4)) != 0;
                ReadyToChooseFaction = (packed & (1 << 5)) != 0;

                Score = ((packed >> 8) & 0x0F);
                int faction = ((packed >> 12) & 0x0F);
                Faction = (Faction)(faction == 0x0F ? -1 : faction);
                
                int invitationTimer = ((packed >> 16) & 0x3F);
                // check if MSB tested is 1
                if ((invitationTimer & 0x20) != 0)
                {
                    InvitationTimer = -1.0f;
                }
                else
                {
                    InvitationTimer = invitationTimer;
                }
            }

            public PublicMatchState MakePublicMatchState()
            {
                return new PublicMatchState( GodID, Winner, LeftMatch, Faction, Score );
            }
        }

        /// <summary>
        /// A queued god with its total wait and its wait since the last invite; only the second one
        /// orders invitations.
        /// </summary>
        private class QueueEntry
        {
            public God  God                 { get; set; }
            public float TimeInQueue         { get; set; }
            public float TimeSinceLastInvite { get; set; }

            public QueueEntry(God god)
            {
                God = god;
                TimeInQueue = 0.0f;
                TimeSinceLastInvite = 0.0f;
            }

            /// <summary>
            /// Both timers advance together each frame.
            /// </summary>
            public void Update(float delta)
            {
                TimeInQueue += delta;
                TimeSinceLastInvite += delta;
            }
        }

        /// <summary>
        /// Spell type, position, radius and remaining lifetime of a spell shown on the minimap.
        /// </summary>
        public class MinimapSpell
        {
            public CardName type;
            public Vector3 position;
            public float radius;
            public float duration;
        }
    }
}
