// Status spells cast through SpellManager.InvokeSpellForGod (as a cast spell card does) in UnitTests' UnitArena:
// a one-shot StatusEffectSpell and an area spell whose StatusEffectArea adds the effect on entry and removes it on exit.
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using UnityEngine;
using Xunit;

public class StatusSpellTests
{
    private readonly UnitArena m_units;
    private readonly GameObject m_prefabRoot;

    public StatusSpellTests()
    {
        m_units = new UnitArena();
        m_prefabRoot = new GameObject("TestPrefabs");
        // The prefab root is inactive, so spell prefabs parented under it do not wake as live
        // objects.
        m_prefabRoot.SetActive(false);
        m_units.Arena.StartFighting();
        // A base tower for each god, out of everything's reach: units look for an enemy tower to attack.
        StatusEffectTower tower = m_units.TowerPrefab(100f);
        m_units.Arena.Spawn(m_units.Gods(0), tower, new Vector3(-15, 0, -15), 0);
        m_units.Arena.Spawn(m_units.Gods(1), tower, new Vector3(15, 0, 15), 1);
        new GameObject("SpellManager").AddComponent<SpellManager>();
        new GameObject("StatusAreaEffectManager").AddComponent<StatusAreaEffectManager>();
    }

    private Giant Soldier(int god, Vector3 pos)
    {
        // The name includes the god and position, so each prefab is distinct. 100 health keeps
        // every soldier alive through the test.
        var prefab = m_units.UnitPrefab<Giant>("Giant_" + god + "_" + pos, UnitArena.Stats(100f, 0f));
        return m_units.Spawned(god, prefab, pos);
    }

    private T SpellPrefab<T>(string name, float radius, float duration) where T : Spell
    {
        var go = new GameObject(name);
        go.transform.SetParent(m_prefabRoot.transform, false);
        T spell = go.AddComponent<T>();
        spell.SpellBattleStats = ScriptableObject.CreateInstance<SpellBattleStats>();
        spell.SpellBattleStats.Radius = radius;
        spell.SpellBattleStats.Duration = duration;
        // Adds the spell to the arena's prefab list. Re-caching the string table through the
        // private method lets GetPrefabIndex find it by name.
        var list = new List<NetEntity>(m_units.Arena.Prefabs.EntityPrefabs);
        list.Add(spell);
        m_units.Arena.Prefabs.EntityPrefabs = list.ToArray();
        typeof(NetManager).GetMethod("_cacheEntityPrefabStringTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NetManager.Instance, null);
        return spell;
    }

    private void Cast(string name, Vector3 at)
    {
        // Every cast is made by god 0, so god 1's soldiers are the enemies.
        SpellManager.Instance.InvokeSpellForGod(m_units.Gods(0), NetManager.Instance.GetPrefabIndex(name), at);
        Engine.RunFrames(2);
    }

    [Fact]
    public void StatusEffectSpellGivesItsEffectsOnceToEnemiesAndFriendsInItsRadius()
    {
        StatusEffect slow = TestArena.Effect("Slowed", 1f, AttributeModifier.ModifierType.Slow, 0f);
        StatusEffect armor = TestArena.Effect("Armored", 1f, AttributeModifier.ModifierType.DamageReduction, 0f);
        TestArena.StatusEffectIndex(slow, armor);
        StatusEffectSpell prefab = SpellPrefab<StatusEffectSpell>("Spell_Status", 2f, 5f);
        prefab.SpellBattleStats.Armor = 4f;
        prefab.EnemyStatus = slow;
        prefab.FriendlyStatus = armor;
        // Radius 2 around the origin: the enemy and friend 1 away are inside, and those 4 away are
        // outside.
        Giant enemy = Soldier(1, new Vector3(1, 0, 0));
        Giant farEnemy = Soldier(1, new Vector3(4, 0, 0));
        Giant friend = Soldier(0, new Vector3(0, 0, 1));
        Giant farFriend = Soldier(0, new Vector3(0, 0, -4));

        Cast("Spell_Status", Vector3.zero);
        // The new position is about 1.41 from the centre, inside the radius, yet no slow is
        // expected. The spell applies its effects only at the cast.
        farEnemy.SetPos(new Vector3(1, 0, 1)); // walks in after the cast: too late
        Engine.RunFrames(5);

        Assert.True(enemy.HasStatusEffect(slow));
        Assert.False(enemy.HasStatusEffect(armor));
        Assert.False(farEnemy.HasStatusEffect(slow));
        Assert.True(friend.HasStatusEffect(armor));
        // The friendly effect carries the spell's Armor of 4 as damage reduction.
        Assert.Equal(4f, friend.CurrentKeywordStats.DamageReduction, 3);
        Assert.False(friend.HasStatusEffect(slow));
        Assert.Empty(farFriend.ActiveStatusEffects);
    }

    [Fact]
    public void StatusEffectAreaAddsTheEffectOnEntryRemovesItOnExitAndFromAllWhenTimeRunsOut()
    {
        StatusEffect slow = TestArena.Effect("Mired", 1f, AttributeModifier.ModifierType.Slow, 0f);
        TestArena.StatusEffectIndex(slow);
        StatusEffectAreaSpell prefab = SpellPrefab<StatusEffectAreaSpell>("Spell_Area", 2f, 2f);
        var areaGo = new GameObject("Area");
        areaGo.transform.SetParent(m_prefabRoot.transform, false);
        StatusEffectArea area = areaGo.AddComponent<StatusEffectArea>();
        area.Status = slow;
        // The area component sits under the inactive root and affects opponents only, so the god 0
        // friend is never slowed.
        prefab.OpponentStatusEffects = area;
        Giant stayer = Soldier(1, new Vector3(1, 0, 0));
        // The leaver and the stayer start inside the radius of 2, while the comer at 5 is outside.
        Giant leaver = Soldier(1, new Vector3(0, 0, 1));
        Giant comer = Soldier(1, new Vector3(5, 0, 0));
        Giant friend = Soldier(0, new Vector3(-1, 0, 0));

        Cast("Spell_Area", Vector3.zero);
        bool atCast = stayer.HasStatusEffect(slow) && leaver.HasStatusEffect(slow) && !comer.HasStatusEffect(slow);
        // The leaver moves out to 5 and the comer moves in to 1. Five frames later the area must
        // have removed and added the slow.
        leaver.SetPos(new Vector3(0, 0, 5));
        comer.SetPos(new Vector3(0, 0, -1));
        Engine.RunFrames(5);
        bool leaverCleared = !leaver.HasStatusEffect(slow);
        bool comerSlowed = comer.HasStatusEffect(slow);
        bool stayerSlowed = stayer.HasStatusEffect(slow);
        // With the earlier seven frames this is 2.14 s, past the 2 s duration. The area is
        // expected to clear the slow from everyone left inside, leave the manager and destroy the
        // spell.
        Engine.RunFrames(100); // the 2 s run out

        Assert.True(atCast);
        Assert.True(leaverCleared);
        Assert.True(comerSlowed);
        Assert.True(stayerSlowed);
        Assert.False(friend.HasStatusEffect(slow));
        Assert.False(stayer.HasStatusEffect(slow));
        Assert.False(comer.HasStatusEffect(slow));
        Assert.Empty(StatusAreaEffectManager.Instance.Areas);
        Assert.Null(Object.FindObjectOfType<StatusEffectAreaSpell>());
    }
}
