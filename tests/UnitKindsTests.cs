// The special units (ranged, cleric, necromancer, bomber, formations) in UnitTests' UnitArena — their own
// parts as the start builds them (Arena.Parts), spawned through EntityManager.SpawnEntities as a cast card does,
// run by their own Awake goal lists on the master; the animation events their clips would fire are handed to the
// current goal, as UnitTests does.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.OptNet;
using RALRENOR.Projectiles;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using UnityEngine;
using Xunit;

// A unit renderer with no model or clips, for units whose code needs a UnitRenderer component (the War Cleric
// watches its animation changes): it keeps the current animation and tells the watchers of a change.
public class PlainUnitRenderer : RALRENOR.Units.Renderers.UnitRenderer
{
    /// <summary>
    /// Returned by GetExplosionName, and HasExplosionPrefab is true only once it is set; the bomber
    /// test sets it to "BomberBlast", the name it also adds to ExplosionManager's prefabs.
    /// </summary>
    public string ExplosionName;
    /// <summary>
    /// -1 until the first SetAnim; the current animation and the state hash are the same value
    /// here.
    /// </summary>
    private int m_anim = -1;
    private readonly List<AnimChangeHandler> m_handlers = new List<AnimChangeHandler>();
    public override int GetCurrentAnim() { return m_anim; }
    public override int GetCurrentStateHash() { return m_anim; }
    public override void SetAnim(int animNameHashCode, float speed = 1, bool shouldForce = false) { InternalSetAnim(animNameHashCode, speed, shouldForce); }
    /// <summary>
    /// The old hash is taken before the overwrite so each watcher gets (new, old); speed, force and
    /// start time are ignored, and watchers are told even when the same hash is set again.
    /// </summary>
    public override void InternalSetAnim(int animNameHashCode, float speed, bool shouldForce, float normalizedStartTime = 0)
    {
        int old = m_anim;
        m_anim = animNameHashCode;
        foreach (AnimChangeHandler h in m_handlers) { h(m_anim, old); }
    }
    /// <summary>
    /// Overrides go through the same path, so watchers see them too.
    /// </summary>
    public override void InternalOverrideAnim(int animNameHashCode, float animStartTime = 0, float speed = 1) { InternalSetAnim(animNameHashCode, speed, true); }
    public override void RegisterForAnimationChange(AnimChangeHandler handler) { m_handlers.Add(handler); }
    /// <summary>
    /// Listener registration does nothing: the tests hand clip events to the current goal through
    /// UnitArena.AnimEvent instead.
    /// </summary>
    public override void AddAnimEventListener(string eventName, RALRENOR.Units.Renderers.IAnimEventListener listener) { }
    public override void RemoveAnimEventListener(string eventName, RALRENOR.Units.Renderers.IAnimEventListener listener) { }
    public override void HideHealthBar() { }
    public override void ShowHealthBar() { }
    public override void HideVisuals() { }
    public override void HideUnit() { }
    public override void ShowUnit() { }
    public override void SetLevel(int level) { }
    public override void ConfigureForGod(God god) { }
    public override void ManuallyTriggerAnimationEvent(string eventName) { }
    public override void Flash(Color color, float time) { }
    public override void ClearFlashes() { }
    /// <summary>
    /// An empty array rather than null, so callers can loop over it.
    /// </summary>
    public override Renderer[] GetRenderersToSwap() { return new Renderer[0]; }
    public override void PreventYClipSet() { }
    public override void CreateYClipMaterialInstance() { }
    public override void SetYClipMaterial(string shaderName) { }
    public override void ClearYClipMaterial() { }
    public override bool UsesYClip() { return false; }
    public override bool IsScalingOut() { return false; }
    public override void RevertColor() { }
    public override void PopOut(float time, AnimationCurve curve) { }
    public override string GetExplosionName() { return ExplosionName; }
    public override float GetMovementAnimationOffset(float overrideSpeed = 0) { return 0f; }
    public override float GetExplosionScale() { return 1f; }
    public override bool HasExplosionPrefab() { return ExplosionName != null; }
    public override void SetAnimationSpeed(float speed, bool freeze = false) { }
    public override float GetAnimationSpeed() { return 1f; }
    public override void ShowSpawnEffect() { }
    public override void Freeze(bool freeze) { }
    public override void TriggerSmallBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos) { }
    public override void TriggerLargeBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos) { }
    public override Material GetSharedMaterial() { return null; }
    public override void LockFlashes(bool locked) { }
    /// <summary>
    /// Fixed values: every animation lasts 1 and is always at time 0.
    /// </summary>
    public override float GetDurationOfCurrentAnim() { return 1f; }
    public override float GetCurrentAnimationTime() { return 0f; }
}

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own UnitArena.
/// </summary>
public class UnitKindsTests
{
    private readonly UnitArena m_arena;

