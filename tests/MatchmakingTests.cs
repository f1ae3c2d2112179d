// J11–J20 (online menus): connecting to Photon, quick match, the arena list, creating the Photon room, the room
// model and the practice setup. The start's boot scene gives the menu scroll, the player and the systems; the
// start has no arena menus yet, so each test builds the states it needs under a realm of its own (a realm that
// doesn't load its scene) beside a room state that records what it is asked to open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using PlayFab;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchmakingTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly string m_previousDataPath = Application.persistentDataPath;
    private readonly int m_previousStatVersion = GoogleSheetDatabase.ActiveStatVersion;
    private GameObject m_prefabs;
    private GameState m_menus;
    private MenuRealm m_realm;
    private RecordingRoomState m_room;

    public MatchmakingTests()
    {
        Engine.Reset();
        typeof(RALRENOR.LocalSettings).GetField("m_loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false); // settings loaded by another test
        PlayFabLocalService.Reset();
        PhotonNetwork.ResetState();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        PlayfabConfig.Config = null;
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnorePlayfab = true;
        UserInfo.Current.IgnoreSteam = true;
        Application.SetPersistentDataPath(m_dir.Path);
        BootToMainMenu();
        GoogleSheetDatabase.ActiveStatVersion = 7;
        PlayerProfile.CurrentPlayer.MPRating = 1000;
    }

    public void Dispose()
    {
        GoogleSheetDatabase.ActiveStatVersion = m_previousStatVersion;
        PhotonNetwork.ResetState();
        Application.SetPersistentDataPath(m_previousDataPath);
        PlayFab.PlayFabSettings.TitleDataPath = null;
        m_dir.Dispose();
    }

    // ---- J11: connect to Photon ----

    [Fact]
    public void ConnectingGoesOnlineAsThePlayerAndOnToTheChosenState()
    {
        var connecting = Connecting();

        Enter(connecting);
        bool pagePushed = MainUI.Instance.PaperScroll.PeekPage() is ConnectToNetworkMenuController;
        Engine.RunFrames(60);

        Assert.True(pagePushed);
        Assert.True(PhotonNetwork.connected);
        Assert.Equal(Player.LocalPlayer.PlayerGUID, PhotonNetwork.AuthValues.UserId);
        Assert.Equal(40, PhotonNetwork.sendRate);
        Assert.Equal("Lobby", m_realm.CurrentSubState.Name);
    }

    [Fact]
    public void LosingTheConnectionWhileConnectingShowsTheErrorPage()
    {
        var connecting = Connecting();

        Enter(connecting);
        PhotonNetwork.Disconnect();
        Engine.RunFrames(60);

        Assert.Equal("ErrorState", m_realm.CurrentSubState.Name);
        Assert.IsType<ErrorMenuController>(MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- J12: quick match ----

    [Fact]
    public void QuickMatchWidensTheRatingUntilARoomOfThisStatVersionMatches()
    {
        Connect();
        RemoteRoom("Old stats", 1000, 0, 6);
        RemoteRoom("Queued", 1000, 3, 7);
        RemoteRoom("Close", 1005, 0, 7);
        var quickMatch = QuickMatch();

        Enter(quickMatch);
        Engine.RunFrames(200);
        var roomBeforeWidening = PhotonNetwork.room;
        Engine.RunFrames(100);

        Assert.Null(roomBeforeWidening);
        Assert.Equal("Close", PhotonNetwork.room.Name);
        Assert.Same(m_room, m_menus.CurrentSubState);
        Assert.Equal("Close", m_room.Room.Name);
        Assert.Equal(Faction.Human, m_room.Room.Map);
        Assert.True(m_room.RoomExists);
        Assert.True(m_room.AlreadyJoinedRoom);
        Assert.IsType<VersusMatchSettings>(m_room.MatchSettings);
    }

    [Fact]
    public void AfterTheWideningsTheButtonsShowAndAllowingQueuesFindsAQueuedRoom()
    {
        Connect();
        RemoteRoom("Queued", 1000, 3, 7);
        var quickMatch = QuickMatch();
        quickMatch.TimeToRelax = 1;
        quickMatch.NumRelaxesBeforeButtons = 2;

        Enter(quickMatch);
        var menu = (QuickMatchMenuController)MainUI.Instance.PaperScroll.PeekPage();
        bool buttonsAtFirst = menu.PlayAIButton.gameObject.activeSelf;
        Engine.RunFrames(160);
        bool buttonsAfterWidenings = menu.PlayAIButton.gameObject.activeSelf;
        var roomBeforeQueues = PhotonNetwork.room;
        menu.AllowQueuesButton.onClick.Invoke();
        Engine.RunFrames(20);

        Assert.False(buttonsAtFirst);
        Assert.True(buttonsAfterWidenings);
        Assert.Null(roomBeforeQueues);
        Assert.Equal("Queued", PhotonNetwork.room.Name);
        Assert.Same(m_room, m_menus.CurrentSubState);
    }

    // ---- J13: browse and join arenas ----

    [Fact]
    public void ArenaListShowsTheLobbysRoomsAndRefusesOneOfAnotherStatVersion()
    {
        Connect();
        RemoteRoom("Alpha", 900, 1, 7);
        RemoteRoom("Beta", 1000, 0, 6);
        var joinRoom = MenuState<JoinRoomState>("JoinRoomState");
        joinRoom.ControllerPrefab = Prefab<JoinRoomController>("JoinRoomMenu");
        joinRoom.ControllerPrefab.RoomListControllerPrefab = Prefab<RoomListController>("RoomList").gameObject;
        var roomList = joinRoom.ControllerPrefab.RoomListControllerPrefab.GetComponent<RoomListController>();
        roomList.InfoPrefab = Prefab<RoomInfoController>("RoomInfo").gameObject;
        roomList.InfoPrefab.AddComponent<RectTransform>();
        joinRoom.ErrorScreen = Prefab<ErrorMenuController>("ErrorMenu");

        Enter(joinRoom);
        Engine.RunFrames(40);
        var rows = UnityEngine.Object.FindObjectsOfType<RoomInfoController>().Where(r => r.Room != null).ToDictionary(r => r.Room.Name);
        rows["Beta"].ActionButton.onClick.Invoke();
        var pageAfterBeta = MainUI.Instance.PaperScroll.PeekPage();
        Engine.RunFrames(2);
        var stateAfterBeta = m_menus.CurrentSubState;
        rows["Alpha"].ActionButton.onClick.Invoke();
        Engine.Step();

        Assert.Equal(new[] { "Alpha", "Beta" }, rows.Keys.OrderBy(k => k));
        Assert.Equal(Color.black, rows["Alpha"].RoomNameTextField.color);
        Assert.Equal(Color.red, rows["Beta"].RoomNameTextField.color);
        Assert.IsType<ErrorMenuController>(pageAfterBeta);
        Assert.Same(m_realm, stateAfterBeta);
        Assert.Same(m_room, m_menus.CurrentSubState);
        Assert.Equal("Alpha", m_room.Room.Name);
        Assert.True(m_room.RoomExists);
        Assert.False(m_room.AlreadyJoinedRoom);
    }

    // ---- J15: create the Photon room ----

    [Fact]
    public void ATakenRoomNameIsRetriedWithANumericSuffixAndAPrivateRoomIsHidden()
    {
        Connect();
        RemoteRoom("STORM HALL", 1000, 0, 7);
        BuildTree();
        var creating = NewState<CreatingRoomState>("CreatingRoomState", m_room.transform);
        m_room.InitialSubState = creating;
        m_menus.gameObject.SetActive(true);
        Engine.Step();
        typeof(ActiveRoomState).GetProperty("Instance").SetValue(null, m_room); // as its entering does
        var options = new RoomCreationOptions("STORM HALL", Faction.Human, 7, CreateRoomController.eArenaType.Private);

        m_realm.SwitchToActiveRoomState(new RALRENOR.Room(options), new VersusMatchSettings(0.5f, Faction.Human, false), false, false);
        Engine.RunFrames(10);
        typeof(ActiveRoomState).GetProperty("Instance").SetValue(null, null);

        var room = PhotonNetwork.room;
        int suffix = int.Parse(room.Name.Substring("STORM HALL".Length));
        Assert.InRange(suffix, 1, 98);
        Assert.False(room.IsVisible);
        Assert.Equal(8, room.MaxPlayers);
        Assert.Equal(1000, room.CustomProperties["C0"]);
        Assert.Equal(0, room.CustomProperties["C1"]);
        Assert.Equal(7, room.CustomProperties["C2"]);
        Assert.Equal(Faction.Human, room.CustomProperties["map"]);
        Assert.Equal(32, ((string)room.CustomProperties["idr"]).Length);
        Assert.True(m_room.Room.Joined);
    }

    // ---- helpers ----

    private ConnectingToNetworkState Connecting()
    {
        if (RALRENOR.OptNet.NetManager.Instance == null)
            new GameObject("NetManager").AddComponent<RALRENOR.OptNet.NetManager>(); // one of the game's system objects; the start has none
        var connecting = MenuState<ConnectingToNetworkState>("ConnectingToNetworkState");
        var error = MenuState<ErrorState>("ErrorState");
        error.ControllerPrefab = Prefab<ErrorMenuController>("ErrorMenu");
        error.InRealmState = m_realm;
        connecting.ControllerPrefab = Prefab<ConnectToNetworkMenuController>("ConnectMenu");
        connecting.InRealmState = m_realm;
        connecting.ErrorState = error;
        connecting.SuccessState = MenuState<GameState>("Lobby");
        connecting.ReturnState = MenuState<GameState>("Menu");
        return connecting;
    }

    private QuickMatchState QuickMatch()
    {
        var prefab = Prefab<QuickMatchMenuController>("QuickMatchMenu");
        var state = MenuState<QuickMatchState>("QuickMatchState");
        state.ControllerPrefab = prefab;
        state.RatingIncrementation = AnimationCurve.Linear(0f, 0f, 1f, 100f);
        return state;
    }

    // Online: connected to the master server.
    private static void Connect()
    {
        PhotonNetwork.ConnectUsingSettings("1.0.0");
        Engine.RunFrames(2);
    }

    // Another player's arena in the arena lobby, as CreatingRoomState lists it.
    private static Room RemoteRoom(string name, int rating, int queued, int statVersion, Faction map = Faction.Human)
    {
        var options = new RoomOptions();
        options.MaxPlayers = 8;
        options.CustomRoomPropertiesForLobby = new[] { "C0", "C1", "C2", "map" };
        options.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "C0", rating }, { "C1", queued }, { "C2", statVersion }, { "map", map } };
        var lobby = new TypedLobby(BootstrapMainUI.DefaultLobbyName, LobbyType.SqlLobby);
        return PhotonNetwork.Server.CreateRemoteRoom(name, options, lobby, "host of " + name, Guid.NewGuid().ToString());
    }

    // The state tree the menus hang from: Menus ─ Realm (the menu states) , Room. Built on first use; the states
    // are added before it wakes.
    private T MenuState<T>(string name) where T : GameState
    {
        BuildTree();
        return NewState<T>(name, m_realm.transform);
    }

    private void BuildTree()
    {
        if (m_menus == null)
        {
            var menus = new GameObject("Menus");
            menus.SetActive(false);
            m_menus = menus.AddComponent<GameState>();
            m_realm = NewState<MenuRealm>("Realm", menus.transform);
            m_room = NewState<RecordingRoomState>("Room", menus.transform);
            m_realm.ActiveRoomState = m_room;
            m_realm.StatesToNetworkErrorCheck = new List<GameState>();
            m_menus.InitialSubState = m_realm;
        }
    }

    // Wakes the tree (the first time) and enters the state.
    private void Enter(GameState state)
    {
        if (!m_menus.gameObject.activeSelf)
        {
            m_menus.gameObject.SetActive(true);
            Engine.Step();
        }
        m_realm.SwitchState(state);
        Engine.Step();
    }

    private static T NewState<T>(string name, Transform parent) where T : GameState
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // A page prefab: the controller with a child for each of its buttons, texts, images and toggles, kept
    // (active) under an inactive holder, as assets are.
    private T Prefab<T>(string name) where T : Component
    {
        if (m_prefabs == null)
        {
            m_prefabs = new GameObject("TestPrefabs");
            m_prefabs.SetActive(false);
        }
        var go = new GameObject(name);
        go.transform.SetParent(m_prefabs.transform, false);
        var controller = go.AddComponent<T>();
        FillUiFields(controller);
        return controller;
    }

    private static void FillUiFields(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.GetValue(component) != null && !(field.GetValue(component) is UnityEngine.Object && !(UnityEngine.Object)field.GetValue(component)))
                continue;
            var type = field.FieldType;
            if (type == typeof(Button) || type == typeof(TextMeshProUGUI) || type == typeof(Image) || type == typeof(Toggle)
                || type == typeof(RectTransform) || type == typeof(TMP_InputField) || type == typeof(Scrollbar) || type == typeof(ScrollRect)
                || type == typeof(ScrollbarIncrementer) || type == typeof(I2.Loc.LocalizationParamsManager))
            {
                var child = new GameObject(field.Name);
                child.transform.SetParent(component.transform, false);
                if (type != typeof(RectTransform))
                    child.AddComponent<RectTransform>();
                var part = child.GetComponent(type) ?? child.AddComponent(type);
                field.SetValue(component, part);
                FillUiFields(part);
                if (part is Button)
                    ((Button)part).targetGraphic = child.AddComponent<Image>();
                if (part is ScrollRect)
                    ((ScrollRect)part).content = new GameObject("Content").AddComponent<RectTransform>();
            }
            else if (type == typeof(UIColorPalette))
            {
                field.SetValue(component, ScriptableObject.CreateInstance<UIColorPalette>());
            }
        }
    }

    private void BootToMainMenu()
    {
        var profile = PlayerProfile.CreateNew();
        profile.FirstTimeUser = false;
        profile.Name = "Thor";
        profile.saveToFile(System.IO.Path.Combine(m_dir.Path, "player.json"));
        var root = Scene.Build();
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        for (int i = 0; i < 400 && Program.StatePath(root) != "InRealmState/MainMenuState"; i++)
            Engine.Step();
        InputLines.Run("wait 100");
    }

    // The realm the arena menus belong to, without loading the realm's scene.
    private class MenuRealm : InRealmState
    {
        protected override void _onEnterState()
        {
        }

        protected override void _onUpdateState(float delta)
        {
        }

        protected override void _onExitState()
        {
        }
    }

    // The room state: keeps what the realm set on it instead of loading the arena.
    private class RecordingRoomState : ActiveRoomState
    {
        protected override void _onEnterState()
        {
        }

        protected override void _onUpdateState(float delta)
        {
        }

        protected override void _onExitState()
        {
        }
    }
}
