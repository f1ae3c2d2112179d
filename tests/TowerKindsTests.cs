// Flag towers, the electricity tower and pooled projectiles in EntityTests' Arena — towers spawned through
// EntityManager.SpawnEntities as God.RpcSpawnTower does on the master, frames driven by the engine loop; the
// desktop HUD's tower trackers (Arena.Hud) and the electricity tower's own parts (UnitViewer.Parts) as the start builds them.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a new TestArena from the constructor. Helpers build prefabs in code and spawn
/// them for a god on a seat index.
/// </summary>
public class TowerKindsTests
{
    private readonly TestArena m_arena;

    /// <summary>
    /// Magic is capped at 50, and GameManager's seats are filled before any tower spawns.
    /// </summary>
    public TowerKindsTests()
    {
        m_arena = new TestArena();
        GameManager.Instance.MaxMagic = 50f;
        // The seats the match scene holds, as GameManager finds them at the start.
        var seats = new List<Seat>();
        // Seats are read from each god's private m_seat in the order of m_arena.Gods, so seat
        // index i belongs to Gods[i].
        foreach (God god in m_arena.Gods)
        {
            seats.Add((Seat)TestArena.GetPrivate(god, "m_seat"));
        }
        TestArena.SetPrivate(GameManager.Instance, "m_seats", seats.ToArray());
        TestArena.DamageNumberPool();
    }

