// J11/J12/J13/J15 (online menus): connecting to Photon, quick match, the arena list and creating the Photon room,
// entered through the states each test builds under MenuHarness's realm (the boot scene gives the menu scroll, the
// player and the systems; the room state there records what it is asked to open).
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
    private readonly int m_previousStatVersion = GoogleSheetDatabase.ActiveStatVersion;
    private readonly MenuHarness m_harness;

    public MatchmakingTests()
    {
        m_harness = new MenuHarness();
        GoogleSheetDatabase.ActiveStatVersion = 7;
        PlayerProfile.CurrentPlayer.MPRating = 1000;
    }

    public void Dispose()
    {
        GoogleSheetDatabase.ActiveStatVersion = m_previousStatVersion;
        m_harness.Dispose();
    }

    // ---- J11: connect to Photon ----

    [Fact]
    public void ConnectingGoesOnlineAsThePlayerAndOnToTheChosenState()
    {
        var connecting = Connecting();

        m_harness.Enter(connecting, 1);
        bool pagePushed = MainUI.Instance.PaperScroll.PeekPage() is ConnectToNetworkMenuController;
        Engine.RunFrames(60);

        Assert.True(pagePushed);
        Assert.True(PhotonNetwork.connected);
        Assert.Equal(Player.LocalPlayer.PlayerGUID, PhotonNetwork.AuthValues.UserId);
        Assert.Equal(40, PhotonNetwork.sendRate);
        Assert.Equal("Lobby", m_harness.Realm.CurrentSubState.Name);
    }

    [Fact]
    public void LosingTheConnectionWhileConnectingShowsTheErrorPage()
    {
        var connecting = Connecting();

        m_harness.Enter(connecting, 1);
        PhotonNetwork.Disconnect();
        Engine.RunFrames(60);

        Assert.Equal("ErrorState", m_harness.Realm.CurrentSubState.Name);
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

        m_harness.Enter(quickMatch, 1);
        Engine.RunFrames(200);
        var roomBeforeWidening = PhotonNetwork.room;
        Engine.RunFrames(100);

        Assert.Null(roomBeforeWidening);
        Assert.Equal("Close", PhotonNetwork.room.Name);
        Assert.Same(m_harness.Room, m_harness.Menus.CurrentSubState);
        Assert.Equal("Close", m_harness.Room.Room.Name);
        Assert.Equal(Faction.Human, m_harness.Room.Room.Map);
        Assert.True(m_harness.Room.RoomExists);
        Assert.True(m_harness.Room.AlreadyJoinedRoom);
        Assert.IsType<VersusMatchSettings>(m_harness.Room.MatchSettings);
    }

    [Fact]
    public void AfterTheWideningsTheButtonsShowAndAllowingQueuesFindsAQueuedRoom()
    {
        Connect();
        RemoteRoom("Queued", 1000, 3, 7);
        var quickMatch = QuickMatch();
        quickMatch.TimeToRelax = 1;
        quickMatch.NumRelaxesBeforeButtons = 2;

        m_harness.Enter(quickMatch, 1);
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
        Assert.Same(m_harness.Room, m_harness.Menus.CurrentSubState);
    }

    // ---- J13: browse and join arenas ----

    [Fact]
    public void ArenaListShowsTheLobbysRoomsAndRefusesOneOfAnotherStatVersion()
    {
        Connect();
        RemoteRoom("Alpha", 900, 1, 7);
        RemoteRoom("Beta", 1000, 0, 6);
        var joinRoom = m_harness.MenuState<JoinRoomState>("JoinRoomState");
        joinRoom.ControllerPrefab = m_harness.Prefab<JoinRoomController>("JoinRoomMenu");
        joinRoom.ControllerPrefab.RoomListControllerPrefab = m_harness.Prefab<RoomListController>("RoomList").gameObject;
        var roomList = joinRoom.ControllerPrefab.RoomListControllerPrefab.GetComponent<RoomListController>();
        roomList.InfoPrefab = m_harness.Prefab<RoomInfoController>("RoomInfo").gameObject;
        roomList.InfoPrefab.AddComponent<RectTransform>();
        joinRoom.ErrorScreen = m_harness.Prefab<ErrorMenuController>("ErrorMenu");

        m_harness.Enter(joinRoom, 1);
        Engine.RunFrames(40);
        var rows = UnityEngine.Object.FindObjectsOfType<RoomInfoController>().Where(r => r.Room != null).ToDictionary(r => r.Room.Name);
        rows["Beta"].ActionButton.onClick.Invoke();
        var pageAfterBeta = MainUI.Instance.PaperScroll.PeekPage();
        Engine.RunFrames(2);
        var stateAfterBeta = m_harness.Menus.CurrentSubState;
        rows["Alpha"].ActionButton.onClick.Invoke();
        Engine.Step();

        Assert.Equal(new[] { "Alpha", "Beta" }, rows.Keys.OrderBy(k => k));
        Assert.Equal(Color.black, rows["Alpha"].RoomNameTextField.color);
        Assert.Equal(Color.red, rows["Beta"].RoomNameTextField.color);
        Assert.IsType<ErrorMenuController>(pageAfterBeta);
        Assert.Same(m_harness.Realm, stateAfterBeta);
        Assert.Same(m_harness.Room, m_harness.Menus.CurrentSubState);
        Assert.Equal("Alpha", m_harness.Room.Room.Name);
        Assert.True(m_harness.Room.RoomExists);
        Assert.False(m_harness.Room.AlreadyJoinedRoom);
    }

    // ---- J15: create the Photon room ----

    [Fact]
    public void ATakenRoomNameIsRetriedWithANumericSuffixAndAPrivateRoomIsHidden()
    {
        Connect();
        RemoteRoom("STORM HALL", 1000, 0, 7);
        m_harness.BuildTree();
        var creating = MenuHarness.NewState<CreatingRoomState>("CreatingRoomState", m_harness.Room.transform);
        m_harness.Room.InitialSubState = creating;
        m_harness.Menus.gameObject.SetActive(true);
        Engine.Step();
        typeof(ActiveRoomState).GetProperty("Instance").SetValue(null, m_harness.Room); // as its entering does
        var options = new RoomCreationOptions("STORM HALL", Faction.Human, 7, CreateRoomController.eArenaType.Private);

        m_harness.Realm.SwitchToActiveRoomState(new RALRENOR.Room(options), new VersusMatchSettings(0.5f, Faction.Human, false), false, false);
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
        Assert.True(m_harness.Room.Room.Joined);
    }

    // ---- helpers ----

    private ConnectingToNetworkState Connecting()
    {
        if (RALRENOR.OptNet.NetManager.Instance == null)
            new GameObject("NetManager").AddComponent<RALRENOR.OptNet.NetManager>(); // one of the game's system objects; the start has none
        var connecting = m_harness.MenuState<ConnectingToNetworkState>("ConnectingToNetworkState");
        var error = m_harness.MenuState<ErrorState>("ErrorState");
        error.ControllerPrefab = m_harness.Prefab<ErrorMenuController>("ErrorMenu");
        error.InRealmState = m_harness.Realm;
        connecting.ControllerPrefab = m_harness.Prefab<ConnectToNetworkMenuController>("ConnectMenu");
        connecting.InRealmState = m_harness.Realm;
        connecting.ErrorState = error;
        connecting.SuccessState = m_harness.MenuState<GameState>("Lobby");
        connecting.ReturnState = m_harness.MenuState<GameState>("Menu");
        return connecting;
    }

    private QuickMatchState QuickMatch()
    {
        var prefab = m_harness.Prefab<QuickMatchMenuController>("QuickMatchMenu");
        var state = m_harness.MenuState<QuickMatchState>("QuickMatchState");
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
}
