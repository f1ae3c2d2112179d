// Towers, traps, spells, status effects and regions in the minimal arena of EntityTests'
// Arena: two seated gods, the managers the entities look up, entities spawned through
// EntityManager.SpawnEntities → NetManager.CreateNetEntity as a cast card does.
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Projectiles;
using RALRENOR.Units.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets its own TestArena. Prefabs are built in code and spawned for a god on a seat
/// index.
/// </summary>
public class TowerTests
{
    private readonly TestArena m_arena;

    public TowerTests()
    {
        m_arena = new TestArena();
    }

    /// <summary>
    /// A cannon whose projectile is an Arrow prefab, registered in Resources under the name given
    /// here plus "_Arrow".
    /// </summary>
    private ProjectileTower CannonPrefab(string name)
    {
        ProjectileTower prefab = m_arena.TowerPrefab<ProjectileTower>(name, EntityType.CannonTower, 100f);
        // The Animator on VisualsRoot holds the "Fire" flag that the test reads once a target is
        // locked.
        prefab.VisualsRoot.gameObject.AddComponent<Animator>();
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        var pivot = new GameObject("Pivot");
        pivot.transform.SetParent(prefab.transform, false);
        // The pivot and launch point face +z, the direction of both targets.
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

        // Range 6 against units and towers, a fixed 25 damage, 0.5 s between attacks and a damage
        // radius of 1.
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
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        return prefab;
    }

    [Fact]
    public void ProjectileTowerLocksTheEnemyTowerInRangeAndItsShotDamagesIt()
    {
        ProjectileTower cannonPrefab = CannonPrefab("Tower_Cannon");
        StatusEffectTower targetPrefab = PlainTowerPrefab("Tower_Target");
        God[] gods = m_arena.Gods;
        // The cannon stands at the origin. Near, at z = 4, is within range 6; far, at z = 9, is
        // not.
        ProjectileTower cannon = m_arena.Spawn(gods[0], cannonPrefab, new Vector3(0, 0, 0), 0);
        StatusEffectTower near = m_arena.Spawn(gods[1], targetPrefab, new Vector3(0, 0, 4), 1);
        StatusEffectTower far = m_arena.Spawn(gods[1], targetPrefab, new Vector3(0, 0, 9), 1);
        m_arena.StartWar();
        // 1.2 s of frames for the cannon to lock on to near and raise "Fire".
        Engine.RunFrames(60);

        Assert.Same(near, TestArena.GetPrivate(cannon, "m_thingLockedOnto"));
        Assert.Equal(near.NetId, (int)TestArena.GetPrivate(cannon, "m_netIdOfTarget"));
        Assert.True(cannon.VisualsRoot.GetComponent<Animator>().GetBool("Fire"));

        // The fire animation's events: spawn the projectile at the launch point, then release it.
        cannon._onAnimEventTriggered(new AnimationEvent { stringParameter = "projectileSpawn" });
        cannon._onAnimEventTriggered(new AnimationEvent { stringParameter = "projectileReleased" });
        // One frame lets the released arrow appear in the scene before it is looked up.
        Engine.RunFrames(1);
        Arrow arrow = UnityEngine.Object.FindObjectOfType<Arrow>();
        // The arrow is moved onto near before the ground hit, so the radius-1 blast covers near
        // only: 100 − 25 = 75. Far, 5 units away, keeps 100.
        arrow.transform.position = near.GetPos();
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        arrow.OnCollisionEnter(new Collision(ground, Vector3.down, null));

        Assert.Equal(75f, near.Health, 3);
        Assert.Equal(100f, far.Health, 3);
    }

    [Fact]
    public void StrongestArmorModifierHoldsAndTheNextTakesOverWhenItExpires()
    {
        // Granite is the stronger and shorter effect, 10 for 1 s; stone gives 4 for 3 s. The
        // assertions below depend on this ordering.
        StatusEffect granite = TestArena.Effect("Granite", 1f, AttributeModifier.ModifierType.DamageReduction, 10f);
        StatusEffect stone = TestArena.Effect("Stone", 3f, AttributeModifier.ModifierType.DamageReduction, 4f);
        TestArena.LocalPlayer();
        TestArena.StatusEffectIndex(granite, stone);
        TestArena.SetPrivate(m_arena.Gods[0], "m_isLocalPlayer", true);
        StatusEffectTower tower = m_arena.Spawn(m_arena.Gods[0], PlainTowerPrefab("Tower_Armored"), new Vector3(0, 0, -5), 0);

        // Stone is added twice, once on each side of granite. The test expects nothing left after
        // its 3 s.
        tower.AddStatusEffect(stone, EntityType.Invalid);
        tower.AddStatusEffect(granite, EntityType.Invalid);
        tower.AddStatusEffect(stone, EntityType.Invalid);
        // Only the strongest counts: 10, not 10 + 4 = 14.
        float both = tower.CurrentKeywordStats.DamageReduction;
        // 60 frames = 1.2 s, past granite's 1 s, so the reduction falls back to stone's 4.
        Engine.RunFrames(60);
        float afterGranite = tower.CurrentKeywordStats.DamageReduction;
        bool stoneLeft = tower.HasStatusEffect(stone) && !tower.HasStatusEffect(granite);
        // 100 more frames, 3.2 s in all, past stone's 3 s: the reduction is 0 and no effects
        // remain.
        Engine.RunFrames(100);

        Assert.Equal(10f, both, 3);
        Assert.Equal(4f, afterGranite, 3);
        Assert.True(stoneLeft);
        Assert.Equal(0f, tower.CurrentKeywordStats.DamageReduction, 3);
        Assert.Empty(tower.ActiveStatusEffects);
    }

