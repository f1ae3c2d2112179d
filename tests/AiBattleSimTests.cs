// The battle simulator (AITactics.CreateBattleSimFromGame, BattleSim.Process, Repel), static path tables
// (StaticPathFinder loaded from baked MapPathData bytes) and difficulty interpolation (DifficultyList).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.AI.Sim;
using RALRENOR.Units.Data;
using UnityEngine;
using Xunit;

// The table of AiActionTests' AiTable: an open 4 m square (grid cells -4..4 at 0.5 m).
public class AiBattleSimTests : AiTable
{
    // The baked path tables of an open table: every cell sees every other, paths run straight.
    private StaticPathFinder BakePathFinder(bool canSee)
    {
        // Same layout as AiActionTests' baker: canSee decides whether sight bits are set.
        const int size = StaticPathFinder.MAP_SIZE;
        var data = new MapPathData();
        var cells = new List<VectorI2>();
        for (int x = -HalfGrid; x <= HalfGrid; x++)
            for (int z = -HalfGrid; z <= HalfGrid; z++)
                cells.Add(new VectorI2(x, z));

        var points = new List<StaticPathFinder.SerializableVector3>();
        foreach (var c in cells)
        {
            // The info is stored now and read back from Grid in the second pass, where its paths
            // are filled in.
            var info = new MapPathData.GridInfo { Position = (ushort)points.Count };
            points.Add(new StaticPathFinder.SerializableVector3(m_map.GridToWorld(c)));
            data.Grid[(c.X + size / 2) + (c.Y + size / 2) * size] = info;
        }
        foreach (var a in cells)
        {
            var info = data.Grid[(a.X + size / 2) + (a.Y + size / 2) * size];
            foreach (var b in cells)
            {
                int to = (b.X + size / 2) + (b.Y + size / 2) * size;
                var target = data.Grid[to];
                info.PathTo[to] = (ushort)info.Paths.Count;
                info.Paths.Add(2);
                info.Paths.Add(info.Position);
                info.Paths.Add(target.Position);
                info.PathLength[to] = (byte)AIUtil.PackU8(Vector3.Distance(m_map.GridToWorld(a), m_map.GridToWorld(b)));
                // With canSee false, no pair has sight, including a cell with itself.
                if (canSee)
                    info.SetState(new VectorI2(b.X + size / 2, b.Y + size / 2), MapPathData.GridInfo.GridToGridStateBit.CanSee);
            }
        }
        data.SerializedVector3s = points.ToArray();

        // BinaryFormatter needs this switch on newer .NET; the bytes are then loaded by
        // StaticPathFinder.
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        byte[] bytes;
        using (var stream = new MemoryStream())
        {
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(stream, data);
#pragma warning restore SYSLIB0011
            bytes = stream.ToArray();
        }
        return new StaticPathFinder(m_map, bytes);
    }

    private AITactics CreateTactics(StaticPathFinder paths)
    {
        // The path finder fills the three path slots and no region manager is given.
        return new AITactics(m_map, m_ai, m_entities, paths, null, paths, paths, m_data, null);
    }

    private static UnitBattleStats Stats(string name, float health, float damage, float speed)
    {
        var s = ScriptableObject.CreateInstance<UnitBattleStats>();
        s.GoogleSheetUnitName = name;
        s.MaxHealth = s.StartHealth = health;
        s.UnitAttackStrengthMin = s.UnitAttackStrengthMax = damage;
        s.TimeBetweenAttacksMin = s.TimeBetweenAttacksMax = 0.5f;
        s.TimeToFirstAttacksMin = s.TimeToFirstAttacksMax = 0.2f;
        s.UnitAttackMaxRange = 0.5f;
        s.UnitEngagementRange = 1f;
        s.MinSpeed = s.MaxSpeed = speed;
        return s;
    }

    /// <summary>
    /// The runtime data is reset to the card, stats and position. The entity comes from the sim
    /// test pool with empty keyword stats and Unit added to its type.
    /// </summary>
    private TestEntity Unit(CardName card, EntityType type, UnitBattleStats stats, Vector3 position, IGod owner)
    {
        var runtime = new RuntimeEntityData();
        runtime.Reset(card, stats, position);
        return TestEntity.Create(stats, ScriptableObject.CreateInstance<UnitKeywordStats>(), type | EntityType.Unit, runtime, owner, card, AICache.SimTestEntityPool);
    }

