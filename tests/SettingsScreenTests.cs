// SettingsScreenTests: the tutorial videos, the graphics, controls and voice settings and
// the achievements screen: the start's states and pages (start/Menus.cs), each entered as its menu opens it, in the
// start's scene booted to the main menu by MenuHarness. UiUtilityTests: the UI utilities those screens use.
// ScreenTests has the settings navigation and SettingsTests the saved graphics applied at boot
// (GraphicsSettingsData.ApplySettings); these don't repeat them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using RALRENOR;
using RALRENOR.Achievement;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using SSTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each [Fact], so this constructor runs before every test and
/// Dispose after it. Each test therefore starts from a freshly booted MenuHarness, a 1920 x 1080
/// full screen and an XR render scale of 1.
/// </summary>
public class SettingsScreenTests : IDisposable
{
    /// <summary>
    /// One harness per test: Enter opens a state as its menu would, and DataPath is the folder the
    /// voice test reads player.json back from.
    /// </summary>
    private readonly MenuHarness m_harness;

    public SettingsScreenTests()
    {
        // The graphics tests rely on this mode: the page first shows "1920 x 1080", and one
        // resolution decrease is read back as a Screen.width of 1600.
        Screen.SetResolution(1920, 1080, true); // the monitor's mode, as another test may have left it
        // The render-scale test counts from this value: three increases give 1.30 (steps of 0.1),
        // and the countdown's revert is expected to bring back exactly 1.
        UnityEngine.XR.XRSettings.eyeTextureResolutionScale = 1f;
        m_harness = new MenuHarness();
    }

    public void Dispose()
    {
        // The achievements test installs a manager through Store, so it is destroyed here, and no
        // later test starts with that store's achievements.
        AchievementManager.Destroy(null);
        m_harness.Dispose();
    }

    // ---- tutorial videos ----

    [Fact]
    public void TheFirstTimeUsersYesOpensTheTutorialsWhoseClipPlaysWithItsSubtitlesAndBackReturnsToThePrompt()
    {
        using (new CleanBoot()) // a first-time user's boot instead of the returning player's
        {
            // The state path at the end is read from this root, so the same root is kept for the
            // whole test.
            var root = Scene.Build();
            CleanBoot.FirstTimeUserToPrompt(root);
            // The prompt page itself is kept, so the last assertion can check that the same
            // instance is back on top, not a new one.
            var prompt = MainUI.Instance.PaperScroll.PeekPage();

            InputLines.Run("click YesButton");
            // Sixty frames let the index page's transition finish before its buttons are clicked.
            InputLines.Run("wait 60");
            var index = MainUI.Instance.PaperScroll.PeekPage();
            InputLines.Run("click SpectatingButton");
            // Sixty frames are 1.2 s, so the engine runs 50 frames a second. The three readings
            // fall at frames 60, 320 and 620, which are 1.2 s, 6.4 s and 12.4 s.
            Engine.RunFrames(60); // 1.2 s into the clip
            var page = (TutorialController)MainUI.Instance.PaperScroll.PeekPage();
            // Subtitles is read from the same page object each time, so the list records how one
            // text field changes as the clip plays.
            var shown = new List<string> { page.Subtitles.text };
            Engine.RunFrames(260); // 6.4 s
            shown.Add(page.Subtitles.text);
            Engine.RunFrames(300); // 12.4 s: after the "clear"
            shown.Add(page.Subtitles.text);
            var playing = page.TutorialVideoPlayer.clip.name;
            // Spectating is the last clip, so only the previous-clip arrow may be enabled.
            var arrows = new[] { page.PreviousVideoButton.enabled, page.NextVideoButton.enabled };
            InputLines.Run("click BackButton");
            InputLines.Run("wait 120");
            // After the first Back, the state is the tutorial index and the top page is the same
            // index instance seen before the clip was opened.
            var afterBack = new object[] { Program.StatePath(root), MainUI.Instance.PaperScroll.PeekPage() };
            // A second Back leaves the index for the first-time user state, where the prompt saved
            // at the start must be on top again.
            InputLines.Run("click BackButton");
            InputLines.Run("wait 120");

            Assert.IsType<TutorialIndexController>(index);
            Assert.Equal("Spectating", page.HeaderText.text);
            // Outside VR the clip names carry the "flat-" prefix; the VR test expects "vr-" for
            // its first clip.
            Assert.Equal("flat-Spectating", playing);
            Assert.Equal(new[] { "Watch a match from any point of view.", "Join the queue to play the next match.", "" }, shown);
            Assert.Equal(new[] { true, false }, arrows); // the last clip
            Assert.False(page.TutorialVideoPlayer.isPlaying);
            Assert.Equal(new object[] { "InRealmState/TutorialIndexState", index }, afterBack);
            Assert.Equal("InRealmState/FirstTimeUserState", Program.StatePath(root));
            Assert.Same(prompt, MainUI.Instance.PaperScroll.PeekPage());
        }
    }

