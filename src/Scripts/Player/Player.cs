/*
 * Runs the local player in a networked match: the player's cursor, radius indicator, chooser
 * widget, pause scroll and camera, and the switch between player and spectator controller logic.
 * Awake records the player's id and builds both ControllerLogic instances. OnEnterRoom creates the
 * God over the network, subscribes to its events and puts the player into Spectating. After that,
 * God state changes reach _onGodStateChanged and move m_state through _setState. Each frame,
 * Update collects telemetry, picks the controller logic for m_state, refreshes cursor and widget
 * raycasts, and handles pause and point-of-interest buttons. In MainGameplay it turns action
 * presses into card spawns, checked against regions, the navmesh and tower spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALRENOR.Achievement;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Maps;
using RALRENOR.Net;
using RALRENOR.Pathfinding;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Units.Data;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VRTK;
using I2.Loc;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using TMPro;
using SSTP;

namespace RALRENOR
{
    /// <summary>
    /// Passes itself to the chooser widget as its data provider through IChooserWidgetProvider, in
    /// _setupChooserWidget. m_god is inherited. It stays null until OnEnterRoom and becomes null
    /// again after _destroyGod, so many members test it before use, while others such as Faction,
    /// WarBegun and GetUnitCount dereference it directly and are only valid while a god exists.
    /// </summary>
    public class Player : BasePlayer, IChooserWidgetProvider
    {
        /// <summary>
        /// Tracks which hardware cursor texture is showing. _updateCursorUIState compares the old
        /// and new value and only calls _swapCursor when they differ, so Cursor.SetCursor is not
        /// called every frame.
        /// </summary>
        private enum CursorState
        {
            Blank,
            Transparent,
            Opaque
        };

        /// <summary>
        /// UpdateControlMode recomputes this from m_state on every Update that gets past the
        /// GameManager.Disabled check. It is true only in Spectating or InRealm, so a value written
        /// from outside is replaced on the next such frame.
        /// </summary>
        public bool SpectatorControls;

        /// <summary>
        /// Largest allowed height gap, in world units, between a tower's spawn point and the ground
        /// at each of the eight ring points that _checkTowerRaycast samples. A gap equal to or
        /// above this rejects the spot.
        /// </summary>
        public float AllowedTowerHeightDifferential = 0.3f;

        public GameObject RadiusIndicatorPrefab;
        public GameObject ChooserWidgetPrefabVR;
        public GameObject ChooserWidgetPrefab2D;
        public GameObject ReadyButtonPrefab;
        public GameObject CursorPrefab;
        public Util.TargettingIndicator TowerTargettingIndicator;
        public UI.PaperScroll PaperScrollPrefab;

        /// <summary>
        /// A zero hotspot places the click point at the top-left corner of every cursor texture
        /// passed to Cursor.SetCursor.
        /// </summary>
        private Vector2 m_cursorHotspot = Vector2.zero;

        // Input Variables
        private bool m_havePressedButton = false;
        /// <summary>
        /// These hold last frame's right-stick directions for edge detection in
        /// _updateChooserWidgetSelection. Only left and right drive cycling, so holding the stick
        /// cycles once per push, not once per frame.
        /// </summary>
        private bool m_rightThumbstickUp = false;
        private bool m_rightThumbstickDown = false;
        private bool m_rightThumbstickLeft = false;
        private bool m_rightThumbstickRight = false;
        /// <summary>
        /// The collider hit by this frame's pointer raycast in _updateChooserWidgetStatus. It is
        /// reset to null at the start of each unpaused pass. It is passed to CanBePlayed, and
        /// _updateStateMainGameplay tests it for layer 8 so a VR click on the widget does not also
        /// spawn a card.
        /// </summary>
        private GameObject m_hitGameObject = null;

        [HeaderAttribute("Input")]
        public Transform LeftController;
        public SteamVR_TrackedObject LeftControllerActual;
        /// <summary>
        /// In VR this is the fallback raycast mask, used when the first raycast against the table,
        /// layer bit 25 and the open widget misses. The widget layer is added to it while the
        /// widget is open.
        /// </summary>
        public LayerMask InputRaycastLayers;

        public MeshRenderer[] CursorIndicators;

        public ControllerNonVRSettings ControllerNonVRSettings;

        [HeaderAttribute("UI")]
        public Material HighlightMaterial;
        public float HighlightMaxBias;
        public float HighlightMinBias;
        public float HighlightSpeed;

        public string PlayerGUID;

        /// <summary>
        /// Combines bits 1 and 2, so the value is 2 | 4 = 6.
        /// </summary>
        public const int HANDS_FLAG = 1 << 1 | 1 << 2;
        /// <summary>
        /// Change this only through _setState, which hides the spectator HUD and refreshes tooltips
        /// on the relevant transitions.
        /// </summary>
        private Player.PlayerState m_state = PlayerState.InRealm;
        private ChooserWidget m_chooserWidget = null;
        private GameCursor m_currentCursor = null;
        private RadiusIndicator m_radiusIndicator = null;
        /// <summary>
        /// Starts as Blank, so the first Opaque or Transparent result in _updateCursorUIState
        /// counts as a change and swaps the texture.
        /// </summary>
        private CursorState m_cursorState = CursorState.Blank;

        private Trap m_highlightedTrap;
        private Tower m_highlightedTower;
        /// <summary>
        /// Read by _invokeCard. When a repair card is invoked and this is non-null, that tower is
        /// repaired and the card's spawn cost is spent before the card itself is invoked.
        /// </summary>
        private Tower m_towerHighlightedWhenGizmoInvoked;
        /// <summary>
        /// Set when the mouse is relocked and when PrepareForWar begins. Update in non-VR and
        /// _updateStateMainGameplay both wait for the action to be released before clearing it, so
        /// the press already in progress does not act.
        /// </summary>
        private bool m_waitingOnMouseUp;
        /// <summary>
        /// Set when Escape unlocks the mouse in non-VR. While it is set, the next action press only
        /// relocks the cursor and is not used as a game click.
        /// </summary>
        private bool m_disabledControls;
        /// <summary>
        /// m_actionDown and m_havePressedButton together allow one spawn attempt per press. Both
        /// are cleared only after a full release that is not consumed by m_waitingOnMouseUp.
        /// </summary>
        private bool m_actionDown;
        private bool m_isVR;
        /// <summary>
        /// True when the non-VR pointer is over HUD, chat or the world layers tested in
        /// _updateCursorUIState, and forced true on round end, win and loss. While set, spawns are
        /// refused and invalid-location feedback is suppressed.
        /// </summary>
        private bool m_isCursorOverUI;
        private Transform m_mainUITransform;
        private HUDController m_hudController;
        private ReadyButton m_readyButton;
        /// <summary>
        /// Latch for the ready button: set false after a press and true again only once the action
        /// is released, so holding the action presses it once.
        /// </summary>
        private bool m_canPressReadyAgain;
        private bool m_hoveringOverReady;
        /// <summary>
        /// Previous-frame action state, used so a held action selects a widget card or presses a VR
        /// widget button only on the first frame.
        /// </summary>
        private bool m_chooserActionLastFrame;
        /// <summary>
        /// Previous-frame state of the 3D widget's open control. The widget opens only on the press
        /// edge, so holding the control does not reopen it after a pause closes it.
        /// </summary>
        private bool m_chooserButtonPressedLastFrame;

        /// <summary>
        /// Maximum ray length for cursor, widget and tower-ring raycasts.
        /// </summary>
        private const float MAX_GROUND_SEEK = 100f;
        /// <summary>
        /// Search radius for NavMesh.SamplePosition. A cursor farther than this from walkable
        /// navmesh is treated as off the mesh.
        /// </summary>
        private const float MAX_NAVMESH_RADIUS = 0.2f;

        /// <summary>
        /// Set by _startingSeatAssigned and cleared on entering a room and on _onSeatVacated.
        /// </summary>
        private bool m_isSeatAssigned;
        private VRTK_SDKSetup m_vrtk_sdkSetup;
        private GameObject m_leftHand;
        private GameObject m_leftHandModel;
        private GameObject m_rightHand;
        private GameObject m_rightHandModel;
        /// <summary>
        /// Becomes true once _setupHands finds both controllers. On Oculus,
        /// _updateLastOculusControl updates it each frame from the active controller. It goes out
        /// in the God's instantiation data and on every _serialize call.
        /// </summary>
        private bool m_isUsingHands;

        /// <summary>
        /// Points at either m_playerControllerLogic or m_spectatorControllerLogic, and only
        /// UpdateControlMode switches it after Awake. m_oldSpectatorControls starts false while
        /// Awake selects the spectator logic, so the first InRealm Update sees true != false,
        /// reselects the spectator logic and runs its SetDefaults and SetUpControllers once.
        /// </summary>
        private ControllerLogic m_controllerLogic;
        private ControllerLogic m_playerControllerLogic;
        private ControllerLogic m_spectatorControllerLogic;
        private bool m_oldSpectatorControls;

        /// <summary>
        /// Taken from the cursor in _setupCursor. _updateMagicText writes to it only when the
        /// whole-number magic value changes.
        /// </summary>
        private TMP_Text m_magicText;
        /// <summary>
        /// Index into MaskList.MaskList. _loadMask falls back to entry 0 when the index is at or
        /// beyond the list's count.
        /// </summary>
        private int m_personalMaskIndex;
        private UI.PaperScroll m_pauseScroll;
        /// <summary>
        /// Towers whose in-range radius is shown because they block the tower currently being
        /// placed. _checkTowerValidity refills this list, and Update hides and clears it whenever
        /// the god is not in PrepareForWar.
        /// </summary>
        private List<Tower> m_problemTowers;
        /// <summary>
        /// Entities given a valid-target indicator by the last _updateCursorTargetIndicator pass.
        /// Towers that drop out of the new list have their indicator hidden.
        /// </summary>
        private List<Entity> m_previousTargetTowers;
        /// <summary>
        /// These two flags record which pages the pause scroll holds. _resumeGameIfNeeded picks its
        /// branch from the combination, and _onPauseOrQuitGameIfAble uses them to add the main page
        /// under the alarm.
        /// </summary>
        private bool m_vrAlarmPageAdded;
        /// <summary>
        /// Set when an invitation is accepted and cleared on any real god state change. While set,
        /// _checkCreatePausePaperScroll does not put the alarm page back.
        /// </summary>
        private bool m_waitingOnAlarmAction;
        private bool m_mainPausePageAdded;
        /// <summary>
        /// Edge latch for the pause control. It is refreshed only while the scroll is not
        /// animating, so a press held through an open or close animation does not toggle again
        /// until released.
        /// </summary>
        private bool m_pauseButtonJustPressed;
        /// <summary>
        /// Asks for the pause menu to be reopened once the scroll finishes closing.
        /// _scrollClosedAndFinishedAnimating consumes it, and entering the spectate state clears
        /// it.
        /// </summary>
        private bool m_flagToBringUpPauseMenu;
        /// <summary>
        /// Set from any of the three POI buttons, so each press moves the camera once.
        /// </summary>
        private bool m_POIButtonJustPressed;
        /// <summary>
        /// True while the tower targeting arc is hidden. It starts true in Awake, and
        /// _disableTargettingIndicator and _updateCursorTargetIndicator call Hide and Show only on
        /// a change.
        /// </summary>
        private bool m_hasDisabledArc;
        /// <summary>
        /// True while a tab zoom is in progress. It blocks a second tab and MoveCameraToTower until
        /// _onTabPOIComplete clears it.
        /// </summary>
        private bool m_isTabbing;
        /// <summary>
        /// The camera lock saved before a tab zoom. _onTabPOIComplete restores it when the tab
        /// lands on no destination.
        /// </summary>
        private CameraLock m_oldCameraLock;
        private QuitGameController m_quitGameController;
        private bool m_focusedOnPOI;
        /// <summary>
        /// When the destination reached has GoToNextPOIOnDone set, _onPOIComplete starts another
        /// move in the same direction, forward or back according to m_fromPrevPOI.
        /// </summary>
        private bool m_moveToNextPOIOnDone;
        private bool m_fromPrevPOI;
        /// <summary>
        /// Filled lazily by GetPointsOfInterest.
        /// </summary>
        private PointsOfInterest m_pointsOfInterest;
        /// <summary>
        /// Run and cleared by _onPOIComplete when a move ends without chaining on.
        /// </summary>
        private Action m_poiCompleteCallback;
        private AudioSettingsHandlers m_audioSettingsHandler;
        private AudioSettingsController m_audioSettingsController;
        private VoiceSettingsController m_voiceSettingsController;
        private ComfortSettingsHandlers m_comfortSettingsHandler;
        private PhotonVoiceRecorder m_voiceRecorder;

        /// <summary>
        /// Ticked once per Update, after telemetry and before the control mode is chosen.
        /// </summary>
        private DelayedActionHandler m_delayedActions = new DelayedActionHandler();
        /// <summary>
        /// Starts at -1 so that the first _updateMagicText call writes text even when the magic
        /// value is 0.
        /// </summary>
        private int m_lastMagic = -1;

        /// <summary>
        /// Static buffers reused every frame by _updateCursorUIState so UI raycasts do not
        /// allocate. All Player instances share them.
        /// </summary>
        private static PointerEventData s_pointerEventData = new PointerEventData(null);
        private static List<RaycastResult> s_results = new List<RaycastResult>(10);

        public enum PlayerState
        {
            InRealm,
            Spectating,
            MainGameplay,
            WaitingToBeReady
        }

        /// <summary>
        /// These are bit masks for Physics.Raycast, not layer numbers. Bit 8 matches the layer == 8
        /// tests, and bit 12 is the table mesh used for ground and tower-ring raycasts.
        /// </summary>
        static int s_chooserWidgetLayer { get { return (1 << 8); } }
        static int s_tableMeshLayer { get { return (1 << 12); } }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy. If two players exist, the later Awake wins.
        /// </summary>
        public static Player LocalPlayer { get; private set; }

        public God God
        {
            get { return m_god; }
        }

        public Player.PlayerState State { get { return m_state; } }

        public OVRInput.Controller LastOculusControlMethod { get; private set; }

        public CameraLock CameraLock { get; private set; }

        public bool IsTabbing { get { return m_isTabbing; } }

        /// <summary>
        /// A player with no god counts as spectating. A Spectating player whose god is in another
        /// state logs an error but still reports true.
        /// </summary>
        public bool IsSpectating
        {
            get
            {
                if (m_god == null)
                {
                    return true;
                }

                if (m_state != PlayerState.Spectating)
                {
                    return false;
                }

                if (m_god.State != God.GodState.Spectating)
                {
                    RALRENORLog.Error("Logic error - player thinks he's spectating but the god he's representing doesn't");
                }

                return true;
            }
        }

        /// <summary>
        /// The id chosen here is the first instantiation argument in OnEnterRoom. Both controller
        /// logics must exist before SetPlayerDefaults runs, because m_controllerLogic points at one
        /// of them.
        /// </summary>
        public virtual void Awake()
        {
            Init();

            // A custom id from UserInfo takes precedence. Otherwise PlayfabAuthenticator's id is
            // used.
            if (UserInfo.Current.PlayerGUID.IsNullOrEmpty() == false)
            {
                this.PlayerGUID = UserInfo.Current.PlayerGUID;
                Debug.Log("#PLAYFAB# " + MethodBase.GetCurrentMethod().Name + " PlayFabID (" + PlayfabAuthenticator.PlayFabID + ") OVERWRITTEN with custom guid for PlayerGUID/GodID = " + this.PlayerGUID);
            }
            else
            {
                this.PlayerGUID = PlayfabAuthenticator.PlayFabID;
            }

            m_problemTowers = new List<Tower>();
            LocalPlayer = this;

            m_magicText = null;

            m_hasDisabledArc = true;

            m_playerControllerLogic = new PlayerControllerLogic();
            m_spectatorControllerLogic = new SpectatorControllerLogic();
            m_playerControllerLogic.Init(this);
            m_spectatorControllerLogic.Init(this);

            m_previousTargetTowers = new List<Entity>();

            m_controllerLogic = m_spectatorControllerLogic;

            m_personalMaskIndex = PlayerProfile.CurrentPlayer.MaskIndex;
            _loadMask();
            m_controllerLogic.SetPlayerDefaults();

            // Statues are created at most once per StatueUnlocker, guarded by its StatuesCreated
            // flag.
            var statueUnlocker = FindObjectOfType<StatueUnlocker>();
            if (statueUnlocker)
            {
                if (!statueUnlocker.StatuesCreated)
                {
                    statueUnlocker.CreateStatues();
                }
            }

            // The unit viewer gets no arrow navigation. Elsewhere the main UI arrows call the same
            // POI moves as the controller buttons, with no callback and with camera locking on.
            if (!UnitViewerState.InUnitViewer)
            {
                SingletonBehaviour<MainUI>.Instance.LeftArrow.onClick.AddListener(() => MoveToPrevPOI());
                SingletonBehaviour<MainUI>.Instance.RightArrow.onClick.AddListener(() => MoveToNextPOI());
            }

            BootstrapMainUI.Instance.CameraRig.SetupTooltips();
        }

        /// <summary>
        /// m_isVR is first read here, so Awake runs with it still false. _setupHands relies on the
        /// controller logics created in Awake.
        /// </summary>
        public virtual void Start()
        {
            this.name = "Player";

            // Entering InRealm refreshes tooltips for the realm layout.
            _setState(PlayerState.InRealm);
            m_isVR = BootstrapMainUI.Instance.isVRMode;
            _setupHands();
            _setupControllers();

            _checkCreatePausePaperScroll();

            if (UnitViewerState.InUnitViewer)
            {
                // In the unit viewer the mask built in Awake is rebuilt here, replacing the
                // previous instance.
                _loadMask();
            }

            _doTelemetry();
        }

        /// <summary>
        /// Sends session_start right away and opens a session_end event with every timer and
        /// counter set to zero. _updateTelemetryData adds each frame's time into SessionEndData.
        /// </summary>
        private void _doTelemetry()
        {
            SingletonBehaviour<Telemetry>.Instance.SendEventImmediate("session_start", new Dictionary<string, object>()
            {
                {"platform", BootstrapMainUI.Instance.CameraRig.VRControls.m_controllerPlatform.ToString()},
                {"localtime", DateTime.Now.ToString("hh:mm:ss tt")},
                {"timezone", TimeZone.CurrentTimeZone.StandardName}
            });

            // Outside VR the preferred control is reported as mouse and keyboard; in VR the
            // current logic's pointer mode names it.
            string browsControlString = (m_isVR) ? m_controllerLogic.PointerMode.ToString() : "Mouse And Keyboard";
            SingletonBehaviour<Telemetry>.Instance.BeginEvent("session_end", new Dictionary<string, object>()
            {
                {"session_end_time", DateTime.Now.ToString("hh:mm:ss tt")},
                {"timezone", TimeZone.CurrentTimeZone.StandardName},
                {"session_time", TimeSpan.Zero},
                {"realm_time", TimeSpan.Zero},
                {"mp_arena_time", TimeSpan.Zero},
                {"mp_play_time", TimeSpan.Zero},
                {"mp_ai_time", TimeSpan.Zero},
                {"mp_wait_time", TimeSpan.Zero},
                {"mp_spectate_time", TimeSpan.Zero},
                {"prefferred_controls", browsControlString},
                {"sp_practice_mode_time", TimeSpan.Zero},
                {"sp_war_mode_time", TimeSpan.Zero},
                {"sp_ftf_mode_time", TimeSpan.Zero},
                {"sp_od_mode_time", TimeSpan.Zero},
                {"sp_ktk_mode_time", TimeSpan.Zero},
                {"sp_practice_mode_plays", 0},
                {"sp_war_mode_plays", 0},
                {"sp_ftf_mode_plays", 0},
                {"sp_od_mode_plays", 0},
                {"sp_ktk_mode_plays", 0}
            });
        }

        /// <summary>
        /// Creates the God for this client with PhotonNetwork.Instantiate. The object array is the
        /// instantiation data, read by position, so its order and count must stay as they are.
        /// After this call m_god is set and the god's events feed this player.
        /// </summary>
        public void OnEnterRoom()
        {
            GameObject godGameObject = PhotonNetwork.Instantiate(GodPrefab.name,
                                                                 Vector3.zero,
                                                                 Quaternion.identity,
                                                                 0,
                                                                 new object[]
                                                                 {
                                                                    PlayerGUID,
                                                                    m_personalMaskIndex,
                                                                    PlayerProfile.CurrentPlayer.DivinityPoints,
                                                                    PlayerProfile.CurrentPlayer.Level,
                                                                    PlayerProfile.CurrentPlayer.Name,
                                                                    (int)FindObjectOfType<ControllerSetup>().controllerPlatform,
                                                                    m_isUsingHands
                                                                 });

            // Parents the God under the player at local zero, so it moves with the player's
            // transform, which Update keeps on the camera controller.
            godGameObject.transform.SetParent(this.transform);
            godGameObject.transform.localPosition = Vector3.zero;
            godGameObject.transform.localRotation = Quaternion.identity;

            this.m_god = godGameObject.GetComponent<God>();

            // The player's own recorder stays off while a god exists. GetVoiceRecorder returns the
            // god's recorder instead, and _destroyGod turns this one back on.
            if (m_voiceRecorder)
            {
                m_voiceRecorder.enabled = false;
            }

            if (UnitViewerState.InUnitViewer) { this.m_god.Faction = Faction.Human; }

            this.m_god.SetLocalPlayer();
            // Mana awards from the network go to this god. _destroyGod removes the handler before
            // the god is destroyed.
            NetworkManager.Instance.RegisterAwardManaHandler(this.m_god.AwardMP);

            // Spectating also runs _playerEnteringSpectateState, which hides the cursor and radius
            // indicator. Both are still null at this point, and the null checks there allow that.
            _setState(PlayerState.Spectating);
            BootstrapMainUI.Instance.CameraRig.FadeIn(0.5f);

            // Every god event is routed here. _onGodStateChanged is the main driver of m_state
            // from now on.
            this.m_god.OnGameEntered += _onGameEntered;
            this.m_god.OnStateChanged += _onGodStateChanged;
            this.m_god.OnSeatVacated += _onSeatVacated;
            this.m_god.OnGameWon += _onGameWon;
            this.m_god.OnGameLost += _onGameLost;
            this.m_god.OnMatchEnded += _onMatchEnded;
            this.m_god.OnMatchBegun += _onMatchBegun;
            this.m_god.OnReadyForNextRound += _onReadyForNextRound;

            // Outside VR, invitations are answered through the HUD queue buttons. In VR they come
            // from the alarm page pushed into the pause scroll.
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                HUDController.Instance.QueueController.OnAcceptInvitationClicked += _onAcceptInvitationClicked;
                HUDController.Instance.QueueController.OnRejectInvitationClicked += _onRejectInvitationClicked;
            }

            base.RegisterCallbacks();

            // Hook id 0 sends the camera and hand poses written by _serialize.
            this.m_god.RegisterSerializerHook(0, _serialize);

            m_hudController = HUDController.Instance;
            m_hudController.Show();

            // m_state was set to Spectating just above, so the tower count is shown unless the god
            // is missing.
            if (LocalPlayer.IsSpectating)
            {
                m_hudController.SetNumberOfTowers(GameManager.Instance.GetTotalTowersPerSide());
            }


            // These need m_god, because _setupCursor reads the god's colour, so they come after
            // the god is created.
            _setupRadiusIndicator();
            _setupCursor();

            PositionSpectator();

            // The unit viewer skips spectating and the invitation flow and goes straight to
            // gameplay.
            if (UnitViewerState.InUnitViewer)
            {
                _setState(PlayerState.MainGameplay);
            }

            m_isSeatAssigned = false;
        }

        /// <summary>
        /// The cursor survives scene loads through DontDestroyOnLoad. OnDestroy and _onLeaveRoom
        /// destroy it explicitly. Its magic text starts hidden until PrepareForWar or War shows it.
        /// </summary>
        private void _setupCursor()
        {
            var cursorObject = Instantiate(CursorPrefab);
            DontDestroyOnLoad(cursorObject);
            cursorObject.transform.localPosition = Vector3.zero;
            cursorObject.transform.localScale = Vector3.one;
            cursorObject.transform.localRotation = Quaternion.identity;

            m_currentCursor = cursorObject.GetComponent<GameCursor>();
            m_currentCursor.Hide();
            m_magicText = m_currentCursor.MagicText;
            m_currentCursor.HideMagicText();
            m_currentCursor.SetGodColor(m_god.GetColor());
        }

        /// <summary>
        /// Destroys every object this player created with DontDestroyOnLoad or Instantiate, because
        /// they would otherwise outlive it, then releases LocalPlayer.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (m_radiusIndicator)
            {
                GameObject.Destroy(m_radiusIndicator.gameObject);
                m_radiusIndicator = null;
            }

            if (m_currentCursor)
            {
                GameObject.Destroy(m_currentCursor.gameObject);
                m_currentCursor = null;
            }

            _destroyChooserWidget();

            if (m_leftHandModel)
            {
                GameObject.Destroy(m_leftHandModel);
                m_leftHandModel = null;
            }

            if (m_rightHandModel)
            {
                GameObject.Destroy(m_rightHandModel);
                m_rightHandModel = null;
            }

            // Grip handlers are removed from whichever logic is current at this moment.
            _unSetupControllers();
            LocalPlayer = null;
        }

        public float GetFloorHeight() { return m_controllerLogic.GetFloorPosition(); }

        /// <summary>
        /// Example: when a god moves from Spectating to MainGameplay, SpectatorControls becomes
        /// false, differs from the stored true, and the player logic is chosen and set up. Frames
        /// with no state change do nothing.
        /// </summary>
        public void UpdateControlMode()
        {
            SpectatorControls = m_state == PlayerState.Spectating || m_state == PlayerState.InRealm;
            if (SpectatorControls != m_oldSpectatorControls)
            {
                m_oldSpectatorControls = SpectatorControls;
                if (SpectatorControls)
                {
                    m_controllerLogic = m_spectatorControllerLogic;
                }
                else
                {
                    m_controllerLogic = m_playerControllerLogic;
                }

                // Tooltips are refreshed after the switch so they use the new logic's pointer
                // mode.
                RefreshTooltips();

                m_controllerLogic.SetDefaults();
                m_controllerLogic.SetUpControllers();
            }
        }

        /// <summary>
        /// MainGameplay and WaitingToBeReady both fall to the Player tooltip layout.
        /// </summary>
        public void RefreshTooltips()
        {
            if (m_state == PlayerState.InRealm)
            {
                BootstrapMainUI.Instance.CameraRig.SwitchTooltips(VRRig.TooltipLayouts.Realm, m_controllerLogic.PointerMode);
            }
            else if (m_state == PlayerState.Spectating)
            {
                BootstrapMainUI.Instance.CameraRig.SwitchTooltips(VRRig.TooltipLayouts.Spectator, m_controllerLogic.PointerMode);
            }
            else
            {
                BootstrapMainUI.Instance.CameraRig.SwitchTooltips(VRRig.TooltipLayouts.Player, m_controllerLogic.PointerMode);
            }
        }

        /// <summary>
        /// Has no effect before the widget exists or after it is destroyed.
        /// </summary>
        public void SetChooserWidgetEnabled(bool enabled)
        {
            if (m_chooserWidget)
            {
                m_chooserWidget.ToggleRaycastEnabled(enabled);
            }
        }

        /// <summary>
        /// Sets both logics, so the setting holds whichever one UpdateControlMode picks later.
        /// </summary>
        public void EnabledControllerLogic()
        {
            m_playerControllerLogic.Enabled = true;
            m_spectatorControllerLogic.Enabled = true;
        }

        public void DisableControllerLogic()
        {
            m_playerControllerLogic.Enabled = false;
            m_spectatorControllerLogic.Enabled = false;
        }

        public void SetPOIsEnabled(bool enabled)
        {
            m_playerControllerLogic.POIsEnabled = enabled;
            m_spectatorControllerLogic.POIsEnabled = enabled;
        }

        /// <summary>
        /// Adds this frame's time to the session totals. Example: online, under the player logic,
        /// with an AI present and the god queued, a frame adds deltaTime to SessionTime,
        /// MPArenaTime, MPAITime and MPWaitTime. With no ActiveRoomState the frame counts only as
        /// session and realm time.
        /// </summary>
        private void _updateTelemetryData()
        {
            float deltaTime = Time.deltaTime;
            SessionEndData.SessionTime += deltaTime;

            if (ActiveRoomState.Instance == null)
            {
                SessionEndData.RealmTime += deltaTime;
                return;
            }

            //determine what type of player state we are in
            //spectating
            //playing
            //ao
            //practice
            //war
            //ftf
            //od
            //ktk

            if (!PhotonNetwork.offlineMode)
            {
                SessionEndData.MPArenaTime += deltaTime;

                // Time under the player logic counts as AI or play time according to whether an AI
                // player is present. Any other logic counts as spectate time.
                if (this.m_controllerLogic is PlayerControllerLogic)
                {
                    if (GameManager.Instance != null && GameManager.Instance.AIPlayerPresent)
                    {
                        SessionEndData.MPAITime += deltaTime;
                    }
                    else
                    {
                        SessionEndData.MPPlayTime += deltaTime;
                    }
                }
                else
                {
                    SessionEndData.MPSpectateTime += deltaTime;
                }

                // GetPositionInQueue returns -1 when the god is not queued, so this adds wait time
                // only while the god is queued.
                if (GameManager.Instance != null && this.God != null && GameManager.Instance.GetPositionInQueue(this.God) != -1)
                {
                    SessionEndData.MPWaitTime += deltaTime;
                }
            }
            else
            {
                if (GameManager.Instance != null && GameManager.Instance.MatchSettings != null)
                {
                    // Offline practice time counts only while the player logic is active. Trials
                    // time is counted per game mode, and other match settings are not counted.
                    if (GameManager.Instance.MatchSettings is PracticeMatchSettings)
                    {
                        if ((this.m_controllerLogic is PlayerControllerLogic))
                        {
                            SessionEndData.SPPracticeModeTime += deltaTime;
                        }
                    }
                    else if (GameManager.Instance.MatchSettings is TheTrialsMatchSettings)
                    {
                        if (GameManager.Instance.MatchSettings.ModeData.GameMode == GameMode.War)
                        {
                            SessionEndData.SPWarTime += deltaTime;
                        }
                        if (GameManager.Instance.MatchSettings.ModeData.GameMode == GameMode.FirstToFall)
                        {
                            SessionEndData.SPFTFTime += deltaTime;
                        }
                        if (GameManager.Instance.MatchSettings.ModeData.GameMode == GameMode.OrderlyDestruction)
                        {
                            SessionEndData.SPODTime += deltaTime;
                        }
                        if (GameManager.Instance.MatchSettings.ModeData.GameMode == GameMode.KillTheKing)
                        {
                            SessionEndData.SPKTKTime += deltaTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order within a frame matters. Control mode is chosen before anything uses
        /// m_controllerLogic, cursor UI state is computed before widget status reads
        /// m_isCursorOverUI, and the pause and POI latches are updated at the end so the next frame
        /// sees this frame's presses.
        /// </summary>
        public virtual void Update()
        {
            // A disabled GameManager freezes everything here, including telemetry and delayed
            // actions.
            if (GameManager.Instance && GameManager.Instance.Disabled)
            {
                return;
            }

            _updateTelemetryData();
            _updateLocalGodData();
            m_delayedActions.UpdateDelayedActions();

            UpdateControlMode();

            _updateMagicText();
            _updateLastOculusControl();

            if (m_god && m_god.State == God.GodState.PrepareForWar)
            {
                _updatePreparingForWar();
            }
            else
            {
                // Outside PrepareForWar, any tower radii left by placement checks are hidden and
                // the list emptied.
                if (m_problemTowers.Count > 0)
                {
                    for (int i = 0; i < m_problemTowers.Count; i++)
                    {
                        m_problemTowers[i].HideInRangeRadius();
                    }

                    m_problemTowers.Clear();
                }
            }

            _updateCursorUIState();

            if (m_god && !m_god.IsSpectator())
            {
                _updateChooserWidgetStatus();
            }

            // Mouse lock handling for non-VR. Escape unlocks the cursor. The next action press
            // only relocks it and ends the frame, and later frames also end early until that press
            // is released, so the relocking click never reaches gameplay.
            if (m_controllerLogic.CameraController.DisableVR)
            {
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    m_disabledControls = true;
                    m_controllerLogic.MouseLook.SetCursorLock(false);
                }

                if (m_disabledControls && m_controllerLogic.MouseLook.CursorLocked == false && _isActionPressed())
                {
                    m_controllerLogic.MouseLook.SetCursorLock(true);
                    m_waitingOnMouseUp = true;
                    m_disabledControls = false;
                    return;
                }
                else if (m_waitingOnMouseUp)
                {
                    if (_isActionPressed() == false)
                    {
                        m_waitingOnMouseUp = false;
                    }
                    return;
                }
            }
            else
            {
                // In VR the mouse is kept locked every frame.
                if (m_controllerLogic.MouseLook.CursorLocked == false)
                {
                    m_controllerLogic.MouseLook.SetCursorLock(true);
                }
            }

            // Only MainGameplay has per-frame state work; the other states are handled by events.
            switch (m_state)
            {
                case PlayerState.MainGameplay: { _updateStateMainGameplay(); } break;
                case PlayerState.WaitingToBeReady: { _updateStateWaitingToBeReady(); } break;
            }

            if (m_controllerLogic.CameraController != null)
            {
                // Camera movement runs in VR, or in non-VR when the pause scroll exists and is
                // fully closed, or when AllowPauseMovement is set. Otherwise the fly camera is
                // switched off so the view stays still behind the pause menu.
                if (m_controllerLogic.CameraController == null || !m_controllerLogic.CameraController.DisableVR || (m_pauseScroll != null && m_pauseScroll.IsClosed() && !m_pauseScroll.IsOpening()) || ControllerNonVRSettings.AllowPauseMovement)
                {
                    m_controllerLogic.Update();
                }
                else
                {
                    var flyCamera = BootstrapMainUI.Instance.CameraRig.GetComponent<FlyCamController>();

                    if (flyCamera)
                    {
                        flyCamera.enabled = false;
                    }
                }

                // The player object follows the camera controller, so the God parented under it
                // moves with the view.
                transform.position = m_controllerLogic.CameraController.transform.position;
                transform.rotation = m_controllerLogic.CameraController.transform.rotation;
            }

            if (m_controllerLogic.IsResetViewPressed())
            {
                m_controllerLogic.SetPlayerDefaults();
            }

            // A new pause press is ignored while scrolls are busy or the pause scroll is
            // animating. When accepted it resumes a paused game first, otherwise leaves scaled
            // view, and only otherwise opens the pause menu or the quit screen.
            if (m_controllerLogic.IsPausePressed() && !m_pauseButtonJustPressed && !SingletonBehaviour<ScrollManager>.Instance.AreScrollsBusy())
            {
                if (m_pauseScroll == null || !m_pauseScroll.Animating)
                {
                    if (!QuitGameController.Quitting)
                    {
                        if (GameManager.Instance != null && GameManager.Instance.Paused)
                        {
                            _resumeGameIfNeeded();
                        }
                        else if (ScaledViewManager.Instance != null && ScaledViewManager.Instance.Enabled)
                        {
                            ScaledViewManager.Instance.ExitScaledView();
                        }
                        else
                        {
                            _onPauseOrQuitGameIfAble();
                        }

                        m_pauseButtonJustPressed = true;
                    }
                }
            }

            // When billboarding is on, the open pause scroll is placed in front of the camera
            // again each frame.
            if (PlatformSettings.PauseScrollBillboard && m_pauseScroll != null && m_pauseScroll.IsOpened())
            {
                _setPauseBillboard();
            }

            if (m_pauseScroll != null && !m_pauseScroll.Animating)
            {
                m_pauseButtonJustPressed = m_controllerLogic.IsPausePressed();
            }

            _checkGameCursorState();



            // POI Button Handling
            bool isNextPOIPressed = m_controllerLogic.IsNextPOIPressed();
            // Reads all three POI buttons once, so the latch below and the branch above use the
            // same values.
            bool isPreviousPOIPressed = m_controllerLogic.IsPreviousPOIPressed();
            bool isTabPOIPressed = m_controllerLogic.IsTabPOIPressed();

            // In scaled view a POI press is left to the scaled-view exit below and moves no
            // camera. Next and previous also need no god, or a god that is not deciding whether to
            // play while the player is not spectating. Tab has no god condition.
            if (!ScaledViewManager.Instance.Enabled || !(isNextPOIPressed || isPreviousPOIPressed || isTabPOIPressed))
            {
                if (isNextPOIPressed && !m_POIButtonJustPressed
                    && (m_god == null || (m_god.State != God.GodState.DecidingWhetherToPlay && !IsSpectating)))
                {
                    MoveToNextPOI();
                }
                else if (isPreviousPOIPressed && !m_POIButtonJustPressed
                    && (m_god == null || (m_god.State != God.GodState.DecidingWhetherToPlay && !IsSpectating)))
                {
                    MoveToPrevPOI();
                }
                else if (isTabPOIPressed && !m_POIButtonJustPressed)
                {
                    MoveToTabTargetPOI();
                }
            }
            // All three buttons share one latch, so holding any of them blocks new POI moves from
            // the others.
            m_POIButtonJustPressed = isNextPOIPressed | isPreviousPOIPressed | isTabPOIPressed;

            // Any non-movement spectator press leaves scaled view.
            if (ScaledViewManager.Instance.Enabled && m_controllerLogic.IsSpectatorAnyNonMovementPressed())
            {
                ScaledViewManager.Instance.ExitScaledView();
            }

            if (BootstrapMainUI.Instance.NoInput && m_currentCursor != null)
            {
                m_currentCursor.Hide();
            }

            m_controllerLogic.UpdatePushToTalk();
        }

        /// <summary>
        /// Moves to the next point of interest, using the lerp settings of the position being left.
        /// A god that is not a spectator gets no move. When Next returns no destination, the camera
        /// releases its zoom and takes the tab completion path, which restores the saved camera
        /// lock.
        /// </summary>
        public void MoveToNextPOI(Action callback = null, bool lockCamera = true)
        {
            if (m_god != null && !m_god.IsSpectator())
            {
                return;
            }

            PointsOfInterest POI = GetPointsOfInterest();

            if (POI != null)
            {
                ControllerNonVROptionalPOILerpSettings lerpSettings = null;
                if (POI.CurrentPosition != null)
                {
                    lerpSettings = POI.CurrentPosition.OptionalLerpSettings;
                }

                m_poiCompleteCallback = callback;

                CameraPosition dest = POI.Next();

                if (dest != null)
                {
                    m_isTabbing = false;
                    m_moveToNextPOIOnDone = dest.GoToNextPOIOnDone;
                    m_fromPrevPOI = false;

                    _zoomToPOI(dest, lockCamera, lerpSettings, () =>
                    {
                        _onPOIComplete(dest);
                    });
                }
                else
                {
                    m_controllerLogic.ReleaseZoomToPosition(() => { _onTabPOIComplete(); });
                }
            }
        }

        /// <summary>
        /// Mirrors MoveToNextPOI, except m_fromPrevPOI is set so a GoToNextPOIOnDone chain keeps
        /// moving backwards.
        /// </summary>
        public void MoveToPrevPOI(Action callback = null, bool lockCamera = true)
        {
            if (m_god != null && !m_god.IsSpectator())
            {
                return;
            }

            PointsOfInterest POI = GetPointsOfInterest();

            if (POI != null)
            {
                ControllerNonVROptionalPOILerpSettings lerpSettings = null;
                if (POI.CurrentPosition != null)
                {
                    lerpSettings = POI.CurrentPosition.OptionalLerpSettings;
                }

                m_poiCompleteCallback = callback;

                CameraPosition dest = POI.Prev();

                if (dest != null)
                {
                    m_isTabbing = false;
                    m_moveToNextPOIOnDone = dest.GoToNextPOIOnDone;
                    m_fromPrevPOI = true;

                    _zoomToPOI(dest, lockCamera, lerpSettings, () =>
                    {
                        _onPOIComplete(dest);
                    });
                }
                else
                {
                    m_controllerLogic.ReleaseZoomToPosition(() => { _onTabPOIComplete(); });
                }
            }
        }

        /// <summary>
        /// Either continues a chain in the same direction, or finishes by running the stored
        /// callback once and then enabling MaskSelecta. MaskSelecta is enabled in VR or when the
        /// destination is tagged "MaskSelecta", and disabled otherwise.
        /// </summary>
        private void _onPOIComplete(CameraPosition dest = null)
        {
            if (m_moveToNextPOIOnDone)
            {
                if (m_fromPrevPOI)
                {
                    MoveToPrevPOI();
                }
                else
                {
                    MoveToNextPOI();
                }
            }
            else
            {
                if (m_poiCompleteCallback != null)
                {
                    m_poiCompleteCallback();
                    m_poiCompleteCallback = null;
                }
                if (BootstrapMainUI.Instance.isVRMode || (dest != null && dest.tag == "MaskSelecta"))
                {
                    MaskSelecta.Enabled = true;
                }
                else
                {
                    MaskSelecta.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Ignored while a tab is already in progress or while the pause scroll is open or opening.
        /// Tower cycling stays off from here until _onTabPOIComplete, and the current camera lock
        /// is saved so a tab that finds no destination can restore it.
        /// </summary>
        public void MoveToTabTargetPOI(Action callback = null)
        {
            if (m_isTabbing || (m_pauseScroll != null && (!m_pauseScroll.IsClosed() || m_pauseScroll.IsOpening() == true)))
            {
                return;
            }

            m_controllerLogic.TowerCyclingEnabled = false;
            m_isTabbing = true;

            bool returningViewText = false;
            PointsOfInterest POI = GetPointsOfInterest();

            if (POI != null)
            {
                CameraPosition dest = POI.GetTabDestination();

                if (dest != null)
                {
                    m_oldCameraLock = CameraLock;

                    _zoomToPOI(dest, true, null, () =>
                    {
                        _onTabPOIComplete(dest, callback);
                    });
                    returningViewText = true;
                }
                else
                {
                    m_controllerLogic.ReleaseZoomToPosition(() => { _onTabPOIComplete(null, callback); });
                    returningViewText = false;
                }
            }

            if (HUDController.HasInstance)
            {
                // The HUD is told whether the camera went to a destination (true) or released back
                // to the previous view (false).
                HUDController.Instance.QueueController.SetViewText(returningViewText);
            }
        }

        /// <summary>
        /// Ends any tab move. The saved camera lock is restored only when no destination was
        /// reached, because reaching one has already locked the camera in _zoomToPOI.
        /// </summary>
        private void _onTabPOIComplete(CameraPosition dest = null, Action callback = null)
        {
            m_controllerLogic.TowerCyclingEnabled = true;
            m_isTabbing = false;

            if (dest == null)
            {
                this.CameraLock = m_oldCameraLock;
            }

            if (BootstrapMainUI.Instance.isVRMode || (dest != null && dest.tag == "MaskSelecta"))
            {
                MaskSelecta.Enabled = true;
            }
            else
            {
                MaskSelecta.Enabled = false;
            }

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Resets the POI cursor to home and zooms there without checking spectator status, unlike
        /// next and previous. A home position with GoToNextPOIOnDone continues forward from home.
        /// </summary>
        public void MoveToHomePOI(Action callback = null, bool lockCamera = true)
        {
            PointsOfInterest POI = GetPointsOfInterest();

            if (POI != null)
            {

                m_poiCompleteCallback = callback;

                POI.ReturnHome();

                CameraPosition dest = POI.HomePosition;

                m_isTabbing = false;
                m_moveToNextPOIOnDone = dest.GoToNextPOIOnDone;
                m_fromPrevPOI = false;

                _zoomToPOI(dest, lockCamera, null, () =>
                {
                    _onPOIComplete(dest);
                });
            }
        }

        public void CancelPOILerp()
        {
            m_controllerLogic.CancelPositionLerp();
        }

        /// <summary>
        /// Copies the profile's divinity points and level to the god every frame, so a profile
        /// change shows on the next frame.
        /// </summary>
        private void _updateLocalGodData()
        {
            var profile = PlayerProfile.CurrentPlayer;

            if (profile != null && God)
            {
                God.SetXPandLevel(profile.DivinityPoints, profile.Level);
            }
        }


        /// <summary>
        /// The camera is unlocked first so the old lock does not pull against the lerp. With
        /// lockCamera, a zero-distance lock on the destination transform is applied only after the
        /// lerp completes, then the caller's callback runs.
        /// </summary>
        private void _zoomToPOI(CameraPosition dest,
                                bool lockCamera = true,
                                ControllerNonVROptionalPOILerpSettings optionalLerpSettings = null,
                                Action transistionCompleteCallback = null)
        {
            UnlockCamera();

            m_controllerLogic.ZoomToPosition(dest, BootstrapMainUI.Instance.CameraRig, true, true, optionalLerpSettings, () =>
            {
                if (lockCamera)
                {
                    CameraLock = new CameraLock(dest.transform, 0.0f);
                }

                if (transistionCompleteCallback != null) { transistionCompleteCallback(); }
            });
        }

        /// <summary>
        /// In non-VR the ray comes from the mouse through the main camera. Otherwise it follows the
        /// controller pointer transform, and the shouldForceGazeInVR argument does not change the
        /// result.
        /// </summary>
        public Ray GetInputPointerRay(bool shouldForceGazeInVR = false)
        {
            // in non-VR we want the mouse position, not VRTK pointer position, so Unity::Input
            return (m_controllerLogic.CameraController != null && m_controllerLogic.CameraController.DisableVR)
                   ? (Camera.main.ScreenPointToRay(Input.mousePosition))
                   : new Ray(ControllerSetup.Pointer.position, ControllerSetup.Pointer.forward);
        }

        /// <summary>
        /// In the unit viewer the cap is reported so that cost checks pass. Without a god the
        /// result is 0, so only spells can pass the spawn magic check.
        /// </summary>
        public float GetAvailableMagic()
        {
            if (UnitViewerState.InUnitViewer && GameManager.Instance != null)
            {
                return GameManager.Instance.MaxMagic;
            }
            else
            {
                return m_god != null ? m_god.MagicPool : 0;
            }
        }

        public bool WarBegun() { return m_god.WarBegun(); }

        public God GetGod() { return m_god; }

        /// <summary>
        /// Prefers the god's recorder. Without a god, the component on this object is looked up
        /// once and cached.
        /// </summary>
        public PhotonVoiceRecorder GetVoiceRecorder()
        {
            if (m_god != null)
            {
                return m_god.VoiceRecorder;
            }
            else
            {
                if (m_voiceRecorder == null)
                {
                    m_voiceRecorder = gameObject.GetComponent<PhotonVoiceRecorder>();
                }
                return m_voiceRecorder;
            }
        }

        public int GetUnitCount(String unitName)
        {
            return m_god.GetUnitCount(unitName);
        }

        public CardInstanceList GetCardInstanceList() { return m_god.GetCardInstanceList(); }

        public void SignalUnitLevelUp()
        {
            if (m_currentCursor)
            {
                m_currentCursor.SignalLevelUp();
            }
        }


        public bool IsAI { get { return false; } }

        public Faction Faction
        {
            get { return m_god.Faction; }
        }

        /// <summary>
        /// The active room state supplies card info, so this is null when no room state exists.
        /// </summary>
        public GameModes.ICardInfoProvider CardInfoProvider
        {
            get { return GameStates.ActiveRoomState.Instance; }
        }

        /// <summary>
        /// Valid only while the cursor exists, from OnEnterRoom until _onLeaveRoom or OnDestroy.
        /// </summary>
        public Vector3 GetCursorPosition()
        {
            return m_currentCursor.GetPosition();
        }

        /// <summary>
        /// Ignored during a tab move. Clearing CurrentPosition stops a later next or previous move
        /// from treating the tower view as a POI, and the zoom runs with no callback and sets no
        /// new lock.
        /// </summary>
        public void MoveCameraToTower(CameraPosition cameraPosition)
        {
            if (m_isTabbing == false)
            {
                GetPointsOfInterest().CurrentPosition = null;
                UnlockCamera();

                m_controllerLogic.ZoomToPosition(cameraPosition, BootstrapMainUI.Instance.CameraRig, true, false);
            }
        }

        public ChooserWidget GetWidget()
        {
            return m_chooserWidget;
        }

        /// <summary>
        /// VR cameras are never locked. With immediate, the lock is applied at full weight (1) at
        /// once instead of easing in on later updates.
        /// </summary>
        public void LockCameraTo(Transform target, float dist, bool immediate = false)
        {
            if (BootstrapMainUI.Instance.isVRMode)
            {
                return;
            }

            CameraLock = new CameraLock(target, dist);

            if (immediate)
            {
                CameraLock.UpdateCameraLock(m_controllerLogic.CameraController.transform, 1f);
            }
        }

        /// <summary>
        /// Clears the lock when no target is given, when there is no lock, or when the target is
        /// the locked one. Example: UnlockCamera(towerA) while locked to towerB keeps the lock on
        /// towerB.
        /// </summary>
        public void UnlockCamera(Transform target = null)
        {
            if (target == null || CameraLock == null || target == CameraLock.Target)
            {
                CameraLock = null;
            }
        }

        public bool GetIsSeatAssigned()
        {
            return m_isSeatAssigned;
        }

        public void SetReadyButton(ReadyButton readyButton)
        {
            m_readyButton = readyButton;
        }




        /// <summary>
        /// The first call builds the scroll and adds no page. The scroll persists across scenes,
        /// stays on top, and follows the main camera through _getPauseScrollPosition unless the
        /// platform turns follow mode off. Later calls clear the pages and push either the alarm
        /// page (god deciding, alarm in scroll, not already accepting) or the main pause page.
        /// </summary>
        private void _checkCreatePausePaperScroll()
        {
            m_mainPausePageAdded = false;

            if (m_pauseScroll == null)
            {
                m_pauseScroll = GameObject.Instantiate(PaperScrollPrefab);
                m_pauseScroll.TogglePausing = true;

                GameObject.DontDestroyOnLoad(m_pauseScroll);
                m_pauseScroll.gameObject.name = "PausePaperScroll";
                m_pauseScroll.TopBloke = true;

                PlatformSettings platformSettings = PlatformSettings;

                // On platforms that ask for it, the whole animator hierarchy is moved onto layer
                // 16.
                if (platformSettings.PauseScrollOnLayer)
                {
                    m_pauseScroll.PaperScrollAnimator.transform.ForEachTransform((Transform trans) => {
                        trans.gameObject.layer = 16;
                    });
                }

                FollowObject followObject = m_pauseScroll.gameObject.GetComponent<FollowObject>();
                float distance = platformSettings.PauseScrollDistance;
                Transform pos = Camera.main.transform;

                followObject.ObjectToFollow = pos;
                followObject.IdealPosition = _getPauseScrollPosition;
                followObject.ObjectDistance = distance;

                if (platformSettings.PauseScrollFollowMode == false)
                {
                    followObject.enabled = false;
                    return;
                }
            }
            else
            {
                m_pauseScroll.ClearPages();

                if (m_god != null && m_god.State == God.GodState.DecidingWhetherToPlay && PlatformSettings.AlarmInPauseScroll && m_waitingOnAlarmAction == false)
                {
                    _addAlarmPageToPauseMenu();
                    return;
                }
                else
                {
                    _addMainPageToPauseMenu();
                }
            }
        }

        /// <summary>
        /// Read on every use, so it reflects BootstrapMainUI's current settings.
        /// </summary>
        private static PlatformSettings PlatformSettings { get { return BootstrapMainUI.Instance.PlatformSettings; } }

        /// <summary>
        /// Guarded by m_vrAlarmPageAdded so one invitation pushes one alarm page. Accepting,
        /// rejecting or entering spectate clears the flag.
        /// </summary>
        private void _addAlarmPageToPauseMenu()
        {
            if (m_vrAlarmPageAdded == false)
            {
                m_vrAlarmPageAdded = true;

                VRPlayerUpAlarm alarm = GameObject.Instantiate(ControllerManager.Instance.Controllers.VRPlayerAlarmController) as VRPlayerUpAlarm;

                alarm.AddEventHandler(VRPlayerUpAlarm.Event.SpectatorPlayButtonPressed, _onVRAcceptInvitationClicked);
                alarm.AddEventHandler(VRPlayerUpAlarm.Event.SpectatorPassStayQButtonPressed, _onVRRejectInvitationClicked);

                m_pauseScroll.PushPage(alarm);
            }
        }

        /// <summary>
        /// Picks the pause page for the match type: trials, skirmish for practice, or multiplayer
        /// otherwise. ActiveRoomState must exist. The per-update hook enables forfeit and restart
        /// only in the god states listed in _shouldForfeitBeEnabled.
        /// </summary>
        private void _addMainPageToPauseMenu()
        {
            m_mainPausePageAdded = true;

            var currentControllerProvider = ControllerManager.Instance.Controllers;

            PauseController controller = currentControllerProvider.MultiplayerPauseController;

            IMatchSettings arg = ActiveRoomState.Instance.MatchSettings;
            if (arg is TheTrialsMatchSettings)
            {
                controller = currentControllerProvider.TrialsPauseController;
            }
            else if (arg is PracticeMatchSettings)
            {
                controller = currentControllerProvider.SkirmishPauseController;
            }

            PauseController cnt = GameObject.Instantiate(controller);
            
            cnt.AddEventHandler(PauseController.Event.QuitToRealmPressed, _onQuitRoomRequested);
            cnt.AddEventHandler(PauseController.Event.ForfeitPressed, _onQuitGameRequested);
            cnt.AddEventHandler(PauseController.Event.RestartPressed, _onRestartGameRequested);
            cnt.AddEventHandler(PauseController.Event.ResumePressed, _onResumePressed);
            cnt.AddEventHandler(PauseController.Event.SettingsPressed, source => { OnSettingsNavigationPressed(source, m_pauseScroll); } );
            cnt.AddEventHandler(PauseController.Event.PlayerPressed, source => { OnPlayersPressed(source, m_pauseScroll); } );
            cnt.AddEventHandler(PauseController.Event.AudioPressed, source => { _onAudioButtonPressed(source, m_pauseScroll); });

            cnt.AddOnUpdate(() =>
            {
                var enableForfeit = _shouldForfeitBeEnabled();
                UIUtil.EnableSelectable(cnt.ForfeitButton, enableForfeit);
                if (cnt.RestartButton != null)
                {
                    UIUtil.EnableSelectable(cnt.RestartButton, enableForfeit);
                }
            }, true);

            m_pauseScroll.PushPage(cnt);
        }

        /// <summary>
        /// Forfeit is available only once the god has joined play: waiting, preparing, at war,
        /// between rounds or in sudden death, and never without a god.
        /// </summary>
        private bool _shouldForfeitBeEnabled()
        {
            if (God == null)
            {
                return false;
            }

            return God.State == God.GodState.WaitingToPlay ||
                   God.State == God.GodState.PrepareForWar ||
                   God.State == God.GodState.War ||
                   God.State == God.GodState.RoundOver ||
                   God.State == God.GodState.SuddenDeath;
        }
        
        /// <summary>
        /// Leaves the room and destroys the god without calling QuitToMainMenu, unlike GoToRealm.
        /// m_pauseScroll must exist.
        /// </summary>
        public void ForceQuit()
        {
            if (m_pauseScroll.IsOpened())
            {
                m_pauseScroll.Close();
            }

            // Leave the room and kill the current god
            _onLeaveRoom();
            _destroyGod();
        }

        /// <summary>
        /// Removes the mana handler while the god still exists, then destroys it and returns to
        /// InRealm. The player's own voice recorder is turned back on because no god recorder
        /// remains.
        /// </summary>
        private void _destroyGod()
        {
            if (m_god)
            {
                NetworkManager.Instance.RemoveAwardManaHandler(m_god.AwardMP);

                GameObject.Destroy(m_god.gameObject);
            }
            m_god = null;
            _setState(PlayerState.InRealm);

            if (m_voiceRecorder)
            {
                m_voiceRecorder.enabled = true;
            }
        }

        protected void _onQuitRoomRequested(Controller source)
        {
            m_pauseScroll.Close();

            GoToRealm();
        }

        public void GoToRealm()
        {
            _onLeaveRoom();
            _destroyGod();

            ActiveRoomState.Instance.QuitToMainMenu();
        }

        /// <summary>
        /// The leave request goes out before the close. When the close finishes, the game is
        /// resumed only if a GameManager and a god still exist.
        /// </summary>
        protected void _onQuitGameRequested(Controller source)
        {
            if (m_god)
            {
                GameManager.Instance.RequestLeaveGame(m_god, GameManager.LeaveReason.Forfeit);
            }

            m_pauseScroll.Close(() =>
            {
                if (GameManager.Instance && m_god)
                {
                    _resumeGameIfNeeded();
                }
            });
        }

        protected void _onRestartGameRequested(Controller source)
        {
            if (m_god)
            {
                GameManager.Instance.RequestLeaveGame(m_god, GameManager.LeaveReason.Restart);
            }

            m_pauseScroll.Close(() =>
            {
                if (GameManager.Instance && m_god)
                {
                    _resumeGameIfNeeded();
                }
            });
        }

        /// <summary>
        /// Answering No only forgets the controller, so the next ToggleQuitScreen builds a new one.
        /// </summary>
        protected void _onQuitToOS(Controller source)
        {
            if (m_quitGameController != null)
            {
                m_quitGameController = null;
            }
        }

        protected void _onResumePressed(Controller source)
        {
            _resumeGameIfNeeded();
        }

        /// <summary>
        /// From the main menu in the realm, the first call pushes a quit page onto the main UI
        /// scroll and, in non-VR, returns the camera home. Elsewhere it forwards a back press to
        /// the top page. A second call pops the quit page.
        /// </summary>
        public void ToggleQuitScreen()
        {
            if (m_quitGameController == null)
            {
                if (m_state == PlayerState.InRealm && MainMenuState.Active)
                {
                    m_quitGameController = GameObject.Instantiate(ControllerManager.Instance.Controllers.QuitGameController);
                    m_quitGameController.AddEventHandler(QuitGameController.Event.No, _onQuitToOS);
                    m_quitGameController.Init(SingletonBehaviour<MainUI>.Instance.PaperScroll);
                    SingletonBehaviour<MainUI>.Instance.PaperScroll.PushPage(m_quitGameController);

                    if (!BootstrapMainUI.Instance.isVRMode)
                    {
                        MoveToHomePOI();
                    }
                }
                else
                {
                    SingletonBehaviour<MainUI>.Instance.PaperScroll.PeekPage().OnBackPressed();
                }
            }
            else
            {
                SingletonBehaviour<MainUI>.Instance.PaperScroll.PopPage();
                m_quitGameController = null;
            }
        }

        /// <summary>
        /// With no GameManager this is the realm: in non-VR the quit screen toggles only when the
        /// main scroll is open and not changing pages. In a game nothing happens until the room has
        /// loaded, then the pause scroll is rebuilt, placed and opened.
        /// </summary>
        private void _onPauseOrQuitGameIfAble()
        {
            if (GameManager.Instance == null)
            {
                if (m_isVR == false)
                {
                    if ((SingletonBehaviour<MainUI>.Instance.PaperScroll.ChangingPages == false) && (SingletonBehaviour<MainUI>.Instance.PaperScroll.IsOpened()))
                    {
                        ToggleQuitScreen();
                    }
                }
            }
            else
            {
                if (ActiveRoomState.IsLoaded == false)
                {
                    return;
                }

                if (GameManager.Instance != null && GameManager.Instance.Paused && m_vrAlarmPageAdded && m_mainPausePageAdded == false)
                {
                    _addMainPageToPauseMenu();
                }

                _checkCreatePausePaperScroll();
                _setPauseBillboard();
                m_pauseScroll.Open();
            }
        }

        /// <summary>
        /// Places the scroll at the position computed by _getPauseScrollPosition, including
        /// obstacle avoidance when enabled.
        /// </summary>
        private void _setPauseBillboard()
        {
            Vector3 position;
            Quaternion orientation;
            Vector3 scale;
            _getPauseScrollPosition(out position, out orientation, out scale);

            m_pauseScroll.transform.position = position;
            m_pauseScroll.transform.rotation = orientation;
            m_pauseScroll.transform.localScale = scale;
        }

        /// <summary>
        /// Box extents in scroll units, multiplied by the scroll scale and halved before use as
        /// BoxCast half extents in _fixScrollPosition.
        /// </summary>
        private static readonly Vector3 SCROLL_BOX_SIZE = new Vector3(40, 30, 10);


        /// <summary>
        /// Wraps the out-parameter version for FollowObject.IdealPosition.
        /// </summary>
        private MathUtil.RALRENORTransform _getPauseScrollPosition()
        {
            Vector3 position;
            Quaternion rotation;
            Vector3 scale;
            _getPauseScrollPosition(out position, out rotation, out scale);
            return new MathUtil.RALRENORTransform
            {
                position = position,
                rotation = rotation,
                lossyScale = scale,
            };
        }

        /// <summary>
        /// Example: camera at (0,2,0) looking along (0,-0.6,0.8), distance 5, with
        /// PauseScrollHeadHeight. The direction flattens to (0,0,1), the scroll sits at (0,2,5)
        /// facing away from the camera, and the scale is uniform PauseScrollScale.
        /// </summary>
        private static void _getDefaultPauseScrollPosition(out Vector3 position, out Quaternion orientation, out Vector3 localScale)
        {
            PlatformSettings platformSettings = PlatformSettings;
            float scale = platformSettings.PauseScrollScale;
            float distance = platformSettings.PauseScrollDistance;
            Transform cameraTransform = Camera.main.transform;
            Vector3 cameraPosition = cameraTransform.position;
            Vector3 cameraDir = cameraTransform.forward;
            if (platformSettings.PauseScrollHeadHeight)
            {
                cameraDir.y = 0.0f;
                cameraDir.Normalize();
            }
            Vector3 newPosition = cameraPosition + cameraDir * distance;
            position = newPosition;
            orientation = Quaternion.LookRotation((newPosition - cameraPosition).normalized, Vector3.up);
            localScale = Vector3.one * scale;
        }

        private void _onVRAcceptInvitationClicked(Controller source)
        {
            _onAcceptInvitationClicked();
        }

        private void _onVRRejectInvitationClicked(Controller source)
        {
            // Passes false for leavingQueue: the VR pass or stay button is treated as not leaving
            // the queue.
            _onRejectInvitationClicked(false);
        }

        /// <summary>
        /// Does nothing unless paused. Alarm page only: the main page is added under it. Alarm and
        /// main pages: every page but the bottom one is popped (NumPages - 1, never below 0) and
        /// the scroll stays open. Main page only: the scroll closes and play resumes.
        /// </summary>
        private void _resumeGameIfNeeded()
        {
            if (GameManager.Instance.Paused == false)
            {
                return;
            }

            if (m_vrAlarmPageAdded && m_mainPausePageAdded == false)
            {
                _addMainPageToPauseMenu();
            }
            else if (m_vrAlarmPageAdded && m_mainPausePageAdded)
            {
                int numPages = Math.Max(0, m_pauseScroll.NumPages() - 1);

                for (int i = 0; i < numPages; i++)
                {
                    m_pauseScroll.PopPage();
                }

                m_mainPausePageAdded = false;
            }
            else if (m_vrAlarmPageAdded == false && m_mainPausePageAdded)
            {
                _closePauseAndGoBackToGame();
            }
        }

        /// <summary>
        /// Closing is refused when the GameManager will not resume, unless an alarm page is
        /// showing. Settings are saved when the close starts, not when it ends.
        /// </summary>
        private void _closePauseAndGoBackToGame()
        {
            if (!GameManager.Instance.CanResumeGame() && !m_vrAlarmPageAdded)
            {
                return;
            }

            m_pauseScroll.Close(_scrollClosedAndFinishedAnimating);

            PlayerProfile.CurrentPlayer.SaveAllSettings();
            LocalSettings.SaveSettings();
        }

        /// <summary>
        /// Reopens the pause menu once the scroll is shut if a god state change asked for it during
        /// the close.
        /// </summary>
        private void _scrollClosedAndFinishedAnimating()
        {
            if (m_flagToBringUpPauseMenu)
            {
                m_flagToBringUpPauseMenu = false;
                _onPauseOrQuitGameIfAble();
            }
        }

        /// <summary>
        /// Writes the camera pose, the hands flag, then each hand's pose only if that hand object
        /// exists. The number of values sent therefore varies, and any reader must follow the same
        /// presence rules.
        /// </summary>
        private void _serialize(PhotonStream stream)
        {
            stream.SendNext(Camera.main.transform.position);
            stream.SendNext(Camera.main.transform.rotation);

            stream.SendNext(m_isUsingHands);
            if (m_leftHand)
            {
                stream.SendNext(m_leftHand.transform.position);
                stream.SendNext(m_leftHand.transform.rotation);
            }

            if (m_rightHand)
            {
                stream.SendNext(m_rightHand.transform.position);
                stream.SendNext(m_rightHand.transform.rotation);
            }
        }

        /// <summary>
        /// Requires a god with a seat. Seat 0 faces 180 degrees and seat 1 faces 0; other seats
        /// keep their angle. Both the player logic and the current logic are set because
        /// UpdateControlMode has not yet switched to the player logic when this runs after
        /// _acceptInvitation.
        /// </summary>
        private void _startingSeatAssigned()
        {
            if (m_god == null || m_god.Seat == null)
            {
                throw new Exception("Player being told _startingSeatAssigned but his god has no seat. Something gone fucky");
            }

            switch (m_god.Seat.SeatNumber)
            {
                case 0:
                    {
                        m_playerControllerLogic.CurrCameraAngle = 180.0f;
                        m_controllerLogic.CurrCameraAngle = 180.0f;
                    }
                    break;
                case 1:
                    {
                        m_playerControllerLogic.CurrCameraAngle = 0.0f;
                        m_controllerLogic.CurrCameraAngle = 0.0f;
                    }
                    break;
                case 2:
                    {

                    }
                    break;
                case 3:
                    {

                    }
                    break;
                default:
                    break;
            }

            m_isSeatAssigned = true;

            // The camera height comes from comfort settings, and the camera is re-found at the
            // current logic's radius so the new angle and height apply.
            BootstrapMainUI.Instance.CameraRig.CameraHeight = PlayerProfile.CurrentPlayer.ComfortSettings.m_cameraHeight;
            _findCameraController(m_controllerLogic.CameraController.CameraRadius);
        }

        public float GetCameraAngle()
        {
            return m_controllerLogic.CurrCameraAngle;
        }

        public void SetCameraAngle(float angle)
        {
            m_controllerLogic.CurrCameraAngle = angle;
        }

        /// <summary>
        /// Places a new spectator at a random angle and radius inside the configured ranges. In
        /// non-VR it snaps the camera to the map's start position and moves to the next POI without
        /// locking. In VR it sets height above the floor: +10 for SteamVR, +20 for Oculus, and a
        /// flat 20 otherwise.
        /// </summary>
        public void PositionSpectator()
        {
            CommonData commonData = GameplayDataManager.Instance.Data;
            float cameraAngle = UnityEngine.Random.Range(commonData.MinimumSpectateAngle, commonData.MaximumSpectateAngle);
            float cameraRadius = UnityEngine.Random.Range(commonData.MinimumSpawnDistance, commonData.MaximumSpawnDistance);

            m_controllerLogic.CurrCameraAngle = cameraAngle;
            _findCameraController(cameraRadius);

            if (m_controllerLogic.CameraController.DisableVR)
            {
                PointsOfInterest poi = GetPointsOfInterest();
                StartingPositionsMap map = poi.GetComponent<StartingPositionsMap>();
                // A Neutral map is treated as having no game, so the no-game start positions are
                // used.
                if (ActiveRoomState.Instance.Room.Map != Faction.Neutral)
                {
                    poi.SetStartingPositions(map.SpectateGamePosition);
                }
                else
                {
                    poi.SetStartingPositions(map.NoGamePosition);
                }

                poi.ReturnToStart();

                m_controllerLogic.CameraController.transform.position = poi.CurrentPosition.transform.position;
                m_controllerLogic.CameraController.transform.rotation = poi.CurrentPosition.transform.rotation;

                MoveToNextPOI(null, false);
            }
            else
            {
                if (m_controllerLogic.ControllerPlatform == ControllerSetup.ControllerPlatform.SteamVR)
                {
                    m_controllerLogic.CameraController.CameraHeight = LocalPlayer.GetFloorHeight() + 10;
                }
                else if (m_controllerLogic.ControllerPlatform == ControllerSetup.ControllerPlatform.Oculus)
                {
                    m_controllerLogic.CameraController.CameraHeight = LocalPlayer.GetFloorHeight() + 20;
                }
                else
                {
                    m_controllerLogic.CameraController.CameraHeight = 20;
                }
            }
        }

        /// <summary>
        /// InRealm is set before UpdateControlMode so the spectator logic is chosen before its
        /// camera delta is zeroed. The cursor and indicator are destroyed and their fields nulled,
        /// so OnEnterRoom must recreate them.
        /// </summary>
        private void _onLeaveRoom()
        {
            _setState(PlayerState.InRealm);
            _destroyChooserWidget();
            UpdateControlMode();

            if (m_currentCursor)
            {
                Destroy(m_currentCursor.gameObject);
            }

            if (m_radiusIndicator)
            {
                Destroy(m_radiusIndicator.gameObject);
            }

            // Outside VR the normal opaque mouse cursor is restored for menus.
            if (m_isVR == false)
            {
                m_cursorState = CursorState.Opaque;
                _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
            }

            m_controllerLogic.SetCameraDelta(0.0f);

            m_currentCursor = null;
            m_radiusIndicator = null;
        }

        /// <summary>
        /// Requires the cursor and chooser widget, which exist once the game has been entered.
        /// </summary>
        private void _onWarEntered()
        {
            m_currentCursor.ShowMagicText();
            m_currentCursor.SetCardVisibility(true);
            m_chooserWidget.SignalWar();
        }

        /// <summary>
        /// Clears card selection and magic display. In non-VR, marking the cursor as over UI stops
        /// further spawns and restores the opaque mouse cursor; _onGameLost does the same.
        /// </summary>
        void _onGameWon()
        {
            m_currentCursor.HideMagicText();
            m_currentCursor.SetCardVisibility(false);
            m_currentCursor.ClearCurrentSelection();

            if (m_chooserWidget != null)
            {
                m_chooserWidget.SignalRoundOver();
            }

            if (m_isVR == false)
            {
                m_isCursorOverUI = true;
                m_cursorState = CursorState.Opaque;
                _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
            }
        }

        void _onGameLost()
        {
            m_currentCursor.HideMagicText();
            m_currentCursor.SetCardVisibility(false);
            m_currentCursor.ClearCurrentSelection();

            if (m_chooserWidget != null)
            {
                m_chooserWidget.SignalRoundOver();
            }

            if (m_isVR == false)
            {
                m_isCursorOverUI = true;
                m_cursorState = CursorState.Opaque;
                _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
            }
        }

        void _onReadyForNextRound()
        {

        }

        /// <summary>
        /// When the match ends the proximity object is turned on. When a match begins it is on only
        /// for spectators.
        /// </summary>
        void _onMatchEnded()
        {
            _setProximityObject(true);
        }

        void _onMatchBegun()
        {
            _setProximityObject(m_god.IsSpectator());
        }

        /// <summary>
        /// Accepting fades the view out, and the real acceptance happens in _onBlickComplete when
        /// the fade finishes. Meanwhile the camera is stopped, sent home and unlocked, and an open
        /// pause scroll is closed. m_waitingOnAlarmAction stops the alarm page from being rebuilt
        /// before the god's state changes.
        /// </summary>
        private void _onAcceptInvitationClicked()
        {
            m_waitingOnAlarmAction = true;
            VRRig rig = FindObjectOfType<VRRig>();
            rig.Fader.OnFadeComplete += _onBlickComplete;
            rig.Fader.FadeOut(0.5f);
            m_vrAlarmPageAdded = false;

            m_controllerLogic.CancelPositionLerp();
            m_isTabbing = false;
            GetPointsOfInterest().ReturnHome();

            UnlockCamera();

            if (m_pauseScroll.IsOpened())
            {
                _closePauseAndGoBackToGame();
            }
        }

        /// <summary>
        /// The handler removes itself, so each accept runs _acceptInvitation once even though the
        /// fader fires again on fade in.
        /// </summary>
        private void _onBlickComplete()
        {
            _acceptInvitation();

            VRRig rig = FindObjectOfType<VRRig>();
            rig.Fader.OnFadeComplete -= _onBlickComplete;
            rig.Fader.FadeIn(0.5f);
        }

        /// <summary>
        /// WaitingToBeReady must be set before the seat is handled, because _startingSeatAssigned
        /// reads the god's seat that GodAcceptedInvitationToPlay is expected to assign.
        /// </summary>
        private void _acceptInvitation()
        {
            GameManager.Instance.GodAcceptedInvitationToPlay(m_god);
            _setState(PlayerState.WaitingToBeReady);
            _startingSeatAssigned();
        }

        private void _onRejectInvitationClicked(bool leavingQueue)
        {

            GameManager.Instance.GodRejectedInvitationToPlay(leavingQueue);

            m_vrAlarmPageAdded = false;

            if (m_pauseScroll.IsOpened())
            {
                _closePauseAndGoBackToGame();
            }
        }

        /// <summary>
        /// Maps god states to player states and UI. The player's state is not set in War and
        /// RoundOver, and RoundOver itself moves to WaitingToBeReady.
        /// </summary>
        private void _onGodStateChanged(God.GodState oldState, God.GodState newState)
        {
            if (m_god == null)
            {
                return;
            }

            // Only a real change clears the alarm wait, so a repeated event does not let the alarm
            // page come back early.
            if (newState != oldState)
            {
                m_waitingOnAlarmAction = false;

            }
            switch (newState)
            {
                case God.GodState.AutoJoinedGame:
                    {
                        _acceptInvitation();
                    }
                    break;
                // The invitation alarm goes either on the HUD or into the pause scroll. If the
                // game is paused or the scroll is animating, opening is deferred through
                // m_flagToBringUpPauseMenu until the scroll closes.
                case God.GodState.DecidingWhetherToPlay:
                    {
                        _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
                        _destroyChooserWidget();
                        _setState(PlayerState.Spectating);

                        if (!PlatformSettings.AlarmInPauseScroll)
                        {
                            HUDController.Instance.QueueController.ShowAlarm();
                        }
                        else
                        {
                            if (m_pauseScroll != null && m_pauseScroll.Animating == false)
                            {
                                if (GameManager.Instance.Paused)
                                {
                                    m_flagToBringUpPauseMenu = true;
                                }
                                else
                                {
                                    _onPauseOrQuitGameIfAble();
                                }
                            }
                            else
                            {
                                m_flagToBringUpPauseMenu = true;
                            }
                        }
                    }
                    break;
                case God.GodState.WaitingToPlay:
                    {
                        // The unit viewer keeps its widget between rounds; elsewhere it is rebuilt
                        // on the next game entry.
                        if (!UnitViewerState.InUnitViewer)
                        {
                            _destroyChooserWidget();
                        }
                        _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);

                        if (m_currentCursor)
                        {
                            m_currentCursor.Hide();
                        }

                        if (m_radiusIndicator)
                        {
                            m_radiusIndicator.Hide();
                        }
                        _setState(PlayerState.MainGameplay);

                    }
                    break;
                // MainGameplay is set before the war-preparation signals so the cursor and widget
                // are live the same frame.
                case God.GodState.PrepareForWar:
                    {
                        _setState(PlayerState.MainGameplay);
                        _onPrepareForWarEntered();
                    }
                    break;
                case God.GodState.War:
                    {
                        _onWarEntered();
                    }
                    break;
                case God.GodState.RoundOver:
                    {
                        _onRoundOver();
                    }
                    break;
                case God.GodState.Spectating:
                    {
                        _setState(PlayerState.Spectating);
                    }
                    break;
            }
        }

        /// <summary>
        /// Blocks the action press in progress from placing a card as preparation starts. The
        /// cursor and widget must already exist.
        /// </summary>
        private void _onPrepareForWarEntered()
        {
            m_waitingOnMouseUp = true;
            m_currentCursor.ShowMagicText();
            m_currentCursor.SetCardVisibility(true);
            m_chooserWidget.SignalPrepareForWar();
        }

        /// <summary>
        /// The state is set first, then the cursor and widget are reset for the next round. Both
        /// must exist.
        /// </summary>
        private void _onRoundOver()
        {
            if (m_isVR == false)
            {
                m_isCursorOverUI = true;
                m_cursorState = CursorState.Opaque;
                _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
            }

            _setState(PlayerState.WaitingToBeReady);
            m_currentCursor.HideMagicText();
            m_currentCursor.SetCardVisibility(false);
            m_currentCursor.ClearCurrentSelection();
            m_chooserWidget.SignalRoundOver();
        }

        public void _onSeatVacated()
        {
            m_isSeatAssigned = false;
        }

        /// <summary>
        /// The widget is built, switched to the god's faction deck, then filled with cards by the
        /// match settings, in that order.
        /// </summary>
        private void _onGameEntered()
        {
            _setupChooserWidget();
            m_chooserWidget.SwitchDeck(m_god.Faction);
            GameManager.Instance.MatchSettings.SetCards(m_chooserWidget, m_god.Faction);
        }

        /// <summary>
        /// Hands count as present only when both controllers exist. The platform is copied to both
        /// logics so either can be selected later.
        /// </summary>
        protected override void _setupHands()
        {
            ControllerSetup controllerSetup = FindObjectOfType<ControllerSetup>();

            if (controllerSetup != null && controllerSetup.LeftController != null && controllerSetup.RightController != null)
            {
                m_leftHand = controllerSetup.LeftController;
                m_rightHand = controllerSetup.RightController;

                m_playerControllerLogic.ControllerPlatform = controllerSetup.controllerPlatform;
                m_spectatorControllerLogic.ControllerPlatform = controllerSetup.controllerPlatform;
                m_isUsingHands = true;
            }
        }

        /// <summary>
        /// Requires both hand objects, which exist only if _setupHands found them.
        /// </summary>
        public void RenderControllers(bool render = true)
        {
            m_leftHand.SetActive(render);
            m_rightHand.SetActive(render);
        }

        /// <summary>
        /// Registered on both logics so grip events arrive whichever one is active.
        /// </summary>
        private void _setupControllers()
        {
            m_playerControllerLogic.RegisterLeftGripPressed(_doGripPressed);
            m_playerControllerLogic.RegisterLeftGripReleased(_doGripReleased);
            m_spectatorControllerLogic.RegisterLeftGripPressed(_doGripPressed);
            m_spectatorControllerLogic.RegisterLeftGripReleased(_doGripReleased);
        }

        private void _unSetupControllers()
        {
            m_controllerLogic.UnregisterLeftGripPressed(_doGripPressed);
            m_controllerLogic.UnregisterLeftGripReleased(_doGripReleased);


        }

        private void _doGripPressed(object sender, ControllerInteractionEventArgs e)
        {
        }
        private void _doGripReleased(object sender, ControllerInteractionEventArgs e)
        {
        }
        
        private UnityEngine.Ray _get2DInputRay()
        {
            return BootstrapMainUI.Instance.UICamera2D.ScreenPointToRay(Input.mousePosition);
        }

        /// <summary>
        /// Spectators never report an action.
        /// </summary>
        private bool _isActionPressed()
        {
            if (m_god && m_god.IsSpectator())
            {
                return false;
            }

            return m_controllerLogic.IsActionPressed();
        }
        
        public bool IsSpectatorActionPressed()
        {
            return m_controllerLogic.IsSpectatorActionPressed();
        }

        public bool IsSelectPressed()
        {
            return m_controllerLogic.IsSelectPressed();
        }

        /// <summary>
        /// Requires the chooser widget to exist.
        /// </summary>
        public bool UndyingHordeCriteriaMet()
        {
            // You can only move on if you're the Undead, so return false for any other faction
            if (Faction != Faction.Undead)
            {
                return false;
            }

            // Set up a list of the primary(non-swapped) cards you have selected
            List<ChooserWidgetElement> cards = m_chooserWidget.GetPrimaryCards().Where(element => element.Data.EntityType == EntityType.Skeleton
                                                                                                   || element.Data.EntityType == EntityType.Hulk
                                                                                                   || element.Data.EntityType == EntityType.Necromancer).ToList();

            // We need at least those three, so return false if there are fewer than 3
            if (cards.Count < 3)
            {
                return false;
            }

            // Now that we're forced to have the basic three equipped, we should look at their popcaps to see if they have room left to spawn more
            for (int i = 0; i < 3; i++)
            {
                if (cards[i].HasAvailablePopulation())
                {
                    return false;
                }
            }
            // Reached only when the first three matching cards all have no available population
            // left.
            return true;
        }

        /// <summary>
        /// The first primary card of the given type decides the result. A type with no card gives
        /// false.
        /// </summary>
        public bool CardHasPopulation(EntityType type)
        {
            List<ChooserWidgetElement> cards = m_chooserWidget.GetPrimaryCards();

            for(int i = 0; i < cards.Count; i++)
            {
                if(cards[i].Data.EntityType == type)
                {
                    return cards[i].HasAvailablePopulation();
                }
            }
            return false;
        }

        // Input Stuff
        private bool _isChooserWidgetControlPressed()
        {
            // Requires a god. The widget control counts only for non-spectators.
            return m_god.IsSpectator() == false && m_controllerLogic.IsChooserWidgetSelected();
        }

        /// <summary>
        /// Tries to play the chosen card at the cursor. Affordability is checked first (spells skip
        /// it here), then the region rules, UI and cursor visibility, the navmesh, and tower
        /// spacing can each veto. Every refusal gives card feedback except over UI.
        /// </summary>
        private void _onSpawnChoiceMade(ChooserWidgetElement elementChosen)
        {
            // Nothing happens with no card, while hovering the ready button, or while the widget
            // has spawning locked.
            if (elementChosen != null && m_hoveringOverReady == false && m_chooserWidget.IsSpawnLocked() == false)
            {
                // Do an initial check to see how much we would spend spawning this card, like factions that have have perks
                float currentAvailableMagic = elementChosen.Data.MatchSpawnCost();

                if (elementChosen.IsSpell() || GetAvailableMagic() >= currentAvailableMagic)
                {
                    bool canSpawn = false;
                    Vector3 position = m_currentCursor.GetPosition();
                    // This first navmesh snap uses the widget's current spawnable selection, which
                    // is what _updateStateMainGameplay passes in, so region lookup uses the
                    // snapped point.
                    if (m_chooserWidget.GetSpawnableSelection().HasSpawnOption(ChooserWidgetElementData.SpawnOptions.OnlySpawnOnNavMesh))
                    {
                        NavMeshHit navMeshHit;
                        if (UnityEngine.AI.NavMesh.SamplePosition(position, out navMeshHit, MAX_NAVMESH_RADIUS, PathUtil.FilterSmallWalkable))
                        {
                            position = navMeshHit.position;
                        }
                    }
                    // Region rules: SpawnAnywhere needs any region. OnlySpawnInUnclaimedRegion
                    // needs a region not owned by this god that RegionManager reports as adjacent
                    // to a claimed one. Any other card needs an unowned or own region, or any
                    // region in the unit viewer.
                    Region region = RegionManager.Instance.GetRegionUnderPoint(position);
                    IRegionOwner owner = m_god;

                    if (elementChosen.HasSpawnOption(ChooserWidgetElementData.SpawnOptions.SpawnAnywhere))
                    {
                        canSpawn = region != null;
                    }
                    else if (elementChosen.HasSpawnOption(ChooserWidgetElementData.SpawnOptions.OnlySpawnInUnclaimedRegion))
                    {
                        if (region == null || region.OwnerGod == owner)
                        {
                            canSpawn = false;
                        }
                        else if (RegionManager.Instance.IsRegionAdjacentToClaimedRegion(region, m_god))
                        {
                            canSpawn = true;
                        }
                    }
                    else
                    {
                        if (region != null && (region.OwnerGod == null || region.OwnerGod == owner || UnitViewerState.InUnitViewer == true))
                        {
                            canSpawn = true;
                        }
                    }

                    // In non-VR, a pointer over UI or a hidden cursor vetoes the spawn whatever
                    // the region says.
                    if ((m_isVR == false && m_isCursorOverUI == true) || !m_currentCursor.gameObject.activeSelf)
                    {
                        canSpawn = false;
                    }

                    // A navmesh-only card is sampled again from the raw cursor position. Failing
                    // to find the mesh vetoes it, and success moves the spawn point onto the mesh.
                    if (elementChosen.HasSpawnOption(ChooserWidgetElementData.SpawnOptions.OnlySpawnOnNavMesh))
                    {
                        NavMeshHit navMeshHit;
                        if (UnityEngine.AI.NavMesh.SamplePosition(m_currentCursor.GetPosition(), out navMeshHit, MAX_NAVMESH_RADIUS, PathUtil.FilterSmallWalkable))
                        {
                            position = navMeshHit.position;
                        }
                        else
                        {
                            canSpawn = false;
                        }
                    }

                    // Towers must also keep clear of this god's other towers and stand on flat
                    // enough ground. A failure shows the radii of the blocking towers.
                    if (canSpawn && Entity.IsA(elementChosen.Data.EntityType, EntityType.Tower))
                    {
                        canSpawn = _checkTowerValidity(position, elementChosen.Data.FootprintRange);
                    }

                    // In the unit viewer the spawn goes to the viewer state at the raw cursor
                    // position instead of invoking the card.
                    if (UnitViewerState.InUnitViewer && canSpawn)
                    {
                        UnitViewerState.Instance.OnSpawnChoiceMade(m_currentCursor.GetPosition(), elementChosen);
                    }
                    else if (canSpawn)
                    {
                        // A card in a valid spot can still be refused by CanBePlayed. A creature
                        // out of population is then reported to the widget as waiting for the cap.
                        if (elementChosen.CanBePlayed(m_hitGameObject))
                        {
                            _invokeCard(elementChosen, position);
                        }
                        else // CanBePlayed is false
                        {
                            m_currentCursor.SetCardVisibility(true);
                            elementChosen.SignalCannotBePlayed();
                            // Going to assume this is always a creature, since we won't be able to make any spells which are both pop-cappable and magic cappable
                            if (elementChosen.HasAvailablePopulation() == false)
                            {
                                m_chooserWidget.SignalWaitingForPopCap(elementChosen);
                            }
                        }
                    }
                    else
                    {
                        if (m_isCursorOverUI == false)
                        {
                            elementChosen.SignalInvalidLocation();
                        }
                    }
                }
                else
                {
                    // Unaffordable branch: the card stays on the cursor, and feedback is given
                    // only when the pointer is not over UI.
                    m_currentCursor.SetCardVisibility(true);
                    if (m_isCursorOverUI == false)
                    {
                        elementChosen.SignalCannotBePlayed();
                        if (elementChosen.HasAvailablePopulation() == false)
                        {
                            m_chooserWidget.SignalWaitingForPopCap(elementChosen);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A repair card on a highlighted tower repairs it and spends its cost here, then
        /// InvokeCard still runs for every card. OnUse runs only for the local player's god.
        /// </summary>
        private void _invokeCard(ChooserWidgetElement elementChosen, Vector3 spawnPos)
        {

            if (elementChosen.Data.IsRepairTower && m_towerHighlightedWhenGizmoInvoked != null)
            {
                m_towerHighlightedWhenGizmoInvoked.Repair();
                m_god.SpendMagic(m_god.SpawnCost(elementChosen.Data));
            }

            m_god.InvokeCard(elementChosen.Data, spawnPos);

            if (m_god.IsLocalPlayer())
            {
                elementChosen.OnUse();
            }
        }

        /// <summary>
        /// Per-frame preview of whether the selected card can go at the cursor. Unlike
        /// _onSpawnChoiceMade it does not handle unclaimed-region cards, and in a region owned by
        /// another god only SpawnAnywhere cards pass. A failed tower check shows the invalid footer
        /// and blocker radii as a side effect.
        /// </summary>
        private bool _canSpawnCardAtCursor(ChooserWidgetElement card)
        {
            if (UnitViewerState.InUnitViewer)
            {
                return true;
            }

            if (card == null)
            {
                return false;
            }

            Vector3 spawnPos = m_currentCursor.GetPosition();
            if (m_chooserWidget.GetSpawnableSelection().HasSpawnOption(ChooserWidgetElementData.SpawnOptions.OnlySpawnOnNavMesh))
            {
                NavMeshHit navMeshHit;
                if (UnityEngine.AI.NavMesh.SamplePosition(spawnPos, out navMeshHit, MAX_NAVMESH_RADIUS, PathUtil.FilterSmallWalkable))
                {
                    spawnPos = navMeshHit.position;
                }
            }
            Region region = RegionManager.Instance.GetRegionUnderPoint(spawnPos);

            if (region == null)
            {
                return false;
            }

            if (region.OwnerGod == null || region.OwnerGod == m_god)
            {
                if (Entity.IsA(card.Data.EntityType, EntityType.Tower) && !_checkTowerValidity(spawnPos, card.Data.FootprintRange))
                {
                    m_currentCursor.ShowInvalidFooter();
                    return false;
                }
                else
                {
                    return card.CanBePlayed(m_hitGameObject);
                }
            }
            else
            {
                return card.HasSpawnOption(ChooserWidgetElementData.SpawnOptions.SpawnAnywhere) && card.CanBePlayed(m_hitGameObject);
            }
        }

        /// <summary>
        /// A 3D widget stands alone in the scene. A 2D one is parented under the HUD canvas,
        /// keeping its local layout because worldPositionStays is false. In non-VR the hardware
        /// cursor is blanked, and the widget is hidden for spectators.
        /// </summary>
        private void _setupChooserWidget()
        {
            GameObject widgetObject = null;
            if (PlatformSettings.ChooserWidget3D)
            {
                widgetObject = Instantiate(ChooserWidgetPrefabVR);
                DontDestroyOnLoad(widgetObject);
            }
            else
            {
                widgetObject = Instantiate(ChooserWidgetPrefab2D);
                DontDestroyOnLoad(widgetObject);
                Transform canvas = HUDController.Instance.transform;
                if (canvas != null)
                {
                    widgetObject.transform.SetParent(canvas, false);
                }
            }
            if (!m_isVR)
            {
                Cursor.SetCursor(BootstrapMainUI.Instance.BlankCursor2DTexture, m_cursorHotspot, CursorMode.Auto);
            }
            if (m_god.IsSpectator())
            {
                widgetObject.SetActive(false);
            }
            m_chooserWidget = widgetObject.GetComponent<ChooserWidget>();
            m_chooserWidget.SetDataProvider(this);
            m_chooserWidget.OnItemSelected += _onChooserWidgetItemChanged;
        }

        private void _destroyChooserWidget()
        {
            if (m_chooserWidget)
            {
                Destroy(m_chooserWidget.gameObject);
                m_chooserWidget = null;
            }
        }

        /// <summary>
        /// The indicator starts 10 units above the player, turned 90 degrees about X, and hidden.
        /// The scene must contain a Map.
        /// </summary>
        private void _setupRadiusIndicator()
        {
            Map map = FindObjectOfType<Map>();
            GameObject radiusObject = Instantiate(map.Config.RadiusIndicatorPrefab);
            DontDestroyOnLoad(radiusObject);
            radiusObject.transform.position = transform.position + new Vector3(0.0f, 10.0f, 0.0f);
            radiusObject.transform.rotation = Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
            m_radiusIndicator = radiusObject.GetComponent<RadiusIndicator>();
            m_radiusIndicator.Hide();
        }

        private void _findCameraController(float cameraRadius, bool initNonVRPosition = true)
        {
            m_controllerLogic.FindCameraController(initNonVRPosition, cameraRadius);
        }

        /// <summary>
        /// Leaving Spectating hides the spectator HUD. Entering Spectating runs the spectate setup
        /// each time it is set, even when already Spectating.
        /// </summary>
        private void _setState(PlayerState newState)
        {
            if (m_state == PlayerState.Spectating && newState != PlayerState.Spectating)
            {
                if (m_hudController != null)
                {
                    m_hudController.HideSpectatorHud();
                }
            }

            m_state = newState;
            switch (m_state)
            {
                case PlayerState.Spectating:
                    {
                        RefreshTooltips();
                        _playerEnteringSpectateState();
                    }
                    break;
                case PlayerState.InRealm:
                    {
                        RefreshTooltips();
                    }
                    break;
            }
        }

        private void _updatePreparingForWar()
        {
        }

        private void _updateStateWaitingToBeReady()
        {
        }

        /// <summary>
        /// Non-VR: the slot keys 1 to 8 and the cycle keys act on key release, one step per press.
        /// VR: right-stick left and right cycle on the press edge, and holding the stick click
        /// keeps the card on the cursor.
        /// </summary>
        private void _updateChooserWidgetSelection()
        {

            if (m_controllerLogic.CameraController.DisableVR)
            {
                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot1)))
                {
                    m_chooserWidget.SelectCardInSlot(1);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot2)))
                {
                    m_chooserWidget.SelectCardInSlot(2);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot3)))
                {
                    m_chooserWidget.SelectCardInSlot(3);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot4)))
                {
                    m_chooserWidget.SelectCardInSlot(4);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot5)))
                {
                    m_chooserWidget.SelectCardInSlot(5);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot6)))
                {
                    m_chooserWidget.SelectCardInSlot(6);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot7)))
                {
                    m_chooserWidget.SelectCardInSlot(7);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.Slot8)))
                {
                    m_chooserWidget.SelectCardInSlot(8);
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CycleSelectionBackward)))
                {
                    m_chooserWidget.CycleBackward();
                }

                if (Input.GetKeyUp(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CycleSelectionForward)))
                {
                    m_chooserWidget.CycleForward();
                }
            }
            else
            {
                bool leftArrowPressed = m_controllerLogic.IsRightStickPressed(ControllerLogic.StickButtons.Left);
                bool rightArrowPressed = m_controllerLogic.IsRightStickPressed(ControllerLogic.StickButtons.Right);
                bool upArrowPressed = m_controllerLogic.IsRightStickPressed(ControllerLogic.StickButtons.Up);
                bool downArrowPressed = m_controllerLogic.IsRightStickPressed(ControllerLogic.StickButtons.Down);
                bool clickArrowPressed = m_controllerLogic.IsRightStickPressed(ControllerLogic.StickButtons.Pressed);

                if (leftArrowPressed && m_rightThumbstickLeft == false)
                {
                    m_chooserWidget.CycleBackward();
                }
                if (rightArrowPressed && m_rightThumbstickRight == false)
                {
                    m_chooserWidget.CycleForward();
                }

                if (clickArrowPressed)
                {
                    m_currentCursor.SetCardVisibility(true);
                }

                m_rightThumbstickLeft = leftArrowPressed;
                m_rightThumbstickRight = rightArrowPressed;
                m_rightThumbstickUp = upArrowPressed;
                m_rightThumbstickDown = downArrowPressed;
            }
        }

        /// <summary>
        /// Cancels any deferred pause reopen. In VR, an alarm-only pause scroll is closed and the
        /// alarm flag cleared so a new invitation can push a new page. The widget is closed and the
        /// cursor and indicator hidden if they exist.
        /// </summary>
        private void _playerEnteringSpectateState()
        {
            m_flagToBringUpPauseMenu = false;
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                HUDController.Instance.SwapToSpectate();
            }
            else
            {
                if (m_vrAlarmPageAdded && m_mainPausePageAdded == false)
                {
                    _closePauseAndGoBackToGame();
                }

                m_vrAlarmPageAdded = false;
            }

            if (m_chooserWidget != null)
            {
                m_chooserWidget.Close();
            }

            if (m_currentCursor)
            {
                m_currentCursor.Hide();
            }

            if (m_radiusIndicator)
            {
                m_radiusIndicator.Hide();
            }
        }

        /// <summary>
        /// Plays the selection feedback for the new card, or none for null, and shows it on the
        /// cursor. The cursor must exist.
        /// </summary>
        private void _onChooserWidgetItemChanged(ChooserWidgetElement newSelection, bool skipAudio = false)
        {
            if (newSelection)
            {
                newSelection.SignalSelected(true, false, skipAudio);
            }

            m_currentCursor.SetActiveSelection(newSelection);
        }

        private void _checkGameCursorState()
        {
        }

        /// <summary>
        /// Magic text updates even while paused. The ready button takes the pointer only when the
        /// widget is closed, and a held action presses it once. Otherwise each press makes at most
        /// one spawn attempt, and the first release after m_waitingOnMouseUp is set only clears
        /// that flag.
        /// </summary>
        private void _updateStateMainGameplay()
        {
            _updateCursorMagicText();

            if (GameManager.Instance != null && GameManager.Instance.Paused)
            {
                return;
            }

            if (m_chooserWidget == null)
            {
                return;
            }

            _updateChooserWidgetSelection();

            bool isActionDown = _isActionPressed();
            if (isActionDown == false)
            {
                m_canPressReadyAgain = true;
            }

            if (m_readyButton && m_readyButton.gameObject.activeSelf && m_chooserWidget.IsClosed())
            {
                if (m_readyButton.RayIntersects(GetInputPointerRay()))
                {
                    m_hoveringOverReady = true;
                    m_currentCursor.Hide();

                    if (isActionDown)
                    {
                        if (m_canPressReadyAgain)
                        {
                            m_readyButton.Press();
                            GameManager.Instance.GodPressedReadyButton();
                            m_canPressReadyAgain = false;
                        }
                    }
                }
                else
                {
                    m_hoveringOverReady = false;
                }
            }
            else
            {
                m_hoveringOverReady = false;
            }

            if (isActionDown)
            {
                m_actionDown = true;

                if (!m_havePressedButton)
                {
                    m_havePressedButton = true;
                    // In VR a press whose pointer is on layer 8, the widget, selects cards instead
                    // of spawning. In non-VR every first press tries to spawn.
                    if (m_hitGameObject == null || m_hitGameObject.layer != 8 || !m_isVR)
                    {
                        ChooserWidgetElement selection = m_chooserWidget.GetSpawnableSelection();

                        if (selection != null)
                        {
                            _onSpawnChoiceMade(selection);
                        }
                    }
                }
            }
            else if (m_actionDown) // Action is up; we require it to be unpressed completely since mouse input takes priority in the "CurrentlyDominantInput", and that causes us to not re-press the button until we let go of the mouse
            {
                if (m_waitingOnMouseUp)
                {
                    m_waitingOnMouseUp = false;
                }
                else
                {
                    m_actionDown = false;
                    m_havePressedButton = false;
                }
            }
        }

        /// <summary>
        /// Opens or closes the 3D widget, raycasts the pointer, positions and shows the cursor, and
        /// handles widget card and button hits. While paused the 3D widget is forced closed and no
        /// raycast runs.
        /// </summary>
        private void _updateChooserWidgetStatus()
        {
            if (m_god.IsSpectator() || m_chooserWidget == null)
            {
                return;
            }

            bool gamePaused = false;

            if (GameManager.Instance)
            {
                gamePaused = GameManager.Instance.Paused;
            }

            // Control Open and Close
            if (PlatformSettings.ChooserWidget3D)
            {
                bool chooserWidgetPressed = _isChooserWidgetControlPressed();
                bool needToOpen = chooserWidgetPressed && !gamePaused;
                // Example: holding the control opens the widget on the press frame. Pausing closes
                // it, and after unpausing it stays closed until the control is released and
                // pressed again.
                bool needToClose = (!chooserWidgetPressed || gamePaused) && m_chooserWidget.IsClosedOrClosing() == false;

                if (needToOpen)
                {
                    if (m_chooserWidget.IsClosedOrClosing())
                    {
                        if (m_chooserButtonPressedLastFrame == false)
                        {
                            m_chooserWidget.Open(m_currentCursor.GetPosition());
                            m_currentCursor.SetCardVisibility(false);
                        }
                    }
                }
                else if (needToClose)
                {
                    m_chooserWidget.Close();
                    m_currentCursor.SetCardVisibility(true);
                }

                m_chooserButtonPressedLastFrame = chooserWidgetPressed;
            }

            if (gamePaused)
            {
                return;
            }

            m_hitGameObject = null;

            RaycastHit hit;

            if (m_isVR)
            {
                bool widgetActive = m_chooserWidget.IsClosedOrClosing() == false;

                // The table mesh and layer bit 25 are always included; the widget layer is added
                // only while the widget is open so closed cards cannot be hit.
                int chooserWidgetLayerMask = s_tableMeshLayer | (1 << 25);

                if (widgetActive)
                {
                    chooserWidgetLayerMask = chooserWidgetLayerMask | s_chooserWidgetLayer;
                }

                int inputRaycastLayers = widgetActive ? (InputRaycastLayers.value | s_chooserWidgetLayer) : InputRaycastLayers.value;

                Ray ray = GetInputPointerRay();
                // The fallback raycast runs only when the first misses, and hit then holds
                // whichever succeeded. Missing both hides the cursor.
                if (Physics.Raycast(ray, out hit, MAX_GROUND_SEEK, chooserWidgetLayerMask) == false //no chooser card but no terrain
                    && Physics.Raycast(ray, out hit, MAX_GROUND_SEEK, inputRaycastLayers) == false) //no chooser card but no spawnable layer including terrain
                {
                    m_currentCursor.Hide();
                    return;
                }

                m_hitGameObject = hit.collider.gameObject;

                // Pointing at the widget's own background hides the cursor.
                if (m_hitGameObject == m_chooserWidget.Background)
                {
                    m_currentCursor.Hide();
                    return;
                }

                m_currentCursor.Show();
            }
            else
            {
                // Non-VR uses one raycast. Over UI the cursor hides but m_hitGameObject is still
                // recorded.
                int chooserWidgetLayerMask = s_tableMeshLayer | (1 << 25);

                if (Physics.Raycast(GetInputPointerRay(), out hit, MAX_GROUND_SEEK, chooserWidgetLayerMask) == false)
                {
                    m_currentCursor.Hide();
                    _disableTargettingIndicator();
                    return;
                }

                if (m_isCursorOverUI == true)
                {
                    m_currentCursor.Hide();
                    _disableTargettingIndicator();
                }
                else
                {
                    m_currentCursor.Show();
                }

                m_hitGameObject = hit.collider.gameObject;
            }

            bool isActionPressed = _isActionPressed();

            // On the widget layer the cursor sticks to the hit point facing out of the widget.
            // Hovering a card highlights it, and a fresh action press selects it. In VR a fresh
            // press on the swap, undo or info controls triggers them instead.
            if (m_hitGameObject.layer == 8)
            {
                m_currentCursor.SetChooserWidgetHighlighted(true, m_chooserWidget.transform.forward);

                m_currentCursor.transform.position = hit.point;

                m_currentCursor.MPCursor.transform.forward = -hit.collider.gameObject.transform.forward;

                ChooserWidgetElementVisualsVR chooserVisuals = m_hitGameObject.GetComponent<ChooserWidgetElementVisualsVR>();

                if (chooserVisuals != null)
                {
                    ChooserWidgetElement card = chooserVisuals.Card;
                    ChooserWidget chooser = card.GetComponentInParent<ChooserWidget>();
                    chooser.HighlightCard(card);
                    m_currentCursor.SetValid();

                    if (isActionPressed && !m_chooserActionLastFrame)
                    {
                        chooser.SelectCard(card);
                    }
                }
                else
                {
                    if (m_isVR && isActionPressed && !m_chooserActionLastFrame)
                    {
                        ChooserWidgetVR chooser = (ChooserWidgetVR)m_chooserWidget;
                        if (m_chooserWidget.UnitSwapButton != null && m_hitGameObject == m_chooserWidget.UnitSwapButton)
                        {
                            m_chooserWidget.SwapModeButtonPressed();
                        }
                        else if (m_chooserWidget.IsHitObjectUndoButton(m_hitGameObject))
                        {
                            m_chooserWidget.UndoCardSwap(m_hitGameObject);
                        }
                        else if (m_hitGameObject == chooser.InfoButtonParent)
                        {
                            chooser.ToggleInfoButton();
                        }
                    }

                    m_chooserWidget.HighlightCard(null);
                }
            }
            else if (m_isCursorOverUI == false)
            {
                m_chooserWidget.HighlightCard(null);
                bool isValidPosition = _updateCursorValidity();
                _updateCursorTargetIndicator(isValidPosition);

                m_currentCursor.transform.position = hit.point;
                m_currentCursor.SetChooserWidgetHighlighted(false, m_chooserWidget.transform.forward);
            }

            m_chooserActionLastFrame = isActionPressed;
        }

        void _updateCursorMagicText()
        {
            if (m_god.IsSpectator())
            {
                return;
            }

            m_currentCursor.SetMagicText(m_god.MagicPool);
        }

        /// <summary>
        /// Combines three checks, each with its own cursor visual: on navmesh, spawnable at the
        /// cursor, and affordable. Example: on the mesh and spawnable but unaffordable shows a
        /// valid cursor with invalid magic and returns false, which turns the targeting arc off.
        /// </summary>
        private bool _updateCursorValidity()
        {
            if (m_god.IsSpectator())
            {
                return false;
            }

            Vector3 position = m_currentCursor.GetPosition();
            bool validPosition = true;

            NavMeshHit navMeshHit;
            if (UnityEngine.AI.NavMesh.SamplePosition(position, out navMeshHit, MAX_NAVMESH_RADIUS, PathUtil.FilterSmallWalkable) == false)
            {
                validPosition = false;
            }

            ChooserWidgetElement card = m_chooserWidget.GetSpawnableSelection();

            if (validPosition && _canSpawnCardAtCursor(card))
            {
                m_currentCursor.SetValid();
            }
            else
            {
                m_currentCursor.SetInvalid();
                validPosition = false;
            }

            if (card != null && card.CanPlayerAfford())
            {
                m_currentCursor.SetMagicValidity(true);
            }
            else
            {
                m_currentCursor.SetMagicValidity(false);
                validPosition = false;
            }

            return validPosition;
        }

        /// <summary>
        /// Only during war preparation or in the unit viewer, with a tower card selected. A
        /// projectile tower in a valid spot shows its firing arc toward the best target and marks
        /// each targeted tower. Every other case hides the arc, sightblock display and markers.
        /// </summary>
        private void _updateCursorTargetIndicator(bool canSpawn)
        {
            ChooserWidgetElement card = m_chooserWidget.GetSpawnableSelection();
            if (UnitViewerState.InUnitViewer || GameManager.Instance.GameState == GameManager.State.PrepareForWar)
            {
                if (card != null && Entity.IsA(card.Data.EntityType, EntityType.Tower))
                {
                    // The first entry of EntityPrefabs is taken as the tower to preview.
                    Tower tower = card.Data.EntityPrefabs[0] as Tower;

                    //Adding in the sightblocking area for the towers.
                    if (tower.GetSightblockCollider() != null)
                    {
                        m_currentCursor.EnableSightblockCollider(true);
                        m_currentCursor.SetSightblockColliderValues(tower.GetSightblockCollider());
                    }

                    ProjectileTower projectileTower = tower as ProjectileTower;

                    if (projectileTower == null || canSpawn == false)
                    {
                        _disableTargettingIndicator();
                        return;
                    }

                    if (m_hasDisabledArc)
                    {
                        m_currentCursor.ShowTargettingIndicator();
                        m_hasDisabledArc = false;
                    }

                    Vector3 cursorPoint = m_currentCursor.GetPosition();

                    // The result is a sorted list keyed by (score, entity) pairs. The first key's
                    // value is the chosen aim target, and every value is marked as a valid target.
                    var sortedList = EntityUtil.GetBestTargetsForProjectileTower(
                        cursorPoint,
                        projectileTower,
                        entity => _checkTowerTarget(entity),
                        God
                    );

                    // The firing height offset is added only after the target search, so targets
                    // are chosen from ground level.
                    cursorPoint.y += projectileTower.GetVerticalFiringOffset();
                    m_currentCursor.SetTargettingIndicatorTarget(cursorPoint, sortedList.Count >= 1 ? sortedList[sortedList.Keys[0]] : null, projectileTower.GetProjectile());

                    // A tower-targeting tower with no reachable target shows the sightblocked
                    // marker.
                    if (sortedList.Count == 0 && projectileTower.Target == ProjectileTower.TargetType.Tower)
                    {
                        m_currentCursor.ShowSightblocked();
                    }

                    else
                    {
                        m_currentCursor.HideSightBlocked();
                    }

                    foreach (KeyValuePair<KeyValuePair<float, Entity>, Entity> pair in sortedList)
                    {
                        if (pair.Value.IsA(EntityType.Tower))
                        {
                            ((Tower)pair.Value).ShowValidTargetIndicator();
                        }
                    }

                    // Hides markers on towers targeted last frame that are no longer in the list,
                    // skipping destroyed ones.
                    for (int i = 0; i < m_previousTargetTowers.Count; i++)
                    {
                        Entity entity = m_previousTargetTowers[i];
                        if (entity && !entity.IsDestroyed() && !sortedList.ContainsValue(entity) && entity.IsA(EntityType.Tower))
                        {
                            ((Tower)entity).HideValidTargetIndicator();
                        }
                    }
                    m_previousTargetTowers = sortedList.Values.ToList();
                    return;
                }
            }
            m_currentCursor.HideSightBlocked();
            m_currentCursor.EnableSightblockCollider(false);
            _disableTargettingIndicator();
        }

        /// <summary>
        /// A target must be targetable, not immune to projectiles, and active.
        /// </summary>
        private bool _checkTowerTarget(Entity entity)
        {
            UnitKeywordStats keywordStats = entity.CurrentKeywordStats;
            return entity.Targetable && !keywordStats.UntargetableByProjectiles && entity.gameObject.activeSelf == true;
        }

        private void _hidePreviousTowerTargets()
        {
            for (int i = 0; i < m_previousTargetTowers.Count; i++)
            {
                if (m_previousTargetTowers[i] != null && !m_previousTargetTowers[i].IsDestroyed())
                {
                    Tower tower = m_previousTargetTowers[i] as Tower;

                    if (tower != null)
                    {
                        tower.HideValidTargetIndicator();
                    }
                }
            }
        }

        /// <summary>
        /// Runs only on a change from shown to hidden, then hides the arc, the sightblocked marker
        /// and last frame's target markers.
        /// </summary>
        private void _disableTargettingIndicator()
        {
            if (m_hasDisabledArc == false)
            {
                m_currentCursor.HideTargettingIndicator();
                m_hasDisabledArc = true;
                m_currentCursor.HideSightBlocked();
                _hidePreviousTowerTargets();

            }
        }

        // Swaps the 2D mouse cursor depending on what it is over
        private void _updateCursorUIState()
        {
            // Only the non-VR mouse cursor needs to be swapped here
            if (m_isVR)
            {
                return;
            }

            if (m_state != PlayerState.MainGameplay)
            {
                return;
            }

            if (m_hudController == null)
            {
                return;
            }

            if (GameManager.Instance.GameState == GameManager.State.Results)
            {
                return;
            }

            if ((m_god != null && m_god.State == God.GodState.WaitingToPlay)
                || (!UnitViewerState.InUnitViewer && m_chooserWidget.InSwapMode))
            {
                return;
            }

            CursorState oldState = m_cursorState;
            // Doing the cursor check every frame and every time it's not valid ends up causing framerate issues, so just do it when we have to
            m_isCursorOverUI = false;

            GraphicRaycaster cursorRaycaster = m_hudController.gameObject.GetComponent<GraphicRaycaster>();
            s_pointerEventData.position = Input.mousePosition;
            s_results.Clear();

            cursorRaycaster.Raycast(s_pointerEventData, s_results);

            //Chat panel needs to be interactable, so this causes the move thumbstick to move the mouse around it
            //just like the main HUD. ChatController exists only for multiplayer matches.
            if (ChatController.HasInstance)
            {
                ChatController.Instance.GetGraphicRaycaster().Raycast(s_pointerEventData, s_results);
            }

            // Any UI hit makes the cursor opaque and counts as over UI.
            if (s_results.Count > 0)
            {
                m_isCursorOverUI = true;
                m_cursorState = CursorState.Opaque;
            
                if (oldState != m_cursorState)
                {
                    _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
                }

            }
            else // The cursor isn't over the HUD, so check what it hits in the world
            {
                // A hit on these world layers is treated like UI: opaque cursor, no spawning.
                const int INTERSECTION_LAYERS = 1568;
                RaycastHit hit;
                Ray ray = GetInputPointerRay();
                if (Physics.Raycast(ray, out hit, MAX_GROUND_SEEK, INTERSECTION_LAYERS) == true)
                {
                    m_isCursorOverUI = true;
                    m_cursorState = CursorState.Opaque;
                    if (oldState != m_cursorState)
                    {
                        _swapCursor(BootstrapMainUI.Instance.Cursor2DTexture);
                    }

                }
                else
                {
                    // Over the table mesh the hardware cursor is blanked because the 3D GameCursor
                    // shows there. Missing everything shows the transparent cursor.
                    int cursorIntersectionLayers = s_tableMeshLayer;
                    Ray cursorRay = GetInputPointerRay();
                    if (Physics.Raycast(ray, out hit, MAX_GROUND_SEEK, cursorIntersectionLayers) == false)
                    {
                        m_cursorState = CursorState.Transparent;
                        if (oldState != m_cursorState)
                        {
                            _swapCursor(BootstrapMainUI.Instance.TransparentCursor2DTexture);
                        }
                    }
                    else
                    {
                        m_cursorState = CursorState.Blank;
                        if (oldState != m_cursorState)
                        {
                            _swapCursor(BootstrapMainUI.Instance.BlankCursor2DTexture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: placing a range 1.5 tower next to a landed own tower with footprint 1 is
        /// refused if the centres are within 2.5. A tower that has not landed is measured on XZ
        /// only, so its height does not matter. With no blockers the ground ring is checked
        /// instead.
        /// </summary>
        private bool _checkTowerValidity(Vector3 spawnPos, float range)
        {
            for (int i = 0; i < m_problemTowers.Count; i++)
            {
                m_problemTowers[i].HideInRangeRadius();
            }

            List<Entity> affected = EntityManager.Instance.GetEntitiesOfGod(m_god, EntityType.Tower, tower =>
            {
                if (!(tower as Tower).HasLanded())
                {
                    return MathUtil.WithinDistanceXZ(spawnPos, tower.GetPos(), range + tower.CurrentBattleStats.FootprintRange);
                }
                return MathUtil.WithinDistance(spawnPos, tower.GetPos(), range + tower.CurrentBattleStats.FootprintRange);
            });
            if (affected.Count == 0)
            {
                return _checkTowerRaycast(spawnPos, range, AllowedTowerHeightDifferential);
            }

            m_problemTowers.Clear();
            for (int i = 0; i < affected.Count; i++)
            {
                Tower tower = (Tower)affected[i];
                tower.ShowInRangeRadius();
                m_problemTowers.Add(tower);
            }
            return false;
        }

        /// <summary>
        /// Caches the first PointsOfInterest found. If none is found, the search runs again on the
        /// next call.
        /// </summary>
        public PointsOfInterest GetPointsOfInterest()
        {
            if (m_pointsOfInterest != null)
            {
                return m_pointsOfInterest;
            }

            return m_pointsOfInterest = FindObjectOfType<PointsOfInterest>();
        }

        /// <summary>
        /// radius holds the 45-degree step in radians. Example: spawn (10,2,5), range 2. Step 0
        /// casts down from (12,22,5) and step 2 from (10,22,7), and each must hit the table mesh
        /// within acceptableHeightDifference of y 2. A miss or a bigger gap fails at once.
        /// </summary>
        private bool _checkTowerRaycast(Vector3 spawnPos, float range, float acceptableHeightDifference)
        {
            float radius = 45 * Mathf.Deg2Rad;

            for (int i = 0; i < 8; i++)
            {
                float x = spawnPos.x + range * Mathf.Cos(radius * i);
                float z = spawnPos.z + range * Mathf.Sin(radius * i);
                Vector3 checkPoint = spawnPos;
                checkPoint.x = x;
                checkPoint.z = z;

                // Need to offset the start so it doesn't cast from underneath the terrain
                checkPoint.y = checkPoint.y + 20;

                RaycastHit hit;

                if (Physics.Raycast(checkPoint, Vector3.down, out hit, MAX_GROUND_SEEK, s_tableMeshLayer))
                {
                    if (Mathf.Abs(hit.point.y - spawnPos.y) < acceptableHeightDifference)
                    {
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Has no effect in VR mode.
        /// </summary>
        private void _swapCursor(UnityEngine.Texture2D texture)
        {
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                Cursor.SetCursor(texture, m_cursorHotspot, CursorMode.Auto);
            }
        }

        #region Mask

        /// <summary>
        /// The achievement fires only when the index actually changes, but the mask is reloaded and
        /// the profile saved on every call.
        /// </summary>
        public void SetNewMask(int index)
        {
            if (m_personalMaskIndex != index)
            {
                AchievementManager.Instance.FireMaskChanged();
            }
            m_personalMaskIndex = index;
            _loadMask();
            PlayerProfile.CurrentPlayer.MaskIndex = m_personalMaskIndex;
            PlayerProfile.CurrentPlayer.SaveAllSettings();
        }

        public int CurrentPersonalMaskIndex()
        {
            return m_personalMaskIndex;
        }

        /// <summary>
        /// Replaces the current avatar mask with a new, inactive instance parented at the player's
        /// origin. MaskList must hold at least one entry.
        /// </summary>
        protected override void _loadMask()
        {
            if (m_avatarMask != null)
            {
                GameObject.Destroy(m_avatarMask);
                m_avatarMask = null;
            }

            GameObject maskPrefab;

            if (m_personalMaskIndex < MaskList.MaskList.Count)
            {
                maskPrefab = MaskList.MaskList[m_personalMaskIndex].MaskPrefab;
            }
            else
            {
                maskPrefab = MaskList.MaskList[0].MaskPrefab;
            }

            m_avatarMask = GameObject.Instantiate(maskPrefab);
            m_avatarMask.transform.parent = transform;
            m_avatarMask.transform.localPosition = Vector3.zero;
            m_avatarMask.SetActive(false);
        }

        #endregion

        /// <summary>
        /// The pool is truncated for display. Example: 12.9 magic shows "12", and the text is
        /// rewritten only when that whole number changes.
        /// </summary>
        private void _updateMagicText()
        {
            int newCount = 0;

            if (m_god != null)
            {
                newCount = (int)m_god.MagicPool;
            }

            if (m_magicText != null && m_lastMagic != newCount)
            {
                m_magicText.text = newCount.ToString();
                m_lastMagic = newCount;
            }
        }

        /// <summary>
        /// Non-VR only. Requires a god, whose seat number picks the default camera.
        /// </summary>
        private void _setDefaultCameraForNonVR()
        {
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                m_playerControllerLogic.SetDefaultNonVRCamera(m_god.SeatNumber);
            }
        }

        /// <summary>
        /// On Oculus a gamepad clears the hands flag and a Touch controller sets it. Other active
        /// controllers leave it unchanged.
        /// </summary>
        private void _updateLastOculusControl()
        {
            if (m_controllerLogic.ControllerPlatform == ControllerSetup.ControllerPlatform.Oculus)
            {
                LastOculusControlMethod = OVRInput.GetActiveController();

                if (LastOculusControlMethod == OVRInput.Controller.Gamepad)
                {
                    m_isUsingHands = false;
                }
                else if ((LastOculusControlMethod == OVRInput.Controller.LTouch) ||
                         (LastOculusControlMethod == OVRInput.Controller.RTouch))
                {
                    m_isUsingHands = true;
                }
            }
        }

        public void SetUpControllerSettings()
        {
            m_controllerLogic.SetUpControllers();
        }

        #region Audio Controls

        //Used for the UI controllers

        private void _onAudioButtonPressed(Controller source, PaperScroll pauseScroll)
        {
            if (pauseScroll != null)
            {
                if (m_audioSettingsController != null)
                {
                    GameObject.Destroy(m_audioSettingsController.gameObject);
                }

                m_audioSettingsController = GameObject.Instantiate(ControllerManager.Instance.Controllers.AudioSettingsController);
                m_audioSettingsHandler = new AudioSettingsHandlers(m_audioSettingsController);

                m_audioSettingsController.AddEventHandler(AudioSettingsController.Event.BackPressed, c => _onAudioBackButtonPressed(c, pauseScroll));
                m_audioSettingsController.AddEventHandler(AudioSettingsController.Event.VoiceSettingsButtonPressed, c => { _onVoiceSettingsPressed(c, pauseScroll); });

                pauseScroll.PushPage(m_audioSettingsController);
            }
        }

        private void _onAudioBackButtonPressed(Controller source, PaperScroll pauseScroll)
        {
            LocalSettings.SaveSettings();
            pauseScroll.PopPage();
        }

        //Voice Settings

        private void _onVoiceSettingsPressed(Controller source, PaperScroll pauseScroll, Action backPressedCallback = null)
        {
            if (pauseScroll != null)
            {
                if (m_voiceSettingsController != null)
                {
                    GameObject.Destroy(m_voiceSettingsController);
                }

                m_voiceSettingsController = GameObject.Instantiate(ControllerManager.Instance.Controllers.VoiceSettingsController);

                m_voiceSettingsController.AddEventHandler(VoiceSettingsController.Event.BackPressed, c => _onVoiceBackButtonPressed(source, pauseScroll));
                m_voiceSettingsController.AddEventHandler(VoiceSettingsController.Event.MuteMePressed, _onMuteMePressed);
                m_voiceSettingsController.AddEventHandler(VoiceSettingsController.Event.PushToTalkPressed, _onPushToTalkPressed);

                pauseScroll.PushPage(m_voiceSettingsController);
            }
        }


        /// <summary>
        /// Applies the mute flag stored in the profile's voice settings, not a value carried by the
        /// event.
        /// </summary>
        private void _onMuteMePressed(Controller source)
        {
            God.MuteSelf(PlayerProfile.CurrentPlayer.VoiceSettings.m_muteSelf);
        }

        private void _onPushToTalkPressed(Controller source)
        {
            m_controllerLogic.PushToTalkChanged();
        }

        private void _onVoiceBackButtonPressed(Controller source, PaperScroll pauseScroll)
        {
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            pauseScroll.PopPage();
        }

        #endregion

        /// <summary>
        /// The back action runs the optional callback first, then pops the top page of the same
        /// scroll.
        /// </summary>
        public void OnPlayersPressed(Controller source, PaperScroll pauseScroll, Action backPressedCallback = null)
        {
            if (pauseScroll != null)
            {
                PlayersInArenaController arena = GameObject.Instantiate(ControllerManager.Instance.Controllers.PlayersInArenaController);
                arena.AddEventHandler(PlayersInArenaController.Event.BackButtonPressed, c =>
                {
                    if (backPressedCallback != null)
                    {
                        backPressedCallback();
                    }
                    _onGenericBackRequested(source, pauseScroll);
                });
                arena.Init(pauseScroll);
            }
        }

        /// <summary>
        /// Each sub-menu button opens its page on the same scroll. Back runs the optional callback,
        /// then pops this page.
        /// </summary>
        public void OnSettingsNavigationPressed(Controller source, PaperScroll pauseScroll, Action backPressedCallback = null)
        {
            if (pauseScroll != null)
            {
                SettingsNavigationController settingsNav = GameObject.Instantiate(ControllerManager.Instance.Controllers.SettingsNavigationControllerArena);
                settingsNav.AddEventHandler(SettingsNavigationController.Event.BackPressed, c =>
                {
                    if (backPressedCallback != null)
                    {
                        backPressedCallback();
                    }
                    _onGenericBackRequested(source, pauseScroll);
                });
                settingsNav.AddEventHandler(SettingsNavigationController.Event.AudioButtonPressed, c => { _onAudioButtonPressed(source, pauseScroll); });
                settingsNav.AddEventHandler(SettingsNavigationController.Event.LanguagesButtonPressed, c => { _onLanguagePressed(source, pauseScroll); });
                settingsNav.AddEventHandler(SettingsNavigationController.Event.ControlsPressed, c => { _onControlsPressed(source, pauseScroll); });
                settingsNav.AddEventHandler(SettingsNavigationController.Event.CodexButtonPressed, c => { _onCodexPressed(source, pauseScroll); });
                settingsNav.AddEventHandler(SettingsNavigationController.Event.ComfortSettingsButtonPressed, c => { _onComfortSettingsPressed(source, pauseScroll); });


                pauseScroll.PushPage(settingsNav);
            }
        }
        private void _onGenericBackRequested(Controller source, PaperScroll pauseScroll)
        {
            pauseScroll.PopPage();
        }

        #region Comfort Settings
        /// <summary>
        /// The page starts from the profile's comfort settings and the proximity manager's global
        /// radius. Back runs the optional callback, then saves the profile and pops.
        /// </summary>
        private void _onComfortSettingsPressed(Controller source, PaperScroll pauseScroll, Action backPressedCallback = null)
        {
            if (pauseScroll != null)
            {

                ComfortSettingsController settingsScreen = null;

                settingsScreen = GameObject.Instantiate(ControllerManager.Instance.Controllers.ComfortSettingsController);

                ComfortSettingsData comfortSettings = PlayerProfile.CurrentPlayer.ComfortSettings;

                m_comfortSettingsHandler = new ComfortSettingsHandlers(settingsScreen);
                settingsScreen.SetTableOrbitIndex(comfortSettings.TableOrbitIndex);
                settingsScreen.SetMetresText(SingletonBehaviour<ProximityManager>.Instance.GlobalRadius);
                settingsScreen.SetControlMethodIndex(comfortSettings.ControlMethodIndex);
                settingsScreen.SetVignette(comfortSettings.m_vignetteOn);

                settingsScreen.AddEventHandler(ComfortSettingsController.Event.BackPressed, c =>
                {
                    if (backPressedCallback != null)
                    {
                        backPressedCallback();
                    }
                    _onComfortSettingsBackRequested(source, pauseScroll);
                });

                pauseScroll.PushPage(settingsScreen);

            }
        }

        private void _onComfortSettingsBackRequested(Controller source, PaperScroll pauseScroll)
        {
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            pauseScroll.PopPage();
        }

        #endregion

        #region Controls Menu

        // Used for the view/rebind controls screen
        private void _onControlsPressed(Controller source, PaperScroll pauseScroll)
        {
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                KeyMappingScreenController page = GameObject.Instantiate(ControllerManager.Instance.Controllers.ViewControlsMenu).GetComponent<KeyMappingScreenController>();
                page.AddEventHandler(KeyMappingScreenController.Event.BackButtonPressed, c => _onControlsBackPressed(c, pauseScroll));
                page.AddEventHandler(KeyMappingScreenController.Event.ApplyButtonPressed, c => _onControlsBackPressed(c, pauseScroll));
                page.Show();
                pauseScroll.PushPage(page);
            }
            else
            {
                ViewControlsMenuController page = GameObject.Instantiate(ControllerManager.Instance.Controllers.ViewControlsMenu).GetComponent<ViewControlsMenuController>();
                page.AddEventHandler(ViewControlsMenuController.Event.BackButtonPressed, c => _onControlsBackPressed(c, pauseScroll));

                page.Init(pauseScroll);
            }
        }

        private void _onControlsBackPressed(Controller source, PaperScroll scroll)
        {
            scroll.PopPage();
        }

        #endregion

        #region Language Menu

        // Used for the language selection screen
        private void _onLanguagePressed(Controller source, PaperScroll pauseScroll)
        {
            LanguageSettingsController page = GameObject.Instantiate(ControllerManager.Instance.Controllers.LanguageSettingsController);
            page.AddEventHandler(LanguageSettingsController.Event.BackPressed, c => _onLanguageBackPressed(c, pauseScroll));
            page.OnLanguageChange += _onLanguageChanged;
            pauseScroll.PushPage(page);
        }

        /// <summary>
        /// Switching language relocalizes all text at once. Saving waits until the page's back
        /// button.
        /// </summary>
        private void _onLanguageChanged(string newLang)
        {
            LocalizationManager.CurrentLanguage = newLang;
            LocalizationManager.RelocalizeAll();
        }

        private void _onLanguageBackPressed(Controller source, PaperScroll scroll)
        {
            LocalSettings.SaveSettings();
            scroll.PopPage();
        }

        #endregion

        #region Codex Menu

        // Used for the codex screen
        private CodexHandlers m_codexHandlers;
        /// <summary>
        /// Keeps the handlers built for the latest codex page; a new press replaces them. Back pops
        /// the page.
        /// </summary>
        private void _onCodexPressed(Controller source, PaperScroll pauseScroll)
        {
            CodexNavPageController page = GameObject.Instantiate(ControllerManager.Instance.Controllers.CodexNavController);
            page.AddEventHandler(CodexNavPageController.Event.BackButtonPressed, c => _onGenericBackRequested(c, pauseScroll));
            m_codexHandlers = new CodexHandlers(page, pauseScroll);

            page.SetupFromData(ControllerManager.Instance.MainCodexPage);

            pauseScroll.PushPage(page);
        }

        #endregion

        /// <summary>
        /// Starts from the default spot and, when obstacle avoidance is on, box-casts toward it.
        /// Candidates are tried in order: straight ahead from the camera, then from the right, the
        /// left and above an orbit centre just past that spot, stopping at the first one that
        /// passes. If none passes, position keeps the result of the last attempt.
        /// </summary>
        private static void _getPauseScrollPosition(out Vector3 position, out Quaternion rotation, out Vector3 localScale)
        {
            _getDefaultPauseScrollPosition(out position, out rotation, out localScale);
            PlatformSettings platformSettings = PlatformSettings;
            if (platformSettings.PauseScrollAvoidObstacles == false)
            {
                return;
            }

            float orbitTime = platformSettings.PauseScrollDistance;

            Vector3 physicsScale = SCROLL_BOX_SIZE * localScale.x;
            Vector3 cameraPos = Camera.main.transform.position;
            Vector3 right = Camera.main.transform.right;
            Vector3 dir = (position - cameraPos).normalized;

            if (_fixScrollPosition(cameraPos, physicsScale, dir, rotation, out position))
            {
                return;
            }

            Vector3 orbitCenter = position + dir;

            if (_fixScrollPosition(orbitCenter + right * orbitTime, physicsScale, -right, rotation, out position))
            {
                return;
            }

            if (_fixScrollPosition(orbitCenter - right * orbitTime, physicsScale, right, rotation, out position))
            {
                return;
            }

            if (_fixScrollPosition(orbitCenter + Vector3.up * orbitTime, physicsScale, Vector3.down, rotation, out position))
            {
                return;
            }
        }

        /// <summary>
        /// Example: distance 5, minimum 2. A box hit at 1.5 places the scroll 1.5 along the
        /// direction and returns false so the next candidate is tried. A hit at 3 places it at 3
        /// and succeeds, and no hit places it at the full 5.
        /// </summary>
        private static bool _fixScrollPosition(Vector3 camPos, Vector3 physicsScale, Vector3 camForward, Quaternion rotation, out Vector3 outPosition)
        {
            PlatformSettings platformSettings = PlatformSettings;
            float distance = platformSettings.PauseScrollDistance;
            LayerMask mask = platformSettings.PauseScrollCollisionLayers;
            outPosition = camPos + distance * camForward;
            RaycastHit hit;
            if (Physics.BoxCast(camPos, physicsScale * 0.5f, camForward, out hit, rotation, distance, mask))
            {
                outPosition = camPos + (hit.distance * camForward);
                return hit.distance >= platformSettings.PauseScrollMinDistance;
            }
            return true;
        }

        public ControllerSetup GetPlayerControllerSetup()
        {
            if (m_controllerLogic != null)
            {
                return m_controllerLogic.ControllerSetup;
            }
            return null;
        }

        /// <summary>
        /// Asks the spectator logic to refresh its forward control whenever that logic exists.
        /// </summary>
        public void SetSpectatorControllerLogicForwardDir(SpectatorControllerLogic.ForwardDirControl control)
        {
            if (m_spectatorControllerLogic != null)
            {
                ((SpectatorControllerLogic)m_spectatorControllerLogic).RefreshForwardControl();
            }
        }

        /// <summary>
        /// The Conditional attribute drops every call to this method unless RALRENOR_ENABLE_LOGGING
        /// is defined.
        /// </summary>
        [System.Diagnostics.Conditional("RALRENOR_ENABLE_LOGGING")]
        private void _log(object o)
        {
        }
    }
}
