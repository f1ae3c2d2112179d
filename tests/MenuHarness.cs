// The boot-to-menu harness shared by MenuTests, MatchmakingTests, ScreenTests and SettingsScreenTests (and CleanBoot,
// the clean start of every test that boots the start's scene): boots the start's scene to the main menu (which gives
// the menu scroll, the player, the systems and the realm's menu states that start/Menus.cs builds), and enters those
// states; for pages the start does not build yet, it builds states under a realm of its own (a realm that doesn't load
// its scene) beside a room state that records what it is asked to open, and page prefabs with their buttons, texts,
// images and toggles filled in.
using System;
using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The engine and the boot's statics made clean for a test that boots the start's scene (settings, sign-in, network,
// user info, quitting, the input axes), a scratch folder as the persistent data path; all put back on Dispose.
internal sealed class CleanBoot : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly string m_previousDataPath = Application.persistentDataPath;

    public string DataPath
    {
        get { return m_dir.Path; }
    }

    // Runs frames until the condition holds; returns the frames run.
    public static int RunUntil(Func<bool> done, int maxFrames)
    {
        int frames = 0;
        while (frames < maxFrames && !done())
        {
            Engine.Step();
            frames++;
        }
        return frames;
    }

    public CleanBoot(bool ignorePlayfab = true, bool ignoreSteam = true)
    {
        Engine.Reset();
        Input.ResetInputAxes(); // keys held at the end of another test
        typeof(LocalSettings).GetField("m_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false); // settings loaded by another test
        PlayFab.PlayFabLocalService.Reset();
        PhotonNetwork.ResetState();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        PlayfabAuthenticator.ShowOfflineMessage = false;
        PlayfabConfig.Config = null;
        GoogleSheetDatabase.ActiveStatVersion = -1;
        QuitGameController.Quitting = false;
        ((System.Collections.IDictionary)typeof(ObjectPoolManager).GetField("m_pools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear(); // the boot scene's pools (ArenaScreens)
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnorePlayfab = ignorePlayfab;
        UserInfo.Current.IgnoreSteam = ignoreSteam;
        Application.SetPersistentDataPath(m_dir.Path);
    }

    public void Dispose()
    {
        LocalizationManager.CurrentLanguage = "English";
        PlayfabConfig.Config = null;
        PhotonNetwork.ResetState();
        Application.SetPersistentDataPath(m_previousDataPath);
        PlayFab.PlayFabSettings.TitleDataPath = null;
        m_dir.Dispose();
    }

    // A returning player (not a first-time user) boots the start's scene and presses through the splash to the main
    // menu; returns the scene's root state.
    public GameState ReturningPlayerToMainMenu()
    {
        var profile = PlayerProfile.CreateNew();
        profile.FirstTimeUser = false;
        profile.Name = "Thor";
        profile.saveToFile(System.IO.Path.Combine(m_dir.Path, "player.json"));
        GameState root = Scene.Build();
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        for (int i = 0; i < 400 && Program.StatePath(root) != "InRealmState/MainMenuState"; i++)
            Engine.Step();
        return root;
    }

    // A first-time user, from the boot scene through the splash and the intro, to the first-time prompt.
    public static void FirstTimeUserToPrompt(GameState root)
    {
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        for (int i = 0; i < 3000 && Program.StatePath(root) != "InRealmState/FirstTimeUserState"; ++i) Engine.Step();
        InputLines.Run("wait 100");
    }

    // A first-time user, from the boot scene through the splash and the intro, answers No to the first-time prompt:
    // the realm's main menu.
    public static void FirstTimeUserToRealm(GameState root)
    {
        FirstTimeUserToPrompt(root);
        InputLines.Run("click NoButton");
        InputLines.Run("wait 100");
        if (Program.StatePath(root) == "InRealmState/AnnouncementsState") // signed in: the title data's news first
            InputLines.Run("click NextAndOkButton");
        InputLines.Run("wait 100");
        Xunit.Assert.Equal("InRealmState/MainMenuState", Program.StatePath(root));
    }
}

internal sealed class MenuHarness : IDisposable
{
    private readonly CleanBoot m_boot;
    private GameObject m_prefabs;

    // The boot scene's root state, and the tree the test's menus hang from: Menus ─ Realm (the menu states), Room.
    public GameState Root { get; private set; }
    public GameState Menus { get; private set; }
    public MenuRealm Realm { get; private set; }
    public RecordingRoomState Room { get; private set; }

    // The scratch folder that is both the working folder and the persistent data path (player.json, LocalSettings.json).
    public string DataPath
    {
        get { return m_boot.DataPath; }
    }

    public MenuHarness()
    {
        m_boot = new CleanBoot();
        Root = m_boot.ReturningPlayerToMainMenu();
        InputLines.Run("wait 100");
    }

    public void Dispose()
    {
        m_boot.Dispose();
    }

    // A state under the test's realm. The tree is built on first use; states are added before it wakes.
    public T MenuState<T>(string name) where T : GameState
    {
        BuildTree();
        return NewState<T>(name, Realm.transform);
    }

    public void BuildTree()
    {
        if (Menus != null)
            return;
        var menus = new GameObject("Menus");
        menus.SetActive(false);
        Menus = menus.AddComponent<GameState>();
        Realm = NewState<MenuRealm>("Realm", menus.transform);
        Room = NewState<RecordingRoomState>("Room", menus.transform);
        Realm.ActiveRoomState = Room;
        Realm.StatesToNetworkErrorCheck = new List<GameState>();
        Menus.InitialSubState = Realm;
    }

    // Enters the state (one of the start's realm, or of the test's tree, which wakes the first time) and runs the frames
    // its page takes to scroll in.
    public void Enter(GameState state, int frames = 60)
    {
        if (Menus != null && !Menus.gameObject.activeSelf)
        {
            Menus.gameObject.SetActive(true);
            Engine.Step();
        }
        state.transform.parent.GetComponent<GameState>().SwitchState(state);
        Engine.RunFrames(frames);
    }

    public static T NewState<T>(string name, Transform parent) where T : GameState
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // A page prefab, built as the start builds pages (start/Pages.cs), under the test's inactive holder.
    public T Prefab<T>(string name) where T : Component
    {
        if (m_prefabs == null)
        {
            m_prefabs = new GameObject("TestPrefabs");
            m_prefabs.SetActive(false);
        }
        return Pages.Prefab<T>(name, m_prefabs.transform);
    }

    // A child of the page with a RectTransform and the component.
    public static T UiPart<T>(Component parent, string name) where T : Component
    {
        return Pages.UiPart<T>(parent, name);
    }

    // The realm the menus belong to, without loading the realm's scene.
    internal sealed class MenuRealm : InRealmState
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
    internal sealed class RecordingRoomState : ActiveRoomState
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
