/*
 * Sends a unit back to a friendly tower of a given EntityType chosen by GetBestTowerToReturn, with
 * formation handling like the enemy-tower goal. Begin engages the tower through EngageEntity, and
 * Update moves the unit each frame as commander, group member, member of an inactive group, or
 * solo. CanStillBeUsed re-selects when the tower is missing, destroyed or out of engagement range.
 * OnEntityDestroyed drops a destroyed tower so the next check searches again.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    public class HeadToFriendlyTowerGoal : BaseUnitGoal, ITargetEntityGoal
    {
        private static int s_walkHash = Animator.StringToHash("isWalking");
        private Entity m_bestEntityToEngage;
        /// <summary>
        /// Tower type passed to GetBestTowerToReturn on every selection.
        /// </summary>
        private EntityType m_type;
        /// <summary>
        /// Squared FormationDisbandDistance, which is 0 without a formation; for example, a
        /// distance of 4 gives 16.
        /// </summary>
        private float m_distanceToDestCutoffSquared;
        
        public Entity Target { get { return m_bestEntityToEngage; } }
        
        public HeadToFriendlyTowerGoal(Entity owner, EntityType type) : base(owner)
        {
            if (m_unitFormation != null)
            {
                m_distanceToDestCutoffSquared = m_unitFormation.FormationDisbandDistance
                                                * m_unitFormation.FormationDisbandDistance;
            }

            m_type = type;
        }
    
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_walkHash, 1, false);
            m_unit.EngageEntity(this, m_bestEntityToEngage);
        }
    
        public override Entity GetEngagedEntity()
        {
            return m_bestEntityToEngage;
        }

        public override void Pause()
        {
            base.Pause();
            m_unit.PathDisable();
        }

        public override void Resume()
        {
            base.Resume();
            m_unit.PathEnable();
            
            if (!CanStillBeUsed())
            {
                return;
            }
            
            Begin(ref m_context);
        }

        public override void Update(float delta)
        {
            if (m_unit.IsInGroup())
            {
                if (m_unit.UnitGroup.IsActive())
                {
                    if (m_unit.IsCommander())
                    {
                        // The commander advances the formation and reissues the path to the tower
                        // each update. Once it is within the disband distance, it deactivates the
                        // group, and later updates take the inactive-group branch.
                        m_unit.UpdateFormationGroup(delta);

                        if (m_bestEntityToEngage != null)
                        {
                            var bestPos = m_bestEntityToEngage.GetPos();
                            m_unit.PathMoveTo(bestPos.x, bestPos.y, bestPos.z);

                            if ((m_unit.GetPos() - bestPos).sqrMagnitude <= m_distanceToDestCutoffSquared)
                            {
                                m_unit.UnitGroup.SetActive(false);
                            }
                        }

                        m_unit.SetAnimationSpeed(m_unit.Renderer.GetMovementAnimationOffset());
                    }
                    else
                    {
                        // A member stays under the commander when the formation says always obey,
                        // when the group has no engaged entity, when this goal has no tower, or
                        // when both target the same entity. Otherwise it breaks away below.
                        if (m_unitFormation.AlwaysObeyCommander || !m_unit.UnitGroup.IsActive() || m_unit.UnitGroup.GetGroupEngagedEntity() == null
                            || m_bestEntityToEngage == null || m_bestEntityToEngage == m_unit.UnitGroup.GetGroupEngagedEntity())
                        {
                            return;
                        }
                
                        // Restore individual control
                        if (m_unitFormation.TillDeathDoWePart)
                        {
                            m_unit.ActiveInGroup = false;
                        }
                        else
                        {
                            m_unit.UnitGroup.LeaveGroup(m_unit);
                            m_unit.UnitGroup = null; // Signal we're not in a formation
                        }

                        m_unit.PathEnable();
                        m_unit.PathMoveTo(m_bestEntityToEngage.GetPos().x,
                            m_bestEntityToEngage.GetPos().y,
                            m_bestEntityToEngage.GetPos().z);
                    }
                }
                else if(m_bestEntityToEngage != null)
                { 
                    // In an inactive group, pathing is re-enabled and the move is reissued each
                    // update.
                    m_unit.PathEnable();
                    Vector3 position = m_bestEntityToEngage.GetPos();
                    m_unit.PathMoveTo(position.x, position.y, position.z);
                }
            }
            else if (m_bestEntityToEngage != null)
            {
                // A solo unit re-requests its path every update, following the tower's current
                // position.
                Vector3 position = m_bestEntityToEngage.GetPos();
                m_unit.PathMoveTo(position.x, position.y, position.z);
            } 
        }

        public override void End()
        {
            base.End();
            // Group membership ends with the goal, while pathing is left as it is.
            m_unit.LeaveGroup(); 
        }
    
        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }
            
            if (!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }
            
            // Searches anew on every CanBegin.
            m_bestEntityToEngage = m_unit.GetBestTowerToReturn(GetCachedAgentType(), m_type);
            
            return m_bestEntityToEngage != null;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }
            
            // The -1 range argument is passed to the engagement check as is, and a null result
            // from the new search makes the goal unusable.
            if (m_bestEntityToEngage == null
                || m_bestEntityToEngage.IsDestroyed() || 
                !m_unit.IsEntityWithinEngagementRange(m_bestEntityToEngage, -1))
            {
                m_bestEntityToEngage = m_unit.GetBestTowerToReturn(GetCachedAgentType(), m_type);
            }
            
            return m_bestEntityToEngage != null;
        }

        public override void OnEntityDestroyed(Entity destroyedEntity)
        {
            if (m_bestEntityToEngage == destroyedEntity)
            {
                m_bestEntityToEngage = null;
            }
        }
    }
}
