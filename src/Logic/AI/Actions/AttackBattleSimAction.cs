/*
 * Builds offensive candidate plays for battle simulation and decides whether to act now. Calculate
 * collects spawn points, melee cards with population left and castable spells, then fills the bulk
 * tester with single-card cases, multi-copy cases, optional two-card combos and spell casts at
 * four clump points. It runs the tester and sets DelayAction from whether the best result is
 * affordable. The inherited Weight getter reads that best result, and this class zeroes it below
 * the offense minimum.
 */
using System;
using System.Collections.Generic;
using RALRENOR.Entities;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR.AI
{
    public class AttackBattleSimAction : BattleSimAction
    {
        /// <summary>
        /// Static, so it holds the stats of whichever instance ran Calculate most recently.
        /// </summary>
        public static List<AITactics.BattleSimStats> DebugStats; //for debugging
        List<Vector3> m_points = new List<Vector3>(10);
        StaticPathFinder m_staticPathFinder;
        List<Vector3> m_clericPoints = new List<Vector3>(20);
        System.Func<Vector3, float> m_spotForClericFunc;

        public AttackBattleSimAction(IGod god, AITactics tactics, float skillLevel) : base(god, tactics, skillLevel)
        {
            AllInOne = true;
            m_staticPathFinder = tactics.PathFinder as StaticPathFinder;
            m_spotForClericFunc = _spotForCleric;
        }

        public override float Weight
        {
            get
            {
                var weight = base.Weight;
                // Results below WeightOffenseMin drop to zero: with the default 0.3, a sim weight
                // of 0.25 becomes 0, while 0.4 passes unchanged.
                if (weight >= TacticsData.WeightOffenseMin) return weight;
                return 0f;
            }
        }

        public override void Calculate()
        {
            if (!m_god.WarBegun()) return;
            if (m_tactics.Data.BrainOptions.DisableOffense) return;

            var flmpPositions   = m_tactics.GetAllSpawnableFlmp(m_god);
            var meleeCards      = AIUtil.GetMeleeCards(TacticsData, m_god);
            var difficultyInfo  = m_tactics.Data.DifficultyList.GetDifficultyInfo(m_skillLevel);

            // Drops melee cards whose population can't take one more unit, so no case below spawns
            // a card that has hit its reserve limit.
            meleeCards.RemoveAll(m_atReserveLimitPredicate);

            //sim
            m_battleSimParam.Reset();
            m_battleSimParam.God = m_god;
            m_battleSimParam.GameInfo = m_tactics.GameInfo;
            m_battleSimParam.StartEntities = _createStartEntities();

            m_bulkTester.Reset(m_battleSimParam);
            // Registers a CardName.Invalid entry at the origin before any real candidate, so it is
            // tested in the same run as them.
            m_bulkTester.Add(CardName.Invalid, Vector3.zero);

            var towerPositions = flmpPositions;
            var necroPositions = m_tactics.GetAllNecroPoints(m_god);

            //clear cleric positions, as they have a cast range, not a spawn location
            m_clericPoints.Clear();
            // WarCleric candidates are the spawnable points plus one extra spot that the clump
            // solver picks, using the cleric's maximum attack range as radius and scoring spots
            // with _spotForCleric.
            m_clericPoints.AddRange(flmpPositions);
            //add a random spot towards FOE, and see if they emerge
            var warClericStats = TacticsData.GetBattleStats(CardName.WarCleric);
            AITactics.ClumpSolver.Reset(m_tactics, warClericStats.UnitAttackMaxRange, EntityType.Unit, null, m_god);
            m_clericPoints.Add(AITactics.ClumpSolver.GetClumpPos(m_spotForClericFunc));

            // Two-card combos are tried only when both the tactics data and the current difficulty
            // allow action clumping.
            var bCanCombo = TacticsData.UseActionClumping && difficultyInfo.UseActionClumping;

            //single weight setup
            for (int i = 0; i < meleeCards.Count; i++)
            {
                var card = meleeCards[i];
                var cardInstance = _getCardInstance(card);

                //guardian is minimal cost. maybe should be excluded from early combo
                var costA = m_god.GetCardCost(card);
                // Necromancer and WarCleric use their own point lists, and every other melee card
                // is tried at the spawnable positions.
                var points = towerPositions;
                switch (card)
                {
                    case CardName.Necromancer:
                        points = necroPositions;
                        break;
                    case CardName.WarCleric:
                        points = m_clericPoints;
                        break;
                }

                for (int j = 0; j < points.Count; j++)
                {
                    var pos = points[j];
                    //single unit testing multiplie numPer
                    int maxNumPer = m_battleSimInfo.GetEntityInfos(card).NumPerCast;
                    // One case per copy count at this point: a NumPerCast of 3 yields cases with
                    // 1, 2 and 3 copies of the card.
                    for (int num = 1; num <= maxNumPer; num++)
                    {
                        var testCase = AICache.SimTestCasePool.GetObject();
                        testCase.Reset();
                        for (int p = 0; p < num; p++)
                        {
                            testCase.Add(_createSimAction(card, pos));
                        }
                        m_bulkTester.Add(testCase);
                    }

                    //paired weights
                    if (bCanCombo)
                    {
                        //clump unit once
                        for (int j2 = 0; j2 < meleeCards.Count; j2++)
                        {
                            var card2 = meleeCards[j2];
                            // Comparing enum values keeps only pairs where card is not below
                            // card2, so each unordered pair appears once: for cards valued 1 and
                            // 2, only (2,1) survives, plus each self-pair.
                            if (card < card2) continue;//unique combos only
                            if (card == card2)
                            {
                                if (!cardInstance.HasAvailablePopulation(2)) continue;
                            }

                            var costB = m_god.GetCardCost(card2);
                            // Pairs costing 11.9 or more together are skipped: 6 + 6 is dropped,
                            // while 5 + 6 is kept.
                            if (costA + costB >= 11.9f)
                                continue; //no unit spawn in last second.

                            var testCase = AICache.SimTestCasePool.GetObject();
                            testCase.Reset();

                            var simA = _createSimAction(card, pos);
                            var simB = _createSimAction(card2, pos);

                            // When the first card is Bomber the two actions swap, so pairing
                            // Bomber with another card X adds X first and Bomber second.
                            if (card == CardName.Bomber)
                            {
                                Util.ObjectUtil.Swap(ref simA, ref simB);
                            }

                            testCase.Add(simA);
                            testCase.Add(simB);

                            m_bulkTester.Add(testCase);
                        }
                    }

                }
            }

            //spells
            var availSpells = AIUtil.GetSpellCards(m_tactics, m_god);
            // Spells still recharging or at their cast limit are removed.
            availSpells.RemoveAll(m_cantCastSpellPredicate);
            for (int i = 0; i < availSpells.Count; i++)
            {
                var card = availSpells[i];
                var range = TacticsData.CommonData.GetSpellStats(card).Radius;
                // Each spell gets four candidate points from the clump solver using its radius,
                // differing in entity type, god and filter. The last point counts only entities
                // not owned by this god or standing where it cannot spawn.
                var centerPoint = _getClumpPos(range, EntityType.Tower, null, m_god);//best spot to AOE tower + unit
                var unitPoint = _getClumpPos(range,EntityType.Unit, null, m_god);//just unit
                var opponentPoint = _getClumpPos(range, EntityType.Unit, null, m_god.GetOpponent());//opponent unit
                var enemyPoint = _getClumpPos(range, EntityType.Unit|EntityType.Tower, 
                    (e)=> e.OwnerGod != m_god || !m_tactics.CanSpawnAtPos(m_god,e.Position), //spell cast to units/towers that are not of my team, or those unit in OPPONENT half.
                    m_god, m_god.GetOpponent());//tower clump + 1 unit: area limited
                m_points.Clear();
                m_points.Add(unitPoint); //remains 
                m_points.Add(centerPoint); //remains 
                m_points.Add(opponentPoint); //remains 
                m_points.Add(enemyPoint); //remains 

                for (int j = 0; j < m_points.Count; j++)
                {
                    var point = m_points[j];

                    m_bulkTester.Add(card, point);
                }
            }


            //time adjustments: calc = 10,X => 0:(3), 1:(2), 2:(2,2),...,11:(2,2,2,2,2,1)
            if (TacticsData.BattleSimData.AutoAdjustTimesToCosts)
            {
                m_bulkTester.AdjustTimesToCost(m_god.MagicPool, m_god.MagicFillRate, m_tactics.Data.BattleSimData.SimTime);
            }

            // Runs every queued case; Weight, GetActions, DebugInfo and the hold check then read
            // the outcome through GetResult.
            m_bulkTester.Run("Attack",m_skillLevel);
            DebugStats = m_bulkTester.DebugStats;
            //weight if hold or not. tricky. It depend how to Unitize actions. can't count unit/magic since tower and wall is exception. difficult to tell what you want to count. Risky
            _updateHoldFlag();
        }

        private Vector3 _getClumpPos(float radius, EntityType entityType, Func<TestEntity, bool> filter, IGod god, IGod god2 = null)
        {
            AITactics.ClumpSolver.Reset(m_tactics, radius, entityType, filter, god, god2);
            return AITactics.ClumpSolver.GetClumpPos();
        }

        float _spotForCleric(Vector3 pos)
        {
            // Spots the static path finder doesn't hold score a fixed -100; the rest get the
            // safe-distance weight from tactics.
            if (!m_staticPathFinder.HasPosition(pos)) return -100f;//anyway y is unavailable

            return m_tactics.WeightSafeDistance(m_god, pos);
        }

        void _updateHoldFlag()
        {
            var best = m_bulkTester.GetResult(m_skillLevel);

            //base on magic value, we should pursue it or not (maybe hold if better are coming)
            bool bHold = m_god.MagicPool >= Sim.SimAction.GetActionsCost(best.Actions, m_god);
            DelayAction = !bHold;
        }

        public override string DebugInfo
        {
            get
            {
                if (m_bulkTester != null)
                {
                    // Lists the best result's cards via ToCSV; without a tester or a result it
                    // falls back to the cached Card.
                    var result = m_bulkTester.GetResult(m_skillLevel);
                    if (result != null)
                        return "ABS:" + result.Actions.ToCSV((a) => a.Card.ToString());
                }
                return "ABS:" + Card;
            }
        }
    }
}
