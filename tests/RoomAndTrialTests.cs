// J18 join a friend's game (InRealmState.OnConnectedToMaster → ConnectToArena in the start's booted realm: only a
// friend status takes the connection into an arena; its launch path is MatchmakingTests'), J84 versus
// (VersusMatchSettings.SetupAI and its card costs), J86 trials hub (the start's Trials page, TrialSelectState/
// TrialSelectController: the shipped trials in view order with their stars and medals, Play starts the trial's next
// match), J90 unit viewer (UnitViewerState.OnSpawnChoiceMade, UnitViewerUnitSpawnPoint).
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

public class RoomAndTrialTests : IDisposable
{
    private CleanBoot m_boot; // for the tests that boot the start's scene
    private GameState m_root;
    private InRealmState m_realm;
    private ActiveRoomState m_room;

    public void Dispose()
    {
        PhotonNetwork.ResetState();
        if (m_boot != null)
            m_boot.Dispose();
    }

    // ---- J18: join a friend's game ----

    // Connecting from the menus (no friend status) leaves the realm where it is; a status without a known map or
    // stat version opens a neutral arena of stat version 0.
    [Fact]
    public void OnlyAFriendStatusTakesTheConnectionIntoAnArena()
    {
        BootToMainMenu();

        PhotonNetwork.ConnectUsingSettings(BootstrapMainUI.Instance.GameVersion);
        Engine.RunFrames(10);
        GameState afterPlainConnect = m_root.CurrentSubState;
        m_realm.ConnectToArena(new FriendStatus { RoomName = "ODD", Map = "Atlantis" });
        Engine.Step();

        Assert.Same(m_realm, afterPlainConnect);
        Assert.Equal(Faction.Neutral, m_room.Room.Map);
        Assert.Equal(0, m_room.Room.StatVersion);
    }

    // ---- J84: versus ----

    [Fact]
    public void VersusAgainstTheAiGivesItTheFactionDifficultyAndOnlyCardsUnlockedAtThePlayersLevel()
    {
        new TestArena();
        CommonData common = Cards(("Skeleton", 2, 3), ("Lich", 6, 30));
        object profileData = TestArena.GetPrivate(PlayerProfile.CurrentPlayer, "m_profileData");
        profileData.GetType().GetField("Level").SetValue(profileData, 5);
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

    // ---- J86: trials hub ----

    [Fact]
    public void TrialListShowsTheTrialsInViewOrderWithTheirStarsAndPlayStartsTheTrialsNextMatch()
    {
        BootToMainMenu();
        TrialData war = Scene.TrialsData.Trials[0];
        TheTrialsInstance.Instance.Trials[0].MatchResults.Add(new RALRENOR.GameModes.Trials.MatchResult(war.Matches[0], 2, 0, 3, 100f));
        InputLines.Run("wait 100");
        InputLines.Run("click SinglePlayerButton");
        InputLines.Run("wait 60");
        InputLines.Run("click TrialsButton");
        InputLines.Run("wait 60");

        TrialInfoController[] rows = UnityEngine.Object.FindObjectsOfType<TrialInfoController>().Where(r => r.Trial != null).OrderBy(r => r.transform.GetSiblingIndex()).ToArray();
        string[] shown = rows.Select(r => r.Trial.TrialData.DevTitle + " " + r.ProgressTextField.text + (r.MedalImage.gameObject.activeSelf ? " medal" : "") + (r.ActionButton.interactable ? "" : " closed")).ToArray();
        rows[0].ActionButton.onClick.Invoke();
        Engine.Step();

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

    // ---- J90: unit viewer ----

    [Fact]
    public void UnitViewerSpawnsTheChosenCardForTheOpponentWhileLeftAltIsHeld()
    {
        var arena = new UnitArena();
        UnitKindsTests.Formations("Pair", Vector3.zero, Vector3.right);
        Towers(arena);
        Region region = RegionUnder(new Vector3(0f, 0f, 3f));
        Giant prefab = arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 2f));
        var card = new GameObject("card_giant").AddComponent<ChooserWidgetElement>();
        card.Data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
        card.Data.EntityType = EntityType.Unit;
        card.Data.EntityPrefabs = new NetEntity[] { prefab };
        card.Data.NumUnits = 2;
        var viewerGo = new GameObject("UnitViewer");
        viewerGo.SetActive(false);
        UnitViewerState viewer = viewerGo.AddComponent<UnitViewerState>();

        viewer.OnSpawnChoiceMade(new Vector3(0f, 0f, 3f), card);
        Input.SimulateKeyDown(KeyCode.LeftAlt);
        viewer.OnSpawnChoiceMade(new Vector3(0f, 0f, 3f), card);
        viewer.OnSpawnChoiceMade(new Vector3(0f, 0f, 30f), card); // off the regions: nothing
        Input.SimulateKeyUp(KeyCode.LeftAlt);
        Engine.RunFrames(3);

        Assert.NotNull(region);
        Assert.Equal(2, EntityManager.Instance.GetEntitiesOfGod(arena.Gods(1), EntityType.Unit).Count());
        Assert.Equal(2, EntityManager.Instance.GetEntitiesOfGod(arena.Gods(0), EntityType.Unit).Count());
    }

