/*
 * Runs a unit's ranged attack with projectiles. The constructor narrows the inherited target
 * filter to entities projectiles may hit, and Update keeps a predicted target position and flight
 * time for the current target. The base attack cycle calls _performAttack, which only signals
 * clients; the projectile itself is launched later, from the "projectileReleased" animation event.
 * Each projectile reports back to OnProjectileHit, which either damages one target once or
 * explodes, spawns an optional status area and damages opposing units and towers within
 * DamageRadius. Begin reads the attack countdown from the goal context and End writes it back, so
 * cooldowns carry across goal switches.
 */
using Sirenix.Utilities;
using System;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using RALRENOR.Projectiles;
using RALRENOR.Units.Renderers;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Goal for using Projectiles tied to a Unit's attacks.
    /// </summary>
    public class ProjectileAttackEntityGoal : AttackEntityGoal
    {
        // in units
        private const float PROJECTILE_SIGHT_CHECK_WIDTH = 0.1f;
        //==============================================  
        public interface IEventListener
        {
            void OnProjectileReleased();
        }
        //==============================================  
        private static bool s_hasCalculatedHashes;
        //============================================================================ 
        private readonly ProjectileUnit m_projUnit;
        /// <summary>
        /// Projectile component on the unit's prefab, used only to estimate the arc's mid height
        /// for the sight check; when the prefab has none, a height of 1 is used instead.
        /// </summary>
        private readonly Projectile m_projectile;
        private readonly IEventListener m_listener;
        /// <summary>
        /// Predicted target position and flight time, refreshed on every Update and again just
        /// before a projectile is released.
        /// </summary>
        private ProjectileAttackParam m_attackParam;
        /// <summary>
        /// When set, the projectile-untargetable and unable-to-attack-with-projectiles keyword
        /// checks are skipped in CanBegin, CanStillBeUsed, _canAttack and the target filter.
        /// </summary>
        private bool m_ignoreUntargetableFilters;
        //==============================================  
        public ProjectileAttackEntityGoal(Entity owner, EntityType eligibleCategories, IEventListener listener = null, bool useNavmeshRaycast = false, Func<Entity, bool> unitDefinedFilter = null, bool ignoreUntargetableFilter = false)
            : base(owner, eligibleCategories, unitDefinedFilter)
        {
            m_listener = listener;
            m_projUnit = m_unit as ProjectileUnit;
            // The cast result is checked once here, so every later use of m_projUnit can rely on
            // it.
            if (m_projUnit == null)
            {
                throw new Exception("Trying to use a ProjectileAttackEntityGoal on a unit that doesn't derive from ProjectileUnit.");
            }
            // A navmesh raycast filter takes the place of the line-of-sight requirement: turning
            // one on turns the other off.
            m_requiresLineOfSight = !useNavmeshRaycast;
            m_usePathDistance = false;
            m_attackParam = new ProjectileAttackParam();
            m_projectile = m_projUnit.ProjectilePrefab.GetComponent<Projectile>();
            Func<Entity, bool> untargetableFilter = entity => !entity.CurrentKeywordStats.UntargetableByProjectiles;
            Func<Entity, bool> navmeshRaycastFilter = entity => true;
            if (useNavmeshRaycast)
            {
                // NavMesh.Raycast returns true when the straight line from owner to entity is cut
                // off on the navmesh under the PathUtil.FilterSmallWalkable mask, so only entities
                // with an unbroken straight navmesh line pass.
                navmeshRaycastFilter = entity => { return !NavMesh.Raycast(owner.GetPos(), entity.GetPos(), out NavMeshHit _, PathUtil.FilterSmallWalkable); };
            }
            // With ignoreUntargetableFilter, only the navmesh check applies; otherwise an entity
            // must pass both checks. Without useNavmeshRaycast, the navmesh part accepts every
            // entity.
            AddToFilter(ignoreUntargetableFilter ? navmeshRaycastFilter : entity => untargetableFilter(entity) && navmeshRaycastFilter(entity));
            m_attackingGoal = true;
            m_accountForRadius = true;
            m_ignoreUntargetableFilters = ignoreUntargetableFilter;
        }

        // begin overrides ComponentBasedAiGoal
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            m_unit.Renderer.SetAnim(s_idleHash, 1f, shouldForce: false);
            // Registered here and removed in End under the same name that EventTriggered matches.
            m_unit.Renderer.AddAnimEventListener("projectileReleased", this);
            m_unit.PathStop();
            // Resumes the previous goal's countdown if the unit was already attacking; otherwise
            // starts from the unit's first-attack delay.
            TimeUntilNextAttack = context.WasAttacking ? context.TimeRemainingBeforeAttack : m_unit.GetTimeToFirstAttack();
            m_attacking = false;
            m_engagedEntityLastKnownPos = m_bestEntityToAttack.GetPos();
        }

        // end overrides ComponentBasedAiGoal
        public override void End()
        {
            base.End();
            // Saves the remaining countdown into the shared context so the next goal's Begin can
            // resume it.
            m_context.TimeRemainingBeforeAttack = TimeUntilNextAttack;
            m_unit.Renderer.RemoveAnimEventListener("projectileReleased", this);
            m_attacking = false;
        }

        public override bool CanBegin()
        {
            // Units barred from projectile attacks cannot start this goal unless the untargetable
            // checks are ignored.
            if(m_unit.CurrentKeywordStats.UnableToAttackWithProjectiles && !m_ignoreUntargetableFilters)
            {
                return false;
            }
            return base.CanBegin();
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }
            if (m_unit.CurrentKeywordStats.UnableToAttackWithProjectiles && !m_ignoreUntargetableFilters)
            {
                return false;
            }
            Vector3 unitFiringPos = m_unit.GetPos();
            // The firing point is raised by the unit's vertical offset, matching the origin used
            // in _fireProjectile.
            unitFiringPos.y += m_unit.GetVerticalFiringOffset();
            float unitProjRadius = m_unit.GetProjectileRadius();
            // The sight check height is the projectile arc's mid height between the firing point
            // and the predicted target position over the predicted flight time.
            var checkParams = new EntityUtil.SightCheckParams((m_projectile != null) ? m_projectile.CalculcateMidHeight(unitFiringPos, m_attackParam.Position, m_attackParam.Time) : 1f, 536870912,
                true, unitProjRadius, 2, false);

            // The current target is kept while it is projectile-targetable, visible along that arc
            // and still attackable.
            if (!m_bestEntityToAttack.CurrentKeywordStats.UntargetableByProjectiles && EntityUtil.CanSeeEntity(unitFiringPos, m_bestEntityToAttack, checkParams) && _canAttack(m_bestEntityToAttack))
            {
                return true;
            }

            // Otherwise the goal remains usable only if CanBegin accepts it now;
            // m_loadBalancingEnabled is cleared for this one call and set back to true afterwards.
            m_loadBalancingEnabled = false;
            var result = CanBegin();
            m_loadBalancingEnabled = true;
            return result;
        }

        // begin overrides AttackEntityGoal
        public override void Update(float delta)
        {
            base.Update(delta);
            // Refreshed after the base update so the next CanStillBeUsed sight check uses the
            // current target's prediction.
            EntityUtil.UpdateProjectileEntityAttackParam(m_bestEntityToAttack, m_unit, ref m_attackParam);
        }
        // end overrides AttackEntityGoal

        public override void EventTriggered(string eventName)
        {
            if (eventName == "projectileReleased")
            {
                // The projectile leaves on this animation event rather than in _performAttack; the
                // listener is told only after the launch.
                _fireProjectile();
                if (m_listener != null)
                {
                    m_listener.OnProjectileReleased();
                }
            }
        }

        /// <summary>
        /// Called when a projectile fired by _fireProjectile finishes; entityHit is null when
        /// nothing was struck.
        /// </summary>
        public virtual void OnProjectileHit(Projectile projectile, Entity entityHit)
        {
            God opponentGod = m_unit.OwnerGod.GetOpponent();
            // The entity might not have been actually hit if the projectile reached the projectile despawn distance,
            // so we want the ai to try to pursuit again the entity if it exists
            if ((entityHit == null) && (m_bestEntityToAttack != null) && !m_bestEntityToAttack.IsDestroyed() && m_bestEntityToAttack.KeywordStats.Sentry)
            {
                // A miss against a live Sentry target adds that target to m_entitiesToIgnore.
                m_entitiesToIgnore.Add(m_bestEntityToAttack);
            }
            
            if (m_unit.HasAttackModifier(AttackModifier.Single))
            {
                // DealtDamage ensures a single-target projectile deals damage at most once, even
                // if this callback runs again for it.
                if (!projectile.DealtDamage)
                {
                    projectile.DealtDamage = true;
                    _damageTarget(entityHit, projectile);
                }
            }
            else
            {
                //raycast to check if we are above ground level
                RaycastHit hit;
                Vector3 origin = projectile.transform.position;
                Vector3 raycastOrigin = origin;
                raycastOrigin.y += 1f;
                // Casts from 1 unit above the projectile straight down for up to 5 units against
                // layer mask 4096. For example, a projectile at y=2 is tested from y=3 down to
                // y=-2.
                bool raycastHit = Physics.Raycast(raycastOrigin, Vector3.down, out hit, 5f, 4096);

                // The explosion effect uses the projectile position, not the ground point.
                ExplosionManager.Instance.TriggerLocalExplosion(m_unit.Renderer.GetExplosionName(), origin);
                projectile.DealtDamage = true;
                // spawn area effect
                StatusEffectArea areaEffectPrefab = m_projUnit.ProjectileStatusEffectArea;
                if (areaEffectPrefab != null)
                {
                    StatusEffectArea mgo = GameObject.Instantiate(areaEffectPrefab);
                    // Unity keeps the area object across scene loads.
                    GameObject.DontDestroyOnLoad(mgo);
                    // The area goes on the ground point when the downward ray found one, otherwise
                    // at the projectile position.
                    mgo.transform.position = raycastHit ? hit.point : origin;
                    mgo.SetOpponentGod(opponentGod);
                    mgo.SetSourceEntityType(m_projUnit.GetEntityType());
                }
                
                // find all entities from the other god within the fireball 
                Vector3 fireballPos = projectile.transform.position;
                int numTargetsHit = 0;
                // With LimitVictims and MaxTargets 3, five units in range yield three damage calls
                // and the rest are skipped; without LimitVictims, every match is passed to
                // _damageTarget, which rechecks keywords and distance.
                EntityManager.Instance.MapEntitiesOfGodWithinRange(opponentGod, fireballPos, m_unit.CurrentBattleStats.DamageRadius, (entity) => 
                {
                    if (!m_unit.CurrentKeywordStats.LimitVictims || numTargetsHit < m_unit.CurrentBattleStats.MaxTargets)
                    {
                        _damageTarget(entity, projectile);
                        numTargetsHit++;
                    }
                }, EntityType.Unit | EntityType.Tower, entity => !entity.CurrentKeywordStats.UntargetableByProjectiles);
            }
            
        }

        protected override bool _canAttack(Entity entity)
        {
            // Projectile-untargetable entities are rejected unless the ignore flag is set; all
            // others must still pass the base rules.
            return (!entity.CurrentKeywordStats.UntargetableByProjectiles || m_ignoreUntargetableFilters) && base._canAttack(entity);
        }

        protected override void _performAttack()
        {
            // This check does not consult m_ignoreUntargetableFilters, so no attack starts against
            // a projectile-untargetable target.
            if (m_bestEntityToAttack.CurrentKeywordStats.UntargetableByProjectiles)
            {
                return;
            }
            base._performAttack();
            var projUnit = m_unit as ProjectileUnit;
            // Only the client signal is sent here; the projectile is spawned when the animation
            // event arrives.
            projUnit.SignalClientFire(m_bestEntityToAttack);
        }

        protected virtual void _fireProjectile()
        {
            // Recomputed at release time so the shot aims at the target's latest predicted
            // position.
            EntityUtil.UpdateProjectileEntityAttackParam(m_bestEntityToAttack, m_unit, ref m_attackParam);
            if (m_attackParam != null)
            {
                bool isArAttack = false;
                Vector3 unitFiringPos = m_unit.GetPos();
                unitFiringPos.y += m_unit.GetVerticalFiringOffset();
                Vector3 projTarget = m_attackParam.Position;
                // Unity's bool conversion is false for a null or destroyed target; a Flying target
                // marks the shot as an air attack, passed for both trailing flags.
                if (m_bestEntityToAttack && m_bestEntityToAttack.CurrentKeywordStats.Flying)
                {
                    isArAttack = true;
                }
                // When there is no target, -1 is sent in place of its NetId.
                ProjectileManager.Instance.FireProjectile(m_projUnit.GetProjectileLaunchPoint(), projTarget, m_attackParam.Time, (m_bestEntityToAttack) ? m_bestEntityToAttack.NetId : -1,
                    OnProjectileHit, m_projUnit.ProjectilePrefab.name, null, isArAttack, isArAttack);
            }
            // Cleared even when no projectile was fired, so the base cycle can start the next
            // attack.
            m_attacking = false;

        }

        /// <summary>
        /// Applies one unit attack to an entity if projectile keywords allow it and the hit counts
        /// as direct.
        /// </summary>
        private void _damageTarget(Entity entityHit, Projectile projectile)
        {
            // incase we hit nothing, assume it was the original target
            Entity targetEntity = (entityHit != null) ? entityHit : m_bestEntityToAttack;
            
            // Nothing happens when neither a struck entity nor a current target exists.
            if (targetEntity == null) 
            {
                return;
            }

            float damageRadius = m_unit.CurrentBattleStats.DamageRadius;
            Vector3 projPos = projectile.transform.position;
            // verify this entity can be damaged by the projectile still
            bool canDamage = (!targetEntity.CurrentKeywordStats.IgnoreProjectiles || projectile.BypassIgnoreProjectiles == true);
            
            // some targets are not damaged by projectiles
            canDamage = canDamage && !targetEntity.CurrentKeywordStats.UntargetableByProjectiles; 
            
            // if we hit the entity directly, or might be close enough, apply the damage
            bool directHit = (entityHit == targetEntity) || projPos.WithinDistance(targetEntity.GetPos(), damageRadius);

            // With DamageRadius 1.5 and no struck entity, a projectile landing 1.2 from the target
            // deals damage, while one landing 2 away deals none.
            if (canDamage && directHit)
            {
                float damage = m_unit.GetAttackDamageAgainst(targetEntity);
                // Attack modifiers and the optional status effect are applied before the damage
                // itself.
                m_unit.ApplyAttackModifiers(targetEntity);
                if (m_unit.AttackStatusEffect)
                {
                    // Source of attack is a dummy projectile
                    targetEntity.AddStatusEffect(m_unit.AttackStatusEffect, m_projUnit.GetEntityType());
                }
                // The projectile's position is passed as the damage origin, together with the
                // unit's radius and explosive force.
                targetEntity.TakeDamage(m_unit.OwnerGod, projPos, damage, m_unit.DealsExplosive(), m_unit.CurrentBattleStats.DamageRadius, m_unit.CurrentBattleStats.ExplosiveForce, m_unit.GetSpecificEntityType());
            }
        }

       


        private void _logState(string s)
        {
            if (m_bestEntityToAttack)
            {
                m_bestEntityToAttack.IsDestroyed();
                m_unit.IsEntityWithinAttackRange(m_bestEntityToAttack, false, false, false);
                m_bestEntityToAttack.GetPos();
            }
        }
    }
}
