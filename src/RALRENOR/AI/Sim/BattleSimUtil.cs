/*
 * Chooses an attack target in the battle simulation: the nearest entity within range that passes
 * every targeting filter, or null when none does. DataFrig bundles the same six arguments for
 * callers that prefer one object, and its overload only forwards them. Distance is straight-line
 * unless a path finder is supplied, in which case the refined path length counts. HasModifier and
 * the straight-path helper serve as two of the filters.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using RALRENOR.Pathfinding;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    /// <summary>
    /// Represents a collection of utility methods to be used in the simulated game.
    /// </summary>
    internal static class BattleSimUtil
    {

        /// <summary>
        /// Argument bundle that mirrors the parameters of the full overload field for field;
        /// nothing is checked when it is unpacked.
        /// </summary>
        public class DataFrig
        {
            public List<TestEntity> entities;
            public TestEntity attacker;
            public float range;
            public bool requiresLineOfSight;
            public IAIPathFinder pathFinder;
            public AITactics tactics;
        }

        public static TestEntity GetClosestEntityWithinRangeBattleSim(
            [NotNull] List<TestEntity> entities,
            [NotNull] TestEntity attacker,
            float range, bool requiresLineOfSight,
            [CanBeNull] IAIPathFinder pathFinder,
            AITactics tactics)
        {
            // Squared range, which is also lowered to each accepted candidate's squared distance,
            // so the range check doubles as the nearest-so-far test.
            var rangeSq = range * range;
            var result = default(TestEntity);

            var attackerPosition = attacker.Position;
            if (requiresLineOfSight)
            {
                // Sight lines start from the attacker raised by its vertical offset, and this
                // raised point is also used for the distance and path queries below.
                attackerPosition += Vector3.up * attacker.RuntimeData.VerticalOffset;
            }

            for (int i = 0, c = entities.Count; i < c; i++)
            {
                var entity = entities[i];
                float distSq;
                var entityPos = entity.Position;
                // Cheap straight-line rejection before any path query; because rangeSq shrinks,
                // entities farther than the current best also drop out here.
                if (MathUtil.WithinDistanceSq(attackerPosition, entityPos, rangeSq))
                {
                    if (pathFinder != null)
                    {
                        // Path length is squared so it can be compared against rangeSq like a
                        // straight-line distance.
                        var pathLength = pathFinder.PathLengthRefined(attackerPosition, entityPos);
                        distSq = pathLength * pathLength;
                    }
                    else
                    {
                        distSq = MathUtil.DistanceSq(attackerPosition, entityPos);
                    }

                    // Strict less-than means a later entity at the same distance as the current
                    // best never replaces it.
                    if (distSq < rangeSq)
                    {
                        if (entity.CurrentKeywordStats.Untargetable)
                        {
                            continue;
                        }

                        // Ignore flying targets until they are on the ground.
                        var isProjectileAttack = attacker.IsProjectileAttack;
                        // Only non-projectile attackers skip these; projectile attacks fall
                        // through to the ranged-untargetable check.
                        if (!isProjectileAttack &&
                            entity.CurrentKeywordStats.Flying &&
                            entity.RuntimeData.Cocooned == false)
                        {
                            continue;
                        }

                        if (isProjectileAttack && HasModifier(entity, AttributeModifier.ModifierType.RangedUntargetable))
                        {
                            continue;
                        }

                        // do not attack the target if it's to close to us
                        if (attacker.TriggerRadius > 0.0f &&
                            !RALRENOR.Entities.Entity.IsType(attacker.EntityType, EntityType.LightningTrap))
                        {
                            // Measured from the attacker's unraised position, unlike the range
                            // check above.
                            if (MathUtil.WithinDistance(entity.Position, attacker.Position, attacker.TriggerRadius))
                                continue;
                        }

                        if (entity == attacker)
                        {
                            continue;
                        }

                        if (attacker.AttackStatusEffect && entity.HasStatusEffect(attacker.AttackStatusEffect))
                        {
                            continue;
                        }

                        // we (may) need to check if the path to the entity is straight
                        if (attacker.EngageAlongGround && pathFinder != null && !_isStraightPath(pathFinder, attacker, entity))
                        {
                            continue;
                        }

                        // check if we can see the entity
                        if (requiresLineOfSight && !tactics.CanSeePosition(attackerPosition, entity.Position))
                        {
                            continue;
                        }

                        // Example: range 5 gives rangeSq 25; a candidate at distance 3 lowers it
                        // to 9, so a later one at distance 4 (16) is rejected.
                        rangeSq = distSq;
                        result = entity;
                    }
                }
            }

            return result;
        }

        public static TestEntity GetClosestEntityWithinRangeBattleSim(DataFrig data)
        {
            return GetClosestEntityWithinRangeBattleSim(data.entities, data.attacker, data.range,
                data.requiresLineOfSight, data.pathFinder, data.tactics);
        }

        /// <summary>
        /// Linear scan over the entity's modifiers that returns on the first match, and false for
        /// an empty list.
        /// </summary>
        public static bool HasModifier(TestEntity e, AttributeModifier.ModifierType modType)
        {
            foreach (var attributeModifierInfo in e.AttributeModifiers)
            {
                if (attributeModifierInfo.TypeOfModifier == modType)
                {
                    return true;
                }
            }

            return false;
        }



        #region private methods
        private static bool _isStraightPath(IAIPathFinder pathfinder, TestEntity e, TestEntity ent)
        {
            var path = pathfinder.PathToPosPooled(e.Position, ent.Position);
            // Requests a pooled path from the attacker's position to the target's and tests it
            // with a 0.2 tolerance.
            return PathUtil.IsStraight(path, 0.2f);
        }
        #endregion
    }
}
