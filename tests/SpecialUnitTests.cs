// Special units and the Risen Crypt that raises them, in UnitTests' UnitArena — their own
// parts as the start builds them (Arena.Parts), spawned through EntityManager.SpawnEntities as a cast card does,
// run by their own Awake goal lists on the master; the animation events their clips would fire are handed to the
// current goal, as UnitTests does.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using UnityEngine;
using Xunit;

public class SpecialUnitTests
{
    private readonly UnitArena m_arena;

    public SpecialUnitTests()
    {
        // Each test builds a new arena. The damage number pool and two frames set it up before any
        // unit spawns.
        m_arena = new UnitArena();
        TestArena.DamageNumberPool();
        Engine.RunFrames(2);
    }

    /// <summary>
    /// Lists the units only, not towers, belonging to the god at the given index in the arena.
    /// </summary>
    private List<Entity> UnitsOf(int god)
    {
        return EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods(god), EntityType.Unit);
    }

    [Fact]
    public void RisenCryptRaisesASkeletonEverySpawnTimeUpToItsCapAndReplacesTheDead()
    {
        var skeleton = m_arena.UnitPrefab<Skeleton>("Skeleton_Test", UnitArena.Stats(5f, 0f));
        skeleton.SpreadsheetName = "skeleton";
        // The crypt is built as a tower with 100 health. Parts then gives it the parts the start
        // builds, before the unit to raise is assigned.
        RisenCrypt crypt = m_arena.Arena.TowerPrefab<RisenCrypt>("Tower_Crypt", EntityType.CannonTower, 100f);
        crypt.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        m_arena.Arena.Parts(crypt);
        crypt.UnitToSpawn = skeleton;
        // Setting these on the crypt's own first battle stats gives one skeleton per second, with
        // at most two alive.
        UnitBattleStats stats = crypt.AllBattleStats.BattleStats[0];
        stats.MinionSpawnTime = 1f;
        stats.MinionSpawnCap = 2;
        StatusEffectTower enemyTower = m_arena.TowerPrefab(100f);
        m_arena.Arena.StartFighting();
        m_arena.Arena.Spawn(m_arena.Gods(0), enemyTower, new Vector3(0, 0, -15), 0);
        m_arena.Arena.Spawn(m_arena.Gods(1), crypt, new Vector3(0, 0, 5), 1);

        // At 0.02 s a frame, 45 frames are 0.9 s, short of the 1 s spawn time, so none yet. Twenty
        // more frames reach 1.3 s and one skeleton.
        Engine.RunFrames(45); // 0.9 s
        int early = UnitsOf(1).Count;
        Engine.RunFrames(20);
        int first = UnitsOf(1).Count;
        Engine.RunFrames(200); // 4 s more: capped at two
        int capped = UnitsOf(1).Count;
        // Each raised skeleton gets its SpawnComplete event, so it is fully spawned before one is
        // killed.
        foreach (Entity e in UnitsOf(1)) { UnitArena.AnimEvent((Unit)e, "SpawnComplete"); }
        Engine.Step();
        Entity dead = UnitsOf(1)[0];
        // 50 damage against the skeleton's 5 health kills it. The test then waits up to 400 frames
        // for its object to be destroyed, which makes it compare equal to null.
        dead.TakeDamage(m_arena.Gods(0), Vector3.zero, 50f, false);
        Assert.True(UnitArena.RunUntil(() => dead == null, 400));
        // 1.2 s more is past the 1 s spawn time, so the dead skeleton has been replaced and the
        // count is back at the cap of two. God 0 has no units, since the crypt raises only for its
        // owner.
        Engine.RunFrames(60);

        Assert.Equal(0, early);
        Assert.Equal(1, first);
        Assert.Equal(2, capped);
        Assert.Equal(2, UnitsOf(1).Count);
        Assert.Empty(UnitsOf(0));
    }

    [Fact]
    public void LichChannelsItsBeamIntoTheEnemyInRangeEachTickAndEndsTheChannelWhenItDies()
    {
        Giant enemy;
        Lich lich = ChannellingLich(out enemy);

        // Ticks of 4 against 10 health: the tick at 0.5 s leaves 6, and the one at 1.0 s leaves 2.
        // The tick at 1.5 s kills the Giant, which is why it is dead after the next 50 frames.
        Engine.RunFrames(30); // 0.6 s: the first tick
        float afterFirst = enemy.Health;
        Engine.RunFrames(25);
        float afterSecond = enemy.Health;
        Engine.RunFrames(50);
        // The channel goal outlives its target. It ends only on the onChannelEnd event.
        bool stillChannelling = lich.GetGoalSelector().CurrentGoal is ChanneledAttackEntityGoal;
        UnitArena.AnimEvent(lich, "onChannelEnd");
        Engine.RunFrames(2);

        Assert.Equal(6f, afterFirst, 3);
        Assert.Equal(2f, afterSecond, 3);
        Assert.True(enemy.IsDead());
        Assert.True(stillChannelling);
        Assert.False(lich.GetGoalSelector().CurrentGoal is ChanneledAttackEntityGoal);
    }

    [Fact]
    public void LichWhoseTargetDiesBeforeTheFirstTickWaitsForTheChannelEndWithoutErrors()
    {
        Giant enemy;
        ChannellingLich(out enemy);

        // 50 damage kills the Giant before the 0.5 s first tick. The next 1.2 s must log no new
        // error while the Lich waits.
        enemy.TakeDamage(m_arena.Gods(1), Vector3.zero, 50f, false);
        int errors = Debug.ErrorCount;
        Engine.RunFrames(60);

        Assert.Equal(errors, Debug.ErrorCount);
    }

    // A Lich (a tick of 4 every 0.5 s, from 0.5 s) that has begun channelling into a Giant of 10 health in its range.
    private Lich ChannellingLich(out Giant enemy)
    {
        UnitBattleStats stats = UnitArena.Stats(20f, 0f);
        // Range 3 covers the Giant spawned 2 units away, and MaxTargets 1 limits the beam to it.
        stats.UnitAttackMaxRange = stats.UnitEngagementRange = stats.DamageRadius = 3f;
        stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 4f;
        stats.TimeToFirstAttacksMin = stats.TimeToFirstAttacksMax = 0.5f;
        stats.TimeBetweenAttacksMin = stats.TimeBetweenAttacksMax = 0.5f;
        stats.MaxTargets = 1;
        Lich prefab = m_arena.UnitPrefab<Lich>("Lich_Test", stats);
        prefab.gameObject.AddComponent<PlainUnitRenderer>();
        m_arena.Arena.Parts(prefab);
        StatusEffectTower enemyTower = m_arena.TowerPrefab(100f);
        m_arena.Arena.StartFighting();
        // Each god's tower sits at a far corner, out of the Lich's range, so the Giant is its only
        // target.
        m_arena.Arena.Spawn(m_arena.Gods(0), enemyTower, new Vector3(-15, 0, -15), 0);
        m_arena.Arena.Spawn(m_arena.Gods(1), enemyTower, new Vector3(15, 0, 15), 1);
        enemy = m_arena.Spawned(0, m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(10f, 0f)), new Vector3(0, 0, 2));
        Lich lich = m_arena.Spawned(1, prefab, Vector3.zero);

        // Waits up to 60 frames for the Lich to pick the channel goal. The onChannelStart event
        // then starts the ticks.
        Assert.True(UnitArena.RunUntil(() => lich.GetGoalSelector().CurrentGoal is ChanneledAttackEntityGoal, 60));
        UnitArena.AnimEvent(lich, "onChannelStart");
        return lich;
    }

    // The gameplay data the leap's landing reads (the auto-gib distance off the NavMesh), as the boot scene loads it.
    private static void GameplayData()
    {
        PropertyInfo instance = typeof(GameplayDataManager).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
        var go = new GameObject("GameplayData");
        // The object is inactive before the manager is added, so its Awake does not run. The
        // Instance is instead set through the property's non-public setter.
        go.SetActive(false);
        GameplayDataManager manager = go.AddComponent<GameplayDataManager>();
        manager.Data = ScriptableObject.CreateInstance<RALRENOR.CommonData>();
        manager.Data.GameData = ScriptableObject.CreateInstance<RALRENOR.GameData>();
        manager.Data.GameData.AutoGibDamage = new RALRENOR.GameData.TakeDamageInfo();
        instance.GetSetMethod(true).Invoke(null, new object[] { manager });
        var players = ScriptableObject.CreateInstance<PlayerDataList>();
        // One entity layer and one attack layer per player: layers 10 and 11, then 12 and 13.
        players.EntityLayers = new List<LayerMask> { 1 << 10, 1 << 11 };
        players.AttackLayers = new List<LayerMask> { 1 << 12, 1 << 13 };
        RALRENOR.Net.GameManager.Instance.PlayerDataList = players;
    }

    private Skeleton Leaper()
    {
        UnitBattleStats stats = UnitArena.Stats(10f, 1f);
        // The charge range of 1 to 3 covers the Giant spawned 2 units away. The kinematic body
        // lets the test see the leap turn physics on.
        stats.UnitChargeRange = 3f;
        stats.UnitChargeRangeMin = 1f;
        stats.ChargeModifier = 2f;
        stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 6f;
        stats.UnitAttackMaxRange = 0.5f;
        Skeleton prefab = m_arena.UnitPrefab<Skeleton>("Skeleton_Leaper", stats);
        prefab.KeywordStats.Charger = true;
        prefab.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        prefab.gameObject.AddComponent<PlainUnitRenderer>();
        return prefab;
    }

    [Fact]
    public void SkeletonLeapsAtTheEnemyInChargeRangeHitsItAndIsGibbedWhenItLandsOffTheNavMesh()
    {
        GameplayData();
        Skeleton prefab = Leaper();
        StatusEffectTower enemyTower = m_arena.TowerPrefab(100f);
        m_arena.Arena.StartFighting();
        m_arena.Arena.Spawn(m_arena.Gods(0), enemyTower, new Vector3(-15, 0, -15), 0);
        m_arena.Arena.Spawn(m_arena.Gods(1), enemyTower, new Vector3(15, 0, 15), 1);
        Giant target = m_arena.Spawned(0, m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 0f)), new Vector3(0, 0, 2f));
        Skeleton skeleton = m_arena.Spawned(1, prefab, Vector3.zero);

        Assert.True(UnitArena.RunUntil(() => skeleton.GetGoalSelector().CurrentGoal is LeapAtUnitGoal, 60));
        Vector3 launch = skeleton.GetComponent<Rigidbody>().velocity;
        bool flying = !skeleton.GetComponent<Rigidbody>().isKinematic;
        // No physics here: the leap carries it to its target, then (overshooting) off the board's edge.
        skeleton.transform.position = new Vector3(0, 0, 1.6f);
        Engine.Step();
        UnitArena.AnimEvent(skeleton, "meleeAttack");
        float hit = target.Health;
        // z 30 is off the board, so the landing after attackFinished is off the NavMesh. The
        // Skeleton is expected to be gibbed once the leap time runs out.
        skeleton.transform.position = new Vector3(0, 0, 30);
        Engine.Step();
        UnitArena.AnimEvent(skeleton, "attackFinished");
        Engine.RunFrames(60); // the leap's time (distance / charge speed = 1 s) runs out

        Assert.True(flying);
        Assert.True(launch.z > 0f && launch.y > 0f);
        // 20 health minus the attack's 6 leaves 14.
        Assert.Equal(14f, hit, 3);
        Assert.True(skeleton.IsDead());
    }
}
