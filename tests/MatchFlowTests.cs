// J21, J23–J34 match flow: the master's GameManager driven frame by frame (GameManager.Update → _updateState) in the
// TowerArena of TowerTests, with what the match scene adds around it: the desktop HUD that shows the match info, the
// narrator and music, the versus match settings, the local player, two seats of two regions, the room properties
// the master keeps (C0, lb).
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

internal class MatchArena
{
    public readonly TowerArena Tower;
    public readonly GameManager Gm;
    public readonly GameModeData Mode;
    public God[] Gods { get { return Tower.Gods; } }
    public God Spectator;

    public MatchArena()
    {
        Tower = new TowerArena();
        Gm = GameManager.Instance;
        UnityEngine.Time.timeScale = 1f;

        var boot = new GameObject("Bootstrap");
        boot.SetActive(false);
        boot.AddComponent<BootstrapMainUI>().PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
        SetStatic(typeof(BootstrapMainUI), "Instance", boot.GetComponent<BootstrapMainUI>());

        var narrator = new GameObject("Narrator");
        narrator.AddComponent<Narrator>().AudioPlayer = TowerArena.Audio<RALRENOR.Audio.NarratorAudioPlayer>();
        new GameObject("Music").AddComponent<MusicManager>();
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
        data.SetActive(false);
        data.AddComponent<GameplayDataManager>().Data = common;
        data.SetActive(true);
        Gm.FactionInfoList = common.FactionInfoList;
        Gm.Rewards = ScriptableObject.CreateInstance<XpRewards>();
        TowerArena.SetPrivate(RALRENOR.GameStates.ActiveRoomState.Instance, "m_matchSettings", new VersusMatchSettings());
        RALRENOR.GameStates.ActiveRoomState.Instance.Room.Joined = true;

        var profile = PlayerProfile.CreateNew();
        typeof(PlayerProfile).GetProperty("CurrentPlayer").GetSetMethod(true).Invoke(null, new object[] { profile });
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "C0", 0 }, { "lb", JsonUtility.ToJson(new Leaderboard()) } });

        TowerArena.LocalPlayer();
        // The master's own god watches from the spectators (its seat scroll pages are not built here).
        Spectator = new GameObject("Spectator").AddComponent<God>();
        TowerArena.SetPrivate(Spectator, "GodID", "god-spectator");
        TowerArena.SetPrivate(Spectator, "m_isLocalPlayer", true);
        TowerArena.SetPrivate(Player.LocalPlayer, "m_god", Spectator);
        TowerArena.SetPrivate(Player.LocalPlayer, "m_state", Player.PlayerState.Spectating);

        var seats = new Seat[2];
        for (int s = 0; s < 2; ++s)
        {
            seats[s] = Gods[s].Seat;
            // The master client plays in seat 0; the other god's owner is a remote player not known here.
            Gods[s].gameObject.AddComponent<PhotonView>().ownerId = s == 0 ? PhotonNetwork.player.ID : 0;
            seats[s].Scroll = SeatScroll();
            seats[s].Regions = new Region[2];
            for (int r = 0; r < 2; ++r)
            {
                Region region = new GameObject("Seat" + s + "Region" + r).AddComponent<Region>();
                region.ID = 10 + s * 2 + r;
                region.FlagLocation = new GameObject("Flag").transform;
                region.FlagLocation.position = new Vector3(r * 4f - 2f, 0f, s == 0 ? -6f : 6f);
                seats[s].Regions[r] = region;
            }
        }
        TowerArena.SetPrivate(Gm, "m_seats", seats);
        Gm.InvitationTime = 5f;
        Gm.PrepareForWarTime = 10f;
        Gm.WarTime = 20f;
        Gm.MaxMagic = 10f;
        Gm.InitialMagicPool = 2f;
        Gm.FillrateCheckpoints.Add(new MagicFillrateCheckpoint { Round = 0, FillRate = 1f, ElapsedSeconds = 0f });
        Gm.FillrateCheckpoints.Add(new MagicFillrateCheckpoint { Round = 0, FillRate = 3f, ElapsedSeconds = 5f });
        Gm.FillrateCheckpoints.Add(new MagicFillrateCheckpoint { Round = 1, FillRate = 2f, ElapsedSeconds = 0f });
        Invoke("_initMagicFillRates");
    }

    public static void SetStatic(Type type, string property, object value)
    {
        type.GetProperty(property, BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new[] { value });
    }

    // The desktop HUD, asleep as the scene holds it before a room is entered.
    private static void Hud()
    {
        var go = new GameObject("HUD");
        go.SetActive(false);
        HUDController hud = go.AddComponent<HUDController>();
        hud.StateInfoText = Child<TextMeshProUGUI>("StateInfo", go);
        hud.TimerText = Child<TextMeshProUGUI>("Timer", go);
        hud.TopUI = new GameObject("TopUI");
        hud.Seat0Towers = new TowerTrackerUI[0];
        hud.Seat1Towers = new TowerTrackerUI[0];
        hud.RoundStatusMessage = Child<Image>("RoundStatus", go);
        hud.RoundStatusMessage.gameObject.AddComponent<Animator>();
        hud.MatchInfoMessageKeys = new Dictionary<MatchInfoText.Message, string>();
        hud.FactionMessageParent = Child<Animator>("FactionMessage", go).gameObject;
        hud.LeftFactionMessage = Child<Image>("Left", go);
        hud.RightFactionMessage = Child<Image>("Right", go);
        hud.VSMessage = Child<Image>("VS", go);
        hud.ButtonReady = Child<Toggle>("Ready", Child<Animator>("ReadyHand", go).gameObject);
        hud.ReadyButtonText = Child<TextMeshProUGUI>("ReadyText", go);
        hud.LeftName = Child<TextMeshProUGUI>("LeftName", go);
        hud.RightName = Child<TextMeshProUGUI>("RightName", go);
        hud.StateInfoIcon = Child<Image>("StateIcon", go);
        hud.StateInfoIcons = new Dictionary<GameManager.State, Sprite>();
        typeof(HUDController).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, hud);
    }

    // A seat's scroll as the main one is laid out in the start scene.
    private static PaperScroll SeatScroll()
    {
        var go = new GameObject("SeatScroll");
        go.SetActive(false);
        PaperScroll scroll = go.AddComponent<PaperScroll>();
        scroll.PaperScrollAnimator = go.AddComponent<Animator>();
        scroll.PaperScrollAnimator.runtimeAnimatorController = (RuntimeAnimatorController)typeof(Scene).GetMethod("PaperScrollAnimations", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        Child<SkinnedMeshRenderer>("ScrollMesh", go).sharedMaterial = new Material(Shader.Find("Standard"));
        Canvas canvas = Child<Canvas>("Canvas", go);
        scroll.CanvasGroup = canvas.gameObject.AddComponent<CanvasGroup>();
        scroll.CurvedUISettings = canvas.gameObject.AddComponent<CurvedUI.CurvedUISettings>();
        scroll.ScrollSnap = Child<UnityEngine.UI.Extensions.HorizontalScrollSnap>("Pages", canvas.gameObject);
        go.SetActive(true);
        return scroll;
    }

    private static T Child<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    public object Invoke(string method, params object[] args)
    {
        return typeof(GameManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Gm, args);
    }

    public object Seat(int i)
    {
        return ((Array)TowerArena.GetPrivate(Gm, "m_playingGods")).GetValue(i);
    }

    public T SeatField<T>(int i, string field)
    {
        return (T)TowerArena.GetPrivate(Seat(i), field);
    }

    // Both gods seated, invitations accepted, as the master has it once players sat down.
    public void Seated()
    {
        for (int i = 0; i < 2; ++i)
        {
            TowerArena.SetPrivate(Seat(i), "GodID", Gods[i].GodID);
            TowerArena.SetPrivate(Seat(i), "AcceptedInvitationToPlay", true);
        }
    }

    // The state the master is in (or is about to enter next frame).
    public GameManager.State State()
    {
        var pend = (GameManager.State)TowerArena.GetPrivate(Gm, "m_pendState");
        return pend != GameManager.State.INVALID ? pend : Gm.GameState;
    }

    public void Enter(GameManager.State state)
    {
        Invoke("_switchState", state, true);
        Gm.enabled = true;
        Engine.Step();
    }

    // Steps frames until the state (pending or current) is the one asked for; returns the seconds it took.
    public float RunUntil(GameManager.State state, float maxSeconds = 60f)
    {
        float start = UnityEngine.Time.time;
        Gm.enabled = true;
        while (State() != state)
        {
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

    // J23 + J25: from the faction choices, through the master-client check and the faction display, to the round and the war.
    [Fact]
    public void MatchStepsFromFactionChoicesThroughItsTimedStatesIntoWar()
    {
        m_match.Seated();
        m_match.Enter(GameManager.State.WaitingForFactionChoices);
        GameManager gm = m_match.Gm;
        gm.FactionChosenForGod(m_match.Gods[0], m_match.Gods[0].Seat, Faction.Undead);
        Engine.RunFrames(3);
        GameManager.State oneChosen = m_match.State();
        gm.FactionChosenForGod(m_match.Gods[1], m_match.Gods[1].Seat, Faction.Demon);

        var steps = new List<GameManager.State>();
        var times = new List<float>();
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
}
