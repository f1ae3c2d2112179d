/*
 * Keeps a Necromancer standing still and facing the nearest enemy unit or tower, and hands that
 * target to its summoned minions. CanBegin and CanStillBeUsed both rerun _calculateBestTarget, so
 * the choice is refreshed on every check. Each refresh writes the result to every minion in the
 * shared list. Begin stops and disables pathing and plays idle, and Update only turns the unit
 * toward the target.
 */
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    internal class NecromancerAttackEntityGoal : BaseUnitGoal
    {
        private static int s_idleHash = 2081823275;

        private EntityType m_targetedEntityTypes;
        private Entity m_target;
        /// <summary>
        /// Holds the list object the owner passed in, so minions later added to that list also
        /// receive targets.
        /// </summary>
        private List<SummonedMinion> m_spawns;

        public NecromancerAttackEntityGoal(Necromancer owner, EntityType targetedEntityType, ref List<SummonedMinion> spawns) : base(owner)
        {
            m_targetedEntityTypes = targetedEntityType;
            m_spawns = spawns;
            m_canFollow = true;

            // Specific type bits are rejected; only the Unit and Tower category bits are tested.
            if ((m_targetedEntityTypes & EntityType.TypeMask) != 0)
            {
                throw new System.Exception("AttackEntityGoal should only be given categories to choose from");
            }

            m_attackingGoal = true;
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }
            
            _calculateBestTarget();

            return m_target != null;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.PathStop();
            m_unit.PathDisable();
            m_unit.Renderer.SetAnim(s_idleHash);
        }

        public override bool CanStillBeUsed()
        {
            // A new search happens only while the current target is alive; once it is destroyed
            // the goal ends even if other targets exist.
            if (base.CanStillBeUsed() && m_target != null && !m_target.IsDestroyed())
            {
                _calculateBestTarget();

                return m_target != null;
            }

            return false;
        }

        public override void Update(float delta)
        {
            Vector3 vecToTarget = m_target.GetPos() - m_unit.GetPos();
            vecToTarget.y = 0;

            // Turning eases by TurnSpeed × delta each frame; Vector3.Lerp clamps the factor at 1.
            Vector3 toApply = Vector3.Lerp(m_unit.GetForwardDirection(), vecToTarget,
                m_unit.CurrentBattleStats.TurnSpeed * delta);

            m_unit.SetDirection(toApply.normalized);
        }

        public override void End()
        {
            base.End();
        }

        private void _calculateBestTarget()
        {
            Entity bestEntityToAttack = null;

            // Find the closest unit that's valid
            if ((m_targetedEntityTypes & EntityType.Unit) == EntityType.Unit)
            {
                bestEntityToAttack = m_unit.GetBestUnitToAttack(GetCachedAgentType(), null, false, true, false);
            }

            // Find the closest tower that's valid
            if ((m_targetedEntityTypes & EntityType.Tower) == EntityType.Tower)
            {
                Tower closestTower = m_unit.GetBestTowerToAttack(GetCachedAgentType(), false, true, null, false);

                if (bestEntityToAttack == null)
                {
                    bestEntityToAttack = closestTower;
                }
                else if (closestTower != null)
                {
                    // Squared distances order the candidates the same way without a square root.
                    // For example, a unit at 3 (9) and a tower at 2 (4) give the tower, which
                    // replaces the unit only when strictly closer.
                    float distanceToBestEntity = Vector3.SqrMagnitude(m_unit.GetPos() - bestEntityToAttack.GetPos());
                    float distanceToTower = Vector3.SqrMagnitude(m_unit.GetPos() - closestTower.GetPos());
                    if (distanceToTower < distanceToBestEntity)
                    {
                        bestEntityToAttack = closestTower;
                    }
                }
            }

            m_target = bestEntityToAttack;

            // Every minion receives the new target, including null when nothing was found.
            for (int i = 0; i < m_spawns.Count; ++i)
            {
                m_spawns[i].SetTarget(m_target);
            }
        }
    }
}
