/*
 * Keeps a unit idle: Begin plays the idle animation and stops pathing, Update does nothing, and
 * CanBegin succeeds only on the unit's load-balancer step.
 */
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Goal for making the unit kind of do nothing while they really really think.
    /// </summary>
    public class RestGoal : BaseUnitGoal
    {
        protected static int s_idleHash = 2081823275;

        public RestGoal(RALRENOR.Entities.Entity owner)
            : base(owner, false)
        {
        }

        // begin overrides ComponentBasedAiGoal
        
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_idleHash, 1f, shouldForce: false);
            m_unit.PathStop();
        }

        /// <summary>
        /// Left empty so the unit stays idle until another goal takes over.
        /// </summary>
        public override void Update(float delta) { }

        public override void End()
        {
            base.End();
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }
            // Beginning is limited to frames where the unit is on its load-balancer step.
            if (!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            return true;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }

            return true;
        }
        //end overrides ComponentBasedAiGoal

    }
}
