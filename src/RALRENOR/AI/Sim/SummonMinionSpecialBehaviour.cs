/*
 * Summons minions for an owner entity on a repeating timer. Update accumulates time and, once past
 * the summon period, casts up to minionsPerSummon minions without exceeding minionCountMax. It
 * keeps its own running count after one initial query. Reset must run before Update.
 */
using System;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    /// <summary>
    /// The demon lord behaviour for summoning necro minions.
    ///
    /// Minions are summoned whenever the summon timer runs out, as long as the
    /// minion count is below the configured maximum.
    /// </summary>
    public class SummonMinionSpecialBehaviour : ISpecialBehaviour
    {
        /// <summary>
        /// Marks the count as unknown, so the next summon queries the world for it.
        /// </summary>
        private const int MINION_COUNT_NOT_SET = -1;

        private float m_timer;
        private TestEntity m_owner;
        private SummonProperties m_properties;
        private CardName m_minion;
        private BattleSim m_sim;
        private AITactics m_tactics;
        private int m_minionCount = MINION_COUNT_NOT_SET;
        /// <summary>
        /// Static, so every instance draws minion entities from one shared cycling pool of 200.
        /// </summary>
        static private IObjectPool<TestEntity> s_entityPool = new CyclingPool<TestEntity>(() => { return new TestEntity("necro"); }, 200, false);

        public void Reset(TestEntity owner, SummonProperties properties)
        {
            var minionEnt = (RALRENOR.Entities.Entity)properties.Minion;
            m_minion = minionEnt.CardName;
            m_owner = owner;
            m_properties = properties;
            m_timer = 0.0f;
            m_minionCount = MINION_COUNT_NOT_SET;
        }

        public void Update(float dt, BattleSim sim, AITactics tactics)
        {
            m_tactics = tactics;
            m_sim = sim;
            m_timer += dt;
            if (m_timer > m_properties.summonTimer)
            {
                if (m_minionCount == MINION_COUNT_NOT_SET)
                {
                    m_minionCount = m_tactics.GetEntities(m_owner.OwnerGod, EntityType.NecroSpawn).Count;
                }

                // Example: max 5, current 4 and 3 per summon give min(1, 3) = 1; at or above the
                // max the result is zero or negative and nothing is cast.
                int numToCast = Math.Min(m_properties.minionCountMax - m_minionCount,
                    m_properties.minionsPerSummon);
                if (numToCast > 0)
                {
                    m_tactics.CastUnitCard(m_sim, m_minion, m_owner.Position, m_owner.OwnerGod,
                        numToCast, pool: s_entityPool);
                    m_minionCount += numToCast;
                }

                // Keeps the overshoot rather than zeroing it; at most one summon happens per
                // Update, even if dt spans several periods.
                m_timer = m_timer - m_properties.summonTimer;
            }
        }

        /// <summary>
        /// The clone gets the new owner, the same properties and this timer, but its minion count
        /// returns to unknown and is queried again.
        /// </summary>
        public void CloneInto(TestEntity newEntity, ISpecialBehaviour clone)
        {
            var cloneBehaviour = (SummonMinionSpecialBehaviour)clone;
            cloneBehaviour.Reset(newEntity, m_properties);
            cloneBehaviour.m_timer = m_timer;
        }
    }
}
