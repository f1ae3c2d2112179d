// The developer's tools — console commands typed in the start (its "console" line), the -INIT script,
// developer flags and the start's developer banner, the heartbeat freeze key from the start's key lines, the playback
// recorder, performance probes, value watchers and the localization checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayFab;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameModes.Trials;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Util;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Disposable so that the AI switch, the current user and the scratch directory are put back after
/// every test, including one that fails.
/// </summary>
public class DebugToolTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();

    public DebugToolTests()
    {
        // xUnit creates a new instance for each test, so this reset runs before every test.
        Engine.Reset();
        UserInfo.Current = null;
    }

    public void Dispose()
    {
        // The ai.disable test sets this static switch off. It is restored here in case that test
        // fails before it sends ai.enable, so later tests get a running AI.
        AIPlayer.AIEnabled = true;
        UserInfo.Current = null;
        m_dir.Dispose();
    }

    // What the game logs while 'action' runs.
    private static string Logged(Action action)
    {
        // Console.Out is swapped for a StringWriter to capture what the action writes. The finally
        // restores the old writer even if the action throws; otherwise later tests would keep
        // writing into this buffer.
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    // ---- console commands ----

    // A returning player boots the start's scene to the main menu, then Single Player → Practice → Create, the Human
    // faction, Ready: the practice match at war.
    private static void ToWar(CleanBoot boot)
    {
        // The "wait" lines let each menu come up before the next click. Ready is clicked only once
        // the state has reached PrepareForWar, and the helper then waits for War.
        boot.ReturningPlayerToMainMenu();
        foreach (string line in new[] { "wait 100", "click SinglePlayerButton", "wait 60", "click PracticeButton", "wait 60", "click HumanOpponent", "click MediumButton", "click CreateButton", "wait 300", "click HumanFactionButton" })
            InputLines.Run(line);
        CleanBoot.RunUntil(() => GameManager.Instance.GameState == GameManager.State.PrepareForWar, 600);
        InputLines.Run("click ReadyButton");
        CleanBoot.RunUntil(() => GameManager.Instance.GameState == GameManager.State.War, 600);
    }

    private static int AiCasts()
    {
        var ai = UnityEngine.Object.FindObjectOfType<AIPlayer>();
        // NumUses is summed over all of the AI's cards, counting zero for a card that has no
        // instance yet. The total rises whenever any card is cast.
        return ai.Cards.Sum(card => ai.GetCardInstanceList().GetCardInstance(card) != null ? ai.GetCardInstanceList().GetCardInstance(card).NumUses : 0);
    }

    [Fact]
    public void AiDisableTypedInTheConsoleStopsTheAisCastsAtWarAndAiEnableResumesThem()
    {
        using (var boot = new CleanBoot())
        {
            ToWar(boot);
            InputLines.Run("console ai.disable");
            // The cast count is sampled before and after 600 frames with the AI disabled, and the
            // difference must be zero. After ai.enable the test waits for the count to pass the
            // earlier baseline, and the match must still be at war.
            int casts = AiCasts();
            Engine.RunFrames(600);
            int castsWhileDisabled = AiCasts() - casts;
            InputLines.Run("console ai.enable");
            CleanBoot.RunUntil(() => AiCasts() > casts, 600);

            Assert.Equal(GameManager.State.War, GameManager.Instance.GameState);
            Assert.Equal(0, castsWhileDisabled);
            Assert.True(AiCasts() > casts);
        }
    }

    [Fact]
    public void MpRatingCommandsTypedInTheConsoleChangeTheRatingAndSaveTheProfile()
    {
        using (var boot = new CleanBoot())
        {
            boot.ReturningPlayerToMainMenu();
            int before = PlayerProfile.CurrentPlayer.MPRating;

            // Two ups and one down give a net change of +1. The new rating must hold both in
            // memory and in player.json.
            InputLines.Run("console mm.up");
            InputLines.Run("console mm.up");
            InputLines.Run("console mm.down");

            Assert.Equal(before + 1, PlayerProfile.CurrentPlayer.MPRating);
            // Spaces are stripped from the file first, so the check does not depend on how the
            // JSON is indented.
            Assert.Contains("\"MPRating\":" + (before + 1), File.ReadAllText(Path.Combine(boot.DataPath, "player.json")).Replace(" ", ""));
        }
    }

    // ---- command-line init ----

    [Fact]
    public void InitFileSetsFieldsByNameSkipsBadLinesAndRunsTheUsersScript()
    {
        var trackerGo = new GameObject("FPSTracker");
        trackerGo.AddComponent<FPSTracker>();
        // The file covers each parser case: a comment, "a = b" with spaces, "a=b" without, an
        // unknown field, a field on a registered debug object, a blank line, and a valid line
        // after the bad one, which must still apply.
        File.WriteAllText("init.txt",
            "// developer setup\n" +
            "CurrentUser.NoDamage = true\n" +
            "CurrentUser.CustomStatKey=Stats_DEV\n" +
            "CurrentUser.NoSuchSwitch=1\n" +
            "FPSTracker.Smoothness=0.5\n" +
            "\n" +
            "CurrentUser.HideNames=true\n");
        // The user's own script runs as well as the file. UnlockAll is set only by it.
        UserInfo.Current.InitScript = "CurrentUser.UnlockAll=true";
        var go = new GameObject("InitFileLoader");
        // DebugObjects is assigned while the loader is inactive, so the tracker is registered
        // before activation runs the file. Activation happens inside Logged, so the parse error
        // can be captured.
        go.SetActive(false);
        var loader = go.AddComponent<InitFileLoader>();
        loader.DebugObjects = new UnityEngine.Object[] { trackerGo };

        string log = Logged(() => go.SetActive(true));
        // The listing names each settable member as Type.Member(ParameterType): methods by their
        // argument type as well as fields.
        string fields = Logged(loader.PrintFields);

        Assert.True(UserInfo.Current.NoDamage);
        Assert.Equal("Stats_DEV", UserInfo.Current.CustomStatKey);
        Assert.Equal(0.5f, trackerGo.GetComponent<FPSTracker>().Smoothness);
        Assert.True(UserInfo.Current.HideNames);
        Assert.True(UserInfo.Current.UnlockAll);
        Assert.Contains("error parsing line: CurrentUser.NoSuchSwitch=1", log);
        Assert.Contains("FPSTracker.FakeSlow(Int32)", fields);
        Assert.Contains("FPSTracker.Smoothness(Single)", fields);
    }

    // ---- developer flags ----

    [Fact]
    public void TheDeveloperBannerShowsOnlyWhileADeveloperSwitchIsOn()
    {
        var canvas = new GameObject("Main2DUICanvas").transform;
        // The first banner is made with no developer switch on and the second after HideNames is
        // set. Each gets one Step before its active state is read.
        GameObject ordinary = DevTools.Banner(canvas);
        Engine.Step();
        UserInfo.Current.HideNames = true;
        GameObject developer = DevTools.Banner(canvas);
        Engine.Step();

        Assert.False(ordinary.activeSelf);
        Assert.True(developer.activeSelf);
    }

    // ---- the master's P key freezes the heartbeat clock ----

    [Fact]
    public void HoldingPOnTheMasterFreezesTheHeartbeatClock()
    {
        new TestArena();
        // The heartbeat counter is private and is read by reflection on each call.
        int Beat() { return (int)TestArena.GetPrivate(NetManager.Instance, "m_heartbeatNumber"); }
        Engine.RunFrames(50);
        int running = Beat();
        // The count is taken after 50 free frames. Holding P for 50 more must leave it unchanged,
        // and after release it must rise by at least 4 within another 50 frames.
        InputLines.Run("hold P");
        Engine.RunFrames(50);
        int held = Beat();
        InputLines.Run("release P");
        Engine.RunFrames(50);

        Assert.True(running > 0);
        Assert.Equal(running, held);
        Assert.True(Beat() >= running + 4, "resumes after release: " + Beat());
    }

    // ---- playback recorder ----

    [Fact]
    public void RecorderKeepsAFramePerUpdateAndPruneDropsUnchangedOnes()
    {
        var arena = new TestArena();
        var prefab = arena.TowerPrefab<StatusEffectTower>("Tower_Plain", EntityType.CannonTower, 100f);
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        Tower tower = arena.Spawn(arena.Gods[1], prefab, new Vector3(2f, 0f, 3f), 1);
        // The recorder is added after the spawn and keeps one frame per update, so 3 + 2 runs give
        // 5 frames.
        var recorder = new GameObject("Recorder").AddComponent<PlaybackRecorder>();

        Engine.RunFrames(3);
        Vector3 before = tower.GetPos();
        // The tower moves between the third and fourth recorded frames. Frames 1 and 2 repeat
        // frame 0 and frame 4 repeats frame 3, so 3 frames are cuttable and Prune keeps frames 0
        // and 3.
        tower.transform.position = new Vector3(4f, 0f, 3f);
        Engine.RunFrames(2);
        PlaybackRecording recording = recorder.Recording;
        int recorded = recording.Frames.Count;
        bool secondIsDupe = recording.FrameIsDupe(1);
        int cuttable = recording.CuttableFrames();
        recording.Prune();

        Assert.Equal(5, recorded);
        Assert.True(secondIsDupe);
        Assert.Equal(3, cuttable);
        Assert.Equal(2, recording.Frames.Count);
        Assert.NotEqual(before, tower.GetPos());
        // Every frame lists both teams even when a team owns nothing; team 0 has no entities here.
        Assert.Equal(2, recording.Frames[0].Teams.Count);
        Assert.Empty(recording.Frames[0].Teams[0].Entities);
        Assert.Equal(before, recording.Frames[0].Teams[1].Entities[0].Position);
        Assert.Equal(tower.GetPos(), recording.Frames[1].Teams[1].Entities[0].Position);
    }

    // ---- performance probes ----

    [Fact]
    public void FpsTrackerSettlesOnTheFrameRateAndTheChangerSetsScaleAndRate()
    {
        var tracker = new GameObject("FPS").AddComponent<FPSTracker>();
        var changer = new GameObject("Rate").AddComponent<FrameRateChanger>();

        // 400 frames let the smoothed value settle. The 49–51 range means the test engine steps at
        // about 50 frames a second.
        Engine.RunFrames(400);
        float fps = tracker.SmoothedFps;
        changer.SetTimescale(0.5f);
        // SetFramerate must also turn vSync off, because Unity ignores targetFrameRate while
        // vSyncCount is nonzero.
        changer.SetFramerate(45);

        Assert.InRange(fps, 49f, 51f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(45, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
    }

    // ---- value watcher ----

    [Fact]
    public void WatcherLogsOnlyMembersThatChanged()
    {
        var tracker = new GameObject("FPS").AddComponent<FPSTracker>();
        var watcher = new ValueWatcher();
        // A missing member name is watched as well and must neither throw nor log. The first
        // Update records the starting values; after it, only FakeSlow may be reported, because no
        // frame runs to move SmoothedFps.
        watcher.Watch(tracker, "FakeSlow");
        watcher.Watch(tracker, "SmoothedFps");
        watcher.Watch(tracker, "NoSuchMember");
        watcher.Update();
        tracker.FakeSlow = 2;
        tracker.Smoothness = 0.25f;

        string log = Logged(watcher.Update);
        // A second Update with nothing changed must print nothing at all.
        string quiet = Logged(watcher.Update);

        Assert.Contains("FakeSlow changed from 0 to 2", log);
        Assert.DoesNotContain("SmoothedFps changed", log);
        Assert.Equal("", quiet);
    }

    // ---- localization checks ----

    [Fact]
    public void UnlocalizedTextTurnsMagentaAndMixedCaseTextGreen()
    {
        // Builds a white label; a localized one also gets the I2 Localize component.
        TextMeshProUGUI Text(string name, string value, bool localized, FontStyles style)
        {
            var go = new GameObject(name);
            var text = go.AddComponent<TextMeshProUGUI>();
            text.text = value;
            text.fontStyle = style;
            text.color = Color.white;
            if (localized)
            {
                go.AddComponent<I2.Loc.Localize>();
            }
            return text;
        }
        var raw = Text("Raw", "PLAY", false, FontStyles.Normal);
        var mixed = Text("Mixed", "Play", true, FontStyles.Normal);
        var caps = Text("Caps", "PLAY", true, FontStyles.Normal);
        var styled = Text("Styled", "Play", true, FontStyles.UpperCase);

        // Text without Localize must turn magenta, and localized mixed-case text green. All-caps
        // text, and text shown in capitals through the UpperCase font style, stay white.
        LocalizationHelper.ColorUnlocalized();

        Assert.Equal(Color.magenta, raw.color);
        Assert.Equal(Color.green, mixed.color);
        Assert.Equal(Color.white, caps.color);
        Assert.Equal(Color.white, styled.color);
    }
}
