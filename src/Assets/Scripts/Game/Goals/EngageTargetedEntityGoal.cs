/*
 * Moves a unit toward an entity set from outside through Target or SetTarget. It keeps re-pathing
 * every update unless the unit holds a slot on that same entity. The slot token is refreshed every
 * update through _updateSlot. When a held slot is lost, pathing is turned back on. When the goal
 * ends while the unit sits in its slot, pathing is turned off. Pause and Resume turn pathing off
 * and on, and Resume restarts the goal through Begin.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    //Made for units. Move unit to unit it will engage.
    internal class EngageTargetedEntityGoal : BaseUnitGoal, ITargetEntityGoal
    {
        private static int s_walkHash = 765711723;
        public Entity Target { get; set; }
        /// <summary>
        /// Slot token from _updateSlot, or null when no slot is held.
        /// </summary>
        private UnitSlots.SlotToken m_slot;

        public EngageTargetedEntityGoal(Entity owner) : base(owner, false)
        {
            m_canFollow = true;
        }

        public override bool CanBegin()
        {
            // A null or destroyed target blocks both starting and continuing.
            return base.CanBegin() && Target != null && !Target.IsDestroyed();
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            // Begin assumes Target is non-null, which CanBegin checks.
            Vector3 targetPos = Target.GetPos();

            m_unit.PathMoveTo(targetPos.x, targetPos.y, targetPos.z);
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && Target != null && !Target.IsDestroyed();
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

            // The goal isn't restarted if the target went away while paused.
            if (!CanStillBeUsed())
            {
                return;
            }

            Begin(ref m_context);
        }

        /// <summary>
        /// Can only be interrupted when the base allows it and the unit has no slot, is inside its
        /// slot, or has stopped moving.
        /// </summary>
        public override bool CanInterrupt()
        {
            if (base.CanInterrupt())
            {
                if (m_slot == null ||_isInTowerSlot() || m_unit.IsNotMoving())
                {
                    return true;
                }
            }

            return false;
        }

        public override void Update(float delta)
        {
            // The slot is refreshed first, so the re-path check below sees this frame's slot.
            _checkForSlot();

            if(Target != null)
            {
                // Path only when the unit has no slot or its slot belongs to a different object
                // than the target, so a unit slotted on the target isn't pushed around.
                if (m_slot == null || m_slot.UnitSlots.gameObject != Target.gameObject)
                {
                    Vector3 targetPos = Target.GetPos();

                    m_unit.PathMoveTo(targetPos.x, targetPos.y, targetPos.z);

                    // The walk animation is set only when a path exists.
                    if (m_unit.PathHasPath())
                    {
                        m_unit.Renderer.SetAnim(s_walkHash);
                    }
                }
            }
        }

        public override void End()
        {
            base.End();

            _disablePathIfInSlot();
        }

        public void SetTarget(Entity newTarget)
        {
            Target = newTarget;
        }

        private void _checkForSlot()
        {
            // Records whether a slot was held before, to detect losing it this update.
            bool wasInSlot = m_slot != null;
            m_slot = _updateSlot(m_slot, m_unit, Target);

            // Pathing was disabled while the unit was in its slot, so it is turned back on once
            // the slot is gone.
            if(wasInSlot && m_slot == null)
            {
                m_unit.PathEnable();
            }
        }

        public override Entity GetEngagedEntity()
        {
            return Target;
        }

        private bool _isInTowerSlot()
        {
            if (m_slot != null && m_slot.InSlot(m_unit))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves a slotted unit standing still in place after End.
        /// </summary>
        private void _disablePathIfInSlot()
        {
            if (_isInTowerSlot())
            {
                m_unit.PathDisable();
            }
        }
    }
}
