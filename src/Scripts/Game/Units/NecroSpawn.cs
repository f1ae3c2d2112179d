/*
 * Sets up a summoned minion that follows its Necromancer master and attacks whatever target it is
 * given. Awake keeps the follow, engage and attack goals in fields. _onNetInstantiate reads the
 * master's id from the network data and binds the follow goal to it, and SetTarget routes one
 * target into both targeted goals.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.OptNet;
using RALRENOR.Units.Goals;
using UnityEngine;

namespace RALRENOR.Units
{
    public class NecroSpawn : SummonedMinion
    {
        #region public variables

        [Header("Necro Spawn")]
        public float FollowDistance;
        public float RecalculatePathDistance;
        
        private Necromancer m_master;
        private FollowUnitGoal m_followUnitGoal;
        private EngageTargetedEntityGoal m_engageTargetGoal;
        private AttackTargetedEntityGoal m_attackTargetGoal;

        #endregion

        #region public functions
        /// <summary>
        /// On instantiation
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.NecroSpawn);

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this));
            m_goalSelector.AddGoal(new RestGoal(this));

            // Created with no target; the master is set later, in _onNetInstantiate.
            m_followUnitGoal = new FollowUnitGoal(this, null, FollowDistance, RecalculatePathDistance);
            m_goalSelector.AddGoal(m_followUnitGoal);

            m_engageTargetGoal = new EngageTargetedEntityGoal(this);
            m_goalSelector.AddGoal(m_engageTargetGoal);

            m_attackTargetGoal = new AttackTargetedEntityGoal(this);
            m_goalSelector.AddGoal(m_attackTargetGoal);
            m_goalSelector.AddGoal(new AttackEntityGoal(this, EntityType.Unit));

            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));
        }

        protected override bool _onNetInstantiate(GameNetReader reader)
        {
            base._onNetInstantiate(reader);

            // Every instance reads the master id, but only the server or the unit viewer resolves
            // it, so elsewhere m_master, and with it GetMaster, stays null.
            int masterId = reader.ReadNetId();
            if (IsServer() || UnitViewerState.InUnitViewer)
            {
                // Expects the id to belong to a Necromancer; the spawn then faces the same way as
                // its master.
                m_master = (Necromancer)EntityManager.Instance.GetEntityWithId(masterId);
                m_followUnitGoal.SetTarget(m_master);
                // start spawns facing the same wway as their master
                transform.forward = m_master.GetForwardDirection();
            }

            return true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
        #endregion

        public override void SetTarget(Entity target)
        {
            // Both goals get the same target, so engaging and attacking stay on one entity.
            m_engageTargetGoal.SetTarget(target);
            m_attackTargetGoal.SetTarget(target);
        }

        public override Unit GetMaster()
        {
            return m_master;
        }


    }
}