    // A unit spawn point spawns its count for its team's god after its delay, at its level and invulnerable, and
    // again every RepeatTime.
    [Fact]
    public void UnitSpawnPointSpawnsLevelledInvulnerableUnitsAndRepeats()
    {
        var arena = new UnitArena();
        UnitKindsTests.Formations("Pair", Vector3.zero, Vector3.right);
        Towers(arena);
        Giant prefab = arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 2f));
        prefab.AllBattleStats.BattleStats.Add(UnitArena.Stats(30f, 2f));
        prefab.AllBattleStats.BattleStats.Add(UnitArena.Stats(40f, 2f));
        var go = new GameObject("SpawnPoint");
        go.SetActive(false);
        var point = go.AddComponent<UnitViewerUnitSpawnPoint>();
        point.Team = TeamColor.Red;
        point.UnitPrefab = prefab;
        point.NumToSpawn = 2;
        point.Delay = 0.5f;
        point.ShouldRepeat = true;
        point.RepeatTime = 1f;
        point.ForceLevel = 2;
        point.Invulnerable = true;
        go.SetActive(true);

        point.Enable();
        Engine.RunFrames(20);
        int beforeDelay = EntityManager.Instance.GetEntitiesOfGod(arena.Gods(0), EntityType.Unit).Count();
        Engine.RunFrames(10);
        Unit[] first = EntityManager.Instance.GetEntitiesOfGod(arena.Gods(0), EntityType.Unit).Cast<Unit>().ToArray();
        Engine.RunFrames(55);

        Assert.Same(arena.Gods(0), point.m_owner); // Red: the local god's opponent
        Assert.Equal(0, beforeDelay);
        Assert.Equal(2, first.Length);
        Assert.All(first, u => Assert.Equal(2, (int)TestArena.GetPrivate(u, "m_level")));
        Assert.All(first, u => Assert.Equal(40f, u.Health));
        Assert.All(first, u => Assert.True(u.Modifiers.ForceInvulnerable));
        Assert.Equal(4, EntityManager.Instance.GetEntitiesOfGod(arena.Gods(0), EntityType.Unit).Count());
    }

    // ---- helpers ----

    private void BootToMainMenu()
    {
        m_boot = new CleanBoot();
        m_root = m_boot.ReturningPlayerToMainMenu();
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
        manager.SetActive(false);
        manager.AddComponent<GameplayDataManager>().Data = common;
        manager.SetActive(true);
        AIUtil.CommonData = common;
        var profile = PlayerProfile.CreateNew();
        typeof(PlayerProfile).GetProperty("CurrentPlayer").GetSetMethod(true).Invoke(null, new object[] { profile });
        return common;
    }

    // The AI god prefab's data: its difficulties, the faction's default deck (every card), its tactics and opponents.
    private static AIPlayer Ai(CommonData common)
    {
        var go = new GameObject("AI");
        go.SetActive(false);
        AIPlayer ai = go.AddComponent<AIPlayer>();
        ai.DifficultyList = ScriptableObject.CreateInstance<DifficultyList>();
        ai.DifficultyList.Infos = new[] { new DifficultyInfo { Difficulty = 0f }, new DifficultyInfo { Difficulty = 1f } };
        var deck = ScriptableObject.CreateInstance<CardList>();
        deck.UnitCards.AddRange(common.AllCards);
        ai.DefaultCards = new List<AIPlayer.DefaultCardsForFaction> { new AIPlayer.DefaultCardsForFaction { Faction = Faction.Undead, Cards = deck } };
        ai.TacticsData = ScriptableObject.CreateInstance<AITacticsData>();
        ai.TacticsData.CommonData = common;
        ai.Opponents = ScriptableObject.CreateInstance<TrialOpponents>();
        ai.Opponents.Opponents = new[] { new TrialOpponents.Opponent { NameTerm = "AI_Name" } };
        return ai;
    }

    // Both gods' entity lists, as a table with their towers has them (the formation spawn looks up the enemy's
    // nearest entities; the towers themselves would need the path tables this arena lacks).
    private static void Towers(UnitArena arena)
    {
        TestArena.SetPrivate(EntityManager.Instance, "m_entitiesPerGod", new[] { new List<Entity>(), new List<Entity>() });
        var parents = (Dictionary<God, GameObject>)TestArena.GetPrivate(EntityManager.Instance, "m_godParentGOs");
        for (int i = 0; i < 2; ++i)
        {
            parents[arena.Gods(i)] = new GameObject("EntityManager_God_" + i);
            parents[arena.Gods(i)].transform.SetParent(EntityManager.Instance.transform, false);
        }
    }

    // A region's ground under the point, on the layer RegionManager looks for.
    private static Region RegionUnder(Vector3 point)
    {
        Region region = UnityEngine.Object.FindObjectsOfType<Region>().Single(r => r.ID == 1);
        region.gameObject.layer = 10;
        var ground = region.gameObject.AddComponent<BoxCollider>();
        ground.size = new Vector3(10f, 0.1f, 10f);
        region.transform.position = point;
        RegionManager.Instance.RegionLayer = 1 << 10;
        return RegionManager.Instance.GetRegionUnderPoint(point);
    }
}
