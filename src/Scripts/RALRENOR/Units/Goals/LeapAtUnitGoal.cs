/*
 * Makes a unit leap at an enemy it can charge as a physics-driven jump, then strike when the jump
 * lands. CanBegin picks the target through GetBestUnitToCharge, using _blockedPath as a filter,
 * and requires it to be within charge range. Begin turns the rigidbody into a non-kinematic body
 * on layer 30 and sets a ballistic velocity toward a predicted, navmesh-clamped landing point.
 * Update counts down the flight time, starts the attack animation near its end, turns toward the
 * target, and after the apex detects landing by raycast. The animation events deal the hit and end
 * the charge.
 */
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using RALRENOR.Pathfinding;
using RALRENOR.Projectiles;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
    internal class LeapAtUnitGoal : BaseUnitGoal, IAnimEventListener
    {
        private static int s_jumpHash = 1388814594;
        private static int s_attackHash = -1002368191;
        /// <summary>
        /// Static, and overwritten from the owner's seat number each time _resetUnit runs.
        /// </summary>
        private static int s_originalLayer = -1;
        private static bool s_hasInstantiatedSightCheck = false;

        private Rigidbody m_rigidBody;
        private Unit m_target;
        private Vector3 m_targetPos;

        /// <summary>
        /// Remaining flight time in seconds; clamped at 0, and once it reaches 0 CanStillBeUsed
        /// returns false.
        /// </summary>
        private float m_leapTime;
        private bool m_wasKinematic;
        private bool m_leapComplete;
        private bool m_attacking;

        /// <summary>
        /// The attack animation starts when this much flight time remains; Begin also uses the
        /// value as the navmesh sample radius.
        /// </summary>
        private const float LEAP_ATTACK_TIME = 0.1f;
        /// <summary>
        /// The unit counts as landed when it is within this vertical distance of the ground below
        /// it.
        /// </summary>
        private const float LAND_DISTANCE = 0.03f;
        /// <summary>
        /// Targets whose height differs by this much or more are rejected without a sight raycast.
        /// </summary>
        private const float ALLOWED_HEIGHT_OFFSET = 0.3f;
        private const float BODY_RADIUS = 0.05f;

        private bool m_hasLanded;
        private bool m_hasReachedApex;
        
        /// <summary>
        /// Velocity saved by Pause and restored by Resume, since a kinematic body keeps no
        /// velocity.
        /// </summary>
        private Vector3 m_cachedVelocity;

        private static EntityUtil.SightCheckParams s_sightCheckParams;

        public LeapAtUnitGoal(Entity owner, bool canRunWhenDead = false) : base(owner, canRunWhenDead)
        {
            m_rigidBody = m_unit.gameObject.GetComponent<Rigidbody>();
            // Other units may follow this one, but a leaping unit's _blockedPath rejects any
            // target whose current goal reports CanLeapAt false, so a unit that is mid-leap is
            // never leapt at.
            m_canFollow = true;
            m_canLeapAt = false;

            // The sight-check parameters are built once by the first instance and shared by all.
            if (!s_hasInstantiatedSightCheck)
            {
                s_sightCheckParams = new EntityUtil.SightCheckParams(0f, 1 << 29, true, BODY_RADIUS);
                s_hasInstantiatedSightCheck = true;
            }
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }

            if (!m_unit.CanCharge() || !m_unit.IsOnLoadBalancerStep())
            {
                return false;
            }

            // _blockedPath returns true for targets that can be leapt at, so only those are
            // candidates.
            m_target = m_unit.GetBestUnitToCharge(GetCachedAgentType(), null, true, true, _blockedPath);

            if (m_target == null)
            {
                return false;
            }

            if (!m_unit.IsEntityWithinChargeRange(m_target))
            {
                return false;
            }

            return true;
        }

        private bool _blockedPath(Entity target)
        {
            Vector3 shooterPos = m_unit.GetPos();
            // For example, shooter y 0 and target y 0.25 differ by less than 0.3 and go on to the
            // sight test; y 0.4 fails immediately.
            bool canSeeTarget = Mathf.Abs(shooterPos.y - target.GetPos().y) < ALLOWED_HEIGHT_OFFSET;

            // The eye point is raised by the firing offset before the sight test.
            shooterPos.y += m_unit.GetVerticalFiringOffset();
            
            if (canSeeTarget)
            {
                canSeeTarget = EntityUtil.CanSeeEntity(shooterPos, target, s_sightCheckParams);
            }
            
            // A target unit with no current goal counts as willing to be leapt at.
            bool targetIsWanting = true;
            Unit targetUnit = target as Unit;
            if (targetUnit)
            {
                Goal goal = targetUnit.GetGoalSelector().CurrentGoal;
                if (goal != null)
                {
                    targetIsWanting = (goal as BaseUnitGoal).CanLeapAt();
                }
            }
            
            return canSeeTarget && targetIsWanting;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_hasLanded = false;
            m_hasReachedApex = false;
            m_unit.LeaveGroup();
            m_unit.Renderer.SetAnim(s_jumpHash);
            // Physics takes over from pathing for the flight: a dynamic body, continuous collision
            // detection and layer 30 until _resetUnit.
            m_rigidBody.isKinematic = false;
            m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            m_unit.gameObject.layer = 30;
            m_unit.PathDisable();
            m_unit.Renderer.AddAnimEventListener("meleeAttack", this);
            m_unit.Renderer.AddAnimEventListener("attackFinished", this);

            Vector3 targetPos = m_target.GetPos();
            m_targetPos = targetPos;
            Vector3 startPos = m_unit.GetPos();
            float distance = Vector3.Distance(startPos, m_targetPos);
            // Flight time is distance ÷ (MaxSpeed × ChargeModifier); for example, 6 ÷ (2 × 1.5)
            // gives 2 s.
            float leapSpeed = m_unit.CurrentBattleStats.MaxSpeed * m_unit.CurrentBattleStats.ChargeModifier;

            m_leapTime = distance / leapSpeed;

            m_targetPos = m_target.PredictPositionAfterTime(m_leapTime);
            // The landing point is clamped onto walkable navmesh. The sample is taken at the
            // target's current position, and if a navmesh raycast from there toward the predicted
            // point stops early, the leap aims at the stopping point instead.
            if(NavMesh.SamplePosition(targetPos, out var hit, LEAP_ATTACK_TIME, PathUtil.FilterSmallWalkable))
            {
                Ray ray = new Ray(hit.position, m_targetPos - hit.position);
                if (NavMesh.Raycast(ray.origin, m_targetPos, out hit, PathUtil.FilterSmallWalkable))
                {
                    m_targetPos = hit.position;
                }
            }

            // The launch velocity is computed so the unit reaches m_targetPos in m_leapTime.
            Vector3 leapVelocity = ProjectileManager.CalculateBestProjectileVelocity(startPos, m_targetPos, m_leapTime, false);
            m_rigidBody.velocity = leapVelocity;
            m_unit.StartLeap(leapVelocity);
            m_leapComplete = false;
            m_attacking = false;
        }

        /// <summary>
        /// Pausing freezes the body by making it kinematic after saving its velocity.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            m_cachedVelocity = m_rigidBody.velocity;
            m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            m_rigidBody.isKinematic = true;
        }

        public override void Resume()
        {
            base.Resume();
            m_rigidBody.isKinematic = false;
            m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            m_rigidBody.velocity = m_cachedVelocity;
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && m_leapTime > 0;
        }

        public override bool CanInterrupt()
        {
            return m_unit.IsDead() || m_leapComplete;
        }

        public override void Update(float delta)
        {
            // With the target gone, the attack animation is requested every frame.
            if (m_target == null || m_target.IsDestroyed())
            {
                m_unit.Renderer.SetAnim(s_attackHash);
            }

            m_leapTime -= delta;

            if (m_leapTime <= 0)
            {
                m_leapTime = 0;
            }

            // The attack animation starts once, when 0.1 s or less of flight remains.
            if (m_leapTime <= LEAP_ATTACK_TIME && !m_attacking)
            {
                m_unit.Renderer.SetAnim(s_attackHash);
                m_attacking = true;
            }

            // The unit faces the live target, or the stored landing point once the target is gone.
            Vector3 vecToTarget = (m_target == null || m_target.IsDestroyed() ? m_targetPos : m_target.GetPos()) - m_unit.GetPos();
            vecToTarget.y = 0;

            Vector3 toApply = Vector3.Lerp(m_unit.GetForwardDirection(), vecToTarget, delta * m_unit.CurrentBattleStats.TurnSpeed);

            m_unit.SetDirection(toApply.normalized);

            // Landing checks wait until vertical velocity has reached zero, so the ground at
            // take-off is not taken for a landing.
            if (!m_hasReachedApex)
            {
                if (m_rigidBody.velocity.y <= 0)
                {
                    m_hasReachedApex = true;
                }
            }
            else if (!m_hasLanded)
            {
                // Casts down up to 10 units against layer 12 only; a hit within LAND_DISTANCE
                // counts as touchdown.
                if (Physics.Raycast(m_unit.GetPos(), Vector3.down, out RaycastHit hit, 10,
                    1 << 12))
                {
                    float distance = Mathf.Abs(hit.point.y - m_unit.GetPos().y);
                    if (distance <= LAND_DISTANCE)
                    {
                        _resetUnit();
                    }
                }
            }
        }

        public override void End()
        {
            base.End();
            // End resets the unit again whether or not it has landed, so ending mid-flight also
            // restores it or destroys it by the navmesh test.
            _resetUnit();
            m_unit.EndLeap();
            m_unit.Renderer.RemoveAnimEventListener("meleeAttack", this);
            m_unit.Renderer.RemoveAnimEventListener("attackFinished", this);
        }

        private void _attackLanded()
        {
            if (m_unit.HasAttackModifier(AttackModifier.AreaOfEffect))
            {
                _splashAttackLanded(m_targetPos);
            }
            else if (_verifyTargetIsValid(m_target, false, false))
            {
                _directAttackLanded(m_target);
            }
        }

        private void _resetUnit()
        {
            // The layer is taken from the owner's seat, so it is recomputed on every reset.
            s_originalLayer = GameManager.Instance.PlayerDataList.GetEntityLayerByIndex(m_unit.OwnerGod.SeatNumber);

            GameData gameData = GameplayDataManager.Instance.Data.GameData;
            float autoGibNavDist = gameData.AutoGibNavDist;
            
            // If navmesh lies within AutoGibNavDist, the unit returns to kinematic, pathing
            // control; otherwise it is killed by damage equal to its full health, credited to the
            // opponent god.
            if (NavMesh.SamplePosition(m_unit.GetPos(), out NavMeshHit hit, autoGibNavDist, PathUtil.FilterSmallWalkable))
            {
                m_unit.gameObject.layer = s_originalLayer;
                m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                m_rigidBody.isKinematic = true;
                m_unit.PathEnable();
            }
            else
            {
                GameData.TakeDamageInfo autoGibDamage = gameData.AutoGibDamage;
                Vector3 position = m_unit.GetPos() + gameData.AutoGibOffset;

                God otherGod = m_unit.OwnerGod.GetOpponent();
                m_unit.TakeDamage(otherGod, position, m_unit.Health, autoGibDamage.isExplosive,
                    autoGibDamage.explosionRange, autoGibDamage.explosionForce, autoGibDamage.specificEntityType,
                    autoGibDamage.ignoreInvulnerability, null, autoGibDamage.ignoreArmor);
            }

            m_hasLanded = true;
        }

        public void EventTriggered(string eventName)
        {
            if (eventName == "meleeAttack")
            {
                _attackLanded();
            }
            else if (eventName == "attackFinished")
            {
                // The leap becomes interruptible and the charge ends only when the attack
                // animation finishes.
                m_leapComplete = true;
                m_unit.EndCharge();
            }
        }
    }
}
