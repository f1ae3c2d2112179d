// Traps, cast spells, Fire From Sky, Fortify, flag towers and tower attack slots, in the
// UnitArena (EntityTests' arena with a nav board and the seat-1 god as this machine's player): entities spawned through
// EntityManager.SpawnEntities, spells cast through SpellManager.InvokeSpellForGod as the host does; the spells' own
// parts (fireball, pulse) as the start builds them (Arena.Parts).
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a UnitArena with fighting started and a base tower per god. The helpers add
/// prefabs to the net table so traps and spells spawn by name.
/// </summary>
public class TrapSpellTests
{
    private readonly UnitArena m_units;
    private readonly TestArena m_arena;
    /// <summary>
    /// An inactive root for the prefabs built here, so they stay inactive in the hierarchy and only
    /// serve as templates.
    /// </summary>
    private readonly GameObject m_prefabRoot;
    private readonly StatusEffectTower m_tower;

    public TrapSpellTests()
    {
        m_units = new UnitArena();
        m_arena = m_units.Arena;
        m_prefabRoot = new GameObject("TestPrefabs");
        m_prefabRoot.SetActive(false);
        m_arena.StartFighting();
        // A base tower for each god, out of everything's reach: units look for an enemy tower to attack.
        m_tower = m_units.TowerPrefab(100f);
        // The base towers stand at (−15,0,−15) and (15,0,15), farther away than every radius and
        // range used below.
        m_arena.Spawn(m_arena.Gods[0], m_tower, new Vector3(-15, 0, -15), 0);
        m_arena.Spawn(m_arena.Gods[1], m_tower, new Vector3(15, 0, 15), 1);
    }

    /// <summary>
    /// An audio player whose private hook and event arrays are set empty, given to the trap and
    /// tower prefabs in this file.
    /// </summary>
    private static T Silent<T>() where T : AudioPlayer
    {
        var audio = ScriptableObject.CreateInstance<T>();
        TestArena.SetPrivate(audio, "m_hooks", new int[0]);
        TestArena.SetPrivate(audio, "m_events", new AudioEvent[0]);
        return audio;
    }

