/*
 * Sets up the behemoth melee unit and counts its kills for a murder-spree achievement. Awake
 * registers its goals and, on clients other than the master, listens for the renderer's melee
 * animation event. When that event fires for a behemoth owned by the local player, enemy units in
 * the blast circle that the hit would kill are counted. Each count, whether from the animation
 * event or from AddKillForBehemoth, reports the running total to AchievementManager.
 */
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using UnityEngine;
using RALRENOR.Units.Renderers;
using RALRENOR.Achievement;
using RALRENOR.Entities;


namespace RALRENOR.Units
{
    public class Behemoth : Unit, IAnimEventListener
    {
        public override void Awake()
        {
            // During pre-instantiation, Awake returns before base.Awake, so that copy gets no
            // type, goals or animation listener.
            if (PreInstantiate.IsPreInstantiating)
            {
                return;
            }
            base.Awake();

            _setType(EntityType.Behemoth);
            
            // The count starts at zero for each awakened instance.
            m_killCount = 0;

            _addKeywordFlags();

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this, null, -1f));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new HeadToFriendlyTowerGoal(this, EntityType.Tower));
            m_goalSelector.AddGoal(new IdleByTowerGoal(this, EntityType.Tower));
            m_goalSelector.AddGoal(new FollowAttackingUnitGoal(this, true));
            m_goalSelector.AddGoal(new IdleByFriendlyAttackingUnitGoal(this, true));
            m_goalSelector.AddGoal(new EngageUnitGoal(this));
            m_goalSelector.AddGoal(new BehemothAttackEntityGoal(this, EntityType.Unit));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));

            if (!PhotonNetwork.isMasterClient)
            {
                Renderer.AddAnimEventListener(MELEE_ATTACK, this);
            }
        }

        public void AddKillForBehemoth()
        {
            m_killCount++;
            AchievementManager.Instance.FireBehemothMurderSpree(m_killCount);
        }

        public float NavMeshRadius = 0.18f;
        public float AttackNevMeshRadius = 0.05f;
        public float NavMeshSwapTime = 1f;

        private string MELEE_ATTACK = "meleeAttack";

        private int m_killCount;

        #region Animation Event Handler
        // Check for kill event on animation trigger
        public void EventTriggered(string eventName)
        {
            if (eventName == MELEE_ATTACK && OwnerGod.IsLocalPlayer())
            {
                // The circle is pushed forward by its own radius. With radius 2 it is centred 2
                // units ahead and reaches from the unit's own position to 4 units ahead.
                Vector3 aoeCenter = GetPos() + GetForwardDirection() * CurrentBattleStats.DamageRadius;
                EntityManager.Instance.MapEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), aoeCenter, CurrentBattleStats.DamageRadius, (entity) =>
                {
                    Unit unit = entity as Unit;
                    // A unit is counted when its current health is below this behemoth's attack
                    // damage against it; the count uses only health and damage, not an actual
                    // death.
                    if (unit.Health < GetAttackDamageAgainst(entity))
                    {
                        m_killCount++;
                        AchievementManager.Instance.FireBehemothMurderSpree(m_killCount);
                    }
                }, EntityType.Unit);
            }
        }
        #endregion
    }
}
