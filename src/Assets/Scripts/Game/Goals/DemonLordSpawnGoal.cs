/*
 * Spawn goal for the demon lord that lifts it straight up during its spawn animation. The
 * "leaveGround" event starts the rise and "riseFinished" stops it. While rising, Update raises the
 * transform by the current speed, and the speed falls by the deceleration each second. Begin stops
 * pathing and registers both events, and End turns pathing back on and unregisters them.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    public class DemonLordSpawnGoal : SpawnGoal
    {
        /// <summary>
        /// Starts INVALID, so Update moves nothing until the leaveGround event fires.
        /// </summary>
        private DemonLord.LaunchState m_launchState;

        private float m_risingSpeed;
        private float m_risingDeceleration;

        private const string RISE_FINISHED = "riseFinished";
        private const string LEAVE_GROUND = "leaveGround";

        public DemonLordSpawnGoal(Entity owner, float risingSpeed, float risingDeceleration) : base(owner)
        {
            m_launchState = DemonLord.LaunchState.INVALID;
            m_risingDeceleration = risingDeceleration;
            m_risingSpeed = risingSpeed;
        }

        public override void Update(float delta)
        {
            base.Update(delta);

            if(m_launchState == DemonLord.LaunchState.RISING)
            {
                Vector3 currentPos = m_unit.transform.position;

                // Example: a speed of 4 with a deceleration of 2 rises 4 units per second at first
                // and 2 units per second after one second.
                currentPos.y += delta * m_risingSpeed;

                m_unit.transform.position = currentPos;

                // The speed keeps dropping while RISING, so it turns negative after
                // speed/deceleration seconds and the unit then moves down.
                m_risingSpeed += delta * -m_risingDeceleration;
            }
        }

        public override void EventTriggered(string eventName)
        {
            // The base spawn goal handles the event first, then the rise state is updated.
            base.EventTriggered(eventName);

            if (eventName == RISE_FINISHED)
            {
                m_launchState = DemonLord.LaunchState.STOPPED;
            }
            else if(eventName == LEAVE_GROUND)
            {
                m_launchState = DemonLord.LaunchState.RISING;
            }
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            // Pathing is disabled so the agent doesn't hold the unit on the nav mesh while its
            // transform is moved up.
            m_unit.PathDisable();

            m_unit.Renderer.AddAnimEventListener(RISE_FINISHED, this);
            m_unit.Renderer.AddAnimEventListener(LEAVE_GROUND, this);
        }

        public override void End()
        {
            base.End();

            m_unit.PathEnable();

            m_unit.Renderer.RemoveAnimEventListener(RISE_FINISHED, this);
            m_unit.Renderer.RemoveAnimEventListener(LEAVE_GROUND, this);
        }
    }
}
