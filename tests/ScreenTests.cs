// Realm screens reached from the menus. The settings, comfort, codex and announcements
// pages (start/Menus.cs), the social and friends list states and pages (start/Online.cs) and the pause menu's players
// page (start/ArenaScreens.cs) are the start's, entered as the menus open them in the start's scene booted to the main
// menu by MenuHarness. (The achievements screen is in SettingsScreenTests.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.OptNet;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Units.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets its own instance, as xUnit creates one per test, so every test starts from a
/// freshly booted menu scene and ends with Dispose. Tests that never enter a room leave the static
/// ActiveRoomState alone.
/// </summary>
public class ScreenTests : IDisposable
{
    /// <summary>
    /// Built as a field initializer, so the scene is already at the main menu when a test body
    /// starts. The codex and settings tests use the page it leaves on top as their baseline.
    /// </summary>
    private readonly MenuHarness m_harness = new MenuHarness();
    /// <summary>
    /// Set only by SetActiveRoom. Dispose then clears the static ActiveRoomState.Instance, so a
    /// room assigned by one test does not leak into later tests.
    /// </summary>
    private bool m_activeRoomSet;

    public void Dispose()
    {
        // The static is reset through reflection, the same way SetActiveRoom assigned it, before
        // the harness tears the scene down.
        if (m_activeRoomSet)
            typeof(ActiveRoomState).GetProperty("Instance").SetValue(null, null);
        m_harness.Dispose();
    }

    // ---- title config and announcements ----

    [Fact]
    public void AnnouncementsPageShowsTheNewestAndOkAcknowledgesItAndGoesToTheMainMenu()
    {
        // The two announcements are listed newest first (ID 4, then 3). The test expects ID 4's
        // body to be shown and ID 4 to be recorded as seen.
        Config("{\"Announcements\":[{\"ID\":4,\"Body\":\"Season two\"},{\"ID\":3,\"Body\":\"Old news\"}]}");
        var realm = m_harness.Root.GetSubStateWithName("InRealmState");
        var announcements = Menus.Announcements;
        // Read before the page opens, so it proves the boot profile had not yet seen ID 4.
        bool unseenBefore = PlayfabConfig.Config.HasUnseenAnnouncement(PlayerProfile.CurrentPlayer.LastAnnouncementSeen);

        // Enters the announcements state directly from the realm instead of through a menu button.
        // After OK, the realm goes on to MainMenuState.
        realm.SwitchState(announcements);
        Engine.RunFrames(60);
        var page = (AnnouncementsController)MainUI.Instance.PaperScroll.PeekPage();
        string shown = page.AnnouncementBody.text;
        // The button is invoked directly, with no pointer input, so only the page's own handler
        // runs.
        page.NextAndOkButton.onClick.Invoke();
        Engine.RunFrames(60);

        Assert.True(unseenBefore);
        Assert.Equal("Season two", shown);
        Assert.Equal(4, PlayerProfile.CurrentPlayer.LastAnnouncementSeen);
        Assert.False(PlayfabConfig.Config.HasUnseenAnnouncement(PlayerProfile.CurrentPlayer.LastAnnouncementSeen));
        Assert.Equal("MainMenuState", realm.CurrentSubState.name);
        Assert.IsType<MainMenuController>(MainUI.Instance.PaperScroll.PeekPage());
    }

