// J58, J60, J62, J64–J69: towers, traps, spells, status effects and regions in a minimal arena (copied from
// EntityTests' Arena): two seated gods, the managers the entities look up, entities spawned through
// EntityManager.SpawnEntities → NetManager.CreateNetEntity as a cast card does.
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

internal class TowerArena
{
    public God[] Gods = new God[2];
    public NetEntityList Prefabs;
    // Prefabs live under an inactive root, as assets outside the scene: their clones wake, they don't.
    private GameObject m_prefabRoot;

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
            PropertyInfo p = t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            p.GetSetMethod(true).Invoke(null, new object[] { null });
        }
    }

    public static void SetPrivate(object target, string name, object value)
    {
        Arena.SetPrivate(target, name, value);
    }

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

    public TowerArena()
    {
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
        SetPrivate(roomState, "m_cardInfoProvider", new PlainCardInfo());
        typeof(ActiveRoomState).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).GetSetMethod(true).Invoke(null, new object[] { roomState });

        var map = new GameObject("Map");
        map.SetActive(false);
        var config = ScriptableObject.CreateInstance<MapConfig>();
        var indicator = new GameObject("RadiusIndicator");
        indicator.AddComponent<RadiusIndicator>();
        config.RadiusIndicatorPrefab = indicator;
        config.UnitSpeedModifier = 1f;
        map.AddComponent<Map>().Config = config;
        map.SetActive(true);

        for (int i = 0; i < 2; ++i)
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
        SetPrivate(staticNav, "m_pathFinders", new StaticPathFinder[1]);

        var gm = new GameObject("GameManager");
        gm.SetActive(false);
        GameManager manager = gm.AddComponent<GameManager>();
        manager.FillrateCheckpoints = new List<MagicFillrateCheckpoint>();
        var players = ScriptableObject.CreateInstance<PlayerDataList>();
        players.Colors = new List<TeamColors> { new TeamColors { PrimaryColor = Color.blue }, new TeamColors { PrimaryColor = Color.red } };
        players.EntityLayers = new List<LayerMask> { 1 << 10, 1 << 11 };
        players.AttackLayers = new List<LayerMask> { 1 << 12, 1 << 13 };
        manager.PlayerDataList = players;
        gm.SetActive(true);
        GameManager.Instance.enabled = false;
        SetPrivate(GameManager.Instance, "m_currState", GameManager.State.WaitingForArenaChoices);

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

    public static T Audio<T>() where T : RALRENOR.Audio.AudioPlayer
    {
        T player = ScriptableObject.CreateInstance<T>();
        SetPrivate(player, "m_hooks", new int[0]);
        return player;
    }

    // The war as the host's GameManager reaches it: fighting on, god 0 the local player (its God.Update then
    // shows the opponent's hidden entities).
    public void StartWar()
    {
        SetPrivate(Gods[0], "m_isLocalPlayer", true);
        SetPrivate(GameManager.Instance, "m_currState", GameManager.State.War);
        StartFighting();
    }

    // The local player as the match scene holds it (spectating until seated), and the status-effect index the
    // host sends effects by (filled from the decks' cards in the game; here from the effects a test uses).
    public static void LocalPlayer()
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        Player player = go.AddComponent<Player>();
        typeof(Player).GetProperty("LocalPlayer", BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new object[] { player });
    }

    public static void StatusEffectIndex(params StatusEffect[] effects)
    {
        var go = new GameObject("StatusEffectClientManager");
        go.SetActive(false);
        StatusEffectClientManager manager = go.AddComponent<StatusEffectClientManager>();
        typeof(StatusEffectClientManager).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new object[] { manager });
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
        effect.AttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        effect.TowerAttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        return effect;
    }

    public void StartFighting()
    {
        SetPrivate(GameManager.Instance, "FightingEnabled", true);
    }

    // As God.RpcSpawnTower does on the master: region id in the instance data, net ids from NetManager.
    public T Spawn<T>(God god, T prefab, Vector3 pos, int regionId = -1) where T : Entity
    {
        var options = new EntitySpawnOptions(prefab, pos);
        if (regionId >= 0)
        {
            options.InstanceParams.WriteRegionId(regionId);
        }
        options.NetId = NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);
        GameObject[] spawned = null;
        EntityManager.Instance.SpawnEntities(god, options, objs => spawned = objs);
        Engine.RunFrames(2);
        return spawned[0].GetComponent<T>();
    }

    public static UnitKeywordStats Keywords()
    {
        var keywords = ScriptableObject.CreateInstance<UnitKeywordStats>();
        keywords.LevelUpStats = new UnitLevelUpStats { Criteria = UnitLevelUpStats.CriteriaType.Kill, AmountPerLevel = new List<float> { 1f, 2f } };
        return keywords;
    }

    public static BattleStatLevels Stats(float health, float damageReduction = 0f)
    {
        var levels = ScriptableObject.CreateInstance<BattleStatLevels>();
        var stats = ScriptableObject.CreateInstance<UnitBattleStats>();
        stats.MaxHealth = health;
        levels.BattleStats.Add(stats);
        return levels;
    }

    public T TowerPrefab<T>(string name, EntityType type, float health) where T : Tower
    {
        var go = new GameObject(name);
        go.transform.SetParent(m_prefabRoot.transform, false);
        var visuals = new GameObject("Visuals");
        visuals.transform.SetParent(go.transform, false);
        T tower = go.AddComponent<T>();
        tower.m_entityType = EntityType.Tower | type;
        tower.VisualsRoot = visuals.transform;
        tower.Visuals = new Renderer[0];
        tower.AllBattleStats = Stats(health);
        tower.KeywordStats = Keywords();
        var list = new List<NetEntity>(Prefabs.EntityPrefabs);
        list.Add(tower);
        Prefabs.EntityPrefabs = list.ToArray();
        typeof(NetManager).GetMethod("_cacheEntityPrefabStringTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NetManager.Instance, null);
        return tower;
    }
}