    [Fact]
    public void VrPlayersGetTheVrClipsAndBackOverTheFirstTimeUserPageLeavesOnlyTheBottomPage()
    {
        // With UseVRControllers set, the tutorial page is expected to pick the "vr-" clips.
        BootstrapMainUI.Instance.PlatformSettings.UseVRControllers = true;
        // The first-time user page is pushed straight onto the scroll, without entering its state,
        // so the realm's sub-state is left untouched.
        var firstTimeUser = UnityEngine.Object.Instantiate(Scene.FirstTimeUser.ControllerPrefab);
        MainUI.Instance.PaperScroll.PushPage(firstTimeUser);
        Engine.RunFrames(60);
        // The last entry of GetStackAsArray is kept as the bottom page; after Back it must be the
        // only page left.
        var bottom = MainUI.Instance.PaperScroll.GetStackAsArray().Last();

        m_harness.Enter(Menus.Tutorial); // the first clip, straight over the first-time user's page
        var page = (TutorialController)MainUI.Instance.PaperScroll.PeekPage();
        var playing = page.TutorialVideoPlayer.clip.name;
        var arrows = new[] { page.PreviousVideoButton.enabled, page.NextVideoButton.enabled };
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal("vr-Introduction", playing);
        // The introduction is the first clip, so only the next-clip arrow is enabled.
        Assert.Equal(new[] { false, true }, arrows);
        Assert.Equal(new[] { bottom }, MainUI.Instance.PaperScroll.GetStackAsArray());
        Assert.Same(Menus.Tutorial, Scene.Realm.CurrentSubState); // no state change on this path
    }

    // ---- graphics settings ----

