// J91/J118/J120/J123/J131 (SettingsScreenTests): the tutorial videos, the graphics, controls and voice settings and
// the achievements screen, each entered through its state under the MenuHarness realm (the boot scene gives the menu
// scroll, the player, the camera rig and the systems). J115 (UiUtilityTests): the UI utilities those screens use.
// ScreenTests has the settings navigation (J116) and SettingsTests the saved graphics applied at boot (J118's
// GraphicsSettingsData.ApplySettings); these don't repeat them.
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
using UnityEngine.Video;
using Xunit;

public class SettingsScreenTests : IDisposable
{
    private readonly MenuHarness m_harness;

    public SettingsScreenTests()
    {
        Screen.SetResolution(1920, 1080, true); // the monitor's mode, as another test may have left it
        UnityEngine.XR.XRSettings.eyeTextureResolutionScale = 1f;
        m_harness = new MenuHarness();
        LocalizationManager.LoadTerms("English", new Dictionary<string, string>
        {
            { "TST_Intro", "Introduction" }, { "TST_War", "War" }, { "TST_Sub1", "Build towers" }, { "TST_Sub2", "Send units" },
        });
    }

    public void Dispose()
    {
        AchievementManager.Destroy(null);
        m_harness.Dispose();
    }

    // ---- J91: tutorial videos ----

    [Fact]
    public void TutorialIndexPlaysTheChosenClipWithItsLatestSubtitleAndBackReturnsToTheIndex()
    {
        var (index, tutorial) = TutorialStates();

        m_harness.Enter(index);
        var indexPage = (TutorialIndexController)MainUI.Instance.PaperScroll.PeekPage();
        indexPage.WarButton.onClick.Invoke();
        Engine.RunFrames(60); // 1.2 s into the clip
        var page = (TutorialController)MainUI.Instance.PaperScroll.PeekPage();
        var shown = new List<string> { page.Subtitles.text };
        Engine.RunFrames(50); // 2.2 s: after the "clear"
        shown.Add(page.Subtitles.text);
        Engine.RunFrames(50); // 3.2 s
        shown.Add(page.Subtitles.text);
        var playing = page.TutorialVideoPlayer.clip.name;
        var arrows = new[] { page.PreviousVideoButton.enabled, page.NextVideoButton.enabled };
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal("War", page.HeaderText.text);
        Assert.Equal("flat-war", playing);
        Assert.Equal(new[] { "Build towers", "", "Send units" }, shown);
        Assert.Equal(new[] { true, false }, arrows); // the last clip
        Assert.False(page.TutorialVideoPlayer.isPlaying);
        Assert.Same(index, m_harness.Realm.CurrentSubState);
        Assert.Same(indexPage, MainUI.Instance.PaperScroll.PeekPage());
    }

    [Fact]
    public void VrPlayersGetTheVrClipsAndBackOverTheFirstTimeUserPageLeavesOnlyTheBottomPage()
    {
        BootstrapMainUI.Instance.PlatformSettings.UseVRControllers = true;
        var (index, tutorial) = TutorialStates();
        var firstTimeUser = UnityEngine.Object.Instantiate(m_harness.Prefab<FirstTimeUserController>("FirstTimeUser"));
        MainUI.Instance.PaperScroll.PushPage(firstTimeUser);
        Engine.RunFrames(60);
        var bottom = MainUI.Instance.PaperScroll.GetStackAsArray().Last();

        m_harness.Enter(tutorial); // index 0, as the first-time user's Yes opens it
        var page = (TutorialController)MainUI.Instance.PaperScroll.PeekPage();
        var playing = page.TutorialVideoPlayer.clip.name;
        var arrows = new[] { page.PreviousVideoButton.enabled, page.NextVideoButton.enabled };
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal("vr-intro", playing);
        Assert.Equal(new[] { false, true }, arrows);
        Assert.Equal(new[] { bottom }, MainUI.Instance.PaperScroll.GetStackAsArray());
        Assert.Same(tutorial, m_harness.Realm.CurrentSubState); // no state change on this path
    }

    // ---- J118: graphics settings ----

