// J14/J17/J19/J20/J121/J122: realm menus that open a room or change a setting. The start's boot scene gives the
// menu scroll, the player and the systems; its realm has none of these menus yet, so (as MatchmakingTests does)
// each test builds the states it needs under a realm of its own beside a room state that records what it is
// asked to open, and the page prefabs with their buttons, texts and toggles filled in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly string m_previousDataPath = Application.persistentDataPath;
    private readonly int m_previousStatVersion = GoogleSheetDatabase.ActiveStatVersion;
    private GameObject m_prefabs;
    private GameState m_menus;
    private MenuRealm m_realm;
    private RecordingRoomState m_room;

    public MenuTests()
    {
        Engine.Reset();
        Input.ResetInputAxes(); // keys held at the end of another test
        typeof(LocalSettings).GetField("m_loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false); // settings loaded by another test
        PlayFab.PlayFabLocalService.Reset();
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
    }

    public void Dispose()
    {
        LocalizationManager.CurrentLanguage = "English";
        GoogleSheetDatabase.ActiveStatVersion = m_previousStatVersion;
        PhotonNetwork.ResetState();
        Application.SetPersistentDataPath(m_previousDataPath);
        PlayFab.PlayFabSettings.TitleDataPath = null;
        m_dir.Dispose();
    }

    // ---- J19: single-player menu ----

    [Fact]
    public void SinglePlayerMenuGoesToPracticeOrTrialsAndBackPopsItsPage()
    {
        var nav = MenuState<SinglePlayerNavState>("SinglePlayerNavState");
        nav.SinglePlayerControllerPrefab = Prefab<SinglePlayerController>("SinglePlayerMenu");
        nav.ReturnState = MenuState<GameState>("Menu");
        nav.TrialSelectState = MenuState<GameState>("Trials");
        nav.SetupPracticeModeState = MenuState<GameState>("Practice");
        var pageUnder = MainUI.Instance.PaperScroll.PeekPage();

        Enter(nav);
        var menu = (SinglePlayerController)MainUI.Instance.PaperScroll.PeekPage();
        menu.PracticeButton.onClick.Invoke();
        Engine.Step();
        var afterPractice = m_realm.CurrentSubState.name;
        Enter(nav);
        menu.TheTrials.onClick.Invoke();
        Engine.Step();
        var afterTrials = m_realm.CurrentSubState.name;
        Enter(nav);
        menu.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal("Practice", afterPractice);
        Assert.Equal("Trials", afterTrials);
        Assert.Equal("Menu", m_realm.CurrentSubState.name);
        Assert.Same(pageUnder, MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- J20: practice setup ----

    [Fact]
    public void PracticeStartsFromTheDefaultsAndCreateOpensAnOfflinePracticeRoomWithTheChoices()
    {
        var setup = MenuState<SetupPracticeModeState>("SetupPracticeModeState");
        var prefab = Prefab<SetupPracticeModeController>("PracticeMenu");
        prefab.MapFactions = new[] { Faction.Human, Faction.Undead, Faction.Demon };
        prefab.MapToggle = ToggleGroupOf(prefab, "MapToggle", 3);
        prefab.OpponentToggle = ToggleGroupOf(prefab, "OpponentToggle", 3);
        prefab.DifficultyButtonImages = new List<Image> { UiPart<Image>(prefab, "Easy"), UiPart<Image>(prefab, "Medium"), UiPart<Image>(prefab, "Hard") };
        prefab.Defaults = ScriptableObject.CreateInstance<PracticeDefaults>();
        prefab.Defaults.Map = Faction.Demon;
        prefab.Defaults.AIFaction = Faction.Undead;
        prefab.Defaults.Difficulty = 0.5f;
        setup.ControllerPrefab = prefab;

        Enter(setup);
        var menu = (SetupPracticeModeController)MainUI.Instance.PaperScroll.PeekPage();
        var defaults = new object[] { menu.SelectedMapFaction, menu.OpponentFaction, menu.Difficulty };
        var highlighted = menu.DifficultyButtonImages.Select(i => i.enabled).ToArray();
        menu.MapToggle.GetComponentsInChildren<Toggle>()[1].isOn = true;
        menu.OpponentToggle.GetComponentsInChildren<Toggle>()[2].isOn = true;
        menu.HardButton.onClick.Invoke();
        menu.PlayButton.onClick.Invoke();
        Engine.Step();

        Assert.Equal(new object[] { Faction.Demon, Faction.Undead, 0.5f }, defaults);
        Assert.Equal(new[] { false, true, false }, highlighted);
        Assert.Equal(new[] { false, false, true }, menu.DifficultyButtonImages.Select(i => i.enabled).ToArray());
        Assert.True(PhotonNetwork.offlineMode);
        Assert.Same(m_room, m_menus.CurrentSubState);
        Assert.Equal(ScriptLocalization.MNU_Practice, m_room.Room.Name);
        Assert.Equal(Faction.Undead, m_room.Room.Map);
        Assert.True(m_room.IsPracticeRoom);
        Assert.False(m_room.RoomExists);
        var match = Assert.IsType<PracticeMatchSettings>(m_room.MatchSettings);
        Assert.Equal(Faction.Demon, Private(match, "m_opponentFaction"));
        Assert.Equal(1f, Private(match, "m_difficulty"));
    }

    // ---- J14: create an arena ----

    [Fact]
    public void CreateArenaNamesItFromTheRoomNamesAndOpensAPrivateVersusRoom()
    {
        RoomNames(new[] { "TST_Adj_Storm" }, new[] { "TST_Noun_Hall" });
        var create = MenuState<CreateRoomState>("CreateRoomState");
        create.ControllerPrefab = Prefab<CreateRoomController>("CreateRoomMenu");
        create.ControllerPrefab.ArenaToggle = ToggleGroupOf(create.ControllerPrefab, "ArenaToggle", 2);

        Enter(create);
        var menu = (CreateRoomController)MainUI.Instance.PaperScroll.PeekPage();
        var nameShown = menu.RoomName;
        var typeAtFirst = menu.ArenaType;
        menu.ArenaToggle.GetComponentsInChildren<Toggle>()[1].isOn = true;
        menu.Createbutton.onClick.Invoke();
        Engine.Step();

        Assert.Equal("STORMY HALL", nameShown);
        Assert.Equal(CreateRoomController.eArenaType.Public, typeAtFirst);
        Assert.Same(m_room, m_menus.CurrentSubState);
        Assert.Equal("STORMY HALL", m_room.Room.Name);
        Assert.Equal(CreateRoomController.eArenaType.Private, m_room.Room.ArenaType);
        Assert.Equal(7, m_room.Room.StatVersion);
        Assert.False(m_room.RoomExists);
        Assert.False(m_room.IsPracticeRoom);
        Assert.IsType<VersusMatchSettings>(m_room.MatchSettings);
    }

    // ---- J17: room model ----

    [Fact]
    public void RoomCountsPlayersAndHumansFindsGodsAndKeepsTheChosenMapInTheRoomProperties()
    {
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("Practice");
        Engine.Step();
        var room = new RALRENOR.Room(new RoomCreationOptions("Practice", Faction.Human));
        var human = NewGod<God>("Human", "god-1");
        var spectator = NewGod<God>("Spectator", "god-2");
        spectator.State = God.GodState.Spectating;
        var ai = NewGod<RALRENOR.AI.AIPlayer>("AI", "god-3");
        human.State = ai.State = God.GodState.DecidingWhetherToPlay;
        room.Gods.AddRange(new God[] { human, spectator, ai });
        var removed = new List<God>();
        room.OnGodRemoved += removed.Add;

        var counts = new[] { room.GetNumGodsInRoom(), room.NumPlayers, room.GetNumHumanGodsInRoom() };
        room.SetMapChosen(Faction.Undead);
        var mapProperty = PhotonNetwork.room.CustomProperties["map"];
        room.RemoveGodFromRoom(ai);
        room.RemoveGodFromRoom(ai); // an AI that already left is let go
        Exception strangerRemoved = Record.Exception(() => room.RemoveGodFromRoom(NewGod<God>("Stranger", "god-4")));

        Assert.Equal(Faction.Undead, mapProperty);
        Assert.Equal(new[] { 3, 2, 2 }, counts);
        Assert.Equal(new[] { 1, 2 }, new[] { room.NumPlayers, room.GetNumHumanGodsInRoom() });
        Assert.Same(spectator, room.FindGodWithID("god-2"));
        Assert.Null(room.FindGodWithID("god-3"));
        Assert.Equal(new God[] { ai, ai }, removed);
        Assert.NotNull(strangerRemoved);
    }

    // ---- J122: language ----

    [Fact]
    public void PickingALanguageRelocalizesHighlightsItAndBackSavesAndReturns()
    {
        LocalizationManager.LoadTerms("English", new Dictionary<string, string> { { "TST_Practice", "Practice" } });
        LocalizationManager.LoadTerms("French", new Dictionary<string, string> { { "TST_Practice", "Entraînement" } });
        var label = new GameObject("Label");
        var text = label.AddComponent<TextMeshProUGUI>();
        label.AddComponent<Localize>().SetTerm("TST_Practice");
        var state = MenuState<LanguageSettingsState>("LanguageSettingsState");
        var prefab = Prefab<LanguageSettingsController>("LanguageMenu");
        prefab.LanguageButtons = new[] { UiPart<Button>(prefab, "English"), UiPart<Button>(prefab, "French") };
        foreach (var button in prefab.LanguageButtons)
            button.gameObject.AddComponent<Image>();
        state.LanguageControllerPrefab = prefab;
        state.ReturnState = MenuState<GameState>("Settings");
        System.IO.File.Delete("LocalSettings.json");

        Enter(state);
        var menu = (LanguageSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        var englishText = text.text;
        menu.LanguageButtons[1].onClick.Invoke();
        var frenchText = text.text;
        var colours = menu.LanguageButtons.Select(b => b.GetComponent<Image>().color).ToArray();
        menu.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal("Practice", englishText);
        Assert.Equal("Entraînement", frenchText);
        Assert.Equal("French", LocalizationManager.CurrentLanguage);
        Assert.Equal(new[] { menu.UnselectedLanguageColor, menu.CurrLanguageColor }, colours);
        Assert.True(System.IO.File.Exists("LocalSettings.json"));
        Assert.Equal("Settings", m_realm.CurrentSubState.name);
        Assert.False(menu);
    }

    // ---- J121: key rebinding ----

    [Fact]
    public void ATakenKeyMarksItsOldActionBlocksApplyAndBackRestoresTheKeys()
    {
        var screen = KeyMappingScreen();
        var list = screen.GetComponentInChildren<KeyMappingListController>();
        var rows = list.GetComponentsInChildren<KeyMappingInfoController>();
        int forward = Row(KeyMappingsData.KeySemantic.CamMoveForward);
        int backward = Row(KeyMappingsData.KeySemantic.CamMoveBackward);

        rows[forward].ChangeButton.onClick.Invoke();
        string whileWaiting = rows[forward].KeyTextField.text;
        Input.SimulateKeyDown(KeyCode.S);
        Engine.Step();
        Input.SimulateKeyUp(KeyCode.S);
        Engine.Step();
        var keysAfterChange = new[] { Mapped(forward), Mapped(backward) };
        var keyWhileOpen = Key(KeyMappingsData.KeySemantic.CamMoveBackward);
        bool marked = rows[backward].Exclamation.activeSelf && screen.Exclamation.activeSelf;
        bool applyAllowed = screen.ApplyButton.interactable;
        screen.BackButton.onClick.Invoke();

        Assert.Equal("-", whileWaiting);
        Assert.Equal(new[] { KeyCode.S, KeyCode.None }, keysAfterChange);
        Assert.Equal(KeyCode.None, keyWhileOpen); // the game's keys are off while the page is open
        Assert.True(marked);
        Assert.False(applyAllowed);
        Assert.Equal(KeyCode.W, Key(KeyMappingsData.KeySemantic.CamMoveForward));
        Assert.Equal(KeyCode.S, Key(KeyMappingsData.KeySemantic.CamMoveBackward));
    }

    [Fact]
    public void AFreeKeyIsAppliedAndSavedAndDefaultsRevertTheKeys()
    {
        var screen = KeyMappingScreen();
        var rows = screen.GetComponentInChildren<KeyMappingListController>().GetComponentsInChildren<KeyMappingInfoController>();
        int forward = Row(KeyMappingsData.KeySemantic.CamMoveForward);
        int applied = 0;
        screen.AddEventHandler(KeyMappingScreenController.Event.ApplyButtonPressed, c => applied++);

        rows[forward].ChangeButton.onClick.Invoke();
        Input.SimulateKeyDown(KeyCode.UpArrow);
        Engine.Step();
        Input.SimulateKeyUp(KeyCode.UpArrow);
        bool applyAllowed = screen.ApplyButton.interactable;
        screen.ApplyButton.onClick.Invoke();
        string saved = System.IO.File.ReadAllText("LocalSettings.json");
        screen.DefaultButton.onClick.Invoke();

        Assert.True(applyAllowed);
        Assert.Equal(1, applied);
        Assert.Contains("\"Key\":" + (int)KeyCode.UpArrow, saved);
        Assert.Equal(KeyCode.W, Key(KeyMappingsData.KeySemantic.CamMoveForward));
        Assert.Equal(StringUtil.StringifyKeyCode(KeyCode.W), rows[forward].KeyTextField.text);
    }

    // ---- helpers ----

    private static KeyCode Key(KeyMappingsData.KeySemantic semantic)
    {
        return LocalSettings.KeyMappingData.GetKeyForSemantic(semantic);
    }

    private static KeyCode Mapped(int row)
    {
        return LocalSettings.KeyMappingData.KeyMappings[row].Key;
    }

    private static int Row(KeyMappingsData.KeySemantic semantic)
    {
        return Array.FindIndex(LocalSettings.KeyMappingData.KeyMappings, m => m.Semantic == semantic);
    }

    // The key mapping page as InRealmControlsState opens it: instantiated, shown, pushed on the menu scroll.
    private KeyMappingScreenController KeyMappingScreen()
    {
        var row = Prefab<KeyMappingInfoController>("KeyMappingRow");
        row.gameObject.AddComponent<RectTransform>();
        row.Exclamation = new GameObject("Exclamation");
        row.Exclamation.transform.SetParent(row.transform, false);
        var list = Prefab<KeyMappingListController>("KeyMappingList");
        list.keymappingInfoPrefab = row.gameObject;
        list.ScrollbarIncrementer = UiPart<ScrollbarIncrementer>(list, "Scrollbar");
        var prefab = Prefab<KeyMappingScreenController>("KeyMappingScreen");
        prefab.KeyMappingListControllerPrefab = list.gameObject;
        prefab.Exclamation = new GameObject("Exclamation");
        prefab.Exclamation.transform.SetParent(prefab.transform, false);
        var screen = UnityEngine.Object.Instantiate(prefab);
        screen.Show();
        MainUI.Instance.PaperScroll.PushPage(screen);
        Engine.RunFrames(60);
        return screen;
    }

    private static object Private(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    // A god in the room's list, as a scene holds it (not woken: the room model only reads it).
    private static T NewGod<T>(string name, string id) where T : God
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var god = go.AddComponent<T>();
        typeof(God).GetProperty("GodID").SetValue(god, id);
        return god;
    }

    // The realm's room names as DebugRoomNameInit sets them, with their English translations.
    private static void RoomNames(string[] adjectives, string[] nouns)
    {
        LocalizationManager.LoadTerms("English", new Dictionary<string, string> { { adjectives[0], "Stormy" }, { nouns[0], "Hall" } });
        var names = ScriptableObject.CreateInstance<RoomNameData>();
        names.RoomAdjectives = adjectives.ToList();
        names.RoomNouns = nouns.ToList();
        var go = new GameObject("DebugRoomNameInit");
        go.SetActive(false);
        go.AddComponent<DebugRoomNameInit>().RoomNameData = names;
        go.SetActive(true);
    }

    // A toggle group with its toggles as children, all off. (The toggles are left out of the group: the engine
    // stand-in counts a child toggle as enabled during its page's Awake, before its OnEnable has registered it with
    // the group, so turning it on there fails; in Unity it is not yet active and enabled at that point.)
    private static ToggleGroup ToggleGroupOf(Component page, string name, int count)
    {
        var group = UiPart<ToggleGroup>(page, name);
        for (int i = 0; i < count; i++)
        {
            var toggle = UiPart<Toggle>(group, name + i);
            toggle.isOn = false;
        }
        return group;
    }

    private static T UiPart<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<RectTransform>();
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    private T MenuState<T>(string name) where T : GameState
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
        return NewState<T>(name, m_realm.transform);
    }

    private void Enter(GameState state)
    {
        if (!m_menus.gameObject.activeSelf)
        {
            m_menus.gameObject.SetActive(true);
            Engine.Step();
        }
        m_realm.SwitchState(state);
        Engine.RunFrames(60); // the page scrolls in
    }

    private static T NewState<T>(string name, Transform parent) where T : GameState
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // A page prefab: the controller with a child for each of its buttons, texts and images, kept (active) under
    // an inactive holder, as assets are.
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
            object value = field.GetValue(component);
            if (value != null && !(value is UnityEngine.Object && !(UnityEngine.Object)value))
                continue;
            var type = field.FieldType;
            if (type == typeof(Button) || type == typeof(TextMeshProUGUI) || type == typeof(Image) || type == typeof(RectTransform))
            {
                var part = UiPart<Component>(component, field.Name);
                part = part.GetComponent(type) ?? part.gameObject.AddComponent(type);
                field.SetValue(component, part);
                if (part is Button)
                    ((Button)part).targetGraphic = part.gameObject.AddComponent<Image>();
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

    // The realm the menus belong to, without loading the realm's scene.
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
