/*
 * Sets up a unit that summons minions and shares one list of them among its goals. Awake creates
 * m_spawns, passes it by ref to the die, attack and summon goals, and wraps the Necromancer alone
 * in a new unit group. Update counts down the summon timer.
 */
using System.Collections.Generic;
using RALRENOR.Entities.AI;
using RALRENOR.OptNet;
using RALRENOR.Units.Goals;
using UnityEngine;

namespace RALRENOR.Units
{
    public class Necromancer : Unit
    {
        #region public variables
        [Header("Necromancer")]
        public SummonProperties SummonDetails;
        private List<SummonedMinion> m_spawns;
        #endregion

        #region public functions
        /// <summary>
        /// On instantiation
        /// </summary>
        public override void Awake()
        {
            if (PreInstantiate.IsPreInstantiating)
            {
                return;
            }

            base.Awake();
            _setType(EntityType.Necromancer);
            // The inspector value is replaced by the SummonProperties found on the same object.
            SummonDetails = GetComponent<SummonProperties>();

            // Created before the goals, so each goal receives the same list.
            m_spawns = new List<SummonedMinion>();
            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new NecromancerDieGoal(this, ref m_spawns));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new HeadToEnemyTowerGoal(this));
            m_goalSelector.AddGoal(new NecromancerAttackEntityGoal(this, EntityType.Tower, ref m_spawns));
            m_goalSelector.AddGoal(new EngageUnitGoal(this));
            m_goalSelector.AddGoal(new NecromancerAttackEntityGoal(this, EntityType.Unit, ref m_spawns));
            m_goalSelector.AddGoal(new SummonMinionsGoal(this,ref SummonDetails,ref m_spawns));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));


            GameObject[] unitGroul = new GameObject[] { gameObject };
            UnitGroup = UnitGroupManager.Instance.CreateUnitGroup(unitGroul, this, true);
        }
        #endregion

        public override void Update()
        {
            base.Update();
            // timeToNextSummon drops by the frame time on every Update; nothing in this class
            // clamps or resets it, so it can go negative.
            SummonDetails.timeToNextSummon -= UnityEngine.Time.deltaTime;
        }
    }
}
