// Online menus: connecting to Photon, quick match, the arena list, creating an arena and its
// Photon room, joining a friend's arena at launch, through the start's scene (signed in with a custom id, so that the game stays online) and its input
// lines; other players' arenas are rooms of the in-process Photon server.
using System;
using System.Linq;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own CleanBoot with PlayFab not ignored, and Dispose puts back what the boot
/// changed.
/// </summary>
public class MatchmakingTests : IDisposable
{
    /// <summary>
    /// The field initializer runs before the constructor body, so CleanBoot has already replaced
    /// UserInfo.Current when the constructor sets CreateAccount; set on the old instance, the flag
    /// would be lost.
    /// </summary>
    private readonly CleanBoot m_boot = new CleanBoot(ignorePlayfab: false);
    private GameState m_root;

    public MatchmakingTests()
    {
        UserInfo.Current.CreateAccount = true;
    }

    // A returning player signs in and opens the main menu.
    private void SignedInToMainMenu()
    {
        m_root = m_boot.ReturningPlayerToMainMenu();
        InputLines.Run("click NextAndOkButton"); // the title's unseen announcement
        InputLines.Run("wait 100");
        // 1000 is the C0 that RemoteRoom gives most test rooms and the C0 the created arena is
        // checked to carry.
        PlayerProfile.CurrentPlayer.MPRating = 1000;
    }

    public void Dispose()
    {
        m_boot.Dispose();
    }

    /// <summary>
    /// The root's active state path, such as "InRealmState/MainMenuState", which the tests compare
    /// as a string.
    /// </summary>
    private string StatePath
    {
        get { return Program.StatePath(m_root); }
    }

    // ---- connect to Photon ----

    [Fact]
    public void QuickMatchConnectsAsThePlayerBehindTheConnectingPage()
    {
        SignedInToMainMenu();
        InputLines.Run("click QuickMatchButton");
        // Read right after the click, before any frame runs, so it sees the page the click pushed.
        bool pagePushed = MainUI.Instance.PaperScroll.PeekPage() is ConnectToNetworkMenuController;
        InputLines.Run("wait 60");

        Assert.True(pagePushed);
        Assert.True(PhotonNetwork.connected);
        Assert.Equal(Player.LocalPlayer.PlayerGUID, PhotonNetwork.AuthValues.UserId);
        Assert.Equal(40, PhotonNetwork.sendRate);
        Assert.Equal("InRealmState/QuickMatchState", StatePath);
    }

    [Fact]
    public void LosingTheConnectionWhileConnectingShowsTheErrorPageWhoseBackReturnsToTheMainMenu()
    {
        SignedInToMainMenu();
        InputLines.Run("click ArenasButton");
        // Disconnects right after the click, before any frame of the connection attempt has run,
        // so the error path is taken.
        PhotonNetwork.Disconnect();
        InputLines.Run("wait 60");
        // State and page are captured before Back is clicked, since Back leaves both.
        string onError = StatePath;
        bool errorPage = MainUI.Instance.PaperScroll.PeekPage() is ErrorMenuController;
        InputLines.Run("click BackButton");
        InputLines.Run("wait 60");

        Assert.Equal("InRealmState/ErrorState", onError);
        Assert.True(errorPage);
        Assert.Equal("InRealmState/MainMenuState", StatePath);
    }

    // ---- quick match ----

    [Fact]
    public void QuickMatchWidensTheRatingUntilARoomOfThisStatVersionMatchesAndEntersIt()
    {
        SignedInToMainMenu();
        // Only "Close" can be entered: "Old stats" has the previous stat version, "Queued" has a
        // C1 of 3, which the next test shows needs AllowQueues, and "Close" is 15 above the
        // player's 1000, so after 300 frames no room is joined yet and after 600 it is.
        int version = GoogleSheetDatabase.ActiveStatVersion;
        RemoteRoom("Old stats", 1000, 0, version - 1);
        RemoteRoom("Queued", 1000, 3, version);
        RemoteRoom("Close", 1015, 0, version);

        InputLines.Run("click QuickMatchButton");
        InputLines.Run("wait 300");
        var roomBeforeWidening = PhotonNetwork.room;
        InputLines.Run("wait 300");

        Assert.Null(roomBeforeWidening);
        Assert.Equal("Close", PhotonNetwork.room.Name);
        Assert.StartsWith("ActiveRoomState", StatePath);
        Assert.Equal("Close", ActiveRoomState.Instance.Room.Name);
        // Human comes from the map property RemoteRoom gives every remote room.
        Assert.Equal(Faction.Human, ActiveRoomState.Instance.Room.Map);
        Assert.IsType<VersusMatchSettings>(ActiveRoomState.Instance.MatchSettings);
        Assert.False(ActiveRoomState.Instance.MatchSettings.HasAI);
    }

