// The boot-to-menu harness shared by MenuTests, ScreenTests and SettingsScreenTests (and CleanBoot, the clean start of
// every test that boots the start's scene): boots the start's scene to the main menu (which gives the menu scroll, the
// player, the systems and the realm's states and pages that the start builds), and enters those states.
using System;
using System.Reflection;
using I2.Loc;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI.Controllers;
using UnityEngine;

// The engine and the boot's statics made clean for a test that boots the start's scene (settings, sign-in, network,
// Steam, user info, quitting, the input axes), a scratch folder as the persistent data path; all put back on Dispose.
internal sealed class CleanBoot : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    /// <summary>
    /// Captured before the constructor points the data path at the scratch folder; Dispose puts it
    /// back.
    /// </summary>
    private readonly string m_previousDataPath = Application.persistentDataPath;

    public string DataPath
    {
        get { return m_dir.Path; }
    }

    // Runs frames until the condition holds; returns the frames run.
    public static int RunUntil(Func<bool> done, int maxFrames)
    {
        int frames = 0;
        // The condition is checked before each step: 0 frames if it already holds, and maxFrames
        // if it never does; callers assert afterwards.
        while (frames < maxFrames && !done())
        {
            Engine.Step();
            frames++;
        }
        return frames;
    }

    public CleanBoot(bool ignorePlayfab = true, bool ignoreSteam = true)
    {
        // Stopped before the engine reset, so no brain thread of an earlier boot is still working
        // on shared lists while state is cleared.
        StopAiBrains();
        Engine.Reset();
        Input.ResetInputAxes(); // keys held at the end of another test
        Input.SimulateMousePosition(Vector3.zero); // and where it left the mouse
        // Next access loads settings again, from the new scratch data path.
        typeof(LocalSettings).GetField("m_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false); // settings loaded by another test
        PlayFab.PlayFabLocalService.Reset();
        PhotonNetwork.ResetState();
        Steamworks.SteamAPI.RunClient(null); // no Steam client, as at first
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.SteamID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        PlayfabAuthenticator.ShowOfflineMessage = false;
        PlayfabConfig.Config = null;
        GoogleSheetDatabase.ActiveStatVersion = -1;
        QuitGameController.Quitting = false;
        RALRENOR.AI.AIUtil.CommonData = null; // the AI's card data, kept from another boot or test
        RALRENOR.Achievement.AchievementManager.Destroy(null); // the stat storage of another boot made it
        ((System.Collections.IDictionary)typeof(ObjectPoolManager).GetField("m_pools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear(); // the boot scene's pools (ArenaScreens)
        // A new UserInfo before its flags are set, so no flag of another test carries over.
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnorePlayfab = ignorePlayfab;
        UserInfo.Current.IgnoreSteam = ignoreSteam;
        Application.SetPersistentDataPath(m_dir.Path);
    }

    // The AI brains' threads of a boot stop and finish before another boot's AI thinks: the brains share static
    // working lists and pools.
    private static void StopAiBrains()
    {
        foreach (var ai in UnityEngine.Object.FindObjectsOfType<RALRENOR.AI.AIPlayer>())
        {
            var brain = (RALRENOR.AI.AIBrain)typeof(RALRENOR.AI.AIPlayer).GetField("m_aiBrain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ai);
            if (brain == null)
                continue;
            // Taken before ShutDown and joined after it; Join waits at most 5 seconds, then the
            // test goes on regardless.
            var thread = (System.Threading.Thread)typeof(RALRENOR.AI.AIBrain).GetField("m_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(brain);
            brain.ShutDown();
            if (thread != null)
                thread.Join(5000);
        }
    }

    public void Dispose()
    {
        // AI threads stop first, and the data path is restored before the scratch folder is
        // removed.
        StopAiBrains();
        LocalizationManager.CurrentLanguage = "English";
        PlayfabConfig.Config = null;
        PhotonNetwork.ResetState();
        Steamworks.SteamAPI.RunClient(null);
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
        // Written into the scratch data path before the scene is built, so the boot reads this
        // profile.
        profile.saveToFile(System.IO.Path.Combine(m_dir.Path, "player.json"));
        GameState root = Scene.Build();
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        // Stops after 400 frames even if the main menu was never reached; callers check the state.
        for (int i = 0; i < 400 && Program.StatePath(root) != "InRealmState/MainMenuState"; i++)
            Engine.Step();
        return root;
    }

    // A first-time user, from the boot scene through the splash and the intro, to the first-time prompt.
    public static void FirstTimeUserToPrompt(GameState root)
    {
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        // Up to 3000 frames for the splash and intro.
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

    // The boot scene's root state.
    public GameState Root { get; private set; }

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

    // Enters the state (one of the start's realm) and runs the frames its page takes to scroll in.
    public void Enter(GameState state, int frames = 60)
    {
        // Switched by the parent state, so the state must sit under a GameState in the hierarchy.
        state.transform.parent.GetComponent<GameState>().SwitchState(state);
        Engine.RunFrames(frames);
    }
}
