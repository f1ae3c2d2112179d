using System.Collections;
using System.Collections.Generic;
using System;
using RALRENOR.Net;
using RALRENOR.Projectiles;
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Entities
{
    /// <summary>
    /// Static helpers for sight checks, nav mesh sampling and projectile targeting.
    /// </summary>
    public class EntityUtil
    {
        /// <summary>
        /// Settings for the two-segment line-of-sight test in CanSeePosition.
        /// </summary>
        public struct SightCheckParams
        {
            /// <summary>
            /// 0 keeps the midpoint on the straight line between the ends. Any other value puts the
            /// midpoint this far above fromPos, bending the path into an arc.
            /// </summary>
            public float MidHeight;
            public int LayerMask;
            public bool SphereCast;
            public float SphereCastRad;
            public int PointsAlongCurve;
            public bool AlsoCheckBaseOfTower;

            /// <summary>
            /// By default only colliders on layer 29 block sight, and a plain raycast is used.
            /// </summary>
            public SightCheckParams(float midPointHeight, int layerMask = 1 << 29, bool useSphereCast = false,
                                    float sphereCastRadius = 0.0f, int numPointsAlongCurve = 2, bool alsoCheckBaseOfTower = false)
            {
                MidHeight = midPointHeight;
                LayerMask = layerMask;
                SphereCast = useSphereCast;
                SphereCastRad = sphereCastRadius;
                PointsAlongCurve = numPointsAlongCurve;
                AlsoCheckBaseOfTower = alsoCheckBaseOfTower;
            }
        }

        //
        //  static class constants
        //
        private const int MAX_TRIES = 10;                   // maximum number of randomly generated points to check for a tower spot
        private const float MAX_FLIGHT_TIME = 3f;           // cap on the maximum amount of arrow flight time
        private const float MIN_FLIGHT_TIME = .5f;          // cap on min amount of arrow flight time
        /// <summary>
        /// Flight time is distance / 8 clamped to 0.5..3 s; e.g. 2 units gives 0.5 s, 16 gives 2 s,
        /// 40 gives 3 s.
        /// </summary>
        private const float DISTANCE_DIVIDER = 8f;          // divider. (distance / divider) = flight time of arrow

        private const float ACCEPTABLE_SAME_TOWER_RADIUS = .1f;

        private static List<Vector3> m_pointsInCurveList;   // reusable list of points along the curve
        
        /// <summary>
        /// Applies a specific action tot he root componen and recursively calls the function on all children
        /// objects.  You can use this to recursively disable all particles, set game objects to inactive,
        /// etc.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="action"></param>
        public static void ApplyToAllChildren(Transform root, Action<Transform> action)
        {
            // Pre-order: the action runs on a parent before its children. Recursion goes as deep
            // as the hierarchy.
            action(root);

            for (int i = 0; i < root.transform.childCount; i++)
            {
                ApplyToAllChildren(root.GetChild(i), action);
            }
        }

        public static bool CanSeeEntity(Vector3 fromPos, Entity entity, SightCheckParams sightCheckParams)
        {

            Vector3 entityPos = entity.GetPos();
                 
            // Only towers with AlsoCheckBaseOfTower set get the second cast; everything else tests
            // the aim point alone.
            bool canSeeBase = true;

            GameObject obj;

            // check the base of towers.
            if(sightCheckParams.AlsoCheckBaseOfTower)
            {
                Tower tower = entity as Tower;
                if(tower != null)
                {
                    // A tower must also be visible at its lowest aiming spot; both casts have to
                    // clear.
                    float heightOffset = tower.GetLowestAimingSpotOffset();
                    Vector3 entityPosBase = entityPos;
                    entityPosBase.y += heightOffset;
                    canSeeBase = CanSeePosition(fromPos, entityPosBase, out obj, sightCheckParams);
                }
            }

            // Aims at the entity's target height, not its pivot.
            entityPos.y += entity.GetVerticalTargetOffset();
            bool canSeeTarget = CanSeePosition(fromPos, entityPos, out obj, sightCheckParams);

            return canSeeTarget && canSeeBase;
        }

        public static bool CanSeeEntity(Vector3 fromPos, Vector3 destPos, SightCheckParams sightCheckParams)
        {
            GameObject obj;
            return CanSeePosition(fromPos, destPos, out obj, sightCheckParams);
        }

        public static bool CanSeeEntity(Vector3 fromPos, Entity entity, out GameObject hitGameObject, SightCheckParams sightCheckParams)
        {
            Vector3 entityPos = entity.GetPos();
            entityPos.y += entity.GetVerticalTargetOffset();
            return CanSeePosition(fromPos, entityPos, out hitGameObject, sightCheckParams);
        }

        public static bool CanSeeEntity(Vector3 fromPos, Vector3 destPos, out GameObject hitGameObject, SightCheckParams sightCheckParams)
        {
            return CanSeePosition(fromPos, destPos, out hitGameObject, sightCheckParams);
        }

        /**
         *  Description: Attempts to find a random spot on the nav mesh within a specified radius of a spot.  If none can be found after a certain number of tries, it
         *    will return null
         *  Parameters:
         *    fromPos: spot to find the nav mesh around
         *    radius: radius around the fromPos to search for spots
         *  Returns: 
         *    sample position within the radius around fromPos, or null if none can be found in specified number of attempts
         */
        public static Vector3? RandomSpotOnNavMesh(Vector3 fromPos, float radius)
        {
            // sample position
            Vector3? navMeshSpot = null;
            // Returns null after MAX_TRIES (10) failed samples.
            for (int i = 0; i < MAX_TRIES; i++)
            {
                // generate random spot around position
                Vector3 randomSpot = MathUtil.RandomPointAtDist(fromPos, radius);

                // raycast down, if it hits something, look for nav mesh
                RaycastHit hit;
                // The ray length reuses MAX_TRIES, so ground on layer 12 must lie within 10 units
                // below the random point.
                if (Physics.Raycast(randomSpot, Vector3.down, out hit, EntityUtil.MAX_TRIES, 1 << 12))
                {
                    NavMeshHit navHit;
                    // The search radius equals the spawn radius, so the result may lie up to
                    // radius from the hit point, not necessarily within radius of fromPos.
                    if (NavMesh.SamplePosition(hit.point, out navHit, radius, PathUtil.FilterSmallWalkable))
                    {
                        // Setting i ends the loop after this pass, like a break.
                        i = EntityUtil.MAX_TRIES;         // break out of loop
                        navMeshSpot = navHit.position;    // found a spot on the nav mesh
                    }
                }
            }

            return navMeshSpot;   // did not find a spot
        }
        
        /// <summary>
        /// Sight is tested as two straight segments, destPos to a midpoint and midpoint to fromPos.
        /// It counts as clear when nothing is hit, or when the first hit lies at fromPos in XZ. The
        /// static list makes this main-thread only.
        /// </summary>
        public static bool CanSeePosition(Vector3 fromPos, Vector3 destPos, out GameObject hitGameObject, SightCheckParams sightCheckParams)
        {
            // setup list of points along the curve. If alrdy created then clear the current one.
            if(m_pointsInCurveList == null)
            {
                m_pointsInCurveList = new List<Vector3>();
            }
            else
            {
                m_pointsInCurveList.Clear();
            }

            hitGameObject = null;

            // midDir points from destPos toward fromPos, so midPoint is the straight-line
            // midpoint; e.g. dest (0,0,0) and from (10,2,0) give (5,1,0).
            Vector3 midDir = (fromPos - destPos).normalized;

            float dist = Vector3.Distance(destPos, fromPos);
            Vector3 midPoint = (midDir * dist) / 2 + destPos;

            // With MidHeight 0 the midpoint height is unchanged; in the example above, 1 - 2 + 2 =
            // 1. With MidHeight 3 it becomes 3 + 2 = 5.
            float midHeight = sightCheckParams.MidHeight == 0f ? midPoint.y - fromPos.y : sightCheckParams.MidHeight;
            midPoint.y = midHeight + fromPos.y;

            // Casts from the target end first; a hit on this segment returns without testing the
            // second one.
            Ray pt0Pt1 = new Ray(destPos, (midPoint - destPos).normalized);
            dist = Vector3.Distance(midPoint, destPos);
            RaycastHit hit;
            

            if (sightCheckParams.SphereCast ? Physics.SphereCast(pt0Pt1, sightCheckParams.SphereCastRad, out hit, dist, sightCheckParams.LayerMask)
                                                          : Physics.Raycast(pt0Pt1, out hit, dist, sightCheckParams.LayerMask))
            {
                // A hit counts as clear only if the collider is the shooter's own, within 0.1 of
                // fromPos in XZ.
                return _checkHittingSelf(hit, fromPos, ref hitGameObject);
            }
            else
            {
                // calculate the raycast 2
                dist = Vector3.Distance(midPoint, fromPos);
                Ray pt1Pt2 = new Ray(midPoint, (fromPos - midPoint).normalized);
                if (sightCheckParams.SphereCast ? Physics.SphereCast(pt1Pt2, sightCheckParams.SphereCastRad, out hit, dist, sightCheckParams.LayerMask)
                                                             : Physics.Raycast(pt1Pt2, out hit, dist, sightCheckParams.LayerMask))
                {
                    return _checkHittingSelf(hit, fromPos, ref hitGameObject); ;
                }
            }

            // Neither segment hit anything.
            return true;
        }


        private static bool _checkHittingSelf(RaycastHit hit, Vector3 fromPos, ref GameObject hitGameObject)
        {
            // Uses the collider transform's position in XZ only, so any collider pivoted within
            // 0.1 of the shooter counts as self, whatever its height.
            bool hittingSelf = MathUtil.WithinDistanceXZ(hit.collider.transform.position, fromPos, ACCEPTABLE_SAME_TOWER_RADIUS);

            if (!hittingSelf)
            {
                // hitGameObject names the blocker only when sight is blocked; otherwise it stays
                // null.
                hitGameObject = hit.collider.gameObject;
            }

            return hittingSelf;
        }


        #region Loki Projectile Tower


        /// <summary>
        /// Gets all possible targets for a tower with a projectile, the list is sorted in priority order.
        /// Sort priority: Menace, CloserPath, closestToGoal (this prolly needs more work)... Used to get a
        ///   list of top priority enemies for towers to shoot at first
        /// WARNING-> Ineffecient CPU usage, should not be used
        /// </summary>
        public static SortedList<KeyValuePair<float, Entity>, Entity> GetBestTargetsForProjectileTower(
            Vector3 startingBasePos,
            ProjectileTower sourceTower,
            Func<Entity, bool> filter,
            God forGod)
        {
            Vector3 basePos = startingBasePos;
            // Range and sight are measured from the firing height, not the base.
            basePos.y += sourceTower.GetVerticalFiringOffset();

            bool requireLOS = true;
            float minRange = sourceTower.CurrentBattleStats.UnitAttackMinRange;
            int numMax = -1;
            
            EntityManager.WithinRangeParams wparams = new EntityManager.WithinRangeParams(
                requireLOS,
                minRange,
                numMax,
                filter,
                sourceTower.SightCheckHeight,
                true,
                sourceTower.GetProjectileRadius(),
                null,
                sourceTower.GetProjectile(),
                true,
                false,
                true
            );

            if (sourceTower.Target == ProjectileTower.TargetType.Unit)
            {
                SortedList<KeyValuePair<float, Entity>, Entity> entityList =
                    EntityManager.Instance.GetEntitiesWithinRangeSorted(
                        forGod.GetOpponent(),
                        basePos,
                        sourceTower.CurrentBattleStats.UnitAttackMaxRange,
                        EntityType.Unit,
                        wparams);

                return entityList;
            }
            else if (sourceTower.Target == ProjectileTower.TargetType.Tower)
            {
                SortedList<KeyValuePair<float, Entity>, Entity>ilist = 
                    EntityManager.Instance.GetEntitiesWithinRangeSorted(
                        forGod.GetOpponent(),
                        basePos,
                        sourceTower.CurrentBattleStats.UnitAttackMaxRange,
                        EntityType.Tower,
                        wparams);

                return ilist;
            }

            // Returned when Target is neither Unit nor Tower.
            return null;
        }

        public static Entity GetBestTargetForProjectileTower(
            Vector3 startingBasePos,
            ProjectileTower sourceTower,
            Func<Entity, bool> filter,
            God forGod)
        {
            Vector3 basePos = startingBasePos;
            basePos.y += sourceTower.GetVerticalFiringOffset();

            bool requireLOS = true;

            EntityManager.WithinRangeParams wparams = new EntityManager.WithinRangeParams(
                requireLOS,
                sourceTower.CurrentBattleStats.UnitAttackMinRange,
                -1,
                filter,
                sightCheckMidHeight: sourceTower.SightCheckHeight,
                projectileToFire: sourceTower.ProjectilePrefab.GetComponent<Projectile>()
            );

            Entity theUnitToAttack = null;

            if (sourceTower.Target == ProjectileTower.TargetType.Unit)
            {
                theUnitToAttack =
                    EntityManager.Instance.GetClosestEntityWithinRange(
                        forGod.GetOpponent(),
                        basePos,
                        sourceTower.CurrentBattleStats.UnitAttackMaxRange,
                        EntityType.Unit,
                        wparams);
            }
            else if (sourceTower.Target == ProjectileTower.TargetType.Tower)
            {
                theUnitToAttack =
                     EntityManager.Instance.GetClosestEntityWithinRange(
                        forGod.GetOpponent(),
                        basePos,
                        sourceTower.CurrentBattleStats.UnitAttackMaxRange,
                        EntityType.Tower,
                        wparams);
            }

            // Stays null when Target is neither Unit nor Tower.
            return theUnitToAttack;
        }

        public static void UpdateProjectileEntityAttackParam(
        Entity bestEntityToAttack,
        Unit original,
        ref ProjectileAttackParam attackParam)
        {
            // attackParam is left untouched when the target is gone or out of range, so it keeps
            // its previous values.
            if (VerifyTargetIsValid(bestEntityToAttack, original, true))
            {
                Vector3 futureArrowPosition = bestEntityToAttack.GetPos();
                Vector3 basePos = original.GetPos();
                basePos.y += original.GetVerticalFiringOffset();
                // Flight time comes from the current distance, then the target is predicted that
                // far ahead. This is done once, not refined against the predicted spot; e.g. 16
                // units gives 2 s of lead.
                float time = FlightTime(Vector3.Distance(basePos, futureArrowPosition));
                futureArrowPosition = bestEntityToAttack.PredictPositionAfterTime(time);

                futureArrowPosition.y += bestEntityToAttack.GetVerticalTargetOffset();

                float finalDistance = Vector3.Distance(basePos, futureArrowPosition);

                attackParam.Position = futureArrowPosition;
                attackParam.Time = time;
            }
        }

        public static float FlightTime(float distance)
        {
            return Mathf.Clamp(distance / DISTANCE_DIVIDER, MIN_FLIGHT_TIME, MAX_FLIGHT_TIME);
        }

        public static bool VerifyTargetIsValid(Entity entityToAttack, Unit originalUnit, bool accountForRadius = false)
        {
            // Null and destroyed checks run first, so the range check never sees a dead target.
            return entityToAttack != null && !entityToAttack.IsDestroyed() && originalUnit.IsEntityWithinAttackRange(
                entityToAttack, 
                false, 
                false, 
                accountForRadius 
                );
        }

        /// <summary>
        /// Used for minion targeting. Takes advantage of making enemy value + menace and
        /// enemy value - stealth.
        /// </summary>
        /// <param name="baseEntity"></param>
        /// <param name="compareEntity"></param>
        /// <returns></returns>
        public static bool isNotLowerPriority(Entity baseEntity, Entity compareEntity)
        {
            // Menace ranks 1, plain 0 and Stealth -1; Menace wins if both are set. Ties return
            // true, e.g. two plain entities.
            int priorityBase = 0;
            int priorityComp = 0;

            if(baseEntity.KeywordStats.Menace)
            {
                priorityBase = 1;
            }
            else if(baseEntity.KeywordStats.Stealth)
            {
                priorityBase = -1;
            }

            if(compareEntity.KeywordStats.Menace)
            {
                priorityComp = 1;
            }
            else if(compareEntity.KeywordStats.Stealth)
            {
                priorityComp = -1;
            }

            return priorityBase >= priorityComp;
        }

        #endregion // Loki Projectile Tower 

    }
}
