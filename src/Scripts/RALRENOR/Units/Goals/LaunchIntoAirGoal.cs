/*
 * Lifts a DemonLord that is not yet flying into the air using a launch animation and animation
 * events. Begin disables pathing, marks the unit as flying, restores the configured speed and
 * deceleration, and plays the launch animation. The "leaveGround" event switches the state to
 * JUMPING and triggers the launch explosion at the unit; Update then raises it each frame while
 * slowing the climb. The "launchComplete" event sets STOPPED, which makes the goal interruptible
 * and unusable. End then calls StartFlying and removes both listeners.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
    public class LaunchIntoAirGoal : BaseUnitGoal, IAnimEventListener
    {
        /// <summary>
        /// The owner cast to DemonLord, used for its launch check, flying flag and position.
        /// </summary>
        private DemonLord m_demonLord;
        private Explosion m_launchingExplosion;
        private DemonLord.LaunchState m_launchState;
        private float m_launchSpeed;
        /// <summary>
        /// The unmodified speed, restored in Begin because Update reduces m_launchSpeed during each
        /// launch.
        /// </summary>
        private float m_originalLaunchSpeed;
        private float m_launchDeceleration;
        /// <summary>
        /// The unmodified deceleration, restored in Begin alongside the speed.
        /// </summary>
        private float m_originalLaunchDeceleration;

        private const string LAUNCH_COMPLETE = "launchComplete";
        private const string LEAVE_GROUND = "leaveGround";

        /// <summary>
        /// Static, so the hash is shared by every instance of this goal.
        /// </summary>
        private static int s_launchHash;
        private static bool s_hasCachedHashes = false;

        public LaunchIntoAirGoal(Entity owner, float launchSpeed, float launchDeceleration,
            Explosion launchingExplosion) : base(owner)
        {
            m_launchSpeed = launchSpeed;
            m_originalLaunchSpeed = launchSpeed;
            m_launchDeceleration = launchDeceleration;
            m_originalLaunchDeceleration = launchDeceleration;
            _cacheHashesIfNeeded();
            
            m_demonLord = m_unit as DemonLord;
            m_launchState = DemonLord.LaunchState.INVALID;
            m_launchingExplosion = launchingExplosion;
        }

        public override bool CanBegin()
        {
            // Only on the unit's load-balancer step, and only when it is not already flying and
            // the DemonLord allows a launch, does the base check run.
            if (!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            if (m_unit.CurrentKeywordStats.Flying)
            {
                return false;
            }
            
            if (!m_demonLord.CanLaunchIntoAir())
            {
                return false;
            }

            return base.CanBegin();
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.PathDisable();
            m_demonLord.SetFlying(true);
            // INVALID keeps CanStillBeUsed true until the "launchComplete" event sets STOPPED.
            m_launchState = DemonLord.LaunchState.INVALID;
            m_unit.Renderer.AddAnimEventListener(LAUNCH_COMPLETE, this);
            m_unit.Renderer.AddAnimEventListener(LEAVE_GROUND, this);
            m_unit.Renderer.SetAnim(s_launchHash);
            m_launchSpeed = m_originalLaunchSpeed;
            m_launchDeceleration = m_originalLaunchDeceleration;
        }

        public override bool CanInterrupt()
        {
            // Interruption is allowed only after the launch has stopped or once the DemonLord is
            // dead.
            return m_launchState == DemonLord.LaunchState.STOPPED || m_demonLord.IsDead();
        }

        public override bool CanStillBeUsed()
        {
            return m_launchState != DemonLord.LaunchState.STOPPED;
        }

        public override void End()
        {
            base.End();
            m_demonLord.StartFlying();
            m_unit.Renderer.RemoveAnimEventListener(LAUNCH_COMPLETE, this);
            m_unit.Renderer.RemoveAnimEventListener(LEAVE_GROUND, this);
        }

        public override void Update(float delta)
        {
            if (m_launchState == DemonLord.LaunchState.JUMPING)
            {
                Vector3 position = m_unit.transform.position;
                // The height rises by speed × delta and the speed then drops by deceleration ×
                // delta. For example, with speed 4, deceleration 8 and delta 0.1, the speed falls
                // 4 → 3.2 → … → 0 over five frames for a total rise of 1.2. After that the speed
                // is negative and the unit moves down until the launch completes.
                position.y += delta * m_launchSpeed;
                m_unit.transform.position = position;
                m_launchSpeed += delta * -m_launchDeceleration;
            }
        }

        private void _cacheHashesIfNeeded()
        {
            // Looks up the "Launch" animation hash and stores it in the static field.
            s_launchHash = GlobalProviders.GetHashProvider().GetAnimHash("Launch");
            s_hasCachedHashes = true;
        }

        public void EventTriggered(string eventName)
        {
            // Only two events are registered, so any other event name is handled as "leaveGround".
            if (eventName == LAUNCH_COMPLETE)
            {
                m_launchState = DemonLord.LaunchState.STOPPED;
            }
            else
            {
                m_launchState = DemonLord.LaunchState.JUMPING;
                ExplosionManager.Instance.TriggerExplosion(m_launchingExplosion.name, m_demonLord.GetPos());
            }
        }
    }
}