    private BattleSim Simulate(AITactics tactics, TestEntity humanUnit, TestEntity aiUnit, float seconds)
    {
        // The order of StartEntities sets the teams: index 0 is the human's list and index 1 the
        // AI's, so Teams[0] holds the human units.
        var param = new AITactics.BattleSimParam
        {
            God = m_ai,
            SimTime = seconds,
            StartEntities = new[] { new List<TestEntity> { humanUnit }, new List<TestEntity> { aiUnit } }
        };
        // Each simulation gets a new working buffer.
        var sim = tactics.CreateBattleSimFromGame(param, null, null, tactics.CreateWorkingEntitiesBuffer());
        sim.Process();
        return sim;
    }

    [Fact]
    public void MeleeFightKillsTheWeakerUnitAndWoundsTheWinner()
    {
        var tactics = CreateTactics(BakePathFinder(canSee: true));
        // The warrior stands 0.3 m from the skeleton, inside the 0.5 m range. Both have speed 0,
        // so they fight without moving.
        var warrior = Unit(CardName.Warrior, EntityType.Warrior, Stats("Warrior", 20, 4, 0), new Vector3(0, 0, 0.3f), m_ai);
        var skeleton = Unit(CardName.Skeleton, EntityType.Skeleton, Stats("Skeleton", 6, 1, 0), Vector3.zero, m_human);

        var sim = Simulate(tactics, skeleton, warrior, 3f);

        // 6 hp at 4 damage a blow takes two warrior blows, at 0.2 s and 0.7 s, well within the 3
        // s.
        Assert.Empty(sim.Teams[0].Entities);
        Assert.Empty(sim.Teams[0].BattleInfos);
        var survivor = Assert.Single(sim.Teams[1].Entities);
        Assert.Equal(CardName.Warrior, survivor.Name);
        Assert.InRange(survivor.Health, 17f, 19f); // the skeleton struck once or twice before its second blow was due
        Assert.Equal(20f, warrior.Health); // the game's own entity is cloned, never harmed
    }

    [Fact]
    public void UnitsOutOfSightDoNotStrike()
    {
        // Same fight with no sight bits.
        var tactics = CreateTactics(BakePathFinder(canSee: false));
        var warrior = Unit(CardName.Warrior, EntityType.Warrior, Stats("Warrior", 20, 4, 0), new Vector3(0, 0, 0.3f), m_ai);
        var skeleton = Unit(CardName.Skeleton, EntityType.Skeleton, Stats("Skeleton", 6, 1, 0), Vector3.zero, m_human);

        var sim = Simulate(tactics, skeleton, warrior, 3f);

        // Neither unit lost health in 3 s.
        Assert.Equal(6f, Assert.Single(sim.Teams[0].Entities).Health);
        Assert.Equal(20f, Assert.Single(sim.Teams[1].Entities).Health);
    }

    // A slowing area over four units, simulated twice on the same working entities: each unit holds one copy of it with its 3 modifiers.
    [Fact]
    public void AStatusAreaGivesEachUnitInsideItsOwnCopyOfTheEffectSimulationAfterSimulation()
    {
        var tactics = CreateTactics(BakePathFinder(canSee: true));
        // One effect lasting 5 s, carrying three slow modifiers of 0.5.
        var slow = new StatusEffectInfo { Name = "Slowed", RemainingTime = 5f };
        for (int i = 0; i < 3; i++)
            slow.UnitAttributeModifiers.Add(new AttributeModifierInfo { TypeOfModifier = AttributeModifier.ModifierType.Slow, Amount = 0.5f });
        var skeletons = new List<TestEntity>();
        // Skeletons at x 0, 0.5, 1 and 1.5 on z -2, around the area's centre at x 0.75. The
        // warrior waits at z 3.
        for (int i = 0; i < 4; i++)
            skeletons.Add(Unit(CardName.Skeleton, EntityType.Skeleton, Stats("Skeleton", 6, 1, 0), new Vector3(i * 0.5f, 0, -2f), m_human));
        var warrior = Unit(CardName.Warrior, EntityType.Warrior, Stats("Warrior", 20, 4, 0), new Vector3(0, 0, 3f), m_ai);
        var param = new AITactics.BattleSimParam
        {
            God = m_ai,
            SimTime = 1f,
            StartEntities = new[] { skeletons, new List<TestEntity> { warrior } },
            GameInfo = new SimGameInfo(new List<StatusEffectAreaInfo> { new StatusEffectAreaInfo(slow, new Vector3(0.75f, 0, -2f), 10f, 2f, m_human.SeatNumber) })
        };
        // One working buffer is reused for both runs, so anything left from the first run would
        // show up in the second.
        var working = tactics.CreateWorkingEntitiesBuffer();

        var counts = new List<int>();
        for (int run = 0; run < 2; run++)
        {
            var sim = tactics.CreateBattleSimFromGame(param, null, null, working);
            sim.Process();
            foreach (var unit in sim.Teams[0].Entities)
                counts.Add(Assert.Single(unit.RuntimeData.StatusEffects).UnitAttributeModifiers.Count);
        }

        // Four units over two runs gives eight entries. Each is 3, so the second run's copy does
        // not stack onto the first's.
        Assert.Equal(new[] { 3, 3, 3, 3, 3, 3, 3, 3 }, counts);
    }

