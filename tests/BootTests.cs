// Boot and front end, through the start's first scene (Scene.Build) and its input lines — the
// game-state tree, the splash screen's sign-in and loading, the intro, the realm, the main menu, the
// first-time-user prompt, the menu pages and quitting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// xUnit makes a new instance for every test, so each test gets its own CleanBoot and Dispose tears
/// it down after that test. m_root holds the root state from the last Build.
/// </summary>
public class BootTests : IDisposable
{
    /// <summary>
    /// Neither PlayFab nor Steam is ignored here. A test that wants to boot offline sets the
    /// UserInfo flags itself, through Offline or IgnorePlayfab. DataPath is where the profile, the
    /// cached stats and the edited title data are written.
    /// </summary>
    private readonly CleanBoot m_boot = new CleanBoot(ignorePlayfab: false, ignoreSteam: false);
    /// <summary>
    /// Set only by Build; StatePath reads it, so every test must call Build before reading
    /// StatePath.
    /// </summary>
    private GameState m_root;

    public void Dispose()
    {
        m_boot.Dispose();
    }

    // ---- game-state tree ----

    [Fact]
    public void BootEntersTheSplashScreenOnTheFirstUpdate()
    {
        Build();
        string before = StatePath;

        // One update is enough: the switch to the initial sub-state happens on the first update,
        // which is why the path is still empty before it.
        Engine.Step();

        Assert.Equal("", before);
        Assert.Equal("SplashScreenState", StatePath);
        // The realm state exists in the built tree but stays inactive while the splash runs.
        Assert.False(m_root.GetSubStateWithName("InRealmState").gameObject.activeSelf);
    }

    [Fact]
    public void SwitchTakesEffectOnTheNextUpdateAndEnterAndExitRecurse()
    {
        var root = StateTree();
        var b = root.GetSubStateWithName("B");
        // The first update enters A, the root's initial state. The log is then cleared so that
        // only the switches below are recorded.
        Engine.Step();
        RecordingState.Log.Clear();

        // SwitchState only queues the change: the path still reads "A" until the next Engine.Step.
        root.SwitchState(b);
        string pathBeforeUpdate = Program.StatePath(root);
        Engine.Step();
        var enteredB = RecordingState.Log.ToArray();
        RecordingState.Log.Clear();
        root.SwitchState("A");
        Engine.Step();

        Assert.Equal("A", pathBeforeUpdate);
        // The old state exits before the new one enters, and entering recurses into B's initial
        // sub-state B1.
        Assert.Equal(new[] { "exit A", "enter B", "enter B1" }, enteredB);
        // Exit runs on the parent before its child. Leaving B also clears its current sub-state
        // and deactivates B1.
        Assert.Equal(new[] { "exit B", "exit B1", "enter A" }, RecordingState.Log);
        Assert.Null(b.CurrentSubState);
        Assert.False(b.GetSubStateWithName("B1").gameObject.activeSelf);
    }

    [Fact]
    public void SwitchingToAStateThatIsNotADirectChildThrows()
    {
        var root = StateTree();
        // B1 is a grandchild of root, not a direct child. Assert.Throws needs the exact type
        // Exception, not a subclass.
        var b1 = root.transform.Find("B/B1").GetComponent<GameState>();

        Assert.Throws<Exception>(() => root.SwitchState(b1));
    }

    // ---- splash screen boot ----

    [Fact]
    public void SplashWaitsForAKeyThenFadesAFirstTimeUserToTheIntro()
    {
        // Replaces UserInfo.Current, so it must come before Build for the boot to read it.
        SignInWithCustomId();
        Build();

        // 200 frames pass with no key: the splash keeps waiting and shows the press-any-button
        // prompt.
        InputLines.Run("wait 200");
        string waiting = StatePath;
        string prompt = ContinueText();
        InputLines.Run("key space");
        // 30 frames let the fade finish after the key.
        InputLines.Run("wait 30");

        Assert.Equal("SplashScreenState", waiting);
        Assert.Equal(LocalizationManager.GetTranslation("MNU_PressAnyButton"), prompt);
        Assert.True(PlayerProfile.CurrentPlayer.FirstTimeUser);
        Assert.Equal("MNU_MessageOfTheDay", PlayfabConfig.Config.MessageOfTheDay);
        Assert.Equal("IntroCutsceneState", StatePath);
    }

    [Fact]
    public void ReturningUserGoesFromTheSplashStraightToTheRealm()
    {
        // The saved profile has FirstTimeUser false, so the splash skips the intro. StartsWith
        // allows any realm sub-state.
        Offline();
        ReturningUser("Thor");
        Build();

        PressAnyButton();

        Assert.StartsWith("InRealmState", StatePath);
    }

