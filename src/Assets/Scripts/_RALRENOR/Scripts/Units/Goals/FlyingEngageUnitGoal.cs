/*
 * Drives a unit straight toward a chosen entity to engage. CanBegin or CanStillBeUsed picks the
 * target through the unit's GetBestUnitToEngage, using the optional filter. Begin and every Update
 * path the unit to that target's current position unless the unit is in a group. End clears the
 * target, so the next CanBegin searches again. Pause turns pathing off, and Resume turns it back
 * on and re-runs Begin when the goal is still valid.
 */
using System;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using RALRENOR.Util;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RALRENOR.Units.Goals
{
    public class FlyingEngageUnitGoal : BaseUnitGoal, ITargetEntityGoal
    {
        private static int s_walkHash = Animator.StringToHash("isWalking");
        /// <summary>
        /// Optional predicate forwarded to GetBestUnitToEngage to narrow the candidates; null is
        /// passed through as is.
        /// </summary>
        private Func<Entity, bool> m_filterToUse;
        protected Entity m_bestEntityToEngage;
        
        public Entity Target { get { return m_bestEntityToEngage; } }
        
        public FlyingEngageUnitGoal(Entity owner, Func<Entity, bool> filterToUse = null) : base(owner)
        { 
            // Marks this goal as one that other units may not follow.
            m_canFollow = false;
            m_filterToUse = filterToUse;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_walkHash, 1, false);
            if (!m_unit.IsInGroup() && m_bestEntityToEngage)
            {
                m_unit.PathMoveTo(m_bestEntityToEngage.GetPos().x,
                    m_bestEntityToEngage.GetPos().y,
                    m_bestEntityToEngage.GetPos().z);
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
            
            // Pathing is re-enabled first, and movement restarts only if a target is still valid;
            // CanStillBeUsed may swap in a new target here.
            if (!CanStillBeUsed())
            {
                return;
            }
            
            Begin(ref m_context);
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
            
            // A target held from earlier is reused without a new search; the search runs only when
            // none is held.
            if (m_bestEntityToEngage == null)
            {
                m_bestEntityToEngage = m_unit.GetBestUnitToEngage(GetCachedAgentType(),
                    m_bestEntityToEngage,false,false, m_filterToUse);
            }
            
            return m_bestEntityToEngage != null;
        }

        public override void End()
        {
            base.End();
            m_bestEntityToEngage = null;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }
            
            // Re-targets when the current target is missing, destroyed or out of engagement range
            // (the -1 is passed as is). A null result makes the goal unusable.
            if (m_bestEntityToEngage == null
                || m_bestEntityToEngage.IsDestroyed() 
                || !m_unit.IsEntityWithinEngagementRange(m_bestEntityToEngage, -1))
            {
                m_bestEntityToEngage = m_unit.GetBestUnitToEngage(GetCachedAgentType(), 
                    null,false,false, m_filterToUse);
            }

            return m_bestEntityToEngage != null;
        }

        public override void Update(float delta)
        {
            // Both the null check and the entity's implicit bool test must pass. The move order is
            // reissued each update so the path tracks a moving target.
            if (m_bestEntityToEngage != null && !m_unit.IsInGroup() && m_bestEntityToEngage)
            {
                m_unit.PathMoveTo(m_bestEntityToEngage.GetPos().x,
                    m_bestEntityToEngage.GetPos().y,
                    m_bestEntityToEngage.GetPos().z);
            }
        }
    }
}
