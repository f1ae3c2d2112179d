// Choose the arena; seats and god states; place the strongholds; round over and next round;
// leave, forfeit or restart; pause: the master's GameManager in the MatchArena of MatchFlowTests, with the
// start's pages for the seats' scrolls (Arena.ChooseArenaPage, Arena.BeginNextRoundPage).
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hook = RALRENOR.Audio.NarratorAudioPlayer.Hook;
using State = RALRENOR.Net.GameManager.State;

public class MatchRoundTests
{
    private readonly MatchArena m_match;

    public MatchRoundTests()
    {
        // PostedEvents is static and collects events across tests, so it is emptied first and
        // Posted() sees only this test's events.
        AkSoundEngine.PostedEvents.Clear();
        m_match = new MatchArena();
        // Neutral is the lobby table, not a map a random pick may land on.
        m_match.Gm.FactionInfoList.FactionInfos[Faction.Neutral].RandomlyChosen = false;
        GameplayDataManager.Instance.Data.LocalizationSettings = ScriptableObject.CreateInstance<RALRENOR.Util.LocalizationSettings>();
        m_match.Invoke("_setLeaderboard");                              // read from the room as the gods came in
        // Claiming a region fades in its m_visuals border, so regions 0 and 1 get one before any
        // test can claim them.
        for (int r = 0; r < 2; ++r)
        {
            Borders(RegionManager.Instance.GetRegionWithID(r));
        }
    }

    private GameManager Gm { get { return m_match.Gm; } }
    private God[] Gods { get { return m_match.Gods; } }

    // ---- helpers: the scene's page prefabs and the local god ----

