// The game-to-AI model (GameRegionManager, AITactics._createTestEntities), the AI action list (CreateDefaultList,
// CalculateActions, GetBestAction and its weighting wrappers), map tactics (spawnable front-line points, safe distance),
// and attack and defence by simulation (AttackBattleSimAction / DefenseBattleSimAction.Calculate).
// The table: a 4 m square (grid -4..4 at 0.5 m), the human owns the near half (z < 0.25), the AI the far half.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.AI.Sim;
using RALRENOR.Rules;
using RALRENOR.Units.Data;
using UnityEngine;
using Xunit;

// An action list as the weighting wrappers see it: plain actions with their own weights.
internal class FixedActionList : IAIActionList
{
    /// <summary>
    /// The actions are copied into a new list, and each weight is the action's own Weight, with no
    /// adjustment.
    /// </summary>
    public FixedActionList(params IAIAction[] actions) { Actions = new List<IAIAction>(actions); }
    public List<IAIAction> Actions { get; }
    public int NumActions { get { return Actions.Count; } }
    public float GetActionWeight(int actionIndex) { return Actions[actionIndex].Weight; }
    public int GetActionIndex(IAIAction action) { return Actions.IndexOf(action); }
    /// <summary>
    /// No choice is made here and uses are not recorded, so in the tests any picking and
    /// use-weighting come from the wrappers placed around this list.
    /// </summary>
    public IAIAction GetBestAction(float skillLevel) { return null; }
    public void OnDrawGizmos() { }
    public void OnDoAction(IAIAction a) { }
}

// The AI's table as the AI tests build it: its pools, the common data (every card a unit of radius 0.1 that targets
// units and towers), the tactics data with two flat difficulties, the AI map of a 4 m square grid (-4..4 at 0.5 m) and
// two test gods facing each other, the AI in seat 1.
public abstract class AiTable
{
    /// <summary>
    /// Grid cells run from -4 to 4, nine per axis. At 0.5 m each that is -2 m to 2 m, the 4 m
    /// square.
    /// </summary>
    protected const int HalfGrid = 4;

    protected readonly CommonData m_common;
    protected readonly AITacticsData m_data;
    protected readonly AIMapData m_map;
    protected readonly AIMap m_aiMap;
    protected readonly TestEntityManager m_entities = new TestEntityManager();
    protected readonly TestGod m_ai;
    protected readonly TestGod m_human;

    protected AiTable()
    {
        Engine.Reset();
        Arena.AICacheAsset();

        m_common = ScriptableObject.CreateInstance<CommonData>();
        m_common.CardToEntityMap = new List<EntityType>();
        m_common.ExtraEntities = new List<Entity>();
        m_common.AllCards = new List<ChooserWidgetElement>();
        m_common.EntityData = new List<ChooserWidgetElementData>();
        m_common.BattleSimInfo = ScriptableObject.CreateInstance<BattleSimInfo>();
        m_common.BattleSimInfo.EntityInfos = new List<EntityInfo>();
        var extra = ScriptableObject.CreateInstance<EntityExtraDataList>();
        extra.Data = new List<EntityExtraData>();
        // One entry per card except Invalid. Each card starts as a Unit of radius 0.1 that targets
        // both units and towers; Card overwrites the entity type of the cards a test uses.
        foreach (CardName card in Enum.GetValues(typeof(CardName)))
        {
            if (card == CardName.Invalid) continue;
            m_common.CardToEntityMap.Add(EntityType.Unit);
            m_common.BattleSimInfo.EntityInfos.Add(new EntityInfo { CardName = card, Radius = 0.1f, TargetsUnits = true, TargetsTowers = true });
            extra.Data.Add(new EntityExtraData { CardNameForRef = card });
        }
        AIUtil.CommonData = m_common;

        var difficulty = ScriptableObject.CreateInstance<DifficultyList>();
        // Two difficulties at 0 and 1, each with no AI noise and no disabled actions.
        difficulty.Infos = new[] { new DifficultyInfo { Difficulty = 0, MaxAiNoise = 0, DisabledActions = new List<ActionType>() }, new DifficultyInfo { Difficulty = 1, MaxAiNoise = 0, DisabledActions = new List<ActionType>() } };
        m_data = ScriptableObject.CreateInstance<AITacticsData>();
        m_data.CommonData = m_common;
        m_data.EntityExtraData = extra;
        m_data.DifficultyList = difficulty;
        m_data.BattleSimData = new BattleSimData();
        m_data.FactionInfos = new List<AITacticsData.FactionInfo>();
        m_data.WeakUnits = new List<CardName>();
        m_data.IgnoreSpawnTime = new List<CardName>();
        m_data.BrainOptions = ScriptableObject.CreateInstance<AIBrainOptions>();
        // No placement jitter, so the positions the AI chooses can be compared exactly, as the
        // defence test does with the menace's position.
        m_data.PlacementJitter = 0f;

        m_map = ScriptableObject.CreateInstance<AIMapData>();
        m_map.GridSize = 0.5f;
        m_map.GridCount = HalfGrid;
        // Unity calls OnValidate by itself only in the editor, so it is called here after the grid
        // size and count are set.
        m_map.OnValidate();
        var mapGo = new GameObject("AIMap");
        // The GameObject is made inactive before AIMap is added, so Unity does not run AIMap's
        // Awake before AIMapData is assigned.
        mapGo.SetActive(false);
        m_aiMap = mapGo.AddComponent<AIMap>();
        m_aiMap.AIMapData = m_map;

        // The AI takes seat 1 and AIPlayer.AIGodID. The opponents can only be linked after both
        // gods exist.
        m_ai = new TestGod(m_entities, new CardCosts()) { SeatNumber = 1, ID = AIPlayer.AIGodID, IsAI = true, Cards = new List<ChooserWidgetElementData>() };
        m_human = new TestGod(m_entities, new CardCosts()) { SeatNumber = 0, ID = "human", Cards = new List<ChooserWidgetElementData>() };
        m_ai.Opponent = m_human;
        m_human.Opponent = m_ai;
    }
}

