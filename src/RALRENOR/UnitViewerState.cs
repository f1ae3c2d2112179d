/*
 * Runs an offline sandbox room in which the local player can spawn any chooser-widget element for
 * either god and force unit levels up or down. Entering the state unloads leftover map scenes,
 * puts Photon into offline mode, and creates the room and match settings. When loading completes,
 * a viewer opponent god is network-instantiated. Update finishes a one-time setup, waiting for the
 * VR rig in VR mode, then keeps polling keys. Holding Left Alt redirects key and spawn actions to
 * the opponent god.
 */
using UnityEngine;
using UnityEngine.VR.Utilities;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.Net;

namespace RALRENOR
{
    public class UnitViewerState : ActiveRoomState
    {
        /// <summary>
        /// Set to true on entering the state and read statically, without an instance.
        /// </summary>
        public static bool InUnitViewer;

        public UnitViewerMaps Maps;


        public ShadowPresets presets;

        public Faction TableToLoad;
        public ViewerGod UnitViewerOpponentGodPrefab;
        public Player PlayerPrefab;

        /// <summary>
        /// -1 leaves the frame rate and vSync untouched.
        /// </summary>
        public int TargetFramerate = -1;
        public ShadowPresets ShadowPresetsData;
        public UnitViewerScenario AutoScenario;
        public static UnitViewerState Instance { get; private set; }
        private bool m_isInitialized = false;

        private RALRENOR.Util.DelayedActionHandler m_delayedActions = new RALRENOR.Util.DelayedActionHandler();

        public void Awake()
        {
            // Applies ShadowPresetsData at wake-up. _onEnterState later applies presets, so those
            // settings win once the state is entered.
            LocalSettings.LoadSettings(ShadowPresetsData);
        }

        protected override void _onEnterState()
        {
            _unloadAllMapScenes();

            // Vsync is switched off because Unity ignores targetFrameRate while vSyncCount is
            // non-zero.
            if (TargetFramerate != -1)
            {
                Application.targetFrameRate = TargetFramerate;
                QualitySettings.vSyncCount = 0;
            }

            Instance = this;
            // Offline mode must be set before JoinRandomRoom so that the join creates a local room
            // without a server.
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.JoinRandomRoom();
            InUnitViewer = true;

            base._onEnterState();
            ActiveRoomState.Instance.Room = new Room(new RoomCreationOptions("unitviewer", TableToLoad));
            MatchSettings = new GameModes.UnitViewerMatchSettings();

            LocalSettings.LoadSettings(presets);
        }

        private void _unloadAllMapScenes()
        {
            foreach (var mapSceneData in Maps.MapsPerFaction)
            {
                // The stored scene string is cut to its file name without extension, so
                // "Assets/Maps/Desert.unity" becomes "Desert", because GetSceneByName matches by
                // name. Only loaded scenes are valid, and the unload finishes asynchronously.
                string sceneName = System.IO.Path.GetFileNameWithoutExtension(mapSceneData.Value);
                var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
                if (scene.IsValid())
                {
                    UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
                }
            }
        }

        public override void Update()
        {
            base.Update();
            _updateForcedUnitLevels();
            m_delayedActions.UpdateDelayedActions();

            // Setup runs once but is retried every frame until ready. In VR mode it waits for a
            // VRRig to exist; otherwise it runs on the first Update.
            if (!m_isInitialized)
            {
                bool initReady = true;

                if (BootstrapMainUI.Instance.isVRMode)
                {
                    initReady = UnityEngine.Object.FindObjectOfType<VRRig>() != null;
                }

                if (initReady)
                {
                    _initPlayerProfileSettings();

                    if (Player.LocalPlayer == null)
                    {
                        Object.Instantiate(PlayerPrefab);
                    }

                    m_isInitialized = true;
                }
            }
        }

        private void _initPlayerProfileSettings()
        {
            // The profile is saved straight after loading and made current before its settings
            // load. The comfort settings below are read through PlayerProfile.CurrentPlayer, so
            // SetCurrentPlayer must come first.
            var localPlayerProfile = PlayerProfile.LoadFromFile(PlayerProfile.ProfileFileName);
            localPlayerProfile.save();
            PlayerProfile.SetCurrentPlayer(localPlayerProfile);
            localPlayerProfile.LoadAllSettings();

            SSTP.PUNVoiceController.Instance.Init(localPlayerProfile.VoiceSettings, false);
            SSTP.ProximityManager.Instance.Init(localPlayerProfile.PersonalSpaceSettings);
            var comfortSettings = PlayerProfile.CurrentPlayer.ComfortSettings;
            // The stored ControlMethodIndex is cast directly to a PointerMode, and a
            // ControllerSetup must exist in the scene.
            FindObjectOfType<ControllerSetup>().SwitchPointerMode((ControllerSetup.PointerMode)comfortSettings.ControlMethodIndex);
        }

        protected override void _onExitState()
        {
            Instance = null;
        }

