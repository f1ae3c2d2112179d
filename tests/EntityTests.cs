// Entities in a minimal arena — two seated gods, the managers the entities look up, towers spawned
// through EntityManager.SpawnEntities → NetManager.CreateNetEntity as a cast card does. The TestArena here is the shared
// harness of the entity, tower, unit and match tests.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Data;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.Maps;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Projectiles;
using RALRENOR.Units.Data;
using UnityEngine;
using Xunit;

// Spawn costs and population caps per card, as a match's settings give them; a card not listed costs nothing and
// has a cap of 100, with no health changes.
internal class CardCosts : RALRENOR.GameModes.ICardInfoProvider
{
    public readonly Dictionary<CardName, float> Cost = new Dictionary<CardName, float>();
    public readonly Dictionary<CardName, int> Cap = new Dictionary<CardName, int>();
    public float GetSpawnCost(CardName card, bool isAI) { float c; return Cost.TryGetValue(card, out c) ? c : 0f; }
    public int GetMaxPopulation(CardName card, bool isAI) { int p; return Cap.TryGetValue(card, out p) ? p : 100; }
    /// <summary>
    /// The isAI flag is ignored in all four lookups, so AI and human players get the same values.
    /// </summary>
    public int GetHealthDelta(CardName card, bool isAI) { return 0; }
    public float GetWeightMult(CardName card) { return 1f; }
}

// The minimal arena every entity test builds on: two seated gods, the managers the entities look up (net, map,
// regions, entities, projectiles, leveling, combat audio, a static nav mesh with no baked path tables), the match's
// card info, and helpers to make prefabs and spawn them as a cast card does.
internal class TestArena
{
    public God[] Gods = new God[2];
    public NetEntityList Prefabs;
    // The room's card info (ActiveRoomState's provider): costs and caps a test may set.
    public readonly CardCosts Costs = new CardCosts();
    // Prefabs live under an inactive root, as assets outside the scene: their clones wake, they don't.
    private GameObject m_prefabRoot;

    /// <summary>
    /// Every listed type must declare its own public static Instance property with a setter,
    /// private or not. ClearSingletons resets each of them to null.
    /// </summary>
    private static readonly Type[] s_singletons =
    {
        typeof(NetManager), typeof(Map), typeof(ActiveRoomState), typeof(GameManager), typeof(EntityManager), typeof(RegionManager),
        typeof(NetworkManager), typeof(UnitLevelingManager), typeof(RALRENOR.Audio.CombatImpactAudioManager),
        typeof(ProjectileManager)
    };

    public static void ClearSingletons()
    {
        foreach (Type t in s_singletons)
        {
            // DeclaredOnly takes only a property declared on the type itself. A type without one
            // gives null here, and the next call throws.
            PropertyInfo p = t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            p.GetSetMethod(true).Invoke(null, new object[] { null });
        }
    }

