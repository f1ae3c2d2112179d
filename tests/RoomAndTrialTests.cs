// Join a friend's game (InRealmState.OnConnectedToMaster → ConnectToArena in the start's booted realm: only a
// friend status takes the connection into an arena; its launch path is MatchmakingTests'), versus
// (VersusMatchSettings.SetupAI and its card costs), the trials hub (the start's Trials page, TrialSelectState/
// TrialSelectController: the shipped trials in view order with their stars and medals, Play starts the trial's next
// match), the unit viewer (the start's unit viewer scene: UnitViewerState.OnSpawnChoiceMade, UnitViewerUnitSpawnPoint).
// The realm tests boot the start's scene to the main menu; the room they open is the start's room state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Units;
using SSTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// These tests go through process-wide statics (Photon, the unit viewer flag, the singletons),
/// which Dispose resets for the next test.
/// </summary>
public class RoomAndTrialTests : IDisposable
{
    private CleanBoot m_boot; // for the tests that boot the start's scene
    private GameState m_root;
    private InRealmState m_realm;
    private ActiveRoomState m_room;

    public void Dispose()
    {
        // Photon's state and the viewer flag are static and outlive the test.
        PhotonNetwork.ResetState();
        UnitViewerState.InUnitViewer = false;
        if (m_boot != null)
            m_boot.Dispose();
    }

    // ---- join a friend's game ----

    // Connecting from the menus (no friend status) leaves the realm where it is; a status without a known map or
    // stat version opens a neutral arena of stat version 0.
    [Fact]
    public void OnlyAFriendStatusTakesTheConnectionIntoAnArena()
    {
        BootToMainMenu();

        // This is a plain connect with no friend status, and the realm must still be current
        // afterwards.
        PhotonNetwork.ConnectUsingSettings(BootstrapMainUI.Instance.GameVersion);
        Engine.RunFrames(10);
        // Read before ConnectToArena, which is the call expected to switch states.
        GameState afterPlainConnect = m_root.CurrentSubState;
        // Atlantis is not a known map and no stat version is given, so the room falls back to
        // Neutral and version 0.
        m_realm.ConnectToArena(new FriendStatus { RoomName = "ODD", Map = "Atlantis" });
        Engine.Step();

        Assert.Same(m_realm, afterPlainConnect);
        Assert.Equal(Faction.Neutral, m_room.Room.Map);
        Assert.Equal(0, m_room.Room.StatVersion);
    }

    // ---- versus ----

    [Fact]
    public void VersusAgainstTheAiGivesItTheFactionDifficultyAndOnlyCardsUnlockedAtThePlayersLevel()
    {
        new TestArena();
        // Each card is (name, cost, unlock level). At player level 5 only Skeleton (unlocks at 3)
        // passes, and Lich (unlocks at 30) doesn't.
        CommonData common = Cards(("Skeleton", 2, 3), ("Lich", 6, 30));
        object profileData = TestArena.GetPrivate(PlayerProfile.CurrentPlayer, "m_profileData");
        // Sets the level through the profile's private data, so the unlock filter sees 5.
        profileData.GetType().GetField("Level").SetValue(profileData, 5);
        // The third argument decides whether SetupAI gives the AI the chosen faction. The
        // untouched AI below gets false and keeps another faction.
        var versus = new VersusMatchSettings(0.8f, Faction.Undead, true);
        ActiveRoomState.Instance.MatchSettings = versus;
        AIPlayer ai = Ai(common);
        AIPlayer untouched = Ai(common);

        versus.SetupAI(ai);
        new VersusMatchSettings(0.8f, Faction.Undead, false).SetupAI(untouched);

        Assert.Equal(Faction.Undead, ai.Faction);
        Assert.Equal(0.8f, ai.DynamicSkillLevel);
        Assert.Equal(new[] { CardName.Skeleton }, ai.Cards.Select(c => c.CardName).ToArray());
        Assert.NotEqual(Faction.Undead, untouched.Faction);
        Assert.Equal(6f, ActiveRoomState.Instance.GetSpawnCost(CardName.Lich, true)); // normal costs, for the AI too
        Assert.Equal(0, ActiveRoomState.Instance.GetHealthDelta(CardName.Lich, true));
        Assert.True(versus.EvictLoser);
        Assert.True(versus.DoChooseFaction);
    }

    // ---- trials hub ----

