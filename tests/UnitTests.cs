// Units in the minimal arena of EntityTests — unit prefabs spawned through EntityManager.SpawnEntities as a
// cast card does, run by their own Awake goal lists on the master; agents move straight at their speed.
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Renderers;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

internal class UnitArena
{
    /// <summary>
    /// The agent type id given to every unit prefab and used as the formation fallback.
    /// </summary>
    public const int MediumAgent = -1372625422;
    public readonly TestArena Arena;

    public UnitArena()
    {
        Arena = new TestArena();
        // The project's navigation settings: the agent types and areas the pathfinders look up by name.
        NavMesh.SetAgentType(0, "Small");
        NavMesh.SetAgentType(MediumAgent, "Medium");
        NavMesh.SetAgentType(-334000983, "MediumFormation");
        NavMesh.SetAgentType(1, "LargeFormation");
        NavMesh.SetAreaName(3, "Slow");
        // The board: one flat walkable surface at y = 0.
        NavMesh.RemoveAllNavMeshData();
        NavMesh.AddNavMeshData(new NavMeshData(new Bounds(Vector3.zero, new Vector3(40f, 0f, 40f))));

        // The seat-1 player is this machine's (the master's) player: only what the units read of it (its god). Towers of
        // other gods are hidden on spawn, so the towers under attack are the local player's.
        TestArena.LocalPlayer(Arena.Gods[1]);
        Arena.Gods[1].SetLocalPlayer();

        // The impact-sound table, as the audio asset has it: a row for every kind of entity (no sounds here).
        var impacts = (Dictionary<EntityType, CombatImpactAudioManager.EntityAudioHitPair>)TestArena.GetPrivate(CombatImpactAudioManager.Instance, "m_specificEntityTypes");
        foreach (EntityType t in Enum.GetValues(typeof(EntityType)))
        {
            // Masking with TypeMask makes subtype values land on their base type's row, so
            // repeated keys just overwrite; every row is set to Ignore.
            impacts[t & EntityType.TypeMask] = new CombatImpactAudioManager.EntityAudioHitPair { AttackAudioType = CombatImpactAudioManager.EntityAudioType.Ignore };
        }
    }

    public God Gods(int i) { return Arena.Gods[i]; }

    /// <summary>
    /// Min and max are set equal so no random spread enters the numbers: a unit hit takes 3 (20 →
    /// 17) and a tower hit takes 5 (100 → 95).
    /// </summary>
    public static UnitBattleStats Stats(float health, float speed)
    {
        var stats = ScriptableObject.CreateInstance<UnitBattleStats>();
        stats.MaxHealth = health;
        stats.MinSpeed = stats.MaxSpeed = speed;
        stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 3f;
        stats.TowerAttackStrengthMin = stats.TowerAttackStrengthMax = 5f;
        stats.TimeToFirstAttacksMin = stats.TimeToFirstAttacksMax = 0.1f;
        stats.TimeBetweenAttacksMin = stats.TimeBetweenAttacksMax = 0.1f;
        stats.TowerAttackMinRange = 0f;
        // A unit has to come within 0.5 of a tower to hit it.
        stats.TowerAttackMaxRange = 0.5f;
        return stats;
    }

    public StatusEffectTower TowerPrefab(float health)
    {
        // A StatusEffectTower prefab of the cannon tower type.
        var tower = Arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, health);
        tower.AudioPlayer = TestArena.Audio<TowerAudioPlayer>();
        return tower;
    }

    public T UnitPrefab<T>(string name, UnitBattleStats stats) where T : Unit
    {
        var go = new GameObject(name);
        go.transform.SetParent(Arena.PrefabRoot.transform, false);
        var agent = go.AddComponent<NavMeshAgent>();
        // Every unit prefab uses the Medium agent type; the pathfinder drives this agent.
        agent.agentTypeID = MediumAgent;
        go.AddComponent<UnityPathfinder>().Agent = agent;
        var capsule = go.AddComponent<CapsuleCollider>();
        // A small capsule, so units can stand close together in formation slots.
        capsule.radius = 0.05f;
        capsule.height = 0.2f;
        T unit = go.AddComponent<T>();
        unit.m_entityType = EntityType.Unit;
        var levels = ScriptableObject.CreateInstance<BattleStatLevels>();
        // Level 0 stats at index 0; the leveling test adds index 1, and units at level 1 use it.
        levels.BattleStats.Add(stats);
        unit.AllBattleStats = levels;
        unit.KeywordStats = TestArena.Keywords();
        unit.AudioPlayer = TestArena.Audio<UnitAudioPlayer>();
        // Registered with the arena so spawns can use it.
        Arena.AddPrefab(unit);
        return unit;
    }

    // The animation event the unit's clip fires, delivered to the goal listening for it.
    public static void AnimEvent(Unit unit, string eventName)
    {
        // The event is dropped when the current goal does not listen for clip events.
        var listener = unit.GetGoalSelector().CurrentGoal as IAnimEventListener;
        if (listener != null)
        {
            listener.EventTriggered(eventName);
        }
    }

    // Spawned through the card path, then its spawn clip ends.
    public T Spawned<T>(int god, T prefab, Vector3 pos) where T : Unit
    {
        // Spawned through the card path, given its SpawnComplete event, then stepped once so the
        // next goal can start.
        T unit = Arena.Spawn(Arena.Gods[god], prefab, pos);
        AnimEvent(unit, "SpawnComplete");
        Engine.Step();
        return unit;
    }

    /// <summary>
    /// Checks before each step and once more after the last, so it runs at most maxFrames steps and
    /// none if done is already true.
    /// </summary>
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames; ++i)
        {
            if (done()) { return true; }
            Engine.Step();
        }
        return done();
    }
}