    [Fact]
    public void RepelPushesOverlappingUnitsApartAndBigOnesHoldTheirGround()
    {
        // Two 0.2-radius units 0.1 m apart; a 0.2 and a 1.0 radius unit 0.1 m apart; a lone unit
        // at x -3.
        var positions = new[] { new Vector3(0, 0, 0), new Vector3(0.1f, 0, 0), new Vector3(2, 0, 0), new Vector3(2.1f, 0, 0), new Vector3(-3, 0, 0) };
        var radii = new[] { 0.2f, 0.2f, 0.2f, 1f, 0.2f };

        BattleSim.Repel(positions.Length, positions, radii);

        Assert.True(positions[0].x < 0f && positions[1].x > 0.1f, "equal units both step away");
        // The push is symmetric: unit 0 moves left as far as unit 1 moves right of 0.1.
        Assert.Equal(-positions[0].x, positions[1].x - 0.1f, 4);
        Assert.True(positions[2].x < 2f, "the small unit is pushed");
        Assert.Equal(2.1f, positions[3].x, 5); // the giant stays
        Assert.Equal(new Vector3(-3, 0, 0), positions[4]); // no overlap, no push
    }

    [Fact]
    public void BakedPathTablesAnswerPathsLengthsAndSight()
    {
        var paths = BakePathFinder(canSee: true);
        var from = new Vector3(-1.5f, 0, -1f);
        var to = new Vector3(1f, 0, 1.5f);

        Assert.True(paths.DataLoaded());
        // A baked path is only its two end points, so the path is just from and to.
        Assert.Equal(new[] { from, to }, paths.PathToPos(from, to));
        // Zero decimal places of tolerance, because the baked length is packed into a byte.
        Assert.Equal(Vector3.Distance(from, to), paths.PathLength(from, to), 0);
        Assert.True(paths.CanSee(from, to));
        Assert.False(paths.CanSee(new Vector3(9, 0, 9), to)); // off the table
        Assert.Null(paths.ToGround(new Vector3(9, 0, 9)));
        Assert.Equal(to + new Vector3(0.1f, 0, 0), paths.ToGround(to + new Vector3(0.1f, 0, 0))); // on the table: kept, set to ground height
    }

    [Fact]
    public void DifficultyBetweenEntriesIsInterpolatedAndDisabledActionsComeFromTheNearerOne()
    {
        var list = ScriptableObject.CreateInstance<DifficultyList>();
        // Easy at 0 and hard at 1. Only easy disables DefFromHeroByGiant.
        var easy = new DifficultyInfo { Difficulty = 0, MinTimeBeforeSpawning = 2, MaxTimeBeforeSpawning = 6, WaitForActionRoundStart = 8, MaxAiNoise = 1, ActionClumpingFactor = 1, DisabledActions = new List<ActionType> { ActionType.DefFromHeroByGiant } };
        var hard = new DifficultyInfo { Difficulty = 1, MinTimeBeforeSpawning = 0, MaxTimeBeforeSpawning = 2, WaitForActionRoundStart = 4, MaxAiNoise = 0, ActionClumpingFactor = 3, DisabledActions = new List<ActionType>() };
        list.Infos = new[] { easy, hard };

        // At 0.25 each value lies a quarter of the way from easy to hard, e.g. min time 2 + 0.25 ×
        // (0 − 2) = 1.5 and clumping 1 + 0.25 × 2 = 1.5.
        var quarter = list.GetDifficultyInfo(0.25f);
        var threeQuarters = list.GetDifficultyInfo(0.75f);

        Assert.Same(hard, list.GetDifficultyInfo(1f));
        Assert.Equal(1.5f, quarter.MinTimeBeforeSpawning, 4);
        Assert.Equal(5f, quarter.MaxTimeBeforeSpawning, 4);
        Assert.Equal(7f, quarter.WaitForActionRoundStart, 4);
        Assert.Equal(0.75f, quarter.MaxAiNoise, 4);
        Assert.Equal(1.5f, quarter.ActionClumpingFactor, 4);
        // 0.25 is nearer easy, so the giant action stays disabled. At 0.75 it takes hard's empty
        // list.
        Assert.True(quarter.IsActionDisabled(ActionType.DefFromHeroByGiant));
        Assert.False(threeQuarters.IsActionDisabled(ActionType.DefFromHeroByGiant));
        // Asking again for 0.25 returns the same instance rather than a new one.
        Assert.Same(quarter, list.GetDifficultyInfo(0.25f));
    }
}
