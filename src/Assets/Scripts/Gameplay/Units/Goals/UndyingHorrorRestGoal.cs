/*
 * Rest goal for the Undying Horror that additionally disables pathing in Begin and re-enables it
 * in End.
 */
using UnityEngine;
using RALRENOR.Entities;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Rest goal for the Undying Horror
    /// </summary>
    public class UndyingHorrorRestGoal : RestGoal
    {
        public UndyingHorrorRestGoal(UndyingHorror horror) : base(horror)
        {
        }

        public override void Begin(ref RALRENOR.Entities.AI.GoalContext context)
        {
            base.Begin(ref context);
            m_unit.PathDisable();
        }

        public override void End()
        {
            base.End();
            m_unit.PathEnable();
        }
    }
}