public class UnitTests
{
    private readonly UnitArena m_arena;

    public UnitTests()
    {
        m_arena = new UnitArena();
    }

    [Fact]
    public void GiantWalksToTheEnemyTowerAndDamagesIt()
    {
        var towerPrefab = m_arena.TowerPrefab(100f);
        var giantPrefab = m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 2f));
        m_arena.Arena.StartFighting();
        StatusEffectTower tower = m_arena.Arena.Spawn(m_arena.Gods(1), towerPrefab, new Vector3(0, 0, 3), 1);
        Giant giant = m_arena.Arena.Spawn(m_arena.Gods(0), giantPrefab, new Vector3(0, 0, -3));

        // A fresh spawn stays in SpawnGoal until its SpawnComplete event arrives.
        Assert.IsType<RALRENOR.Units.Goals.SpawnGoal>(giant.GetGoalSelector().CurrentGoal);
        UnitArena.AnimEvent(giant, "SpawnComplete");
        Assert.True(UnitArena.RunUntil(() => giant.GetGoalSelector().CurrentGoal is RALRENOR.Units.Goals.AttackEntityGoal, 300));
        Assert.True(giant.GetPos().z > 2f);

        // Ten frames for the attack goal before the melee hit event is delivered.
        Engine.RunFrames(10);
        UnitArena.AnimEvent(giant, "meleeAttack");
        // 100 - 5 = 95 from the single hit.
        Assert.Equal(95f, tower.Health, 3);
    }

    [Fact]
    public void KilledUnitRunsItsDieGoalThenLeavesTheBoard()
    {
        var giantPrefab = m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 2f));
        m_arena.Arena.StartFighting();
        Giant giant = m_arena.Spawned(0, giantPrefab, new Vector3(0, 0, -3));
        var deaths = new List<float>();
        giant.AddCallback(Entity.EntityCallbackType.DEATH, new EntityCallback(Entity.EntityCallbackType.DEATH, (e, v) => deaths.Add(v)));

        // 20 - 8 = 12 while still alive.
        giant.TakeDamage(m_arena.Gods(1), Vector3.zero, 8f, false);
        float wounded = giant.Health;
        giant.TakeDamage(m_arena.Gods(1), Vector3.zero, 50f, false);
        // One step lets the death switch the unit to its die goal.
        Engine.Step();

        Assert.Equal(12f, wounded, 3);
        // One death callback, carrying 1.
        Assert.Equal(new[] { 1f }, deaths.ToArray());
        Assert.Equal("DieGoal", giant.GetGoalSelector().CurrentGoal.ToString());
        // Still in the scene while the die goal runs.
        Assert.True(giant != null);
        Assert.True(UnitArena.RunUntil(() => giant == null, 200));
        Assert.Empty(EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods(0), EntityType.Unit));
    }

    /// <summary>
    /// Ready controls both starting and staying on; Busy blocks interruption; each call is logged.
    /// </summary>
    private class Step : Goal
    {
        public bool Ready, Busy;
        public readonly List<string> Log;
        private readonly string m_name;
        public Step(string name, List<string> log) : base(null) { m_name = name; Log = log; }
        public override void Begin(ref GoalContext context) { Log.Add("begin " + m_name); }
        public override void Update(float delta) { Log.Add(m_name); }
        public override void End() { Log.Add("end " + m_name); }
        public override bool CanBegin() { return Ready; }
        public override bool CanStillBeUsed() { return Ready; }
        public override bool CanInterrupt() { return !Busy; }
    }

    [Fact]
    public void GoalSelectorRunsTheLastAddedGoalThatCanBeginUnlessTheCurrentOneHolds()
    {
        var log = new List<string>();
        var walk = new Step("walk", log) { Ready = true };
        var attack = new Step("attack", log);
        var spawn = new Step("spawn", log);
        var selector = new GoalSelector();
        selector.AddGoal(walk);
        selector.AddGoal(attack);
        selector.AddGoal(spawn);

        // Only walk is ready: begin walk, walk.
        selector.Update(0.1f);
        attack.Ready = true;
        attack.Busy = true;
        // Attack was added after walk, so it takes over because walk is not busy: end walk, begin
        // attack, attack.
        selector.Update(0.1f);
        spawn.Ready = true;
        // Spawn is ready and added later, but busy attack holds: attack.
        selector.Update(0.1f);
        selector.Pause();
        attack.Busy = false;
        // A paused selector logs nothing.
        selector.Update(0.1f);
        selector.Resume();
        // Attack can now be interrupted: end attack, begin spawn, spawn.
        selector.Update(0.1f);
        spawn.Ready = false;
        attack.Ready = false;
        // Spawn can no longer be used and attack is not ready: end spawn, begin walk, walk.
        selector.Update(0.1f);

        Assert.Equal(new[] { "begin walk", "walk", "end walk", "begin attack", "attack", "attack",
            "end attack", "begin spawn", "spawn", "end spawn", "begin walk", "walk" }, log.ToArray());
    }

    [Fact]
    public void KillsLevelTheKillersUnitTypeAndTheNextSpawnComesAtThatLevel()
    {
        var narratorGo = new GameObject("Narrator");
        var narrator = narratorGo.AddComponent<Narrator>();
        narrator.AudioSource = narratorGo.AddComponent<AudioSource>();
        var lines = ScriptableObject.CreateInstance<NarratorAudioPlayer>();
        var levelUpLine = ScriptableObject.CreateInstance<AudioEvent>();
        levelUpLine.UseWwiseEvent = true;
        levelUpLine.WwiseEvent = new AK.Wwise.Event { Name = "Play_VO_GiantLevelUp" };
        // The narrator maps one hook, GiantLevelUp, to the posted event name.
        TestArena.SetPrivate(lines, "m_hooks", new[] { (int)NarratorAudioPlayer.Hook.GiantLevelUp });
        TestArena.SetPrivate(lines, "m_events", new[] { levelUpLine });
        narrator.AudioPlayer = lines;
        // Cleared so only events posted in this test are counted.
        AkSoundEngine.PostedEvents.Clear();

        var giantPrefab = m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 0f));
        // Two giant kills reach level 1 (one kill gives progress 0.5); level 2 needs 4.
        giantPrefab.KeywordStats.LevelUpStats.AmountPerLevel = new List<float> { 2f, 4f };
        giantPrefab.KeywordStats.LevelUpStats.Type = EntityType.Unit;
        // Level 1 stats: 30 health.
        giantPrefab.AllBattleStats.BattleStats.Add(UnitArena.Stats(30f, 0f));
        m_arena.Arena.StartFighting();
        God mine = m_arena.Gods(1);
        m_arena.Spawned(1, giantPrefab, new Vector3(0, 0, 3));
        var victims = new List<Giant>();
        for (int i = 0; i < 3; ++i)
        {
            victims.Add(m_arena.Spawned(0, giantPrefab, new Vector3(i, 0, -3)));
        }

        // Credited to mine as a giant kill.
        victims[0].TakeDamage(mine, Vector3.zero, 50f, false, specificEntityType: EntityType.Giant);
        float halfway = UnitLevelingManager.Instance.GetUnitLevelProgress(EntityType.Giant, mine);
        // Credited as an archer kill, so giant progress is unchanged.
        victims[1].TakeDamage(mine, Vector3.zero, 50f, false, specificEntityType: EntityType.Archer);
        int levelBefore = UnitLevelingManager.Instance.GetUnitLevel(EntityType.Giant, mine);
        // The second giant kill: level 1, progress back to 0.
        victims[2].TakeDamage(mine, Vector3.zero, 50f, false, specificEntityType: EntityType.Giant);
        Giant veteran = m_arena.Spawned(1, giantPrefab, new Vector3(1, 0, 3));

        Assert.Equal(0.5f, halfway, 3);
        Assert.Equal(0, levelBefore);
        Assert.Equal(1, UnitLevelingManager.Instance.GetUnitLevel(EntityType.Giant, mine));
        Assert.Equal(0f, UnitLevelingManager.Instance.GetUnitLevelProgress(EntityType.Giant, mine), 3);
        // The victims' god gains nothing.
        Assert.Equal(0, UnitLevelingManager.Instance.GetUnitLevel(EntityType.Giant, m_arena.Gods(0)));
        Assert.Equal("Play_VO_GiantLevelUp", Assert.Single(AkSoundEngine.PostedEvents).EventName);
        Assert.Equal(1, veteran.GetLevel());
        // The new spawn takes level 1 and its 30 health.
        Assert.Equal(30f, veteran.Health, 3);
    }
}