    /// <summary>
    /// A private member of a base class is not returned when querying a derived type, so the loop
    /// searches each level from the runtime type upward. At each level a field is tried before a
    /// property of the same name, and a property with no setter at all makes the Invoke fail.
    /// </summary>
    public static void SetPrivate(object target, string name, object value)
    {
        Type t = target.GetType();
        while (t != null)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
            PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (p != null) { p.GetSetMethod(true).Invoke(target, new[] { value }); return; }
            t = t.BaseType;
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    /// <summary>
    /// Same walk as SetPrivate, but for fields only; a property is never read.
    /// </summary>
    public static object GetPrivate(object target, string name)
    {
        Type t = target.GetType();
        while (t != null)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) { return f.GetValue(target); }
            t = t.BaseType;
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    public TestArena()
    {
        // The engine, Photon state and static instances are all cleared first, so each object made
        // below starts fresh. Offline mode with a created room lets Photon calls run without a
        // server.
        Engine.Reset();
        PhotonNetwork.ResetState();
        ClearSingletons();
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("arena");
        NetData.CreatePools();

        var cam = new GameObject("Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();

        m_prefabRoot = new GameObject("Prefabs");
        m_prefabRoot.SetActive(false);
        Prefabs = ScriptableObject.CreateInstance<NetEntityList>();
        Prefabs.EntityPrefabs = new NetEntity[0];
        var net = new GameObject("NetManager");
        // The inactive-then-active pattern used throughout sets a component's fields before its
        // Awake runs. This audio manager's table is empty, so hits post no impact sound unless a
        // test replaces the manager.
        net.SetActive(false);
        net.AddComponent<PhotonView>();
        net.AddComponent<NetManager>().Entities = Prefabs;
        net.SetActive(true);
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        new GameObject("UnitLeveling").AddComponent<UnitLevelingManager>();
        var audio = new GameObject("CombatAudio");
        audio.SetActive(false);
        audio.AddComponent<RALRENOR.Audio.CombatImpactAudioManager>().EntityTypes = new Dictionary<EntityType, RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair>();
        audio.SetActive(true);

        var room = new GameObject("ActiveRoom");
        room.SetActive(false);
        var roomState = room.AddComponent<ActiveRoomState>();
        roomState.Room = new RALRENOR.Room(new RoomCreationOptions("arena", Faction.Human));
        // Costs becomes the room's card info provider. The room object is never activated, so its
        // Awake never runs and Instance is set directly.
        SetPrivate(roomState, "m_cardInfoProvider", Costs);
        typeof(ActiveRoomState).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).GetSetMethod(true).Invoke(null, new object[] { roomState });

        var map = new GameObject("Map");
        map.SetActive(false);
        var config = ScriptableObject.CreateInstance<MapConfig>();
        var indicator = new GameObject("RadiusIndicator");
        indicator.AddComponent<RadiusIndicator>();
        config.RadiusIndicatorPrefab = indicator;
        // A speed modifier of 1 leaves unit speeds as given. The config is in place before Map
        // wakes.
        config.UnitSpeedModifier = 1f;
        map.AddComponent<Map>().Config = config;
        map.SetActive(true);

        // Four regions with ids 0–3, made before RegionManager is added; tests spawn into regions
        // 0 and 1.
        for (int i = 0; i < 4; ++i)
        {
            var region = new GameObject("Region" + i).AddComponent<Region>();
            region.ID = i;
        }
        var regions = new GameObject("Regions");
        regions.AddComponent<RegionManager>();

        new GameObject("EntityManager").AddComponent<EntityManager>();
        new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
        // No baked path tables: range queries measure by line of sight.
        var navGo = new GameObject("StaticNavMesh");
        navGo.SetActive(false);
        var staticNav = navGo.AddComponent<RALRENOR.Pathfinding.StaticNavMesh>();
        staticNav.MapDatas = new AIMapData[0];
        navGo.SetActive(true);
        // One null path-finder entry, set after activation so that whatever the component does on
        // waking does not replace it.
        SetPrivate(staticNav, "m_pathFinders", new StaticPathFinder[1]);

        var gm = new GameObject("GameManager");
        gm.SetActive(false);
        GameManager manager = gm.AddComponent<GameManager>();
        manager.FillrateCheckpoints = new List<MagicFillrateCheckpoint>();
        var players = ScriptableObject.CreateInstance<PlayerDataList>();
        players.Colors = new List<TeamColors> { new TeamColors { PrimaryColor = Color.blue }, new TeamColors { PrimaryColor = Color.red } };
        // Index 0 and 1 match the seat numbers: entities use layers 10 and 11, attacks use layers
        // 12 and 13.
        players.EntityLayers = new List<LayerMask> { 1 << 10, 1 << 11 };
        players.AttackLayers = new List<LayerMask> { 1 << 12, 1 << 13 };
        manager.PlayerDataList = players;
        gm.SetActive(true);
        // GameManager is disabled right after waking so its Update never moves the state. The
        // state is forced to WaitingForArenaChoices, and tests change it by hand through StartWar.
        GameManager.Instance.enabled = false;
        SetPrivate(GameManager.Instance, "m_currState", GameManager.State.WaitingForArenaChoices);

        // Each god gets the id "god-0" or "god-1", a seat with the same number that is never
        // activated, a place in the room's god list, and the same id in GameManager's playing-god
        // entry at that index.
        for (int i = 0; i < 2; ++i)
        {
            var seatGo = new GameObject("Seat" + i);
            seatGo.SetActive(false);
            var seat = seatGo.AddComponent<Seat>();
            seat.SeatNumber = i;
            var godGo = new GameObject("God" + i);
            God god = godGo.AddComponent<God>();
            SetPrivate(god, "GodID", "god-" + i);
            SetPrivate(god, "m_seat", seat);
            roomState.Room.Gods.Add(god);
            Array playing = (Array)GetPrivate(GameManager.Instance, "m_playingGods");
            object state = playing.GetValue(i);
            SetPrivate(state, "GodID", god.GodID);
            Gods[i] = god;
        }
    }

    public GameObject PrefabRoot { get { return m_prefabRoot; } }

    // An entity prefab's own parts (effects, projectiles, beams, status effects), as the start builds them
    // (Arena.Parts); the effects that ExplosionManager plays join the scene's list.
    public void Parts(NetEntity prefab)
    {
        Arena.Parts(prefab, m_prefabRoot.transform, ExplosionManager.Instance.ExplosionPrefabs);
    }

    // An audio player with no hooks: plays nothing.
    public static T Audio<T>() where T : RALRENOR.Audio.AudioPlayer
    {
        T player = ScriptableObject.CreateInstance<T>();
        SetPrivate(player, "m_hooks", new int[0]);
        SetPrivate(player, "m_events", new RALRENOR.Audio.AudioEvent[0]);
        return player;
    }

    public void StartFighting()
    {
        // Damage taken before this call has no effect: in the armor test, a 50 hit before it
        // leaves the tower at 100.
        SetPrivate(GameManager.Instance, "FightingEnabled", true);
    }

    // The war as the host's GameManager reaches it: fighting on, god 0 the local player (its God.Update then
    // shows the opponent's hidden entities).
    public void StartWar()
    {
        SetPrivate(Gods[0], "m_isLocalPlayer", true);
        SetPrivate(GameManager.Instance, "m_currState", GameManager.State.War);
        StartFighting();
    }

    // The local player as the match scene holds it (spectating until seated), playing the god given, if any.
    public static Player LocalPlayer(God god = null)
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        Player player = go.AddComponent<Player>();
        // The static LocalPlayer is set through its private setter. The object stays inactive, so
        // Player's Awake does not run.
        typeof(Player).GetProperty("LocalPlayer", BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new object[] { player });
        if (god != null)
        {
            SetPrivate(player, "m_god", god);
        }
        return player;
    }

