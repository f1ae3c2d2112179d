/*
 * A launch-into-air goal that can begin only when the base launch goal allows it and
 * GetBestUnitToEngage finds an enemy to engage.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    public class DemonLordLaunchForUnitGoal : LaunchIntoAirGoal
    {
        public DemonLordLaunchForUnitGoal(Entity owner, float launchSpeed, float launchDecel, Explosion launchingExplosion) : base(owner, launchSpeed, launchDecel, launchingExplosion)
        {
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            // The result is used only as a yes-or-no check and isn't stored.
            Entity bestUnit = m_unit.GetBestUnitToEngage(GetCachedAgentType(), null, false, true);

            return bestUnit != null;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
        }
    }
}
