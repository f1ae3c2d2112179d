// The start's first scene: the objects that Unity would load from the boot scene, made as the code expects
// them. Root objects are made inactive, filled, then activated, so that Awake and OnEnable run with the whole
// tree in place, as a scene load does. Prefabs are kept active under an inactive holder: like assets, they
// don't wake until they are instantiated. Missing art is a blank placeholder.
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using PlayFab;
using RALRENOR;
using RALRENOR.Achievement.StorageImpl;
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Pathfinding;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Util;
using SSTP;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;
using VRStandardAssets.Utils;

/// <summary>
/// Builds the boot scene's object tree by hand and publishes its parts through the static
/// properties below, for the other area builders to use. Build creates several root objects: the
/// prefab holder, BootstrapMainUI, MainUI, Systems, GameStates and the realm content. Each is made
/// inactive, and the references between them are wired before any is activated.
/// </summary>
public static class Scene
{
    // The game's data that ships with it (src/**/Resources), copied beside the start by Start.csproj.
    public static string DataFolder
    {
        // Resolved from the application's base directory, not the working directory. Program sets
        // the working directory to the persistent data folder before Build runs, so a relative
        // path here would look for the shipped data in the wrong place.
        get { return Path.Combine(System.AppContext.BaseDirectory, "data"); }
    }

    // Seconds that the intro cutscene's timeline plays.
    public const float IntroTimelineLength = 10f;

    // What the areas' files (Menus, Trials, Online, ArenaScreens, Ambient) build on: the prefabs' inactive holder,
    // the states, the page provider, the game's data asset, the Player prefab, the 2D canvas and the realm's content.
    public static Transform Prefabs { get; private set; }
    /// <summary>
    /// These setters run only near the end of Build, once the tree is wired. Until then every
    /// property is null, so anything that reads them must run after that point, as Menus.Build and
    /// the builders after it do.
    /// </summary>
    public static GameState Root { get; private set; }
    public static InRealmState Realm { get; private set; }
    public static MainMenuState MainMenu { get; private set; }
    public static FirstTimeUserState FirstTimeUser { get; private set; }
    public static ActiveRoomState Room { get; private set; }
    public static ControllerProviderSO Controllers { get; private set; }
    public static CommonData CommonData { get; private set; }
    public static Player LocalPlayerPrefab { get; private set; }
    public static Transform Canvas2D { get; private set; }
    public static GameObject Systems { get; private set; }
    public static TheTrialsData TrialsData { get; private set; }
    public static GameObject Realm3D { get; private set; }
    public static Camera MainCamera { get; private set; }