    // Into the net prefab table, as the project's NetEntityList asset holds every spawnable prefab.
    private void Register(NetEntity prefab)
    {
        // EntityPrefabs is an array, so it is copied to a list, extended and assigned back.
        var list = new List<NetEntity>(m_arena.Prefabs.EntityPrefabs);
        list.Add(prefab);
        m_arena.Prefabs.EntityPrefabs = list.ToArray();
        // NetManager's private caching method runs again on the extended array. Lookups by name,
        // such as GetPrefabIndex below, are made after it.
        typeof(NetManager).GetMethod("_cacheEntityPrefabStringTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NetManager.Instance, null);
    }

    /// <summary>
    /// Parented under the inactive root, so the new object is inactive in the hierarchy from the
    /// start.
    /// </summary>
    private GameObject PrefabObject(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(m_prefabRoot.transform, false);
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private Giant Soldier(int god, Vector3 pos)
    {
        // The name carries the god and position, so each soldier gets its own prefab. The
        // assertions start every soldier at 100 health.
        var prefab = m_units.UnitPrefab<Giant>("Giant_" + god + "_" + pos, UnitArena.Stats(100f, 0f));
        return m_units.Spawned(god, prefab, pos);
    }

    /// <summary>
    /// uses and resetTime become NumUses and ResetTime. The trap hits for 30 after a 0.2 s delay.
    /// </summary>
    private SpikesTrap SpikesPrefab(int uses, float resetTime)
    {
        GameObject go = PrefabObject("Trap_Spikes");
        go.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
        go.AddComponent<Animator>();
        GameObject trigger = Child(go, "Trigger");
        // The trigger sphere sits on a child whose TrapTrigger receives the OnTriggerEnter calls
        // the test makes.
        trigger.AddComponent<SphereCollider>().isTrigger = true;
        trigger.AddComponent<TrapTrigger>();
        SpikesTrap trap = go.AddComponent<SpikesTrap>();
        trap.m_entityType = EntityType.Trap;
        trap.TriggerVisuals = Child(go, "TriggerVisuals");
        trap.UsesRoot = Child(go, "Uses").transform;
        trap.UsesTexts = new TextMeshPro[0];
        trap.AudioPlayer = Silent<TrapAudioPlayer>();
        trap.DelayBeforeTrigger = 0.2f;
        var stats = ScriptableObject.CreateInstance<UnitBattleStats>();
        stats.NumUses = uses;
        stats.ResetTime = resetTime;
        stats.UnitAttackMinRange = 1f;
        stats.UnitAttackStrengthMax = 30f;
        var levels = ScriptableObject.CreateInstance<BattleStatLevels>();
        levels.BattleStats.Add(stats);
        trap.AllBattleStats = levels;
        trap.KeywordStats = TestArena.Keywords();
        // Registered so that the arena can spawn it as a net entity.
        Register(trap);
        return trap;
    }

    [Fact]
    public void SpikesTrapFiresOnAnEnemyInItsTriggerResetsAndIsGoneWhenItsUsesRunOut()
    {
        // God 1's trap at (0,0,2), with 2 uses and a 1 s reset. The friend (god 1) and the enemy
        // (god 0) stand inside it; the bystander is 4 units away.
        SpikesTrap trap = m_arena.Spawn(m_arena.Gods[1], SpikesPrefab(2, 1f), new Vector3(0, 0, 2), 1);
        TrapTrigger trigger = trap.GetComponentInChildren<TrapTrigger>();
        Giant friend = Soldier(1, new Vector3(0.3f, 0, 2));
        Giant enemy = Soldier(0, new Vector3(0, 0, 2.3f));
        Giant bystander = Soldier(0, new Vector3(0, 0, 6));

        // A unit of the trap's own god changes nothing: after 30 frames both uses remain.
        trigger.OnTriggerEnter(friend.GetComponent<Collider>());
        Engine.RunFrames(30);
        bool quietForFriend = trap.IsAbleToBeTriggered() && trap.NumUsesLeft == 2;
        trigger.OnTriggerEnter(enemy.GetComponent<Collider>());
        // 5 frames = 0.1 s, short of the 0.2 s DelayBeforeTrigger, so the trap is still armed.
        Engine.RunFrames(5);
        bool waitedForDelay = trap.IsAbleToBeTriggered();
        // The master fires, then the Trigger RPC reaches every machine (here this one) with the next heartbeats.
        Engine.RunFrames(30);
        // Fired: one use spent, and the enemy is at 100 − 30 = 70.
        bool fired = !trap.IsAbleToBeTriggered() && trap.NumUsesLeft == 1;
        float enemyHealth = enemy.Health;
        // This entry comes while the trap resets, and it adds no hit: the enemy's final 40 = 100 −
        // 2 × 30.
        trigger.OnTriggerEnter(enemy.GetComponent<Collider>());
        // 60 frames = 1.2 s, past the 1 s ResetTime.
        Engine.RunFrames(60);
        bool reset = trap.IsAbleToBeTriggered();
        // The end of the unleash is sent by hand. With one use left, the trap survives it.
        trap.SendMessage("_unleashOver");
        Engine.RunFrames(1);
        bool stillThere = trap != null;

        trigger.OnTriggerEnter(enemy.GetComponent<Collider>());
        Engine.RunFrames(40);
        // The second firing spends the last use. After _unleashOver the trap is destroyed, so
        // Unity's == null turns true and god 1 holds no traps.
        trap.SendMessage("_unleashOver");
        Engine.RunFrames(1);

        Assert.True(quietForFriend);
        Assert.True(waitedForDelay);
        Assert.True(fired);
        Assert.Equal(70f, enemyHealth, 3);
        Assert.Equal(100f, friend.Health, 3);
        Assert.Equal(100f, bystander.Health, 3);
        Assert.True(reset);
        Assert.True(stillThere);
        Assert.Equal(40f, enemy.Health, 3);
        Assert.True(trap == null);
        Assert.Empty(EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods[1], EntityType.Trap));
    }

    /// <summary>
    /// A spell prefab on the inactive root with new SpellBattleStats. Only Radius is set here;
    /// callers set the rest.
    /// </summary>
    private T SpellPrefab<T>(string name, float radius) where T : Spell
    {
        GameObject go = PrefabObject(name);
        T spell = go.AddComponent<T>();
        spell.SpellBattleStats = ScriptableObject.CreateInstance<SpellBattleStats>();
        spell.SpellBattleStats.Radius = radius;
        return spell;
    }

    private static void SpellManagerInScene()
    {
        // Created at the start of each spell test, before Register and the calls to
        // SpellManager.Instance.
        new GameObject("SpellManager").AddComponent<SpellManager>();
    }

    [Fact]
    public void CastSpellIsCreatedAtThePointForItsGodAndRunsOnlyThatGodsCallbacks()
    {
        SpellManagerInScene();
        Register(SpellPrefab<Spell>("Spell_Plain", 1f));
        var heard = new List<string>();
        God caster = m_arena.Gods[0];
        // Three callbacks: the caster's, god 1's, and one that is removed before the cast. Only
        // the caster's must run, once, logging "caster god-0".
        SpellManager.Instance.RegisterSpellCallBack(new SpellCallBack(s => heard.Add("caster " + s.OwnerGod.GodID), caster));
        SpellManager.Instance.RegisterSpellCallBack(new SpellCallBack(s => heard.Add("other"), m_arena.Gods[1]));
        var gone = new SpellCallBack(s => heard.Add("unregistered"), caster);
        SpellManager.Instance.RegisterSpellCallBack(gone);
        SpellManager.Instance.UnRegisterSpellCallBack(gone);

        // Cast at (2,0,3) using the prefab index found by name. The one spell must appear there,
        // owned by the caster.
        SpellManager.Instance.InvokeSpellForGod(caster, NetManager.Instance.GetPrefabIndex("Spell_Plain"), new Vector3(2, 0, 3));
        Engine.RunFrames(2);

        Spell spell = Assert.Single(UnityEngine.Object.FindObjectsOfType<Spell>());
        Assert.Equal(new[] { "caster god-0" }, heard.ToArray());
        Assert.Same(caster, spell.OwnerGod);
        Assert.Equal(new Vector3(2, 0, 3), spell.transform.position);
    }

    [Fact]
    public void FireFromSkyFireballHitDamagesEnemyUnitsAndTowersInItsRadiusOnly()
    {
        SpellManagerInScene();
        // Fire From Sky with radius 3, 40 damage to units and 25 to towers.
        FireFromSkySpell prefab = SpellPrefab<FireFromSkySpell>("Spell_FireFromSky", 3f);
        prefab.SpellBattleStats.UnitDamage = 40f;
        prefab.SpellBattleStats.TowerDamage = 25f;
        m_arena.Parts(prefab);
        Register(prefab);
        // Distances from the cast at the origin: the enemy tower (2) and near (√2 ≈ 1.41) are
        // inside 3, far (5) is outside, and friend belongs to the caster.
        StatusEffectTower tower = m_arena.Spawn(m_arena.Gods[1], m_tower, new Vector3(0, 0, -2), 1);
        Giant near = Soldier(1, new Vector3(1, 0, 1));
        Giant far = Soldier(1, new Vector3(5, 0, 0));
        Giant friend = Soldier(0, new Vector3(0, 0, 1));
        var blasts = new List<float>();
        // Records the radius of each blast, so a second blast would show as a second entry.
        FireFromSkyManager.Instance.OnSpellTriggered += (pos, radius) => blasts.Add(radius);

        SpellManager.Instance.InvokeSpellForGod(m_arena.Gods[0], NetManager.Instance.GetPrefabIndex("Spell_FireFromSky"), Vector3.zero);
        Engine.RunFrames(2);
        FireFromSkyFireball fireball = UnityEngine.Object.FindObjectOfType<FireFromSkyFireball>();
        // The fireball is expected to start 20 units up.
        float dropHeight = fireball.transform.position.y;
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        fireball.OnCollisionEnter(new Collision(ground, Vector3.down, null));
        // The second collision is ignored: one blast of radius 3 and one 40-point hit, leaving
        // near at 60 rather than 20.
        fireball.OnCollisionEnter(new Collision(ground, Vector3.down, null));
        Engine.RunFrames(1);

        Assert.Equal(20f, dropHeight, 3);
        Assert.Equal(60f, near.Health, 3);
        Assert.Equal(75f, tower.Health, 3);
        Assert.Equal(100f, far.Health, 3);
        Assert.Equal(100f, friend.Health, 3);
        Assert.Equal(new[] { 3f }, blasts.ToArray());
        Assert.Null(UnityEngine.Object.FindObjectOfType<FireFromSkySpell>());
    }

    private FortifySpell FortifyPrefab(float radius, float heal)
    {
        // The pulse's look follows the graphics settings, loaded at boot.
        FieldInfo settings = typeof(LocalSettings).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        // LocalSettings' static m_instance is created through its non-public constructor only when
        // it is empty, so an instance already present is kept.
        if (settings.GetValue(null) == null)
        {
            settings.SetValue(null, System.Activator.CreateInstance(typeof(LocalSettings), true));
        }
        FortifySpell spell = SpellPrefab<FortifySpell>("Spell_Fortify", radius);
        spell.SpellBattleStats.Heal = heal;
        // The spell object is destroyed after 10 s, and the pulse starts 0.1 s after the cast.
        spell.DestroyDelay = 10f;
        spell.PulseDelay = 0.1f;
        m_arena.Parts(spell);
        // The spell's friendly status, built by Parts, is added to the status effect index.
        TestArena.StatusEffectIndex(spell.FriendlyStatus);
        // The beam unit has no attack strength against towers or units, and a HealthDrainTime of
        // 100.
        UnitBattleStats beamStats = UnitArena.Stats(10f, 0f);
        beamStats.TowerAttackStrengthMin = beamStats.TowerAttackStrengthMax = 0f;
        beamStats.UnitAttackStrengthMin = beamStats.UnitAttackStrengthMax = 0f;
        beamStats.HealthDrainTime = 100f;
        FortifyAttacker beam = m_units.UnitPrefab<FortifyAttacker>("Unit_FortifyAttacker", beamStats);
        beam.ChildParticles = new ParticleSystem[0];
        // Each tower the pulse heals is expected to get one of these beam units.
        spell.SpawnedEntity = beam;
        Register(spell);
        return spell;
    }

    [Fact]
    public void FortifyPulseHealsTheCastersTowersItReachesAndGivesEachABeamThatDiesWithIt()
    {
        SpellManagerInScene();
        // Radius 4 with a heal of 30.
        FortifyPrefab(4f, 30f);
        God caster = m_arena.Gods[0];
        // Near, 2 units away, is within radius 4; outside, at 6, is not; the enemy, at 1, is
        // within it but belongs to god 1.
        StatusEffectTower near = m_arena.Spawn(caster, m_tower, new Vector3(2, 0, 0), 0);
        StatusEffectTower outside = m_arena.Spawn(caster, m_tower, new Vector3(0, 0, 6), 0);
        StatusEffectTower enemy = m_arena.Spawn(m_arena.Gods[1], m_tower, new Vector3(-1, 0, 0), 1);
        foreach (StatusEffectTower t in new[] { near, outside, enemy })
        {
            // Each tower takes 50 from its owner's opponent, leaving 50 of 100.
            t.TakeDamage(t.OwnerGod.GetOpponent(), t.GetPos(), 50f, false);
        }

        SpellManager.Instance.InvokeSpellForGod(caster, NetManager.Instance.GetPrefabIndex("Spell_Fortify"), Vector3.zero);
        // 10 frames = 0.2 s: the ring has not reached near yet, so it is still at 50.
        Engine.RunFrames(10);
        float beforeRingArrives = near.Health;
        // 1.4 s in, near is at 50 + 30 = 80, one beam is bound to it, and the spell object is
        // gone.
        Engine.RunFrames(60);
        FortifyAttacker beam = Assert.Single(UnityEngine.Object.FindObjectsOfType<FortifyAttacker>());
        Entity beamTower = beam.Tower;
        float healed = near.Health;
        bool beamAlive = !beam.IsDead();
        bool spellOver = UnityEngine.Object.FindObjectOfType<FortifySpell>() == null;
        // 500 damage destroys near, and within 5 frames its beam is expected to be dead too.
        near.TakeDamage(m_arena.Gods[1], near.GetPos(), 500f, false);
        Engine.RunFrames(5);

        Assert.Equal(50f, beforeRingArrives, 3);
        Assert.Equal(80f, healed, 3);
        Assert.Same(near, beamTower);
        Assert.True(beamAlive);
        Assert.True(spellOver);
        Assert.True(beam.IsDead());
        Assert.Equal(50f, outside.Health, 3);
        Assert.Equal(50f, enemy.Health, 3);
    }

    private static void AssertNear(Vector3 expected, Vector3 actual)
    {
        // Distance tolerance of 0.001, with both vectors in the failure message.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    /// <summary>
    /// The range goes into TowerAttackMaxRange. In the slot test, range 1.5 lands on the radius-1
    /// ring and range 4 on the radius-3 ring. The name keeps each attacker's prefab distinct.
    /// </summary>
    private Giant Attacker(float range, Vector3 pos)
    {
        UnitBattleStats stats = UnitArena.Stats(100f, 0f);
        stats.TowerAttackMaxRange = range;
        Giant prefab = m_units.UnitPrefab<Giant>("Giant_Range" + range + "_" + pos, stats);
        // Still in its spawn goal: engaged with nothing.
        return m_arena.Spawn(m_arena.Gods[0], prefab, pos);
    }

    [Fact]
    public void AttackerClaimsTheNearestFreeSlotOfTheRingItsRangeFitsAndLosesItWhenNotEngaged()
    {
        StatusEffectTower prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Slotted", EntityType.CannonTower, 100f);
        prefab.AudioPlayer = Silent<TowerAudioPlayer>();
        // Two noise-free rings of 4 slots, with radius 1 and radius 3, around the tower at the
        // origin. The asserted slots lie on the axes at those radii.
        var config = ScriptableObject.CreateInstance<UnitSlotConfig>();
        config.Rings = new[]
        {
            new UnitSlotConfig.SlotRing { NumSlotsPerRing = 4, Radius = 1f, Noise = 0f, AgentType = "Medium" },
            new UnitSlotConfig.SlotRing { NumSlotsPerRing = 4, Radius = 3f, Noise = 0f, AgentType = "Medium" }
        };
        prefab.gameObject.AddComponent<UnitSlots>().Config = config;
        StatusEffectTower tower = m_arena.Spawn(m_arena.Gods[1], prefab, Vector3.zero, 1);
        UnitSlots slots = tower.GetComponent<UnitSlots>();
        Giant first = Attacker(1.5f, new Vector3(0, 0, -5));
        Giant second = Attacker(1.5f, new Vector3(0.5f, 0, -5));
        Giant archer = Attacker(4f, new Vector3(0, 0, -6));

        // First, at (0,0,−5), takes the nearest inner slot, (0,0,−1). Second, at (0.5,0,−5), finds
        // it taken; (1,0,0) is 5.02 away against 5.22 for (−1,0,0), so it gets (1,0,0).
        UnitSlots.SlotToken firstSlot = slots.GetAndClaimSlot(first);
        UnitSlots.SlotToken secondSlot = slots.GetAndClaimSlot(second);
        // The archer's range 4 puts it on the outer ring, at (0,0,−3), the slot nearest to
        // (0,0,−6).
        UnitSlots.SlotToken archerSlot = slots.GetAndClaimSlot(archer);
        // Each call by first takes one more inner slot. With first holding three and second one,
        // the fourth call by first gets null.
        slots.GetAndClaimSlot(first);
        slots.GetAndClaimSlot(first);
        UnitSlots.SlotToken ringFull = slots.GetAndClaimSlot(first);
        // After one step the unengaged attackers have lost their slots, so second's next claim
        // gets the nearest inner slot of all, (0,0,−1), 4.03 away.
        Engine.Step();
        UnitSlots.SlotToken afterEject = slots.GetAndClaimSlot(second);

        AssertNear(new Vector3(0, 0, -1), firstSlot.Position);
        AssertNear(new Vector3(1, 0, 0), secondSlot.Position);
        Assert.True(secondSlot.OccupiedBy(second));
        AssertNear(new Vector3(0, 0, -3), archerSlot.Position);
        Assert.Null(ringFull);
        AssertNear(new Vector3(0, 0, -1), afterEject.Position);
    }
}
