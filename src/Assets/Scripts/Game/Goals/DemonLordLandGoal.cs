/*
 * Brings a flying demon lord down to the ground as an AI goal: it moves the unit in a straight
 * line to a point below it and adds a height offset taken from an animation curve. Begin picks the
 * landing point, turns the unit toward it, clears its flying state, stops pathing and starts the
 * land animation. Animation events then advance a shared state. The start event lets Update move
 * the unit each frame. Reaching the point plays the end animation. The completion event marks the
 * unit landed so the goal can finish, and End unregisters the listeners and calls Land.
 */
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using RALRENOR.Pathfinding;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
    public class DemonLordLandGoal : BaseUnitGoal, IAnimEventListener
    {
        private AnimationCurve m_divingPosCurve;
        private Vector3 m_landingPos;
        private Vector3 m_previousHeading;
        private DemonLord m_demonLord;
        private Explosion m_landingExplosion;

        private float m_landSpeed;
        private float m_currentTime;
        private float m_timeToLand;
        /// <summary>
        /// Curve height added on the previous frame. Update subtracts it before stepping, so the
        /// curve shapes the height without piling up frame after frame.
        /// </summary>
        private float m_previousOffset;

        private EntityType m_eligibleCategories;

        /// <summary>
        /// Shared by every instance and filled once by _cacheHashesIfNeeded.
        /// </summary>
        private static int s_landHash;
        private static int s_endLandHash;
        private static bool s_hasCachedHashes;

        /// <summary>
        /// Moves INVALID -&gt; START in Begin, START -&gt; DIVING on the start event, DIVING -&gt;
        /// LANDING on arrival, and LANDING -&gt; LANDED on the completion event.
        /// </summary>
        private LandState m_landingState;
        private enum LandState
        {
            START,
            DIVING,
            LANDING,
            LANDED,
            INVALID,
        }

        private const string LANDING_COMPLETE = "landingComplete";
        private const string LANDING_START = "landingStart";
        /// <summary>
        /// Squared distance of about 0.1 units, compared with SqrMagnitude so no square root is
        /// needed.
        /// </summary>
        private const float LANDING_DISTANCE_SQ = 0.0100000014F;
        /// <summary>
        /// Search radius for snapping a ground hit onto the nav mesh.
        /// </summary>
        private const float MAX_NAV_CHECK = 0.4f;
        public DemonLordLandGoal(Entity owner, AnimationCurve divingArc, float landSpeed, Explosion landingExplosion) : base(owner, false)
        {
            m_divingPosCurve = divingArc;

            m_currentTime = 0;

            _cacheHashesIfNeeded();

            m_landSpeed = landSpeed;

            m_demonLord = m_unit as DemonLord;

            m_landingExplosion = landingExplosion;

            // INVALID until Begin runs, so Update does nothing before then.
            m_landingState = LandState.INVALID;
        }
        /// <summary>
        /// Runs only while flying, and then only once the unit is dead or GetWinner reports a
        /// winner.
        /// </summary>
        public override bool CanBegin()
        {
            if(!m_unit.CurrentKeywordStats.Flying)
            {
                return false;
            }

            if(m_unit.IsDead() || GameManager.Instance.GetWinner())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// The landing sequence can't be cut off until the completion event has set LANDED.
        /// </summary>
        public override bool CanInterrupt()
        {
            return m_landingState == LandState.LANDED;
        }
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            // The landing point must be set first, because the facing direction and the time to
            // land both read it.
            _updateLandingPos();

            Vector3 fowardDirection = m_landingPos - m_unit.GetPos();

            // Flattened so the unit turns only about the vertical axis and doesn't tilt toward the
            // ground.
            fowardDirection.y = 0f;

            m_unit.gameObject.transform.forward = fowardDirection.normalized;

            m_unit.Renderer.AddAnimEventListener(LANDING_COMPLETE, this);
            m_unit.Renderer.AddAnimEventListener(LANDING_START, this);

            m_previousHeading = m_unit.gameObject.transform.forward;

            // Flying is cleared at the start of the dive, while Land is only called later in End.
            m_demonLord.SetFlying(false);

            // Pathing is turned off so the navigation agent doesn't fight the positions that
            // Update sets directly.
            m_unit.PathDisable();

            m_unit.Renderer.SetAnim(s_landHash, 1f, true);

            // Example: a landing point 10 units away at a land speed of 5 gives 2 seconds, which
            // is the time the curve is spread over.
            m_timeToLand = _calculateTimeToLand();

            m_landingState = LandState.START;
            m_currentTime = 0f;
        }

        public override void End()
        {
            base.End();

            m_unit.Renderer.RemoveAnimEventListener(LANDING_COMPLETE, this);
            m_unit.Renderer.RemoveAnimEventListener(LANDING_START, this);

            m_demonLord.Land();
        }

        public override void Update(float delta)
        {
            if(m_landingState == LandState.DIVING)
            {
                m_currentTime += delta;

                // Clamped so the curve holds its last value if the unit is still short of the
                // point when the time runs out.
                float percent = Mathf.Min(m_currentTime / m_timeToLand, 1f);

                Transform transform = m_unit.gameObject.transform;

                Vector3 position = m_unit.GetPos();

                // Strips last frame's curve height to recover the point on the straight path.
                position.y -= m_previousOffset;

                Vector3 heading = (m_landingPos - position).normalized;

                m_previousHeading = heading;

                Vector3 noYHeading = heading;
                noYHeading.y   = 0f;
                noYHeading = noYHeading.normalized;

                transform.forward = noYHeading;

                // Steps along the full 3D heading at a constant land speed, while the curve only
                // adds height on top.
                Vector3 newPosition = position + (heading * (m_landSpeed * delta));

                m_previousOffset = m_divingPosCurve.Evaluate(percent);

                newPosition.y += m_previousOffset;

                m_unit.SetPos(newPosition);

                // Arrival happens once the stepped position, curve height included, is within
                // about 0.1 units of the landing point.
                if(Vector3.SqrMagnitude(m_landingPos - newPosition) <= LANDING_DISTANCE_SQ)
                {
                    _land();
                }
            }
        }

        /// <summary>
        /// The goal stays usable until the completion event sets LANDED.
        /// </summary>
        public override bool CanStillBeUsed()
        {
            return !(m_landingState == LandState.LANDED);
        }

        /// <summary>
        /// Called by the renderer for the two event names registered in Begin.
        /// </summary>
        public void EventTriggered(string eventName)
        {
            if(eventName == LANDING_COMPLETE)
            {
                m_landingState = LandState.LANDED;
            }
            else if(eventName == LANDING_START)
            {
                m_landingState = LandState.DIVING;
            }
        }

        private void _updateLandingPos()
        {
            RaycastHit hit;
            // Casts down up to 20 units against layer mask 4096. If nothing is hit, m_landingPos
            // keeps its earlier value.
            if(Physics.Raycast(m_unit.GetPos(), Vector3.down, out hit, 20f, 4096))
            {
                NavMeshHit navHit;
                if (NavMesh.SamplePosition(hit.point, out navHit, MAX_NAV_CHECK, PathUtil.FilterSmallWalkable))
                {
                    m_landingPos = navHit.position;
                }
                else
                {
                    // No nav mesh within MAX_NAV_CHECK, so the raw ground hit is used.
                    m_landingPos = hit.point;
                }
            }
        }

        private void _land()
        {
            // Moving to LANDING stops the Update movement, and the end animation's completion
            // event then sets LANDED.
            m_landingState = LandState.LANDING;
            m_demonLord.Renderer.SetAnim(s_endLandHash, 1f, true);
        }

        protected virtual void _cacheHashesIfNeeded()
        {
            if (!s_hasCachedHashes)
            {
                s_landHash = GlobalProviders.GetHashProvider().GetAnimHash("Land");
                s_endLandHash = GlobalProviders.GetHashProvider().GetAnimHash("EndLand");

                s_hasCachedHashes = true;
            }
        }

        private bool _canAttack(Entity entity)
        {
            return !entity.Modifiers.Invulnerable && entity.Targetable && !entity.CurrentKeywordStats.Flying;
        }

        private float _calculateTimeToLand()
        {
            // Uses the straight-line distance at the moment Begin runs.
            Vector3 currentPos = m_unit.GetPos();

            float dist = (m_landingPos - currentPos).magnitude;
            return dist / m_landSpeed;
        }
    }
}