    // The status-effect index the host sends effects by (filled from the decks' cards in the game; here from the
    // effects a test uses).
    public static void StatusEffectIndex(params StatusEffect[] effects)
    {
        var go = new GameObject("StatusEffectClientManager");
        go.SetActive(false);
        StatusEffectClientManager manager = go.AddComponent<StatusEffectClientManager>();
        typeof(StatusEffectClientManager).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new object[] { manager });
        // Effects are keyed by EffectName. SortedList.Add throws on a repeated key, so every
        // effect passed in needs a distinct name.
        var index = new SortedList<string, StatusEffect>();
        foreach (StatusEffect effect in effects)
        {
            index.Add(effect.EffectName, effect);
        }
        SetPrivate(manager, "m_statusEffects", index);
    }

    public static StatusEffect Effect(string name, float seconds, AttributeModifier.ModifierType type, float amount)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        StatusEffect effect = go.AddComponent<StatusEffect>();
        effect.EffectName = name;
        effect.Time = seconds;
        // Units and towers get the same modifier type and amount, so an effect acts alike on both.
        effect.AttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        effect.TowerAttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        return effect;
    }

    // The scene's damage-number pool (the pool registry is static: the last test's pools are gone).
    public static void DamageNumberPool()
    {
        // The pool registry is a private static dictionary, emptied by reflection before the new
        // pool is made.
        var pools = (System.Collections.IDictionary)typeof(ObjectPoolManager).GetField("m_pools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        pools.Clear();
        var poolGo = new GameObject("DamageNumbers");
        poolGo.SetActive(false);
        var pool = poolGo.AddComponent<ObjectPool>();
        pool.Prefab = new GameObject("DamageNumber");
        // The pool is configured while inactive: a bare GameObject as prefab and 4 initial
        // objects.
        pool.InitialPoolSize = 4;
        poolGo.SetActive(true);
    }

    // As God.RpcSpawnTower does on the master: region id in the instance data, net ids from NetManager.
    public T Spawn<T>(God god, T prefab, Vector3 pos, int regionId = -1) where T : Entity
    {
        var options = new EntitySpawnOptions(prefab, pos);
        if (regionId >= 0)
        {
            options.InstanceParams.WriteRegionId(regionId);
        }
        // Net ids are reserved for all NumToSpawn entities before spawning, as the master does.
        options.NetId = NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);
        GameObject[] spawned = null;
        EntityManager.Instance.SpawnEntities(god, options, objs => spawned = objs);
        // The callback stores the spawned objects, and two frames let them wake and register. The
        // callback must have run by then, or spawned is still null and indexing it throws.
        Engine.RunFrames(2);
        return spawned[0].GetComponent<T>();
    }

    public static UnitKeywordStats Keywords()
    {
        var keywords = ScriptableObject.CreateInstance<UnitKeywordStats>();
        // Kill-based levelling, with 1 and then 2 kills per level.
        keywords.LevelUpStats = new UnitLevelUpStats { Criteria = UnitLevelUpStats.CriteriaType.Kill, AmountPerLevel = new List<float> { 1f, 2f } };
        return keywords;
    }

    public static BattleStatLevels Stats(float health, float damageReduction = 0f)
    {
        // One stat level, with only MaxHealth set.
        var levels = ScriptableObject.CreateInstance<BattleStatLevels>();
        var stats = ScriptableObject.CreateInstance<UnitBattleStats>();
        stats.MaxHealth = health;
        levels.BattleStats.Add(stats);
        return levels;
    }

    // A prefab entity joins the net prefab list (its string table rebuilt), so the card path can spawn it.
    public void AddPrefab(NetEntity prefab)
    {
        var list = new List<NetEntity>(Prefabs.EntityPrefabs);
        list.Add(prefab);
        Prefabs.EntityPrefabs = list.ToArray();
        // The new array replaces the old one, and the private string-table cache is rebuilt by
        // reflection so lookups by prefab name find the added entity.
        typeof(NetManager).GetMethod("_cacheEntityPrefabStringTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NetManager.Instance, null);
    }

    public T TowerPrefab<T>(string name, EntityType type, float health) where T : Tower
    {
        var go = new GameObject(name);
        go.transform.SetParent(m_prefabRoot.transform, false);
        var visuals = new GameObject("Visuals");
        visuals.transform.SetParent(go.transform, false);
        T tower = go.AddComponent<T>();
        // The Tower flag is combined with the given kind, so the entity matches both a Tower query
        // and, for example, a CannonTower query.
        tower.m_entityType = EntityType.Tower | type;
        tower.VisualsRoot = visuals.transform;
        tower.Visuals = new Renderer[0];
        tower.AllBattleStats = Stats(health);
        tower.KeywordStats = Keywords();
        AddPrefab(tower);
        return tower;
    }
}

