// Match flow: the master's GameManager driven frame by frame (GameManager.Update → _updateState) in the
// TestArena of EntityTests, with what the match scene adds around it: the start's desktop HUD that shows the match info
// (Arena.Hud) and seat scrolls (Arena.SeatScroll), the narrator and music, the versus match settings, the local player,
// two seats of four regions, the room properties the master keeps (C0, lb).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

internal class MatchArena : TestArena
{
    public readonly GameManager Gm;
    public readonly GameModeData Mode;
    public God Spectator;

    public MatchArena()
    {
        Gm = GameManager.Instance;
        // Waits are measured with Time.time, so a time scale other than 1 would stretch or stall
        // them.
        UnityEngine.Time.timeScale = 1f;

        var boot = new GameObject("Bootstrap");
        // Kept inactive, so nothing of BootstrapMainUI runs on activation; its Instance is set by
        // reflection instead.
        boot.SetActive(false);
        boot.AddComponent<BootstrapMainUI>().PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
        SetStatic(typeof(BootstrapMainUI), "Instance", boot.GetComponent<BootstrapMainUI>());

        var narrator = new GameObject("Narrator");
        narrator.AddComponent<Narrator>().AudioPlayer = Audio<RALRENOR.Audio.NarratorAudioPlayer>();
        new GameObject("Music").AddComponent<MusicManager>();
        // Clears the Instance left from an earlier arena before the new SpellManager is added.
        typeof(SpellManager).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        new GameObject("SpellManager").AddComponent<SpellManager>();
        RALRENOR.Achievement.AchievementManager.Destroy(null);
        new GameObject("Achievements").AddComponent<RALRENOR.Achievement.StorageImpl.NullStatsAndAchievements>();
        Hud();

        Mode = ScriptableObject.CreateInstance<GameModeData>();
        Mode.GameMode = GameMode.War;
        var common = ScriptableObject.CreateInstance<RALRENOR.CommonData>();
        common.GameModeDatas = new Dictionary<GameMode, GameModeData> { { GameMode.War, Mode } };
        common.FactionInfoList = ScriptableObject.CreateInstance<FactionInfoList>();
        foreach (Faction f in new[] { Faction.Human, Faction.Undead, Faction.Demon, Faction.Neutral })
        {
            common.FactionInfoList.FactionInfos[f] = new FactionInfoList.FactionInfo();
        }
        var data = new GameObject("GameplayDataManager");
        // Inactive until Data is assigned, so whatever runs when the manager activates already
        // sees the common data.
        data.SetActive(false);
        data.AddComponent<GameplayDataManager>().Data = common;
        data.SetActive(true);
        Gm.FactionInfoList = common.FactionInfoList;
        Gm.Rewards = ScriptableObject.CreateInstance<XpRewards>();
        SetPrivate(RALRENOR.GameStates.ActiveRoomState.Instance, "m_matchSettings", new VersusMatchSettings());
        RALRENOR.GameStates.ActiveRoomState.Instance.Room.Joined = true;

        var profile = PlayerProfile.CreateNew();
        typeof(PlayerProfile).GetProperty("CurrentPlayer").GetSetMethod(true).Invoke(null, new object[] { profile });
        // C0 starts at 0, and lb holds an empty Leaderboard as JSON.
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "C0", 0 }, { "lb", JsonUtility.ToJson(new Leaderboard()) } });

        Player player = LocalPlayer();
        // The master's own god watches from the spectators (its seat scroll pages are not built here).
        Spectator = new GameObject("Spectator").AddComponent<God>();
        SetPrivate(Spectator, "GodID", "god-spectator");
        SetPrivate(Spectator, "m_isLocalPlayer", true);
        SetPrivate(player, "m_god", Spectator);
        SetPrivate(player, "m_state", Player.PlayerState.Spectating);

        // The seats' regions: only their count and flag locations are read here.
        var seatRegions = new GameObject("SeatRegions");
        // Kept inactive, so no Region runs anything on activation.
        seatRegions.SetActive(false);
        var seats = new Seat[2];
        MethodInfo setGuid = typeof(God).GetMethod("_setGUID", BindingFlags.Instance | BindingFlags.NonPublic);
        // Every god's GUID is set before any seat is read in the loop below.
        for (int s = 0; s < 2; ++s)
        {
            setGuid.Invoke(Gods[s], new object[] { Gods[s].GodID });
        }
        for (int s = 0; s < 2; ++s)
        {
            seats[s] = Gods[s].Seat;
            // The master client plays in seat 0; the other god's owner is a remote player not known here.
            Gods[s].gameObject.AddComponent<PhotonView>().ownerId = s == 0 ? PhotonNetwork.player.ID : 0;
            seats[s].Scroll = UnityEngine.Object.Instantiate(Arena.SeatScroll(PrefabRoot.transform)); // the start's seat scroll
            seats[s].Regions = new Region[4];
            for (int r = 0; r < 4; ++r)
            {
                Region region = Child<Region>("Seat" + s + "Region" + r, seatRegions);
                // For example, seat 1's region 2 gets 4 + 4 + 2 = 10, so the seats use IDs 4 to
                // 11.
                region.ID = 4 + s * 4 + r; // after the arena's regions 0-3
                region.FlagLocation = new GameObject("Flag").transform;
                // Flags stand at x = -3, -1, 1, 3, on z = -6 for seat 0 and z = 6 for seat 1.
                region.FlagLocation.position = new Vector3(r * 2f - 3f, 0f, s == 0 ? -6f : 6f);
                seats[s].Regions[r] = region;
            }
        }
        SetPrivate(Gm, "m_seats", seats);
        Gm.InvitationTime = 5f;
        Gm.PrepareForWarTime = 10f;
        Gm.WarTime = 20f;
        Gm.MaxMagic = 10f;
        Gm.InitialMagicPool = 2f;
        // Round 0 fills at 1/s, then at 3/s from 5 s in, and the war test reads both. Rounds 1 and
        // 2 fill at 2/s.
        Gm.FillrateCheckpoints.Add(new MagicFillrateCheckpoint { Round = 0, FillRate = 1f, ElapsedSeconds = 0f });
        Gm.FillrateCheckpoints.Add(new MagicFillrateCheckpoint { Round = 0, FillRate = 3f, ElapsedSeconds = 5f });
        for (int round = 1; round <= 2; ++round)
        {
            Gm.FillrateCheckpoints.Add(new MagicFillrateCheckpoint { Round = round, FillRate = 2f, ElapsedSeconds = 0f });
        }
        // Runs once the checkpoints above are in place.
        Invoke("_initMagicFillRates");
    }

    public static void SetStatic(Type type, string property, object value)
    {
        // GetSetMethod(true) also returns a non-public setter, so private setters work here too.
        type.GetProperty(property, BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new[] { value });
    }

    // The start's desktop HUD, asleep as the scene holds it before a room is entered.
    private void Hud()
    {
        var canvas = new GameObject("Main2DUICanvas");
        HUDController hud = Arena.Hud(canvas.transform, Gm.PlayerDataList);
        typeof(HUDController).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, hud);
    }

    // Flag towers of a god in the arena's regions 0, 1, …
    public FlagTower[] FlagTowers(God god, int count)
    {
        // Built once per arena and shared by every tower spawned from it.
        if (m_flagPrefab == null)
        {
            m_flagPrefab = TowerPrefab<FlagTower>("Tower_Flag", EntityType.FlagTower, 100f);
            m_flagPrefab.AudioPlayer = Audio<RALRENOR.Audio.TowerAudioPlayer>();
            // The ruin a fallen flag tower leaves (its skull) and the dust of its damage steps.
            var ruin = new GameObject("FlagRuin");
            ruin.transform.SetParent(PrefabRoot.transform, false);
            Child<TowerSkull>("Skull", ruin);
            m_flagPrefab.DestroyedVisualsPrefab = ruin.transform;
            m_flagPrefab.DamagePFXPrefab = new GameObject("Dust");
            m_flagPrefab.DamagePFXPrefab.transform.SetParent(PrefabRoot.transform, false);
            foreach (string locator in new[] { "CrownLocator", "NumberLocator", "ShieldLocator" })
            {
                var t = new GameObject(locator).transform;
                t.SetParent(m_flagPrefab.transform, false);
                // Each locator goes into the private field of the same name.
                SetPrivate(m_flagPrefab, locator, t);
            }
        }
        var towers = new FlagTower[count];
        for (int i = 0; i < count; ++i)
        {
            // Towers stand 20 apart along x, at z = -30 for seat 0 and z = 30 for seat 1.
            towers[i] = Spawn(god, m_flagPrefab, new Vector3(i * 20f, 0f, god.SeatNumber == 0 ? -30f : 30f), i);
        }
        return towers;
    }
    private FlagTower m_flagPrefab;

    private static T Child<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    public object Invoke(string method, params object[] args)
    {
        // Only non-public instance methods are found; any other name yields a null MethodInfo and
        // then a NullReferenceException.
        return typeof(GameManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Gm, args);
    }

    public object Seat(int i)
    {
        // m_playingGods is read as a plain Array, its entries handled as object and their fields
        // reached by name.
        return ((Array)GetPrivate(Gm, "m_playingGods")).GetValue(i);
    }

    public T SeatField<T>(int i, string field)
    {
        // The stored value is unboxed to T, so T must be the field's exact type or the cast
        // throws.
        return (T)GetPrivate(Seat(i), field);
    }

    // Both gods seated, invitations accepted, as the master has it once players sat down.
    public void Seated()
    {
        for (int i = 0; i < 2; ++i)
        {
            SetPrivate(Seat(i), "GodID", Gods[i].GodID);
            SetPrivate(Seat(i), "AcceptedInvitationToPlay", true);
        }
    }

    // The state the master is in (or is about to enter next frame).
    public GameManager.State State()
    {
        var pend = (GameManager.State)GetPrivate(Gm, "m_pendState");
        // INVALID marks that no switch is pending.
        return pend != GameManager.State.INVALID ? pend : Gm.GameState;
    }

    // Both seated gods with their factions chosen, as the match has them when the rounds begin.
    public void Chosen()
    {
        Seated();
        Faction[] factions = { Faction.Human, Faction.Undead };
        for (int i = 0; i < 2; ++i)
        {
            Gods[i].Faction = factions[i];
            SetPrivate(Seat(i), "Faction", factions[i]);
        }
        SetPrivate(Gm, "m_matchBegun", true);
    }

    public void Enter(GameManager.State state)
    {
        // The master is enabled so that its Update runs on the step that follows.
        Invoke("_switchState", state, true);
        Gm.enabled = true;
        Engine.Step();
    }

    // Steps frames until the state (pending or current) is the one asked for; returns the seconds it took.
    public float RunUntil(GameManager.State state, float maxSeconds = 60f)
    {
        float start = UnityEngine.Time.time;
        Gm.enabled = true;
        // State() counts a pending state, so this can return before the switch is carried out. The
        // time returned is game time at a time scale of 1.
        while (State() != state)
        {
            // Fails here rather than looping forever when the state is never reached.
            Assert.True(UnityEngine.Time.time - start < maxSeconds, "still in " + State() + ", waiting for " + state);
            Engine.Step();
        }
        return UnityEngine.Time.time - start;
    }
}