    // The start's desktop HUD (its tower trackers, Arena.Hud), asleep as the scene holds it, its trackers full as the
    // match's start leaves them (GameManager._initHud); and the boot UI's platform settings.
    private static HUDController Hud()
    {
        // The HUD is built for GameManager's player data under a new canvas. Writing the static
        // s_instance makes HUDController's instance lookups return this object.
        HUDController hud = Arena.Hud(new GameObject("Main2DUICanvas").transform, GameManager.Instance.PlayerDataList);
        typeof(HUDController).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, hud);
        // Full trackers are the baseline: in the flag test only seat 0's first tracker should
        // switch to destroyed.
        hud.ResetTowersToFull();
        return hud;
    }

    private static void BootUi(bool skull)
    {
        var boot = new GameObject("BootstrapMainUI");
        // The object stays inactive, so Unity does not run BootstrapMainUI's Awake. The component
        // only holds PlatformSettings here.
        boot.SetActive(false);
        BootstrapMainUI ui = boot.AddComponent<BootstrapMainUI>();
        ui.PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
        ui.PlatformSettings.TowerSkull = skull;
        // Instance has a non-public setter, reached with GetSetMethod(true), so code reading
        // BootstrapMainUI.Instance gets this holder.
        typeof(BootstrapMainUI).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetSetMethod(true).Invoke(null, new object[] { ui });
    }

    // This machine's player sits as god 0; its mana flies to the camera as loot.
    private static void LocalPlayer(God god)
    {
        TestArena.LocalPlayer();
        // Player.LocalPlayer is pointed at the given god through its private m_god.
        TestArena.SetPrivate(Player.LocalPlayer, "m_god", god);
        god.ManaFloatingEffect = new GameObject("Mana");
        god.ManaFloatingEffect.SetActive(false);
        var flight = ScriptableObject.CreateInstance<LootShooterData>();
        // A constant 0 curve over time 0 to 1 serves as every speed, offset and scale curve, and
        // MinTime = MaxTime fixes the flight time at 1.
        AnimationCurve flat = AnimationCurve.Constant(0f, 1f, 0f);
        flight.MinTime = flight.MaxTime = 1f;
        flight.SpeedCurve = flight.XOffsetCurve = flight.YOffsetCurve = flight.ZOffsetCurve = new List<AnimationCurve> { flat };
        flight.ScaleOutCurve = flat;
        god.ManaFloatingData = flight;
    }

    private FlagTower FlagPrefab()
    {
        // The 100f is the health that the flag's assertions start from.
        FlagTower prefab = m_arena.TowerPrefab<FlagTower>("Tower_Flag", EntityType.FlagTower, 100f);
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        foreach (string locator in new[] { "CrownLocator", "NumberLocator", "ShieldLocator" })
        {
            var t = new GameObject(locator).transform;
            t.SetParent(prefab.transform, false);
            // Each locator transform is stored in the tower's private field of the same name.
            TestArena.SetPrivate(prefab, locator, t);
        }
        var exclamation = new GameObject("Exclamation");
        exclamation.transform.SetParent(prefab.transform, false);
        exclamation.AddComponent<Animator>();
        prefab.Exclamation = exclamation.AddComponent<Exclamation>();
        var bar = new GameObject("HealthBar");
        bar.transform.SetParent(prefab.transform, false);
        prefab.HealthBar = bar.AddComponent<TowerHealthBar>();
        prefab.HealthBar.HealthBarGUI = bar.AddComponent<UnityEngine.UI.Image>();
        prefab.ExplosionPrefab = new GameObject("FlagBlast");
        prefab.ExplosionPrefab.transform.SetParent(m_arena.PrefabRoot.transform, false);
        // The blast prefab is also added to ExplosionManager's list. After the flag dies, the test
        // expects exactly one live object named "FlagBlast".
        ExplosionManager.Instance.ExplosionPrefabs.Add(prefab.ExplosionPrefab);
        prefab.DamagePFXPrefab = new GameObject("Dust");
        var ruins = new GameObject("Ruins");
        ruins.transform.SetParent(m_arena.PrefabRoot.transform, false);
        var skull = new GameObject("Skull");
        skull.transform.SetParent(ruins.transform, false);
        skull.AddComponent<TowerSkull>();
        // The ruins, with a TowerSkull child, are the visuals left when the tower is destroyed.
        prefab.DestroyedVisualsPrefab = ruins.transform;
        // Death blast of range 3 and 20 damage: the enemy tower 2 units away drops from 100 to 80,
        // and the one 8 units away stays at 100.
        UnitBattleStatsOf(prefab).DeathExplosionRange = 3f;
        UnitBattleStatsOf(prefab).DeathExplosionDamage = 20f;
        return prefab;
    }

    /// <summary>
    /// Always the level 0 entry of AllBattleStats, which is the entry every test here edits.
    /// </summary>
    private static RALRENOR.Units.Data.UnitBattleStats UnitBattleStatsOf(Tower t)
    {
        return t.AllBattleStats.BattleStats[0];
    }

    private StatusEffectTower PlainPrefab()
    {
        // This prefab is reused for several spawns, and each spawn keeps its own health: near and
        // far end at 80 and 100.
        StatusEffectTower prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Plain", EntityType.CannonTower, 100f);
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        prefab.DamagePFXPrefab = new GameObject("Dust");
        return prefab;
    }

    [Fact]
    public void FlagTowerClaimsItsRegionShowsUnderAttackAndOnDeathBlastsNearbyEnemiesAndScores()
    {
        HUDController hud = Hud();
        BootUi(false);
        LocalPlayer(m_arena.Gods[0]);
        // The flag stands at the origin for god 0 in seat 0, with god 1's plain towers 2 and 8
        // units away.
        FlagTower flag = m_arena.Spawn(m_arena.Gods[0], FlagPrefab(), new Vector3(0, 0, 0), 0);
        StatusEffectTower plain = PlainPrefab();
        StatusEffectTower near = m_arena.Spawn(m_arena.Gods[1], plain, new Vector3(2, 0, 0), 1);
        StatusEffectTower far = m_arena.Spawn(m_arena.Gods[1], plain, new Vector3(8, 0, 0), 1);
        m_arena.StartWar();
        Engine.RunFrames(2);
        Region region = RegionManager.Instance.GetRegionWithID(0);
        // Sampled two frames after StartWar: the living flag holds region 0, and the test expects
        // it released once the flag dies.
        bool claimed = region.IsClaimed();

        // 10 damage leaves 90 health. At 0.02 s a frame (60 frames = 1.2 s, as in the electricity
        // test), the 3.5 s warning lasts 175 frames: it still shows after 10 + 150 = 160 frames
        // and is gone after 190.
        flag.TakeDamage(m_arena.Gods[1], Vector3.zero, 10f, false);
        Engine.RunFrames(10);
        bool warned = flag.IsTakingDamage && flag.Exclamation.Visible;
        Engine.RunFrames(150); // the warning stays 2 s + 0.15 s per damage point = 3.5 s
        bool warnedLate = flag.IsTakingDamage;
        Engine.RunFrames(30);
        bool calm = !flag.IsTakingDamage && !flag.Exclamation.Visible;
        // Snapshot taken just before the killing blow. God 0's pool is expected to grow by exactly
        // 12 from this value.
        float magic = m_arena.Gods[0].MagicPool;

        // 200 is more than the remaining 90, so the flag dies, and its blast and scoring run
        // within the next 10 frames.
        flag.TakeDamage(m_arena.Gods[1], Vector3.zero, 200f, false);
        Engine.RunFrames(10);

        Assert.True(claimed);
        Assert.True(warned);
        Assert.True(warnedLate);
        Assert.True(calm);
        Assert.True(flag.IsDestroyed());
        Assert.Equal(80f, near.Health, 3);
        Assert.Equal(100f, far.Health, 3);
        Assert.Equal(magic + 12f, m_arena.Gods[0].MagicPool, 3);
        Assert.False(region.IsClaimed());
        // m_playingGods is indexed like the seats. God 1, who destroyed the flag, scores 1 and god
        // 0 scores 0.
        Array playing = (Array)TestArena.GetPrivate(GameManager.Instance, "m_playingGods");
        Assert.Equal(1, (int)TestArena.GetPrivate(playing.GetValue(1), "Score"));
        Assert.Equal(0, (int)TestArena.GetPrivate(playing.GetValue(0), "Score"));
        Assert.Single(Array.FindAll(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "FlagBlast"));
        // Seat 0's first tracker marks the lost flag, while seat 1's stays full.
        Assert.True(hud.Seat0Towers[0].TowerDestroyed.gameObject.activeSelf);
        Assert.False(hud.Seat1Towers[0].TowerDestroyed.gameObject.activeSelf);
    }

    [Fact]
    public void ElectricityTowerZapsTheNearestEnemyTowerEachAttackTimeAndNeverOneOutOfRange()
    {
        ElectricityTower prefab = m_arena.TowerPrefab<ElectricityTower>("Tower_Electric", EntityType.CannonTower, 100f);
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        prefab.Target = ElectricityTower.TargetType.Tower;
        // Parts builds the tower's lightning bolt child, which is read back below to count
        // triggers and check the bolt's end point.
        m_arena.Parts(prefab);
        RALRENOR.Units.Data.UnitBattleStats stats = UnitBattleStatsOf(prefab);
        // Range 6 with a fixed 25 damage every 0.5 s. Near, at distance 4, is in range; far, at 9,
        // never is.
        stats.TowerAttackMaxRange = 6f;
        stats.TowerAttackStrengthMin = stats.TowerAttackStrengthMax = 25f;
        stats.TimeBetweenAttacksMin = stats.TimeBetweenAttacksMax = 0.5f;
        StatusEffectTower plain = PlainPrefab();
        ElectricityTower tower = m_arena.Spawn(m_arena.Gods[0], prefab, Vector3.zero, 0);
        StatusEffectTower near = m_arena.Spawn(m_arena.Gods[1], plain, new Vector3(0, 0, 4), 1);
        StatusEffectTower far = m_arena.Spawn(m_arena.Gods[1], plain, new Vector3(0, 0, 9), 1);
        m_arena.StartWar();

        // At 0.02 s a frame, 1.2 s allows two attacks: 100 − 2 × 25 = 50, and two bolt triggers,
        // the last one ending on near.
        Engine.RunFrames(60); // 1.2 s: two zaps
        float nearAfterTwo = near.Health;
        var bolt = tower.GetComponentInChildren<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>();
        int bolts = bolt.TriggerCount;
        // 2.4 s more allows at least two more zaps, which bring near to 0, while far is never hit.
        Engine.RunFrames(120);

        Assert.Equal(50f, nearAfterTwo, 3);
        Assert.Equal(2, bolts);
        Assert.Equal(near.GetPos(), bolt.LastEnd);
        Assert.True(near.IsDestroyed());
        Assert.Equal(100f, far.Health, 3);
    }

    [Fact]
    public void PooledProjectileFliesOnTheAttackersLayerHitsOnceAndGoesBackToItsPoolForTheNextShot()
    {
        // An Arrow on a physics body that lives 0.1 s after a hit. The pool clones this object.
        var prefab = new GameObject("Bolt");
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<SphereCollider>().radius = 0.1f;
        prefab.AddComponent<RALRENOR.Projectiles.Arrow>().OnHitLifetime = 0.1f;
        var poolGo = new GameObject("BoltPool");
        // Filled in while inactive: Unity runs the pool's Awake and OnEnable only at
        // SetActive(true), after Prefab and InitialPoolSize are set.
        poolGo.SetActive(false);
        ObjectPool pool = poolGo.AddComponent<ObjectPool>();
        pool.Prefab = prefab;
        // There is only one pooled object, so the second shot must be the same instance as the
        // first.
        pool.InitialPoolSize = 1;
        poolGo.SetActive(true);
        StatusEffectTower target = m_arena.Spawn(m_arena.Gods[1], PlainPrefab(), new Vector3(0, 0, 5), 1);
        // The fired projectile is expected to take layer 12 from its firing god.
        m_arena.Gods[0].AttackLayer = 12; // as seating gives each god its attack layer
        var hits = new List<string>();

        // The first shot carries the target's NetId. Its callback logs whether the entity it
        // reports is that target.
        RALRENOR.Projectiles.Projectile first = RALRENOR.Projectiles.ProjectileManager.Instance.FireProjectile(Vector3.zero, target.GetPos(), 1f, target.NetId,
            (p, e) => hits.Add("first " + (e == target)), pool.Name);
        int layer = first.gameObject.layer;
        var hit = new Collision(target.gameObject.AddComponent<BoxCollider>(), Vector3.back, null);
        // The collision is delivered twice, yet the log holds only one "first" entry: one flight
        // reports at most one hit.
        first.OnCollisionEnter(hit);
        first.OnCollisionEnter(hit);
        // Still active straight after the hit because OnHitLifetime keeps it for 0.1 s. Ten frames
        // (0.2 s) later it is back in the pool.
        bool heldAfterHit = first.gameObject.activeSelf;
        Engine.RunFrames(10);
        bool pooled = !first.gameObject.activeSelf;
        // Fired with NetId −1, the reused projectile still reports the target it collides with.
        RALRENOR.Projectiles.Projectile second = RALRENOR.Projectiles.ProjectileManager.Instance.FireProjectile(Vector3.zero, target.GetPos(), 1f, -1,
            (p, e) => hits.Add("second " + (e == target)), pool.Name);
        second.OnCollisionEnter(hit);

        Assert.Equal(12, layer);
        Assert.True(heldAfterHit);
        Assert.True(pooled);
        Assert.Same(first, second);
        Assert.Equal(new[] { "first True", "second True" }, hits.ToArray());
    }
}