public class TowerTests
{
    private readonly TowerArena m_arena;

    public TowerTests()
    {
        m_arena = new TowerArena();
    }

    private ProjectileTower CannonPrefab(string name)
    {
        ProjectileTower prefab = m_arena.TowerPrefab<ProjectileTower>(name, EntityType.CannonTower, 100f);
        prefab.VisualsRoot.gameObject.AddComponent<Animator>();
        prefab.AudioPlayer = TowerArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        var pivot = new GameObject("Pivot");
        pivot.transform.SetParent(prefab.transform, false);
        pivot.transform.forward = Vector3.forward;
        prefab.Pivot = pivot.transform;
        prefab.ProjectileLaunchPoint = pivot.transform;
        prefab.Target = ProjectileTower.TargetType.Tower;

        var arrow = new GameObject(name + "_Arrow");
        arrow.transform.SetParent(m_arena.PrefabRoot.transform, false);
        arrow.AddComponent<Rigidbody>();
        arrow.AddComponent<SphereCollider>().radius = 0.1f;
        arrow.AddComponent<Arrow>();
        Resources.Register(arrow.name, arrow.GetComponent<Arrow>());
        prefab.ProjectilePrefab = arrow;

        UnitBattleStats stats = prefab.AllBattleStats.BattleStats[0];
        stats.UnitAttackMaxRange = 6f;
        stats.TowerAttackMaxRange = 6f;
        stats.TowerAttackMinRange = 0f;
        stats.TowerAttackStrengthMin = stats.TowerAttackStrengthMax = 25f;
        stats.TimeBetweenAttacksMin = 0.5f;
        stats.DamageRadius = 1f;
        return prefab;
    }

    private StatusEffectTower PlainTowerPrefab(string name)
    {
        StatusEffectTower prefab = m_arena.TowerPrefab<StatusEffectTower>(name, EntityType.CannonTower, 100f);
        prefab.AudioPlayer = TowerArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        return prefab;
    }

