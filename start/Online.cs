// The start's scenes: online play: the launch overrides, Quick Match, Arenas, the arena lobby, chat, friends, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Online
{
    // The chat app id that the project's PhotonServerSettings asset holds.
    const string ChatAppId = "towers-chat";

    // The online states under the realm and the room, their pages, and what the boot scene's chat, HUD and god lack.
    public static void Build()
    {
        var settings = ScriptableObject.CreateInstance<ServerSettings>();
        settings.ChatAppID = ChatAppId;
        Resources.Register("PhotonServerSettings", settings);
        // The title's XP statistic: its leaderboard (the weekly board) resets every week.
        PlayFab.PlayFabLocalService.SetWeeklyReset(RALRENOR.UI.Controllers.WeeklyLeaderboardController.WEEKLY_LB_STAT);
        // NetManager outlives the rooms (the connecting page sets its telemetry in the realm): a system of the boot scene.
        Scene.Room.RoomSystemsPrefab.transform.Find("NetManager").SetParent(Scene.Systems.transform, false);
        // The chat window sits beside Canvas2D under its parent, while the HUD below sits inside
        // Canvas2D.
        Chat(Scene.Canvas2D.parent.Find("Chat").GetComponent<ChatController>());
        var hud = Scene.Canvas2D.Find("HUD").GetComponent<HUDController>();
        // The blue, red and spectator mic HUDs all get the same parts and start hidden.
        foreach (var mic in new[] { hud.BlueMicController, hud.RedMicController, hud.SpectatorMicController })
            MicHud(mic);
        // The god's voice: its microphone recorder, the speaker of its voice and the source it plays from.
        var god = Scene.LocalPlayerPrefab.GodPrefab;
        god.AddComponent<PhotonVoiceRecorder>();
        god.AddComponent<PhotonVoiceSpeaker>();
        god.AddComponent<AudioSource>();

        var realm = Scene.Realm;
        var mainMenu = Scene.MainMenu;
        var error = realm.ErrorState;
        var connecting = mainMenu.ConnectToNetworkState;
        // The error page must exist before the join, social and friends-list states take it as
        // their ErrorScreen below, and all three share this one prefab.
        error.ControllerPrefab = Pages.Prefab<ErrorMenuController>("ErrorMenu", Scene.Prefabs);
        connecting.ControllerPrefab = Pages.Prefab<ConnectToNetworkMenuController>("ConnectToNetworkMenu", Scene.Prefabs);

        var quickMatch = Scene.Add<QuickMatchState>("QuickMatchState", realm.transform);
        var joinRoom = Scene.Add<JoinRoomState>("JoinRoomState", realm.transform);
        var createRoom = Scene.Add<CreateRoomState>("CreateRoomState", realm.transform);
        var social = Scene.Add<SocialState>("SocialState", realm.transform);
        var friendsList = Scene.Add<FriendsListState>("FriendsListState", realm.transform);
        mainMenu.QuickMatchState = quickMatch;
        mainMenu.CreateOrJoinRoomState = joinRoom;
        mainMenu.SocialState = social;
        // The realm's network error check covers only the states in this list, so a new online
        // state needs adding here too.
        realm.StatesToNetworkErrorCheck.AddRange(new GameState[] { quickMatch, joinRoom, createRoom, social, friendsList });

        quickMatch.ControllerPrefab = Pages.Prefab<QuickMatchMenuController>("QuickMatchMenu", Scene.Prefabs);
        quickMatch.ReturnState = mainMenu;
        quickMatch.CreateOrJoinRoomState = joinRoom;
        quickMatch.FactionInfoList = realm.FactionInfoList;
        // The curve maps 0 to 0 and 1 to 100 in a straight line, so 0.25 gives 25 and 0.5 gives
        // 50.
        quickMatch.RatingIncrementation = AnimationCurve.Linear(0f, 0f, 1f, 100f);

        // joinRoom is the hub: the create page returns to it, and the friends list joins arenas
        // through it.
        joinRoom.ControllerPrefab = ArenaListPage(Scene.Prefabs);
        joinRoom.ErrorScreen = error.ControllerPrefab;
        joinRoom.CreateRoomState = createRoom;
        joinRoom.ReturnState = mainMenu;
        joinRoom.FriendsListState = friendsList;

        createRoom.ControllerPrefab = CreateArenaPage(Scene.Prefabs);
        createRoom.ReturnState = joinRoom;

        social.ControllerPrefab = Pages.Prefab<SocialScreenController>("SocialScreen", Scene.Prefabs);
        social.ErrorScreen = error.ControllerPrefab;
        social.FriendsListState = friendsList;
        social.MainMenuState = mainMenu;
        friendsList.ControllerPrefab = FriendsListPage(Scene.Prefabs);
        friendsList.ErrorScreen = error.ControllerPrefab;
        friendsList.ReturnState = social;
        friendsList.JoinRoomState = joinRoom;
        Scene.Controllers.PlayerArenaProfileController = Pages.Prefab<PlayerArenaProfileController>("PlayerArenaProfile", Scene.Prefabs);
        Scene.Controllers.FriendInviteMenuController = Pages.Prefab<FriendInviteMenuController>("FriendInviteMenu", Scene.Prefabs);

        // The room joins an existing arena by name; a quick match has joined it already and goes straight in.
        var room = Scene.Room;
        var joining = Scene.Add<JoiningRoomState>("JoiningRoomState", room.transform);
        // InRoomState must already be a child of the room. If it is not, Find gives null and
        // GetComponent throws.
        var inRoom = room.transform.Find("InRoomState").GetComponent<GameState>();
        joining.SuccessState = inRoom;
        joining.ErrorState = error;
        room.JoinRoomState = joining;
        room.QuickJoinRoomState = inRoom;

        // The arena scene's lobby screen: a copy comes with each load of the arena scene and goes with its unload (while
        // this build's prefab lasts: a scene built again, as the tests do, leaves the old handlers behind).
        var arenaScenes = new HashSet<string>();
        // The set keeps each scene name once, however many factions share that scene.
        foreach (var pair in realm.FactionInfoList.FactionInfos)
        {
            if (pair.Key != Faction.Invalid)
                arenaScenes.Add(pair.Value.SceneData.ArenaScene.SceneName);
        }
        var lobbyPrefab = LobbyScreen(Scene.Prefabs, Scene.TrialsData, Scene.CommonData);
        GameObject lobby = null;
        // Only one copy is tracked. Each load of an arena scene overwrites lobby, and an unload
        // destroys the copy from the latest load.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (lobbyPrefab != null && arenaScenes.Contains(scene.name))
                lobby = Object.Instantiate(lobbyPrefab.gameObject);
        };
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += scene =>
        {
            if (arenaScenes.Contains(scene.name))
                Object.Destroy(lobby);
        };

        // The flag is static, so a scene built again adds no second FrameEnded handler, and each
        // change is logged once.
        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
    }

    // The chat window's parts that the boot scene leaves out: a channel toggle to copy for each channel (a label, the
    // selector), and the input line that sends what was typed when Return ends the edit.
    static void Chat(ChatController chat)
    {
        // Ten messages of a channel's history are fetched.
        chat.HistoryLengthToFetch = 10;
        chat.ChannelToggleToInstantiate.gameObject.AddComponent<ChannelSelector>();
        Scene.Add<TextMeshProUGUI>("Label", chat.ChannelToggleToInstantiate.transform);
        // The template stays inactive, so only its copies show.
        chat.ChannelToggleToInstantiate.gameObject.SetActive(false);
        chat.InputFieldChat.onEndEdit.AddListener(text => chat.OnEnterSend());
    }

    // After each frame: what the online log shows and the game doesn't log itself: the chat window's channel when its
    // text changes, the local god's microphone when it starts or stops sending, the weekly leaderboard while it shows.
    static void FrameEnded()
    {
        var chat = ChatController.Instance;
        // With no chat window the text is null and nothing is logged. The next window's text then
        // logs even if it matches the last one.
        string text = chat != null ? chat.CurrentChannelText.text : null;
        if (text != null && text != s_chatText)
        {
            var shown = System.Array.Find(chat.GetComponentsInChildren<ChannelSelector>(), selector => selector.GetComponent<Toggle>().isOn);
            // A channel text of "hi\nyo\n" is logged as "#CHAT# <channel>: hi | yo". With no
            // toggle on, the channel prefix is left out.
            Debug.Log("#CHAT# " + (shown != null ? shown.Channel + ": " : "") + text.TrimEnd().Replace("\n", " | "));
        }
        s_chatText = text;
        var god = Player.LocalPlayer != null ? Player.LocalPlayer.God : null;
        bool sending = god != null && god.VoiceRecorder != null && god.VoiceRecorder.IsTransmitting;
        // This logs on change only. s_sending starts false, so nothing is logged until the god
        // first sends.
        if (sending != s_sending)
            Debug.Log("#MIC# " + (sending ? "Sending" : "Not sending"));
        s_sending = sending;
        // FindObjectOfType sees only active objects and gives null when there is none, which
        // leaves board null.
        var weekly = Object.FindObjectOfType<WeeklyLeaderboardController>();
        string board = null;
        if (weekly != null && weekly.LeaderboardViewObject.activeSelf)
        {
            board = "champion " + weekly.ChampionText.text + " " + weekly.ChampionScore.text + " |";
            foreach (var entry in weekly.CurrentLeaderboardEntries)
            {
                if (entry.gameObject.activeSelf)
                    board += " " + entry.EntryText.text + " " + entry.NameText.text + " " + entry.ScoreText.text;
            }
        }
        // Once the countdown shows, when the board changes (not with each second of the countdown).
        bool counting = board != null && weekly.TimeLeftText.text.StartsWith("Ends In");
        // Until the countdown text starts with "Ends In", s_board keeps its old value, so rows
        // filled in before the countdown are logged once it starts.
        if (counting && board != s_board)
            Debug.Log("#LB# Weekly leaderboard: " + weekly.TimeLeftText.text + ", " + board);
        // A hidden board resets s_board to null, so opening it again logs the board afresh.
        if (counting || board == null)
            s_board = board;
    }

    /// <summary>
    /// These last across builds, like the handlers subscribed in Build.
    /// </summary>
    static bool s_watchingFrames;
    static string s_chatText;
    static bool s_sending;
    static string s_board;

    // A desktop mic HUD (hidden until the local god's voice is set up): the speaking lines, the background that
    // shows push-to-talk held, the muted tick, the input level and threshold sliders, the push-to-talk or open-mic text.
    static void MicHud(MicController mic)
    {
        Pages.FillUiFields(mic);
        // Slider is not among the types FillUiFields fills, so the two sliders are added by name.
        mic.MicInputSlider = Pages.UiPart<Slider>(mic, "MicInputSlider");
        mic.ThresholdSlider = Pages.UiPart<Slider>(mic, "ThresholdSlider");
        mic.gameObject.SetActive(false);
    }

    // The arena's lobby screen (the board beside the table): the mode panels, the seats' names, scores and factions,
    // the arena's name, type, age and counters, the phase and its timer, the queue with Join and Leave, the arena
    // leaderboard, the trial's rules and enemy strengths, and the weekly leaderboard it opens.
    public static GameManagerViewController LobbyScreen(Transform holder, RALRENOR.GameModes.Trials.TheTrialsData trials, CommonData data)
    {
        var view = Pages.Prefab<GameManagerViewController>("ArenaLobby", holder);
        view.ShouldDisable = false; // a part of the arena scene, not a page: the boot's hiding of the pages leaves it
        view.JoinQueueButton.name = "LobbyJoinQueueButton";
        view.LeaveQueueButton.name = "LobbyLeaveQueueButton";
        // The map starts empty: no faction has a sprite here.
        view.FactionImages = new Dictionary<Faction, Sprite>();
        foreach (var panel in new[] { "MultiplayerPanel", "QuickMatchPracticePanel", "PracticePanel", "TrialsPanel", "ArenaView" })
            typeof(GameManagerViewController).GetField(panel).SetValue(view, Scene.NewObject(panel, view.transform));
        view.TrialRulesPanel = Scene.Add<TrialRulesPanel>("TrialRules", view.TrialsPanel.transform);
        view.TrialRulesPanel.Data = trials;
        view.TrialRulesPanel.CommonData = data;
        // There are three rule images and eight strength images, each with a Label child (Rule0 to
        // Rule2, Strength0 to Strength7).
        view.TrialRulesPanel.Rules = Labelled<Image>("Rule", 3, view.TrialRulesPanel.transform);
        view.EnemyStrengthsPanel = Scene.Add<EnemyStrengthsPanel>("EnemyStrengths", view.TrialsPanel.transform);
        view.EnemyStrengthsPanel.EnemyStrengths = Labelled<Image>("Strength", 8, view.EnemyStrengthsPanel.transform);
        view.EnemyStrengthsPanel.NoEnemyStrengthText = Scene.Add<TextMeshProUGUI>("NoEnemyStrength", view.EnemyStrengthsPanel.transform);
        // There are six queue seats, QueueEntry0 to QueueEntry5, each with a Name text under
        // ArenaView.
        view.QueueEntries = new QueueEntryController[6];
        for (int i = 0; i < view.QueueEntries.Length; i++)
        {
            view.QueueEntries[i] = Scene.Add<QueueEntryController>("QueueEntry" + i, view.ArenaView.transform);
            view.QueueEntries[i].NameText = Scene.Add<TextMeshProUGUI>("Name", view.QueueEntries[i].transform);
        }
        // This makes five arena leaderboard rows, ArenaLeaderboard0 to ArenaLeaderboard4.
        view.LeaderBoardEntries = Entries("ArenaLeaderboard", 5, view.ArenaView.transform).ToArray();
        view.WeeklyLeaderboardControllerPrefab = WeeklyLeaderboard(holder);
        return view;
    }

    // The weekly leaderboard: this or last week, top 10 or around me, all or friends, up and down, the champion, the
    // countdown to the reset, the board's rows and my rows.
    public static WeeklyLeaderboardController WeeklyLeaderboard(Transform holder)
    {
        var weekly = Pages.Prefab<WeeklyLeaderboardController>("WeeklyLeaderboard", holder);
        // Like the lobby, the weekly board is left out of the boot's hiding of the pages.
        weekly.ShouldDisable = false;
        // The view must exist before the rows, which go under it. FrameEnded reads its activeSelf
        // to know whether the board shows.
        weekly.LeaderboardViewObject = Scene.NewObject("LeaderboardView", weekly.transform);
        weekly.BusySpinner = Scene.NewObject("BusySpinner", weekly.transform);
        // Both lists take their length from NumEntries as the controller holds it, so the top rows
        // and my rows match in count.
        weekly.CurrentLeaderboardEntries = Entries("Top", weekly.NumEntries, weekly.LeaderboardViewObject.transform);
        weekly.MyLeaderboardEntries = Entries("Mine", weekly.NumEntries, weekly.LeaderboardViewObject.transform);
        return weekly;
    }

    // Leaderboard rows: a position, a name and a score.
    static List<LeaderBoardEntryController> Entries(string name, int count, Transform parent)
    {
        var entries = new List<LeaderBoardEntryController>();
        // A count of zero gives an empty list.
        for (int i = 0; i < count; i++)
        {
            var entry = Scene.Add<LeaderBoardEntryController>(name + i, parent);
            Pages.FillUiFields(entry);
            entries.Add(entry);
        }
        return entries;
    }

    // Parts with a label under each.
    static T[] Labelled<T>(string name, int count, Transform parent) where T : Component
    {
        var parts = new T[count];
        for (int i = 0; i < count; i++)
        {
            parts[i] = Scene.Add<T>(name + i, parent);
            Scene.Add<TextMeshProUGUI>("Label", parts[i].transform);
        }
        return parts;
    }

    // The arena list page: the paged room list with its rows (an arena's name, its players and Play).
    public static JoinRoomController ArenaListPage(Transform holder)
    {
        var row = Pages.Prefab<RoomInfoController>("RoomInfo", holder);
        // Pages.Prefab makes a plain Transform, and the row serves as a UI prefab, so it gets a
        // RectTransform.
        row.gameObject.AddComponent<RectTransform>();
        var list = Pages.Prefab<RoomListController>("RoomList", holder);
        list.InfoPrefab = row.gameObject;
        // There are five arenas per page, so twelve arenas make three pages of 5, 5 and 2.
        list.ItemsPerPage = 5;
        var page = Pages.Prefab<JoinRoomController>("JoinRoomMenu", holder);
        page.RoomListControllerPrefab = list.gameObject;
        return page;
    }

    // The create-arena page: the random name, Change name, the Public and Private toggles, Create.
    public static CreateRoomController CreateArenaPage(Transform holder)
    {
        var page = Pages.Prefab<CreateRoomController>("CreateRoomMenu", holder);
        page.ArenaToggle = Scene.Add<ToggleGroup>("ArenaToggle", page.transform);
        foreach (var type in new[] { CreateRoomController.eArenaType.Public, CreateRoomController.eArenaType.Private })
            Scene.Add<Toggle>(type + "Toggle", page.ArenaToggle.transform).group = page.ArenaToggle;
        return page;
    }

    // The friends list page: its paged viewport with a row per friend (name, status, invite badges).
    public static FriendsListController FriendsListPage(Transform holder)
    {
        var row = Pages.Prefab<FriendInfoController>("FriendInfo", holder);
        row.gameObject.AddComponent<RectTransform>();
        // The two badges are not types FillUiFields fills, so they are added by name.
        row.NewFriendNotification = Pages.UiPart<NewFriendNotification>(row, "NewFriend");
        row.InviteSentNotification = Pages.UiPart<InviteSentNotification>(row, "InviteSent");
        var viewport = Pages.Prefab<FriendsListViewportController>("FriendsViewport", holder);
        viewport.InfoPrefab = row.gameObject;
        // Five friends show per page, as in the arena list.
        viewport.ItemsPerPage = 5;
        var page = Pages.Prefab<FriendsListController>("FriendsList", holder);
        page.FriendListViewportControllerPrefab = viewport.gameObject;
        return page;
    }
}
