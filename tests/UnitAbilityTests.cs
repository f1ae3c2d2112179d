// The Witch, Ice Golem, Demon Lord, Undying Horror and WarBot: units with their own goal
// lists, in UnitTests' UnitArena — their own parts as the start builds them (Arena.Parts), spawned through
// EntityManager.SpawnEntities as a cast card does, run by their own Awake goal lists on the master; the animation
// events their clips would fire are handed to the current goal, as UnitTests does.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Projectiles;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using UnityEngine;
using Xunit;

public class UnitAbilityTests
{
    /// <summary>
    /// The arena each test builds in the constructor; xUnit makes a new instance of this class for
    /// every test, so no spawned unit, god or tower carries over between tests.
    /// </summary>
    private readonly UnitArena m_arena;
    /// <summary>
    /// Inactive parent for the projectile prefabs, so the objects made under it stay inactive in
    /// the hierarchy instead of running as live projectiles in the scene.
    /// </summary>
    private readonly GameObject m_prefabRoot;

    public UnitAbilityTests()
    {
        m_arena = new UnitArena();
        m_prefabRoot = new GameObject("TestPrefabs");
        // Deactivated before any child is added, so each projectile prefab is inactive from the
        // moment it is parented here.
        m_prefabRoot.SetActive(false);
        TestArena.DamageNumberPool();
        Engine.RunFrames(2);
        // Fighting starts only after two frames have run, so every test begins with the arena
        // already in its fighting state.
        m_arena.Arena.StartFighting();
    }

    // Base towers far from the fight, as the board has them: units look for an enemy tower to head for.
    private void BaseTowers()
    {
        // One 100-health tower prefab serves both sides; the seat argument on each spawn decides
        // the owner.
        StatusEffectTower tower = m_arena.TowerPrefab(100f);
        // Opposite corners, about 21 m from the origin where the fights happen, so the towers
        // never fall inside an attack's reach or radius.
        m_arena.Arena.Spawn(m_arena.Gods(0), tower, new Vector3(-15, 0, -15), 0);
        m_arena.Arena.Spawn(m_arena.Gods(1), tower, new Vector3(15, 0, 15), 1);
    }

    // A projectile prefab under Resources, as the unit prefabs name them.
    private T ProjectilePrefab<T>(string name) where T : Projectile
    {
        var go = new GameObject(name);
        // Parented without keeping world position, so it sits at the inactive root's origin.
        go.transform.SetParent(m_prefabRoot.transform, false);
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.05f;
        T projectile = go.AddComponent<T>();
        // Registered under the same name it is given, so a unit that looks its projectile up by
        // name gets this object.
        Resources.Register(name, projectile);
        return projectile;
    }

    /// <summary>
    /// An enemy target with 20 health by default and a zero second stat. The prefab name joins god
    /// and position, so two soldiers at different spots are distinct prefabs.
    /// </summary>
    private Giant Soldier(int god, Vector3 pos, float health = 20f)
    {
        return m_arena.Spawned(god, m_arena.UnitPrefab<Giant>("Giant_" + god + "_" + pos, UnitArena.Stats(health, 0f)), pos);
    }

    /// <summary>
    /// Typed as object because the tests only check its type with "is" and read its private fields.
    /// </summary>
    private static object Goal(Unit unit) { return unit.GetGoalSelector().CurrentGoal; }

    // ---------- Witch ----------

    private Witch WitchPrefab(StatusEffect hex)
    {
        UnitBattleStats stats = UnitArena.Stats(20f, 1f);
        // A 4 m reach holds both soldiers of the witch test, at 2 m and 3 m.
        stats.UnitAttackMaxRange = stats.UnitEngagementRange = 4f;
        stats.DamageRadius = 0.3f;
        stats.TimeBetweenAttacksMin = stats.TimeBetweenAttacksMax = 2f; // longer than the skull's flight
        Witch prefab = m_arena.UnitPrefab<Witch>("Witch_Test", stats);
        prefab.gameObject.AddComponent<PlainUnitRenderer>();
        m_arena.Arena.Parts(prefab);
        prefab.ProjectileLaunchPoint = prefab.transform;
        // The status the skull applies on a hit.
        prefab.AttackStatusEffect = hex;
        return prefab;
    }