    /// <summary>
    /// The order of the steps matters. Prefabs are made first because the states and the
    /// controllers point at them. The roots are then activated in the order boot, MainUI, Systems,
    /// and the states come last, so each state wakes with the systems already awake. The method
    /// returns the root state, or the unit viewer's scene when the viewer is building.
    /// </summary>
    public static GameState Build()
    {
        // The version, the PlayFab title-data file and the localization terms are set before any
        // object wakes, so any text or service that reads them in Awake already finds them.
        Application.version = "1.0.0";
        PlayFabSettings.TitleDataPath = Path.Combine(DataFolder, "TitleData.json");
        LocalizationManager.LoadTermsFromCsv(Path.Combine(DataFolder, "I2Languages.csv"));

        var prefabs = NewObject("Prefabs", null);
        // Deactivating the holder keeps every prefab under it asleep, even though each prefab is
        // itself active. A copy instantiated elsewhere wakes normally.
        prefabs.SetActive(false);
        var splashPrefab = NewObject("SplashScreen", prefabs.transform);
        foreach (var textName in new[] { "ErrorContinueText", "VersionNumberText", "MessageOfTheDayText" })
            Add<TextMeshProUGUI>(textName, splashPrefab.transform);
        // This single GodLevels instance is shared by the main menu prefab and the splash state
        // (set further down), so both read the same values.
        var godLevels = Data<GodLevels>("GodLevels.json");
        var mainMenuPrefab = MainMenuPrefab(prefabs.transform, godLevels);
        var firstTimeUserPrefab = Add<FirstTimeUserController>("FirstTimeUser", prefabs.transform);
        firstTimeUserPrefab.YesButton = Add<Button>("YesButton", firstTimeUserPrefab.transform);
        firstTimeUserPrefab.NoButton = Add<Button>("NoButton", firstTimeUserPrefab.transform);
        // PlayerPrefab.Build reads MaskData.json into its own asset. The main menu's MaskList,
        // made further down by Data, is a second instance read from the same file, so changes to
        // one don't reach the other.
        var playerPrefab = PlayerPrefab.Build(prefabs.transform);
        var introPrefab = NewObject("IntroCutscene", prefabs.transform);
        Add<Canvas>("Canvas", introPrefab.transform);
        // Registers the intro prefab under the name "IntroCutscene", so that looking it up by that
        // name through Resources returns this object.
        Resources.Register("IntroCutscene", introPrefab);

        var boot = NewObject("BootstrapMainUI", null);
        // Stays inactive until the end of Build, so BootstrapMainUI's Awake sees its camera rig,
        // event system and cameras already attached.
        boot.SetActive(false);
        var bootstrap = boot.AddComponent<BootstrapMainUI>();
        bootstrap.PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
        bootstrap.EventSystem = Add<EventSystem>("EventSystem", boot.transform);
        bootstrap.UICamera2D = Add<Camera>("UICamera2D", boot.transform);
        // One 1x1 texture object fills all three cursor fields, so a change made through any one
        // of them shows in the other two.
        bootstrap.Cursor2DTexture = new Texture2D(1, 1);
        bootstrap.BlankCursor2DTexture = bootstrap.Cursor2DTexture;
        bootstrap.TransparentCursor2DTexture = bootstrap.Cursor2DTexture;
        var rig = NewObject("CameraRig", boot.transform);
        rig.AddComponent<VRCameraFade>();
        // Sets the controller platform to keyboard input, matching the desktop mode that DisableVR
        // selects below.
        rig.AddComponent<VRControls>().m_controllerPlatform = ControllerSetup.ControllerPlatform.NonVRKeyboard;
        bootstrap.CameraRig = rig.AddComponent<VRRig>();
        bootstrap.CameraRig.DisableVR = true;
        bootstrap.CameraRig.InitialSpawnPoint = NewObject("InitialSpawnPoint", rig.transform).transform;
        var mainCamera = Add<Camera>("Main Camera", rig.transform);
        // The MainCamera tag makes this the camera that Camera.main returns. It is also published
        // as the MainCamera property.
        mainCamera.tag = "MainCamera";
        mainCamera.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
        rig.AddComponent<ControllerSetup>();
        var sdkManager = rig.AddComponent<VRTK.VRTK_SDKManager>();
        // Each controller alias gets a pointer here and controller events just below. The SDK
        // manager's two script aliases then point at these two objects.
        sdkManager.scriptAliasLeftController = Add<VRTK.VRTK_Pointer>("LeftController", rig.transform).gameObject;
        sdkManager.scriptAliasRightController = Add<VRTK.VRTK_Pointer>("RightController", rig.transform).gameObject;
        sdkManager.scriptAliasLeftController.AddComponent<VRTK.VRTK_ControllerEvents>();
        sdkManager.scriptAliasRightController.AddComponent<VRTK.VRTK_ControllerEvents>();
        rig.AddComponent<FlyCamController>();

        var ui = NewObject("MainUI", null);
        ui.SetActive(false);
        var mainUI = ui.AddComponent<MainUI>();
        var paperScroll = NewObject("PaperScroll", ui.transform);
        mainUI.PaperScroll = paperScroll.AddComponent<PaperScroll>();
        // Unlike the Player's pause scroll, where the animator sits on a child "Model", this
        // animator is on the scroll object itself. Its controller starts in Closed, because
        // PaperScrollAnimations passes startIdle false.
        mainUI.PaperScroll.PaperScrollAnimator = paperScroll.AddComponent<Animator>();
        mainUI.PaperScroll.PaperScrollAnimator.runtimeAnimatorController = PaperScrollAnimations();
        Add<SkinnedMeshRenderer>("ScrollMesh", paperScroll.transform).sharedMaterial = new Material(Shader.Find("Standard"));
        var scrollCanvas = Add<Canvas>("Canvas", paperScroll.transform);
        mainUI.PaperScroll.CanvasGroup = scrollCanvas.gameObject.AddComponent<CanvasGroup>();
        mainUI.PaperScroll.CurvedUISettings = scrollCanvas.gameObject.AddComponent<CurvedUI.CurvedUISettings>();
        // Only the main menu's scroll gets a reward locator. The pause scroll built in
        // PlayerPrefab has none.
        mainUI.PaperScroll.RewardLocator = NewObject("RewardLocator", paperScroll.transform);
        mainUI.PaperScroll.ScrollSnap = Add<UnityEngine.UI.Extensions.HorizontalScrollSnap>("Pages", scrollCanvas.transform);
        mainUI.LeftArrow = Add<Button>("LeftArrow", ui.transform);
        mainUI.RightArrow = Add<Button>("RightArrow", ui.transform);
        var chat = Add<ChatController>("Chat", ui.transform);
        chat.ChatCanvas = Add<GraphicRaycaster>("ChatCanvas", chat.transform).gameObject;
        chat.ButtonsPanel = Add<GraphicRaycaster>("ButtonsPanel", chat.transform).gameObject;
        chat.SettingsPanel = NewObject("SettingsPanel", chat.transform);
        chat.InputFieldChat = Add<TMP_InputField>("InputFieldChat", chat.transform);
        chat.CurrentChannelText = Add<TextMeshProUGUI>("CurrentChannelText", chat.transform);
        chat.ChannelToggleToInstantiate = Add<Toggle>("ChannelToggle", chat.transform);
        var canvas2D = Add<Canvas>("Main2DUICanvas", ui.transform);
        var canvas3D = Add<Canvas>("Main3DUICanvas", ui.transform);

        var systems = NewObject("Systems", null);
        systems.SetActive(false);
        // The developer launch overrides (-INIT script, -PROFILE, -EOM) read from the command line, before sign-in.
        Add<InitFileLoader>("InitFileLoader", systems.transform).DebugObjects = new Object[] { UserInfo.Current };
        var commonData = ScriptableObject.CreateInstance<CommonData>();
        // The lists are created empty rather than left null, so code that iterates or adds to them
        // works before any card or entity is added.
        commonData.EntityData = new List<ChooserWidgetElementData>();
        commonData.ExtraEntities = new List<RALRENOR.Entities.Entity>();
        commonData.CardToEntityMap = new List<EntityType>();
        commonData.AllCards = new List<ChooserWidgetElement>();
        commonData.LocalizationSettings = ScriptableObject.CreateInstance<LocalizationSettings>();
        // The gameplay data that a leaping unit's landing reads (the auto-gib distance off the NavMesh and its damage).
        commonData.GameData = ScriptableObject.CreateInstance<GameData>();
        // The auto-gib damage info is created here, so the leaping unit's landing finds an object
        // rather than null.
        commonData.GameData.AutoGibDamage = new GameData.TakeDamageInfo();
        Add<GameplayDataManager>("GameplayDataManager", systems.transform).Data = commonData;
        var staticNavMesh = Add<StaticNavMesh>("StaticNavMesh", systems.transform);
        var controllerManager = Add<ControllerManager>("ControllerManager", systems.transform);
        // One ControllerProviderSO serves as both the VR and the non-VR controllers. Setting the
        // quit prefab on it therefore sets it for both modes, and the same asset is passed to
        // Arena.Build and published as Controllers.
        controllerManager.VRControllers = ScriptableObject.CreateInstance<ControllerProviderSO>();
        controllerManager.VRControllers.QuitGameController = QuitGamePrefab(prefabs.transform);
        controllerManager.NonVRControllers = controllerManager.VRControllers;
        controllerManager.VRUIHolder = Add<BoxCollider>("VRUIHolder", controllerManager.transform);
        controllerManager.NonVRUICanvas = Add<Canvas>("NonVRUICanvas", controllerManager.transform);
        Add<ScrollManager>("ScrollManager", systems.transform);
        Add<MusicManager>("MusicManager", systems.transform);
        Add<Narrator>("Narrator", systems.transform).AudioPlayer = ScriptableObject.CreateInstance<RALRENOR.Audio.NarratorAudioPlayer>();
        Add<Telemetry>("Telemetry", systems.transform);
        Add<FriendsManager>("FriendsManager", systems.transform);
        Add<LeaderboardManager>("LeaderboardManager", systems.transform);
        Add<PlayfabRetryer>("PlayfabRetryer", systems.transform);
        Add<RaycasterManager>("RaycasterManager", systems.transform);
        // The parameters that the game's texts share (the seats' names and colours, the round, the strongholds lost).
        Add<RALRENORGlobalLocParameters>("GlobalLocParameters", systems.transform);
        // The same TheTrialsData instance goes to the trials behaviour, the splash state and the
        // TrialsData property.
        var trialsData = Data<TheTrialsData>(Trials.DataFile);
        Add<TheTrialsBehaviour>("TheTrials", systems.transform).Data = trialsData;
        // The stat storage: the Steam build's where a Steam client runs (--steam NAME, Steam.cs), else the one without a platform.
        if (Steam.Running)
            Steam.Build(systems.transform);
        else
            Add<NullStatsAndAchievements>("StatStorage", systems.transform);
        // Delayed instantiation is on, but the prefab array is empty. The splash state keeps a
        // reference to this instantiator and decides when it runs.
        var delayedSystems = Add<SystemObjectsInstantiator>("DelayedSystemObjects", systems.transform);
        delayedSystems.DelayInstantiation = true;
        delayedSystems.SystemObjectPrefabs = new GameObject[0];

        var statesObject = NewObject("GameStates", null);
        statesObject.SetActive(false);
        // The root state holds splash, intro, realm and room as direct children. The menu,
        // first-time, announcements, error and connecting states are children of the realm state.
        var root = statesObject.AddComponent<GameState>();
        var splash = Add<SplashScreenState>("SplashScreenState", root.transform);
        var intro = Add<IntroCutsceneState>("IntroCutsceneState", root.transform);
        var realm = Add<InRealmState>("InRealmState", root.transform);
        var room = Add<ActiveRoomState>("ActiveRoomState", root.transform);
        var mainMenu = Add<MainMenuState>("MainMenuState", realm.transform);
        var firstTimeUser = Add<FirstTimeUserState>("FirstTimeUserState", realm.transform);
        var announcements = Add<AnnouncementsState>("AnnouncementsState", realm.transform);
        var error = Add<ErrorState>("ErrorState", realm.transform);
        var connecting = Add<ConnectingToNetworkState>("ConnectingToNetworkState", realm.transform);

        // Splash is the first sub-state entered, so the game starts with the splash screen and
        // goes from there to the intro or the realm.
        root.InitialSubState = splash;
        splash.SplashScreenPrefab = splashPrefab;
        splash.StateToLoad = realm;
        splash.IntroCutsceneState = intro;
        splash.DelayedSystemObjects = delayedSystems;
        splash.MainPaperScroll = paperScroll;
        splash.Main2DUICanvas = canvas2D;
        splash.Main3DUICanvas = canvas3D;
        splash.GodLevels = godLevels;
        splash.TheTrialsData = trialsData;
        splash.ShadowPresetsData = ScriptableObject.CreateInstance<ShadowPresets>();
        intro.InRealmState = realm;
        intro.PlayerPrefab = playerPrefab;
        intro.IntroScene = new SceneField { SceneName = "Intro" };
        var realmScene = ScriptableObject.CreateInstance<SceneData>();
        realmScene.ArenaScene = new SceneField { SceneName = "Realm" };
        var realmContent = RealmContent();
        // Scene events are matched by scene name. Loading "Intro" schedules the end of its
        // timeline, and loading "Realm" activates the realm content, so its points of interest
        // wake only then. Unloading "Realm" deactivates that content again, so a later reload
        // fires OnEnable once more.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            // The intro scene's timeline: it signals its end after it has played.
            if (scene.name == intro.IntroScene.SceneName)
                intro.Invoke("SignalTimelineEnded", IntroTimelineLength);
            if (scene.name == realmScene.ArenaScene.SceneName)
                realmContent.SetActive(true);
        };
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += scene =>
        {
            if (scene.name == realmScene.ArenaScene.SceneName)
                realmContent.SetActive(false);
        };
        realm.ActiveRoomState = room;
        realm.PlayerPrefab = playerPrefab;
        realm.MainMenuState = mainMenu;
        realm.AnnouncementsState = announcements;
        realm.ErrorState = error;
        // The realm state's InRealmState field points at itself.
        realm.InRealmState = realm;
        realm.StatesToNetworkErrorCheck = new List<GameState>();
        realm.FactionInfoList = ScriptableObject.CreateInstance<FactionInfoList>();
        realm.RoomNameData = ScriptableObject.CreateInstance<RoomNameData>();
        // Only the Faction.Invalid key is given an entry, mapping it to the realm scene. No other
        // faction receives an entry here.
        realm.FactionInfoList.FactionInfos[Faction.Invalid] = new FactionInfoList.FactionInfo { SceneData = realmScene };
        mainMenu.ControllerPrefab = mainMenuPrefab;
        mainMenu.ErrorState = error;
        mainMenu.ConnectToNetworkState = connecting;
        mainMenu.FirstTimeUserState = firstTimeUser;
        mainMenu.AnnouncementsState = announcements;
        firstTimeUser.ControllerPrefab = firstTimeUserPrefab;
        firstTimeUser.NoState = mainMenu;
        firstTimeUser.AnnouncementsState = announcements;
        announcements.MainMenuState = mainMenu;
        error.InRealmState = realm;
        error.MainMenuState = mainMenu;
        connecting.ErrorState = error;
        connecting.InRealmState = realm;
        connecting.ReturnState = mainMenu;
        room.ErrorState = error;
        room.InRealmState = realm;
        // Arena.Build receives everything it needs as arguments, because the static properties
        // below are not yet set when it runs.
        Arena.Build(prefabs.transform, realm, mainMenu, room, commonData, staticNavMesh, playerPrefab, canvas2D.transform, controllerManager.VRControllers);
        // These properties are set before Menus.Build and the builders after it, which read them
        // rather than taking parameters.
        Prefabs = prefabs.transform;
        Root = root;
        Realm = realm;
        MainMenu = mainMenu;
        FirstTimeUser = firstTimeUser;
        Room = room;
        Controllers = controllerManager.VRControllers;
        CommonData = commonData;
        LocalPlayerPrefab = playerPrefab;
        Canvas2D = canvas2D.transform;
        Systems = systems;
        TrialsData = trialsData;
        Realm3D = realmContent;
        MainCamera = mainCamera;
        Menus.Build();
        Trials.Build();
        Online.Build();
        ArenaScreens.Build();
        Ambient.Build();
        DevTools.Build();
        // Runs after every builder has finished, so the viewer's room finds the whole tree already
        // built.
        if (UnitViewer.Building) // the viewer's NetManager wakes with its room (start/UnitViewer.cs)
            UnitViewer.NetManagerInRoom();

