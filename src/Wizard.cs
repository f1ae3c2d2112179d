/*
 * A ranged unit that heads to enemy towers and fires projectiles at towers and units. It engages
 * only targets its projectiles can affect.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;

namespace RALRENOR.Units
{
  public class Wizard : ProjectileUnit
  {
    public override void Awake()
    {
      base.Awake();

      _setType(EntityType.Wizard);

      m_goalSelector = new GoalSelector();
      m_goalSelector.AddGoal(new DieGoal(this));
      m_goalSelector.AddGoal(new RestGoal(this));
      m_goalSelector.AddGoal(new HeadToEnemyTowerGoal(this));
      m_goalSelector.AddGoal(new ProjectileAttackEntityGoal(this, EntityType.Tower));
      m_goalSelector.AddGoal(new EngageUnitGoal(this, filter: _canAttack));
      m_goalSelector.AddGoal(new ProjectileAttackEntityGoal(this, EntityType.Unit));
      m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
      m_goalSelector.AddGoal(new HandleDefeatGoal(this));
      m_goalSelector.AddGoal(new SpawnGoal(this));
    }

    protected bool _canAttack(Entity entity)
    {
      // A tower skips the unit check and fails only if UntargetableByProjectiles; a unit also
      // fails when its IgnoreProjectiles keyword is set.
      return (!entity.IsA(EntityType.Unit) || !((Unit)entity).CurrentKeywordStats.IgnoreProjectiles) && !entity.CurrentKeywordStats.UntargetableByProjectiles;
    }
  }
}
