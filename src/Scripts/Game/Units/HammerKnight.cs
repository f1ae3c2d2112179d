/*
 * Defines a melee unit that adds a charge goal to the usual melee goals and plays a particle
 * effect on its attack animation. Awake registers the unit with its renderer for the meleeAttack
 * animation event. EventTriggered receives that event and plays attackParticleEffect, and
 * OnDestroy unregisters the listener.
 */
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units
{
    public class HammerKnight : Unit, IAnimEventListener
    {
        [Header("particles")]
        public ParticleSystem attackParticleEffect;

        #region public functions
        /// <summary>
        /// On instantiation
        /// </summary>
        public override void  Awake ()
        {
            if (PreInstantiate.IsPreInstantiating)
            {
                return;
            }
            base.Awake();
            _setType(EntityType.HammerKnight);

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new HeadToEnemyTowerGoal(this));
            m_goalSelector.AddGoal(new AttackEntityGoal(this, EntityType.Tower));
            m_goalSelector.AddGoal(new EngageUnitGoal(this));
            // The charge goal is added after the engage goal and before the unit attack goal, with
            // its second argument set to false.
            m_goalSelector.AddGoal(new ChargeEntityGoal(this, false));
            m_goalSelector.AddGoal(new AttackEntityGoal(this, EntityType.Unit));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));

            Renderer.AddAnimEventListener("meleeAttack", this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // base.OnDestroy runs even during pre-instantiation; only the listener removal is
            // skipped, which matches Awake never adding the listener in that case.
            if (PreInstantiate.IsPreInstantiating)
            {
                return;
            }

            Renderer.RemoveAnimEventListener("meleeAttack", this);
        }

        public virtual void EventTriggered(string eventName)
        {
            if (eventName == "meleeAttack")
            {
                _playAttackParticleEffect();
            }
        }
        #endregion

        #region private functions
        private void _playAttackParticleEffect()
        {
            // Needs attackParticleEffect assigned in the inspector; it plays once for each
            // meleeAttack event.
            attackParticleEffect.Play();
        }
        #endregion
    }
}