    public UnitKindsTests()
    {
        m_arena = new UnitArena();
        // Two frames run before any test body builds its prefabs.
        TestArena.DamageNumberPool();
        Engine.RunFrames(2);
    }

    // A projectile prefab under Resources, as the unit prefabs name them (the arena holds the scene's ProjectileManager).
    private GameObject ProjectilePrefab<T>(string name) where T : Projectile
    {
        // The inactive root keeps the prefab under it inactive in the hierarchy, so it is never
        // live in the scene itself.
        var root = new GameObject("ProjectilePrefabs");
        root.SetActive(false);
        var go = new GameObject(name);
        go.transform.SetParent(root.transform, false);
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.05f;
        // Registers the projectile component under the prefab's name.
        Resources.Register(name, go.AddComponent<T>());
        // The GameObject is returned because that is what Archer.ProjectilePrefab is assigned.
        return go;
    }

    [Fact]
    public void ArcherShootsAnArrowThatDamagesTheEnemyUnitInRange()
    {
        // Speed 0 keeps the archer where it spawns; its hit strength is the 3 that Stats sets.
        UnitBattleStats stats = UnitArena.Stats(20f, 0f);
        // A range of 4 from the archer at the origin reaches the near giant at distance 3 but not
        // the far one at sqrt(3² + 8²) ≈ 8.5.
        stats.UnitAttackMaxRange = 4f;
        stats.UnitEngagementRange = 4f;
        var archerPrefab = m_arena.UnitPrefab<Archer>("Archer_Test", stats);
        archerPrefab.ProjectilePrefab = ProjectilePrefab<Arrow>("Arrow_Test");
        // Arrows start from the archer's own position.
        archerPrefab.ProjectileLaunchPoint = archerPrefab.transform;
        var giantPrefab = m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 0f));
        m_arena.Arena.StartFighting();
        Giant near = m_arena.Spawned(1, giantPrefab, new Vector3(0, 0, 3));
        Giant far = m_arena.Spawned(1, giantPrefab, new Vector3(3, 0, 8));
        Archer archer = m_arena.Spawned(0, archerPrefab, new Vector3(0, 0, 0));

        // Waits up to 60 frames for the ranged attack goal to take over.
        Assert.True(UnitArena.RunUntil(() => archer.GetGoalSelector().CurrentGoal is ProjectileAttackEntityGoal, 60));
        Engine.RunFrames(20);
        // The release event reaches the attack goal, which creates the arrow that FindObjectOfType
        // picks up next.
        UnitArena.AnimEvent(archer, "projectileReleased");
        Arrow arrow = UnityEngine.Object.FindObjectOfType<Arrow>();
        // No physics simulation here: the arrow lands on the target, as its flight would end.
        arrow.transform.position = near.GetPos();
        arrow.OnCollisionEnter(new Collision(near.GetComponent<Collider>(), Vector3.down, null));

        // 20 - 3 = 17 for the struck giant; the far one keeps its full 20.
        Assert.Equal(17f, near.Health, 3);
        Assert.Equal(20f, far.Health, 3);
    }

    [Fact]
    public void WarClericPulseHealsEachInjuredFriendInItsRadiusOnce()
    {
        UnitBattleStats stats = UnitArena.Stats(20f, 0f);
        stats.UnitAttackMaxRange = 2f;
        // A 5-second interval between attacks keeps a second pulse out of the 60 frames run below,
        // which the single +3 heals asserted at the end rely on.
        stats.TimeBetweenAttacksMin = stats.TimeBetweenAttacksMax = 5f;
        var clericPrefab = m_arena.UnitPrefab<WarCleric>("WarCleric_Test", stats);
        // Gives the cleric the UnitRenderer it registers its animation watcher with.
        clericPrefab.gameObject.AddComponent<PlainUnitRenderer>();
        // Graphics settings as loaded at boot (low-quality effects: the pulse's disc, not a projector).
        FieldInfo settings = typeof(LocalSettings).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        // Replaces the private static singleton with a fresh LocalSettings made through its
        // non-public constructor (the true argument).
        settings.SetValue(null, Activator.CreateInstance(typeof(LocalSettings), true));
        m_arena.Arena.Parts(clericPrefab);
        var giantPrefab = m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 0f));
        m_arena.Arena.StartFighting();
        // The cleric's side is this machine's player (seat 1); the enemy is on the board first, as its towers would be.
        Giant enemy = m_arena.Spawned(0, giantPrefab, new Vector3(-1, 0, 0));
        // Near stands at 1.5, inside the radius of 2. Far stands at 3, outside it.
        Giant near = m_arena.Spawned(1, giantPrefab, new Vector3(0, 0, 1.5f));
        Giant far = m_arena.Spawned(1, giantPrefab, new Vector3(0, 0, 3f));
        foreach (Giant g in new[] { near, far, enemy })
        {
            // Each giant takes 10 from the opposing god: 20 → 10.
            g.TakeDamage(g == enemy ? m_arena.Gods(1) : m_arena.Gods(0), Vector3.zero, 10f, false);
        }
        WarCleric cleric = m_arena.Spawned(1, clericPrefab, new Vector3(0, 0, 0));
        // The cleric also drops to 10, so the pulse has to heal it as well: 10 → 13.
        cleric.TakeDamage(m_arena.Gods(0), Vector3.zero, 10f, false);

        Engine.RunFrames(60);

        // Healed once by 3. The far friend and the enemy stay at 10.
        Assert.Equal(13f, near.Health, 3);
        Assert.Equal(10f, far.Health, 3);
        Assert.Equal(10f, enemy.Health, 3);
        Assert.Equal(13f, cleric.Health, 3);
    }

    // The scene's FormationManager with one formation template: its child transforms are the slots (the first is
    // where the commander stands).
    internal static GameObject Formations(string name, params Vector3[] slots)
    {
        var root = new GameObject("FormationPrefabs");
        root.SetActive(false);
        var formation = new GameObject(name);
        formation.transform.SetParent(root.transform, false);
        // Template settings: the preferred agent type is the id UnitArena registers as
        // "MediumFormation", and the fallback is its Medium id.
        Formation f = formation.AddComponent<Formation>();
        f.CatchUpSpeedRatio = 1.5f;
        f.SlowDownAmount = 0.5f;
        f.CatchUpDistanceCutoff = 5f;
        f.PrefferedAgentType = -334000983;
        f.FallbackAgentType = UnitArena.MediumAgent;
        // Spawns face the nearest enemy tower (there are none here: the arena has no baked path tables to measure by).
        f.SpawnTarget = Formation.PreferredSpawnTarget.Tower;
        // Child order gives the slot order. Child 0 is the commander's slot.
        foreach (Vector3 slot in slots)
        {
            var point = new GameObject("Slot");
            point.transform.SetParent(formation.transform, false);
            point.transform.localPosition = slot;
        }
        var managerGo = new GameObject("FormationManager");
        // The manager is kept inactive while Formations is assigned and activated afterwards, so
        // its Awake already sees the template.
        managerGo.SetActive(false);
        managerGo.AddComponent<FormationManager>().Formations = new[] { formation };
        managerGo.SetActive(true);
        // Clears the static Instance through its non-public setter before the new UnitGroupManager
        // is created, so no earlier manager is left as Instance.
        typeof(UnitGroupManager).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        new GameObject("UnitGroupManager").AddComponent<UnitGroupManager>();
        // One frame for the new components to start.
        Engine.RunFrames(1);
        return formation;
    }

    [Fact]
    public void NecromancerSummonsMinionsInFormationThatFollowItAndDieWithIt()
    {
        // Four slots: the commander's at the origin and three behind it.
        GameObject formation = Formations("Formation_Necro", Vector3.zero, new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(0, 0, -2));
        // Minions get 5 health.
        var minionPrefab = m_arena.UnitPrefab<NecroSpawn>("NecroSpawn_Test", UnitArena.Stats(5f, 0f));
        var necroPrefab = m_arena.UnitPrefab<Necromancer>("Necromancer_Test", UnitArena.Stats(20f, 0f));
        m_arena.Arena.Parts(necroPrefab);
        SummonProperties summon = necroPrefab.GetComponent<SummonProperties>();
        summon.Minion = minionPrefab;
        // The same template is used for summoning and for marching.
        summon.Formation = necroPrefab.MovementFormation = formation;
        m_arena.Arena.StartFighting();
        Giant enemy = m_arena.Spawned(0, m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 0f)), new Vector3(0, 0, 8));
        Necromancer necro = m_arena.Spawned(1, necroPrefab, new Vector3(0, 0, -5));
        // Facing -z turns the slot offsets 180° about y: slot (-1,0,-1) becomes (1,0,1), which
        // from (0,0,-5) gives (1,0,-4).
        necro.transform.forward = Vector3.back;

        Assert.True(UnitArena.RunUntil(() => necro.GetGoalSelector().CurrentGoal is SummonMinionsGoal, 30));
        // Start and finish events with five frames between; the minions are checked one step after
        // the finish.
        UnitArena.AnimEvent(necro, "summonStarted");
        Engine.RunFrames(5);
        UnitArena.AnimEvent(necro, "summonFinished");
        Engine.Step();
        // Filtering by NecroSpawn leaves the necromancer itself out of the list.
        List<Entity> minions = EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods(1), EntityType.Unit).FindAll(e => e is NecroSpawn);

        // Three minions for four slots: the first slot is the necromancer's own.
        Assert.Equal(3, minions.Count);
        Assert.Equal(3, necro.SummonDetails.currentMinionCount);
        // Slot (-1,0,-1) rotated to (1,0,1); the next line is slot (1,0,-1) rotated to (-1,0,1).
        Assert.Equal(new Vector3(1, 0, -4), minions[1].GetPos());
        Assert.Equal(new Vector3(-1, 0, -4), minions[2].GetPos());
        var slots = new List<int>();
        foreach (Entity e in minions)
        {
            var minion = (NecroSpawn)e;
            Assert.Same(necro, minion.GetMaster());
            Assert.Same(necro.UnitGroup, minion.UnitGroup);
            slots.Add(minion.DesiredPosition);
        }
        // DesiredPosition counts 0, 1, 2 in list order.
        Assert.Equal(new[] { 0, 1, 2 }, slots.ToArray());

        // 50 damage is more than the 20 health.
        necro.TakeDamage(m_arena.Gods(0), Vector3.zero, 50f, false);
        // Unity's equality treats a destroyed object as null, so this waits until the necromancer
        // has left the scene.
        Assert.True(UnitArena.RunUntil(() => necro == null, 300));
        // No units of its god remain, so the minions died with their master.
        Assert.Empty(EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods(1), EntityType.Unit));
        // The enemy was never hit.
        Assert.Equal(20f, enemy.Health, 3);
    }

    [Fact]
    public void BomberWalksToTheEnemyTowerAndBlowsItselfUpOnce()
    {
        var towerPrefab = m_arena.TowerPrefab(100f);
        var bomberPrefab = m_arena.UnitPrefab<Bomber>("Bomber_Test", UnitArena.Stats(20f, 2f));
        m_arena.Arena.Parts(bomberPrefab);
        // Setting ExplosionName makes HasExplosionPrefab true.
        bomberPrefab.gameObject.AddComponent<PlainUnitRenderer>().ExplosionName = "BomberBlast";
        ExplosionManager.Instance.ExplosionPrefabs.Add(new GameObject("BomberBlast"));
        m_arena.Arena.StartFighting();
        // Tower of god 1 at z = 3, straight ahead of the bomber spawned at z = -3.
        StatusEffectTower tower = m_arena.Arena.Spawn(m_arena.Gods(1), towerPrefab, new Vector3(0, 0, 3), 1);
        Bomber bomber = m_arena.Spawned(0, bomberPrefab, new Vector3(0, 0, -3));

        Assert.True(UnitArena.RunUntil(() => bomber.IsDead(), 300));
        // Position at the moment of death, used to find blasts placed there.
        Vector3 blast = bomber.GetPos();
        // The registered "BomberBlast" prefab sits at the origin and blast.z is above 2, so only
        // copies placed at the blast are counted.
        int blasts = Array.FindAll(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "BomberBlast" && g.transform.position == blast).Length;
        Assert.True(UnitArena.RunUntil(() => bomber == null, 300));

        // It blew up close to the tower at z = 3.
        Assert.True(blast.z > 2f);
        Assert.True(bomber.NotReallyDead);
        // 100 - 5 = 95: the tower attack strength from Stats, applied once.
        Assert.Equal(95f, tower.Health, 3);
        // Found by its clone name, then checked against the blast position.
        GameObject parachute = GameObject.Find("BomberDeath(Clone)");
        Assert.NotNull(parachute);
        Assert.Equal(blast, parachute.transform.position);
        Assert.Equal(1, blasts);
        // The bomber is gone from its god's units.
        Assert.Empty(EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods(0), EntityType.Unit));
    }

    [Fact]
    public void CastGroupTakesSlotsByItsSideOfTheCommanderAndTheDeadLeaveIt()
    {
        // A commander slot plus two flanking slots one unit behind.
        GameObject formation = Formations("Formation_Trio", Vector3.zero, new Vector3(-1, 0, -1), new Vector3(1, 0, -1));
        var towerPrefab = m_arena.TowerPrefab(100f);
        var giantPrefab = m_arena.UnitPrefab<Giant>("Giant_Test", UnitArena.Stats(20f, 1f));
        giantPrefab.MovementFormation = formation;
        m_arena.Arena.StartFighting();
        // The tower at z = 12 gives the group a target to march at.
        m_arena.Arena.Spawn(m_arena.Gods(1), towerPrefab, new Vector3(0, 0, 12), 1);

        // A card of three giants, cast as a group in the giants' formation; the god sits behind its half.
        m_arena.Gods(0).transform.position = new Vector3(0, 0, -20);
        var options = new EntitySpawnOptions(giantPrefab, new Vector3(0, 0, -9));
        options.NumToSpawn = 3;
        options.NeedsFormation = true;
        options.FormationOrient = EntitySpawnOptions.FormationOrientation.Specified;
        options.FormationDirection = Vector3.forward;
        // Reserves three net ids, one for each giant.
        options.NetId = NetManager.Instance.AssignNetIdForServer(3);
        GameObject[] spawned = null;
        // The callback stores the spawned objects; the five frames below let it run before spawned
        // is read.
        EntityManager.Instance.SpawnEntities(m_arena.Gods(0), options, objs => spawned = objs);
        Engine.RunFrames(5);
        // Index 0 is the commander, then the left and right giants.
        Giant commander = spawned[0].GetComponent<Giant>(), left = spawned[1].GetComponent<Giant>(), right = spawned[2].GetComponent<Giant>();
        // Read before the group moves: (0,0,-9) + slot (-1,0,-1) facing +z = (-1,0,-10).
        Vector3 leftSpawn = left.GetPos();
        foreach (GameObject go in spawned)
        {
            UnitArena.AnimEvent(go.GetComponent<Giant>(), "SpawnComplete");
        }
        // Forty frames of marching before the slots are read.
        Engine.RunFrames(40);
        UnitGroup group = commander.UnitGroup;
        // Slot numbers leave out the commander: left holds 0 and right holds 1.
        int leftSlot = left.DesiredPosition, rightSlot = right.DesiredPosition;

        left.TakeDamage(m_arena.Gods(1), Vector3.zero, 50f, false);
        // Left dies first, then the commander.
        commander.TakeDamage(m_arena.Gods(1), Vector3.zero, 50f, false);

        Assert.Equal(new Vector3(-1, 0, -10), leftSpawn);
        Assert.Same(group, right.UnitGroup);
        Assert.Equal(0, leftSlot);
        Assert.Equal(1, rightSlot);
        // Only right is left in the group, and it is promoted to commander.
        Assert.Equal(new Unit[] { right }, group.Units.ToArray());
        Assert.Same(right, group.GetCommander());
        Assert.True(right.IsCommander());
    }
}