    [Fact]
    public void TrialListShowsTheTrialsInViewOrderWithTheirStarsAndPlayStartsTheTrialsNextMatch()
    {
        BootToMainMenu();
        TrialData war = Scene.TrialsData.Trials[0];
        // Seeds one result for the first trial's first match. That trial then shows 3/6 with a
        // medal, and Play starts Matches[1].
        TheTrialsInstance.Instance.Trials[0].MatchResults.Add(new RALRENOR.GameModes.Trials.MatchResult(war.Matches[0], 2, 0, 3, 100f));
        InputLines.Run("wait 100");
        InputLines.Run("click SinglePlayerButton");
        InputLines.Run("wait 60");
        InputLines.Run("click TrialsButton");
        InputLines.Run("wait 60");

        // Rows without a trial are dropped. Sibling order is the order on screen.
        TrialInfoController[] rows = UnityEngine.Object.FindObjectsOfType<TrialInfoController>().Where(r => r.Trial != null).OrderBy(r => r.transform.GetSiblingIndex()).ToArray();
        // Each row reads as title, star text, then " medal" if its medal shows and " closed" if
        // its button can't be pressed.
        string[] shown = rows.Select(r => r.Trial.TrialData.DevTitle + " " + r.ProgressTextField.text + (r.MedalImage.gameObject.activeSelf ? " medal" : "") + (r.ActionButton.interactable ? "" : " closed")).ToArray();
        InputLines.Run("click PlayTrialButton 1");

        Assert.Equal(new[] { "War 1 3/6 medal", "Orderly Destruction 1 0/6", "Kill the King 1 0/6", "War 2 0/3 closed" }, shown);
        Assert.Same(m_room, m_root.CurrentSubState);
        Assert.True(PhotonNetwork.offlineMode);
        Assert.Equal("trials", m_room.Room.Name);
        Assert.Equal(Faction.Undead, m_room.Room.Map); // the next match's table
        Assert.False(m_room.RoomExists);
        Assert.Same(TheTrialsInstance.Instance.Trials[0], TheTrialsInstance.Instance.CurrentTrial);
        Assert.Same(war.Matches[1], ((TheTrialsMatchSettings)m_room.MatchSettings).MatchData);
        Assert.IsType<WarGameMode>(m_room.MatchSettings.GameModeInstance);
    }

    // ---- unit viewer ----

    // In the start's unit viewer scene, a card cast on the table spawns for the local god, with LeftAlt held for the
    // viewer opponent god, and off the table for no one.
    [Fact]
    public void UnitViewerSpawnsTheChosenCardForTheOpponentWhileLeftAltIsHeld()
    {
        BootUnitViewer();

        // The first click spawns for the local god. The second, with LeftAlt held, spawns for the
        // viewer god. The third, off the table, spawns for no one.
        InputLines.Run("key 5");
        InputLines.Run("mouse 903 839");
        InputLines.Run("click");
        InputLines.Run("hold LeftAlt");
        InputLines.Run("mouse 902 938");
        InputLines.Run("click");
        InputLines.Run("mouse 900 10"); // off the table: nothing
        InputLines.Run("click");
        InputLines.Run("release LeftAlt");
        Engine.RunFrames(3);

        Unit[] units = UnityEngine.Object.FindObjectsOfType<Unit>();
        int forOpponent = units.Count(u => u.OwnerGod is ViewerGod);
        Assert.True(forOpponent > 0);
        // Both table clicks cast the same card, so each owner gets the same number of units.
        Assert.Equal(forOpponent, units.Count(u => u.OwnerGod == Player.LocalPlayer.God));
    }

    // The viewer's unit spawn points spawn their count at their level, invulnerable where the point says so.
    [Fact]
    public void UnitSpawnPointsSpawnLevelledAndInvulnerableUnits()
    {
        BootUnitViewer();

        InputLines.Run("click SpawnReaver");
        InputLines.Run("click SpawnHammerKnight");
        Engine.RunFrames(5);

        Reaver[] reavers = UnityEngine.Object.FindObjectsOfType<Reaver>();
        // One click on the Reaver point gives two units at level 1, both vulnerable. The
        // HammerKnight point makes its unit invulnerable.
        Assert.Equal(2, reavers.Length);
        Assert.All(reavers, u => Assert.Equal(1, (int)TestArena.GetPrivate(u, "m_level")));
        Assert.All(reavers, u => Assert.False(u.Modifiers.ForceInvulnerable));
        Assert.True(UnityEngine.Object.FindObjectsOfType<HammerKnight>().Single().Modifiers.ForceInvulnerable);
        Assert.All(reavers, u => Assert.Same(Player.LocalPlayer.God, u.OwnerGod));
    }