    [Fact]
    public void FailedSignInIsRetriedThenTheGameBootsOffline()
    {
        // No SignInWithCustomId here, and the sign-in fails with InvalidParams, as the asserted
        // retry text shows.
        Build();
        var splash = (SplashScreenState)m_root.GetSubStateWithName("SplashScreenState");
        // Two retries 0.1 s apart keep the whole retry cycle inside the 30 frames waited below.
        splash.NumberErrorRetries = 2;
        splash.RetryTimeOut = 0.1f;

        // After 3 frames only the first failure has happened: no ID yet, and the text counts
        // "(1/2)".
        InputLines.Run("wait 3");
        string idAfterFirstFailure = PlayfabAuthenticator.PlayFabID;
        string retryText = ContinueText();
        InputLines.Run("wait 30");

        Assert.Null(idAfterFirstFailure);
        Assert.Equal("Network error: InvalidParams. Retrying (1/2)...", retryText);
        // Once the retries run out, boot carries on offline: a fixed ID, no authentication, no
        // title config, but a local profile. That profile is new, so the key leads to the intro.
        Assert.Equal("_IAMDOODOOFACE_", PlayfabAuthenticator.PlayFabID);
        Assert.False(PlayfabAuthenticator.IsAuthenticated);
        Assert.Null(PlayfabConfig.Config);
        Assert.NotNull(PlayerProfile.CurrentPlayer);
        PressAnyButton();
        Assert.Equal("IntroCutsceneState", StatePath);
    }

    [Fact]
    public void ClientBelowTheMinimumVersionPlaysOfflineWithTheOnlineButtonsOff()
    {
        SignInWithCustomId();
        Build();
        // Called after Build but before any frames run, so boot reads the edited file. A minimum
        // of 1.0.1 is above the client's version, so the force-update text shows and the online
        // buttons are disabled.
        TitleConfig(config => config["MinVersionForOnline"] = "1.0.1");

        InputLines.Run("wait 10");
        string text = ContinueText();
        ToMainMenu();
        var menu = (MainMenuController)MainUI.Instance.PaperScroll.PeekPage();

        Assert.True(PlayfabAuthenticator.ShowOfflineMessage);
        Assert.Equal(LocalizationManager.GetTranslation("MNU_ForceUpdate"), text);
        Assert.False(menu.QuickMatchButton.interactable);
        Assert.False(menu.ArenasButton.interactable);
        Assert.False(menu.FriendsButton.interactable);
        Assert.True(menu.SinglePlayerButton.interactable);
    }

    // A client above the minimum version (1.0.0 against 0.9.5) stays online with the online buttons on.
    [Fact]
    public void ClientAboveTheMinimumVersionStaysOnlineWithTheOnlineButtonsOn()
    {
        SignInWithCustomId();
        Build();
        TitleConfig(config => config["MinVersionForOnline"] = "0.9.5");

        InputLines.Run("wait 10");
        string text = ContinueText();
        ToMainMenu();
        var menu = (MainMenuController)MainUI.Instance.PaperScroll.PeekPage();

        Assert.False(PlayfabAuthenticator.ShowOfflineMessage);
        Assert.Equal(LocalizationManager.GetTranslation("MNU_PressAnyButton"), text);
        Assert.True(menu.QuickMatchButton.interactable);
        Assert.True(menu.ArenasButton.interactable);
        Assert.True(menu.FriendsButton.interactable);
    }

    // ---- PlayFab sign-in ----

    [Fact]
    public void BootSignsInWithTheCustomIdOnTheLiveTitleAndSavesTheProfileThere()
    {
        SignInWithCustomId();
        Build();

        InputLines.Run("wait 10");
        Dictionary<string, UserDataRecord> data = null;
        // The request's callback only runs on the following Engine.Step. Without that step, data
        // stays null and ContainsKey would throw.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), result => { data = result.Data; }, error => { });
        Engine.Step();

        Assert.True(PlayfabAuthenticator.IsAuthenticated);
        Assert.False(string.IsNullOrEmpty(PlayfabAuthenticator.PlayFabID));
        Assert.Equal(PlayfabAuthenticator.LIVEBACKEND, PlayFabSettings.TitleId);
        Assert.True(data.ContainsKey("data"));
    }

    // ---- game balance stats ----

