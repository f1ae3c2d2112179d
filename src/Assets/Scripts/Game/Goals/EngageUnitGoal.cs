/*
 * Picks the best enemy through GetBestUnitToEngage, using an optional filter and an engagement
 * range, and moves the unit toward it. Each time CanStillBeUsed runs, the choice is made again,
 * passing the current target as a hint, and OnEntityDestroyed clears it. Update first checks the
 * unit's group. A commander steps the formation and pathfinds until it is within the formation's
 * disband distance, then deactivates the group. A member leaves or deactivates itself when its
 * target differs from the group's target. A unit with no group, or an inactive group, simply paths
 * to its target.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Util;
using System;

namespace RALRENOR.Units.Goals
{
    //Made for units. Move unit to unit it will engage.
    public class EngageUnitGoal : BaseUnitGoal, ITargetEntityGoal
    {
        protected float m_engageRangeMax;
        protected float m_engageRangeMin;
        private Entity m_bestEntityToEngage;
        private static int s_walkHash = 765711723;
        private bool m_isCharging;
        /// <summary>
        /// Squared disband distance from the formation. It stays 0 when there was no formation at
        /// construction.
        /// </summary>
        private float m_distanceToDestCutoffSquared;
        private Func<Entity, bool> m_filter;
        /// <summary>
        /// When set, _moveToTarget issues no path commands.
        /// </summary>
        protected bool m_preventMoveTo;
        public Entity Target { get { return m_bestEntityToEngage; } }
        public EngageUnitGoal(Entity owner, Func<Entity, bool> filter = null, float engageRangeMaxOverwrite = -1, float engageRangeMinOverwrite = -1) : base(owner, false)
        {
            m_canFollow = true;
            if (m_unitFormation != null)
            {
                m_distanceToDestCutoffSquared = m_unitFormation.FormationDisbandDistance * m_unitFormation.FormationDisbandDistance;
            }
            // -1 means use the unit's battle stats. Any other value overrides the stat.
            m_engageRangeMax = engageRangeMaxOverwrite == -1 ? m_unit.CurrentBattleStats.UnitEngagementRange : engageRangeMaxOverwrite;
            m_engageRangeMin = engageRangeMinOverwrite == -1 ? m_unit.CurrentBattleStats.UnitAttackMinRange : engageRangeMinOverwrite;

            m_filter = filter;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            m_unit.Renderer.SetAnim(s_walkHash);

            // Hands the chosen target to the unit, which CanBegin has just chosen.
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

            if(!CanStillBeUsed())
            {
                return;
            }

            // Begin restarts the walk animation and engages the current target again.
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
                        m_unit.UpdateFormationGroup(delta);

                        if (m_bestEntityToEngage != null)
                        {
                            _moveToTarget();

                            // Example: a disband distance of 3 gives a cutoff of 9, so the group
                            // is deactivated once the commander is within 3 units of the target.
                            if ((m_unit.GetPos() - m_bestEntityToEngage.GetPos()).sqrMagnitude <= m_distanceToDestCutoffSquared)
                            {
                                m_unit.UnitGroup.SetActive(false);
                            }
                        }
                        // The animation speed follows the renderer's movement offset so the walk
                        // matches how fast the formation moves.
                        m_unit.SetAnimationSpeed(m_unit.Renderer.GetMovementAnimationOffset());
                    }
                    else
                    {
                        //If we are not in charge, no party yet and commander is not nullptr
                        if(!m_unitFormation.AlwaysObeyCommander && m_unit.UnitGroup.IsActive() && m_unit.UnitGroup.GetGroupEngagedEntity() != null
                    && m_bestEntityToEngage != m_unit.UnitGroup.GetGroupEngagedEntity())
                        {
                            // TillDeathDoWePart only marks the unit inactive in its group.
                            // Otherwise the unit leaves the group and drops its reference to it.
                            if (m_unitFormation.TillDeathDoWePart)
                            {
                                m_unit.ActiveInGroup = false;
                            }
                            else
                            {
                                m_unit.UnitGroup.LeaveGroup(m_unit);
                                m_unit.UnitGroup = null;
                            }

                            // Having broken from the group, the unit paths to its own target.
                            _moveToTarget();
                        }
                    }
                }
                else
                {
                    // When the group is inactive, each member paths on its own.
                    _moveToTarget();
                }
            }
            else
            {
                _moveToTarget();
            }
        }

        private void _moveToTarget()
        {
            if (m_bestEntityToEngage != null && !m_preventMoveTo)
            {
                // Pathing is turned back on each time, since Pause may have turned it off.
                m_unit.PathEnable();
                m_unit.PathMoveTo(m_bestEntityToEngage.GetPos());
            }
        }

        public override void End()
        {
            base.End();
            // Group membership ends together with the goal.
            m_unit.LeaveGroup();
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            // The search below runs only on the unit's load balancer step, so the costly search is
            // spread across frames.
            if(!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            // An existing target is reused. Only an empty slot triggers a new search.
            if (m_bestEntityToEngage == null)
            {
                m_bestEntityToEngage = m_unit.GetBestUnitToEngage(GetCachedAgentType(), m_bestEntityToEngage, false, true,m_filter,m_engageRangeMax,m_engageRangeMin);
            }

            return m_bestEntityToEngage != null;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }

            // The choice is made again on every check, with the current target passed as a hint,
            // so the goal may switch targets or end when none remains.
            Entity best = m_unit.GetBestUnitToEngage(GetCachedAgentType(), m_bestEntityToEngage, false, true,m_filter,m_engageRangeMax,m_engageRangeMin);

            if(m_bestEntityToEngage != best)
            {
                m_bestEntityToEngage = best;
            }

            return m_bestEntityToEngage != null;
        }

        /// <summary>
        /// Clears the target so the next CanStillBeUsed returns false unless a new one is found.
        /// </summary>
        public override void OnEntityDestroyed(Entity destroyedEntity)
        {
            if(m_bestEntityToEngage == destroyedEntity)
            {
                m_bestEntityToEngage = null;
            }
        }
    }
}