public class MatchFlowTests
{
    private readonly MatchArena m_match;

    public MatchFlowTests()
    {
        m_match = new MatchArena();
    }

    // From the faction choices, through the master-client check and the faction display, to the round and the war.
    [Fact]
    public void MatchStepsFromFactionChoicesThroughItsTimedStatesIntoWar()
    {
        // Both gods are seated first, so only their faction choices remain to wait for.
        m_match.Seated();
        m_match.Enter(GameManager.State.WaitingForFactionChoices);
        GameManager gm = m_match.Gm;
        gm.FactionChosenForGod(m_match.Gods[0], m_match.Gods[0].Seat, Faction.Undead);
        // With only one choice made, the state must not move on.
        Engine.RunFrames(3);
        GameManager.State oneChosen = m_match.State();
        gm.FactionChosenForGod(m_match.Gods[1], m_match.Gods[1].Seat, Faction.Demon);

        var steps = new List<GameManager.State>();
        var times = new List<float>();
        // Each time is counted from the previous state, so times[2] is the faction display alone
        // and times[4] is the prepare phase alone.
        foreach (GameManager.State s in new[] { GameManager.State.AssigningMasterClient, GameManager.State.DisplayingFactionChoices, GameManager.State.RoundBegin, GameManager.State.PrepareForWar, GameManager.State.War })
        {
            times.Add(m_match.RunUntil(s));
            steps.Add(m_match.State());
        }

        Assert.Equal(GameManager.State.WaitingForFactionChoices, oneChosen);
        Assert.Equal(Faction.Undead, gm.GetPlayerFaction(0));
        Assert.Equal(Faction.Demon, m_match.Gods[1].Faction);
        Assert.InRange(times[2], 2.5f, 2.7f);      // the faction choices shown 2.5 s
        Assert.InRange(times[4], 10f, 13f);        // prepare: the message, then PrepareForWarTime
        Assert.True(gm.MatchHasBegun());
    }