    [Fact]
    public void BootLoadsTheStatsFromTitleDataAndCachesThem()
    {
        SignInWithCustomId();
        new GameObject("GoogleSheetDatabase").AddComponent<GoogleSheetDatabase>(); // forgets earlier tests' stats
        Build();

        InputLines.Run("wait 10");

        // The cached Stats.json must match the title data's Stats_PC string exactly. The Giant's
        // cost of 6 is read from that data.
        string titleStats = (string)JObject.Parse(File.ReadAllText(PlayFabSettings.TitleDataPath))["Stats_PC"];
        Assert.Equal(1, GoogleSheetDatabase.ActiveStatVersion);
        Assert.Equal(titleStats, File.ReadAllText(Path.Combine(m_boot.DataPath, "Stats.json")));
        Assert.Equal(6, GoogleSheetDatabase.GetCostForEntity("Giant"));
    }

    // ---- intro cutscene ----

    [Fact]
    public void FirstTimeUserWatchesTheIntroThenEntersTheRealm()
    {
        // Only PlayFab is ignored. No profile is saved, so boot creates a first-time user who is
        // sent to the intro.
        UserInfo.Current.IgnorePlayfab = true;
        Build();

        // Intro scenes from earlier tests may still be loaded, so the test compares counts before,
        // during and after instead of absolute numbers.
        int introScenesBefore = LoadedScenes("Intro");
        PressAnyButton();
        CleanBoot.RunUntil(() => StatePath == "IntroCutsceneState", 60);
        int introScenesDuring = LoadedScenes("Intro");
        bool playerCreated = Player.LocalPlayer != null;
        int framesInIntro = CleanBoot.RunUntil(() => StatePath.StartsWith("InRealmState"), 2000);

        Assert.Equal(introScenesBefore + 1, introScenesDuring);
        Assert.True(playerCreated);
        // The intro must last at least its timeline length in whole frames, IntroTimelineLength /
        // FrameTime truncated. The frame count RunUntil returns is that measure.
        Assert.True(framesInIntro >= (int)(Scene.IntroTimelineLength / Engine.FrameTime), "left the intro after " + framesInIntro + " frames");
        // Leaving the intro unloads its scene, bringing the count back to where it started.
        Assert.Equal(introScenesBefore, LoadedScenes("Intro"));
    }

    // ---- realm hub ----