    [Fact]
    public void AppliedGraphicsAskToBeKeptAndYesSavesThem()
    {
        // The graphics page opens with no saved settings file, so it starts from the current
        // screen and quality values.
        var graphics = GraphicsState();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        var shownAtFirst = new[] { page.ResolutionText.text, page.AAText.text };
        // One increase moves anti-aliasing from MSAA 2x to 4x, which is read back as
        // QualitySettings.antiAliasing = 4.
        page.AntiAliasingIncreaseButton.onClick.Invoke();
        // One decrease moves the resolution from 1920 to 1600 wide.
        page.ResolutionDecreaseButton.onClick.Invoke();
        // Apply changes the screen at once and pushes a KeepChangesController, whose countdown
        // shows "15" straight away.
        page.ApplyButton.onClick.Invoke();
        var keep = MainUI.Instance.PaperScroll.PeekPage() as KeepChangesController;
        var applied = new object[] { Screen.width, QualitySettings.antiAliasing, keep.CountdownText.text };
        // Sixty frames are 1.2 s, well before the 15 s countdown runs out, so the Yes below
        // answers a live prompt.
        Engine.RunFrames(60);
        // Yes must pop the prompt back to the same graphics page, keep the realm in the graphics
        // state, and write LocalSettings.json.
        keep.YesButton.onClick.Invoke();
        Engine.RunFrames(60);

        Assert.Equal(new[] { "1920 x 1080", "MSAA 2x" }, shownAtFirst);
        Assert.Equal(new object[] { 1600, 4, "15" }, applied);
        Assert.Same(page, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Same(graphics, Scene.Realm.CurrentSubState);
        string saved = File.ReadAllText("LocalSettings.json");
        Assert.Contains("\"resW\":1600", saved);
        // Anti-aliasing is saved as the enum's integer value, not as its text.
        Assert.Contains("\"aaAmount\":" + (int)GraphicsSettingsData.AAQuality.msaaX4, saved);
        Assert.Contains("\"IsDefault\":false", saved);
    }

    [Fact]
    public void TheKeepChangesCountdownRunningOutUndoesTheAppliedSettingsIncludingVrRenderScale()
    {
        // With isVRMode set, the render scale is applied to XRSettings.eyeTextureResolutionScale.
        BootstrapMainUI.Instance.isVRMode = true;
        var graphics = GraphicsState();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        // Three steps of 0.1 raise the scale from 1.00 to 1.30.
        for (int i = 0; i < 3; i++)
            page.RenderScaleIncreaseButton.onClick.Invoke();
        // One decrease moves shadows from High to Medium, read back as
        // QualitySettings.shadowResolution.
        page.ShadowQualityDecreaseButton.onClick.Invoke();
        page.ApplyButton.onClick.Invoke();
        var applied = new[] { UnityEngine.XR.XRSettings.eyeTextureResolutionScale.ToString("0.00"), QualitySettings.shadowResolution.ToString() };
        // 800 frames at 50 a second are 16 s, one second past the 15 s countdown, with no answer
        // given.
        Engine.RunFrames(800); // 16 s
        // After the timeout, the page's texts must show the reverted values too, not just the
        // engine settings.
        var textsAfter = new[] { page.RenderScaleText.text, page.ShadowQualityText.text };

        Assert.Equal(new[] { "1.30", "Medium" }, applied);
        Assert.Same(page, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Equal(1f, UnityEngine.XR.XRSettings.eyeTextureResolutionScale);
        Assert.Equal(ShadowResolution.High, QualitySettings.shadowResolution);
        Assert.Equal(new[] { "1.00", LocalizationManager.GetTranslation("MNU_High") }, textsAfter);
        // GraphicsState deleted the file first, so its absence shows that the timeout saved
        // nothing.
        Assert.False(File.Exists("LocalSettings.json"));
    }

    [Fact]
    public void GraphicsChoicesWrapAroundClampAndDefaultPicksTheLargestResolution()
    {
        var graphics = GraphicsState();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        page.AntiAliasingDecreaseButton.onClick.Invoke();
        page.AntiAliasingDecreaseButton.onClick.Invoke();
        page.AntiAliasingDecreaseButton.onClick.Invoke(); // msaa 2x, fxaa, off, msaa 4x
        var aa = page.AAText.text;
        page.ResolutionIncreaseButton.onClick.Invoke();
        page.ResolutionIncreaseButton.onClick.Invoke();
        page.ResolutionIncreaseButton.onClick.Invoke(); // 1920, 2560, 3840, 1280
        var resolution = page.ResolutionText.text;
        page.TextureQualityIncreaseButton.onClick.Invoke(); // full to quartered
        var texture = page.TextQualityText.text;
        page.ShadowQualityIncreaseButton.onClick.Invoke();
        page.ShadowQualityIncreaseButton.onClick.Invoke(); // high, ultra, off
        var shadows = page.ShadowQualityText.text;
        // Default does not return to the starting 1920 x 1080; it picks the largest resolution,
        // 3840 x 2160, together with MSAA 2x, full textures and high shadows.
        page.DefaultButton.onClick.Invoke();

        Assert.Equal("MSAA 4x", aa);
        Assert.Equal("1280 x 720", resolution);
        Assert.Equal(LocalizationManager.GetTranslation("MNU_Quartered"), texture);
        Assert.Equal(LocalizationManager.GetTranslation("MNU_Off"), shadows);
        Assert.Equal(new[] { "3840 x 2160", "MSAA 2x", LocalizationManager.GetTranslation("MNU_Full"), LocalizationManager.GetTranslation("MNU_High") },
            new[] { page.ResolutionText.text, page.AAText.text, page.TextQualityText.text, page.ShadowQualityText.text });
    }

    [Fact]
    public void LeavingWithUnappliedChangesPromptsAndNoLeavesWithoutApplyingWhileYesAppliesThenReturns()
    {
        var graphics = GraphicsState();
        // The settings page under the graphics page is kept, so the test can check that both
        // answers return to it.
        var under = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        // The windowed choice is made but not applied, so Back has unapplied changes to prompt
        // about.
        page.EnableWindowedButton.onClick.Invoke();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(60);
        var prompt = (ApplyChangesPromptController)MainUI.Instance.PaperScroll.PeekPage();
        // No leaves for Settings without applying, so Screen.fullScreen stays true in afterNo.
        prompt.NoButton.onClick.Invoke();
        Engine.RunFrames(120);
        var afterNo = new object[] { Scene.Realm.CurrentSubState, MainUI.Instance.PaperScroll.PeekPage(), Screen.fullScreen };
        // The second pass reuses page and prompt from the first pass, so it expects re-entry to
        // show those same objects again.
        m_harness.Enter(graphics);
        page.EnableWindowedButton.onClick.Invoke();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(60);
        // Yes applies the change first, which brings up the keep-changes countdown.
        prompt.YesButton.onClick.Invoke();
        Engine.RunFrames(60);
        var keep = (KeepChangesController)MainUI.Instance.PaperScroll.PeekPage();
        // Keeping the change finishes the return to Settings and saves fullScrn as false.
        keep.YesButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new object[] { Menus.Settings, under, true }, afterNo);
        Assert.False(Screen.fullScreen);
        Assert.Same(Menus.Settings, Scene.Realm.CurrentSubState);
        Assert.Same(under, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Contains("\"fullScrn\":false", File.ReadAllText("LocalSettings.json"));
    }

    // ---- controls view ----

    [Fact]
    public void VrControlsShowTheOculusPictureAndTheSavedTogglesAndQuickSelectFlipsTheProfileSetting()
    {
        // VR mode with ControllerPlatform.Oculus is expected to show only the OculusTouch picture.
        BootstrapMainUI.Instance.isVRMode = true;
        SetPlatform(ControllerSetup.ControllerPlatform.Oculus);
        // The test holds the profile's own settings object, so the button's change to m_qs can be
        // checked on it afterwards.
        var controls = PlayerProfile.CurrentPlayer.ControlsSettings;
        // The toggles are set before the page opens, and the ticks must show them: tooltips off,
        // quick select on.
        controls.m_stt = false;
        controls.m_qs = true;
        var state = ControlsState();

        m_harness.Enter(state);
        var page = (ViewControlsMenuController)MainUI.Instance.PaperScroll.PeekPage();
        var pictures = new[] { page.OculusTouch, page.Vive, page.PCMouseAndKeyboard, page.Gamepad }.Select(p => p.activeSelf).ToArray();
        var ticks = new[] { page.TooltipsTick.enabled, page.QuickSelectTick.enabled };
        // One click flips m_qs from true to false in the profile.
        page.QuickSelectButton.onClick.Invoke();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { true, false, false, false }, pictures);
        Assert.Equal(new[] { false, true }, ticks);
        Assert.False(controls.m_qs);
        Assert.Same(Menus.Settings, Scene.Realm.CurrentSubState);
    }

    [Fact]
    public void NonVrControlsOpenTheKeyMappingPageAFreshOneEachTime()
    {
        var state = ControlsState(); // the desktop's rig: keyboard and mouse
        var under = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(state);
        // With as, the cast yields null if another page is on top, and the NotNull check below
        // catches that.
        var first = MainUI.Instance.PaperScroll.PeekPage() as KeyMappingScreenController;
        first.BackButton.onClick.Invoke();
        Engine.RunFrames(120);
        var afterBack = MainUI.Instance.PaperScroll.PeekPage();
        // Entering again must build a new KeyMappingScreenController, because the first one is
        // destroyed when it is popped.
        m_harness.Enter(state);
        var second = MainUI.Instance.PaperScroll.PeekPage() as KeyMappingScreenController;

        Assert.NotNull(first);
        Assert.Same(under, afterBack);
        Assert.False(first); // destroyed once popped
        Assert.NotNull(second);
        // The desktop path never creates the VR controls view at all.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ViewControlsMenuController>());
    }

    [Fact]
    public void SteamVrShowsTheVivePictureAndTheTooltipsToggleHidesTheControllerTooltips()
    {
        BootstrapMainUI.Instance.isVRMode = true;
        SetPlatform(ControllerSetup.ControllerPlatform.SteamVR);
        var rig = BootstrapMainUI.Instance.CameraRig;
        // The rig gets two tooltip helpers, so the toggle has objects to hide on both hands.
        rig.TooltipHelperLeft = new GameObject("TooltipsLeft").AddComponent<ControllerTooltipsHelper>();
        rig.TooltipHelperRight = new GameObject("TooltipsRight").AddComponent<ControllerTooltipsHelper>();
        // With m_stt true, one click of the toggle turns it off.
        PlayerProfile.CurrentPlayer.ControlsSettings.m_stt = true;
        var state = ControlsState();

        m_harness.Enter(state);
        var page = (ViewControlsMenuController)MainUI.Instance.PaperScroll.PeekPage();
        page.ToolTipsButton.onClick.Invoke();

        Assert.Equal(new[] { false, true, false, false }, new[] { page.OculusTouch, page.Vive, page.PCMouseAndKeyboard, page.Gamepad }.Select(p => p.activeSelf).ToArray());
        Assert.False(page.TooltipsTick.enabled);
        Assert.False(PlayerProfile.CurrentPlayer.ControlsSettings.m_stt);
        Assert.False(rig.TooltipHelperLeft.gameObject.activeSelf || rig.TooltipHelperRight.gameObject.activeSelf);
    }

    // ---- voice settings ----

    [Fact]
    public void VoiceSettingsToggleMuteAndPushToTalkStepTheThresholdAndBackSavesThem()
    {
        var state = VoiceState();

        m_harness.Enter(state);
        var page = (VoiceSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        // A fresh profile opens with the threshold controls hidden and both ticks clear.
        var opened = new[] { page.ThresholdUIRoot.activeSelf, page.MuteMeTick.enabled, page.PushToTalkTick.enabled };
        page.MuteMeButton.onClick.Invoke();
        page.PushToTalkButton.onClick.Invoke();
        page.IncreaseThreshold.onClick.Invoke();
        // The threshold rises from 0.01 to 0.03, and 0.03 / 0.4 gives the 0.075 fill.
        var raised = page.Threshold.fillAmount;
        // Back both saves the voice settings and returns to the audio page.
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { false, false, false }, opened);
        Assert.Equal(0.075f, raised, 4); // 0.01 + 0.02 of the 0-0.4 range
        Assert.Same(Menus.Audio, Scene.Realm.CurrentSubState);
        // The voice settings are stored in player.json as one JSON string, so the test checks its
        // fields as text and then parses the threshold.
        var saved = PlayerProfile.LoadFromFile(Path.Combine(m_harness.DataPath, "player.json")).VoiceSettingsData;
        Assert.Contains("\"m_muteSelf\":true", saved);
        Assert.Contains("\"m_useNonVRPushToTalk\":true", saved);
        Assert.Equal(0.03f, JsonUtility.FromJson<PUNVoiceSettingsData>(saved).m_threshold, 4);
    }

    [Fact]
    public void InVrPushToTalkIsHiddenAndTheThresholdStopsAtTheBottomOfItsRange()
    {
        // In VR the push-to-talk control is expected to be hidden, and clicking its button must
        // leave the setting off.
        BootstrapMainUI.Instance.isVRMode = true;
        var state = VoiceState();

        m_harness.Enter(state);
        var page = (VoiceSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        page.PushToTalkButton.onClick.Invoke();
        // From 0.01, the first decrease would reach -0.01 and is clamped to 0; the second stays at
        // 0.
        page.DecreaseThreshold.onClick.Invoke();
        page.DecreaseThreshold.onClick.Invoke();

        Assert.False(page.PushToTalkGO.activeSelf);
        Assert.False(PlayerProfile.CurrentPlayer.VoiceSettings.m_useNonVRPushToTalk);
        Assert.Equal(0f, page.Threshold.fillAmount);
        Assert.Equal(0f, PlayerProfile.CurrentPlayer.VoiceSettings.m_threshold);
    }

    // ---- achievements screen ----

    [Fact]
    public void AchievementsArePagedByCategoryWithProgressAndTheHighlightForTheAchievedOnes()
    {
        // Supported in a mixed order: they are shown by category, in their order within it.
        Store(
            new AchievementPresentationData(EAchievementId.MinionOfTheRestless, "", "", 1, 5, false),
            new AchievementPresentationData(EAchievementId.SoldierOfTheKingdom, "", "", 3, 10, false),
            new AchievementPresentationData(EAchievementId.CommanderOfTheKingdom, "", "", 0, 0, true));
        // One icon pair serves both human achievements. Separate sprite objects let the row checks
        // tell the normal icon from the highlight by reference.
        var icon = new AchievementIcons.AchievementIconPair { NormalIcon = NewSprite(), HighlightIcon = NewSprite() };
        // The icons are set on the controller prefab, so the page built from it on Enter picks
        // them up.
        var icons = Menus.Achievements.ControllerPrefab.AchievementIcons.AchievementIcon;
        icons[EAchievementId.SoldierOfTheKingdom] = icon;
        icons[EAchievementId.CommanderOfTheKingdom] = icon;

        m_harness.Enter(Menus.Achievements);
        var page = (AchievementController)MainUI.Instance.PaperScroll.PeekPage();
        // Each row reads as its localization term and progress text. The achieved entry was given
        // 0 of 0 but must show 1/1.
        var human = Rows(page);
        // Every row shows the normal icon; only the achieved row shows its highlight, and that
        // highlight uses the pair's highlight sprite.
        var shownIcons = Rows(page, r => (r.AchievementIcon.sprite == icon.NormalIcon) + "/" + r.AchievementIconHighlight.gameObject.activeSelf
            + "/" + (r.AchievementIconHighlight.sprite == icon.HighlightIcon));
        // The first category has no previous page, so only the next arrow can be used.
        var arrows = new[] { page.PreviousCategory.interactable, page.NextCategory.interactable };
        page.NextCategory.onClick.Invoke();
        var undead = Rows(page);
        // On the second category, the header's parameter "0" is expected to be "2".
        var category = page.CategoryText.GetComponent<LocalizationParamsManager>().GetParameterValue("0");
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { "ACH_Name_1 3/10", "ACH_Name_3 1/1" }, human);
        Assert.Equal(new[] { "True/False/False", "True/True/True" }, shownIcons);
        Assert.Equal(new[] { false, true }, arrows);
        Assert.Equal(new[] { "ACH_Name_4 1/5" }, undead);
        Assert.Equal("2", category);
        // The arrows are read after Back, so the page keeps its second-category state while it
        // closes.
        Assert.True(page.PreviousCategory.interactable);
        // Back from the achievements goes to the main menu, not to Settings.
        Assert.Same(Scene.MainMenu, Scene.Realm.CurrentSubState);
    }

    // ---- helpers ----

    // The start's graphics page, opened from its settings page, with no settings saved yet.
    private InRealmGraphicsState GraphicsState()
    {
        // File.Delete does not throw when the file is absent, so this works whether or not an
        // earlier test saved settings.
        File.Delete("LocalSettings.json");
        m_harness.Enter(Menus.Settings);
        return Menus.Graphics;
    }

    private InRealmControlsState ControlsState()
    {
        // The controls state is opened from Settings, just as the menu does, so Back has a
        // settings page to return to.
        m_harness.Enter(Menus.Settings);
        return Menus.Controls;
    }

    // The platform the camera rig's controller setup reports (set per rig in the game's scenes).
    private static void SetPlatform(ControllerSetup.ControllerPlatform platform)
    {
        // The scene's first ControllerSetup gets the platform, and the controls page is expected
        // to choose its picture from it.
        UnityEngine.Object.FindObjectOfType<ControllerSetup>().controllerPlatform = platform;
    }

    private VoiceSettingsState VoiceState()
    {
        // Voice is reached through Settings and then Audio, so its Back is expected to land on
        // Audio.
        m_harness.Enter(Menus.Settings);
        m_harness.Enter(Menus.Audio);
        return Menus.Voice;
    }

    // The platform's stat store (Steam's, where there is one): ready at once, with these achievements.
    private static Sprite NewSprite()
    {
        // Each call builds a distinct 1x1 sprite, so reference checks tell one icon from another.
        return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }

    private static void Store(params AchievementPresentationData[] achievements)
    {
        // Any manager left in place is destroyed first, so the new store takes over.
        AchievementManager.Destroy(null);
        var store = new PlatformStore(achievements);
        // The same object serves as both the stat storage and the stat query.
        AchievementManager.Create(store, store);
    }

    private static string[] Rows(AchievementController page)
    {
        return Rows(page, r => r.AchievementTitle.GetComponent<Localize>().Term + " " + r.Progress.text);
    }

    private static string[] Rows(AchievementController page, Func<AchievementInfoController, string> shown)
    {
        // Only active rows are collected, in hierarchy order, which is the order they are
        // displayed in.
        return page.ContentContainer.GetComponentsInChildren<AchievementInfoController>().Select(shown).ToArray();
    }

    /// <summary>
    /// An in-memory store: it is ready at once, reads every stat as 0, ignores writes, and lists
    /// the achievements in the order given.
    /// </summary>
    private sealed class PlatformStore : IStatStorage, IStatQuery
    {
        private readonly AchievementPresentationData[] m_achievements;

        public PlatformStore(AchievementPresentationData[] achievements)
        {
            m_achievements = achievements;
        }

        public bool IsStatsReady() { return true; }
        public bool TryGetStat(EStatId statId, out int value) { value = 0; return true; }
        public ICollection<EAchievementId> GetSupportedAchievements() { return m_achievements.Select(a => a.AchievementId).ToList(); }
        /// <summary>
        /// First throws for an id that was not given, so a test may only ask about the achievements
        /// it supplied.
        /// </summary>
        public AchievementPresentationData GetPresentationData(EAchievementId id) { return m_achievements.First(a => a.AchievementId == id); }
        public bool HasBeenAchieved(EAchievementId id) { return GetPresentationData(id).IsAchieved; }
        public void SetStat(EStatId statId, int value) { }
        public void IncrementCounter(EStatId statId, int increment) { }
        public void SetIfIncrement(EStatId statId, int value) { }
        public bool ResetStatsAndAchievements() { return false; }
        public void SuggestWriteOut() { }
    }
}

// The UI utilities, on bare objects (no scene needed).
public class UiUtilityTests
{
    public UiUtilityTests()
    {
        // Each test starts with a reset engine and the English term below, whose LEVEL parameter
        // LockButton fills in.
        Engine.Reset();
        LocalizationManager.LoadTerms("English", new Dictionary<string, string> { { "TST_Locked", "Unlocks at level {[LEVEL]}" } });
    }