    [Fact]
    public void TitleConfigFlagsUnseenAnnouncementsAndFallsBackToFixedCompetitionDates()
    {
        var unseen = new List<bool>();
        // The four configs, read in order, are: no Announcements key, an empty list, a single ID
        // of -1, and IDs 2 then 9. Each one is queried with last-seen values 1 and 2, which gives
        // eight answers in pairs.
        foreach (string announcements in new[] { "", ",\"Announcements\":[]", ",\"Announcements\":[{\"ID\":-1}]", ",\"Announcements\":[{\"ID\":2},{\"ID\":9}]" })
        {
            // The MinVersionForOnline key is only there so that the no-announcements case is still
            // a valid JSON object.
            Config("{\"MinVersionForOnline\":\"1.0.0\"" + announcements + "}");
            unseen.Add(PlayfabConfig.Config.HasUnseenAnnouncement(1));
            unseen.Add(PlayfabConfig.Config.HasUnseenAnnouncement(2));
        }
        // CompStart is a readable date and time, while CompEnd is text that does not parse as a
        // date. The asserts expect the start to be read as given and the end to fall back to a
        // fixed date.
        Config("{\"CompStart\":\"2026-03-01 10:00\",\"CompEnd\":\"soon\",\"Competitions\":[{\"MaskID\":7,\"TopX\":10}]}");
        PlayerProfile.CurrentPlayer.AcknowledgeAnnouncement(5);
        // Acknowledging 5 and then 3 leaves LastAnnouncementSeen at 5, so an older ID read later
        // does not lower the mark.
        PlayerProfile.CurrentPlayer.AcknowledgeAnnouncement(3); // an older one read again

        // By pairs: no key and the empty list are never unseen; the list starting with -1 is
        // unseen for both 1 and 2; the list starting with 2 is unseen for 1 but not for 2,
        // although 9 follows it.
        Assert.Equal(new[] { false, false, false, false, true, true, true, false }, unseen);
        Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), PlayfabConfig.Config.GetCompStartDate());
        Assert.Equal(new DateTime(1981, 3, 26), PlayfabConfig.Config.GetCompEndDate());
        Assert.Equal(7, PlayfabConfig.Config.Competitions[0].MaskID);
        // A PlayfabConfig built without any JSON reports its own fixed default start date.
        Assert.Equal(new DateTime(2031, 3, 26), new PlayfabConfig().GetCompStartDate());
        Assert.Equal(5, PlayerProfile.CurrentPlayer.LastAnnouncementSeen);
    }

    // ---- codex ----

    [Fact]
    public void CodexOpensAFactionsCardsWithTheirStatSheetValuesAndAnInfoPageAndBackReturns()
    {
        // Captured before entering the codex, so the final assert can show that three Backs unwind
        // every page the codex pushed.
        var pageUnder = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(Menus.Codex);
        var main = (CodexNavPageController)MainUI.Instance.PaperScroll.PeekPage();
        var factions = main.NavButtonArea.GetComponentsInChildren<CodexNavButtonController>();
        // The first faction button is Humans, as the button-text assert shows.
        factions[0].NavButton.onClick.Invoke();
        Engine.RunFrames(60);
        var human = (CodexNavPageController)MainUI.Instance.PaperScroll.PeekPage();
        var cards = human.NavButtonArea.GetComponentsInChildren<CodexNavButtonController>();
        // Cards are found by their codex PageTitle, which has no spaces, while the button text
        // shown is the localized spaced name.
        cards.First(c => c.CodexEntry.PageTitle == "FireFromSky").NavButton.onClick.Invoke();
        Engine.RunFrames(60);
        var spell = Stats((CodexStatPageController)MainUI.Instance.PaperScroll.PeekPage());
        // Back from the spell's stat page returns to the Humans page. The card buttons collected
        // earlier are then clicked again, which relies on that page object surviving beneath the
        // stat page.
        InputLines.Run("click BackButton");
        Engine.RunFrames(60);
        cards.First(c => c.CodexEntry.PageTitle == "Warrior").NavButton.onClick.Invoke();
        Engine.RunFrames(60);
        var statPage = (CodexStatPageController)MainUI.Instance.PaperScroll.PeekPage();
        var stats = statPage.StatParent.GetComponentsInChildren<CodexStatController>();
        var warrior = Stats(statPage);
        // The info page is pushed above the warrior's stat page, and its own Back button pops it;
        // the Assert.Same on afterInfoBack checks that the same stat page object is exposed again.
        statPage.InfoButton.onClick.Invoke();
        Engine.RunFrames(60);
        var infoPage = MainUI.Instance.PaperScroll.PeekPage() as CodexInfoPageController;
        infoPage.BackButton.onClick.Invoke();
        Engine.RunFrames(60);
        var afterInfoBack = MainUI.Instance.PaperScroll.PeekPage();
        for (int i = 0; i < 3; i++) // the stat page, the Humans page, the main page
        {
            InputLines.Run("click BackButton");
            Engine.RunFrames(120);
        }

        Assert.Equal(new[] { "Humans", "Undead", "Demons" }, factions.Select(f => f.ButtonText.text).ToArray());
        Assert.Equal(new[] { "Fire From Sky", "Spikes", "Lightning", "Cannon", "Warrior", "Wizard", "War Cleric", "Giant" }, cards.Select(c => c.ButtonText.text).ToArray());
        Assert.Equal(new[] { "Mana cost 5", "Recharge (s) 30", "Radius 60", "Damage to units 80", "Damage to towers 40", "Duration (s) 0" }, spell);
        Assert.Equal(new[] { "Health 100", "Attack (units/towers) 15/2", "Attacks per second 1.67", "Range 6", "Speed 16", "Mana cost 2", "Reserve 12" }, warrior);
        // Only the first stat row carries the level highlight.
        Assert.True(stats[0].LevelHighlight.activeSelf);
        Assert.False(stats[1].LevelHighlight.activeSelf);
        Assert.All(stats, s => Assert.All(s.StarNumbers, t => Assert.True(string.IsNullOrEmpty(t.text)))); // the sheet has one level
        Assert.Equal("CDX_Warrior_Info", infoPage.InfoText.GetComponent<I2.Loc.Localize>().Term);
        Assert.Same(statPage, afterInfoBack);
        Assert.Same(Scene.MainMenu, Scene.Realm.CurrentSubState);
        Assert.Same(pageUnder, MainUI.Instance.PaperScroll.PeekPage());
    }

    [Fact]
    public void CodexStatFormulasScaleHealthAndDistanceAndReadMinionsAndSpells()
    {
        // The unit level is built with 5 health and 1.5 seconds between attacks. Only the fields
        // set below feed the formulas being checked.
        var level = Stats("Warrior", 5f, 1.5f);
        level.UnitAttackMaxRange = 0.4f;
        level.EnrageDamageIncrease = 0.2f;
        level.EnrageAttackSpeed = 0.5f;
        var card = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
        card.MaxPopulation = 10;
        card.NumUnits = 4;
        var minionObject = new GameObject("Minion");
        minionObject.SetActive(false); // a prefab: only its stats are read
        var minion = minionObject.AddComponent<RALRENOR.Units.Unit>();
        minion.AllBattleStats = ScriptableObject.CreateInstance<BattleStatLevels>();
        minion.AllBattleStats.BattleStats.Add(Stats("Minion", 1f, 1f));
        // The minion has two stat levels. The index 1 passed to MinionHealth selects this second
        // one, so 2.5 health reads as 25.
        minion.AllBattleStats.BattleStats.Add(Stats("Minion", 2.5f, 1f));
        var summoner = new GameObject("Summoner");
        summoner.AddComponent<SummonProperties>().Minion = minion;
        // The minion is reached through the card's first entity prefab, via the SummonProperties
        // on the summoner.
        card.EntityPrefabs = new NetEntity[] { summoner.AddComponent<NetEntity>() };
        var spell = new GameObject("Spell").AddComponent<Spell>();
        spell.SpellBattleStats = ScriptableObject.CreateInstance<SpellBattleStats>();
        spell.SpellBattleStats.Radius = 0.25f;
        spell.SpellBattleStats.UnitDamage = 3f;
        card.LimitedUsesNum = 2;

        // Distances scale by 20: an attack range of 0.4 reads as 8, and a spell radius of 0.25
        // reads as 5. Health-like values scale by 10: minion health 2.5 reads as 25, and spell
        // unit damage 3 reads as 30.
        Assert.Equal(8f, CodexState.GetStatValue(CodexDataUnit.Stats.UnitAttackMaxRange, level, card), 3);
        Assert.Equal(80f, CodexState.GetStatValue(CodexDataUnit.Stats.EnrageAttackIncrease, level, card), 3);
        // With MaxPopulation 10 and NumUnits 4, the reserve the codex shows is 2.
        Assert.Equal(2f, CodexState.GetStatValue(CodexDataUnit.Stats.MaxReserve, level, card));
        Assert.Equal(25f, CodexState.GetStatValue(CodexDataUnit.Stats.MinionHealth, level, card, 1), 3);
        Assert.Equal(5f, CodexState.GetStatValue(CodexDataSpell.Stats.DamageRadius, spell, card), 3);
        Assert.Equal(30f, CodexState.GetStatValue(CodexDataSpell.Stats.UnitDamageAmount, spell, card), 3);
        Assert.Equal(2f, CodexState.GetStatValue(CodexDataSpell.Stats.Uses, spell, card));
        // Codex numbers keep at most two decimals and drop trailing zeros: 2.999 reads as "3", 2.5
        // stays "2.5", and one third reads as "0.33".
        Assert.Equal(new[] { "3", "2.5", "0.33" }, new[] { 2.999f, 2.5f, 1f / 3f }.Select(StringUtil.GetCodexFormattedNumber).ToArray());
    }

    // ---- settings navigation ----

    [Fact]
    public void SettingsPagesOpenTheirStatesAndLeavingForGraphicsAudioLanguagesOrBackSavesTheProfileSettings()
    {
        var pageUnder = MainUI.Instance.PaperScroll.PeekPage();
        var comfort = PlayerProfile.CurrentPlayer.ComfortSettings;
        var visited = new List<string>();
        var saved = new List<string>();

        m_harness.Enter(Menus.Settings);
        var menu = (SettingsNavigationController)MainUI.Instance.PaperScroll.PeekPage();
        foreach (var button in new[] { "ControlsButton", "GraphicsButton", "AudioButton", "LanguagesButton" })
        {
            // Before each button, a distinct orbit index from 4 to 7 is written into the in-memory
            // comfort settings. Whether that index then appears in player.json shows whether
            // leaving the menu for that page saved the profile.
            comfort.TableOrbitIndex = visited.Count + 4;
            InputLines.Run("click " + button);
            Engine.RunFrames(60);
            visited.Add(Scene.Realm.CurrentSubState.name);
            // Read straight after entering the sub-page and before Back, so it captures what
            // leaving the settings menu wrote to disk.
            saved.Add(SavedProfile().ComfortSettingsData);
            InputLines.Run("click BackButton");
            Engine.RunFrames(120);
        }
        // Index 8 is set just before leaving the settings menu itself. The later assert finds it
        // saved, so Back from the menu also saves.
        comfort.TableOrbitIndex = 8;
        InputLines.Run("click BackButton");
        Engine.RunFrames(120);

        Assert.Null(menu.CodexButton); // the realm's page has none; the arena's has one
        Assert.NotNull(ControllerManager.Instance.Controllers.SettingsNavigationControllerArena.CodexButton);
        Assert.Equal(new[] { "InRealmControlsState", "InRealmGraphicsState", "AudioSettingsState", "LanguageSettingsState" }, visited);
        Assert.DoesNotContain("\"TableOrbitIndex\":4", saved[0]); // Controls leaves without saving
        Assert.Contains("\"TableOrbitIndex\":5", saved[1]);
        Assert.Contains("\"TableOrbitIndex\":6", saved[2]);
        Assert.Contains("\"TableOrbitIndex\":7", saved[3]);
        Assert.Contains("\"TableOrbitIndex\":8", SavedProfile().ComfortSettingsData);
        Assert.Same(Scene.MainMenu, Scene.Realm.CurrentSubState);
        Assert.Same(pageUnder, MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- comfort settings ----

    [Fact]
    public void ComfortChoicesAreHighlightedKeptInTheProfileAndGazeTurnsOffTheHandOnlyOptions()
    {
        var settings = PlayerProfile.CurrentPlayer.ComfortSettings;

        m_harness.Enter(Menus.Settings);
        m_harness.Enter(Menus.Comfort);
        var page = (ComfortSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        // Read before any clicks. In the realm the save-orbit button is hidden.
        bool saveOrbitShown = page.SaveOrbitPositionButton.gameObject.activeSelf;
        // The forty orbit button is the fourth orbit choice, so its image is the only one enabled
        // and it is saved as TableOrbitIndex 3.
        page.FortyOrbitButton.onClick.Invoke();
        page.VignetteOffButton.onClick.Invoke();
        page.ForwardDirLeftButton.onClick.Invoke();
        // Eight presses run the personal space down to its floor. After that the radius is 1.5,
        // the DISTANCE parameter shows 0.3, and the decrease button is no longer interactable.
        for (int i = 0; i < 8; i++)
            page.DecreasePersonalSpaceButton.onClick.Invoke();
        string metres = page.ParamManager.GetParameterValue("DISTANCE");
        // Gaze is the second control method. Choosing it disables the wrist widget and
        // forward-left buttons, turns AttachWristWidget off, and leaves forward movement on
        // FacingDirection, even though Left was chosen before.
        page.GazeButton.onClick.Invoke();
        var afterGaze = new[] { page.WristWidgetOnButton.interactable, page.ForwardDirLeftButton.interactable, settings.AttachWristWidget };
        // Back from the comfort page returns to the settings state. The saved player.json then
        // holds the orbit, control method and radius chosen here.
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.False(saveOrbitShown); // no table to orbit in the realm
        Assert.Equal(new[] { false, false, false, true }, page.OrbitImages.Select(i => i.enabled).ToArray());
        Assert.Equal(new[] { true, false }, page.VignetteImages.Select(i => i.enabled).ToArray());
        Assert.Equal(1.5f, SSTP.ProximityManager.Instance.GlobalRadius);
        // Formatted with the current culture, as the page formats it, so the comparison does not
        // depend on the decimal separator.
        Assert.Equal((0.3f).ToString("N1"), metres);
        Assert.False(page.DecreasePersonalSpaceButton.interactable);
        Assert.True(page.IncreasePersonalSpaceButton.interactable);
        Assert.Equal(new[] { false, true, false }, page.ControlMethodImages.Select(i => i.enabled).ToArray());
        Assert.Equal(new[] { false, false, false }, afterGaze);
        Assert.Equal((int)SpectatorControllerLogic.ForwardDirControl.FacingDirection, settings.ForwardMovementControl);
        var saved = SavedProfile();
        Assert.Contains("\"TableOrbitIndex\":3", saved.ComfortSettingsData);
        Assert.Contains("\"ControlMethodIndex\":" + (int)ControllerSetup.PointerMode.Gaze, saved.ComfortSettingsData);
        Assert.Contains("\"GlobalRadius\":1.5", saved.PersonalSpaceSettingsData);
        Assert.Same(Menus.Settings, Scene.Realm.CurrentSubState);
    }

    // ---- players in the arena ----

    [Fact]
    public void PlayersInTheArenaListsTheOthersWithFriendBadgesMutesThemAndDropsThoseWhoLeave()
    {
        var room = new RALRENOR.Room(new RoomCreationOptions("STORM HALL", Faction.Human));
        var ann = RoomGod(room, "Ann", "pf-ann", true);
        var bob = RoomGod(room, "Bob", "pf-bob", true);
        RoomGod(room, "Cid", "pf-cid", false); // not yet speaking: no voice, not listed
        SetActiveRoom(room);
        var friends = SSTP.FriendsManager.Instance.FriendList;
        // Ann carries the friended tag and Bob the invite-requested tag. The expected badges show
        // the friend icon on Ann's row, and only Bob's row carries a new-friend notification id.
        friends.Add(new SSTP.SSTPFriend(new PlayFab.ClientModels.FriendInfo { FriendPlayFabId = "pf-ann", Tags = new List<string> { SSTP.SSTPFriend.TAG_FRIENDED } }));
        friends.Add(new SSTP.SSTPFriend(new PlayFab.ClientModels.FriendInfo { FriendPlayFabId = "pf-bob", Tags = new List<string> { SSTP.SSTPFriend.TAG_INVITE_REQUESTED } }));

        // A copy of the arena's players page is instantiated and initialised on the realm's paper
        // scroll. The first assert shows that this puts it on top.
        var page = UnityEngine.Object.Instantiate(ControllerManager.Instance.Controllers.PlayersInArenaController);
        page.Init(MainUI.Instance.PaperScroll);
        Engine.RunFrames(60);
        var rows = page.PlayerListContainer.GetComponentsInChildren<PlayerInfoController>();
        var names = rows.Select(r => r.PlayerNameTextField.text).ToArray();
        var badges = rows.Select(r => r.FriendIcon.gameObject.activeSelf + "/" + r.NewFriendNotification.PlayFabID).ToArray();
        // The first row is Ann's. Muting her disables her voice source and turns on only her row's
        // mute mark; mute all then marks every row.
        rows[0].MuteButton.onClick.Invoke();
        bool annMuted = !ann.VoiceSource.enabled && rows[0].MuteOn.enabled && !rows[1].MuteOn.enabled;
        page.MuteAllButton.onClick.Invoke();
        bool allMuted = !bob.VoiceSource.enabled && rows.All(r => r.MuteOn.enabled);
        // A single engine step after the god is removed is enough for the list to drop her row.
        room.RemoveGodFromRoom(ann);
        Engine.Step();
        var afterLeaving = page.PlayerListContainer.GetComponentsInChildren<PlayerInfoController>().Select(r => r.PlayerNameTextField.text).ToArray();

        Assert.Same(page, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Equal(new[] { "Ann", "Bob" }, names);
        Assert.Equal(new[] { "True/", "False/pf-bob" }, badges);
        Assert.True(annMuted);
        Assert.True(allMuted);
        Assert.Equal(new[] { "Bob" }, afterLeaving);
    }

    // ---- friends screens ----

    [Fact]
    public void FriendsListPagesTheFriendsShowsInviteStatesAndBackReturns()
    {
        var friends = SSTP.FriendsManager.Instance.FriendList;
        friends.Add(Friend("pf-ann", "Ann", SSTP.SSTPFriend.TAG_INVITE_SENT));
        // Bob has no display name, so his row shows the localized unknown-name text.
        friends.Add(Friend("pf-bob", "", SSTP.SSTPFriend.TAG_INVITE_REQUESTED));
        friends.Add(Friend("pf-cid", "Cid", SSTP.SSTPFriend.TAG_INVITE_SENT));
        var social = (SocialState)Scene.MainMenu.SocialState;
        var state = (FriendsListState)social.FriendsListState;
        state.ControllerPrefab.FriendListViewportControllerPrefab.GetComponent<FriendsListViewportController>().ItemsPerPage = 2; // the third friend on page two
        m_harness.Enter(social);
        var pageUnder = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(state);
        var page = (FriendsListController)MainUI.Instance.PaperScroll.PeekPage();
        var viewport = page.FriendListContainer.GetComponentInChildren<FriendsListViewportController>();
        // Inactive rows are included. Paging reuses the same row objects, so the second page is
        // read from these rows again.
        var rows = viewport.ContentContainer.GetComponentsInChildren<FriendInfoController>(true);
        var firstPage = rows.Select(Shown).ToArray();
        // Ann's row carries the invite-sent notification for her id, and Bob's row carries the
        // new-friend notification for his id.
        var badges = new[] { rows[0].InviteSentNotification.PlayFabID, rows[1].NewFriendNotification.PlayFabID };
        bool canGoBackAPage = viewport.PageLeft.interactable;
        // The second page holds only Cid. Its empty slot is deactivated and reads as "-", and
        // after this there is no further page to the right.
        viewport.PageRight.onClick.Invoke();
        var secondPage = rows.Select(Shown).ToArray();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        string sent = I2.Loc.LocalizationManager.GetTranslation("MNU_FriendsStatusInviteSent");
        string received = I2.Loc.LocalizationManager.GetTranslation("MNU_FriendsStatusInviteReceived");
        string unknown = I2.Loc.LocalizationManager.GetTranslation("MNU_NameUnknown");
        Assert.Equal(new[] { "Ann: " + sent, unknown + ": " + received }, firstPage);
        Assert.Equal(new[] { "pf-ann", "pf-bob" }, badges);
        Assert.False(canGoBackAPage);
        Assert.Equal(new[] { "Cid: " + sent, "-" }, secondPage);
        Assert.False(viewport.PageRight.interactable);
        Assert.Same(social, Scene.Realm.CurrentSubState);
        Assert.Same(pageUnder, MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- helpers ----

    // A stat page's stats as shown: title and value.
    private static string[] Stats(CodexStatPageController page)
    {
        // Each row is read as its title and number joined by a space, in the page's order.
        return page.StatParent.GetComponentsInChildren<CodexStatController>().Select(s => s.StatTitle.text + " " + s.StatNumber.text).ToArray();
    }

    // A god in the room, as a scene holds it (not woken: the list only reads it).
    private static God RoomGod(RALRENOR.Room room, string name, string id, bool speaking)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var god = go.AddComponent<God>();
        // The list shows the god's Name, and it matches friends by GodID against FriendPlayFabId;
        // the players test gives each god an id used in its friend entries.
        typeof(God).GetProperty("GodID").SetValue(god, id);
        typeof(God).GetProperty("Name").SetValue(god, name);
        // Only speaking gods get an AudioSource. The page lists only gods that have one, and
        // muting acts on that source.
        if (speaking)
            god.VoiceSource = go.AddComponent<AudioSource>();
        room.Gods.Add(god);
        return god;
    }

    // The arena's room as the start's room state holds it once it has been entered.
    private void SetActiveRoom(RALRENOR.Room room)
    {
        Scene.Room.Room = room;
        typeof(ActiveRoomState).GetProperty("Instance").SetValue(null, Scene.Room);
        // Lets Dispose clear the static instance set here.
        m_activeRoomSet = true;
    }

    private static string Shown(FriendInfoController row)
    {
        // An inactive row becomes "-", so an unfilled slot on a partial page still appears in the
        // compared array.
        return row.gameObject.activeSelf ? row.PlayerName.text + ": " + row.PlayerStatus.text : "-";
    }

    private static SSTP.SSTPFriend Friend(string id, string name, string tag)
    {
        return new SSTP.SSTPFriend(new PlayFab.ClientModels.FriendInfo { FriendPlayFabId = id, TitleDisplayName = name, Tags = new List<string> { tag } });
    }

    private PlayerProfile SavedProfile()
    {
        // Loads player.json afresh from the harness's data folder, so the asserts see what was
        // written to disk, not the in-memory profile.
        return PlayerProfile.LoadFromFile(Path.Combine(m_harness.DataPath, "player.json"));
    }

    // The title config as the splash reads it from the title data.
    private static void Config(string json)
    {
        // PlayfabConfig.Create runs before every read, and the JSON is then deserialized by ref
        // into PlayfabConfig.Config. This is how the announcements test reads four configs one
        // after another.
        PlayfabConfig.Create();
        JsonUtil.Deserialize(json, ref PlayfabConfig.Config);
    }

    private static UnitBattleStats Stats(string name, float maxHealth, float timeBetweenAttacks)
    {
        // Attack strength is fixed at 1 to 2. Only the name, health and time between attacks vary
        // between callers.
        var stats = ScriptableObject.CreateInstance<UnitBattleStats>();
        stats.GoogleSheetUnitName = name;
        stats.MaxHealth = maxHealth;
        stats.TimeBetweenAttacksMax = timeBetweenAttacks;
        stats.UnitAttackStrengthMin = 1f;
        stats.UnitAttackStrengthMax = 2f;
        return stats;
    }
}
