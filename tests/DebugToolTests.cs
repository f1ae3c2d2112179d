// J160–J170: the developer's tools — console commands, the -INIT script, developer flags, the heartbeat freeze
// key, the playback recorder, performance probes, value watchers and the localization checks.
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameModes.Trials;
using RALRENOR.OptNet;
using RALRENOR.Util;
using TMPro;
using UnityEngine;
using Xunit;

public class DebugToolTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();

    public DebugToolTests()
    {
        Engine.Reset();
        UserInfo.Current = null;
    }

    public void Dispose()
    {
        UserInfo.Current = null;
        m_dir.Dispose();
    }

    // What the game logs while 'action' runs.
    private static string Logged(Action action)
    {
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

    // ---- J160: console commands ----

    [Fact]
    public void AiConsoleCommandsRegisteredByTheAiSwitchIt()
    {
        SmartConsole.UnregisterCommand("ai.enable");
        SmartConsole.UnregisterCommand("ai.disable");
        new TestArena();
        new GameObject("TableCenter");
        var go = new GameObject("AI");
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        go.AddComponent<AIMoveController>();
        go.AddComponent<AIPlayer>();
        go.SetActive(true);

        SmartConsole.ExecuteLine("ai.disable");
        bool afterDisable = AIPlayer.AIEnabled;
        SmartConsole.ExecuteLine("ai.enable");

        Assert.False(afterDisable);
        Assert.True(AIPlayer.AIEnabled);
    }

    [Fact]
    public void MpRatingCommandsChangeTheRatingAndSaveTheProfile()
    {
        ProgressSignIn.SignIn("rating-tester");
        var levels = ScriptableObject.CreateInstance<GodLevels>();
        levels.Levels = new[] { new GodLevels.UserLevel { Level = 1, XpRequiredPerLevel = 0 } };
        var trials = ScriptableObject.CreateInstance<TheTrialsData>();
        trials.Trials = new List<TrialData>();
        SingletonBehaviour<TheTrialsBehaviour>.Instance.Data = trials;
        PlayerProfile.ProfileFileName = "player.json";
        PlayerProfile.LoadProfile(levels, trials);
        Engine.RunFrames(3);
        int before = PlayerProfile.CurrentPlayer.MPRating;

        RALRENORDebug.IncreaseMPRating("mm.up");
        RALRENORDebug.IncreaseMPRating("mm.up");
        RALRENORDebug.DecreaseMPRating("mm.down");

        Assert.Equal(before + 1, PlayerProfile.CurrentPlayer.MPRating);
        Assert.Contains("\"MPRating\":" + (before + 1), File.ReadAllText("player.json").Replace(" ", ""));
    }

    // ---- J161: command-line init ----

    [Fact]
    public void InitFileSetsFieldsByNameSkipsBadLinesAndRunsTheUsersScript()
    {
        var trackerGo = new GameObject("FPSTracker");
        trackerGo.AddComponent<FPSTracker>();
        File.WriteAllText("init.txt",
            "// developer setup\n" +
            "CurrentUser.NoDamage = true\n" +
            "CurrentUser.CustomStatKey=Stats_DEV\n" +
            "CurrentUser.NoSuchSwitch=1\n" +
            "FPSTracker.Smoothness=0.5\n" +
            "\n" +
            "CurrentUser.HideNames=true\n");
        UserInfo.Current.InitScript = "CurrentUser.UnlockAll=true";
        var go = new GameObject("InitFileLoader");
        go.SetActive(false);
        var loader = go.AddComponent<InitFileLoader>();
        loader.DebugObjects = new UnityEngine.Object[] { trackerGo };

        string log = Logged(() => go.SetActive(true));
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

    // ---- J162: developer flags ----

    [Fact]
    public void ObjectsUnderAFlagShowOnlyWhenTheFlagIsOn()
    {
        UserInfo.Current.HideNames = true;
        var hidden = new GameObject("NoDamageBadge");
        hidden.AddComponent<DisableWithUserSetting>().DisableIfUserSettingNotSet = UserInfo.Settings.NoDamage;
        var shown = new GameObject("StreamerBadge");
        shown.AddComponent<DisableWithUserSetting>().DisableIfUserSettingNotSet = UserInfo.Settings.HideNames | UserInfo.Settings.DevAccount;

        Engine.Step();

        Assert.False(hidden.activeSelf);
        Assert.True(shown.activeSelf);
    }

    // ---- J163: the master's P key freezes the heartbeat clock ----

    [Fact]
    public void HoldingPOnTheMasterFreezesTheHeartbeatClock()
    {
        new TestArena();
        int Beat() { return (int)TestArena.GetPrivate(NetManager.Instance, "m_heartbeatNumber"); }
        Engine.RunFrames(50);
        int running = Beat();
        Input.SimulateKeyDown(KeyCode.P);
        Engine.RunFrames(50);
        int held = Beat();
        Input.SimulateKeyUp(KeyCode.P);
        Engine.RunFrames(50);

        Assert.True(running > 0);
        Assert.Equal(running, held);
        Assert.True(Beat() >= running + 4, "resumes after release: " + Beat());
    }

    // ---- J166: playback recorder ----

    [Fact]
    public void RecorderKeepsAFramePerUpdateAndPruneDropsUnchangedOnes()
    {
        var arena = new TestArena();
        var prefab = arena.TowerPrefab<StatusEffectTower>("Tower_Plain", EntityType.CannonTower, 100f);
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        Tower tower = arena.Spawn(arena.Gods[1], prefab, new Vector3(2f, 0f, 3f), 1);
        var recorder = new GameObject("Recorder").AddComponent<PlaybackRecorder>();

        Engine.RunFrames(3);
        Vector3 before = tower.GetPos();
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
        Assert.Equal(2, recording.Frames[0].Teams.Count);
        Assert.Empty(recording.Frames[0].Teams[0].Entities);
        Assert.Equal(before, recording.Frames[0].Teams[1].Entities[0].Position);
        Assert.Equal(tower.GetPos(), recording.Frames[1].Teams[1].Entities[0].Position);
    }

    // ---- J168: performance probes ----

    [Fact]
    public void FpsTrackerSettlesOnTheFrameRateAndTheChangerSetsScaleAndRate()
    {
        var tracker = new GameObject("FPS").AddComponent<FPSTracker>();
        var changer = new GameObject("Rate").AddComponent<FrameRateChanger>();

        Engine.RunFrames(400);
        float fps = tracker.SmoothedFps;
        changer.SetTimescale(0.5f);
        changer.SetFramerate(45);

        Assert.InRange(fps, 49f, 51f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(45, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
    }

    // ---- J169: value watcher ----

    [Fact]
    public void WatcherLogsOnlyMembersThatChanged()
    {
        var tracker = new GameObject("FPS").AddComponent<FPSTracker>();
        var watcher = new ValueWatcher();
        watcher.Watch(tracker, "FakeSlow");
        watcher.Watch(tracker, "SmoothedFps");
        watcher.Watch(tracker, "NoSuchMember");
        watcher.Update();
        tracker.FakeSlow = 2;
        tracker.Smoothness = 0.25f;

        string log = Logged(watcher.Update);
        string quiet = Logged(watcher.Update);

        Assert.Contains("FakeSlow changed from 0 to 2", log);
        Assert.DoesNotContain("SmoothedFps changed", log);
        Assert.Equal("", quiet);
    }

    // ---- J170: localization checks ----

    [Fact]
    public void UnlocalizedTextTurnsMagentaAndMixedCaseTextGreen()
    {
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

        LocalizationHelper.ColorUnlocalized();

        Assert.Equal(Color.magenta, raw.color);
        Assert.Equal(Color.green, mixed.color);
        Assert.Equal(Color.white, caps.color);
        Assert.Equal(Color.white, styled.color);
    }
}
