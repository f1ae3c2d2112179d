/*
 * Dive-bombs a flying demon lord onto the closest enemy in range, then deals area damage where it
 * lands. CanBegin picks a target that can be attacked and does not fly, then chooses a landing
 * point: next to the target when the target is in sight, or at one of four probed ground points
 * around it when it isn't. Begin faces the point, clears flying and starts the dive animation. Its
 * "divebombStart" event lets Update move the unit along a curve-shaped path, while FixedUpate
 * speeds the dive up. Arrival triggers the explosion and damage, and the "landingComplete" event
 * marks the goal finished.
 */
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
    //Made for demon lord. Move demon lord to unit it will engage.
    public class FlyingDiveBombGoal : BaseUnitGoal, IAnimEventListener
    {
        private AnimationCurve m_divingPosCurve;
        private Entity m_bestEntityToAttack;
        private Vector3 m_landingPos;
        private Vector3 m_previousHeading;
        private DemonLord m_demonLord;
        private Explosion m_landingExplosion;

        private float m_diveSpeed;
        /// <summary>
        /// Dive speed at construction. Begin resets m_diveSpeed to it, since FixedUpate raises the
        /// speed over time.
        /// </summary>
        private float m_originalDiveSpeed;
        private float m_diveAcceleration;
        private float m_currentTime;
        private float m_timeToLand;
        /// <summary>
        /// Curve height added last frame, subtracted again before the next step.
        /// </summary>
        private float m_previousOffset;
        /// <summary>
        /// Set when the sight check fixes a probed landing point, so Begin and Update don't
        /// recompute it. Cleared in End.
        /// </summary>
        private bool m_overwriteLandingPos;

        private EntityType m_eligibleCategories;

        private static int s_divebombHash;
        private static int s_endDivebombHash;
        private static bool s_hasCachedHashes;

        private DivebombState m_divebombState;
        private enum DivebombState
        {
            START,
            DIVING,
            LANDING,
            LANDED,
            INVALID,
        }

        private const string LANDING_COMPLETE = "landingComplete";
        private const string DIVEBOMB_START = "divebombStart";
        private const float LANDING_DISTANCE_SQ = 0.0100000014F;
        private const float MAX_RADIANS = 0.09817477F;
        private const float MAX_NAV_CHECK = 0.4f;
        private const float DIVE_ANGLE_SNAP = 20f;
        private const int MAX_ATTEMPTS = 4;
        /// <summary>
        /// Steps of the probe loop in _ensureSightCheck: after the first probe toward the unit, the
        /// back, right and left points are tried in that order.
        /// </summary>
        private const int BACK = 1;
        private const int RIGHT = 2;
        private const int LEFT = 3;
        /// <summary>
        /// By default, towers and units can be targeted and damaged.
        /// </summary>
        public FlyingDiveBombGoal(Entity owner, AnimationCurve divingArc, float diveSpeed, Explosion landingExplosion, float diveAcceleration, EntityType eligibleCategories = EntityType.Tower | EntityType.Unit) : base(owner, false)
        {
            m_divingPosCurve = divingArc;

            m_currentTime = 0;

            _cacheHashesIfNeeded();

            m_diveSpeed = m_originalDiveSpeed = diveSpeed;

            m_diveAcceleration = diveAcceleration;

            m_demonLord = m_unit as DemonLord;

            m_eligibleCategories = eligibleCategories;

            m_landingExplosion = landingExplosion;

            // INVALID until Begin, so Update does nothing before then.
            m_divebombState = DivebombState.INVALID;
        }
        public override bool CanBegin()
        {
            if (!m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            bool baseCanBegin = base.CanBegin();

            if(!baseCanBegin)
            {
                return baseCanBegin;
            }

            if(!m_unit.CurrentKeywordStats.Flying)
            {
                return false;
            }

            // Read but unused here. The sight check reads DiveSightCheckRadius again itself.
            float divebombRad = m_demonLord.DiveSightCheckRadius;

            // _canAttack excludes invulnerable, untargetable and flying entities.
            EntityManager.WithinRangeParams param = new EntityManager.WithinRangeParams(false, 0f, -1, _canAttack);
            // Closest opponent entity of the eligible categories within the secondary attack
            // range.
            m_bestEntityToAttack = EntityManager.Instance.GetClosestEntityWithinRange(m_unit.OwnerGod.GetOpponent(), 
            m_unit.GetPos(), m_unit.CurrentBattleStats.SecondaryAttackRange, m_eligibleCategories, param);

            // Succeeds exactly when a target was found. The sight check only decides the landing
            // point.
            return _ensureSightCheck();
        }
        public override bool CanInterrupt()
        {
            // A dead unit can be interrupted at any point, and a living one only after landing
            // completes.
            return m_unit.IsDead() || m_divebombState == DivebombState.LANDED;
        }
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            // No target, or a destroyed one: nothing is set up, so the state stays unchanged and
            // no movement happens.
            if(m_bestEntityToAttack == null || m_bestEntityToAttack.IsDestroyed())
            {
                return;
            }

            if (!m_overwriteLandingPos)
            {
                _updateLandingPos();
            }

            Vector3 fowardDirection = m_landingPos - m_unit.GetPos();

            fowardDirection.y = 0f;

            m_unit.gameObject.transform.forward = fowardDirection.normalized;

            m_unit.Renderer.AddAnimEventListener(LANDING_COMPLETE, this);
            m_unit.Renderer.AddAnimEventListener(DIVEBOMB_START, this);

            m_previousHeading = m_unit.gameObject.transform.forward;

            m_demonLord.SetFlying(false);

            m_unit.PathDisable();

            m_unit.Renderer.SetAnim(s_divebombHash, 1f, true);

            // The time is computed from the reset speed. The speed rises during the dive, so the
            // unit can arrive before the curve reaches its end.
            m_timeToLand = _calculateTimeToLand();

            m_divebombState = DivebombState.START;
            m_diveSpeed = m_originalDiveSpeed;
            m_currentTime = 0f;
        }

        public override void End()
        {
            base.End();

            m_unit.Renderer.RemoveAnimEventListener(LANDING_COMPLETE, this);
            m_unit.Renderer.RemoveAnimEventListener(DIVEBOMB_START, this);

            m_demonLord.Land();
            m_overwriteLandingPos = false;
        }

        public override void FixedUpate(float fixedDelta)
        {
            base.FixedUpate(fixedDelta);

            // Grows every fixed step, not only while diving. Example: acceleration 5 at 50 steps
            // per second adds 0.1 per step.
            m_diveSpeed += (fixedDelta * m_diveAcceleration);
        }
        public override void Update(float delta)
        {
            if(m_divebombState == DivebombState.DIVING)
            {
                if(!m_overwriteLandingPos)
                {
                    // The landing point follows a moving target during the dive, unless a probed
                    // point was locked in.
                    _updateLandingPos();
                }

                m_currentTime += delta;

                float percent = Mathf.Min(m_currentTime / m_timeToLand, 1f);

                Transform transform = m_unit.gameObject.transform;

                Vector3 position = m_unit.GetPos();

                // Takes off last frame's curve height so the heading is measured from the straight
                // path.
                position.y -= m_previousOffset;

                Vector3 heading = (m_landingPos - position).normalized;

                m_previousHeading = heading;

                Vector3 noYHeading = heading;
                noYHeading.y   = 0f;
                noYHeading = noYHeading.normalized;

                transform.forward = noYHeading;

                // Steps by the current dive speed, which rises with FixedUpate.
                Vector3 newPosition = position + (heading * (m_diveSpeed * delta));

                m_previousOffset = m_divingPosCurve.Evaluate(percent);

                newPosition.y += m_previousOffset;

                //Sometimes, it doesn't hit the exact ground checker, so do another below check
                if (newPosition.y < m_landingPos.y)
                {
                    // Snaps onto the landing point when the curve would drop the unit below it,
                    // which also passes the arrival test below.
                    newPosition = m_landingPos;
                }

                m_unit.SetPos(newPosition);

                // Arrival means within about 0.1 units, the square root of LANDING_DISTANCE_SQ.
                if(Vector3.SqrMagnitude(m_landingPos - newPosition) <= LANDING_DISTANCE_SQ)
                {
                    _land();
                }
            }
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && m_divebombState != DivebombState.LANDED;
        }

        public void EventTriggered(string eventName)
        {
            if(eventName == LANDING_COMPLETE)
            {
                m_divebombState = DivebombState.LANDED;
            }
            else if(eventName == DIVEBOMB_START)
            {
                m_divebombState = DivebombState.DIVING;
            }
        }

        private void _updateLandingPos()
        {
            if (m_bestEntityToAttack != null && !m_bestEntityToAttack.IsDestroyed())
            {
                Vector3 targetPos = m_bestEntityToAttack.GetPos();

                // Flattened direction from target to unit, used to offset the landing point to the
                // unit's side of the target.
                Vector3 heading = (m_unit.GetPos() - targetPos);

                heading.y = 0f;

                heading = heading.normalized;

                NavMeshHit navHit;
                // Example: a target radius of 1 places the sample point 1 unit from the target's
                // center, toward the unit. If no nav mesh is within 0.4 units, the point isn't
                // changed.
                if (NavMesh.SamplePosition(targetPos + (heading * m_bestEntityToAttack.Radius), out navHit, MAX_NAV_CHECK, PathUtil.FilterSmallWalkable))
                {
                    m_landingPos = navHit.position;
                }
            }
        }

        private void _land()
        {
            m_divebombState = DivebombState.LANDING;
            m_demonLord.Renderer.SetAnim(s_endDivebombHash, 1f, true);

            // A unit that dies on impact skips the explosion and damage but still plays the end
            // animation.
            if(!m_unit.IsDead())
            {
                Vector3 impactPos = m_unit.GetPos();

                Vector3 impactEffectPos = impactPos;

                RaycastHit hit;
                // The explosion is placed on the ground found within 1 unit below, or at the
                // unit's position if nothing is hit.
                if (Physics.Raycast(impactPos, Vector3.down, out hit, 1f, 4096))
                {
                    impactEffectPos = hit.point;
                }

                ExplosionManager.Instance.TriggerExplosion(m_landingExplosion.name, impactEffectPos);

                // Damages each opponent entity of the eligible categories within the secondary
                // attack radius of the impact point.
                EntityManager.Instance.MapEntitiesOfGodWithinRange(m_unit.OwnerGod.GetOpponent(), impactPos, m_unit.CurrentBattleStats.SecondaryAttackRadius,
                entity => _dealDivebombDamage(entity), m_eligibleCategories);
            }
        }

        protected virtual void _cacheHashesIfNeeded()
        {
            if (!s_hasCachedHashes)
            {
                s_divebombHash = GlobalProviders.GetHashProvider().GetAnimHash("Divebomb");
                s_endDivebombHash = GlobalProviders.GetHashProvider().GetAnimHash("EndDivebomb");
                s_hasCachedHashes = true;
            }
        }

        private bool _canAttack(Entity entity)
        {
            return !entity.Modifiers.Invulnerable && entity.Targetable && !entity.CurrentKeywordStats.Flying;
        }

        private float _calculateTimeToLand()
        {
            Vector3 currentPos = m_unit.GetPos();

            float dist = (m_landingPos - currentPos).magnitude;
            return dist / m_diveSpeed;
        }

        private bool _ensureSightCheck()
        {
            if(m_bestEntityToAttack != null)
            {
                // Sight check with the dive sight radius and layer mask 536870912.
                EntityUtil.SightCheckParams scParams = new EntityUtil.SightCheckParams(0f, 536870912, true, m_demonLord.DiveSightCheckRadius, 2);

                if (!(EntityUtil.CanSeeEntity(m_unit.GetPos(), m_bestEntityToAttack, scParams)))
                {
                    Vector3 bestToAttackPos = m_bestEntityToAttack.GetPos();

                    // Flattened unit direction from the target. The vector named left below is
                    // this direction scaled by the target's radius, pointing toward the unit.
                    Vector3 demonLordHeading = (m_demonLord.GetPos() - bestToAttackPos);

                    demonLordHeading.y = 0f;

                    demonLordHeading = demonLordHeading.normalized;

                    Vector3 left = demonLordHeading * m_bestEntityToAttack.Radius;

                    // Rotated 90 degrees about the vertical to get the side offset.
                    Vector3 right = Quaternion.AngleAxis(90, Vector3.up) * demonLordHeading * m_bestEntityToAttack.Radius;

                    Vector3 nextToCheck = bestToAttackPos + left;

                    int state = 0;

                    do
                    {
                        RaycastHit hit;
                        NavMeshHit navHit;
                        // Each probe casts down 2 units from 1 unit above the point, snaps the hit
                        // onto the nav mesh, and accepts it only if its height is within
                        // AcceptableYDiveOffset of the target's height.
                        if (Physics.Raycast(nextToCheck + (Vector3.up), Vector3.down, out hit, 2f, 4096)
                        && NavMesh.SamplePosition(hit.point, out navHit, MAX_NAV_CHECK, PathUtil.FilterSmallWalkable) && Mathf.Abs(navHit.position.y - bestToAttackPos.y) < m_demonLord.AcceptableYDiveOffset)
                        {
                            m_landingPos = navHit.position;
                            m_overwriteLandingPos = true;
                            return true;
                        }

                        // The loop runs exactly four probes: toward the unit, away from it, right,
                        // then left. When ++state reaches 4 no case matches and the loop ends.
                        switch(++state)
                        {
                            case BACK:
                                nextToCheck = bestToAttackPos - left;
                                break;

                            case RIGHT:
                                nextToCheck = bestToAttackPos + right;
                                break;

                            case LEFT:
                                nextToCheck = bestToAttackPos - right;
                                break;
                        }
                    } while(state < MAX_ATTEMPTS);
                }

                // Runs when the target is visible or all four probes fail. Either way, CanBegin
                // still succeeds.
                _updateLandingPos();
                return true;
            }

            return false;
        }

        private void _dealDivebombDamage(Entity entity)
        {
            float dmg = m_unit.CurrentBattleStats.SecondaryAttackStrength;

            // Attack modifiers and any status effect are applied before the damage.
            m_unit.ApplyAttackModifiers(entity);

            if(m_unit.AttackStatusEffect != null)
            {
                entity.AddStatusEffect(m_unit.AttackStatusEffect, m_unit.GetEntityType());
            }

            // Every hit entity takes the same full secondary attack strength, wherever it stands
            // within the radius.
            entity.TakeDamage(m_unit.OwnerGod, m_unit.GetPos(), dmg, true, m_unit.CurrentBattleStats.DamageRadius, m_unit.CurrentBattleStats.ExplosiveForce, m_unit.GetSpecificEntityType());
        }
    }
}