    [Fact]
    public void RealmLoadsItsSceneAppliesTheProfileAndOpensTheMenuScroll()
    {
        Offline();
        ReturningUser("Thor");
        Build();

        PressAnyButton();
        CleanBoot.RunUntil(() => StatePath == "InRealmState/MainMenuState", 300);
        // Reaching MainMenuState is not enough: the 100 extra frames let the scroll finish
        // opening.
        InputLines.Run("wait 100");

        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PointsOfInterest>());
        Assert.NotNull(Player.LocalPlayer);
        Assert.Equal(InRealmState.STARTING_REALM_HEIGHT, BootstrapMainUI.Instance.CameraRig.CameraHeight);
        Assert.True(MainUI.Instance.PaperScroll.IsOpened());
    }

    [Fact]
    public void ReturningUserWithAnUnseenAnnouncementIsShownTheAnnouncements()
    {
        SignInWithCustomId();
        ReturningUser("Thor");
        Build();
        TitleConfig(config => config["Announcements"] = new JArray(new JObject { ["ID"] = 3, ["Body"] = "News" }));

        PressAnyButton();

        // A return below the 300 limit means the announcements state was reached before RunUntil
        // gave up. On failure, the message shows the path it ended on.
        Assert.True(CleanBoot.RunUntil(() => StatePath == "InRealmState/AnnouncementsState", 300) < 300, StatePath);
    }

    // ---- main menu ----

    [Fact]
    public void MainMenuShowsThePlayerAndBackOpensTheQuitPage()
    {
        Offline();
        // FirstTimeUser is true because ToMainMenu goes through the first-time prompt to reach the
        // menu.
        SavedProfile("Thor", true);
        Build();
        ToMainMenu();
        var menu = (MainMenuController)MainUI.Instance.PaperScroll.PeekPage();

        InputLines.Run("click BackButton");

        Assert.Equal("Thor", menu.PlayerNameText.text);
        // Offline there is no title config, so the announcements button stays hidden.
        Assert.False(menu.AnnouncementsButton.gameObject.activeSelf);
        Assert.True(menu.QuickMatchButton.interactable);
        Assert.IsType<QuitGameController>(MainUI.Instance.PaperScroll.PeekPage());
    }

    // ---- first-time-user prompt ----

    [Fact]
    public void FirstTimeUserAnsweringNoReachesTheMainMenuAndIsNoLongerFirstTime()
    {
        UserInfo.Current.IgnorePlayfab = true;
        Build();
        PressAnyButton();
        // The limit of 2500 frames covers the whole intro before the prompt.
        CleanBoot.RunUntil(() => StatePath == "InRealmState/FirstTimeUserState", 2500);
        InputLines.Run("wait 100");
        var prompt = MainUI.Instance.PaperScroll.PeekPage();

        InputLines.Run("click NoButton");

        Assert.IsType<FirstTimeUserController>(prompt);
        Assert.Equal("InRealmState/MainMenuState", StatePath);
        Assert.False(PlayerProfile.CurrentPlayer.FirstTimeUser);
        // The answer is saved to player.json as well as held in memory.
        Assert.False(PlayerProfile.LoadFromFile(Path.Combine(m_boot.DataPath, "player.json")).FirstTimeUser);
    }

    [Fact]
    public void WithAnUnseenAnnouncementNoGoesToTheAnnouncementsButYesDoesNot()
    {
        // Each call boots again from scratch, so one test checks both answers.
        Assert.Equal("InRealmState/AnnouncementsState", AnswerFirstTimePromptWithAnnouncement("NoButton"));
        Assert.Equal("InRealmState/TutorialIndexState", AnswerFirstTimePromptWithAnnouncement("YesButton"));
    }

    // A first-time user with an unseen announcement answers the prompt; returns the state path after.
    private string AnswerFirstTimePromptWithAnnouncement(string button)
    {
        // Resets the shared engine, the local PlayFab service and the static sign-in and config,
        // and deletes the profile. This makes the second call start as a first-time user, like the
        // first.
        Engine.Reset();
        PlayFabLocalService.Reset();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabConfig.Config = null;
        File.Delete(Path.Combine(m_boot.DataPath, "player.json"));
        SignInWithCustomId();
        Build();
        TitleConfig(config => config["Announcements"] = new JArray(new JObject { ["ID"] = 3, ["Body"] = "News" }));
        PressAnyButton();
        CleanBoot.RunUntil(() => StatePath == "InRealmState/FirstTimeUserState", 2500);
        InputLines.Run("wait 100");
        InputLines.Run("click " + button);
        return StatePath;
    }

    // ---- menu pages ----

    [Fact]
    public void APagePushedOnTheMainScrollPopsBackToThePageUnderIt()
    {
        Offline();
        SavedProfile("Thor", true);
        Build();
        ToMainMenu();
        var scroll = MainUI.Instance.PaperScroll;
        var menu = scroll.PeekPage();

        InputLines.Run("key Escape");
        // Read right after the key: the scroll is already changing pages before the push animation
        // ends.
        bool changingWhilePushing = scroll.ChangingPages;
        InputLines.Run("wait 50");
        int pagesWithQuit = scroll.NumPages();
        // The No button pops the quit page, leaving the same menu instance on top and no quit
        // requested.
        InputLines.Run("click QuitNoButton");
        InputLines.Run("wait 50");

        Assert.True(changingWhilePushing);
        Assert.Equal(2, pagesWithQuit);
        Assert.Equal(1, scroll.NumPages());
        Assert.Same(menu, scroll.PeekPage());
        Assert.False(Engine.QuitRequested);
    }

    // ---- quit the game ----

    [Fact]
    public void EscapeThenYesQuitsOnceSessionEndIsWritten()
    {
        SignInWithCustomId();
        Build();
        ToMainMenu();

        InputLines.Run("key Escape");
        InputLines.Run("wait 50");
        var page = MainUI.Instance.PaperScroll.PeekPage();
        // After the page has opened, Yes writes the session-end telemetry event, and only then is
        // the quit requested.
        InputLines.Run("click QuitYesButton");
        InputLines.Run("wait 100");

        Assert.IsType<QuitGameController>(page);
        Assert.Contains(PlayFabLocalService.WrittenEvents, e => e.EventName == TelemetryHelper.SESSION_END_EVENT);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void YesWhileTheQuitPageIsStillOpeningIsIgnored()
    {
        SignInWithCustomId();
        Build();
        ToMainMenu();

        InputLines.Run("key Escape");
        // Clicked in the same frame as Escape, while the page is still opening, so neither the
        // event nor the quit happens.
        InputLines.Run("click QuitYesButton");
        InputLines.Run("wait 100");

        Assert.DoesNotContain(PlayFabLocalService.WrittenEvents, e => e.EventName == TelemetryHelper.SESSION_END_EVENT);
        Assert.False(Engine.QuitRequested);
    }

    // ---- helpers ----

    private void Build()
    {
        m_root = Scene.Build();
    }

    private string StatePath
    {
        // The path joins the current sub-state names with "/", as in "InRealmState/MainMenuState",
        // and is "" before the first update.
        get { return Program.StatePath(m_root); }
    }

    /// <summary>
    /// Changes the current UserInfo in place. SignInWithCustomId replaces it, so calling that
    /// afterwards would drop these flags.
    /// </summary>
    private static void Offline()
    {
        UserInfo.Current.IgnorePlayfab = true;
        UserInfo.Current.IgnoreSteam = true;
    }

    private static void SignInWithCustomId()
    {
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnoreSteam = true;
        // CreateAccount lets the custom-ID sign-in make the account if it does not exist yet.
        UserInfo.Current.CreateAccount = true;
        UserInfo.Current.PlayFabCustomID = "boot-tester";
    }

    // A profile on disk from an earlier session: not a first-time user.
    private void ReturningUser(string name)
    {
        SavedProfile(name, false);
    }

    private void SavedProfile(string name, bool firstTimeUser)
    {
        var profile = PlayerProfile.CreateNew();
        profile.FirstTimeUser = firstTimeUser;
        profile.Name = name;
        // Boot reads its profile from this same file.
        profile.saveToFile(Path.Combine(m_boot.DataPath, "player.json"));
    }

    // The title's PlayFab config with a change, read at boot from a copy of the title data.
    private void TitleConfig(Action<JObject> change)
    {
        // Reads whatever TitleDataPath points to, which may already be an earlier copy. A second
        // call therefore keeps the first call's change and adds its own.
        var titleData = JObject.Parse(File.ReadAllText(PlayFabSettings.TitleDataPath));
        change((JObject)titleData["PlayfabConfig_PC"]);
        string path = Path.Combine(m_boot.DataPath, "TitleData.json");
        File.WriteAllText(path, titleData.ToString());
        PlayFabSettings.TitleDataPath = path;
    }

    // The way boot.txt goes: a first-time user watches the intro and answers No to the prompt. (A returning
    // user's menu scroll does not show in the start.)
    private void ToMainMenu()
    {
        PressAnyButton();
        CleanBoot.RunUntil(() => StatePath == "InRealmState/FirstTimeUserState", 2500);
        InputLines.Run("wait 100");
        InputLines.Run("click NoButton");
        InputLines.Run("wait 100");
        // Only a signed-in boot has title data with announcements, so offline runs skip this
        // click.
        if (StatePath == "InRealmState/AnnouncementsState") // signed in: the title data's news first
            InputLines.Run("click NextAndOkButton");
        InputLines.Run("wait 100");
    }

    // Waits until the splash has loaded, then presses a key and lets the fade run.
    private void PressAnyButton()
    {
        // 10 frames let the splash finish loading before the key.
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        // Gives the fade up to 60 frames. The result is not checked, so a caller that must leave
        // the splash asserts StatePath itself.
        CleanBoot.RunUntil(() => StatePath != "SplashScreenState", 60);
    }


    // Scenes stay loaded from earlier tests (the scene manager stand-in has no reset): count this test's.
    private static int LoadedScenes(string name)
    {
        int count = 0;
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            // A scene counts only if it has the given name and is loaded.
            if (SceneManager.GetSceneAt(i).name == name && SceneManager.GetSceneAt(i).isLoaded)
                count++;
        }
        return count;
    }

    private static string ContinueText()
    {
        // First throws if no text of that name exists.
        var text = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.name == "ErrorContinueText");
        // A disabled text returns null, so tests can tell a hidden prompt from an empty one.
        return text.enabled ? text.text : null;
    }

    // root ─ A (initial), B ─ B1 (initial), B2
    private static GameState StateTree()
    {
        var rootObject = new GameObject("Root");
        // The root stays inactive while the tree is built. Unity holds back the states' activation
        // callbacks until it is switched on, after InitialSubState is set.
        rootObject.SetActive(false);
        var root = rootObject.AddComponent<GameState>();
        var a = NewState("A", root.transform);
        var b = NewState("B", root.transform);
        var b1 = NewState("B1", b.transform);
        NewState("B2", b.transform);
        root.InitialSubState = a;
        b.InitialSubState = b1;
        rootObject.SetActive(true);
        return root;
    }

    private static RecordingState NewState(string name, Transform parent)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps local coordinates under the new parent.
        go.transform.SetParent(parent, false);
        return go.AddComponent<RecordingState>();
    }

    private class RecordingState : GameState
    {
        /// <summary>
        /// One static list shared by every RecordingState and every test. Tests clear it before
        /// recording, and this works only because tests run one at a time.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        protected override void _onEnterState()
        {
            Log.Add("enter " + Name);
        }

        protected override void _onExitState()
        {
            Log.Add("exit " + Name);
        }
    }
}
