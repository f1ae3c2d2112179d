/*
 * Sets up the archer unit: Awake records its type as Archer and registers goals for death, rest,
 * ranged attacks on towers and then on units, victory, defeat and spawning. Both attack goals
 * receive this unit as their event listener, and that route reaches OnProjectileReleased to play
 * the release sound.
 */
using RALRENOR.Entities.AI;
using RALRENOR.Audio;
using UnityEngine;
using RALRENOR.Units.Goals;

namespace RALRENOR.Units
{
    public class Archer : ProjectileUnit, ProjectileAttackEntityGoal.IEventListener
    {
        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.Archer);

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this, null, -1f));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new ProjectileAttackEntityGoal(this, EntityType.Tower, this));
            m_goalSelector.AddGoal(new ProjectileAttackEntityGoal(this, EntityType.Unit, this));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));
        }
        
        public void OnProjectileReleased()
        {
            PlayAudioHook(UnitAudioPlayer.Hook.ArcherRelease);
        }
    }
}