public class EntityTests
{
    private readonly TestArena m_arena;

    public EntityTests()
    {
        m_arena = new TestArena();
    }

    [Fact]
    public void TowerTakesDamageUntilItDiesAndLeavesTheRegistry()
    {
        var prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        m_arena.StartFighting();
        God owner = m_arena.Gods[1];
        StatusEffectTower tower = m_arena.Spawn(owner, prefab, new Vector3(0, 0, 5), 1);
        var hits = new List<float>();
        // The callback records the amount of each RECEIVED_DAMAGE event.
        tower.AddCallback(Entity.EntityCallbackType.RECEIVED_DAMAGE, new EntityCallback(Entity.EntityCallbackType.RECEIVED_DAMAGE, (e, v) => hits.Add(v)));

        Assert.Single(EntityManager.Instance.GetEntitiesOfGod(owner, EntityType.Tower));
        tower.TakeDamage(m_arena.Gods[0], Vector3.zero, 30f, false);
        Assert.Equal(70f, tower.Health, 3);
        // 100 − 30 leaves 70. The 80 hit then goes past the remaining health; the tower is
        // destroyed after one frame and leaves the god's tower list. Both hits must still fire the
        // damage callback, so 2 are recorded.
        tower.TakeDamage(m_arena.Gods[0], Vector3.zero, 80f, false);
        Engine.RunFrames(1);

        Assert.True(tower.IsDestroyed());
        Assert.Equal(2, hits.Count);
        Assert.Empty(EntityManager.Instance.GetEntitiesOfGod(owner, EntityType.Tower));
    }

    [Fact]
    public void ArmorHealingAndPeaceRulesOfTowerDamage()
    {
        var prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        // The tower's KeywordStats carries this reduction of 5. It acts as a flat cut per hit: 20
        // becomes 15 (100 → 85), and 3 becomes nothing rather than a gain (stays 85). With
        // ignoreArmor the full 20 lands (85 → 65). The 500 heal is capped at the maximum of 100,
        // and the 50 hit before StartFighting had no effect.
        prefab.KeywordStats.DamageReduction = 5f;
        StatusEffectTower tower = m_arena.Spawn(m_arena.Gods[1], prefab, new Vector3(0, 0, 5), 1);
        God attacker = m_arena.Gods[0];

        tower.TakeDamage(attacker, Vector3.zero, 50f, false);
        float beforeWar = tower.Health;
        m_arena.StartFighting();
        tower.TakeDamage(attacker, Vector3.zero, 20f, false);
        float armored = tower.Health;
        tower.TakeDamage(attacker, Vector3.zero, 3f, false);
        float scratched = tower.Health;
        tower.TakeDamage(attacker, Vector3.zero, 20f, false, ignoreArmor: true);
        float pierced = tower.Health;
        tower.Heal(attacker, 500f, EntityType.Invalid);

        Assert.Equal(100f, beforeWar, 3);
        Assert.Equal(85f, armored, 3);
        Assert.Equal(85f, scratched, 3);
        Assert.Equal(65f, pierced, 3);
        Assert.Equal(100f, tower.Health, 3);
    }