    [Fact]
    public void AppliedGraphicsAskToBeKeptAndYesSavesThem()
    {
        var graphics = GraphicsState();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        var shownAtFirst = new[] { page.ResolutionText.text, page.AAText.text };
        page.AntiAliasingIncreaseButton.onClick.Invoke();
        page.ResolutionDecreaseButton.onClick.Invoke();
        page.ApplyButton.onClick.Invoke();
        var keep = MainUI.Instance.PaperScroll.PeekPage() as KeepChangesController;
        var applied = new object[] { Screen.width, QualitySettings.antiAliasing, keep.CountdownText.text };
        Engine.RunFrames(60);
        keep.YesButton.onClick.Invoke();
        Engine.RunFrames(60);

        Assert.Equal(new[] { "1920 x 1080", "MSAA 2x" }, shownAtFirst);
        Assert.Equal(new object[] { 1600, 4, "15" }, applied);
        Assert.Same(page, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Same(graphics, m_harness.Realm.CurrentSubState);
        string saved = File.ReadAllText("LocalSettings.json");
        Assert.Contains("\"resW\":1600", saved);
        Assert.Contains("\"aaAmount\":" + (int)GraphicsSettingsData.AAQuality.msaaX4, saved);
        Assert.Contains("\"IsDefault\":false", saved);
    }

    [Fact]
    public void TheKeepChangesCountdownRunningOutUndoesTheAppliedSettingsIncludingVrRenderScale()
    {
        BootstrapMainUI.Instance.isVRMode = true;
        var graphics = GraphicsState();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        for (int i = 0; i < 3; i++)
            page.RenderScaleIncreaseButton.onClick.Invoke();
        page.ShadowQualityDecreaseButton.onClick.Invoke();
        page.ApplyButton.onClick.Invoke();
        var applied = new[] { UnityEngine.XR.XRSettings.eyeTextureResolutionScale.ToString("0.00"), QualitySettings.shadowResolution.ToString() };
        Engine.RunFrames(800); // 16 s
        var textsAfter = new[] { page.RenderScaleText.text, page.ShadowQualityText.text };

        Assert.Equal(new[] { "1.30", "Medium" }, applied);
        Assert.Same(page, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Equal(1f, UnityEngine.XR.XRSettings.eyeTextureResolutionScale);
        Assert.Equal(ShadowResolution.High, QualitySettings.shadowResolution);
        Assert.Equal(new[] { "1.00", LocalizationManager.GetTranslation("MNU_High") }, textsAfter);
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
        var under = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(graphics);
        var page = (GraphicsSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        page.EnableWindowedButton.onClick.Invoke();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(60);
        var prompt = (ApplyChangesPromptController)MainUI.Instance.PaperScroll.PeekPage();
        prompt.NoButton.onClick.Invoke();
        Engine.RunFrames(120);
        var afterNo = new object[] { m_harness.Realm.CurrentSubState.name, MainUI.Instance.PaperScroll.PeekPage(), Screen.fullScreen };
        m_harness.Enter(graphics);
        page.EnableWindowedButton.onClick.Invoke();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(60);
        prompt.YesButton.onClick.Invoke();
        Engine.RunFrames(60);
        var keep = (KeepChangesController)MainUI.Instance.PaperScroll.PeekPage();
        keep.YesButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new object[] { "Settings", under, true }, afterNo);
        Assert.False(Screen.fullScreen);
        Assert.Equal("Settings", m_harness.Realm.CurrentSubState.name);
        Assert.Same(under, MainUI.Instance.PaperScroll.PeekPage());
        Assert.Contains("\"fullScrn\":false", File.ReadAllText("LocalSettings.json"));
    }

    // ---- J120: controls view ----

    [Fact]
    public void VrControlsShowTheOculusPictureAndTheSavedTogglesAndQuickSelectFlipsTheProfileSetting()
    {
        BootstrapMainUI.Instance.isVRMode = true;
        SetPlatform(ControllerSetup.ControllerPlatform.Oculus);
        var controls = PlayerProfile.CurrentPlayer.ControlsSettings;
        controls.m_stt = false;
        controls.m_qs = true;
        var state = ControlsState();

        m_harness.Enter(state);
        var page = (ViewControlsMenuController)MainUI.Instance.PaperScroll.PeekPage();
        var pictures = new[] { page.OculusTouch, page.Vive, page.PCMouseAndKeyboard, page.Gamepad }.Select(p => p.activeSelf).ToArray();
        var ticks = new[] { page.TooltipsTick.enabled, page.QuickSelectTick.enabled };
        page.QuickSelectButton.onClick.Invoke();
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { true, false, false, false }, pictures);
        Assert.Equal(new[] { false, true }, ticks);
        Assert.False(controls.m_qs);
        Assert.Equal("Settings", m_harness.Realm.CurrentSubState.name);
    }

    [Fact]
    public void NonVrControlsOpenTheKeyMappingPageAFreshOneEachTime()
    {
        SetPlatform(ControllerSetup.ControllerPlatform.NonVRMouseKeyboard);
        var state = ControlsState();
        var under = MainUI.Instance.PaperScroll.PeekPage();

        m_harness.Enter(state);
        var first = MainUI.Instance.PaperScroll.PeekPage() as KeyMappingScreenController;
        first.BackButton.onClick.Invoke();
        Engine.RunFrames(120);
        var afterBack = MainUI.Instance.PaperScroll.PeekPage();
        m_harness.Enter(state);
        var second = MainUI.Instance.PaperScroll.PeekPage() as KeyMappingScreenController;

        Assert.NotNull(first);
        Assert.Same(under, afterBack);
        Assert.False(first); // destroyed once popped
        Assert.NotNull(second);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ViewControlsMenuController>());
    }