    // The round's fill-rate schedule during the war, God.Update refilling at that rate, clamped at MaxMagic.
    [Fact]
    public void WarRefillsMagicByTheRoundsScheduleUpToTheCap()
    {
        m_match.Chosen();
        m_match.Enter(GameManager.State.War);
        God god = m_match.Gods[1];
        float startRate = god.MagicFillRate;
        float startPool = god.MagicPool;
        // Seconds are counted from the war's first frame; the round 0 checkpoints switch from 1/s
        // to 3/s at 5 s.
        float start = Time.time;
        while (Time.time - start < 4f) Engine.Step();
        float before = god.MagicFillRate;
        float pool = god.MagicPool;
        while (Time.time - start < 6f) Engine.Step();
        float after = god.MagicFillRate;
        while (Time.time - start < 10f) Engine.Step();

        Assert.Equal(1f, startRate);
        // A precision of one decimal allows for the refill during the frame that Enter steps.
        Assert.Equal(2f, startPool, 1);
        Assert.Equal(1f, before);
        Assert.InRange(pool, 5.5f, 6.5f);        // 2 + 4 s at 1/s
        Assert.Equal(3f, after);                   // 5 s into the war
        // Uncapped, the pool would hold 2 + 5 × 1 + 5 × 3 = 22 by 10 s, well over MaxMagic 10.
        Assert.Equal(10f, god.MagicPool);          // MaxMagic
    }

