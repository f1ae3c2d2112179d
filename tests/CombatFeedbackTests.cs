// Combat impact sounds (a tower hit through Tower.TakeDamage → CombatImpactAudioManager.PlayAudioEvent posts
// Play_<Attack>_Hits_<Hit> from the start's impact table), health bars (HealthBarBuilder.AddHealthBar/
// RemoveHealthBar/Update build one mesh of the visible bars and their level stars) and damage numbers
// (DamageNumber.SetDamageNumber).
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.Audio;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own world: the first through a new TestArena, the other two through
/// Engine.Reset. No test depends on state left by another.
/// </summary>
public class CombatFeedbackTests
{
    [Fact]
    public void TowerHitPostsTheAttackersOnHitSoundFromTheStartsTableAndNoneWithoutAnAttacker()
    {
        var arena = new TestArena();
        // The event log is cleared now and again after the spawn. The final list then holds only
        // what the three hits post, not the sounds of setup or spawning.
        AkSoundEngine.PostedEvents.Clear();
        // The scene's audio manager with the start's attack and hit kinds per entity type.
        Object.DestroyImmediate(CombatImpactAudioManager.Instance.gameObject);
        typeof(CombatImpactAudioManager).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        var audio = new GameObject("CombatAudio");
        // The object stays inactive while the component is added. Unity runs Awake only when the
        // object becomes active, so EntityTypes is already filled when the manager wakes.
        audio.SetActive(false);
        audio.AddComponent<CombatImpactAudioManager>().EntityTypes = Ambient.ImpactTable();
        audio.SetActive(true);
        var prefab = arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        arena.StartFighting();
        StatusEffectTower tower = arena.Spawn(arena.Gods[1], prefab, new Vector3(0, 0, 5), 1);
        AkSoundEngine.PostedEvents.Clear();

        // Three hits differ only in the attacker's entity type. The assertion expects one impact
        // event each for Giant and Archer, and none for EntityType.None.
        tower.TakeDamage(arena.Gods[0], Vector3.zero, 10f, false, entityType: EntityType.Giant);
        tower.TakeDamage(arena.Gods[0], Vector3.zero, 10f, false, entityType: EntityType.Archer);
        tower.TakeDamage(arena.Gods[0], Vector3.zero, 10f, false, entityType: EntityType.None);

        // Only "_Hits_" events are kept, so other sounds the tower may post do not disturb the
        // check. Both expected names end in Stone, the hit kind the table gives this cannon tower,
        // and they appear in the order the hits were taken.
        var hits = AkSoundEngine.PostedEvents.FindAll(e => e.EventName != null && e.EventName.Contains("_Hits_"));
        Assert.Equal(new[] { "Play_Punch_Hits_Stone", "Play_Arrow_Hits_Stone" }, hits.ConvertAll(e => e.EventName).ToArray());
        // The event is posted on the damaged tower's own GameObject, not on the attacker's.
        Assert.Same(tower.gameObject, hits[0].GameObject);
    }

    [Fact]
    public void HealthBarsBuildOneMeshOfTheVisibleBarsAndTheirLevelStars()
    {
        Engine.Reset();
        new GameObject("BootstrapMainUI").AddComponent<BootstrapMainUI>();
        // A builder left from an earlier test is cleared from the static Instance before the new
        // one is added.
        typeof(HealthBarBuilder).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        var cam = new GameObject("Camera");
        // The MainCamera tag is what Camera.main looks for.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var go = new GameObject("HealthBars");
        MeshFilter filter = go.AddComponent<MeshFilter>();
        HealthBarBuilder builder = go.AddComponent<HealthBarBuilder>();
        Transform unit = new GameObject("Unit").transform;
        unit.position = new Vector3(3f, 1f, 10f);
        HealthBarBuilder.HealthBar levelled = builder.AddHealthBar(unit);
        // Level 2 on the tracked bar is expected to add exactly one star quad. The second bar is
        // hidden, so it is expected to add no geometry.
        levelled.Level = 2;
        HealthBarBuilder.HealthBar hidden = builder.AddHealthBar(new GameObject("Other").transform);
        hidden.Hide();
        // Two frames give the builder's Update the chance to rebuild the mesh from the bars added
        // above.
        Engine.RunFrames(2);
        // Triangles holds three indices per triangle and two triangles per quad, so 12 indices
        // means 2 quads.
        int withStars = filter.mesh.triangles.Length;
        // Read before removal; it must equal the unit's world position (3, 1, 10).
        Vector3 tracked = levelled.Position;

        // Once the levelled bar is removed, only the hidden bar is left. An empty index list shows
        // that a hidden bar yields nothing even when it is the only bar.
        builder.RemoveHealthBar(levelled);
        Engine.RunFrames(1);

        Assert.Equal(12, withStars); // one bar quad and one star quad
        Assert.Equal(unit.position, tracked);
        Assert.Empty(filter.mesh.triangles);
    }

    [Fact]
    public void DamageNumbersColourByDamageMarkHealsAndNeverShowZeroForAHit()
    {
        Engine.Reset();
        var go = new GameObject("DamageNumber");
        TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
        DamageNumber number = go.AddComponent<DamageNumber>();
        number.SizeIncrease = AnimationCurve.Linear(0f, 1f, 1f, 2f);

        // A hit of 0.01 must read "1", not "0", so any hit shows at least one point.
        number.SetDamageNumber(0.01f);
        string tiny = text.text;
        Color low = text.color;
        // The calls go 0.01, 45, 25 so that each colour differs from the one left by the previous
        // call. The colour thresholds therefore lie between 0.01 and 25, and between 25 and 45.
        number.SetDamageNumber(45f);
        Color high = text.color;
        number.SetDamageNumber(25f);
        Color medium = text.color;
        // The second argument marks a heal: the text gains a leading "+" and HealingColor replaces
        // the damage colour that 3 would otherwise pick.
        number.SetDamageNumber(3f, true);

        Assert.Equal("1", tiny);
        Assert.Equal(number.LowDamageColor, low);
        Assert.Equal(number.HighDamageColor, high);
        Assert.Equal(number.MediumDamageColor, medium);
        Assert.StartsWith("+", text.text);
        Assert.Equal(number.HealingColor, text.color);
    }
}