    [Fact]
    public void ProjectileTowerLocksTheEnemyTowerInRangeAndItsShotDamagesIt()
    {
        ProjectileTower cannonPrefab = CannonPrefab("Tower_Cannon");
        StatusEffectTower targetPrefab = PlainTowerPrefab("Tower_Target");
        God[] gods = m_arena.Gods;
        ProjectileTower cannon = m_arena.Spawn(gods[0], cannonPrefab, new Vector3(0, 0, 0), 0);
        StatusEffectTower near = m_arena.Spawn(gods[1], targetPrefab, new Vector3(0, 0, 4), 1);
        StatusEffectTower far = m_arena.Spawn(gods[1], targetPrefab, new Vector3(0, 0, 9), 1);
        m_arena.StartWar();
        Engine.RunFrames(60);

        Assert.Same(near, TowerArena.GetPrivate(cannon, "m_thingLockedOnto"));
        Assert.Equal(near.NetId, (int)TowerArena.GetPrivate(cannon, "m_netIdOfTarget"));
        Assert.True(cannon.VisualsRoot.GetComponent<Animator>().GetBool("Fire"));

        // The fire animation's events: spawn the projectile at the launch point, then release it.
        cannon._onAnimEventTriggered(new AnimationEvent { stringParameter = "projectileSpawn" });
        cannon._onAnimEventTriggered(new AnimationEvent { stringParameter = "projectileReleased" });
        Engine.RunFrames(1);
        Arrow arrow = UnityEngine.Object.FindObjectOfType<Arrow>();
        arrow.transform.position = near.GetPos();
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        arrow.OnCollisionEnter(new Collision(ground, Vector3.down, null));

        Assert.Equal(75f, near.Health, 3);
        Assert.Equal(100f, far.Health, 3);
    }

    [Fact]
    public void StrongestArmorModifierHoldsAndTheNextTakesOverWhenItExpires()
    {
        StatusEffect granite = TowerArena.Effect("Granite", 1f, AttributeModifier.ModifierType.DamageReduction, 10f);
        StatusEffect stone = TowerArena.Effect("Stone", 3f, AttributeModifier.ModifierType.DamageReduction, 4f);
        TowerArena.LocalPlayer();
        TowerArena.StatusEffectIndex(granite, stone);
        TowerArena.SetPrivate(m_arena.Gods[0], "m_isLocalPlayer", true);
        StatusEffectTower tower = m_arena.Spawn(m_arena.Gods[0], PlainTowerPrefab("Tower_Armored"), new Vector3(0, 0, -5), 0);

        tower.AddStatusEffect(stone, EntityType.Invalid);
        tower.AddStatusEffect(granite, EntityType.Invalid);
        tower.AddStatusEffect(stone, EntityType.Invalid);
        float both = tower.CurrentKeywordStats.DamageReduction;
        Engine.RunFrames(60);
        float afterGranite = tower.CurrentKeywordStats.DamageReduction;
        bool stoneLeft = tower.HasStatusEffect(stone) && !tower.HasStatusEffect(granite);
        Engine.RunFrames(100);

        Assert.Equal(10f, both, 3);
        Assert.Equal(4f, afterGranite, 3);
        Assert.True(stoneLeft);
        Assert.Equal(0f, tower.CurrentKeywordStats.DamageReduction, 3);
        Assert.Empty(tower.ActiveStatusEffects);
    }

    [Fact]
    public void RegionsAreClaimedByNameFoundUnderAPointAndCountedPerGod()
    {
        Region[] regions = { RegionManager.Instance.GetRegionWithID(0), RegionManager.Instance.GetRegionWithID(1) };
        regions[0].AdjacentRegions = new[] { regions[1] };
        regions[1].AdjacentRegions = new[] { regions[0] };
        var ground = new GameObject("Ground1");
        ground.layer = 8;
        ground.transform.SetParent(regions[1].transform, false);
        ground.transform.position = new Vector3(0, 0, 5);
        ground.AddComponent<BoxCollider>().size = new Vector3(4, 0.1f, 4);
        RegionManager.Instance.RegionLayer = 1 << 8;
        God god = m_arena.Gods[0];

        RegionManager.Instance.ClaimRegionByName("Region0", god);
        bool nextToOwn = RegionManager.Instance.IsRegionAdjacentToClaimedRegion(regions[1], god);
        bool nextToOther = RegionManager.Instance.IsRegionAdjacentToClaimedRegion(regions[0], m_arena.Gods[1]);
        int owned = RegionManager.Instance.NumRegionsOwnedByGod(god);
        RegionManager.Instance.UnclaimRegionByName("Region0", god);

        Assert.Same(regions[1], RegionManager.Instance.GetRegionUnderPoint(new Vector3(1, 0, 6)));
        Assert.Null(RegionManager.Instance.GetRegionUnderPoint(new Vector3(0, 0, -5)));
        Assert.True(nextToOwn);
        Assert.False(nextToOther);
        Assert.Equal(1, owned);
        Assert.False(regions[0].IsClaimed());
        Assert.Equal(0, RegionManager.Instance.NumRegionsOwnedByGod(god));
    }
}