    // War starts as soon as both gods are ready, before the prepare timer runs out; a second press cancels.
    [Fact]
    public void WarStartsWhenBothGodsAreReadyBeforeTheTimer()
    {
        m_match.Chosen();
        m_match.Enter(GameManager.State.PrepareForWar);
        GameManager gm = m_match.Gm;
        Engine.RunFrames(150);                     // the prepare message, then the timer runs
        // The ready button acts for the local player's god, so the local player is pointed at each
        // god in turn.
        TestArena.SetPrivate(m_match.Gods[0], "m_isLocalPlayer", true);
        TestArena.SetPrivate(Player.LocalPlayer, "m_god", m_match.Gods[0]);
        gm.GodPressedReadyButton();
        // A second press by the same god withdraws its readiness.
        gm.GodPressedReadyButton();
        Engine.Step();
        bool cancelled = !gm.IsGodReadyToPlay(m_match.Gods[0]);
        gm.GodPressedReadyButton();
        TestArena.SetPrivate(Player.LocalPlayer, "m_god", m_match.Gods[1]);
        gm.GodPressedReadyButton();
        // At most one second: the war must start on the second god's press, not on the ten-second
        // timer.
        float waited = m_match.RunUntil(GameManager.State.War, 1f);

        Assert.True(cancelled);
        Assert.True(waited < 0.1f);
        // RunUntil may stop while War is only pending, before the gods' states move on.
        Assert.Equal(God.GodState.PrepareForWar, m_match.Gods[0].State);
    }

