// J14/J17/J19/J20/J121/J122: realm menus that open a room or change a setting. The language and key mapping pages are
// the start's (start/Menus.cs), entered from its settings page; the others are entered through the states each test
// builds under MenuHarness's realm (the boot scene gives the menu scroll, the player and the systems; the room state
// there records what it is asked to open).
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
    private readonly int m_previousStatVersion = GoogleSheetDatabase.ActiveStatVersion;
    private readonly MenuHarness m_harness;

    public MenuTests()
    {
        m_harness = new MenuHarness();
        GoogleSheetDatabase.ActiveStatVersion = 7;
    }

    public void Dispose()
    {
        GoogleSheetDatabase.ActiveStatVersion = m_previousStatVersion;
        m_harness.Dispose();
    }

    // ---- J19: single-player menu ----

    [Fact]
    public void SinglePlayerMenuGoesToPracticeOrTrialsAndBackPopsItsPage()
    {
        var nav = m_harness.MenuState<SinglePlayerNavState>("SinglePlayerNavState");
        nav.SinglePlayerControllerPrefab = m_harness.Prefab<SinglePlayerController>("SinglePlayerMenu");
        nav.ReturnState = m_harness.MenuState<GameState>("Menu");
        nav.TrialSelectState = m_harness.MenuState<GameState>("Trials");
        nav.SetupPracticeModeState = m_harness.MenuState<GameState>("Practice");
        var pageUnder = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(nav);
        var menu = (SinglePlayerController)MainUI.Instance.PaperScroll.PeekPage();
        menu.PracticeButton.onClick.Invoke();
        Engine.Step();
        var afterPractice = m_harness.Realm.CurrentSubState.name;
        m_harness.Enter(nav);
        menu.TheTrials.onClick.Invoke();
        Engine.Step();
        var afterTrials = m_harness.Realm.CurrentSubState.name;
        m_harness.Enter(nav);
        menu.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal("Practice", afterPractice);
        Assert.Equal("Trials", afterTrials);
        Assert.Equal("Menu", m_harness.Realm.CurrentSubState.name);
        Assert.Same(pageUnder, MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- J20: practice setup ----

    [Fact]
    public void PracticeStartsFromTheDefaultsAndCreateOpensAnOfflinePracticeRoomWithTheChoices()
    {
        var setup = m_harness.MenuState<SetupPracticeModeState>("SetupPracticeModeState");
        var prefab = m_harness.Prefab<SetupPracticeModeController>("PracticeMenu");
        prefab.MapFactions = new[] { Faction.Human, Faction.Undead, Faction.Demon };
        prefab.MapToggle = ToggleGroupOf(prefab, "MapToggle", 3);
        prefab.OpponentToggle = ToggleGroupOf(prefab, "OpponentToggle", 3);
        prefab.DifficultyButtonImages = new List<Image> { MenuHarness.UiPart<Image>(prefab, "Easy"), MenuHarness.UiPart<Image>(prefab, "Medium"), MenuHarness.UiPart<Image>(prefab, "Hard") };
        prefab.Defaults = ScriptableObject.CreateInstance<PracticeDefaults>();
        prefab.Defaults.Map = Faction.Demon;
        prefab.Defaults.AIFaction = Faction.Undead;
        prefab.Defaults.Difficulty = 0.5f;
        setup.ControllerPrefab = prefab;

        m_harness.Enter(setup);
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
        Assert.Same(m_harness.Room, m_harness.Menus.CurrentSubState);
        Assert.Equal(ScriptLocalization.MNU_Practice, m_harness.Room.Room.Name);
        Assert.Equal(Faction.Undead, m_harness.Room.Room.Map);
        Assert.True(m_harness.Room.IsPracticeRoom);
        Assert.False(m_harness.Room.RoomExists);
        var match = Assert.IsType<PracticeMatchSettings>(m_harness.Room.MatchSettings);
        Assert.Equal(Faction.Demon, Private(match, "m_opponentFaction"));
        Assert.Equal(1f, Private(match, "m_difficulty"));
    }

    // ---- J14: create an arena ----

    [Fact]
    public void CreateArenaNamesItFromTheRoomNamesAndOpensAPrivateVersusRoom()
    {
        RoomNames(new[] { "TST_Adj_Storm" }, new[] { "TST_Noun_Hall" });
        var create = m_harness.MenuState<CreateRoomState>("CreateRoomState");
        create.ControllerPrefab = m_harness.Prefab<CreateRoomController>("CreateRoomMenu");
        create.ControllerPrefab.ArenaToggle = ToggleGroupOf(create.ControllerPrefab, "ArenaToggle", 2);

        m_harness.Enter(create);
        var menu = (CreateRoomController)MainUI.Instance.PaperScroll.PeekPage();
        var nameShown = menu.RoomName;
        var typeAtFirst = menu.ArenaType;
        menu.ArenaToggle.GetComponentsInChildren<Toggle>()[1].isOn = true;
        menu.Createbutton.onClick.Invoke();
        Engine.Step();

        Assert.Equal("STORMY HALL", nameShown);
        Assert.Equal(CreateRoomController.eArenaType.Public, typeAtFirst);
        Assert.Same(m_harness.Room, m_harness.Menus.CurrentSubState);
        Assert.Equal("STORMY HALL", m_harness.Room.Room.Name);
        Assert.Equal(CreateRoomController.eArenaType.Private, m_harness.Room.Room.ArenaType);
        Assert.Equal(7, m_harness.Room.Room.StatVersion);
        Assert.False(m_harness.Room.RoomExists);
        Assert.False(m_harness.Room.IsPracticeRoom);
        Assert.IsType<VersusMatchSettings>(m_harness.Room.MatchSettings);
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
        System.IO.File.Delete("LocalSettings.json");

        m_harness.Enter(Menus.Settings);
        m_harness.Enter(Menus.Language);
        var menu = (LanguageSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        var title = menu.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        var languages = menu.LanguageButtons.Select(b => b.name).ToArray();
        var englishTitle = title.text;
        InputLines.Run("click French");
        var frenchTitle = title.text;
        var colours = menu.LanguageButtons.Select(b => b.GetComponent<Image>().color).ToArray();
        menu.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { "English", "French" }, languages);
        Assert.Equal("Languages", englishTitle);
        Assert.Equal("Langues", frenchTitle);
        Assert.Equal("French", LocalizationManager.CurrentLanguage);
        Assert.Equal("Paramètres", MainUI.Instance.PaperScroll.PeekPage().transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new[] { menu.UnselectedLanguageColor, menu.CurrLanguageColor }, colours);
        Assert.True(System.IO.File.Exists("LocalSettings.json"));
        Assert.Same(Menus.Settings, Scene.Realm.CurrentSubState);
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
        InputLines.Run("key S");
        var keysAfterChange = new[] { Mapped(forward), Mapped(backward) };
        var keyWhileOpen = Key(KeyMappingsData.KeySemantic.CamMoveBackward);
        bool marked = rows[backward].Exclamation.activeSelf && screen.Exclamation.activeSelf;
        bool applyAllowed = screen.ApplyButton.interactable;
        InputLines.Run("click BackButton");

        Assert.Equal("-", whileWaiting);
        Assert.Equal(new[] { KeyCode.S, KeyCode.None }, keysAfterChange);
        Assert.Equal(KeyCode.None, keyWhileOpen); // the game's keys are off while the page is open
        Assert.True(marked);
        Assert.False(applyAllowed);
        Assert.Equal(KeyCode.W, Key(KeyMappingsData.KeySemantic.CamMoveForward));
        Assert.Equal(KeyCode.S, Key(KeyMappingsData.KeySemantic.CamMoveBackward));
        Assert.Same(Menus.Settings, Scene.Realm.CurrentSubState);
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

    // The start's key mapping page, as the desktop's Controls button in the settings opens it.
    private KeyMappingScreenController KeyMappingScreen()
    {
        m_harness.Enter(Menus.Settings);
        m_harness.Enter(Menus.Controls);
        return (KeyMappingScreenController)MainUI.Instance.PaperScroll.PeekPage();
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
        var group = MenuHarness.UiPart<ToggleGroup>(page, name);
        for (int i = 0; i < count; i++)
        {
            var toggle = MenuHarness.UiPart<Toggle>(group, name + i);
            toggle.isOn = false;
        }
        return group;
    }
}