    [Fact]
    public void SteamVrShowsTheVivePictureAndTheTooltipsToggleHidesTheControllerTooltips()
    {
        BootstrapMainUI.Instance.isVRMode = true;
        SetPlatform(ControllerSetup.ControllerPlatform.SteamVR);
        var rig = BootstrapMainUI.Instance.CameraRig;
        rig.TooltipHelperLeft = new GameObject("TooltipsLeft").AddComponent<ControllerTooltipsHelper>();
        rig.TooltipHelperRight = new GameObject("TooltipsRight").AddComponent<ControllerTooltipsHelper>();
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

    // ---- J123: voice settings ----

    [Fact]
    public void VoiceSettingsToggleMuteAndPushToTalkStepTheThresholdAndBackSavesThem()
    {
        var state = VoiceState();

        m_harness.Enter(state);
        var page = (VoiceSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        var opened = new[] { page.ThresholdUIRoot.activeSelf, page.MuteMeTick.enabled, page.PushToTalkTick.enabled };
        page.MuteMeButton.onClick.Invoke();
        page.PushToTalkButton.onClick.Invoke();
        page.IncreaseThreshold.onClick.Invoke();
        var raised = page.Threshold.fillAmount;
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { false, false, false }, opened);
        Assert.Equal(0.075f, raised, 4); // 0.01 + 0.02 of the 0-0.4 range
        Assert.Equal("Settings", m_harness.Realm.CurrentSubState.name);
        var saved = PlayerProfile.LoadFromFile(Path.Combine(m_harness.DataPath, "player.json")).VoiceSettingsData;
        Assert.Contains("\"m_muteSelf\":true", saved);
        Assert.Contains("\"m_useNonVRPushToTalk\":true", saved);
        Assert.Equal(0.03f, JsonUtility.FromJson<PUNVoiceSettingsData>(saved).m_threshold, 4);
    }

    [Fact]
    public void InVrPushToTalkIsHiddenAndTheThresholdStopsAtTheBottomOfItsRange()
    {
        BootstrapMainUI.Instance.isVRMode = true;
        var state = VoiceState();

        m_harness.Enter(state);
        var page = (VoiceSettingsController)MainUI.Instance.PaperScroll.PeekPage();
        page.PushToTalkButton.onClick.Invoke();
        page.DecreaseThreshold.onClick.Invoke();
        page.DecreaseThreshold.onClick.Invoke();

        Assert.False(page.PushToTalkGO.activeSelf);
        Assert.False(PlayerProfile.CurrentPlayer.VoiceSettings.m_useNonVRPushToTalk);
        Assert.Equal(0f, page.Threshold.fillAmount);
        Assert.Equal(0f, PlayerProfile.CurrentPlayer.VoiceSettings.m_threshold);
    }

    // ---- J131: achievements screen ----

    [Fact]
    public void AchievementsArePagedByCategoryWithProgressAndTheHighlightForTheAchievedOnes()
    {
        // Supported in a mixed order: they are shown by category, in their order within it.
        Store(
            new AchievementPresentationData(EAchievementId.MinionOfTheRestless, "", "", 1, 5, false),
            new AchievementPresentationData(EAchievementId.SoldierOfTheKingdom, "", "", 3, 10, false),
            new AchievementPresentationData(EAchievementId.CommanderOfTheKingdom, "", "", 0, 0, true));
        var icon = new AchievementIcons.AchievementIconPair { NormalIcon = NewSprite(), HighlightIcon = NewSprite() };
        var state = m_harness.MenuState<AchievementsState>("AchievementsState");
        state.ControllerPrefab = AchievementsPrefab();
        state.ControllerPrefab.AchievementIcons.AchievementIcon[EAchievementId.SoldierOfTheKingdom] = icon;
        state.ControllerPrefab.AchievementIcons.AchievementIcon[EAchievementId.CommanderOfTheKingdom] = icon;
        state.ReturnState = m_harness.MenuState<GameState>("Menu");

        m_harness.Enter(state);
        var page = (AchievementController)MainUI.Instance.PaperScroll.PeekPage();
        var human = Rows(page);
        var icons = Rows(page, r => (r.AchievementIcon.sprite == icon.NormalIcon) + "/" + r.AchievementIconHighlight.gameObject.activeSelf
            + "/" + (r.AchievementIconHighlight.sprite == icon.HighlightIcon));
        var arrows = new[] { page.PreviousCategory.interactable, page.NextCategory.interactable };
        page.NextCategory.onClick.Invoke();
        var undead = Rows(page);
        var category = page.CategoryText.GetComponent<LocalizationParamsManager>().GetParameterValue("0");
        page.BackButton.onClick.Invoke();
        Engine.RunFrames(120);

        Assert.Equal(new[] { "ACH_Name_1 3/10", "ACH_Name_3 1/1" }, human);
        Assert.Equal(new[] { "True/False/False", "True/True/True" }, icons);
        Assert.Equal(new[] { false, true }, arrows);
        Assert.Equal(new[] { "ACH_Name_4 1/5" }, undead);
        Assert.Equal("2", category);
        Assert.True(page.PreviousCategory.interactable);
        Assert.Equal("Menu", m_harness.Realm.CurrentSubState.name);
    }

    // ---- helpers ----

    private (TutorialIndexState, TutorialState) TutorialStates()
    {
        var set = ScriptableObject.CreateInstance<TutorialVideoSet>();
        set.TutorialClips = new List<TutorialClip> { Clip("flat-intro", "TST_Intro"), Clip("flat-prepare", "TST_Intro"), Clip("flat-war", "TST_War") };
        set.VRTutorialClips = new List<TutorialClip> { Clip("vr-intro", "TST_Intro"), Clip("vr-war", "TST_War") };
        set.TutorialClips[2].SubtitleTimes = new List<TutorialTimeEntry>
        {
            new TutorialTimeEntry { Time = 3f, Subtitle = "TST_Sub2" },
            new TutorialTimeEntry { Time = 0.5f, Subtitle = "TST_Sub1" },
            new TutorialTimeEntry { Time = 2f, Subtitle = "Clear" },
        };
        var player = m_harness.Prefab<TutorialController>("TutorialPage");
        player.VideoSet = set;
        player.VideoImage = MenuHarness.UiPart<RawImage>(player, "VideoImage");
        player.TutorialVideoPlayer = player.gameObject.AddComponent<VideoPlayer>();
        var index = m_harness.MenuState<TutorialIndexState>("TutorialIndexState");
        var tutorial = m_harness.MenuState<TutorialState>("TutorialState");
        index.ControllerPrefab = m_harness.Prefab<TutorialIndexController>("TutorialIndexPage");
        index.TutorialState = tutorial;
        index.ReturnState = m_harness.MenuState<GameState>("Menu");
        tutorial.ControllerPrefab = player;
        tutorial.ReturnState = index;
        return (index, tutorial);
    }

    private static TutorialClip Clip(string name, string title)
    {
        return new TutorialClip { Clip = new VideoClip(name, 60.0, 1024, 576), TitleLocTerm = title, SubtitleTimes = new List<TutorialTimeEntry>() };
    }

    private InRealmGraphicsState GraphicsState()
    {
        var state = m_harness.MenuState<InRealmGraphicsState>("InRealmGraphicsState");
        state.GraphicsControllerPrefab = m_harness.Prefab<GraphicsSettingsController>("GraphicsPage");
        state.GraphicsControllerVRPrefab = state.GraphicsControllerPrefab;
        state.ApplyChangesPrefab = m_harness.Prefab<ApplyChangesPromptController>("ApplyChangesPrompt");
        state.KeepChangesPrefab = m_harness.Prefab<KeepChangesController>("KeepChanges");
        state.Presets = ScriptableObject.CreateInstance<ShadowPresets>();
        state.ReturnState = m_harness.MenuState<GameState>("Settings");
        File.Delete("LocalSettings.json");
        return state;
    }

    private InRealmControlsState ControlsState()
    {
        var state = m_harness.MenuState<InRealmControlsState>("InRealmControlsState");
        var view = m_harness.Prefab<ViewControlsMenuController>("ControlsPage");
        view.OculusTouch = MenuHarness.UiPart<RectTransform>(view, "OculusTouch").gameObject;
        view.Vive = MenuHarness.UiPart<RectTransform>(view, "Vive").gameObject;
        view.PCMouseAndKeyboard = MenuHarness.UiPart<RectTransform>(view, "PCMouseAndKeyboard").gameObject;
        view.Gamepad = MenuHarness.UiPart<RectTransform>(view, "Gamepad").gameObject;
        state.ControllerPrefab = view;
        state.KeyMappingControllerPrefab = m_harness.KeyMappingScreenPrefab();
        state.ReturnState = m_harness.MenuState<GameState>("Settings");
        return state;
    }

    // The platform the camera rig's controller setup reports (set per rig in the game's scenes).
    private static void SetPlatform(ControllerSetup.ControllerPlatform platform)
    {
        UnityEngine.Object.FindObjectOfType<ControllerSetup>().controllerPlatform = platform;
    }

    private VoiceSettingsState VoiceState()
    {
        var state = m_harness.MenuState<VoiceSettingsState>("VoiceSettingsState");
        var page = m_harness.Prefab<VoiceSettingsController>("VoicePage");
        page.PushToTalkGO = page.PushToTalkButton.gameObject;
        page.ThresholdUIRoot = page.Threshold.gameObject;
        state.VoiceControllerPrefab = page;
        state.ReturnState = m_harness.MenuState<GameState>("Settings");
        return state;
    }

    private AchievementController AchievementsPrefab()
    {
        var row = m_harness.Prefab<AchievementInfoController>("AchievementRow");
        row.gameObject.AddComponent<RectTransform>();
        row.gameObject.SetActive(false); // rows are shown as a category needs them
        var page = m_harness.Prefab<AchievementController>("AchievementsPage");
        page.InfoPrefab = row.gameObject;
        page.ItemsPerPage = 4;
        page.AchievementIcons = ScriptableObject.CreateInstance<AchievementIcons>();
        page.AchievementIcons.AchievementIcon = new Dictionary<EAchievementId, AchievementIcons.AchievementIconPair>();
        return page;
    }

    // The platform's stat store (Steam's, where there is one): ready at once, with these achievements.
    private static Sprite NewSprite()
    {
        return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }

    private static void Store(params AchievementPresentationData[] achievements)
    {
        AchievementManager.Destroy(null);
        var store = new PlatformStore(achievements);
        AchievementManager.Create(store, store);
    }

    private static string[] Rows(AchievementController page)
    {
        return Rows(page, r => r.AchievementTitle.GetComponent<Localize>().Term + " " + r.Progress.text);
    }

    private static string[] Rows(AchievementController page, Func<AchievementInfoController, string> shown)
    {
        return page.ContentContainer.GetComponentsInChildren<AchievementInfoController>().Select(shown).ToArray();
    }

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
        public AchievementPresentationData GetPresentationData(EAchievementId id) { return m_achievements.First(a => a.AchievementId == id); }
        public bool HasBeenAchieved(EAchievementId id) { return GetPresentationData(id).IsAchieved; }
        public void SetStat(EStatId statId, int value) { }
        public void IncrementCounter(EStatId statId, int increment) { }
        public void SetIfIncrement(EStatId statId, int value) { }
        public bool ResetStatsAndAchievements() { return false; }
        public void SuggestWriteOut() { }
    }
}