        private void _updateForcedUnitLevels()
        {
            bool opponentGod = Input.GetKey(KeyCode.LeftAlt);
            // Up takes precedence if both arrows go down in the same frame. Masking the EntityType
            // keeps only unit flags, and the level change applies to the god chosen by Left Alt.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                ChooserWidgetElement element = Player.LocalPlayer.GetWidget().GetActiveSelection();
                Entity entity = element.Data.StatsPrefab as Entity;
                UnitLevelingManager.Instance.ForceUnitLevelUp(element.Data.EntityType & EntityType.AllUnits, opponentGod ? Player.LocalPlayer.God.GetOpponent() : Player.LocalPlayer.God, entity.KeywordStats, entity.AllBattleStats.BattleStats);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                ChooserWidgetElement element = Player.LocalPlayer.GetWidget().GetActiveSelection();
                Entity entity = element.Data.StatsPrefab as Entity;
                UnitLevelingManager.Instance.ForceUnitLevelDown(element.Data.EntityType & EntityType.AllUnits, opponentGod ? Player.LocalPlayer.God.GetOpponent() : Player.LocalPlayer.God, entity.KeywordStats, entity.AllBattleStats.BattleStats);
            }
        }

        public void OnSpawnChoiceMade(Vector3 widgetPos, ChooserWidgetElement elementChosen)
        {
            bool opponentGod = Input.GetKey(KeyCode.LeftAlt);

            Region region = RegionManager.Instance.GetRegionUnderPoint(widgetPos);
            // A point outside every region spawns nothing, spells included.
            if (region == null)
            {
                return;
            }

            //////////////// Spells /////////////////
            Vector3 landingSpellPosition = widgetPos;

            // The four category checks are independent, so an element that matches more than one
            // is handled by each matching block.
            if (elementChosen.IsSpell())
            {
                string spellName = elementChosen.Data.RandomizedPrefab.name;
                // Spells are addressed by the prefab's index in the net manager, looked up by
                // prefab name.
                SpellManager.Instance.InvokeSpellForGod((opponentGod ? Player.LocalPlayer.God.GetOpponent() : Player.LocalPlayer.God), OptNet.NetManager.Instance.GetPrefabIndex(spellName), landingSpellPosition);
            }

            ///////////////// Towers ///////////////
            if (elementChosen.IsTower())
            {
                var options = new EntitySpawnOptions(elementChosen.Data.RandomizedPrefab, widgetPos);
                options.InstanceParams.WriteRegionId(region.ID);
                options.NetId = OptNet.NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);

                EntityManager.Instance.SpawnEntities(opponentGod ? Player.LocalPlayer.God.GetOpponent() : Player.LocalPlayer.God, options);
            }

            ///////////////// Units ///////////////
            if (elementChosen.IsUnit())
            {
                var options = new EntitySpawnOptions(elementChosen.Data.RandomizedPrefab, widgetPos);
                options.NeedsFormation = true;
                options.FormationPrefab = elementChosen.Data.FormationPrefab ? elementChosen.Data.FormationPrefab.name : null;
                // NumToSpawn is set before AssignNetIdForServer so that the requested ids cover
                // the whole squad. Towers and traps keep the default count from
                // EntitySpawnOptions.
                options.NumToSpawn = elementChosen.Data.NumUnits;
                options.NetId = OptNet.NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);

                EntityManager.Instance.SpawnEntities(opponentGod ? Player.LocalPlayer.God.GetOpponent() : Player.LocalPlayer.God, options);
            }

            ////////////// Traps //////////////
            if (elementChosen.IsTrap())
            {
                var options = new EntitySpawnOptions(elementChosen.Data.RandomizedPrefab, widgetPos);
                options.InstanceParams.WriteRegionId(region.ID);
                options.WorldAligned = true;
                options.NetId = OptNet.NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);

                EntityManager.Instance.SpawnEntities(opponentGod ? Player.LocalPlayer.God.GetOpponent() : Player.LocalPlayer.God, options);
            }
        }

        protected override void _onLoadComplete()
        {
            // The room is entered before the opponent is spawned.
            OnEnteredRoom();

            _spawnUnitViewerOpponent();
        }

        private RALRENOR.God _spawnUnitViewerOpponent()
        {
            // Seeding from the current tick count, truncated to int, gives a different random mask
            // on each run.
            Random.InitState((int)System.DateTime.Now.Ticks);
            int mask = MaskList.GetRandomMask();
            // The instantiation data carries a fixed marker string, the mask, and the current
            // player's divinity points, level and name, in that order.
            var godObject = PhotonNetwork.Instantiate(UnitViewerOpponentGodPrefab.name, Vector3.zero, Quaternion.identity, 0,
                new object[]
                {
                    "__IAMTHEAIGOD__",
                    mask,
                    PlayerProfile.CurrentPlayer.DivinityPoints,
                    PlayerProfile.CurrentPlayer.Level,
                    PlayerProfile.CurrentPlayer.Name
                }
            );

            ViewerGod god = godObject.GetComponent<ViewerGod>();
            // The prefab must carry ViewerGod on its root object, since GetComponent does not
            // search children.
            if (god == null)
            {
                throw new System.Exception("_spawnAiPlayer called with prefab that doesn't have an AIPlayer at top level");
            }

            god.OnEnterRoom();
            return god;
        }
    }
}