    [Fact]
    public void WitchRisesThenHexesEachEnemyInReachOnceWithItsSkull()
    {
        StatusEffect hex = TestArena.Effect("Hexed", 30f, AttributeModifier.ModifierType.Slow, 0.5f);
        // The hex is indexed before any unit is spawned that could carry it.
        TestArena.StatusEffectIndex(hex);
        BaseTowers();
        Witch prefab = WitchPrefab(hex);
        // The nearer soldier at 2 m, so the first skull goes to it; the second soldier stands at 3
        // m.
        Giant first = Soldier(0, new Vector3(0, 0, 2));
        Giant second = Soldier(0, new Vector3(3, 0, 0));
        // Spawned through Arena.Spawn rather than Spawned, so its own spawn sequence runs; the
        // rise is read ten frames later.
        Witch witch = m_arena.Arena.Spawn(m_arena.Gods(1), prefab, Vector3.zero);

        Engine.RunFrames(10);
        float risen = witch.GetPos().y;
        // The two spawn clip events end the spawn, so its attack goal can take over.
        UnitArena.AnimEvent(witch, "bobStarted");
        UnitArena.AnimEvent(witch, "SpawnComplete");
        var hexed = new List<string>();
        for (int shot = 0; shot < 2; ++shot)
        {
            // Waits up to 120 frames for the attack goal to be mid-swing before the release event
            // is fired.
            Assert.True(UnitArena.RunUntil(() => Goal(witch) is WitchAttackEntityGoal && (bool)TestArena.GetPrivate(Goal(witch), "m_attacking"), 120));
            UnitArena.AnimEvent(witch, "projectileReleased");
            // Shot 0 waits for the soldiers' total health to drop below 40. Shot 1 waits for it to
            // drop below 37, so it waits for a new hit after the first skull left 17 + 20.
            Assert.True(UnitArena.RunUntil(() => first.Health + second.Health < 40f - 3f * shot, 300));
            hexed.Add(first.HasStatusEffect(hex) + " " + second.HasStatusEffect(hex));
        }

        Assert.True(risen > 0f);
        // The first skull hexed only the nearer soldier; the second skull went to the one still
        // unhexed.
        Assert.Equal(new[] { "True False", "True True" }, hexed.ToArray());
        Assert.Equal(17f, first.Health, 3);
        Assert.Equal(17f, second.Health, 3);
    }

    // ---------- Ice Golem ----------

