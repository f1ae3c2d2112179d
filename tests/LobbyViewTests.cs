// The arena lobby screen (GameManagerViewController.Awake/Update as the master's GameManager finds and drives it:
// mode panels, join/leave queue, queue list, counters, phase labels, player names and scores; QueueEntryController),
// the weekly leaderboard (the updateStat cloud script's sums, WeeklyLeaderboardController), both as the start builds
// them; the streamer view (StreamerView.SetMinimap, StreamerViewAspectRatioFix.Update, StreamerViewCameraFeeder.OnRenderImage),
// the start's (ArenaScreens.StreamerView), shown as on a headset's desktop window.
using System.Linq;
using System.Reflection;
using I2.Loc;
using PlayFab;
using PlayFab.ClientModels;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Lobby, leaderboard and streamer screens, built from the start's prefab builders.
/// </summary>
public class LobbyViewTests
{
    // ---- the arena lobby screen ----

    [Fact]
    public void LobbyScreenJoinsTheQueueAndShowsQueueArenaAndSeats()
    {
        var match = new MatchArena();
        GameManagerViewController view = LobbyScreen();
        // The GUID setter is private; the spectator needs an id before the queue and room can hold
        // it.
        typeof(God).GetMethod("_setGUID", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(match.Spectator, new object[] { "god-spectator" });
        RALRENOR.GameStates.ActiveRoomState.Instance.Room.Gods.Add(match.Spectator);
        TestArena.SetPrivate(match.Spectator, "Name", "Loki");
        TestArena.SetPrivate(match.Gods[0], "Name", "Thor");
        // Only an enabled GameManager finds the view and drives its panels.
        match.Gm.enabled = true;
        Engine.RunFrames(2);
        // Captured before joining, since the click swaps the buttons.
        bool versusPanel = view.MultiplayerPanel.activeSelf && !view.PracticePanel.activeSelf && !view.QuickMatchPracticePanel.activeSelf;
        bool joinShown = view.JoinQueueButton.gameObject.activeSelf && !view.LeaveQueueButton.gameObject.activeSelf;

        view.JoinQueueButton.onClick.Invoke();
        Engine.RunFrames(5);

        Assert.Same(view, match.Gm.ViewController);
        Assert.True(versusPanel);
        Assert.True(joinShown);
        Assert.True(match.Gm.IsGodInQueue(match.Spectator));
        Assert.True(view.LeaveQueueButton.gameObject.activeSelf);
        Assert.False(view.JoinQueueButton.gameObject.activeSelf);
        Assert.True(view.QueueEntries[0].gameObject.activeSelf);
        Assert.Equal("Loki", view.QueueEntries[0].NameText.text);
        Assert.False(view.QueueEntries[1].gameObject.activeSelf);
        Assert.Equal("arena", view.ArenaName.text);
        Assert.Equal("Thor", view.Player1Name.text);
        Assert.Equal("0", view.Player2Score.text);
        Assert.Equal("MNU_WaitingForPlayers", Term(view.GameStateText));
        Assert.False(view.GameTimerText.gameObject.activeSelf);
    }

    // The phase label and timer follow the match's state; the seats' faction labels show once both are chosen.
    [Fact]
    public void LobbyScreenShowsThePhaseItsTimerAndTheChosenFactions()
    {
        var match = new MatchArena();
        GameManagerViewController view = LobbyScreen();
        match.Chosen();
        match.Enter(GameManager.State.PrepareForWar);
        // Long enough for the prepare message to pass and the timer to appear.
        Engine.RunFrames(150); // the prepare message, then the timer runs
        string prepare = Term(view.GameStateText);
        bool timerShown = view.GameTimerText.gameObject.activeSelf;
        string timer = view.GameTimerText.text;
        int phaseTimer = match.Gm.GetPhaseTimer();
        match.RunUntil(GameManager.State.War);
        Engine.RunFrames(3);

        Assert.Equal("MNU_PrepareForWar", prepare);
        Assert.True(timerShown);
        // Minutes are not padded and seconds use two digits, so a 7-second timer reads 0:07.
        Assert.Equal(string.Format("0:{0:D2}", phaseTimer), timer);
        Assert.Equal("MNU_WarAndRound", Term(view.GameStateText));
        Assert.Equal("MNU_humans", Term(view.Player1Faction));
        Assert.Equal("MNU_undead", Term(view.Player2Faction));
    }

    // Counters at their caps read ">cap"; an hour and more of arena age shows hours.
    [Fact]
    public void LobbyCountersShowCapsAndHours()
    {
        var match = new MatchArena();
        GameManagerViewController view = LobbyScreen();
        // The counters are set directly and Update is called without running frames.
        TestArena.SetPrivate(match.Gm, "m_numMatchesPlayed", GameManager.MAX_MATCHES_PLAYED);
        TestArena.SetPrivate(match.Gm, "m_numUniqueVisitors", 7);
        TestArena.SetPrivate(match.Gm, "m_numTotalBluePoints", GameManager.MAX_TEAM_SCORE);
        TestArena.SetPrivate(match.Gm, "m_arenaAge", 3725f);
        view.Update();

        Assert.Equal(">1000", view.NumMatchesPlayedText.text);
        Assert.Equal("7", view.NumUniqueVisitorsText.text);
        Assert.Equal(">50000", view.TotalBluePointsText.text);
        Assert.Equal("0", view.TotalRedPointsText.text);
        // 3725 seconds is 1 hour, 2 minutes and 5 seconds.
        Assert.StartsWith("1:02:0", view.ArenaAgeText.text);
    }

    // ---- the weekly leaderboard ----

    // The XP of each match goes to the weekly statistic through the updateStat cloud script; the board lists this week's
    // sums, last week's leader is the champion, and the countdown runs to the next reset.
    [Fact]
    public void WeeklyLeaderboardListsThisWeeksXpAndCrownsLastWeeksLeader()
    {
        Engine.Reset();
        ProgressSignIn.SignIn("alice");
        new GameObject("LeaderboardManager").AddComponent<SSTP.LeaderboardManager>();
        // Alice's 300 falls before the reset, so she leads last week and becomes the champion.
        XpPushed("alice", "Alice", 300);
        PlayFabLocalService.ResetStatistic("xp"); // the weekly reset
        PlayFabLocalService.SetWeeklyReset("xp"); // the next one, on Monday
        // Bob's two matches add up on the board: 120 + 80 = 200.
        XpPushed("bob", "Bob", 120, 80);
        XpPushed("me", "Thor", 150);

        var weekly = UnityEngine.Object.Instantiate(Online.WeeklyLeaderboard(Assets()));
        weekly.ShowLeaderboard();
        Engine.RunFrames(60); // the countdown shows each second
        var rows = weekly.CurrentLeaderboardEntries.Where(e => e.gameObject.activeSelf).Select(e => e.EntryText.text + " " + e.NameText.text + " " + e.ScoreText.text);

        Assert.Equal(new[] { "1. Bob 200", "2. Thor 150" }, rows);
        Assert.Equal("Alice", weekly.ChampionText.text);
        Assert.Equal("300", weekly.ChampionScore.text);
        // The countdown reads days:hours:minutes:seconds, with fewer than 10 days to go.
        Assert.Matches(@"^Ends In 0\d:\d\d:\d\d:\d\d$", weekly.TimeLeftText.text); // the countdown to Monday's reset
    }

    // ---- streamer view ----

    [Fact]
    public void StreamerViewHoldsOneMinimapCopyAndDropsItForNone()
    {
        Engine.Reset();
        StreamerView view = StreamerView();
        // Counted first so the minimap copy is found as the next child.
        int parts = view.transform.childCount; // the screen and the camera feed
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        var prefab = new GameObject("Minimap");
        prefab.transform.SetParent(assets.transform, false);
        prefab.transform.localPosition = new Vector3(5f, 5f, 5f);
        prefab.transform.localScale = new Vector3(3f, 3f, 3f);

        view.SetMinimap(prefab);
        // A second call replaces the copy rather than adding another one.
        view.SetMinimap(prefab);
        Engine.Step();
        Transform copy = view.transform.GetChild(parts);
        int childrenAfterTwo = view.transform.childCount;
        // Passing null removes the copy.
        view.SetMinimap(null);
        Engine.Step();

        Assert.Equal(parts + 1, childrenAfterTwo);
        // The copy is reset to the origin at unit scale, whatever the prefab's own transform
        // holds.
        Assert.Equal(Vector3.zero, copy.localPosition);
        Assert.Equal(Vector3.one, copy.localScale);
        Assert.Equal(parts, view.transform.childCount);
    }

    [Fact]
    public void StreamerCameraFeedFillsTheImageAndTheImageKeepsTheFeedsAspect()
    {
        Engine.Reset();
        StreamerView view = StreamerView();
        var fix = view.GetComponentInChildren<StreamerViewAspectRatioFix>();
        fix.xLeft = 0.5f; // the window on the screen's right half
        var image = fix.GetComponent<RawImage>();
        var rect = fix.GetComponent<RectTransform>();
        var feeder = view.GetComponentInChildren<StreamerViewCameraFeeder>();
        rect.sizeDelta = new Vector2(7f, 7f);
        Engine.Step();
        Vector2 sizeWithoutFeed = rect.sizeDelta;
        var frame = new RenderTexture(800, 400, 24);

        // What the engine calls after the camera has rendered.
        typeof(StreamerViewCameraFeeder).GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(feeder, new object[] { frame, null });
        Engine.Step();

        Assert.Equal(new Vector2(7f, 7f), sizeWithoutFeed); // no feed yet: left alone
        Assert.Same(frame, image.texture);
        // A wide feed halves the stretch: 0.25..0.5 of the width, so the image is 4 screens wide.
        float width = Screen.width;
        // With a width of 1000, the 800x400 feed gives a size of (4000, 2000), and the x position
        // is 750 + 250 = 1000.
        Assert.Equal(new Vector2(width / 0.25f, width * 400f / (800f * 0.25f)), rect.sizeDelta);
        Assert.Equal(new Vector3(width * 0.75f + width * 0.25f, 0f, 0f), rect.localPosition);
    }

    // ---- helpers ----

    private static string Term(Component text)
    {
        Localize loc = text.GetComponent<Localize>();
        // Null when the text has no Localize component.
        return loc != null ? loc.Term : null;
    }

    // The start's streamer view, on as a headset's desktop window has it.
    private static StreamerView StreamerView()
    {
        StreamerView view = ArenaScreens.StreamerView(new GameObject("Main2DUICanvas").transform);
        view.gameObject.SetActive(true);
        return view;
    }

    // The lobby page as the arena scene holds it (the start's builder), awake.
    private static GameManagerViewController LobbyScreen()
    {
        return UnityEngine.Object.Instantiate(Online.LobbyScreen(Assets(), ScriptableObject.CreateInstance<RALRENOR.GameModes.Trials.TheTrialsData>(), ScriptableObject.CreateInstance<CommonData>()));
    }

    // A holder for prefabs: inactive, as assets are.
    private static Transform Assets()
    {
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        return assets.transform;
    }

    // A player signs in with a custom id and has the XP of each match pushed to the weekly statistic.
    private static string XpPushed(string customId, string name, params int[] xp)
    {
        // The previous sign-in is cleared so that Authenticate signs in again under the new custom
        // id.
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        UserInfo.Current.PlayFabCustomID = customId;
        new PlayfabAuthenticator().Authenticate();
        Engine.RunFrames(3);
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, r => { }, e => { });
        foreach (int matchXp in xp)
            SSTP.LeaderboardManager.Instance.UpdateStatistic("xp", matchXp);
        Engine.RunFrames(3);
        return PlayfabAuthenticator.PlayFabID;
    }
}