    [Fact]
    public void RangeQueriesSkipFarAndDestroyedEntitiesOfTheGod()
    {
        var prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        m_arena.StartFighting();
        God owner = m_arena.Gods[1];
        // Near is 1 unit from the origin, inside the range of 3; far is 9 away, outside it. Dead
        // is 1 away but destroyed, and other belongs to god 0. Only near may be returned.
        StatusEffectTower near = m_arena.Spawn(owner, prefab, new Vector3(1, 0, 0), 1);
        StatusEffectTower far = m_arena.Spawn(owner, prefab, new Vector3(9, 0, 0), 1);
        StatusEffectTower dead = m_arena.Spawn(owner, prefab, new Vector3(0, 0, 1), 1);
        StatusEffectTower other = m_arena.Spawn(m_arena.Gods[0], prefab, new Vector3(0, 0, 0), 0);
        dead.Die();

        List<Entity> inRange = EntityManager.Instance.GetEntitiesOfGodWithinRange(owner, Vector3.zero, 3f, EntityType.Tower);
        // The towers carry no Unit flag, so a Unit query in the same range is empty.
        List<Entity> units = EntityManager.Instance.GetEntitiesOfGodWithinRange(owner, Vector3.zero, 3f, EntityType.Unit);

        Assert.Equal(new Entity[] { near }, inRange.ToArray());
        Assert.Empty(units);
        // Being out of range or skipped does not remove far from the registry: a lookup by net id
        // still finds it.
        Assert.Same(far, EntityManager.Instance.GetEntityWithId(far.NetId));
        Assert.Same(other, Assert.Single(EntityManager.Instance.GetEntitiesOfGod(m_arena.Gods[0])));
    }

    [Fact]
    public void CallbacksForNewEntitiesAttachOnlyToTheGodsEntities()
    {
        var prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        m_arena.StartFighting();
        var deaths = new List<Entity>();
        var spawns = new List<Entity>();
        God mine = m_arena.Gods[0];
        // Both registrations carry the god filter mine. The first is a DEATH callback for new
        // towers; the second is a SPAWN lifecycle callback for cannon towers.
        EntityManager.Instance.AddToNewEntitiesCallback(new EntityCallback(Entity.EntityCallbackType.DEATH, (e, v) => deaths.Add(e), EntityType.Any, mine), EntityType.Tower);
        EntityManager.Instance.AddEntityLifecycleCallback(new EntityCallback(Entity.EntityCallbackType.SPAWN, (e, v) => spawns.Add(e), EntityType.Any, mine), EntityType.CannonTower);

        StatusEffectTower ours = m_arena.Spawn(mine, prefab, new Vector3(0, 0, -5), 0);
        StatusEffectTower theirs = m_arena.Spawn(m_arena.Gods[1], prefab, new Vector3(0, 0, 5), 1);
        // Each tower takes 200 against 100 health, so both die. Only ours may appear in either
        // list, showing that the god filter keeps the callbacks off the other god's entities.
        ours.TakeDamage(m_arena.Gods[1], Vector3.zero, 200f, false);
        theirs.TakeDamage(mine, Vector3.zero, 200f, false);

        Assert.Equal(new Entity[] { ours }, deaths.ToArray());
        Assert.Equal(new Entity[] { ours }, spawns.ToArray());
    }

    // A tower already destroyed that takes another hit does not die a second time.
    [Fact]
    public void AFurtherHitOnADestroyedTowerGivesNoSecondDeath()
    {
        var prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        m_arena.StartFighting();
        var deaths = new List<Entity>();
        God mine = m_arena.Gods[0];
        EntityManager.Instance.AddToNewEntitiesCallback(new EntityCallback(Entity.EntityCallbackType.DEATH, (e, v) => deaths.Add(e), EntityType.Any, mine), EntityType.Tower);

        StatusEffectTower ours = m_arena.Spawn(mine, prefab, new Vector3(0, 0, -5), 0);
        // 200 on 100 health kills ours. The 50 that follows lands on a destroyed tower, and the
        // death callback must not fire a second time.
        ours.TakeDamage(m_arena.Gods[1], Vector3.zero, 200f, false);
        ours.TakeDamage(m_arena.Gods[1], Vector3.zero, 50f, false);

        Assert.Equal(new Entity[] { ours }, deaths.ToArray());
    }
}
