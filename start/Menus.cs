// The start's scenes: the realm's menu states and pages (Codex, Achievements, Settings, Announcements, Tutorials, the mask shop), as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using System.Collections.Generic;
using System.Linq;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.gameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public static partial class Menus
{
    // What tests and the other areas reach: the realm's menu states and the mask shop.
    public static CodexState Codex { get; private set; }
    public static AchievementsState Achievements { get; private set; }
    public static AnnouncementsState Announcements { get; private set; }
    public static InRealmSettingsState Settings { get; private set; }
    public static InRealmControlsState Controls { get; private set; }
    public static InRealmGraphicsState Graphics { get; private set; }
    public static AudioSettingsState Audio { get; private set; }
    public static InRealmComfortSettingsState Comfort { get; private set; }
    public static LanguageSettingsState Language { get; private set; }
    public static VoiceSettingsState Voice { get; private set; }
    public static TutorialIndexState TutorialIndex { get; private set; }
    public static TutorialState Tutorial { get; private set; }
    public static MaskSelecta MaskShop { get; private set; }

    /// <summary>
    /// Wires the realm's menu graph in a fixed order. Every state is added under the realm first,
    /// then given its controller prefabs and a ReturnState, so Back walks up one level: Voice goes
    /// to Audio; Audio, Graphics, Controls, Comfort and Language go to Settings; Settings, Codex
    /// and Achievements go to the main menu. Transform.Find returns null for a missing child, so
    /// ControllerManager under Systems and SplashScreenState under Root must already exist.
    /// </summary>
    public static void Build()
    {
        var realm = Scene.Realm.transform;
        var mainMenu = Scene.MainMenu;
        var controllers = Scene.Controllers;

        // The states are created before any wiring so that the cross-links below point at
        // instances that already exist. Examples are Settings.ControlsState,
        // Audio.VoiceSettingsState and TutorialIndex.TutorialState.
        Codex = Scene.Add<CodexState>("CodexState", realm);
        Achievements = Scene.Add<AchievementsState>("AchievementsState", realm);
        Settings = Scene.Add<InRealmSettingsState>("InRealmSettingsState", realm);
        Controls = Scene.Add<InRealmControlsState>("InRealmControlsState", realm);
        Graphics = Scene.Add<InRealmGraphicsState>("InRealmGraphicsState", realm);
        Audio = Scene.Add<AudioSettingsState>("AudioSettingsState", realm);
        Comfort = Scene.Add<InRealmComfortSettingsState>("InRealmComfortSettingsState", realm);
        Language = Scene.Add<LanguageSettingsState>("LanguageSettingsState", realm);
        Voice = Scene.Add<VoiceSettingsState>("VoiceSettingsState", realm);
        TutorialIndex = Scene.Add<TutorialIndexState>("TutorialIndexState", realm);
        Tutorial = Scene.Add<TutorialState>("TutorialState", realm);
        // Announcements is not added here. It is taken from the main menu, and the cast throws
        // InvalidCastException if the main menu holds some other state type.
        Announcements = (AnnouncementsState)mainMenu.AnnouncementsState;
        // The main menu receives the same instances that the static properties hold, so tests and
        // the main menu act on one object per state.
        mainMenu.CodexState = Codex;
        mainMenu.AchievementsState = Achievements;
        mainMenu.SettingsState = Settings;
        // The first-time user's Yes shows the tutorials; their index returns to the prompt.
        Scene.FirstTimeUser.YesState = TutorialIndex;

        // Chained assignments give the state's field and the shared controllers registry the same
        // prefab object, so changing one changes what both see.
        Codex.MainPageData = CodexMainPage();
        Codex.NavControllerPrefab = controllers.CodexNavController = CodexNavPage();
        Codex.UnitStatsControllerPrefab = controllers.UnitStatController = CodexStatPage("CodexUnitStats");
        Codex.SpellTowerStatsControllerPrefab = controllers.SpellTowerStatController = CodexStatPage("CodexSpellTowerStats");
        // The info page uses Pages.Prefab directly rather than Page, so no Title term is set on it
        // here.
        Codex.InfoPagePrefab = controllers.CodexInfoPageController = Pages.Prefab<CodexInfoPageController>("CodexInfo", Scene.Prefabs);
        Codex.ReturnState = mainMenu;
        Codex.TutorialState = TutorialIndex;
        // The controller manager gets the very MainPageData object the codex holds, not a second
        // copy.
        Scene.Systems.transform.Find("ControllerManager").GetComponent<ControllerManager>().MainCodexPage = Codex.MainPageData;

        Achievements.ControllerPrefab = AchievementsPage();
        Achievements.ReturnState = mainMenu;
        Announcements.ControllerPrefab = Page<AnnouncementsController>("Announcements", "MNU_Announcements");

        // The non-VR and VR fields share one prefab. The arena needs a separately built prefab
        // because the realm's copy has its codex button destroyed.
        Settings.NonVrControllerPrefab = controllers.SettingsNavigationControllerRealm = SettingsNavigation("SettingsNavigation", false);
        Settings.VrControllerPrefab = Settings.NonVrControllerPrefab;
        controllers.SettingsNavigationControllerArena = SettingsNavigation("SettingsNavigationArena", true);
        Settings.ControlsState = Controls;
        Settings.GraphicsState = Graphics;
        Settings.AudioState = Audio;
        Settings.LanguageState = Language;
        Settings.ComfortSettingsState = Comfort;
        Settings.ReturnState = mainMenu;
        // The key mapping screen must be built here, before controllers.ViewControlsMenu copies
        // this field a few lines below. Otherwise the copy would read null.
        Controls.KeyMappingControllerPrefab = KeyMappingScreen();
        Controls.ControllerPrefab = ViewControlsPage();
        Controls.ReturnState = Settings;
        // The desktop's pause menu shows the key mapping screen as its controls page.
        controllers.ViewControlsMenu = Controls.KeyMappingControllerPrefab;
        Graphics.GraphicsControllerPrefab = Page<GraphicsSettingsController>("GraphicsSettings", "MNU_Graphics");
        Graphics.GraphicsControllerVRPrefab = Graphics.GraphicsControllerPrefab;
        Graphics.ApplyChangesPrefab = Page<ApplyChangesPromptController>("ApplyChangesPrompt", "MNU_ApplyChanges");
        Graphics.KeepChangesPrefab = Page<KeepChangesController>("KeepChanges", "MNU_KeepChanges");
        // The shadow presets come from the SplashScreenState component under the scene root, so
        // that component's data must be set before Build runs.
        Graphics.Presets = Scene.Root.transform.Find("SplashScreenState").GetComponent<SplashScreenState>().ShadowPresetsData;
        Graphics.ReturnState = Settings;
        Audio.AudioControllerPrefab = controllers.AudioSettingsController = Page<AudioSettingsController>("AudioSettings", "MNU_Audio");
        Audio.VoiceSettingsState = Voice;
        Audio.ReturnState = Settings;
        Voice.VoiceControllerPrefab = controllers.VoiceSettingsController = VoicePage();
        Voice.ReturnState = Audio;
        Comfort.ComfortSettingsRealmNonVR = controllers.ComfortSettingsController = ComfortPage();
        Comfort.ReturnState = Settings;
        Language.LanguageControllerPrefab = controllers.LanguageSettingsController = LanguagePage();
        Language.ReturnState = Settings;

        // The tutorial index is built without Page, so its localized header goes through its own
        // HeaderText field instead of a Title part.
        TutorialIndex.ControllerPrefab = Pages.Prefab<TutorialIndexController>("TutorialIndex", Scene.Prefabs);
        TutorialIndex.ControllerPrefab.HeaderText.SetLocTerm("MNU_Tutorials");
        TutorialIndex.TutorialState = Tutorial;
        TutorialIndex.ReturnState = Scene.FirstTimeUser;
        Tutorial.ControllerPrefab = TutorialPage();
        Tutorial.ReturnState = TutorialIndex;

        // The shop is built last, after every menu state. WatchFrames then runs once for each call
        // to Build.
        MaskShop = MaskShopStand();
        WatchFrames();
    }

    // A page prefab with its title label, localized as the page's own texts are.
    static T Page<T>(string name, string titleTerm) where T : Component
    {
        // Pages.Prefab makes the prefab under Scene.Prefabs. The TextMeshProUGUI part named Title
        // then receives the term, so every page built through this helper follows the same Title
        // convention.
        var page = Pages.Prefab<T>(name, Scene.Prefabs);
        Pages.UiPart<TextMeshProUGUI>(page, "Title").SetLocTerm(titleTerm);
        return page;
    }

    // The settings page: in the realm without the codex button, in the arena's pause menu with it.
    static SettingsNavigationController SettingsNavigation(string name, bool withCodex)
    {
        var page = Page<SettingsNavigationController>(name, "MNU_Settings");
        if (!withCodex)
        {
            // DestroyImmediate removes the button at once, while the prefab is still being
            // assembled. Nulling the field then leaves the controller without a reference to the
            // destroyed object.
            Object.DestroyImmediate(page.CodexButton.gameObject);
            page.CodexButton = null;
        }
        return page;
    }

    // The key mapping page: its list, and the list's row with its warning mark.
    static KeyMappingScreenController KeyMappingScreen()
    {
        // The nesting runs inside out. The row becomes the list's prefab and the list becomes the
        // screen's prefab, each passed by GameObject rather than by component.
        var row = Pages.Prefab<KeyMappingInfoController>("KeyMappingRow", Scene.Prefabs);
        // Adding a RectTransform replaces the row's plain Transform, which lets the row lay out
        // inside a UI list.
        row.gameObject.AddComponent<RectTransform>();
        row.Exclamation = Scene.NewObject("Exclamation", row.transform);
        var list = Pages.Prefab<KeyMappingListController>("KeyMappingList", Scene.Prefabs);
        list.keymappingInfoPrefab = row.gameObject;
        var screen = Page<KeyMappingScreenController>("KeyMappingScreen", "MNU_Controls");
        screen.KeyMappingListControllerPrefab = list.gameObject;
        // The screen gets its own Exclamation object, separate from the one each row carries.
        screen.Exclamation = Scene.NewObject("Exclamation", screen.transform);
        return screen;
    }

    // The VR controls page: a picture of each platform's controllers and the tooltip and quick-select toggles.
    static ViewControlsMenuController ViewControlsPage()
    {
        var page = Page<ViewControlsMenuController>("ViewControls", "MNU_Controls");
        // Each platform's picture is an empty object under the page, one per field.
        page.OculusTouch = Scene.NewObject("OculusTouch", page.transform);
        page.Vive = Scene.NewObject("Vive", page.transform);
        page.PCMouseAndKeyboard = Scene.NewObject("PCMouseAndKeyboard", page.transform);
        page.Gamepad = Scene.NewObject("Gamepad", page.transform);
        return page;
    }

    static VoiceSettingsController VoicePage()
    {
        var page = Page<VoiceSettingsController>("VoiceSettings", "MNU_Voice");
        // These GameObject fields are derived from components the page already holds.
        // PushToTalkButton and Threshold must therefore be set by the time Page returns.
        page.PushToTalkGO = page.PushToTalkButton.gameObject;
        page.ThresholdUIRoot = page.Threshold.gameObject;
        return page;
    }

    // The comfort page: a highlight image for each choice of each option.
    static ComfortSettingsController ComfortPage()
    {
        var page = Page<ComfortSettingsController>("ComfortSettings", "MNU_Comfort");
        // Each count is the number of choices for that option. Images expects parts named with an
        // index suffix, such as Orbit0 to Orbit3 and ControlMethod0 to ControlMethod2.
        page.OrbitImages = Images(page, "Orbit", 4);
        page.ControlMethodImages = Images(page, "ControlMethod", 3);
        page.VignetteImages = Images(page, "Vignette", 2);
        page.WristWidgetImages = Images(page, "WristWidget", 2);
        page.ForwardDirImages = Images(page, "ForwardDir", 4);
        // I2's LocalizationParamsManager on the metres text lets that text's localized string be
        // filled with parameters.
        page.ParamManager = page.MetresText.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
        page.SavedTextFadeTime = 1f;
        return page;
    }

    /// <summary>
    /// Example: Images(page, "Vignette", 2) returns the Image parts Vignette0 and Vignette1 in
    /// index order. A count of 0 gives an empty list.
    /// </summary>
    static List<Image> Images(Component page, string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => Pages.UiPart<Image>(page, name + i)).ToList();
    }

    // The language page: a button for each language of the game's terms (I2Languages.csv), named after it.
    static LanguageSettingsController LanguagePage()
    {
        var page = Page<LanguageSettingsController>("LanguageSettings", "MNU_Languages");
        // Button order follows the array, so index 0 is English and index 1 is French. Each
        // button's part name is the language's name.
        page.LanguageButtons = new[] { "English", "French" }.Select(language => Pages.UiPart<Button>(page, language)).ToArray();
        // Adding an Image and making it the target graphic gives each button a graphic for its
        // transitions to tint.
        foreach (var button in page.LanguageButtons)
            button.targetGraphic = button.gameObject.AddComponent<Image>();
        return page;
    }

    // The achievements page: a row for each achievement of the largest category, shown as a category needs them.
    static AchievementController AchievementsPage()
    {
        var row = Pages.Prefab<AchievementInfoController>("AchievementRow", Scene.Prefabs);
        // The row template becomes a RectTransform and is deactivated, so the template itself
        // never shows and only copies made from it are visible.
        row.gameObject.AddComponent<RectTransform>();
        row.gameObject.SetActive(false);
        var page = Page<AchievementController>("Achievements", "MNU_Achievements");
        page.InfoPrefab = row.gameObject;
        page.ItemsPerPage = 14;
        // The icon set is created in memory with an empty dictionary, so a lookup by any
        // achievement id finds no entry.
        page.AchievementIcons = ScriptableObject.CreateInstance<AchievementIcons>();
        page.AchievementIcons.AchievementIcon = new Dictionary<RALRENOR.Achievement.EAchievementId, AchievementIcons.AchievementIconPair>();
        return page;
    }

    // The tutorial player: the video player (no output) and the clips with their subtitles.
    static TutorialController TutorialPage()
    {
        var page = Pages.Prefab<TutorialController>("Tutorial", Scene.Prefabs);
        page.VideoImage = Pages.UiPart<RawImage>(page, "VideoImage");
        // The VideoPlayer is added to the page's own GameObject, next to the controller.
        page.TutorialVideoPlayer = page.gameObject.AddComponent<VideoPlayer>();
        page.VideoSet = ScriptableObject.CreateInstance<TutorialVideoSet>();
        // Both lists come from the same four names in the same order. For example, the second flat
        // clip is flat-PrepareForWar and the second VR clip is vr-PrepareForWar.
        page.VideoSet.TutorialClips = TutorialClips("flat-");
        page.VideoSet.VRTutorialClips = TutorialClips("vr-");
        return page;
    }

    // The four tutorials in the index's order, each a 30 s clip with two subtitles and a clear.
    static readonly string[] s_tutorials = { "Introduction", "PrepareForWar", "War", "Spectating" };

    /// <summary>
    /// Each entry gets a clip named prefix plus name, with length 30 and size 1024 by 576, and the
    /// title term MNU_Tutorial_&lt;name&gt;. Its subtitles are TUT_&lt;name&gt;_1 at 0.5,
    /// TUT_&lt;name&gt;_2 at 6 and Clear at 12; for War that gives TUT_War_1 and TUT_War_2.
    /// </summary>
    static List<TutorialClip> TutorialClips(string prefix)
    {
        return s_tutorials.Select(name => new TutorialClip
        {
            Clip = new VideoClip(prefix + name, 30.0, 1024, 576),
            TitleLocTerm = "MNU_Tutorial_" + name,
            SubtitleTimes = new List<TutorialTimeEntry>
            {
                new TutorialTimeEntry { Time = 0.5f, Subtitle = "TUT_" + name + "_1" },
                new TutorialTimeEntry { Time = 6f, Subtitle = "TUT_" + name + "_2" },
                new TutorialTimeEntry { Time = 12f, Subtitle = "Clear" },
            },
        }).ToList();
    }

    // The realm's mask shop, in the realm scene: the stand of masks that the overlook faces (the Tab key's point of
    // interest, tagged MaskSelecta), a locator for each mask of a page on the shop's pointer layer, the tabs, the
    // paging, and the panels shown while a mask is taken out.
    static MaskSelecta MaskShopStand()
    {
        // Overlook must exist under Realm3D. The tag goes on the overlook itself, not on the shop.
        var overlook = Scene.Realm3D.transform.Find("Overlook");
        overlook.gameObject.tag = "MaskSelecta";
        var shop = Scene.Add<MaskSelecta>("MaskShop", Scene.Realm3D.transform);
        // The shop sits 4 units along the overlook's forward axis and copies its rotation. For
        // example, an overlook at the origin facing +Z puts the shop at (0, 0, 4), facing the same
        // way.
        shop.transform.position = overlook.position + overlook.forward * 4f;
        shop.transform.rotation = overlook.rotation;
        // The shop reads the local player prefab's mask list, so it shows the same masks that list
        // holds.
        shop.MaskData = Scene.LocalPlayerPrefab.MaskList;
        shop.PageLayout = Scene.Add<MaskPageLayout>("PageLayout", shop.transform);
        // Three locators, Mask0 to Mask2, are made under the page layout. FrameEnded later lists
        // these same locators.
        shop.PageLayout.LocatorList = Enumerable.Range(0, 3).Select(i => MaskLocator(shop.PageLayout.transform, i)).ToList();
        // HighlightedItem is parented to the shop rather than the layout, and sits 2 units ahead
        // on the shop's local Z.
        shop.PageLayout.HighlightedItem = Scene.NewObject("HighlightedItem", shop.transform).transform;
        shop.PageLayout.HighlightedItem.localPosition = new Vector3(0f, 0f, 2f);
        // The tab name and term differ only for competitions. The tab object is CompetitionsTab,
        // while the term is Competition, which gives MNU_Competition_Description.
        shop.YourItemsTab = TabButton(shop, "YourItemsTab", "YourItems");
        shop.UnlockablesTab = TabButton(shop, "UnlockablesTab", "Unlockables");
        shop.CompetitionsTab = TabButton(shop, "CompetitionsTab", "Competition");
        // Each isolation panel is an empty object. Its text and buttons are looked up by name
        // under the panel's transform, not under the shop.
        shop.YourItemsIsolationPanel = Scene.NewObject("YourItemsIsolationPanel", shop.transform);
        shop.YourItemsIsolationText = Pages.UiPart<TextMeshProUGUI>(shop.YourItemsIsolationPanel.transform, "YourItemsIsolationText");
        shop.YourItemsIsolationSelect = Pages.UiPart<Button>(shop.YourItemsIsolationPanel.transform, "YourItemsIsolationSelect");
        shop.YourItemsIsolationCancel = Pages.UiPart<Button>(shop.YourItemsIsolationPanel.transform, "YourItemsIsolationCancel");
        shop.UnlockablesIsolationPanel = Scene.NewObject("UnlockablesIsolationPanel", shop.transform);
        shop.UnlockablesIsolationText = Pages.UiPart<TextMeshProUGUI>(shop.UnlockablesIsolationPanel.transform, "UnlockablesIsolationText");
        shop.UnlockablesIsolationCancel = Pages.UiPart<Button>(shop.UnlockablesIsolationPanel.transform, "UnlockablesIsolationCancel");
        shop.CompetitionIsolationPanel = Scene.NewObject("CompetitionIsolationPanel", shop.transform);
        shop.CompetitionIsolationText = Pages.UiPart<TextMeshProUGUI>(shop.CompetitionIsolationPanel.transform, "CompetitionIsolationText");
        shop.CompetitionIsolationCancel = Pages.UiPart<Button>(shop.CompetitionIsolationPanel.transform, "CompetitionIsolationCancel");
        // The no-unlockables panel gets no text field, unlike the no-competitions panel below it,
        // so FrameEnded reports it only by whether it is active.
        shop.NoUnlockablesRemainingPanel = Scene.NewObject("NoUnlockablesRemainingPanel", shop.transform);
        shop.NoCompetitionsRunningPanel = Scene.NewObject("NoCompetitionsRunningPanel", shop.transform);
        shop.NoCompetitionsRunningText = Pages.UiPart<TextMeshProUGUI>(shop.NoCompetitionsRunningPanel.transform, "NoCompetitionsRunningText");
        // FillUiFields runs after every explicit assignment above.
        Pages.FillUiFields(shop);
        return shop;
    }

    // A mask's place on the stand: the first in the middle of the view, the others to its sides.
    static BoSelecta MaskLocator(Transform layout, int index)
    {
        var locator = Scene.Add<BoSelecta>("Mask" + index, layout);
        // Index 0 sits at x 0, index 1 at x 1.5, and any other index at x -1.5. With three
        // locators that gives the centre, the positive side and the negative side of the layout.
        locator.transform.localPosition = new Vector3(index == 0 ? 0f : index == 1 ? 1.5f : -1.5f, 0f, 0f);
        locator.gameObject.layer = 9;
        // The BoxCollider and Animator are added with their defaults, so the Animator starts with
        // no controller assigned.
        locator.gameObject.AddComponent<BoxCollider>();
        locator.gameObject.AddComponent<Animator>();
        locator.ItemVisualsRoot = Scene.NewObject("ItemVisualsRoot", locator.transform);
        locator.UnlockableUIRoot = Scene.NewObject("UnlockableUIRoot", locator.transform);
        locator.PurchasableUIRoot = Scene.NewObject("PurchasableUIRoot", locator.transform);
        locator.PrizeUIRoot = Scene.NewObject("PrizeUIRoot", locator.transform);
        locator.HighlightUIRoot = Scene.NewObject("HighlightUIRoot", locator.transform);
        // LockIcon hangs under UnlockableUIRoot, so deactivating that root hides the icon as well.
        locator.LockIcon = Scene.NewObject("LockIcon", locator.UnlockableUIRoot.transform);
        Pages.FillUiFields(locator);
        return locator;
    }

    // A tab and the page title and description that it shows.
    static StoreTabButton TabButton(MaskSelecta shop, string name, string term)
    {
        // The Image and Button are added to the tab's own object. The shop test clicks a tab
        // through this Button's onClick.
        var tab = Pages.UiPart<StoreTabButton>(shop.transform, name);
        tab.gameObject.AddComponent<Image>();
        tab.gameObject.AddComponent<Button>();
        tab.Highlight = Scene.NewObject("Highlight", tab.transform);
        // TitleText keeps the bare term, while DescriptionText derives from it; the term
        // Unlockables gives MNU_Unlockables_Description.
        tab.TitleText = term;
        tab.DescriptionText = "MNU_" + term + "_Description";
        return tab;
    }

    // What the start logs after each frame, as the game logs little in its menus: the state, and in the realm the page
    // on top of the menu scroll with its texts and what the pages change, each when it changes.
    static readonly Dictionary<string, string> s_shown = new Dictionary<string, string>();
    /// <summary>
    /// These are child names PageShown checks directly under a page, in this order, for active
    /// texts.
    /// </summary>
    static readonly string[] s_pageTexts = { "Title", "TitleText", "HeaderText", "CategoryText", "AnnouncementBody", "CountdownText" };
    /// <summary>
    /// This flag keeps FrameEnded subscribed only once, however many times Build runs.
    /// </summary>
    static bool s_watchingFrames;

    static void WatchFrames()
    {
        // Clearing makes every label new again, so after a rebuild each value is logged afresh. It
        // also drops the file timestamps, so the first frame after a clear only records them.
        s_shown.Clear();
        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
    }

    static void FrameEnded()
    {
        // Nothing is logged until both the scene root and a current player exist.
        var profile = PlayerProfile.CurrentPlayer;
        if (Scene.Root == null || profile == null)
            return;
        // The state path is the only value tracked outside the realm.
        Show("State", Program.StatePath(Scene.Root));
        // This early return also skips the save checks at the end, so saves are noticed only while
        // the realm is active.
        if (!Scene.Realm.gameObject.activeInHierarchy)
            return;
        var scroll = Object.FindObjectOfType<MainUI>();
        // When there is no MainUI or no page, Show receives null and ignores it. The last logged
        // page therefore stays recorded, and the same page returning later is not logged again.
        Show("Page", scroll != null ? PageShown(scroll.PaperScroll.PeekPage()) : null);
        Show("Language", I2.Loc.LocalizationManager.CurrentLanguage);
        var audio = LocalSettings.AudioData;
        Show("Volumes", "master " + audio.MasterVolume + ", music " + audio.MusicVolume + ", SFX " + audio.SFXVolume + ", voice " + audio.VoiceVolume + ", commentator " + audio.CommentatorVolume);
        Show("Screen", Screen.width + " x " + Screen.height + (Screen.fullScreen ? "" : " windowed") + ", anti-aliasing " + QualitySettings.antiAliasing + ", shadows " + QualitySettings.shadowResolution);
        var comfort = profile.ComfortSettings;
        Show("Comfort", "orbit " + comfort.TableOrbitIndex + ", control " + comfort.ControlMethodIndex + ", vignette " + comfort.m_vignetteOn + ", forward " + comfort.ForwardMovementControl);
        var voice = profile.VoiceSettings;
        Show("Voice", "mute me " + voice.m_muteSelf + ", push-to-talk " + voice.m_useNonVRPushToTalk + ", threshold " + voice.m_threshold);
        Show("Announcement seen", profile.LastAnnouncementSeen.ToString());
        Show("Mask worn", profile.MaskIndex.ToString());
        var keys = Object.FindObjectOfType<KeyMappingScreenController>();
        // Only the first invalid row is reported, for example "'!' on <name>, Apply off".
        // DefaultIfEmpty turns no invalid rows into "no conflict", and with no screen open the
        // value is null.
        Show("Key mapping", keys == null ? null : keys.GetComponentsInChildren<KeyMappingInfoController>().Where(row => row.IsInvalid())
            .Select(row => "'!' on " + row.MappingNameTextField.text + ", Apply " + (keys.ApplyButton.interactable ? "on" : "off")).DefaultIfEmpty("no conflict").First());
        var tutorial = Object.FindObjectOfType<TutorialController>();
        // The tutorial line reads the clip's name, whether it is playing, and the current subtitle
        // text, for example "flat-War playing, subtitle: ...".
        Show("Tutorial", tutorial == null ? null : tutorial.TutorialVideoPlayer.clip.name + (tutorial.TutorialVideoPlayer.isPlaying ? " playing" : " stopped") + ", subtitle: " + tutorial.Subtitles.text);
        var shop = Object.FindObjectOfType<MaskSelecta>();
        // The shop line is logged only while MaskSelecta.Enabled is true. It joins the page title,
        // the paging text when that object is active, and a note when no unlockables remain. It
        // adds each active locator that has visuals, with its lock text, and any isolation or
        // no-competitions text active in the hierarchy.
        Show("Mask shop", shop == null || !MaskSelecta.Enabled ? null : shop.PageTitle.text + (shop.PagingText.gameObject.activeSelf ? " " + shop.PagingText.text : "")
            + (shop.NoUnlockablesRemainingPanel.activeSelf ? ", none left to unlock" : "")
            + string.Concat(shop.PageLayout.LocatorList.Where(mask => mask.gameObject.activeSelf && mask.ItemVisuals != null).Select(mask => ", mask " + mask.ItemID + (mask.IsLocked ? " (" + mask.LockLevelText.text + ")" : "")))
            + string.Concat(new[] { shop.YourItemsIsolationText, shop.UnlockablesIsolationText, shop.NoCompetitionsRunningText }.Where(t => t.gameObject.activeInHierarchy).Select(t => ", " + t.text)));
        // A save is detected when a file's last write time changes between frames. The paths are
        // relative to the process's working directory. A missing file stores null, so when it
        // later appears its time differs from that null entry and it is reported.
        foreach (string file in new[] { "LocalSettings.json", "player.json" })
        {
            string written = System.IO.File.Exists(file) ? System.IO.File.GetLastWriteTimeUtc(file).Ticks.ToString() : null;
            string shown;
            if (written != null && s_shown.TryGetValue(file, out shown) && shown != written)
                Debug.Log("#MENU# Saved " + file);
            s_shown[file] = written;
        }
    }

    // A page's name and the texts it shows first (a codex page's stats, the achievements page's rows with their progress).
    static string PageShown(Controller page)
    {
        // A null page yields null, which Show ignores.
        if (page == null)
            return null;
        // Transform.Find with a plain name searches direct children only. Each active match must
        // carry a TMP_Text, because its text is read without a check.
        var texts = s_pageTexts.Select(name => page.transform.Find(name)).Where(t => t != null && t.gameObject.activeSelf).Select(t => t.GetComponent<TMP_Text>().text);
        var stats = page.GetComponentsInChildren<CodexStatController>().Select(stat => stat.StatTitle.text + " " + stat.StatNumber.text);
        var achievements = page.GetComponentsInChildren<AchievementInfoController>().Select(row => row.AchievementTitle.text + " " + row.Progress.text);
        // Example: a clone named CodexInfo(Clone) with the active title X gives "CodexInfo | X".
        // Empty texts are dropped, so a page with no text gives just its name.
        return page.name.Replace("(Clone)", "") + string.Concat(texts.Concat(stats).Concat(achievements).Where(text => !string.IsNullOrEmpty(text)).Select(text => " | " + text));
    }

    static void Show(string label, string value)
    {
        string shown;
        // Null never logs or overwrites a value, and an unchanged value is skipped. The same state
        // on two frames is therefore logged once.
        if (value == null || (s_shown.TryGetValue(label, out shown) && shown == value))
            return;
        s_shown[label] = value;
        Debug.Log("#MENU# " + label + ": " + value);
    }
}
