/*
 * Moves a unit toward an enemy tower chosen by GetBestTowerToEngage within optional min and max
 * ranges, coordinating with formation groups and tower slots. Each Update first refreshes the
 * unit's slot at the tower, and only while no slot is held does it move. It moves as group
 * commander driving the formation, as a member that leaves when the group targets another entity,
 * through NavMesh when the group is inactive, or alone through a PathStuckFixer. A destroyed tower
 * is replaced by a fresh search in CanStillBeUsed.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    public class HeadToEnemyTowerGoal : BaseUnitGoal, ITargetEntityGoal
    {
        private static int s_walkHash = Animator.StringToHash("isWalking");
        /// <summary>
        /// Max distance for the tower search; it is Mathf.Infinity when the constructor gets the -1
        /// default.
        /// </summary>
        protected float m_engageMaxRange;
        protected float m_engageMinRange;
        private PathStuckFixer m_pathStuckFixer;
        private Tower m_towerToHeadTo;
        /// <summary>
        /// Slot token held at the target tower; while it is null, the unit travels by its normal
        /// movement.
        /// </summary>
        private UnitSlots.SlotToken m_slot;
        /// <summary>
        /// Squared FormationDisbandDistance, which stays 0 when the unit has no formation. Example:
        /// a disband distance of 5 gives 25, so the group stops within 5 units of the tower.
        /// </summary>
        private float m_distanceToDestCutoffSquared;
        /// <summary>
        /// When true, the solo branch stops feeding the tower position to the stuck fixer.
        /// </summary>
        protected bool m_preventMoveTo;
        
        public Entity Target { get { return m_towerToHeadTo; } }
        
        public HeadToEnemyTowerGoal(Entity owner, float overwriteMaxRange = -1f, float overwriteMinRange = 0f) : 
            base(owner)
        {
            m_canFollow = true;
            m_pathStuckFixer = new PathStuckFixer((Unit)owner);
            // -1 is a sentinel for no upper limit; any other value, including 0, is used as given.
            m_engageMaxRange = (overwriteMaxRange == -1f ? Mathf.Infinity : overwriteMaxRange);
            m_engageMinRange = overwriteMinRange;
            if (m_unitFormation != null)
            {
                m_distanceToDestCutoffSquared = m_unitFormation.FormationDisbandDistance
                                                * m_unitFormation.FormationDisbandDistance;
            }
        }
    
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            // The slot is reset so that the first Update requests one for the current tower.
            m_slot = null;
            m_unit.EngageEntity(this, m_towerToHeadTo);
        }

        public override Entity GetEngagedEntity()
        {
            return m_towerToHeadTo;
        }

        public override void Update(float delta)
        {
            _checkForSlot();

            if (m_slot == null)
            {
                _updateNormal(delta);
            }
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

        private void _checkForSlot()
        {
            // _updateSlot receives the old token, the unit and the tower and returns the token to
            // keep; a non-null result skips _updateNormal.
            m_slot = _updateSlot(m_slot, m_unit, m_towerToHeadTo);
        }
      
        private void _updateNormal(float delta)
        {
            if (m_unit.IsInGroup())
            {
                if (m_unit.UnitGroup.IsActive())
                {
                    if (m_unit.IsCommander())
                    {
                        // Only the commander advances the formation, and members move with it.
                        m_unit.UpdateFormationGroup(delta);

                        // Diable Group if we get too close for better efficiency
                        if ((m_unit.GetPos() - m_towerToHeadTo.GetPos()).sqrMagnitude <= m_distanceToDestCutoffSquared)
                        {
                            // Compares squared distance against the squared cutoff, so no square
                            // root is needed.
                            m_unit.UnitGroup.SetActive(false);
                        }

                        m_unit.SetAnimationSpeed(m_unit.Renderer.GetMovementAnimationOffset());
                    }
                    else if (m_towerToHeadTo != null && m_unit.UnitGroup.GetGroupEngagedEntity() != null
                        && m_towerToHeadTo != m_unit.UnitGroup.GetGroupEngagedEntity())
                    {
                        //The tower was destroyed or the enemy tower is different, break out of the group and move to our own formation.
                        if (m_unitFormation.TillDeathDoWePart)
                        {
                            m_unit.ActiveInGroup = false;
                        }
                        else
                        {
                            m_unit.UnitGroup.LeaveGroup(m_unit);
                            m_unit.UnitGroup = null; // Signal we're not in a formation
                        }

                        // Pathing is re-enabled before the move order because group movement had
                        // it off.
                        m_unit.PathEnable();
                        m_unit.PathMoveTo(m_towerToHeadTo.GetPos().x, m_towerToHeadTo.GetPos().y,
                            m_towerToHeadTo.GetPos().z);
                    }

                    m_unit.Renderer.SetAnim(s_walkHash, 1, false);
                }
                else
                {
                    // Use NavMesh
                    if (!m_unit.PathHasPath() && m_towerToHeadTo)
                    {
                        m_unit.PathEnable();
                        m_unit.Renderer.SetAnim(s_walkHash, 1, false);
                        m_unit.PathMoveTo(m_towerToHeadTo.GetPos().x, m_towerToHeadTo.GetPos().y,
                            m_towerToHeadTo.GetPos().z);
                        m_unit.SetAnimationSpeed(m_unit.Renderer.GetMovementAnimationOffset());
                    }
                }
            }
            else if (m_towerToHeadTo)
            {
                if (m_unit.PathHasPath())
                {
                    m_unit.Renderer.SetAnim(s_walkHash, 1, false);
                    m_unit.SetAnimationSpeed(m_unit.Renderer.GetMovementAnimationOffset());
                }

                if(!m_preventMoveTo)
                    m_pathStuckFixer.Update(m_towerToHeadTo.Position);
            }
        }

        private bool _isInTowerSlot()
        {
            return m_slot != null && m_slot.InSlot(m_unit);
        }

        public override void End()
        {
            base.End();
            // Any group is left on end. Pathing is disabled only if the unit already stands in its
            // tower slot, so a unit still en route keeps its path state.
            m_unit.LeaveGroup();   
            _disablePathIfInSlot();
        }

        private void _disablePathIfInSlot()
        {
            if (_isInTowerSlot())
            {
                m_unit.PathDisable();
            }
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
            
            // The tower is searched anew on every CanBegin, unlike goals that keep an earlier
            // target.
            m_towerToHeadTo = m_unit.GetBestTowerToEngage(
                                  GetCachedAgentType(), m_engageMaxRange, m_engageMinRange);
            return m_towerToHeadTo != null;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }
            
            // Only a destroyed tower triggers re-selection, and a new tower restarts through Begin
            // so that EngageEntity and the slot reset apply to it. A tower already nulled by
            // OnEntityDestroyed skips this block and makes the goal unusable.
            if (m_towerToHeadTo != null && m_towerToHeadTo.IsDestroyed())
            {
                m_towerToHeadTo = m_unit.GetBestTowerToEngage(
                    GetCachedAgentType(), m_engageMaxRange, m_engageMinRange);

                if (m_towerToHeadTo == null)
                {
                    return false;
                }
                
                Begin(ref m_context);
            }

            return m_towerToHeadTo != null;
        }

        public override bool CanInterruptBy(Goal goal)
        {
            if (base.CanInterruptBy(goal))
            {
                //If the goal that's going to interrupt is not targeting the same tower, interrupt!
                if(goal.GetEngagedEntity() != m_towerToHeadTo) 
                {
                    return true;
                }
                else
                {
                    //interrupt if it's the same tower and our path has stopped but we are not towering. This changes our goal from attack tower to guard.
                    if (m_slot == null || _isInTowerSlot() || m_unit.IsNotMoving())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void OnEntityDestroyed(Entity destroyedEntity)
        {
            // Clearing the reference makes CanStillBeUsed fail on its next call.
            if (m_towerToHeadTo == destroyedEntity)
            {
                m_towerToHeadTo = null;
            }
        }
        
        public override string OnDrawGizmosSelected()
        {
            string message = base.OnDrawGizmosSelected();
            // Draws a debug line from the unit to its tower.
            Debug.DrawLine(m_unit.Position, m_towerToHeadTo.Position);
            return message;
        }
    }
}
