/*
 * Makes a unit trail a given unit by joining that unit's formation group rather than pathing on
 * its own. Begin switches off the follower's own pathing and adds it to the target's UnitGroup if
 * it is not already grouped. Update only chooses a walking or idle animation, depending on whether
 * the target is stopped. CanBegin and CanStillBeUsed fail once the target is null or dead, and End
 * turns pathing back on.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    class FollowUnitGoal: BaseUnitGoal, ITargetEntityGoal
    {
        private static int s_walkHash = Animator.StringToHash("isWalking");
        private static int s_idleHash = Animator.StringToHash("isIdle"); 
        private Unit m_unitToFollow;
        private Vector3 m_lastTargetPosition;
        private float m_sqrFollowDistance;
        private float m_sqrRecalculatePathDistance;
        
        public Entity Target { get { return m_unitToFollow; } }

        public FollowUnitGoal(Entity owner, Unit unitToFollow, float followDistance = 0.5f, float recalculatePathDistance = 1.0f) : base(owner)
        {
            m_unitToFollow = unitToFollow;
        }

        public override bool CanBegin()
        {
            return base.CanBegin() && m_unitToFollow != null && !m_unitToFollow.IsDead();
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && m_unitToFollow != null && !m_unitToFollow.IsDead();
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            if (m_unitToFollow)
            {
                // Own pathing is disabled so that the group, not the navigation path, moves this
                // unit.
                m_unit.PathDisable();
                if (!m_unit.IsInGroup())
                {
                    m_unitToFollow.UnitGroup.AddUnit(m_unit);
                }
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
            
            // Begin disables pathing again right after the re-enable above and rejoins the group
            // if needed.
            Begin(ref m_context);
        }

        public override void Update(float delta)
        {
            if (m_unitToFollow != null
                && !m_unitToFollow.IsStopped())
            {
                m_unit.Renderer.SetAnim(s_walkHash, 1, false);
            }
            else
            {
                m_unit.Renderer.SetAnim(s_idleHash, 1, false);
            }
        }

        public override void End()
        {
            base.End();
            m_unit.PathEnable();
        }
        
        /// <summary>
        /// Only swaps the reference; the unit joins the new target's group only when Begin runs
        /// again.
        /// </summary>
        public void SetTarget(Unit newTarget)
        {
            m_unitToFollow = newTarget;
        }

        private bool _isWithinRangeOfTarget()
        {
            // Compares squared distances, which avoids a square root.
            return (m_unitToFollow.GetPos() - m_unit.GetPos()).sqrMagnitude <= m_sqrFollowDistance;
        }
        
        private bool _isLastTargetOutOfDate()
        {
            return (m_unitToFollow.GetPos() - m_lastTargetPosition).sqrMagnitude <= m_sqrRecalculatePathDistance;
        }
    }
}