    [Fact]
    public void WeakerArmorModifierExpiringFirstLeavesTheStrongestCountedOnce()
    {
        // The durations are swapped here: the weaker stone ends at 1 s while granite runs to 3 s.
        StatusEffect granite = TestArena.Effect("Granite", 3f, AttributeModifier.ModifierType.DamageReduction, 10f);
        StatusEffect stone = TestArena.Effect("Stone", 1f, AttributeModifier.ModifierType.DamageReduction, 4f);
        TestArena.LocalPlayer();
        TestArena.StatusEffectIndex(granite, stone);
        TestArena.SetPrivate(m_arena.Gods[0], "m_isLocalPlayer", true);
        StatusEffectTower tower = m_arena.Spawn(m_arena.Gods[0], PlainTowerPrefab("Tower_Armored"), new Vector3(0, 0, -5), 0);

        tower.AddStatusEffect(granite, EntityType.Invalid);
        tower.AddStatusEffect(stone, EntityType.Invalid);
        Engine.RunFrames(60);

        Assert.True(tower.HasStatusEffect(granite) && !tower.HasStatusEffect(stone));
        // Stone's expiry must neither remove nor double granite's value: it stays exactly 10.
        Assert.Equal(10f, tower.CurrentKeywordStats.DamageReduction, 3);
    }

    [Fact]
    public void RegionsAreClaimedByNameFoundUnderAPointAndCountedPerGod()
    {
        // Regions 0 and 1 are made adjacent to each other in both directions.
        Region[] regions = { RegionManager.Instance.GetRegionWithID(0), RegionManager.Instance.GetRegionWithID(1) };
        regions[0].AdjacentRegions = new[] { regions[1] };
        regions[1].AdjacentRegions = new[] { regions[0] };
        // Region 1's ground is a 4 × 0.1 × 4 box on layer 8 centred at z = 5, covering x −2 to 2
        // and z 3 to 7. RegionLayer 1 << 8 = 256 masks that layer alone.
        var ground = new GameObject("Ground1");
        ground.layer = 8;
        ground.transform.SetParent(regions[1].transform, false);
        ground.transform.position = new Vector3(0, 0, 5);
        ground.AddComponent<BoxCollider>().size = new Vector3(4, 0.1f, 4);
        RegionManager.Instance.RegionLayer = 1 << 8;
        God god = m_arena.Gods[0];

        // God 0 claims region 0 by its name "Region0".
        RegionManager.Instance.ClaimRegionByName("Region0", god);
        // God 0 owns region 0, which borders region 1, so the first result is true. God 1 owns
        // nothing, so region 0 borders no claim of its and the second is false.
        bool nextToOwn = RegionManager.Instance.IsRegionAdjacentToClaimedRegion(regions[1], god);
        bool nextToOther = RegionManager.Instance.IsRegionAdjacentToClaimedRegion(regions[0], m_arena.Gods[1]);
        int owned = RegionManager.Instance.NumRegionsOwnedByGod(god);
        RegionManager.Instance.UnclaimRegionByName("Region0", god);

        // (1,0,6) lies inside the ground box. (0,0,−5) hits no layer 8 ground and yields null.
        Assert.Same(regions[1], RegionManager.Instance.GetRegionUnderPoint(new Vector3(1, 0, 6)));
        Assert.Null(RegionManager.Instance.GetRegionUnderPoint(new Vector3(0, 0, -5)));
        Assert.True(nextToOwn);
        Assert.False(nextToOther);
        Assert.Equal(1, owned);
        Assert.False(regions[0].IsClaimed());
        Assert.Equal(0, RegionManager.Instance.NumRegionsOwnedByGod(god));
    }
}