    [Fact]
    public void LockingAButtonDimsItAndPutsTheLocalizedOverlayOnItsImageAndEnablingRestoresIt()
    {
        var button = Part<Button>(null, "Button");
        button.targetGraphic = Part<Image>(button.transform, "Image");
        var label = Part<TextMeshProUGUI>(button.transform, "Label");
        // The overlay starts as a separate inactive root; LockButton is expected to place it under
        // the button's image and activate it.
        var overlay = Part<RectTransform>(null, "LockOverlay").gameObject;
        Part<TextMeshProUGUI>(overlay.transform, "LockText");
        overlay.SetActive(false);

        // Locking is expected to make the button non-interactable, dim the image and the label to
        // 0.8 alpha, and fill the overlay text with level 5.
        var locked = button.LockButton(overlay, "TST_Locked", "LEVEL", 5);
        var alphas = new Graphic[] { button.targetGraphic, label }.Select(g => g.color.a).ToArray();
        bool lockedInteractable = button.interactable;
        // EnableSelectable is expected to make the button interactable again and bring the label's
        // alpha back to 1.
        button.EnableSelectable();

        Assert.False(lockedInteractable);
        Assert.Equal(new[] { 0.8f, 0.8f }, alphas);
        Assert.Same(button.targetGraphic.transform, locked.transform.parent);
        Assert.True(locked.activeSelf);
        Assert.Equal("Unlocks at level 5", locked.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(button.interactable);
        Assert.Equal(1f, label.color.a);
    }

    [Fact]
    public void AScrollbarStepsTowardsItsTargetAndItsButtonsFollowTheEnds()
    {
        var holder = new GameObject("Holder");
        // The holder stays inactive while the parts are wired, so the incrementer's start-up code
        // runs only once every reference is set.
        holder.SetActive(false);
        var incrementer = Part<ScrollbarIncrementer>(holder.transform, "Scroll");
        incrementer.Scrollbar = Part<Scrollbar>(incrementer.transform, "Bar");
        incrementer.ScrollRect = Part<ScrollRect>(incrementer.transform, "Rect");
        incrementer.ScrollRect.content = Part<RectTransform>(incrementer.ScrollRect.transform, "Content");
        // A 500-high content gives the scroll view something to scroll.
        incrementer.ScrollRect.content.sizeDelta = new Vector2(0f, 500f);
        incrementer.IncrementButton = Part<Button>(incrementer.transform, "Up");
        incrementer.DecrementButton = Part<Button>(incrementer.transform, "Down");
        // Each step moves the scrollbar by 0.6 of its 0 to 1 range.
        incrementer.StepHeight = 0.6f;
        holder.SetActive(true);

        // At value 0, only the increment button can be used.
        var atBottom = new[] { incrementer.IncrementButton.interactable, incrementer.DecrementButton.interactable };
        incrementer.Increment();
        // The bar moves toward its target over frames, so thirty frames let it arrive before it is
        // read.
        Engine.RunFrames(30);
        float afterOneStep = incrementer.Scrollbar.value;
        // The second step aims at 1.2, which is clamped to 1, and at the top only decrement stays
        // usable.
        incrementer.Increment();
        Engine.RunFrames(30);
        float afterTwoSteps = incrementer.Scrollbar.value; // clamped at the top
        var atTop = new[] { incrementer.IncrementButton.interactable, incrementer.DecrementButton.interactable };
        // Once the content has no height there is nothing to scroll, and a single step must
        // disable both buttons.
        incrementer.ScrollRect.content.sizeDelta = Vector2.zero;
        incrementer.Decrement();
        Engine.Step();

        Assert.Equal(new[] { true, false }, atBottom);
        Assert.Equal(0.6f, afterOneStep, 3);
        Assert.Equal(1f, afterTwoSteps);
        Assert.Equal(new[] { false, true }, atTop);
        Assert.False(incrementer.IncrementButton.interactable || incrementer.DecrementButton.interactable); // nothing to scroll
    }

    [Fact]
    public void ATimedPageClosesOnlyAfterItsTimeAndAnUntimedOneNever()
    {
        var timed = Part<PersistentController>(null, "Timed");
        timed.StaysForTime = true;
        timed.TimeToStayFor = 1f;
        var untimed = Part<PersistentController>(null, "Untimed");

        Engine.RunFrames(45); // 0.9 s
        bool closedEarly = timed.ShouldClose();
        // The ten more frames bring the total to 1.1 s, past the one-second stay.
        Engine.RunFrames(10);

        Assert.False(closedEarly);
        Assert.True(timed.ShouldClose());
        Assert.False(untimed.ShouldClose());
    }

    [Fact]
    public void TheLastFlippedColumnSortsFirstAndFlippingTwiceSortsAscendingAgain()
    {
        var sort = new ColumnSortHelper(3);

        // The first flip of column 0 returns true, and a second flip of that column returns false.
        bool firstFlip = sort.FlipSort(0);
        sort.FlipSort(2);
        bool secondFlip = sort.FlipSort(0);

        Assert.True(firstFlip);
        Assert.False(secondFlip);
        // After flipping columns 0, 2 and 0, SortColumn must map 0, 1 and 2 to 1, 2 and 0.
        // SortDescending must be true only for column 2, which was flipped once.
        Assert.Equal(new[] { 1, 2, 0 }, Enumerable.Range(0, sort.NumColumn).Select(sort.SortColumn).ToArray());
        Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(sort.SortDescending).ToArray());
    }

    [Fact]
    public void DistanceScaleGrowsLinearlyBetweenItsDistancesAndIsClampedOutside()
    {
        var scaler = new DistanceScaler { ScaleMinimum = 1f, ScaleMinimumDistance = 10f, ScaleMaximum = 3f, ScaleMaximumDistance = 20f };

        // A distance of 15 is halfway from 10 to 20, so it gives 1 + (3 - 1) x 0.5 = 2. Rounding
        // to four places absorbs float error.
        Assert.Equal(new[] { 1f, 1f, 2f, 3f, 3f }, new[] { 0f, 10f, 15f, 20f, 100f }.Select(d => (float)Math.Round(scaler.GetScale(d), 4)).ToArray());
    }

    private static T Part<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // With a null parent the object stays at the root, and passing false keeps its local
        // values.
        go.transform.SetParent(parent, false);
        go.AddComponent<RectTransform>();
        // The RectTransform is added first, so asking for a RectTransform returns that one instead
        // of adding a second.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