    // ---- helpers ----

    // The start's unit viewer scene, every card unlocked (start/unitviewer.init), in war.
    private void BootUnitViewer()
    {
        m_boot = new CleanBoot();
        UserInfo.Current.UnlockAll = true;
        m_root = UnitViewer.Build();
        Engine.RunFrames(200);
    }

    private void BootToMainMenu()
    {
        m_boot = new CleanBoot();
        m_root = m_boot.ReturningPlayerToMainMenu();
        // Fails early if the boot didn't end on the main menu, since the steps below start from
        // there.
        Assert.Equal("InRealmState/MainMenuState", Program.StatePath(m_root));
        m_realm = (InRealmState)m_root.CurrentSubState;
        m_room = Scene.Room;
    }

    // The cards (name, cost, unlock level) in the game's data, as GameplayDataManager holds them.
    private static CommonData Cards(params (string name, int cost, int unlock)[] cards)
    {
        var common = ScriptableObject.CreateInstance<CommonData>();
        common.EntityData = new List<ChooserWidgetElementData>();
        common.AllCards = new List<ChooserWidgetElement>();
        common.CardToEntityMap = new List<EntityType>();
        common.ExtraEntities = new List<Entity>();
        common.GameModeDatas = new Dictionary<GameMode, GameModeData> { { GameMode.War, ScriptableObject.CreateInstance<GameModeData>() } };
        foreach (var card in cards)
        {
            var data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
            data.GoogleSheetsName = card.name;
            data.SpawnCost = card.cost;
            data.UnlockLevel = card.unlock;
            data.EntityPrefabs = new NetEntity[0];
            var element = new GameObject(card.name).AddComponent<ChooserWidgetElement>();
            element.Data = data;
            common.EntityData.Add(data);
            common.AllCards.Add(element);
        }
        var manager = new GameObject("GameplayDataManager");
        // The component is added while the object is inactive, so its Awake is deferred until
        // activation, after Data is set.
        manager.SetActive(false);
        manager.AddComponent<GameplayDataManager>().Data = common;
        manager.SetActive(true);
        // AI code reads the same data through AIUtil.
        AIUtil.CommonData = common;
        var profile = PlayerProfile.CreateNew();
        // The CurrentPlayer setter is non-public, so it is invoked by reflection. This fresh
        // profile is the one whose level the test sets.
        typeof(PlayerProfile).GetProperty("CurrentPlayer").GetSetMethod(true).Invoke(null, new object[] { profile });
        return common;
    }

    // The AI god prefab's data: its difficulties, the faction's default deck (every card), its tactics and opponents.
    private static AIPlayer Ai(CommonData common)
    {
        var go = new GameObject("AI");
        // The object is never activated here, so AIPlayer's Awake doesn't run. SetupAI reads only
        // the fields set below.
        go.SetActive(false);
        AIPlayer ai = go.AddComponent<AIPlayer>();
        ai.DifficultyList = ScriptableObject.CreateInstance<DifficultyList>();
        // There are two difficulty entries, 0 and 1, and the 0.8 skill level lies between them.
        ai.DifficultyList.Infos = new[] { new DifficultyInfo { Difficulty = 0f }, new DifficultyInfo { Difficulty = 1f } };
        var deck = ScriptableObject.CreateInstance<CardList>();
        deck.UnitCards.AddRange(common.AllCards);
        // Only Undead has a default deck, and it holds every card. The player's unlock level
        // filters it.
        ai.DefaultCards = new List<AIPlayer.DefaultCardsForFaction> { new AIPlayer.DefaultCardsForFaction { Faction = Faction.Undead, Cards = deck } };
        ai.TacticsData = ScriptableObject.CreateInstance<AITacticsData>();
        ai.TacticsData.CommonData = common;
        ai.Opponents = ScriptableObject.CreateInstance<TrialOpponents>();
        ai.Opponents.Opponents = new[] { new TrialOpponents.Opponent { NameTerm = "AI_Name" } };
        return ai;
    }
}