    [Fact]
    public void AfterTheWideningsTheOptionsShowAndAllowingQueuesFindsAQueuedRoom()
    {
        SignedInToMainMenu();
        // Rating exactly 1000 and the current version, so only its C1 of 3 keeps quick match out
        // until queues are allowed.
        RemoteRoom("Queued", 1000, 3, GoogleSheetDatabase.ActiveStatVersion);

        InputLines.Run("click QuickMatchButton");
        InputLines.Run("wait 60");
        var menu = (QuickMatchMenuController)MainUI.Instance.PaperScroll.PeekPage();
        bool buttonsAtFirst = menu.PlayAIButton.gameObject.activeSelf;
        // After 60 plus 1640 waited, the widenings are over and both PlayAIButton and
        // ViewArenasButton show, while after 60 PlayAIButton is still hidden.
        InputLines.Run("wait 1640");
        bool buttonsAfterWidenings = menu.PlayAIButton.gameObject.activeSelf && menu.ViewArenasButton.gameObject.activeSelf;
        var roomBeforeQueues = PhotonNetwork.room;
        InputLines.Run("click AllowQueuesButton");
        InputLines.Run("wait 20");
        string queuedRoom = PhotonNetwork.room != null ? PhotonNetwork.room.Name : null;

        Assert.False(buttonsAtFirst);
        Assert.True(buttonsAfterWidenings);
        Assert.Null(roomBeforeQueues);
        Assert.Equal("Queued", queuedRoom);
    }

    [Fact]
    public void PlayAiOpensAVersusArenaWhereTheAiGodTakesTheOtherSeat()
    {
        SignedInToMainMenu();
        InputLines.Run("click QuickMatchButton");
        // The same 1700 after which the previous test finds PlayAIButton shown.
        InputLines.Run("wait 1700");
        InputLines.Run("click PlayAIButton");
        InputLines.Run("wait 300");
        InputLines.Run("click HumanFactionButton");
        // RunUntil returns the frames run rather than failing, so the GameState assertion below is
        // what fails if PrepareForWar is not reached within 3000 frames.
        CleanBoot.RunUntil(() => RALRENOR.Net.GameManager.Instance.GameState == RALRENOR.Net.GameManager.State.PrepareForWar, 3000);

        Assert.Equal("ActiveRoomState/InRoomState", StatePath);
        Assert.IsType<VersusMatchSettings>(ActiveRoomState.Instance.MatchSettings);
        Assert.True(ActiveRoomState.Instance.MatchSettings.HasAI);
        // The AI match stays online: offlineMode is false although the second seat is the AI's.
        Assert.False(PhotonNetwork.offlineMode);
        Assert.True(RALRENOR.Net.GameManager.Instance.AIPlayerPresent);
        Assert.Equal(RALRENOR.Net.GameManager.State.PrepareForWar, RALRENOR.Net.GameManager.Instance.GameState);
    }

    // ---- browse and join arenas ----

    [Fact]
    public void ArenaListShowsTheLobbysRoomsRefusesOneOfAnotherStatVersionAndJoinsTheOther()
    {
        SignedInToMainMenu();
        int version = GoogleSheetDatabase.ActiveStatVersion;
        RemoteRoom("Alpha", 900, 1, version);
        RemoteRoom("Beta", 1000, 0, version - 1);

        InputLines.Run("click ArenasButton");
        InputLines.Run("wait 150");
        // Rows without a Room are left out; ToDictionary keys the rest by room name and would
        // throw on two rows with the same name.
        var rows = UnityEngine.Object.FindObjectsOfType<RoomInfoController>().Where(r => r.Room != null).ToDictionary(r => r.Room.Name);
        // Beta has the previous stat version, so its button opens an error page instead of
        // joining; the page is read before Back.
        rows["Beta"].ActionButton.onClick.Invoke();
        var pageAfterBeta = MainUI.Instance.PaperScroll.PeekPage();
        InputLines.Run("click BackButton");
        InputLines.Run("wait 30");
        string stateAfterBeta = StatePath;
        rows["Alpha"].ActionButton.onClick.Invoke();
        InputLines.Run("wait 200");

        Assert.Equal(new[] { "Alpha", "Beta" }, rows.Keys.OrderBy(k => k));
        // Black for the current stat version and red for another, as the Alpha and Beta rows show.
        Assert.Equal(Color.black, rows["Alpha"].RoomNameTextField.color);
        Assert.Equal(Color.red, rows["Beta"].RoomNameTextField.color);
        Assert.IsType<ErrorMenuController>(pageAfterBeta);
        Assert.Equal("InRealmState/JoinRoomState", stateAfterBeta);
        Assert.Equal("Alpha", PhotonNetwork.room.Name);
        Assert.Equal("ActiveRoomState/InRoomState", StatePath);
    }