    // Each destroyed flag tower scores for the opponent; taking all of them ends the match with a winner.
    [Fact]
    public void TakingAllEnemyFlagTowersWinsTheMatch()
    {
        m_match.Chosen();
        m_match.Enter(GameManager.State.War);
        FlagTower[] towers = m_match.FlagTowers(m_match.Gods[1], 4);
        Engine.RunFrames(60);
        for (int i = 0; i < 3; ++i)
        {
            towers[i].Die();
        }
        Engine.RunFrames(10);
        // With three of the four towers down, seat 0 has three points and the war goes on.
        int afterThree = m_match.Gm.GetScoreForSeat(0);
        GameManager.State stillWar = m_match.State();
        towers[3].Die();
        m_match.RunUntil(GameManager.State.Results, 10f);

        Assert.Equal(3, afterThree);
        Assert.Equal(GameManager.State.War, stillWar);
        Assert.Equal(4, m_match.Gm.GetScoreForSeat(0));
        Assert.Equal(0, m_match.Gm.GetScoreForSeat(1));
        Assert.Same(m_match.Gods[0], m_match.Gm.GetWinner());
        Assert.Equal(0, m_match.Gm.GetWinnerSeatNumber());
        Assert.False(m_match.Gm.FightingEnabled);
    }

    // A level score after the last round goes to sudden death, where the next tower to fall decides.
    [Fact]
    public void ATieAfterTheLastRoundGoesToSuddenDeathAndTheNextTowerDecides()
    {
        m_match.Chosen();
        // Makes this war the last round, so a tie cannot lead to another round.
        m_match.Gm.RoundNumber = m_match.Gm.NumberOfRounds;
        m_match.Enter(GameManager.State.War);
        FlagTower[] theirs = m_match.FlagTowers(m_match.Gods[1], 1);
        // One tower falls on each side, leaving the score level at 1 to 1.
        FlagTower[] ours = m_match.FlagTowers(m_match.Gods[0], 2);
        Engine.RunFrames(60);
        theirs[0].Die();
        ours[0].Die();
        // The war runs out its WarTime of 20 s before sudden death begins.
        float warLeft = m_match.RunUntil(GameManager.State.SuddenDeath, 30f);
        Engine.RunFrames(30);
        bool fighting = m_match.Gm.FightingEnabled;
        // The first tower to fall in sudden death is seat 0's, so god 1 wins.
        ours[1].Die();
        m_match.RunUntil(GameManager.State.Results, 10f);

        Assert.InRange(warLeft, 18f, 21f);
        Assert.True(fighting);
        Assert.Same(m_match.Gods[1], m_match.Gm.GetWinner());
    }

    // A seat invitation not answered within InvitationTime (+3 s grace) passes to the longest-waiting god.
    [Fact]
    public void UnansweredInvitationPassesToTheGodWaitingLongest()
    {
        GameManager gm = m_match.Gm;
        var late = new GameObject("God2").AddComponent<God>();
        typeof(God).GetMethod("_setGUID", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(late, new object[] { "god-2" });
        RALRENOR.GameStates.ActiveRoomState.Instance.Room.Gods.Add(late);
        for (int i = 0; i < 2; ++i)
        {
            TestArena.SetPrivate(m_match.Seat(i), "GodID", null); // the arena seats its gods; here they come in
            TestArena.SetPrivate(m_match.Gods[i], "m_seat", null);
        }
        m_match.Enter(GameManager.State.WaitingForArenaChoices);
        gm.OnGodAddedToRoom(m_match.Gods[0]);
        gm.OnGodAddedToRoom(m_match.Gods[1]);
        Engine.RunFrames(60);
        // Added a second after gods 0 and 1, so it queues behind them.
        gm.OnGodAddedToRoom(late);
        gm.GodAcceptedInvitationToPlay(m_match.Gods[0]);
        Engine.RunFrames(5);
        bool invitedBoth = m_match.Gm.GetGodInSeat(1) == m_match.Gods[1] && m_match.SeatField<bool>(1, "InvitationSent");
        // The invitation to god 1 must lapse within these frames; InvitationTime is 5 s, plus 3 s
        // of grace.
        Engine.RunFrames(7 * 60);
        God seat1AfterFirst = gm.GetGodInSeat(1);

        Assert.True(invitedBoth);
        Assert.Equal(God.GodState.WaitingToPlay, m_match.Gods[0].State);
        Assert.Same(m_match.Gods[0], gm.GetGodInSeat(0));
        Assert.Same(late, seat1AfterFirst);
        Assert.Equal(God.GodState.DecidingWhetherToPlay, late.State);
        Assert.Null(m_match.Gods[1].Seat);
        Assert.True(gm.GetPositionInQueue(m_match.Gods[1]) > 0);   // passed over, still queued
    }
}