    private T Prefab<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(m_match.PrefabRoot.transform, false);
        return go.AddComponent<T>();
    }

    private static T Child<T>(string name, Component parent) where T : Component
    {
        var go = new GameObject(name);
        // With worldPositionStays false the child sits at the parent's local origin rather than
        // keeping a world position.
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // A region's outline, which it fades in when claimed.
    private static void Borders(Region region)
    {
        MeshRenderer border = Child<MeshRenderer>("Border", region);
        border.sharedMaterial = new Material(Shader.Find("Standard"));
        border.gameObject.AddComponent<Dreamteck.Splines.PathGenerator>();
        TestArena.SetPrivate(region, "m_visuals", border);
    }

    // The start's pages for the seats' scrolls.
    private void ScrollPages()
    {
        Gm.ChooseArenaControllerPrefab = Arena.ChooseArenaPage(m_match.PrefabRoot.transform, Gm.FactionInfoList);
        Gm.WaitingForPlayersControllerPrefab = Prefab<Controller>("WaitingForPlayers");
        Gm.BeginRoundControllerPrefab = Arena.BeginNextRoundPage(m_match.PrefabRoot.transform);
        // These are short defaults. The countdown tests raise them to 6 before entering their
        // state.
        Gm.ArenaChoiceTime = 3;
        Gm.NextRoundTime = 5;
    }

    // This machine's player plays in the god's seat, its camera held at a point of view (its controls aren't built here).
    private static void Local(God god)
    {
        TestArena.SetPrivate(god, "m_isLocalPlayer", true);
        // The link is set both ways: the god knows it is local, and the local player knows its
        // god.
        TestArena.SetPrivate(Player.LocalPlayer, "m_god", god);
        TestArena.SetPrivate(Player.LocalPlayer, "CameraLock", new CameraLock(god.transform, 0f));
    }

    // The other god's client sends its ReadyForNextRound (RPC 3) to everyone.
    private void RemoteReadyForNextRound(God god)
    {
        // The RPC id passed here and to _sendRPC must be the same, or the god id is written under
        // one message and sent under another.
        var writer = (RALRENOR.OptNet.GameNetWriter)m_match.Invoke("_getRPCWriter", (byte)3);
        writer.WriteGodId(god.GodID);
        m_match.Invoke("_sendRPC", (byte)3);
    }

    // The narrator's hooks posted as Wwise events named after them.
    private static void NarratorHooks(params Hook[] hooks)
    {
        // These are parallel arrays: hook id ids[i] plays events[i]. Each Wwise event is named
        // after its hook, so Hook.Five posts "Five".
        var events = new AudioEvent[hooks.Length];
        var ids = new int[hooks.Length];
        for (int i = 0; i < hooks.Length; ++i)
        {
            events[i] = ScriptableObject.CreateInstance<AudioEvent>();
            events[i].UseWwiseEvent = true;
            events[i].WwiseEvent = new AK.Wwise.Event { Name = hooks[i].ToString() };
            ids[i] = (int)hooks[i];
        }
        AudioPlayer player = Narrator.Instance.AudioPlayer;
        TestArena.SetPrivate(player, "m_hooks", ids);
        TestArena.SetPrivate(player, "m_events", events);
    }

    private static List<string> Posted()
    {
        // Returns a new list of names in the order they were posted.
        return AkSoundEngine.PostedEvents.ConvertAll(e => e.EventName);
    }

    private void Settings(IMatchSettings settings)
    {
        TestArena.SetPrivate(ActiveRoomState.Instance, "m_matchSettings", settings);
    }

    // ---- choose the arena ----

    // Each god picks on its seat's scroll; when they agree the master loads that arena.
    [Fact]
    public void GodsAgreeingOnAnArenaMakeTheMasterLoadIt()
    {
        ScrollPages();
        Local(Gods[0]);
        m_match.Seated();
        // The map starts at Neutral, so finding Undead afterwards shows that the master changed
        // it.
        ActiveRoomState.Instance.Room.Map = Faction.Neutral;
        m_match.Enter(State.WaitingForArenaChoices);
        var page = (ChooseArenaController)Gods[0].Seat.Scroll.PeekPage();

        // The local god picks Undead by its button, and the other god's Undead pick arrives
        // through the handler below, so the two agree.
        page.UndeadButton.onClick.Invoke();
        m_match.Invoke("_arenaChosenForGod", Gods[1], Gods[1].Seat, Faction.Undead);  // sent by the other god's client
        // This is peeked after both picks. A pick replaces the choice page, and Unity names the
        // instantiated page "WaitingForPlayers(Clone)".
        Controller waiting = Gods[0].Seat.Scroll.PeekPage();
        m_match.RunUntil(State.ChangingArenas, 1f);
        // One more frame after the state change, before the load operation is checked.
        Engine.Step();

        Assert.Equal("WaitingForPlayers(Clone)", waiting.name);
        Assert.Equal(State.ChangingArenas, Gm.GameState);
        Assert.Equal(Faction.Undead, ActiveRoomState.Instance.Room.Map);
        Assert.NotNull(TestArena.GetPrivate(ActiveRoomState.Instance, "m_loadOperation"));
    }

    // On disagreement the master draws between the two maps chosen, never a third.
    [Fact]
    public void DisagreeingGodsGetOneOfTheTwoChosenArenas()
    {
        m_match.Seated();
        m_match.Enter(State.WaitingForArenaChoices);
        m_match.Invoke("_arenaChosenForGod", Gods[0], Gods[0].Seat, Faction.Human);
        m_match.Invoke("_arenaChosenForGod", Gods[1], Gods[1].Seat, Faction.Undead);
        m_match.RunUntil(State.ChangingArenas, 1f);
        Engine.Step();

        // Either map may be drawn, so only membership is asserted and the random draw can't make
        // the test flaky.
        Assert.Contains(ActiveRoomState.Instance.Room.Map, new[] { Faction.Human, Faction.Undead });
    }

    // The choice timer counts down on the page; at zero Random is pressed for the god.
    [Fact]
    public void ArenaChoiceTimerCountsDownAndAutoPressesRandom()
    {
        ScrollPages();
        // The timer is 6 s and the page is open from the start. At 3.5 s, 2.5 s are left, and the
        // text must read "3".
        Gm.ArenaChoiceTime = 6;
        Local(Gods[0]);
        m_match.Seated();
        ActiveRoomState.Instance.Room.Map = Faction.Neutral;
        m_match.Enter(State.WaitingForArenaChoices);
        var page = (ChooseArenaController)Gods[0].Seat.Scroll.PeekPage();
        TMP_Text timer = page.GetComponent<AutoPressController>().CountDownTimerText;
        float start = Time.time;
        while (Time.time - start < 3.5f) Engine.Step();
        string shown = timer.text;
        // Faction.Invalid means that no arena has been chosen yet.
        bool chosenEarly = Gods[0].ArenaChosen != Faction.Invalid;
        while (Time.time - start < 6.5f) Engine.Step();

        Assert.Equal("3", shown);
        Assert.False(chosenEarly);
        // Random lands on a playable faction and never on Neutral, which the constructor took out
        // of random picks.
        Assert.Contains(Gods[0].ArenaChosen, new[] { Faction.Human, Faction.Undead, Faction.Demon });
    }

    // ---- seats and god states ----

    // A god given a seat takes the seat's colour and layers and decides whether to play; vacating returns it to the spectators.
    [Fact]
    public void SeatedGodTakesTheSeatsColourAndLayersAndVacatingMakesItASpectator()
    {
        God god = Gods[1];
        Seat seat = god.Seat;
        // Clearing m_seat makes AssignSeat see an unseated god, as on a fresh join.
        TestArena.SetPrivate(god, "m_seat", null);

        // The colour and layers asserted below are those of seat number 1.
        god.AssignSeat(seat, 1, false);
        God.GodState deciding = god.State;
        god.OnDecidedToPlay();
        God.GodState decided = god.State;
        god.VacateSeat();

        Assert.Equal(God.GodState.DecidingWhetherToPlay, deciding);
        Assert.Equal(God.GodState.WaitingToPlay, decided);
        Assert.Equal(Color.red, god.GetColor());
        Assert.Equal(11, god.EntityLayer);
        Assert.Equal(13, god.AttackLayer);
        Assert.Null(god.Seat);
        // In a versus match vacating falls back to Spectating. The AI test below keeps the state
        // instead.
        Assert.Equal(God.GodState.Spectating, god.State);
    }

    // In a match against the AI the seat is taken without an invitation, and leaving it keeps the god's state.
    [Fact]
    public void InAnAIMatchASeatIsJoinedAtOnceAndVacatingKeepsTheState()
    {
        // VersusMatchSettings with true is how these tests set up a match against the AI.
        Settings(new VersusMatchSettings(0.5f, Faction.Human, true));
        God god = Gods[0];
        Seat seat = god.Seat;

        god.AssignSeat(seat, 0, true);
        God.GodState joined = god.State;
        god.VacateSeat();

        Assert.Equal(God.GodState.AutoJoinedGame, joined);
        Assert.Null(god.Seat);
        Assert.Equal(God.GodState.AutoJoinedGame, god.State);
    }

    // A seat assigned while the new arena is loading (no seat object yet) is taken up when the load is done.
    [Fact]
    public void SeatAssignedWhileTheArenaLoadsIsTakenUpWhenItHasLoaded()
    {
        m_match.Seated();
        // The seats are kept here because Gods[1].Seat is about to become null.
        Seat[] seats = { Gods[0].Seat, Gods[1].Seat };
        Gods[0].AssignSeat(seats[0], 0, false);
        // A null seat with number 1 is what an assignment made during the load looks like. Only
        // the number is kept.
        Gods[1].AssignSeat(null, 1, false);
        Seat during = Gods[1].Seat;
        God.GodState stateDuring = Gods[1].State;

        // The seat is looked up again by its number, 1, once loading is done.
        Gm.LoadingNewArenaDone();

        Assert.Null(during);
        Assert.Equal(God.GodState.Spectating, stateDuring);
        Assert.Same(seats[1], Gods[1].Seat);
        Assert.Equal(God.GodState.DecidingWhetherToPlay, Gods[1].State);
        Assert.Equal(Color.red, Gods[1].GetColor());
    }

    // A seat wakes with its own scroll under its scroll position, its indicator beam hidden.
    [Fact]
    public void SeatWakesWithItsOwnScrollAndItsBeamHidden()
    {
        var go = new GameObject("Seat");
        // The object is created inactive so the fields below are set before Awake runs on
        // SetActive(true).
        go.SetActive(false);
        Seat seat = go.AddComponent<Seat>();
        // The seat must make its own copy of this scroll. The assert checks that it doesn't reuse
        // it.
        seat.ScrollPrefab = Gods[0].Seat.Scroll;
        seat.ScrollPosition = Child<Transform>("ScrollPosition", seat);
        // A new GameObject starts active, so a hidden beam shows that the seat hid it.
        seat.IndicatorBeam = new GameObject("Beam");
        go.SetActive(true);
        Engine.Step();

        Assert.NotSame(Gods[0].Seat.Scroll, seat.Scroll);
        Assert.Same(seat.ScrollPosition, seat.Scroll.transform.parent);
        Assert.False(seat.IndicatorBeam.activeSelf);
    }

    // ---- place the strongholds ----

    // When the match begins each playing god gets its faction's stronghold at the flag location of each of its seat's regions.
    [Fact]
    public void MatchBeginPlacesAStrongholdInEachSeatRegion()
    {
        m_match.Chosen();
        // This is called first so that m_flagPrefab exists to be read.
        m_match.FlagTowers(Gods[0], 0);
        var stronghold = (FlagTower)TestArena.GetPrivate(m_match, "m_flagPrefab");
        // Both factions share one prefab, so the count holds whichever faction each god plays.
        Gm.FactionInfoList.FactionInfos[Faction.Human].FactionStronghold = stronghold;
        Gm.FactionInfoList.FactionInfos[Faction.Undead].FactionStronghold = stronghold;
        Region[] seat1Regions = Gods[1].Seat.Regions;
        for (int r = 0; r < 4; ++r)
        {
            Gods[0].Seat.Regions[r].HUDIndex = r;
            seat1Regions[r].HUDIndex = r;
        }
        foreach (Seat seat in new[] { Gods[0].Seat, Gods[1].Seat })
        {
            foreach (Region region in seat.Regions)
            {
                Borders(region);
            }
        }
        // The regions must be awake before the region list collects them.
        seat1Regions[0].transform.parent.gameObject.SetActive(true);     // the map's regions, awake
        TestArena.GetPrivate(RegionManager.Instance, "m_regionList").GetType().GetMethod("CollectAllRegions").Invoke(TestArena.GetPrivate(RegionManager.Instance, "m_regionList"), null);
        // Strongholds go only to gods that decided to play.
        Gods[0].OnDecidedToPlay();
        Gods[1].OnDecidedToPlay();

        m_match.Enter(State.DisplayingFactionChoices);
        Engine.RunFrames(5);

        for (int s = 0; s < 2; ++s)
        {
            List<Entity> towers = EntityManager.Instance.GetEntitiesOfGod(Gods[s], EntityType.FlagTower);
            // One tower per region: four regions per seat, none shared.
            Assert.Equal(4, towers.Count);
            for (int r = 0; r < 4; ++r)
            {
                Region region = Gods[s].Seat.Regions[r];
                Entity tower = towers.Find(t => TestArena.GetPrivate(t, "m_region") == region);
                Assert.NotNull(tower);
                // Only x and z are compared, to three decimals. The tower's height isn't checked.
                Assert.Equal(region.FlagLocation.position.x, tower.transform.position.x, 3);
                Assert.Equal(region.FlagLocation.position.z, tower.transform.position.z, 3);
            }
        }
    }

    // ---- round over and next round ----

    // After the round each seat gets the Begin Next Round page; both pressing it starts the next round.
    [Fact]
    public void BothGodsPressingBeginNextRoundStartsTheNextRound()
    {
        ScrollPages();
        Local(Gods[0]);
        m_match.Chosen();
        m_match.Enter(State.RoundOver);
        // Enough frames for the Begin page to have opened on the seat's scroll.
        Engine.RunFrames(150);
        var page = (BeginNextRoundController)Gods[0].Seat.Scroll.PeekPage();
        God.GodState roundOver = Gods[0].State;

        page.BeginButton.onClick.Invoke();
        Engine.RunFrames(5);
        // One god's press isn't enough, so the state stays RoundOver until the other god is ready.
        State afterOne = m_match.State();
        RemoteReadyForNextRound(Gods[1]);
        m_match.RunUntil(State.RoundBegin, 1f);

        Assert.Equal(God.GodState.RoundOver, roundOver);
        Assert.Equal(State.RoundOver, afterOne);
        Assert.Equal(1, Gm.RoundNumber);
    }

    // Unanswered, the Begin page counts down with the narrator and presses itself.
    [Fact]
    public void BeginNextRoundCountsDownAndPressesItself()
    {
        ScrollPages();
        // The page opens after 2 s and counts 6 s, so it presses itself at 8 s. The readings at
        // 7.5 s and 8.5 s fall on either side of that.
        Gm.NextRoundTime = 6;
        // The last five seconds are read aloud, from Five down to One.
        NarratorHooks(Hook.One, Hook.Two, Hook.Three, Hook.Four, Hook.Five);
        Local(Gods[0]);
        m_match.Chosen();
        m_match.Enter(State.RoundOver);
        float start = Time.time;
        while (Time.time - start < 7.5f) Engine.Step();
        bool early = m_match.SeatField<bool>(0, "ReadyForNextRound");          // the page opens after 2 s
        while (Time.time - start < 8.5f) Engine.Step();

        Assert.False(early);
        Assert.True(m_match.SeatField<bool>(0, "ReadyForNextRound"));
        // Only the local seat's page pressed itself. Seat 1 stays unready, so the round doesn't
        // begin.
        Assert.False(m_match.SeatField<bool>(1, "ReadyForNextRound"));
        Assert.Equal(new List<string> { "Five", "Four", "Three", "Two", "One" }, Posted());
        Assert.Equal(State.RoundOver, m_match.State());
    }

    // Against the AI, the human's press readies the AI too, and no countdown runs.
    [Fact]
    public void AgainstTheAIThePlayersPressAloneStartsTheNextRound()
    {
        ScrollPages();
        Settings(new VersusMatchSettings(0.5f, Faction.Human, true));
        Local(Gods[0]);
        m_match.Chosen();
        // Seat 1 is marked as the AI after Chosen has set up the seats.
        TestArena.SetPrivate(m_match.Seat(1), "IsAI", true);
        m_match.Enter(State.RoundOver);
        float start = Time.time;
        while (Time.time - start < 8f) Engine.Step();
        bool autoPressed = m_match.SeatField<bool>(0, "ReadyForNextRound");

        ((BeginNextRoundController)Gods[0].Seat.Scroll.PeekPage()).BeginButton.onClick.Invoke();
        m_match.RunUntil(State.RoundBegin, 1f);

        Assert.False(autoPressed);
        Assert.Equal(1, Gm.RoundNumber);
    }

    // At round over the ruins of fallen ordinary towers are cleared; a flag tower's ruin stays.
    [Fact]
    public void RoundOverClearsFallenTowerRuinsButNotFlagTowerRuins()
    {
        m_match.Chosen();
        FlagTower flag = m_match.FlagTowers(Gods[1], 1)[0];
        StatusEffectTower plainPrefab = m_match.TowerPrefab<StatusEffectTower>("Tower_Plain", EntityType.CannonTower, 100f);
        plainPrefab.AudioPlayer = TestArena.Audio<TowerAudioPlayer>();
        // Borrowing the flag tower's ruin and damage effects makes both towers die the same way.
        plainPrefab.DestroyedVisualsPrefab = flag.DestroyedVisualsPrefab;
        plainPrefab.DamagePFXPrefab = flag.DamagePFXPrefab;
        StatusEffectTower plain = m_match.Spawn(Gods[1], plainPrefab, new Vector3(10f, 0f, 30f), 1);
        // Unity's == null reports a destroyed object as null, which is how the asserts detect a
        // cleared ruin.
        GameObject plainRuin = plain.gameObject;
        GameObject flagRuin = flag.gameObject;
        m_match.Enter(State.War);                  // built in the prepare phase, revealed as the war starts
        Engine.RunFrames(60);
        plain.Die();
        flag.Die();
        Engine.RunFrames(30);
        // The ruin still exists after the death, so its later removal is due to round over.
        bool plainRuinBefore = plainRuin != null;

        m_match.Enter(State.RoundOver);
        Engine.RunFrames(180);

        Assert.True(plainRuinBefore);
        Assert.True(plainRuin == null);
        Assert.False(flagRuin == null);
    }

    // ---- leave, forfeit or restart ----

    // A playing god's forfeit during the war gives the match to the other; a spectator's request changes nothing.
    [Fact]
    public void ForfeitDuringTheWarGivesTheMatchToTheOpponent()
    {
        m_match.Chosen();
        m_match.Enter(State.War);
        Engine.RunFrames(30);

        // A spectator has no seat to forfeit, so the war goes on.
        Gm.RequestLeaveGame(m_match.Spectator, GameManager.LeaveReason.Forfeit);
        Engine.RunFrames(5);
        State afterSpectator = m_match.State();
        Gm.RequestLeaveGame(Gods[1], GameManager.LeaveReason.Forfeit);
        m_match.RunUntil(State.Results, 1f);

        Assert.Equal(State.War, afterSpectator);
        Assert.Same(Gods[0], Gm.GetWinner());
        Assert.Equal(0, Gm.GetWinnerSeatNumber());
    }

    // Leaving while the match is still being set up frees the seat and takes the room back to the lobby table.
    [Fact]
    public void LeavingDuringSetupFreesTheSeatAndReturnsToTheLobbyTable()
    {
        m_match.Seated();
        Gods[1].AssignSeat(Gods[1].Seat, 1, false);
        ActiveRoomState.Instance.Room.Map = Faction.Human;
        // The final map choice is set to agree with the room's map before the god leaves.
        TestArena.SetPrivate(Gm, "m_finalMapChoice", (byte)Faction.Human);
        m_match.Enter(State.WaitingForFactionChoices);

        Gm.RequestLeaveGame(Gods[1], GameManager.LeaveReason.LeftRoom);
        m_match.RunUntil(State.ChangingArenas, 1f);
        Engine.Step();

        Assert.Null(Gods[1].Seat);
        Assert.Equal(God.GodState.Spectating, Gods[1].State);
        Assert.Null(m_match.SeatField<string>(1, "GodID"));
        // Leaving during setup returns the room to Neutral, the lobby table.
        Assert.Equal(Faction.Neutral, ActiveRoomState.Instance.Room.Map);
    }

    // ---- pause ----

    // Against the AI, taking the headset off stops time and putting it back on restarts it.
    [Fact]
    public void HeadsetRemovalPausesAnAIMatchUntilItIsPutBack()
    {
        Settings(new VersusMatchSettings(0.5f, Faction.Human, true));
        m_match.Chosen();
        m_match.Enter(State.War);

        Gm.VRHMDPause();
        float pausedScale = Time.timeScale;
        // While the headset is off, the game can't be resumed from elsewhere.
        bool canResume = Gm.CanResumeGame();
        Gm.VRHMDResume();

        Assert.Equal(0f, pausedScale);
        Assert.False(canResume);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Gm.Paused);
        Assert.True(Gm.CanResumeGame());
    }

    // A versus match never stops time for one player's headset.
    [Fact]
    public void HeadsetRemovalDoesNotPauseAVersusMatch()
    {
        m_match.Chosen();
        m_match.Enter(State.War);

        Gm.VRHMDPause();

        Assert.False(Gm.Paused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Gm.CanResumeGame());
    }

    // Putting the headset back on doesn't resume a game the player paused from the menu.
    [Fact]
    public void HeadsetBackOnLeavesAMenuPauseInPlace()
    {
        Settings(new VersusMatchSettings(0.5f, Faction.Human, true));
        m_match.Chosen();
        m_match.Enter(State.War);

        Gm.Pause();
        // The headset pause and resume here happen under a menu pause. Only Resume lifts the menu
        // pause.
        Gm.VRHMDPause();
        Gm.VRHMDResume();
        bool stillPaused = Gm.Paused;
        float scale = Time.timeScale;
        Gm.Resume();

        Assert.True(stillPaused);
        Assert.Equal(0f, scale);
        Assert.False(Gm.Paused);
        Assert.Equal(1f, Time.timeScale);
    }

    // A pause asked for while the arena is still loading stops time once the load is done.
    [Fact]
    public void PauseDuringTheArenaLoadStopsTimeWhenLoaded()
    {
        Settings(new VersusMatchSettings(0.5f, Faction.Human, true));
        m_match.Chosen();
        m_match.Enter(State.War);
        // The arena counts as still loading, so the pause request has to wait.
        TestArena.SetPrivate(Gm, "m_finishedLoadingArena", false);

        Gm.Pause();
        Engine.Step();
        // Time still runs during the load. The requested pause takes hold one step after loading
        // finishes.
        float loading = Time.timeScale;
        TestArena.SetPrivate(Gm, "m_finishedLoadingArena", true);
        Engine.Step();

        Assert.Equal(1f, loading);
        Assert.Equal(0f, Time.timeScale);
    }
}
