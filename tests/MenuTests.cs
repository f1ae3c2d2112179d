// Realm menus that open a room or change a setting, in the start's scene booted to the main
// menu by MenuHarness: the single-player and practice pages (start/Arena.cs), the create-arena page (start/Online.cs),
// the language and key mapping pages (start/Menus.cs), entered as the menus open them; the room they open is the
// start's room state.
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

/// <summary>
/// Each test boots a new MenuHarness and sets the stat version to 7; Dispose restores the earlier
/// stat version, then disposes the harness.
/// </summary>
public class MenuTests : IDisposable
{
    /// <summary>
    /// Captured by the field initializer, before the constructor's harness boots a CleanBoot, which
    /// sets ActiveStatVersion to -1.
    /// </summary>
    private readonly int m_previousStatVersion = GoogleSheetDatabase.ActiveStatVersion;
    private readonly MenuHarness m_harness;

    public MenuTests()
    {
        m_harness = new MenuHarness();
        // Set after the harness, so CleanBoot's -1 does not override it; the create-arena test
        // expects this 7 as the room's StatVersion.
        GoogleSheetDatabase.ActiveStatVersion = 7;
    }

    public void Dispose()
    {
        GoogleSheetDatabase.ActiveStatVersion = m_previousStatVersion;
        m_harness.Dispose();
    }

    // ---- single-player menu ----