    private IceGolem IceGolemPrefab(StatusEffect chill)
    {
        // Graphics settings as loaded at boot (the golem's Update sets its projector by them).
        typeof(LocalSettings).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(LocalSettings), true));
        // A fresh StatusAreaEffectManager object is created in the scene each time this prefab is
        // built.
        new GameObject("StatusAreaEffectManager").AddComponent<StatusAreaEffectManager>();
        UnitBattleStats stats = UnitArena.Stats(20f, 0f);
        stats.UnitAttackMaxRange = stats.UnitEngagementRange = 5f;
        stats.SecondaryAttackRange = 1.5f;
        // The smash does 6, so the front soldier drops from 20 to 14.
        stats.SecondaryAttackStrength = 6f;
        stats.SecondaryAttackStartup = stats.SecondaryAttackTime = 0.2f;
        stats.TurnSpeed = 100f;
        // 20 health drained over 10 s is 2 per second, so the 100 frames of the test (2 s at 50 a
        // second) cost 4 health.
        stats.HealthDrainTime = 10f;
        // The aura widens from 1 to 3 over 2 s, which is 1 m per second: one second of frames
        // gives the starting radius + 1.
        stats.RadiusIncreaseMin = 1f;
        stats.RadiusIncreaseMax = 3f;
        stats.RadiusIncreaseTime = 2f;
        IceGolem prefab = m_arena.UnitPrefab<IceGolem>("IceGolem_Test", stats);
        prefab.gameObject.AddComponent<PlainUnitRenderer>();
        // A 90° cone-shaped area attack: the soldier ahead at +z is inside it, while the one
        // behind at -z is outside it.
        prefab.KeywordStats.AttackModifier = AttackModifier.AreaOfEffect | AttackModifier.Cone;
        prefab.KeywordStats.ConeDegrees = 90f;
        m_arena.Arena.Parts(prefab);
        prefab.ProjectileLaunchPoint = prefab.transform;
        prefab.GetComponent<StatusEffectArea>().Status = chill;
        return prefab;
    }

    [Fact]
    public void IceGolemSmashesTheEnemyInItsConeNotTheOneBehindWhileItsAuraGrowsAndItsHealthDrains()
    {
        StatusEffect chill = TestArena.Effect("Chilled", 1f, AttributeModifier.ModifierType.Slow, 0.5f);
        TestArena.StatusEffectIndex(chill);
        BaseTowers();
        // Front at 1 m ahead, behind at 1.2 m back, and outside at 2.5 m to the side. The outside
        // soldier is beyond the 1.5 m smash range, and only the full 3 m aura reaches it.
        Giant front = Soldier(0, new Vector3(0, 0, 1f));
        Giant behind = Soldier(0, new Vector3(0, 0, -1.2f));
        Giant outside = Soldier(0, new Vector3(2.5f, 0, 0));
        IceGolem golem = m_arena.Spawned(1, IceGolemPrefab(chill), Vector3.zero);

        Assert.True(UnitArena.RunUntil(() => Goal(golem) is IceGolemAttackEntityGoal && (bool)TestArena.GetPrivate(Goal(golem), "m_attacking"), 60));
        UnitArena.AnimEvent(golem, "meleeAttack");
        UnitArena.AnimEvent(golem, "attackFinished");
        // Read right after the smash: the soldier behind already has the chill but took no damage,
        // and the outside soldier has no chill yet.
        bool behindChilled = behind.HasStatusEffect(chill), outsideChilled = outside.HasStatusEffect(chill);
        float health = golem.Health, radius = golem.GetComponent<StatusEffectArea>().Radius;
        Engine.RunFrames(50); // 1 s
        float grown = golem.GetComponent<StatusEffectArea>().Radius;
        Engine.RunFrames(50); // grown to its full 3

        Assert.Equal(14f, front.Health, 3);
        Assert.Equal(20f, behind.Health, 3);
        Assert.Equal(20f, outside.Health, 3);
        Assert.True(behindChilled);
        Assert.False(outsideChilled);
        // Now chilled, because the aura grew to 3 m and the soldier stands at 2.5 m.
        Assert.True(outside.HasStatusEffect(chill));
        Assert.Equal(radius + 1f, grown, 2);
        Assert.Equal(3f, golem.GetComponent<StatusEffectArea>().Radius, 3);
        Assert.Equal(health - 4f, golem.Health, 2);
    }

    [Fact]
    public void IceGolemDrainedToDeathCountsItsDeathOnceThenShattersIntoGibsAndItsAuraLetsGo()
    {
        StatusEffect chill = TestArena.Effect("Chilled", 1f, AttributeModifier.ModifierType.Slow, 0.5f);
        TestArena.StatusEffectIndex(chill);
        BaseTowers();
        Giant near = Soldier(0, new Vector3(0, 0, 3f));
        IceGolem prefab = IceGolemPrefab(chill);
        // Set on the prefab before spawning: 20 health drained in 0.5 s takes about 25 frames,
        // well inside the 60-frame wait.
        prefab.AllBattleStats.BattleStats[0].HealthDrainTime = 0.5f;
        // The DEATH callback's value is expected to equal this modifier, 2, and only one death may
        // be recorded.
        prefab.AllBattleStats.BattleStats[0].ExpKillModifier = 2f;
        // Spawned 1 m from the soldier at z = 3, inside the aura, so the soldier is chilled when
        // the golem dies.
        IceGolem golem = m_arena.Spawned(1, prefab, new Vector3(0, 0, 2f));
        var deaths = new List<float>();
        golem.AddCallback(Entity.EntityCallbackType.DEATH, new EntityCallback(Entity.EntityCallbackType.DEATH, (e, v) => deaths.Add(v)));

        Assert.True(UnitArena.RunUntil(() => golem.IsDead(), 60));
        bool chilled = near.HasStatusEffect(chill);
        Engine.RunFrames(10);
        // The shatter clip's event, fired by hand. It must put the "IceGibs(Clone)" object at the
        // golem's position and free the soldier from the aura.
        golem.EventTriggered("deathShatter");
        Vector3 at = golem.GetPos();

        Assert.True(chilled);
        Assert.Equal(new[] { 2f }, deaths.ToArray());
        Assert.Equal("DieGoal", Goal(golem).ToString());
        GameObject gibs = GameObject.Find("IceGibs(Clone)");
        Assert.NotNull(gibs);
        Assert.Equal(at, gibs.transform.position);
        Assert.False(near.HasStatusEffect(chill));
    }

    // ---------- Demon Lord ----------

    private DemonLord DemonLordPrefab()
    {
        UnitBattleStats stats = UnitArena.Stats(30f, 1f);
        // Charge range 3 with a 3 s cooldown; the test ends well inside that cooldown, so
        // CanLaunchIntoAir must still be false after landing.
        stats.UnitChargeRange = 3f;
        stats.UnitChargeCooldown = 3f;
        stats.ChargeModifier = 2f;
        stats.SecondaryAttackRange = 5f;
        // A 1.5 m radius and 12 damage: the target drops from 100 to 88. The tower 3 m beyond it
        // stays at 100.
        stats.SecondaryAttackRadius = 1.5f;
        stats.SecondaryAttackStrength = 12f;
        stats.TurnSpeed = stats.FlightTurnSpeed = 10f;
        DemonLord prefab = m_arena.UnitPrefab<DemonLord>("DemonLord_Test", stats);
        prefab.gameObject.AddComponent<PlainUnitRenderer>();
        // Removed at once rather than at frame end, so the DemonLordPathfinder is the only
        // pathfinder the prefab has when Parts runs.
        UnityEngine.Object.DestroyImmediate(prefab.GetComponent<RALRENOR.Pathfinding.UnityPathfinder>());
        var pathfinder = prefab.gameObject.AddComponent<DemonLordPathfinder>();
        pathfinder.Agent = prefab.GetComponent<UnityEngine.AI.NavMeshAgent>();
        pathfinder.FlightMovement = prefab.gameObject.AddComponent<AmbientFlightMovement>();
        // The flying pathfinder is wired by hand to the prefab's own NavMeshAgent, its flight
        // movement and the unit itself.
        pathfinder.ThisUnit = prefab;
        m_arena.Arena.Parts(prefab);
        return prefab;
    }

    [Fact]
    public void DemonLordLaunchesDiveBombsTheEnemyTowerThenLandsAndMustWaitToFlyAgain()
    {
        StatusEffectTower towerPrefab = m_arena.TowerPrefab(100f);
        // The towers under attack are this machine's player's (seat 1): the other side's are hidden on spawn.
        StatusEffectTower target = m_arena.Arena.Spawn(m_arena.Gods(1), towerPrefab, new Vector3(0, 0, 6), 1);
        StatusEffectTower beside = m_arena.Arena.Spawn(m_arena.Gods(1), towerPrefab, new Vector3(0, 0, 9), 1);
        // Seat 0 gets only a far tower of its own; the demon's goals then go after seat 1's towers
        // at z = 6 and z = 9.
        m_arena.Arena.Spawn(m_arena.Gods(0), towerPrefab, new Vector3(15, 0, -15), 0);
        // The two near towers drop in from above; the demon is spawned only once both rest at y =
        // 0.
        Assert.True(UnitArena.RunUntil(() => target.GetPos().y == 0f && beside.GetPos().y == 0f, 300)); // the towers' drop-in
        DemonLord demon = m_arena.Spawned(0, DemonLordPrefab(), Vector3.zero);

        Assert.True(UnitArena.RunUntil(() => Goal(demon) is LaunchIntoAirGoal, 60));
        // The leaveGround event is followed by 20 frames of rising before the height is read.
        UnitArena.AnimEvent(demon, "leaveGround");
        Engine.RunFrames(20);
        float height = demon.GetPos().y;
        UnitArena.AnimEvent(demon, "launchComplete");
        // One step after launchComplete before the Flying keyword is read.
        Engine.Step();
        bool flew = demon.CurrentKeywordStats.Flying;
        Assert.True(UnitArena.RunUntil(() => Goal(demon) is FlyingDiveBombGoal, 60));
        UnitArena.AnimEvent(demon, "divebombStart");
        // Waits for the dive's hit on the target tower, up to 120 frames.
        Assert.True(UnitArena.RunUntil(() => target.Health < 100f, 120));
        Vector3 landed = demon.GetPos();
        // Position read before this event: the dive ends on the ground past z = 5, next to the
        // target.
        UnitArena.AnimEvent(demon, "landingComplete");
        Engine.RunFrames(5);

        Assert.True(height > 0.3f);
        Assert.True(flew);
        Assert.Equal(88f, target.Health, 3);
        Assert.Equal(100f, beside.Health, 3);
        Assert.True(landed.y < 0.1f && landed.z > 5f); // beside the tower
        Assert.False(demon.CurrentKeywordStats.Flying);
        Assert.False(demon.CanLaunchIntoAir());
        Assert.IsType<DemonLordGroundedAttackGoal>(Goal(demon));
    }

    // ---------- Undying Horror ----------

    private UndyingHorror HorrorPrefab()
    {
        // The scene's health-bar builder (the horror's renderer is the game's, which adds a bar).
        var bars = new GameObject("HealthBars");
        // Kept inactive, so the builder component does not run as a live object in the scene.
        bars.SetActive(false);
        // Instance has a non-public setter, so reflection installs this builder for the horror's
        // renderer to find.
        typeof(HealthBarBuilder).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { bars.AddComponent<HealthBarBuilder>() });
        UnitBattleStats stats = UnitArena.Stats(20f, 0f);
        // The cocoon has 8 health and hatches after 1 s. Its landing hits 5 damage in 1.5 m, so
        // the soldier at 0.5 m drops to 15 and the one at 4 m keeps 20.
        stats.CocoonHealth = 8f;
        stats.RespawnTime = 1f;
        stats.SecondaryAttackRadius = 1.5f;
        stats.SecondaryAttackStrength = 5f;
        UndyingHorror prefab = m_arena.UnitPrefab<UndyingHorror>("UndyingHorror_Test", stats);
        var renderer = prefab.gameObject.AddComponent<RALRENOR.Units.Renderers.UndyingHorrorRenderer>();
        // The renderer is kept off its animation instance, with the unit's own object as its
        // skinned root and an Animator of its own.
        renderer.DontUseAnimInstance = true;
        renderer.SkinnedRoot = prefab.gameObject;
        prefab.gameObject.AddComponent<Animator>();
        m_arena.Arena.Parts(prefab);
        // Set after Parts, with an Arrow made through ProjectilePrefab.
        prefab.ProjectilePrefab = ProjectilePrefab<Arrow>("HorrorShot_Test").gameObject;
        prefab.ProjectileLaunchPoint = prefab.transform;
        return prefab;
    }

    // The cocoon's hatch clip reaching its event (the animator calls it).
    private static void CocoonClipEvent(UndyingHorror horror)
    {
        // The cocoon exists only as a private field of the horror, so the test reads it from
        // there.
        var cocoon = (UndyingHorrorCocoon)TestArena.GetPrivate(horror, "m_cocoonInstance");
        // Calls the cocoon's private handler directly, standing in for the clip event that makes
        // it hatch.
        typeof(UndyingHorrorCocoon).GetMethod("_onAnimEventTriggered", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cocoon, null);
    }

    private UndyingHorror HatchedHorror(Vector3 pos)
    {
        UndyingHorror horror = m_arena.Arena.Spawn(m_arena.Gods(1), HorrorPrefab(), pos);
        UnitArena.AnimEvent(horror, "SpawnComplete");
        // The spawn cocoon grows over these frames, and the hand-fired clip event then hatches it.
        Engine.RunFrames(15); // the cocoon grows, then hatches
        CocoonClipEvent(horror);
        // Returns once the horror has left its spawn goal.
        Assert.True(UnitArena.RunUntil(() => !(Goal(horror) is UndyingHorrorSpawnGoal), 60));
        return horror;
    }

    [Fact]
    public void UndyingHorrorKilledLaunchesItsBodyIntoACocoonThatHurtsWhereItLandsAndHatchesItWhole()
    {
        BaseTowers();
        UndyingHorror horror = HatchedHorror(Vector3.zero);
        Giant near = Soldier(0, new Vector3(0.5f, 0, 0));
        Giant far = Soldier(0, new Vector3(4f, 0, 0));

        // 50 damage against 20 health: a blow like this must cocoon it rather than kill it.
        horror.TakeDamage(m_arena.Gods(0), Vector3.zero, 50f, false);
        bool cocooned = horror.IsCocooned() && !horror.IsDead() && horror.Modifiers.Invulnerable;
        Assert.True(UnitArena.RunUntil(() => near.Health < 20f, 60));
        float cocoonHealth = horror.Health;
        bool hittable = !horror.Modifiers.Invulnerable;
        // 55 frames is about 1.1 s at 50 a second, just past the 1 s respawn time.
        Engine.RunFrames(55); // the respawn time runs out: the cocoon hatches
        CocoonClipEvent(horror);
        Engine.RunFrames(40);

        Assert.True(cocooned);
        Assert.Equal(15f, near.Health, 3);
        Assert.Equal(20f, far.Health, 3);
        Assert.Equal(8f, cocoonHealth, 3);
        Assert.True(hittable);
        Assert.False(horror.IsCocooned());
        // Hatches back at its full 20 health, not the cocoon's 8.
        Assert.Equal(20f, horror.Health, 3);
        Assert.False(Goal(horror) is UndyingCocoonGoal);
    }

    // ---------- WarBot ----------

    private WarBot WarBotPrefab()
    {
        UnitBattleStats stats = UnitArena.Stats(30f, 0f);
        stats.UnitAttackMaxRange = stats.UnitEngagementRange = 4f;
        stats.SecondaryAttackRadius = 5f; // the laser's length
        stats.FiringTimer = 1f;           // how long it fires
        stats.DamageRadius = 0.1f;        // the laser's radius
        // Two targets at most: of the three enemies in the beam, only the nearest two take damage.
        stats.MaxTargets = 2;
        stats.FlightTurnSpeed = 360f;
        // A 0.2 s charge-up, then a tick every 0.25 s. Across 30 frames three ticks land, taking
        // the first two soldiers from 20 to 11.
        stats.TimeToFirstAttacksMin = stats.TimeToFirstAttacksMax = 0.2f; // the charge-up
        stats.TimeBetweenAttacksMin = stats.TimeBetweenAttacksMax = 0.25f; // between damage ticks
        WarBot prefab = m_arena.UnitPrefab<WarBot>("WarBot_Test", stats);
        prefab.gameObject.AddComponent<PlainUnitRenderer>();
        m_arena.Arena.Parts(prefab);
        return prefab;
    }

    [Fact]
    public void WarBotChargesThenItsLaserTicksDamageIntoTheNearestEnemiesUpToItsMaxTargets()
    {
        BaseTowers();
        // Each side's entities on its own physics layer, as the seats give them: the laser casts against the enemy's.
        m_arena.Gods(0).EntityLayer = 10;
        // The laser casts against the enemy's layer, so the friend standing in the beam on layer
        // 11 is never hit.
        m_arena.Gods(1).EntityLayer = 11;
        // Three enemies in a line at 1.5, 2.5 and 3.5 m, all inside the 5 m beam.
        Giant first = Soldier(0, new Vector3(0, 0, 1.5f));
        Giant second = Soldier(0, new Vector3(0, 0, 2.5f));
        Giant third = Soldier(0, new Vector3(0, 0, 3.5f));
        // A friend of the WarBot standing between them, at 2 m on the same line.
        Giant friend = Soldier(1, new Vector3(0, 0, 2f));
        foreach (Giant g in new[] { first, second, third, friend })
        {
            g.GetComponent<CapsuleCollider>().height = 1f; // man-sized: the beam, aimed at the first's chest, crosses them all
        }
        WarBot warbot = m_arena.Spawned(1, WarBotPrefab(), Vector3.zero);

        Assert.True(UnitArena.RunUntil(() => Goal(warbot) is WarbotAttackEntityGoal && (bool)TestArena.GetPrivate(Goal(warbot), "m_attacking"), 60));
        UnitArena.AnimEvent(warbot, "projectileReleased");
        Engine.RunFrames(30); // three ticks
        float[] ticked = { first.Health, second.Health, third.Health, friend.Health };
        // The 1 s firing time ends during these frames.
        Engine.RunFrames(60); // the laser's firing time runs out
        // Health read here must not change over the next 30 frames, showing the beam has stopped.
        float spent = first.Health;
        Engine.RunFrames(30);

        Assert.Equal(new[] { 11f, 11f, 20f, 20f }, ticked);
        Assert.True(spent < 11f);
        Assert.Equal(spent, first.Health);
        Assert.Equal(spent, second.Health);
        // No Laser object is left in the scene once the firing time is over.
        Assert.Null(UnityEngine.Object.FindObjectOfType<Laser>());
    }

    // On the master, a target that leaves the WarBot's reach is let go once its line-of-sight time (1 s) has run out.
    [Fact]
    public void WarBotLetsGoOfATargetThatLeftItsReachOnceItsLineOfSightTimeRunsOut()
    {
        BaseTowers();
        Giant target = Soldier(0, new Vector3(0, 0, 1.5f));
        WarBot warbot = m_arena.Spawned(1, WarBotPrefab(), Vector3.zero);
        // The WarBot must be in its attack goal before the target is moved.
        Assert.True(UnitArena.RunUntil(() => Goal(warbot) is WarbotAttackEntityGoal, 60));

        target.SetPos(new Vector3(0, 0, -10f)); // out of its 4 m reach

        // After the move, the target must drop out of the WarBot's angular and attack range within
        // 75 frames.
        Assert.True(UnitArena.RunUntil(() => !warbot.EntityInAngularAndAttackRange(target), 75)); // 1.5 s of frames
    }
}
