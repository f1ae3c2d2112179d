/*
 * Handles a dead unit: it plays the death animation, waits a set time and then removes the unit. A
 * custom death object can be spawned either when dying starts or just before removal. That object
 * is played through ExplosionManager by name when it has an Explosion component, or otherwise
 * instantiated and kept across scene loads. On the master client the constructor also hands the
 * waiting time to the unit.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    internal class DieGoal : BaseUnitGoal
    {
        private static int DIE_HASH = 1293411866;

        private float m_deadTimer;
        /// <summary>
        /// Seconds to wait before removal, counted by m_deadTimer in Update.
        /// </summary>
        private float m_timeToStickAroundFor;
        private GameObject m_customDeath;
        private bool m_customDeathWhenDone;

        public DieGoal(Entity owner, GameObject customDeath = null, float overrideTimeToStickAround = -1, bool customDeathWhenDone = true, bool shouldRotate = false) : base(owner, true)
        {
            m_customDeath = customDeath;
            m_customDeathWhenDone = customDeathWhenDone;

            // -1 means no override, so a random 2 to 3 seconds is used. Any other value, including
            // 0, is used as given.
            if (overrideTimeToStickAround != -1)
            {
                m_timeToStickAroundFor = overrideTimeToStickAround;
            }
            else
            {
                m_timeToStickAroundFor = UnityEngine.Random.Range(2f, 3f);
            }

            Unit unit = owner as Unit;
            // Only the master client calls SetDeathTime with the chosen time.
            if(PhotonNetwork.isMasterClient && unit != null)
            {
                unit.SetDeathTime(m_timeToStickAroundFor);
            }
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            m_unit.Renderer.SetAnim(DIE_HASH);
            m_unit.PathDisable();

            // A custom death with m_customDeathWhenDone false is spawned here, once, at the start
            // of dying.
            if(m_customDeath && !m_customDeathWhenDone)
            {
                if(m_customDeath.GetComponent<Explosion>() != null)
                {
                    ExplosionManager.Instance.TriggerExplosion(m_customDeath.name, m_unit.GetPos());
                }
                else
                {
                    // Placed with identity rotation here, while the end-of-timer spawn in Update
                    // uses the unit's rotation.
                    GameObject.DontDestroyOnLoad(GameObject.Instantiate(m_customDeath, m_unit.GetPos(), Quaternion.identity));
                }
            }
        }

        public override void Update(float delta)
        {

            m_deadTimer += delta;

            // Example: with 2.5 seconds to wait and 60 updates per second, removal happens on the
            // first update after about 150 frames.
            if(m_deadTimer > m_timeToStickAroundFor)
            {
                if(m_customDeath && m_customDeathWhenDone)
                {
                    if(m_customDeath.GetComponent<Explosion>() != null)
                    {
                        ExplosionManager.Instance.TriggerExplosion(m_customDeath.name, m_unit.GetPos());
                    }
                    else
                    {
                        GameObject.DontDestroyOnLoad(GameObject.Instantiate(m_customDeath, m_unit.GetPos(), m_unit.GetRotation()));
                    }
                }

                m_unit.Remove();
            }
        }

        public override void End()
        {
            base.End();
        }

        /// <summary>
        /// Only a dead unit can start this goal, and it stays usable only while the unit is dead.
        /// </summary>
        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            return m_unit.IsDead();
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }

            return m_unit.IsDead();
        }

        /// <summary>
        /// Read-only views of the timer state.
        /// </summary>
        public float debug_deadTimer
        {
            get
            {
                return m_deadTimer;
            }
        }

        public float debug_timeToStickAroundFor
        {
            get
            {
                return m_timeToStickAroundFor;
            }
        }
    }
}