    [Fact]
    public void SinglePlayerMenuGoesToPracticeOrTrialsAndBackPopsItsPage()
    {
        var nav = Arena.SinglePlayer;
        // The page below the single-player menu, which the last Back must bring back to the top.
        var pageUnder = MainUI.Instance.PaperScroll.PeekPage();

        InputLines.Run("click SinglePlayerButton");
        Engine.RunFrames(60);
        InputLines.Run("click PracticeButton");
        // Read right after the click, before any frame runs, so it shows the state the button
        // switched to.
        var afterPractice = Scene.Realm.CurrentSubState;
        Engine.RunFrames(60);
        InputLines.Run("click BackButton"); // the practice page's
        Engine.RunFrames(120);
        InputLines.Run("click TrialsButton");
        var afterTrials = Scene.Realm.CurrentSubState;
        Engine.RunFrames(60);
        InputLines.Run("click BackButton"); // the trials page's
        Engine.RunFrames(120);
        // The single-player menu's own Back, which returns the realm to the main menu.
        InputLines.Run("click BackButton");
        Engine.RunFrames(120);

        Assert.Same(nav.SetupPracticeModeState, afterPractice);
        Assert.Same(nav.TrialSelectState, afterTrials);
        Assert.Same(Scene.MainMenu, Scene.Realm.CurrentSubState);
        Assert.Same(pageUnder, MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- practice setup ----

    [Fact]
    public void PracticeStartsFromTheDefaultsAndCreateOpensAnOfflinePracticeRoomWithTheChoices()
    {
        InputLines.Run("click SinglePlayerButton");
        Engine.RunFrames(60);
        InputLines.Run("click PracticeButton");
        Engine.RunFrames(60);
        var menu = (SetupPracticeModeController)MainUI.Instance.PaperScroll.PeekPage();
        // Map, opponent and difficulty are read before any click changes them.
        var defaults = new object[] { menu.SelectedMapFaction, menu.OpponentFaction, menu.Difficulty };
        // At difficulty 0 only the first difficulty image is enabled.
        var highlighted = menu.DifficultyButtonImages.Select(i => i.enabled).ToArray();
        // The four clicks run with no frames between, and the asserts that follow run none either,
        // so Create opens the room at once.
        foreach (var line in new[] { "click UndeadMap", "click DemonOpponent", "click HardButton", "click CreateButton" })
            InputLines.Run(line);

        Assert.Equal(new object[] { Faction.Human, Faction.Undead, 0f }, defaults); // PracticeDefaults.json
        Assert.Equal(new[] { true, false, false }, highlighted);
        // Hard enables only the third image and stores difficulty 1 in the match settings.
        Assert.Equal(new[] { false, false, true }, menu.DifficultyButtonImages.Select(i => i.enabled).ToArray());
        Assert.True(PhotonNetwork.offlineMode);
        var room = Scene.Room;
        Assert.Same(room, m_harness.Root.CurrentSubState);
        Assert.Equal(ScriptLocalization.MNU_Practice, room.Room.Name);
        Assert.Equal(Faction.Undead, room.Room.Map);
        Assert.True(room.IsPracticeRoom);
        Assert.False(room.RoomExists);
        var match = Assert.IsType<PracticeMatchSettings>(room.MatchSettings);
        Assert.Equal(Faction.Demon, Private(match, "m_opponentFaction"));
        Assert.Equal(1f, Private(match, "m_difficulty"));
    }

    // ---- create an arena ----

    [Fact]
    public void CreateArenaNamesItFromTheRoomNamesAndOpensAPrivateVersusRoom()
    {
        // With one adjective and one noun the random name is fixed: the terms translate to
        // "Stormy" and "Hall", and the page shows "STORMY HALL".
        RoomNames(new[] { "TST_Adj_Storm" }, new[] { "TST_Noun_Hall" });

        // Enters the create state directly through its parent, without the arena list's button.
        m_harness.Enter(((JoinRoomState)Scene.MainMenu.CreateOrJoinRoomState).CreateRoomState);
        var menu = (CreateRoomController)MainUI.Instance.PaperScroll.PeekPage();
        var nameShown = menu.RoomName;
        var typeAtFirst = menu.ArenaType;
        InputLines.Run("click PrivateToggle");
        InputLines.Run("click Createbutton");

        Assert.Equal("STORMY HALL", nameShown);
        Assert.Equal(CreateRoomController.eArenaType.Public, typeAtFirst);
        var room = Scene.Room;
        Assert.Same(room, m_harness.Root.CurrentSubState);
        Assert.Equal("STORMY HALL", room.Room.Name);
        Assert.Equal(CreateRoomController.eArenaType.Private, room.Room.ArenaType);
        Assert.Equal(7, room.Room.StatVersion);
        Assert.False(room.RoomExists);
        Assert.False(room.IsPracticeRoom);
        Assert.IsType<VersusMatchSettings>(room.MatchSettings);
    }

    // ---- room model ----

    [Fact]
    public void RoomCountsPlayersAndHumansFindsGodsAndKeepsTheChosenMapInTheRoomProperties()
    {
        // An offline room must exist in PhotonNetwork.room before SetMapChosen, since the map is
        // checked in that room's custom properties.
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("Practice");
        Engine.Step();
        var room = new RALRENOR.Room(new RoomCreationOptions("Practice", Faction.Human));
        var human = NewGod<God>("Human", "god-1");
        var spectator = NewGod<God>("Spectator", "god-2");
        spectator.State = God.GodState.Spectating;
        var ai = NewGod<RALRENOR.AI.AIPlayer>("AI", "god-3");
        // Human and AI are deciding whether to play while the spectator spectates: 3 gods, 2
        // players (human and AI) and 2 humans (human and spectator).
        human.State = ai.State = God.GodState.DecidingWhetherToPlay;
        room.Gods.AddRange(new God[] { human, spectator, ai });
        var removed = new List<God>();
        // Collects every god that OnGodRemoved reports; removing the AI twice leaves it in the
        // list twice.
        room.OnGodRemoved += removed.Add;

        var counts = new[] { room.GetNumGodsInRoom(), room.NumPlayers, room.GetNumHumanGodsInRoom() };
        room.SetMapChosen(Faction.Undead);
        var mapProperty = PhotonNetwork.room.CustomProperties["map"];
        // After the AI leaves, players fall to 1, humans stay at 2, and FindGodWithID no longer
        // finds god-3.
        room.RemoveGodFromRoom(ai);
        room.RemoveGodFromRoom(ai); // an AI that already left is let go
        // A god that was never in the room makes RemoveGodFromRoom throw, which Record.Exception
        // captures for the assert below.
        Exception strangerRemoved = Record.Exception(() => room.RemoveGodFromRoom(NewGod<God>("Stranger", "god-4")));

        Assert.Equal(Faction.Undead, mapProperty);
        Assert.Equal(new[] { 3, 2, 2 }, counts);
        Assert.Equal(new[] { 1, 2 }, new[] { room.NumPlayers, room.GetNumHumanGodsInRoom() });
        Assert.Same(spectator, room.FindGodWithID("god-2"));
        Assert.Null(room.FindGodWithID("god-3"));
        Assert.Equal(new God[] { ai, ai }, removed);
        Assert.NotNull(strangerRemoved);
    }

    // ---- language ----

    [Fact]
    public void PickingALanguageRelocalizesHighlightsItAndBackSavesAndReturns()
    {
        // The working folder is the harness's scratch folder, so deleting here lets the assert
        // prove that Back wrote a new file.
        System.IO.File.Delete("LocalSettings.json");

        m_harness.Enter(Menus.Settings);
        m_harness.Enter(Menus.Language);
        var menu = (LanguageSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        var title = menu.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        var languages = menu.LanguageButtons.Select(b => b.name).ToArray();
        var englishTitle = title.text;
        InputLines.Run("click French");
        // The title changes on the click itself, with no frame run.
        var frenchTitle = title.text;
        var colours = menu.LanguageButtons.Select(b => b.GetComponent<Image>().color).ToArray();
        // Invoked directly rather than clicked; after the frames the page is destroyed, so
        // Assert.False(menu) relies on Unity's destroyed-object check.
        menu.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { "English", "French" }, languages);
        Assert.Equal("Languages", englishTitle);
        Assert.Equal("Langues", frenchTitle);
        Assert.Equal("French", LocalizationManager.CurrentLanguage);
        Assert.Equal("Paramètres", MainUI.Instance.PaperScroll.PeekPage().transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
        // In button order, English shows the unselected colour and French the current one.
        Assert.Equal(new[] { menu.UnselectedLanguageColor, menu.CurrLanguageColor }, colours);
        Assert.True(System.IO.File.Exists("LocalSettings.json"));
        Assert.Same(Menus.Settings, Scene.Realm.CurrentSubState);
        Assert.False(menu);
    }

    // ---- key rebinding ----

    [Fact]
    public void ATakenKeyMarksItsOldActionBlocksApplyAndBackRestoresTheKeys()
    {
        // Forward starts on W and backward on S, as the asserts after Back confirm.
        var screen = KeyMappingScreen();
        var list = screen.GetComponentInChildren<KeyMappingListController>();
        var rows = list.GetComponentsInChildren<KeyMappingInfoController>();
        int forward = Row(KeyMappingsData.KeySemantic.CamMoveForward);
        int backward = Row(KeyMappingsData.KeySemantic.CamMoveBackward);

        rows[forward].ChangeButton.onClick.Invoke();
        string whileWaiting = rows[forward].KeyTextField.text;
        // S is backward's key, so binding it to forward leaves backward with None and marks both
        // its row and the screen.
        InputLines.Run("key S");
        var keysAfterChange = new[] { Mapped(forward), Mapped(backward) };
        var keyWhileOpen = Key(KeyMappingsData.KeySemantic.CamMoveBackward);
        bool marked = rows[backward].Exclamation.activeSelf && screen.Exclamation.activeSelf;
        bool applyAllowed = screen.ApplyButton.interactable;
        // Back without Apply puts W and S back.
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
        // Counts ApplyButtonPressed events, so the test can check that Apply raised exactly one.
        screen.AddEventHandler(KeyMappingScreenController.Event.ApplyButtonPressed, c => applied++);

        rows[forward].ChangeButton.onClick.Invoke();
        // Key down, one frame, then key up, so the key is held during a frame while the row waits.
        Input.SimulateKeyDown(KeyCode.UpArrow);
        Engine.Step();
        Input.SimulateKeyUp(KeyCode.UpArrow);
        bool applyAllowed = screen.ApplyButton.interactable;
        screen.ApplyButton.onClick.Invoke();
        // The saved file holds UpArrow's key code as a number after "Key":.
        string saved = System.IO.File.ReadAllText("LocalSettings.json");
        // Defaults bring forward back to W and its row's text to W's string form.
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

    /// <summary>
    /// Index of the semantic's mapping in KeyMappings, which the tests also use as its row index;
    /// -1 if absent, which makes the rows lookup throw.
    /// </summary>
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

    /// <summary>
    /// Reads a non-public instance field from the target's runtime type; a private field declared
    /// on a base class is not found, and the call then throws.
    /// </summary>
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
        // GodID is what FindGodWithID matches, as the "god-2" and "god-3" lookups show.
        typeof(God).GetProperty("GodID").SetValue(god, id);
        return god;
    }

    // The realm's room names as DebugRoomNameInit sets them, with their English translations.
    private static void RoomNames(string[] adjectives, string[] nouns)
    {
        // Loads English terms for the two keys, so the generated name is built from their
        // translations.
        LocalizationManager.LoadTerms("English", new Dictionary<string, string> { { adjectives[0], "Stormy" }, { nouns[0], "Hall" } });
        var names = ScriptableObject.CreateInstance<RoomNameData>();
        names.RoomAdjectives = adjectives.ToList();
        names.RoomNouns = nouns.ToList();
        var go = new GameObject("DebugRoomNameInit");
        // Inactive while the component is added and given its data, so DebugRoomNameInit's Awake
        // runs only on activation, with RoomNameData already set.
        go.SetActive(false);
        go.AddComponent<DebugRoomNameInit>().RoomNameData = names;
        go.SetActive(true);
    }
}
