/*
 * Records attacks with their damage and time, in-range events, and sampled positions of registered
 * entities, and answers queries over those records. All records live in static lists, so every
 * instance reads and writes the same data, and Reset clears it for all of them. Record objects
 * come from AICache pools. The damage queries sum attack damage per entity into a static scratch
 * array indexed by BattleInfoIndex. They return the entity with the largest positive total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
    public class BattleStatsTracker
    {
        /// <summary>
        /// Scratch arrays with one slot per BattleInfoIndex, so that index must stay below 128. The
        /// entity array is not cleared between calls. A slot is only read where the current call
        /// summed positive damage, and that call has just written that slot.
        /// </summary>
        private static TestEntity[] s_testEntitiesByIdx = new TestEntity[128];
        private static float[] s_damageMatrix = new float[128];

        public class AttackStat
        {
            public TestEntity Attacker;
            public TestEntity Target;
            public float Damage;
            public float Time;

            public void Reset(TestEntity attacker, TestEntity target, float damage, float time)
            {
                Attacker = attacker;
                Target = target;
                Damage = damage;
                Time = time;
            }
        }

        public class InRangeStat
        {
            public TestEntity Attacker;
            public TestEntity Target;
            public float Time;

            public void Reset(TestEntity attacker, TestEntity target, float time)
            {
                Attacker = attacker;
                Target = target;
                Time = time;
            }
        }

        /// <summary>
        /// Position samples for one entity. Index 0 holds its position at registration, and
        /// AddEntityPosition appends about one sample per whole unit of time for GetEntityPosAtTime
        /// to interpolate.
        /// </summary>
        public class EntityStat
        {
            public TestEntity Entity;
            public List<Vector3> Positions;

            public void Reset(TestEntity entity)
            {
                Entity = entity;
                Positions = AICache.EntityStatPositionsPool.GetObject();
                // Cleared because the pooled list may still hold samples from an earlier use.
                Positions.Clear();
                Positions.Add(entity.Position);
            }
        }

        private static List<AttackStat> s_attackStats = new List<AttackStat>(100);
        private static List<InRangeStat> s_inRangeStats = new List<InRangeStat>(100);
        private static List<EntityStat> s_entityStats = new List<EntityStat>(100);

        public void Reset()
        {
            s_attackStats.Clear();
            s_inRangeStats.Clear();
            s_entityStats.Clear();
        }

        public void AddAttack(TestEntity attacker, TestEntity target, float damage, float time)
        {
            AttackStat attackStat = AICache.AttackStatPool.GetObject();
            attackStat.Reset(attacker, target, damage, time);
            s_attackStats.Add(attackStat);
        }

        public void AddInRange(TestEntity attacker, TestEntity target, float time)
        {
            InRangeStat inRangeStat = AICache.InRangeStatePool.GetObject();
            inRangeStat.Reset(attacker, target, time);
            s_inRangeStats.Add(inRangeStat);
        }

        /// <param name="god">null to include all gods</param>
        public TestEntity GetMostDamagedEntity(IGod god)
        {
            return _getMostDamaged(s_attackStats, god, EntityType.Any);
        }

        /// <param name="god">null to include all gods</param>
        public TestEntity GetMostDamagedUnit(IGod god)
        {
            return _getMostDamaged(s_attackStats, god, EntityType.Unit);
        }

        /// <param name="god">null to include all gods</param>
        public TestEntity GetMostDamagedTower(IGod god)
        {
            return _getMostDamaged(s_attackStats, god, EntityType.Tower);
        }

        /// <summary>
        /// Returns the time of the first matching record in the order recorded, or 0 when none
        /// matches. A 0 therefore cannot tell "no attack" from an attack at time 0.
        /// </summary>
        public float GetTimeOfFirstAttack(TestEntity attacker, TestEntity target)
        {
            for (int i = 0; i < s_attackStats.Count; i++)
            {
                AttackStat attackStat = s_attackStats[i];

                if (attackStat.Attacker == attacker && attackStat.Target == target)
                {
                    return attackStat.Time;
                }
            }

            return 0;
        }

        public float GetTimeOfInRange(TestEntity attacker, TestEntity target)
        {
            for (int i = 0; i < s_inRangeStats.Count; i++)
            {
                InRangeStat inRangeStat = s_inRangeStats[i];

                if (inRangeStat.Attacker == attacker && inRangeStat.Target == target)
                {
                    return inRangeStat.Time;
                }
            }

            return 0;
        }

        /// <summary>
        /// Damage is summed per target of the requested type regardless of owner; the owner filter
        /// applies only when the winner is chosen. A target index of 128 or more is not checked
        /// here and throws. Because mostDamage starts at 0, only a positive total can win, and null
        /// comes back if there is none. The lowest index wins ties.
        /// </summary>
        private static TestEntity _getMostDamaged(IReadOnlyList<AttackStat> attackStats, IGod god, EntityType entityType)
        {
            System.Array.Clear(s_damageMatrix, 0, s_damageMatrix.Length);

            for (int i = 0; i < attackStats.Count; i++)
            {
                AttackStat attackStat = attackStats[i];

                if (attackStat.Target.IsA(entityType))
                {
                    s_testEntitiesByIdx[attackStat.Target.BattleInfoIndex] = attackStat.Target;
                    s_damageMatrix[attackStat.Target.BattleInfoIndex] += attackStat.Damage;
                }
            }

            TestEntity mostEntity = null;
            float mostDamage = 0;

            for (int i = 0; i < s_damageMatrix.Length; i++)
            {
                float damageCur = s_damageMatrix[i];
                TestEntity entity = s_testEntitiesByIdx[i];

                if (damageCur > mostDamage)
                {
                    if (entity.OwnerGod == god || god == null)
                    {
                        mostDamage = damageCur;
                        mostEntity = entity;
                    }
                }
            }

            return mostEntity;
        }

        /// <summary>
        /// Sums the damage dealt to damagee per attacker, and returns the attacker with the largest
        /// positive total, or null. Attackers whose index falls outside the arrays are skipped
        /// instead of throwing.
        /// </summary>
        public TestEntity WhoDamagedMost(TestEntity damagee)
        {
            System.Array.Clear(s_damageMatrix, 0, s_damageMatrix.Length);

            for (int i = 0; i < s_attackStats.Count; i++)
            {
                AttackStat attackStat = s_attackStats[i];

                if (damagee == attackStat.Target)
                {
                    int attackIdx = attackStat.Attacker.BattleInfoIndex;
                    bool valid = s_testEntitiesByIdx.CheckBounds(attackIdx);

                    if (RALRENORDebug.AIDebug)
                    {

                    }

                    if (valid)
                    {
                        s_testEntitiesByIdx[attackIdx] = attackStat.Attacker;
                        s_damageMatrix[attackIdx] += attackStat.Damage;
                    }
                }
            }

            TestEntity mostEntity = null;
            float mostDamage = 0;

            for (int i = 0; i < s_damageMatrix.Length; i++)
            {
                float damageCur = s_damageMatrix[i];
                TestEntity entity = s_testEntitiesByIdx[i];

                if (damageCur > mostDamage)
                {
                    mostDamage = damageCur;
                    mostEntity = entity;
                }
            }

            return mostEntity;
        }

        /// <summary>
        /// Interpolates linearly between the sample at floor(time) and the next one. Example: with
        /// five samples, time 2.25 blends samples 2 and 3 at 0.25. At the last sample that position
        /// is returned, and past the end the registration position is returned. An entity not added
        /// since the last Reset causes a null exception here.
        /// </summary>
        public Vector3 GetEntityPosAtTime(TestEntity entity, float time)
        {
            // The cast truncates toward zero. Times between -1 and 0 map to sample 0, and
            // Vector3.Lerp clamps the negative fraction. Times of -1 or less index below 0, and
            // the catch logs the values before rethrowing.
            int i = (int)time;
            EntityStat entityStat = _getStats(entity);
            List<Vector3> positions = entityStat.Positions;
            Vector3 result;

            if (i < positions.Count - 1)
            {
                try
                {
                    Vector3 pos1 = positions[i];
                    Vector3 pos2 = positions[i + 1];
                    result = Vector3.Lerp(pos1, pos2, time - i);
                }
                catch
                {
                    Debug.Log("time:" + time);
                    Debug.Log("i:" + i);
                    Debug.Log("positions.Count:" + positions.Count);
                    throw;
                }
            }
            else if (i < positions.Count)
            {
                result = positions[i];
            }
            else
            {
                return positions[0];
            }

            return result;
        }

        /// <summary>
        /// Searches by reference, and returns null for an entity not registered since the last
        /// Reset.
        /// </summary>
        private EntityStat _getStats(TestEntity entity)
        {
            for (int i = 0; i < s_entityStats.Count; i++)
            {
                EntityStat stat = s_entityStats[i];
                if (stat.Entity == entity)
                {
                    return stat;
                }
            }

            return null;
        }

        public void AddEntity(TestEntity entity)
        {
            EntityStat entityStat = AICache.EntityStatPool.GetObject();
            entityStat.Reset(entity);
            s_entityStats.Add(entityStat);
        }

        public void AddEntityPosition(TestEntity entity, float time)
        {
            // Rounds to the nearest whole index, so a time of 0.6 gives index 1.
            int timeIdx = (int)(time + 0.5f);
            EntityStat stats = _getStats(entity);
            List<Vector3> positions = stats?.Positions;

            // An unregistered entity is ignored. If AITactics.ErrorTracker says to report this
            // error, the log file is opened and an exception naming the entity is thrown instead.
            if (positions == null)
            {
                if (AITactics.ErrorTracker.ShouldReport(AIErrorTracker.ErrorType.AddEntityPosition))
                {
                    AITactics.OpenLogFile();

                    if (stats == null)
                    {
                        throw new System.Exception("stats is null for entity:" + entity.Name);
                    }

                    if (stats.Positions == null)
                    {
                        throw new System.Exception("Positions is null for entity:" + entity.Name);
                    }
                }

                return;
            }

            // Appends at most one sample per call, and only when the list is shorter than the
            // index needs. Repeated calls within one index add nothing. After a skipped index,
            // later samples sit one slot earlier than their times.
            if (positions.Count <= timeIdx)
            {
                positions.Add(entity.Position);
            }
        }
    }
}