public class AiActionTests : AiTable
{
    /// <summary>
    /// 1 &lt;&lt; 14 is 16384, the layer mask named in the comment.
    /// </summary>
    private const int RegionLayer = 14; // GameRegionManager looks for regions on layer mask 16384

    private readonly Region[] m_regions = new Region[2];

    public AiActionTests()
    {
        // Both sides start with 10 mana and fill at 1 per second, so the cards here are affordable
        // at once.
        m_ai.MagicPool = m_human.MagicPool = 10f;
        m_ai.MagicFillRate = m_human.MagicFillRate = 1f;

        // z from -2.5 to 0.25 for the human and from 0.25 to 2.5 for the AI. The two boxes meet at
        // the 0.25 line, and 5 m of width covers the whole 4 m table.
        m_regions[0] = Region("HumanRegion", 0, -1.125f, 2.75f, m_human);
        m_regions[1] = Region("AiRegion", 1, 1.375f, 2.25f, m_ai);
    }

    /// <summary>
    /// Each region is a 5 × 1 × depth box collider on the region layer, centred on x 0.
    /// </summary>
    private Region Region(string name, int id, float centerZ, float depth, IRegionOwner owner)
    {
        var go = new GameObject(name);
        go.layer = RegionLayer;
        var box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 0, centerZ);
        box.size = new Vector3(5f, 1f, depth);
        var region = go.AddComponent<Region>();
        region.ID = id;
        region.OwnerGod = owner;
        return region;
    }

    private static UnitBattleStats Stats(float health, float damage, float speed = 1f, float range = 0.6f)
    {
        var s = ScriptableObject.CreateInstance<UnitBattleStats>();
        s.GoogleSheetUnitName = "unit";
        s.MaxHealth = s.StartHealth = health;
        s.UnitAttackStrengthMin = s.UnitAttackStrengthMax = damage;
        s.TimeBetweenAttacksMin = s.TimeBetweenAttacksMax = 0.5f;
        s.TimeToFirstAttacksMin = s.TimeToFirstAttacksMax = 0.2f;
        s.UnitAttackMaxRange = range;
        s.UnitEngagementRange = 3f;
        s.MinSpeed = s.MaxSpeed = speed;
        return s;
    }

    // A card as the game's data holds it: chooser element → card data → stats prefab (an entity, never woken).
    private ChooserWidgetElementData Card(CardName card, EntityType type, CardType cardType, UnitBattleStats stats, bool menace = false)
    {
        // The prefab stays inactive, so its components are never woken; the AI reads their data
        // only.
        var prefabGo = new GameObject(card + "Prefab");
        prefabGo.SetActive(false);
        NetEntity prefab;
        // A major spell gets a FireFromSkySpell of radius 1 and unit damage 5, and stats is not
        // used. Any other card gets a StatusEffectTower with the given stats as its only level.
        if (cardType == CardType.MajorSpell)
        {
            var spell = prefabGo.AddComponent<FireFromSkySpell>();
            spell.SpellBattleStats = ScriptableObject.CreateInstance<SpellBattleStats>();
            spell.SpellBattleStats.Radius = 1f;
            spell.SpellBattleStats.UnitDamage = 5f;
            prefab = spell;
        }
        else
        {
            var entity = prefabGo.AddComponent<StatusEffectTower>();
            entity.CardName = card;
            entity.AllBattleStats = ScriptableObject.CreateInstance<BattleStatLevels>();
            entity.AllBattleStats.BattleStats.Add(stats);
            entity.KeywordStats = ScriptableObject.CreateInstance<UnitKeywordStats>();
            entity.KeywordStats.Menace = menace;
            prefab = entity;
        }
        var data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
        data.GoogleSheetsName = card.ToString();
        data.EntityType = type;
        data.CardType = cardType;
        data.NumUnits = 1;
        data.StartCharged = true;
        data.EntityPrefabs = new[] { prefab };
        var elementGo = new GameObject(card + "Card");
        elementGo.SetActive(false);
        var element = elementGo.AddComponent<ChooserWidgetElement>();
        element.Data = data;
        m_common.AllCards.Add(element);
        // Replaces the card's default Unit entry with the given type, using the enum value as the
        // index.
        m_common.CardToEntityMap[(int)card] = type;
        return data;
    }

    private void Hand(TestGod god, params ChooserWidgetElementData[] cards)
    {
        god.Cards.AddRange(cards);
        // Card instances are built from the god's whole card list after the new cards are
        // appended.
        god.CardInstanceList.AddCards(god.Cards, god.ChooserWidgetProvider);
    }

    private TestEntity Place(TestGod owner, CardName card, Vector3 position)
    {
        // The entity comes from the main test pool and is registered under its owner, so the
        // tactics see it as the owner's.
        var entity = TestEntity.Create(card, position, owner, AICache.MainTestEntityPool);
        m_entities.AddEntity(owner, entity);
        return entity;
    }

    private AITactics Tactics()
    {
        // Init runs here, so every Card call of a test must come before Tactics, as each test
        // orders it.
        m_common.Init();
        var paths = BakePathFinder();
        var regions = new GameRegionManager(m_aiMap, paths);
        // The single path finder is passed for three of the constructor's path-related slots. The
        // region manager is built from the same tables.
        return new AITactics(m_map, m_ai, m_entities, paths, regions, paths, paths, m_data, null);
    }

    // The baked path tables of an open table: every cell sees every other, paths run straight.
    private StaticPathFinder BakePathFinder()
    {
        // Cell (x, z) is stored at (x + size/2) + (z + size/2) × size, shifting the -4..4 cells
        // into the middle of the map array.
        const int size = StaticPathFinder.MAP_SIZE;
        var data = new MapPathData();
        var cells = new List<VectorI2>();
        for (int x = -HalfGrid; x <= HalfGrid; x++)
            for (int z = -HalfGrid; z <= HalfGrid; z++)
                cells.Add(new VectorI2(x, z));
        var points = new List<StaticPathFinder.SerializableVector3>();
        foreach (var c in cells)
        {
            // Position is the cell's index in points, so SerializedVector3s[Position] is its world
            // point.
            data.Grid[(c.X + size / 2) + (c.Y + size / 2) * size] = new MapPathData.GridInfo { Position = (ushort)points.Count };
            points.Add(new StaticPathFinder.SerializableVector3(m_map.GridToWorld(c)));
        }
        foreach (var a in cells)
        {
            var info = data.Grid[(a.X + size / 2) + (a.Y + size / 2) * size];
            foreach (var b in cells)
            {
                int to = (b.X + size / 2) + (b.Y + size / 2) * size;
                // Each path is stored as a count of 2 followed by the start and end point indices.
                // PathTo keeps where it begins in Paths, and the length is packed into a byte.
                info.PathTo[to] = (ushort)info.Paths.Count;
                info.Paths.Add(2);
                info.Paths.Add(info.Position);
                info.Paths.Add(data.Grid[to].Position);
                info.PathLength[to] = (byte)AIUtil.PackU8(Vector3.Distance(m_map.GridToWorld(a), m_map.GridToWorld(b)));
                // Sight is marked for every pair, including a cell with itself.
                info.SetState(new VectorI2(b.X + size / 2, b.Y + size / 2), MapPathData.GridInfo.GridToGridStateBit.CanSee);
            }
        }
        data.SerializedVector3s = points.ToArray();
        // BinaryFormatter serialization is disabled by default on newer .NET unless this switch is
        // set. StaticPathFinder is handed the serialized bytes.
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        using (var stream = new MemoryStream())
        {
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(stream, data);
#pragma warning restore SYSLIB0011
            return new StaticPathFinder(m_map, stream.ToArray());
        }
    }

    [Fact]
    public void RegionsMapToGridPointsAndOnlyTheOwnerSpawnsInThem()
    {
        var regions = new GameRegionManager(m_aiMap, BakePathFinder());
        var near = new Vector3(0.5f, 0, -1f);
        var far = new Vector3(-0.5f, 0, 1f);

        Assert.True(regions.CanSpawn(m_human, near));
        Assert.False(regions.CanSpawn(m_ai, near));
        Assert.True(regions.CanSpawn(m_ai, far));
        Assert.NotEqual(regions.GetRegionId(near), regions.GetRegionId(far));
        // A point off the table has region id -1, and nobody can spawn there.
        Assert.Equal(-1, regions.GetRegionId(new Vector3(9, 0, 9))); // off the table
        Assert.False(regions.CanSpawn(m_ai, new Vector3(9, 0, 9)));

        // With no owner, the human's region accepts the AI too.
        m_regions[0].OwnerGod = null; // a neutral region: anyone spawns
        Assert.True(regions.CanSpawn(m_ai, near));
    }

    [Fact]
    public void FrontLinePointsAreTheOwnRowFacingTheEnemyAndSafetyGrowsAwayFromIt()
    {
        var tactics = Tactics();

        var front = tactics.GetAllSpawnableFlmp(m_ai);

        // The nine points of grid row z = 0.5, the first AI row past the 0.25 boundary.
        Assert.Equal(2 * HalfGrid + 1, front.Count);
        Assert.All(front, p => Assert.Equal(0.5f, p.z, 3));
        Assert.Equal(0f, tactics.WeightSafeDistance(m_ai, new Vector3(0, 0, -1f))); // the enemy's own ground
        float nearFront = tactics.WeightSafeDistance(m_ai, new Vector3(0, 0, 0.5f));
        float back = tactics.WeightSafeDistance(m_ai, new Vector3(0, 0, 2f));
        Assert.True(back > nearFront, "safe distance " + back + " behind vs " + nearFront + " at the front");
    }

    [Fact]
    public void ActionListCallsFireFromSkyOnAClumpInWarAndNothingWhilePreparing()
    {
        // The spell's entity type is Invalid and it has no stats; only the spell branch of Card
        // uses its data.
        var fire = Card(CardName.FireFromSky, EntityType.Invalid, CardType.MajorSpell, null);
        var warrior = Card(CardName.Warrior, EntityType.Warrior | EntityType.Unit, CardType.Unit, Stats(20, 4));
        Card(CardName.WarCleric, EntityType.Unit, CardType.Unit, Stats(10, 1));
        // The skeletons have 90 hp and speed 0, so the clump stays where it is placed.
        Card(CardName.Skeleton, EntityType.Skeleton | EntityType.Unit, CardType.Unit, Stats(90, 1, 0f));
        Hand(m_ai, fire, warrior);
        var tactics = Tactics();
        var clump = new Vector3(1f, 0, -1.5f);
        var skeletons = new List<TestEntity>();
        for (int i = 0; i < 10; i++)
            skeletons.Add(Place(m_human, CardName.Skeleton, clump + new Vector3(0.05f * i, 0, 0)));
        var list = AIActionList.CreateDefaultList(m_ai, tactics, 0.5f);

        // While PreparingForWar is set, no action is offered even with a clump in reach.
        m_ai.PreparingForWar = true;
        list.CalculateActions();
        Assert.Null(list.GetBestAction(0.5f));

        m_ai.PreparingForWar = false;
        list.CalculateActions();
        var best = list.GetBestAction(0.5f);

        Assert.NotNull(best);
        Assert.Equal(CardName.FireFromSky, best.Card); // its clump weight (10 × 100 hp / 400) beats a simulated warrior attack
        Vector3 cast = best.GetPosition().Value;
        Assert.All(skeletons, s => Assert.True(Vector3.Distance(s.Position, cast) < 3f, "cast at " + cast)); // the 3 m blast takes them all
    }

    [Fact]
    public void RepeatedActionsLoseWeightAndDisabledOnesAreNeverPicked()
    {
        var tactics = Tactics();
        // Custom weights fix the two candidates at 1 and 0.7.
        var charge = new AIAction { Card = CardName.Warrior, Type = ActionType.DefFromHeroByWarrior, CustomWeight = () => 1f };
        var guard = new AIAction { Card = CardName.Giant, Type = ActionType.DefFromHeroByGiant, CustomWeight = () => 0.7f };
        var list = new RollingActionList(new TimeWeightedActionList(new FixedActionList(charge, guard), tactics), tactics);

        Assert.Same(charge, list.GetBestAction(0f));
        // Records a use of charge, which lowers its weight for the following picks.
        list.OnDoAction(charge);
        Assert.Same(guard, list.GetBestAction(0f)); // 1 × (1 − 0.2 rolling) × (1 − 0.4 per use) < 0.7

        // The disabled list is read when the pick is made, so guard drops out and charge, now
        // weighted 0.48, wins as the only candidate.
        m_data.DisabledActions = new List<ActionType> { ActionType.DefFromHeroByGiant };
        Assert.Same(charge, list.GetBestAction(0f));
        // With the last candidate disabled, nothing is offered.
        charge.Enabled = false;
        Assert.Null(list.GetBestAction(0f));
    }

    [Fact]
    public void AttackSimulationSendsTheCardThatWinsTheFight()
    {
        // A 40 hp, 6 damage warrior against a stationary 15 hp, 3 damage giant. The 3 hp skeleton
        // is the card that loses.
        var warrior = Card(CardName.Warrior, EntityType.Warrior | EntityType.Unit, CardType.Unit, Stats(40, 6));
        var skeleton = Card(CardName.Skeleton, EntityType.Skeleton | EntityType.Unit, CardType.Unit, Stats(3, 1));
        Card(CardName.WarCleric, EntityType.Unit, CardType.Unit, Stats(10, 1));
        Card(CardName.Giant, EntityType.Giant | EntityType.Unit, CardType.Unit, Stats(15, 3, 0f));
        Hand(m_ai, warrior, skeleton);
        var tactics = Tactics();
        // The giant stands at the origin, z 0 in the human half.
        Place(m_human, CardName.Giant, new Vector3(0, 0, 0));
        var attack = new AttackBattleSimAction(m_ai, tactics, 0.5f);

        attack.Calculate();

        Assert.True(attack.Weight > 0f, "attack weight " + attack.Weight);
        Assert.Equal(CardName.Warrior, attack.Card);
        // The chosen position is also spawnable for the AI.
        Assert.True(tactics.CanSpawnAtPos(m_ai, attack.GetPosition().Value));
        Assert.False(attack.DelayAction); // affordable now: no holding for mana
    }

    [Fact]
    public void DefenceSimulationAnswersAMenaceInOurHalfWithTheCardThatBeatsIt()
    {
        var warrior = Card(CardName.Warrior, EntityType.Warrior | EntityType.Unit, CardType.Unit, Stats(40, 6));
        var skeleton = Card(CardName.Skeleton, EntityType.Skeleton | EntityType.Unit, CardType.Unit, Stats(3, 1));
        // The giant's keyword stats flag it as a menace.
        Card(CardName.Giant, EntityType.Giant | EntityType.Unit, CardType.Unit, Stats(15, 3, 0f), menace: true);
        Hand(m_ai, warrior, skeleton);
        var tactics = Tactics();
        // The giant stands at z 1.5, inside the AI's region, the half this test defends.
        var menace = Place(m_human, CardName.Giant, new Vector3(0.5f, 0, 1.5f));
        var defence = new DefenseBattleSimAction(m_ai, tactics, 0.5f);

        defence.Calculate();

        Assert.True(defence.Weight > 0f, "defence weight " + defence.Weight);
        Assert.Equal(CardName.Warrior, defence.Card);
        // The defence targets the menace's exact position because placement jitter is 0.
        Assert.Equal(menace.Position, defence.GetPosition().Value);
    }
}
