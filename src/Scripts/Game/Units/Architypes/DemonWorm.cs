/*
 * Sets up a ranged worm unit with three projectile attack goals: one on towers, one on units, and
 * one on units that lack AttackStatusEffect. Each goal reports back to this unit as its event
 * listener, so every projectile release plays the archer release audio hook. A rocks prefab is
 * spawned as a child, registered with DeathOMaticScript, and destroyed along with the unit.
 */
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.Units
{
  public class DemonWorm : ProjectileUnit, Goals.ProjectileAttackEntityGoal.IEventListener {
    public GameObject RocksPrefab;

    private GameObject m_rocks;

    public override void Awake()
    {
      base.Awake();
      _setType(EntityType.DemonWorm);

      m_goalSelector = new GoalSelector();
      m_goalSelector.AddGoal(new Goals.DieGoal(this));
      m_goalSelector.AddGoal(new Goals.RestGoal(this));
      m_goalSelector.AddGoal(new Goals.ProjectileAttackEntityGoal(this, EntityType.Tower, this, false));
      m_goalSelector.AddGoal(new Goals.ProjectileAttackEntityGoal(this, EntityType.Unit, this, false));

      // Filtered variant: it only considers units that the filter below accepts.
      m_goalSelector.AddGoal(new Goals.ProjectileAttackEntityGoal(this, 
          EntityType.Unit, this, false,
          _entityDoesNotHaveStatusEffect));

      m_goalSelector.AddGoal(new Goals.CelebrateVictoryGoal(this));
      m_goalSelector.AddGoal(new Goals.HandleDefeatGoal(this));
      m_goalSelector.AddGoal(new Goals.SpawnGoal(this));

      m_rocks = Instantiate(RocksPrefab, transform);
      GetComponent<DeathOMaticScript>().AddObjectToTrack(m_rocks);
    }

    public void OnProjectileReleased() {
      PlayAudioHook(UnitAudioPlayer.Hook.ArcherRelease);
    }

    /// <summary>
    /// Returns false for any entity already carrying AttackStatusEffect, so this goal skips targets
    /// that are already affected.
    /// </summary>
    private bool _entityDoesNotHaveStatusEffect(Entity entity) {
      return !entity.HasStatusEffect(AttackStatusEffect);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      // Rocks are destroyed explicitly after the base teardown.
      Destroy(m_rocks);
    }
  }
}