// J115: the UI utilities, on bare objects (no scene needed).
public class UiUtilityTests
{
    public UiUtilityTests()
    {
        Engine.Reset();
        LocalizationManager.LoadTerms("English", new Dictionary<string, string> { { "TST_Locked", "Unlocks at level {[LEVEL]}" } });
    }

    [Fact]
    public void LockingAButtonDimsItAndPutsTheLocalizedOverlayOnItsImageAndEnablingRestoresIt()
    {
        var button = Part<Button>(null, "Button");
        button.targetGraphic = Part<Image>(button.transform, "Image");
        var label = Part<TextMeshProUGUI>(button.transform, "Label");
        var overlay = Part<RectTransform>(null, "LockOverlay").gameObject;
        Part<TextMeshProUGUI>(overlay.transform, "LockText");
        overlay.SetActive(false);

        var locked = button.LockButton(overlay, "TST_Locked", "LEVEL", 5);
        var alphas = new Graphic[] { button.targetGraphic, label }.Select(g => g.color.a).ToArray();
        bool lockedInteractable = button.interactable;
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
        holder.SetActive(false);
        var incrementer = Part<ScrollbarIncrementer>(holder.transform, "Scroll");
        incrementer.Scrollbar = Part<Scrollbar>(incrementer.transform, "Bar");
        incrementer.ScrollRect = Part<ScrollRect>(incrementer.transform, "Rect");
        incrementer.ScrollRect.content = Part<RectTransform>(incrementer.ScrollRect.transform, "Content");
        incrementer.ScrollRect.content.sizeDelta = new Vector2(0f, 500f);
        incrementer.IncrementButton = Part<Button>(incrementer.transform, "Up");
        incrementer.DecrementButton = Part<Button>(incrementer.transform, "Down");
        incrementer.StepHeight = 0.6f;
        holder.SetActive(true);

        var atBottom = new[] { incrementer.IncrementButton.interactable, incrementer.DecrementButton.interactable };
        incrementer.Increment();
        Engine.RunFrames(30);
        float afterOneStep = incrementer.Scrollbar.value;
        incrementer.Increment();
        Engine.RunFrames(30);
        float afterTwoSteps = incrementer.Scrollbar.value; // clamped at the top
        var atTop = new[] { incrementer.IncrementButton.interactable, incrementer.DecrementButton.interactable };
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
        Engine.RunFrames(10);

        Assert.False(closedEarly);
        Assert.True(timed.ShouldClose());
        Assert.False(untimed.ShouldClose());
    }

    [Fact]
    public void TheLastFlippedColumnSortsFirstAndFlippingTwiceSortsAscendingAgain()
    {
        var sort = new ColumnSortHelper(3);

        bool firstFlip = sort.FlipSort(0);
        sort.FlipSort(2);
        bool secondFlip = sort.FlipSort(0);

        Assert.True(firstFlip);
        Assert.False(secondFlip);
        Assert.Equal(new[] { 1, 2, 0 }, Enumerable.Range(0, sort.NumColumn).Select(sort.SortColumn).ToArray());
        Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(sort.SortDescending).ToArray());
    }

    [Fact]
    public void DistanceScaleGrowsLinearlyBetweenItsDistancesAndIsClampedOutside()
    {
        var scaler = new DistanceScaler { ScaleMinimum = 1f, ScaleMinimumDistance = 10f, ScaleMaximum = 3f, ScaleMaximumDistance = 20f };

        Assert.Equal(new[] { 1f, 1f, 2f, 3f, 3f }, new[] { 0f, 10f, 15f, 20f, 100f }.Select(d => (float)Math.Round(scaler.GetScale(d), 4)).ToArray());
    }

    private static T Part<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<RectTransform>();
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
