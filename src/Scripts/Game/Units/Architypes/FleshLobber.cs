/*
 * Sets up a ranged lobber unit whose goals attack towers, then units, with projectiles and pass no
 * event listener (null). A rocks prefab is spawned as a child, registered with DeathOMaticScript,
 * and destroyed in OnDestroy along with the unit.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.Units
{
  public class FleshLobber : ProjectileUnit {
    public GameObject RocksPrefab;

    private GameObject m_rocks;

    public override void Awake()
    {
      base.Awake();
      _setType(EntityType.FleshLobber);

      m_goalSelector = new GoalSelector();
      m_goalSelector.AddGoal(new Goals.DieGoal(this));
      m_goalSelector.AddGoal(new Goals.RestGoal(this));
      m_goalSelector.AddGoal(new Goals.ProjectileAttackEntityGoal(this, EntityType.Tower, null, false));
      m_goalSelector.AddGoal(new Goals.ProjectileAttackEntityGoal(this, EntityType.Unit, null, false));
      m_goalSelector.AddGoal(new Goals.CelebrateVictoryGoal(this));
      m_goalSelector.AddGoal(new Goals.HandleDefeatGoal(this));
      m_goalSelector.AddGoal(new Goals.SpawnGoal(this));

      // Spawned after the goals are built and parented to this unit's transform.
      m_rocks = Instantiate(RocksPrefab, transform);
      GetComponent<DeathOMaticScript>().AddObjectToTrack(m_rocks);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      Destroy(m_rocks);
    }
  }
}