        // Activating a root runs Awake and OnEnable through its whole subtree. Systems goes last
        // of these three, and the states are held back until the stats below are parsed.
        boot.SetActive(true);
        ui.SetActive(true);
        systems.SetActive(true);
        // The card assets hold the values of the stat sheet they were made from (the shipped Stats_V_1).
        var bakedStats = new VersionedStats();
        // The shipped stat sheet is parsed after the systems are awake but before any state
        // starts, so the states read the card values that the card assets were made from.
        JsonUtil.Deserialize(File.ReadAllText(Path.Combine(DataFolder, "Stats_V_1_Uncompressed.json")), ref bakedStats);
        GoogleSheetDatabase.ParseStatsFromJson(bakedStats.StatDictionary);
        // When the viewer is building, GameStates stays inactive and the viewer's own scene root
        // is returned in its place.
        if (UnitViewer.Building) // the unit viewer's developer scene holds its own states (start/UnitViewer.cs)
            return UnitViewer.BuildScene();
        statesObject.SetActive(true);
        return root;
    }

    private static QuitGameController QuitGamePrefab(Transform parent)
    {
        // The quit dialog is made under the given parent, which Build passes as the inactive
        // prefab holder, so it stays asleep until it is instantiated.
        var quit = Add<QuitGameController>("QuitGame", parent);
        quit.YesButton = Add<Button>("QuitYesButton", quit.transform);
        quit.NoButton = Add<Button>("QuitNoButton", quit.transform);
        quit.BackButton = Add<Button>("QuitBackButton", quit.transform);
        quit.ExitingText = Add<TextMeshProUGUI>("ExitingText", quit.transform);
        return quit;
    }

    private static MainMenuController MainMenuPrefab(Transform parent, GodLevels godLevels)
    {
        var menu = Add<MainMenuController>("MainMenu", parent);
        menu.QuickMatchButton = Add<Button>("QuickMatchButton", menu.transform);
        menu.ArenasButton = Add<Button>("ArenasButton", menu.transform);
        menu.SinglePlayerButton = Add<Button>("SinglePlayerButton", menu.transform);
        menu.CodexButton = Add<Button>("CodexButton", menu.transform);
        menu.AchievementsButton = Add<Button>("AchievementsButton", menu.transform);
        menu.FriendsButton = Add<Button>("FriendsButton", menu.transform);
        menu.SettingsButton = Add<Button>("SettingsButton", menu.transform);
        menu.BackButton = Add<Button>("BackButton", menu.transform);
        menu.AnnouncementsButton = Add<Button>("AnnouncementsButton", menu.transform);
        menu.PlayerNameText = Add<TextMeshProUGUI>("PlayerNameText", menu.transform);
        menu.PlayerRankText = Add<TextMeshProUGUI>("PlayerRankText", menu.transform);
        menu.PlayerTotalXPText = Add<TextMeshProUGUI>("PlayerTotalXPText", menu.transform);
        menu.PlayerXPBar = Add<PlayerXpBar>("PlayerXPBar", menu.transform);
        menu.GodLevels = godLevels;
        // A fresh MaskData asset read from MaskData.json, separate from the one that PlayerPrefab
        // loads.
        menu.MaskList = Data<MaskData>("MaskData.json");
        return menu;
    }

    // What the code looks up in the realm scene: the desktop camera's points of interest.
    private static GameObject RealmContent()
    {
        var realm = NewObject("Realm", null);
        // Stays inactive until the realm scene loads (see the sceneLoaded handler in Build), so
        // PointsOfInterest and StartingPositionsMap wake only then.
        realm.SetActive(false);
        var pointsOfInterest = realm.AddComponent<PointsOfInterest>();
        var home = Add<CameraPosition>("Home", realm.transform);
        // Home sits at z = -10 and overlook at z = 10, both at the starting realm height.
        home.transform.position = new Vector3(0f, InRealmState.STARTING_REALM_HEIGHT, -10f);
        var overlook = Add<CameraPosition>("Overlook", realm.transform);
        overlook.transform.position = new Vector3(0f, InRealmState.STARTING_REALM_HEIGHT, 10f);
        // Turning the overlook 180° about Y makes it face -z, back toward home, while home keeps
        // the default +z facing. The two points look at each other across the origin.
        overlook.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        // With only two points, Next and Prev both lead to the other one. Stepping either way from
        // home lands on overlook, and stepping again lands back on home.
        home.Next = overlook;
        home.Prev = overlook;
        overlook.Next = home;
        overlook.Prev = home;
        pointsOfInterest.HomePosition = home;
        pointsOfInterest.TabTargetPosition = overlook;
        var startingPositions = realm.AddComponent<StartingPositionsMap>();
        // Every starting case but spectating uses home. Spectating uses the overlook.
        startingPositions.FirstRealmEnterPosition = home;
        startingPositions.ReturningToRealmPosition = home;
        startingPositions.SpectateGamePosition = overlook;
        startingPositions.NoGamePosition = home;
        return realm;
    }

    // The scroll's animator states: the PaperScrollAnimBehaviours tell the scroll when it has opened or closed.
    private static RuntimeAnimatorController PaperScrollAnimations()
    {
        // Starts the scroll in Closed, because startIdle is false.
        return ScrollAnimations(false);
    }

    // A scroll opened as soon as it wakes starts idle: entering the closed state would hide it as it opens.
    internal static RuntimeAnimatorController ScrollAnimations(bool startIdle)
    {
        var controller = new RuntimeAnimatorController();
        // When requested, Idle is added before Closed. No transition leads back into Idle, so once
        // it opens the scroll cycles Closed → Opening → Opened → Closing.
        if (startIdle)
            controller.AddState("Idle", 0.5f);
        // The "Opened" bool drives the cycle. Setting it true leaves Closed or Idle for Opening,
        // and setting it false leaves Opened for Closing.
        controller.AddParameter("Opened", AnimatorControllerParameterType.Bool);
        controller.AddParameter("ScrollLeft", AnimatorControllerParameterType.Trigger);
        controller.AddParameter("ScrollRight", AnimatorControllerParameterType.Trigger);
        controller.AddState("Closed", 0.5f);
        // Opening and Opened raise their events when they are entered, and Closing raises
        // ScrollClosed when it is exited. ScrollClosed therefore fires as Closing moves on to
        // Closed.
        controller.AddState("Opening", 0.5f, false, null, null, ScrollEvent(PaperScrollAnimBehaviour.AnimEvent.ScrollStartedOpening, true));
        controller.AddState("Opened", 0.5f, false, null, null, ScrollEvent(PaperScrollAnimBehaviour.AnimEvent.ScrollOpened, true));
        controller.AddState("Closing", 0.5f, false, null, null, ScrollEvent(PaperScrollAnimBehaviour.AnimEvent.ScrollClosed, false));
        // Transitions with -1 and a condition wait on "Opened". The two with 1f and no condition
        // move on by themselves: Opening → Opened and Closing → Closed.
        controller.AddTransition("Closed", "Opening", -1f, "Opened", AnimatorConditionMode.If, 0f);
        controller.AddTransition("Opening", "Opened", 1f);
        controller.AddTransition("Opened", "Closing", -1f, "Opened", AnimatorConditionMode.IfNot, 0f);
        controller.AddTransition("Closing", "Closed", 1f);
        controller.AddTransition("Idle", "Opening", -1f, "Opened", AnimatorConditionMode.If, 0f);
        return controller;
    }

    // The scroll has opened (or started to) when the state is entered, and has closed when "Closing" ends.
    private static PaperScrollAnimBehaviour ScrollEvent(PaperScrollAnimBehaviour.AnimEvent animEvent, bool onEnter)
    {
        var behaviour = ScriptableObject.CreateInstance<PaperScrollAnimBehaviour>();
        behaviour.Event = animEvent;
        behaviour.OnEnter = onEnter;
        // Exactly one of OnEnter and OnExit is set, so each behaviour raises its event once on
        // each pass through its state.
        behaviour.OnExit = !onEnter;
        return behaviour;
    }

    // A data asset with the values its file in the game's data holds.
    public static T Data<T>(string fileName) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        // FromJsonOverwrite fills only the fields present in the file, and the rest keep the
        // defaults from CreateInstance. A missing file makes File.ReadAllText throw, and that
        // stops Build.
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(DataFolder, fileName)), asset);
        return asset;
    }

    internal static GameObject NewObject(string name, Transform parent)
    {
        var go = new GameObject(name);
        // With a null parent the object becomes a scene root. Passing false to SetParent keeps its
        // identity local transform under the parent instead of its world position.
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    internal static T Add<T>(string name, Transform parent) where T : Component
    {
        // The component is added to a new active object. Its Awake waits until every parent up the
        // chain is active, as happens under the inactive roots and the prefab holder.
        return NewObject(name, parent).AddComponent<T>();
    }
}
