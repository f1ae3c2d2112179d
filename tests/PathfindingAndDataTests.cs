// Unit pathfinding (the backend a Unit picks by its keywords, UnityPathfinder, ImmoblePathFinder, PathUtil's path
// measures and snapping raycast, NavMeshPolyRegion clipped by the mesh) and card and stat data (CommonData's card
// lookups, ChooserWidgetElementData.GetStatsFromGoogleSheets, CardList.Create/Merge, DeckRepository, RuleHelper).
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.Rules;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class PathfindingAndDataTests
{
    public PathfindingAndDataTests()
    {
        // Each test starts from a reset engine, and the board tests also replace the nav mesh.
        Engine.Reset();
    }

    // One walkable 10 x 10 board at y = 0 around the origin.
    private static void Board()
    {
        // Removing all nav mesh data first keeps boards from earlier tests from overlapping; the
        // board covers x and z from -5 to 5 with no height.
        NavMesh.RemoveAllNavMeshData();
        NavMesh.AddNavMeshData(new NavMeshData(new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f))));
    }

    [Fact]
    public void UnitTakesTheImmobileBackendWhenItsKeywordsSaySoAndThenNeverMoves()
    {
        var arena = new UnitArena();
        // The two prefabs have identical stats; only the rooted one gets the immobile pathfinder
        // and the NoPathfinder keyword that makes the unit pick it.
        var walkerPrefab = arena.UnitPrefab<Giant>("Giant_Walker", UnitArena.Stats(20f, 2f));
        var rootedPrefab = arena.UnitPrefab<Giant>("Giant_Rooted", UnitArena.Stats(20f, 2f));
        rootedPrefab.gameObject.AddComponent<ImmoblePathFinder>();
        rootedPrefab.KeywordStats.NoPathfinder = true;
        // StartFighting lets the spawned units run their AI.
        arena.Arena.StartFighting();
        // Both units start at z = -3, 4 apart in x.
        Giant walker = arena.Spawned(0, walkerPrefab, new Vector3(-2, 0, -3));
        Giant rooted = arena.Spawned(0, rootedPrefab, new Vector3(2, 0, -3));
        // With no enemy about, each unit's own AI rests (and stops its path) on its load-balancing step, within 1/6 s.
        Engine.RunFrames(10);

        // The walker accepts the order and the rooted unit refuses it.
        bool walkerGoes = walker.PathMoveTo(new Vector3(-2, 0, 0));
        bool rootedGoes = rooted.PathMoveTo(new Vector3(2, 0, 0));
        // After 60 frames the walker is past z = -2.5, at least half a unit forward, while the
        // rooted unit is still at -3 to three decimals, with an empty path and the small agent
        // type.
        Engine.RunFrames(60);

        Assert.True(walkerGoes);
        Assert.False(rootedGoes);
        Assert.True(walker.GetPos().z > -2.5f);
        Assert.Equal(-3f, rooted.GetPos().z, 3);
        Assert.Empty(rooted.PathGetPath());
        Assert.Equal(UnityPathfinder.SMALL_AGENT_ID, rooted.PathAgentType());
    }

    [Fact]
    public void PathMeasuresWalkAlongTheCornersAndStopAtTheEnd()
    {
        // Legs of 3 along x and 4 along z give a length of 7, and a distance of 5 is 3 along the
        // first leg plus 2 along the second, giving (3, 0, 2).
        var corners = new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 0, 4) };
        // A repeated corner (a zero-length leg) is stepped over.
        var repeated = new[] { Vector3.zero, Vector3.zero, new Vector3(2, 0, 0) };

        Assert.Equal(7f, PathUtil.PathLength(corners), 4);
        Assert.Equal(new Vector3(3, 0, 2), PathUtil.PointAlongPath(corners, 5f));
        // T is a fraction of the whole length, so 0.5 of 7 is 3.5, which is half a unit up the
        // second leg.
        Assert.Equal(new Vector3(3, 0, 0.5f), PathUtil.PointAlongPathT(corners, 0.5f));
        // A distance beyond the end stops at the last corner.
        Assert.Equal(new Vector3(3, 0, 4), PathUtil.PointAlongPath(corners, 50f));
        Assert.Equal(new Vector3(1, 0, 0), PathUtil.PointAlongPath(repeated, 1f));
        // The widest corner lies 2.4 off the straight line from start to end.
        Assert.Equal(2.4f, PathUtil.Divergence(corners), 4);
        // The 2.4 is the corner's distance from the 5-long line from (0, 0, 0) to (3, 0, 4), 3 · 4
        // / 5; IsStraight holds under a limit of 2.5 and fails under 2.
        Assert.True(PathUtil.IsStraight(corners, 2.5f));
        Assert.False(PathUtil.IsStraight(corners, 2f));
        // With only a start and an end there is no corner in between, so the divergence is 0.
        Assert.Equal(0f, PathUtil.Divergence(new[] { Vector3.zero, new Vector3(5, 0, 5) }));
    }

    [Fact]
    public void RemainingPathStartsHereAndRunsOnFromTheTargetCornerOrIsNullOffThePath()
    {
        var path = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(2, 0, 1) };
        // here lies on the first leg, before the corner at (1, 0, 0).
        var here = new Vector3(0.5f, 0, 0.2f);

        // The remaining path is here followed by the target corner (index 2) and everything after
        // it, so the corner at (1, 0, 0) in between is dropped.
        Vector3[] rest = PathUtil.GetRemainingPath(here, new Vector3(1, 0, 1), path);

        Assert.Equal(new[] { here, new Vector3(1, 0, 1), new Vector3(2, 0, 1) }, rest);
        // A target that matches none of the corners gives null.
        Assert.Null(PathUtil.GetRemainingPath(here, new Vector3(5, 0, 5), path));
        // A point 0.01 from a corner does not match it, so the index is -1.
        Assert.Equal(-1, PathUtil.GetTargetIndex(new Vector3(1, 0, 0.01f), path));
    }

    [Fact]
    public void SnappingRaycastIsBlockedByTheEdgeAndByAnEndOffTheMesh()
    {
        Board();
        NavMeshHit hit;

        // The call returns false for this ray, which reaches its end across walkable mesh.
        bool clear = PathUtil.RALRENORNavMeshRaycast(Vector3.zero, new Vector3(3, 0.05f, 3), out hit, PathUtil.FilterSmallWalkable);
        Vector3 snapped = hit.position;
        // (8, 0, 0) lies past the board's edge at x = 5, so the ray is blocked.
        bool offMesh = PathUtil.RALRENORNavMeshRaycast(Vector3.zero, new Vector3(8, 0, 0), out hit, PathUtil.FilterSmallWalkable);
        // Only the slow area counts for the slow filter: the walkable board does not.
        bool slowOnly = PathUtil.RALRENORNavMeshRaycast(Vector3.zero, new Vector3(1, 0, 0), out hit, PathUtil.FilterSmallSlow);

        Assert.False(clear);
        // The hit position is the end point dropped from y = 0.05 onto the board at y = 0.
        Assert.Equal(new Vector3(3, 0, 3), snapped);
        Assert.True(offMesh);
        Assert.True(slowOnly);
    }

    [Fact]
    public void RegionAroundAPointIsClippedWhereTheMeshEnds()
    {
        Board();

        // 3 around (4, 0, 0): the board ends at x = 5, so the region does too.
        var region = new NavMeshPolyRegion(new Vector3(4, 0, 0), 3f, 16);

        // 4.9 is within the radius and on the board, and (2, 0, 1) is about 2.24 from the centre,
        // inside the radius of 3.
        Assert.True(region.IsPointInside(new Vector3(4.9f, 0, 0)));
        Assert.True(region.IsPointInside(new Vector3(2f, 0, 1f)));
        // 5.5 is within the radius but off the board, and (4, 0, 3.5) is on the board but 3.5 from
        // the centre, beyond 3.
        Assert.False(region.IsPointInside(new Vector3(5.5f, 0, 0)));
        Assert.False(region.IsPointInside(new Vector3(4f, 0, 3.5f)));
    }

    [Fact]
    public void NavMeshBackendWarpsOntoTheMeshAndRefusesOrdersWhileDisabled()
    {
        Board();
        var go = new GameObject("Mover");
        // The object stays inactive until the agent is assigned, so the pathfinder does not wake
        // up without it.
        go.SetActive(false);
        var agent = go.AddComponent<NavMeshAgent>();
        agent.speed = 2f;
        var pathfinder = go.AddComponent<UnityPathfinder>();
        pathfinder.Agent = agent;
        go.SetActive(true);

        // The warp lands at the board's height of y = 0, so the requested y of 0.3 is not kept.
        pathfinder.WarpTo(1f, 0.3f, 1f);
        Vector3 warped = go.transform.position;
        pathfinder.WarpTo(30f, 0f, 30f); // no mesh near: logged, stays put
        Vector3 afterBadWarp = go.transform.position;
        // While disabled, MoveTo refuses the order and returns false.
        pathfinder.Disable();
        bool orderedWhileDisabled = pathfinder.MoveTo(3f, 0f, 1f);
        pathfinder.Enable();
        bool ordered = pathfinder.MoveTo(3f, 0f, 1f);
        // At speed 2, ten frames move the agent past x = 1.1.
        Engine.RunFrames(10);
        bool movedAfterEnable = go.transform.position.x > 1.1f;
        // After Stop the position stays the same for ten more frames and IsStopped reports true.
        pathfinder.Stop();
        Vector3 stoppedAt = go.transform.position;
        Engine.RunFrames(10);

        Assert.Equal(new Vector3(1f, 0f, 1f), warped);
        Assert.Equal(warped, afterBadWarp);
        Assert.False(orderedWhileDisabled);
        Assert.True(ordered);
        Assert.True(movedAfterEnable);
        Assert.True(pathfinder.IsStopped());
        Assert.Equal(stoppedAt, go.transform.position);
    }

    // ---- card and stat data ----

    // A card as the game's data holds it: chooser element -> card data -> stats prefab (never woken).
    private static ChooserWidgetElement Card(CommonData common, CardName name, EntityType type, CardType cardType, out NetEntity prefab)
    {
        var prefabGo = new GameObject(name + "Prefab");
        prefabGo.SetActive(false);
        // Spell cards get a FireFromSkySpell with radius 1.5, and every other card gets a
        // StatusEffectTower.
        if (cardType == CardType.MajorSpell || cardType == CardType.MinorSpell)
        {
            var spell = prefabGo.AddComponent<FireFromSkySpell>();
            spell.SpellBattleStats = ScriptableObject.CreateInstance<SpellBattleStats>();
            spell.SpellBattleStats.Radius = 1.5f;
            prefab = spell;
        }
        else
        {
            var entity = prefabGo.AddComponent<StatusEffectTower>();
            entity.CardName = name;
            entity.AllBattleStats = ScriptableObject.CreateInstance<BattleStatLevels>();
            var stats = ScriptableObject.CreateInstance<UnitBattleStats>();
            // A max health of 30 plus the enum value gives each card's stats a distinct number
            // that the lookups can be checked against.
            stats.MaxHealth = 30f + (int)name;
            entity.AllBattleStats.BattleStats.Add(stats);
            entity.KeywordStats = ScriptableObject.CreateInstance<UnitKeywordStats>();
            prefab = entity;
        }
        var data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
        data.name = name.ToString();
        // The sheet name is the enum name; the sheet test keys its entries by the lower-case form.
        data.GoogleSheetsName = name.ToString();
        data.EntityType = type;
        data.CardType = cardType;
        data.EntityPrefabs = new[] { prefab };
        var elementGo = new GameObject(name + "Card");
        elementGo.SetActive(false);
        var element = elementGo.AddComponent<ChooserWidgetElement>();
        element.Data = data;
        // With a null common the card is built but not registered, which the sheet test needs.
        if (common != null)
        {
            common.AllCards.Add(element);
            common.EntityData.Add(data);
        }
        return element;
    }

    private static CommonData Common()
    {
        var common = ScriptableObject.CreateInstance<CommonData>();
        // Every list starts empty rather than null, so Card can add to them.
        common.EntityData = new List<ChooserWidgetElementData>();
        common.ExtraEntities = new List<Entity>();
        common.AllCards = new List<ChooserWidgetElement>();
        common.CardToEntityMap = new List<EntityType>();
        return common;
    }

    [Fact]
    public void CommonDataFindsEachCardItsStatsFormationAndSpellStatsByNameInAnyCase()
    {
        CommonData common = Common();
        NetEntity giant, fire;
        // The Giant card's type combines the Giant and Unit flags.
        Card(common, CardName.Giant, EntityType.Giant | EntityType.Unit, CardType.Unit, out giant);
        Card(common, CardName.FireFromSky, EntityType.None, CardType.MajorSpell, out fire);
        var formationGo = new GameObject("GiantFormation");
        Formation formation = formationGo.AddComponent<Formation>();
        // The formation is found through the card data's FormationPrefab, the object that carries
        // the Formation component.
        common.AllCards[0].Data.FormationPrefab = formationGo;

        // A lookup by the upper-case string finds the same card as a lookup by the enum value.
        ChooserWidgetElement byString = common.GetCardByName("GIANT");
        ChooserWidgetElement byName = common.GetCardByName(CardName.Giant);

        Assert.Same(common.AllCards[0], byString);
        Assert.Same(byString, byName);
        // The lower-case "giant" finds the prefab's first battle stats, whose max health is 30
        // plus the Giant value.
        Assert.Equal(30f + (int)CardName.Giant, common.GetBattleStats("giant").MaxHealth);
        Assert.Same(formation, common.GetFormation(CardName.Giant));
        Assert.Same(formation, common.GetFormation(byName.Data));
        // The spell card has no formation prefab, so its formation is null.
        Assert.Null(common.GetFormation(CardName.FireFromSky));
        Assert.Equal(1.5f, common.GetSpellStats(CardName.FireFromSky).Radius);
        // Warrior was never registered, and an unknown name returns null for stats as well.
        Assert.Null(common.GetCardByName(CardName.Warrior));
        Assert.Null(common.GetBattleStats("nobody"));
    }

    [Fact]
    public void SheetStatsFillTheCardDataAndAreKeptUntilSavedAgain()
    {
        var dataGo = new GameObject("GameplayDataManager");
        // The manager is inactive while Data is assigned, and is then activated.
        dataGo.SetActive(false);
        var manager = dataGo.AddComponent<GameplayDataManager>();
        manager.Data = Common();
        dataGo.SetActive(true);
        // The unit spawn cost is the string "6" and the spell cost the int 5; both end up as ints
        // on the card.
        var sheetGiant = new GoogleSheetDatabase.UnitBattleStats { SpawnCost = "6", UnlockLevel = 3, PopCap = 2, UnitAttackRange = 1.25f };
        var sheetFire = new GoogleSheetDatabase.SpellBattleStats { Spell = "FireFromSky", SpawnCost = 5, UnlockLevel = 4, Recharge = 9, StartCharged = true, Uses = 2, Radius = 3f };
        // The keys are the four stat table names, and entries are keyed by lower-case names:
        // "giant" with a list of levels and "firefromsky" with a single entry.
        GoogleSheetDatabase.ParseStatsFromJson(new Dictionary<string, object>
        {
            { GoogleSheetDatabase.UNIT_STAT_NAME, new Dictionary<string, List<GoogleSheetDatabase.UnitBattleStats>> { { "giant", new List<GoogleSheetDatabase.UnitBattleStats> { sheetGiant } } } },
            { GoogleSheetDatabase.TOWER_STAT_NAME, new Dictionary<string, List<GoogleSheetDatabase.UnitBattleStats>>() },
            { GoogleSheetDatabase.TRAP_STAT_NAME, new Dictionary<string, List<GoogleSheetDatabase.UnitBattleStats>>() },
            { GoogleSheetDatabase.SPELL_STAT_NAME, new Dictionary<string, GoogleSheetDatabase.SpellBattleStats> { { "firefromsky", sheetFire } } },
        });
        NetEntity prefab;
        // Built with a null common, so the card is not registered.
        ChooserWidgetElementData giant = Card(null, CardName.Giant, EntityType.Giant | EntityType.Unit, CardType.Unit, out prefab).Data;
        ChooserWidgetElementData fire = Card(null, CardName.FireFromSky, EntityType.None, CardType.MajorSpell, out prefab).Data;

        // With false the stats are filled only for a card that has none yet, so the second false
        // call keeps the changed cost, while true reads the sheet again and restores 6.
        giant.GetStatsFromGoogleSheets(false);
        fire.GetStatsFromGoogleSheets(false);
        giant.SpawnCost = 99;
        giant.GetStatsFromGoogleSheets(false); // already has its stats: kept as they are
        int keptCost = giant.SpawnCost;
        giant.GetStatsFromGoogleSheets(true);

        Assert.Equal(99, keptCost);
        Assert.Equal(6, giant.SpawnCost);
        Assert.Equal(3, giant.UnlockLevel);
        Assert.Equal(2, giant.MaxPopulation);
        // UnitAttackRange becomes Range for units and Radius becomes Range for the spell, while
        // Uses goes to LimitedUsesNum and Recharge to RechargeTime.
        Assert.Equal(1.25f, giant.Range);
        Assert.Equal(5, fire.SpawnCost);
        Assert.Equal(4, fire.UnlockLevel);
        Assert.Equal(9f, fire.RechargeTime);
        Assert.True(fire.StartCharged);
        Assert.Equal(2, fire.LimitedUsesNum);
        Assert.Equal(3f, fire.Range);
        Assert.Equal(0, fire.MaxPopulation); // spells have no pop cap
    }

    [Fact]
    public void CardListsSortCardsByTypeMergeWithoutDuplicatesAndComeByFaction()
    {
        CommonData common = Common();
        NetEntity prefab;
        ChooserWidgetElement giant = Card(common, CardName.Giant, EntityType.Giant | EntityType.Unit, CardType.Unit, out prefab);
        ChooserWidgetElement fire = Card(common, CardName.FireFromSky, EntityType.None, CardType.MajorSpell, out prefab);
        ChooserWidgetElement tower = Card(common, CardName.Cannon, EntityType.CannonTower | EntityType.Tower, CardType.Tower, out prefab);

        // Create sorts the named cards into lists by card type.
        CardList first = CardList.Create(new List<CardName> { CardName.Giant, CardName.FireFromSky }, common);
        CardList second = CardList.Create(new List<CardName> { CardName.Cannon, CardName.Giant }, common);
        // Merge keeps Giant only once, although both lists hold it.
        CardList merged = CardList.Merge(first, second);
        var repoGo = new GameObject("DeckRepository");
        // The repository stays inactive while its faction lists are set.
        repoGo.SetActive(false);
        var repo = repoGo.AddComponent<DeckRepository>();
        repo.HumanCardList = first;
        repo.UndeadCardList = second;
        // Clears Instance through its non-public setter before activation, and the asserts below
        // then reach this repository through Instance.
        typeof(DeckRepository).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        repoGo.SetActive(true);

        Assert.Equal(new[] { giant }, first.UnitCards);
        Assert.Equal(new[] { fire }, first.MajorSpellCards);
        Assert.Equal(new[] { tower }, second.TowerCards);
        Assert.Equal(new[] { giant }, merged.UnitCards);
        Assert.Equal(new[] { CardName.Cannon, CardName.Giant, CardName.FireFromSky }, merged.GetAllCardNames());
        // Undead maps to the second list; Neutral has no list, so the result is null.
        Assert.Same(second, DeckRepository.Instance.GetCardList(Faction.Undead));
        Assert.Null(DeckRepository.Instance.GetCardList(Faction.Neutral));
        // RuleHelper.GetCardType returns the card type set on each data object.
        Assert.Equal(CardType.Unit, RuleHelper.GetCardType(giant.Data));
        Assert.Equal(CardType.Tower, RuleHelper.GetCardType(tower.Data));
        Assert.Equal(CardType.MajorSpell, RuleHelper.GetCardType(fire.Data));
    }
}
