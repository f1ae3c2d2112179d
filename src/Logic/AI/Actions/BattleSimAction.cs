/*
 * Shared base for actions that choose a play by battle simulation. A subclass fills m_bulkTester
 * with candidate card and position cases in Calculate, and the Weight getter asks the tester for
 * the best result at this skill level, returning its weight and caching the card and position of
 * its first action. Card and GetPosition only report those cached values, so they are current only
 * after Weight has been read. The entity buffers, sim parameter object and tester are created once
 * per instance and reused on every calculation.
 */
using System;
using System.Collections.Generic;
using RALRENOR.AI.Sim;
using RALRENOR.Entities;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.AI
{
    public abstract class BattleSimAction : BaseAction
    {
        public AITacticsData TacticsData;
        protected readonly IGod m_god;
        protected readonly AITactics m_tactics;
        protected readonly float m_skillLevel;
        protected AITactics.BattleSimParam m_battleSimParam;
        protected BattleSimBulkTester m_bulkTester;
        /// <summary>
        /// Entity list buffers from tactics, refilled in place on each _createStartEntities call;
        /// m_testEntities holds two lists with initial capacity 128.
        /// </summary>
        protected List<TestEntity>[] m_entityPool, m_startEntityPool, m_testEntities;

        private Vector3? m_position;
        private CardName m_card;

        protected Predicate<CardName> m_atReserveLimitPredicate, m_cantCastSpellPredicate;
        protected Comparison<List<SimAction>> m_simActionComparison;
        protected SimActionComparer<List<SimAction>> m_simActionComparer;
        protected BattleSimInfo m_battleSimInfo;
        protected float m_weightBonus; //special bonus: instead of dps, send it towards here

        protected BattleSimAction(IGod god, AITactics tactics, float skillLevel)
        {
            m_god = god;
            m_tactics = tactics;
            m_skillLevel = skillLevel;

            // Every simulated action is exempt from diminishing by default.
            DoNotDiminish = true;//exception diminish

            m_atReserveLimitPredicate = _atReserveLimit;
            m_cantCastSpellPredicate = _cantCastSpell;
            m_battleSimParam = new AITactics.BattleSimParam();
            m_bulkTester = new BattleSimBulkTester(m_god,m_tactics);
            m_entityPool = m_tactics.CreateWorkingEntitiesBuffer();
            m_startEntityPool = m_tactics.CreateWorkingEntitiesBuffer();

            m_testEntities = new List<TestEntity>[2];
            for (int i = 0; i < m_testEntities.Length; i++)
            {
                m_testEntities[i] = new List<TestEntity>(128);
            }

            m_simActionComparer = new SimActionComparer<List<SimAction>>();
            // Wraps the comparer in a Comparison delegate that is created only once.
            m_simActionComparison = (a1, a2) =>
            {
                return m_simActionComparer.Compare(a1, a2);
            };
            TacticsData = m_tactics.Data;
            m_battleSimInfo = TacticsData.CommonData.BattleSimInfo;
        }

        /// <summary>
        /// attack requires very detailed action(location). 
        /// So we don't diminish ActionCount. instead, consider magic cost
        /// </summary>
        public override float Weight
        {
            get
            {
                if (!m_god.WarBegun() || m_bulkTester == null) return 0;

                // Caches the best result's first card and position; Card and GetPosition read
                // these, so they follow the latest Weight read.
                var best = m_bulkTester.GetResult(m_skillLevel);
                if (best != null)
                {
                    m_card = best.Actions[0].Card;
                    m_position = best.Actions[0].Position;
                    return best.Weight;
                }
                return 0f;
            }
        }


        public List<SimAction> GetActions()
        {
            // Null before war starts, without a tester, or when no result exists.
            if (!m_god.WarBegun() || m_bulkTester==null) return null;

            var best = m_bulkTester.GetResult(m_skillLevel);
            if (best !=null)
                return best.Actions;

            return null;
        }

        public override CardName Card
        {
            get { return m_card; }
        }

        public bool AllInOne { get; protected set; }

        protected List<TestEntity>[] _createStartEntities()
        {
            // Fills and returns the same m_testEntities array on every call, so callers share that
            // buffer until the next call.
            m_tactics.CreateTestEntitiesWithOpponent(m_god, m_startEntityPool, m_testEntities);
            return m_testEntities;
        }

        protected bool _atReserveLimit(CardName card)
        {
            return !_getCardInstance(card).HasAvailablePopulation(1);
        }

        protected bool _cantCastSpell(CardName card)
        {
            var ins = _getCardInstance(card);
            // A spell counts as castable only when its recharge timer is complete and its limit
            // isn't reached; failing either check removes it.
            return !(ins.RechargeTimerComplete() && !ins.IsSpellLimitReached()); //unable to cast
        }

        protected CardInstance _getCardInstance(CardName card)
        {
            return m_god.GetCardInstanceList().GetCardInstance(card);
        }

        public override Vector3? GetPosition()
        {
            return m_position; //this gets set by Weight. kind of bad
        }


        protected static SimAction _createSimAction(CardName card2, Vector3 point, float time=0)
        {
            // Actions come from a shared pool and are Reset with card, point and time, so no field
            // survives from earlier use.
            var simAction = AICache.SimActionPool.GetObject();
            simAction.Reset(card2, point, time);
            return simAction;
        }
    }
}