    // ---- create an arena and its Photon room ----

    [Fact]
    public void ATakenRandomNameIsRetriedWithANumericSuffixAndAPrivateArenaIsHidden()
    {
        SignedInToMainMenu();
        InputLines.Run("click ArenasButton");
        InputLines.Run("wait 150");
        InputLines.Run("click CreateRoomButton");
        InputLines.Run("wait 60");
        string name = ((CreateRoomController)MainUI.Instance.PaperScroll.PeekPage()).RoomName;
        // A remote room takes the name the page shows, so creating under that name must retry with
        // a suffix.
        RemoteRoom(name, 1000, 0, GoogleSheetDatabase.ActiveStatVersion);
        InputLines.Run("click PrivateToggle");
        InputLines.Run("click Createbutton");
        InputLines.Run("wait 200");

        var room = PhotonNetwork.room;
        Assert.StartsWith(name, room.Name);
        // The text after the shown name must parse as an int from 1 to 98.
        Assert.InRange(int.Parse(room.Name.Substring(name.Length)), 1, 98);
        Assert.False(room.IsVisible);
        Assert.Equal(8, room.MaxPlayers);
        // C0 is the 1000 rating set in SignedInToMainMenu and C2 the active stat version; "idr" is
        // only checked to be 32 characters long.
        Assert.Equal(1000, room.CustomProperties["C0"]);
        Assert.Equal(1, room.CustomProperties["C1"]); // the queue: our god, who entered it
        Assert.Equal(GoogleSheetDatabase.ActiveStatVersion, room.CustomProperties["C2"]);
        Assert.Equal(Faction.Neutral, room.CustomProperties["map"]);
        Assert.Equal(32, ((string)room.CustomProperties["idr"]).Length);
        Assert.True(ActiveRoomState.Instance.Room.Joined);
        Assert.Equal("ActiveRoomState/InRoomState", StatePath);
    }

    // ---- join a friend's game ----

    // The friend status that "-joingame" gives at launch takes the realm, once loaded, into the friend's arena.
    [Fact]
    public void AFriendsStatusFromTheLaunchConnectsTheRealmAndEntersTheirArena()
    {
        // The friend's room exists on the server before the scene is built, with C1 of 2 and stat
        // version 1.
        RemoteRoom("STORM HALL", 1000, 2, 1);
        m_root = Scene.Build();
        // Set after the scene is built and before space passes the splash.
        BootstrapMainUI.Instance.FriendStatus = new SSTP.FriendStatus(SSTP.FriendStatus.eStatus.InArena, "STORM HALL", Faction.Human, 1);
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        CleanBoot.RunUntil(() => StatePath == "ActiveRoomState/InRoomState", 4000);

        Assert.Equal("ActiveRoomState/InRoomState", StatePath);
        Assert.Equal("STORM HALL", PhotonNetwork.room.Name);
        Assert.IsType<VersusMatchSettings>(ActiveRoomState.Instance.MatchSettings);
        // Cleared once the arena is entered.
        Assert.Null(BootstrapMainUI.Instance.FriendStatus);
    }

    // ---- helpers ----

    // Another player's arena in the arena lobby, as CreatingRoomState lists it.
    private static Room RemoteRoom(string name, int rating, int queued, int statVersion)
    {
        var options = new RoomOptions();
        options.MaxPlayers = 8;
        // Only keys listed here appear in lobby listings, so C0, C1, C2 and map are the properties
        // the arena list and quick match can read.
        options.CustomRoomPropertiesForLobby = new[] { "C0", "C1", "C2", "map" };
        options.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "C0", rating }, { "C1", queued }, { "C2", statVersion }, { "map", Faction.Human } };
        // Every remote room uses the same lobby name and SqlLobby type, so all of them share one
        // listing.
        var lobby = new TypedLobby(BootstrapMainUI.DefaultLobbyName, LobbyType.SqlLobby);
        return PhotonNetwork.Server.CreateRemoteRoom(name, options, lobby, "host of " + name, Guid.NewGuid().ToString());
    }
}
