/*
 * Scores a batch of candidate AI actions by running each through the battle simulation, and
 * returns the highest-scoring one. Callers first call Reset with the simulation parameters. They
 * then queue test cases through the Add overloads, and can delay or drop cases with
 * AdjustTimesToCost. Run weights every queued case into a pooled TestResult, and GetResult picks
 * the best. Cases, actions and results come from fixed-size pools, which Reset and Run reset
 * between batches. Two copies of one case can be simulated as tracers, to check that identical
 * inputs give identical weights.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using RALRENOR.AI.Sim;
using RALRENOR.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RALRENOR.AI
{
    /// <summary>
    /// Holds multiple sim test cases that run in a batch
    /// </summary>
    public class BattleSimBulkTester
    {
        /// <summary>
        /// A pooled list of actions simulated together as one candidate. Each Reset overload clears
        /// the list first, so a reused instance carries nothing over.
        /// </summary>
        public class SimTestCase
        {
            public List<SimAction> Actions = new List<SimAction>(3);

            public void Reset()
            {
                Actions.Clear();
            }

            public void Reset(SimAction action)
            {
                Actions.Clear();
                Actions.Add(action);
            }

            /// <summary>
            /// Copies the elements, so later changes to the caller's list do not affect this case.
            /// </summary>
            public void Reset(List<SimAction> actions)
            {
                Actions.Clear();
                Actions.AddRange(actions);
            }

            public void Add(SimAction action)
            {
                Actions.Add(action);
            }

            public override string ToString()
            {
                return Actions.ToCSV();
            }
        }

        /// <summary>
        /// Outcome of one simulated case. Weight ranks the results and includes random noise, while
        /// NonNoiseWeight keeps the deterministic part for the tracer comparison.
        /// </summary>
        public class TestResult
        {
            public List<SimAction> Actions;

            public AITactics.BattleSimStats DebugStats { get; set; }
            public float Weight;
            public float NonNoiseWeight;

            public override string ToString()
            {
                return Actions.ToCSV() + " w:" + Weight;
            }

            /// <summary>
            /// Actions is stored by reference, so the result sees the test case's own list,
            /// including the jitter that Run applies after scoring. Example: nonNoiseWeight 2.4 and
            /// noise -0.1 give a Weight of 2.3.
            /// </summary>
            public void Reset(List<SimAction> actions, float nonNoiseWeight, float noise,
                AITactics.BattleSimStats paramStats)
            {
                Actions = actions;
                Weight = nonNoiseWeight + noise;
                NonNoiseWeight = nonNoiseWeight;
                DebugStats = paramStats;
            }
        }

        private List<TestEntity>[] m_workingEntities;
        private List<TestEntity>[] m_startWorkingEntities;
        private AITactics.BattleSimParam m_param;
        [NotNull] private readonly IGod m_god;
        private readonly AITactics m_tactics;

        private const int MAX_TESTS = 400;
        public List<AITactics.BattleSimStats> DebugStats = new List<AITactics.BattleSimStats>();
        protected StaticPool<SimTestCase> m_testCasePool = new StaticPool<SimTestCase>(() => new SimTestCase(), MAX_TESTS);
        protected StaticPool<SimAction> m_actionPool = new StaticPool<SimAction>(() => new SimAction(), 500);

        private StaticPool<TestResult> m_testResultsPool =
            new StaticPool<TestResult>(() => new TestResult(), MAX_TESTS);

        private List<SimTestCase> m_testCases = new List<SimTestCase>(MAX_TESTS);
        private List<TestResult> m_doneCases = new List<TestResult>(MAX_TESTS);

        private const int TRACER_TEMPLATE_INDEX = 1;

        public BattleSimBulkTester([NotNull] IGod god, [NotNull] AITactics tactics)
        {
            if (god == null)
            {
                throw new System.ArgumentNullException("god");
            }

            if (tactics == null)
            {
                throw new System.ArgumentNullException("tactics");
            }

            m_god = god;
            m_tactics = tactics;

            m_workingEntities = m_tactics.CreateWorkingEntitiesBuffer();
            m_startWorkingEntities = m_tactics.CreateWorkingEntitiesBuffer();
        }

        /// <summary>
        /// Must be called before Run, since Run reads and writes m_param. It rewinds the case and
        /// action pools but not the result pool, which Run resets itself.
        /// </summary>
        public void Reset([NotNull] AITactics.BattleSimParam param)
        {
            if (param == null)
            {
                throw new System.ArgumentNullException("param");
            }

            DebugStats.Clear();
            m_param = param;
            m_testCasePool.Reset();
            m_actionPool.Reset();
            m_testCases.Clear();
            m_doneCases.Clear();
        }

        internal void Add(SimAction simAction)
        {
            SimTestCase testCase = m_testCasePool.GetObject();
            testCase.Reset(simAction);
            m_testCases.Add(testCase);
        }

        public void Add(CardName card, Vector3 pos, float castTime = 0f)
        {
            SimTestCase testCase = m_testCasePool.GetObject();
            SimAction simAction = m_actionPool.GetObject();
            simAction.Reset(card, pos, castTime);

            testCase.Reset(simAction);
            m_testCases.Add(testCase);
        }

        /// <summary>
        /// The case is queued as given rather than taken from the pool, so the caller's object is
        /// used directly.
        /// </summary>
        public void Add(SimTestCase testCase)
        {
            m_testCases.Add(testCase);
        }

        public void Add(List<SimAction> actions)
        {
            SimTestCase testCase = m_testCasePool.GetObject();
            testCase.Reset(actions);
            m_testCases.Add(testCase);
        }

        public void Run(string name, float skillLevel)
        {
            m_testResultsPool.Reset();
            // Normalization is computed once per batch, before any case is weighted, and is stored
            // in m_param for the weighting calls.
            m_param.Normalization = m_tactics.WeightBattleSimNormalization(m_param, m_workingEntities);

            AITacticsData aiData = m_tactics.Data;
            BattleSimData data = aiData.BattleSimData;
            bool debug = RALRENORDebug.AIDebug;

            if (debug)
            {
                DebugStats = new List<AITactics.BattleSimStats>();
            }

            DifficultyInfo difficulty = aiData.DifficultyList.GetDifficultyInfo(skillLevel);

            // Tracers are appended before the loop, so they are simulated with the rest and land
            // at the end of m_doneCases, where _checkTracer reads them.
            if (name != "Viewer")
            {
                if (data.AddTracer)
                {
                    _addTracer();
                }
            }

            float magicWeight = m_tactics.Data.GetCurrentMagicWeight(m_god.MagicPool);

            for (int i = 0; i < m_testCases.Count; i++)
            {
                SimTestCase testCase = m_testCases[i];
                m_param.SimTestCase = testCase;

                if (debug)
                {
                    m_param.DebugStats = new AITactics.BattleSimStats();
                    m_param.DebugStats.Logger = new CachedLogger(new DebugLogLogger("BattleSim"));
                }

                float nonNoiseWeight = m_tactics.WeightBattleSim(m_param, m_workingEntities);

                if (debug)
                {
                    DebugStats.Add(m_param.DebugStats);
                }

                // The jitter moves the stored positions after scoring. It changes what the result
                // proposes, not the weight just computed. The tracer copies were made before this
                // loop, so they keep the unjittered positions.
                foreach (SimAction action in testCase.Actions)
                {
                    action.Position += m_tactics.GetJitterVector();
                }
                // Each case needs at least one action, because Actions[0] on an empty list throws.
                // The god's multiplier depends only on the first card. Example: a multiplier of
                // 1.5, a cost adjustment of 0.8 and a magic weight of 1.0 turn a simulated 2.0
                // into 2.4.
                float weightMult = m_god.GetWeightMult(testCase.Actions[0].Card);
                float cost = _getActionsCost(testCase.Actions);
                float costMult = m_tactics.Data.GetActionCostWeightAdjust(cost);
                weightMult *= costMult;
                weightMult *= magicWeight;

                if (debug)
                {
                    m_param.DebugStats.w *= weightMult;
                }

                // Noise is added only when the first card is valid. A MaxAiNoise of 0.001 or more
                // is replaced by a uniform draw in its plus-minus range, and a smaller value is
                // added unchanged.
                float noise = 0;

                if (testCase.Actions[0].Card != CardName.Invalid)
                {
                    noise = difficulty.MaxAiNoise;

                    if (noise >= 0.001f)
                    {
                        noise = AIBrain.RandRange(-noise, noise);
                    }
                }
                TestResult result = m_testResultsPool.GetObject();
                result.Reset(testCase.Actions, nonNoiseWeight * weightMult, noise, m_param.DebugStats);
                m_doneCases.Add(result);
            }

            if (data.AddTracer)
            {
                _checkTracer();
            }
        }

        /// <summary>
        /// Appends two copies of the case at TRACER_TEMPLATE_INDEX, and does nothing when fewer
        /// than two cases are queued.
        /// </summary>
        private void _addTracer()
        {
            if (m_testCases.CheckBounds(TRACER_TEMPLATE_INDEX))
            {
                SimTestCase template = m_testCases[TRACER_TEMPLATE_INDEX];
                m_testCases.Add(_createTracer(template));
                m_testCases.Add(_createTracer(template));
            }
        }

        /// <summary>
        /// Copies each action into a new pooled action, so the tracer shares no SimAction with its
        /// template.
        /// </summary>
        private SimTestCase _createTracer(SimTestCase template)
        {
            SimTestCase tracer = m_testCasePool.GetObject();
            tracer.Reset();

            foreach (SimAction action in template.Actions)
            {
                SimAction copy = m_actionPool.GetObject();
                copy.Reset(action.Card, action.Position, action.CastTime);
                tracer.Add(copy);
            }

            return tracer;
        }

        /// <summary>
        /// Compares the deterministic weight of the result at index 1 with the two results at the
        /// end of the list. Any difference is logged as an error.
        /// </summary>
        private void _checkTracer()
        {
            if (m_doneCases.Count >= 2)
            {
                TestResult testResult1 = m_doneCases[TRACER_TEMPLATE_INDEX];
                TestResult testResult2 = m_doneCases[m_doneCases.Count - 2];
                TestResult testResult3 = m_doneCases[m_doneCases.Count - 1];

                if (testResult2.NonNoiseWeight != testResult1.NonNoiseWeight)
                {
                    Debug.LogError("tracer failed, case1:" + testResult2.NonNoiseWeight + " original:" + testResult1.NonNoiseWeight);
                }

                if (testResult2.NonNoiseWeight != testResult3.NonNoiseWeight)
                {
                    Debug.LogError("tracer failed, case1:" + testResult2.NonNoiseWeight + " case2:" + testResult3.NonNoiseWeight);
                }
            }
        }

        /// <summary>
        /// Sums the god's card costs and skips Invalid cards, so an empty or all-Invalid case costs
        /// 0.
        /// </summary>
        private float _getActionsCost(List<SimAction> actions)
        {
            float actionCost = 0;

            foreach (SimAction action in actions)
            {
                if (action.Card != CardName.Invalid)
                {
                    actionCost += m_god.GetCardCost(action.Card);
                }
            }

            return actionCost;
        }

        /// <summary>
        /// Ranks by Weight, noise included. Because the comparison is strict, the earliest case
        /// wins ties. Null comes back when no case has been run.
        /// </summary>
        [CanBeNull]
        public TestResult GetResult(float skillLevel)
        {
            TestResult bestTest = null;

            for (int i = 0; i < m_doneCases.Count; i++)
            {
                TestResult testResult = m_doneCases[i];

                if (bestTest == null || testResult.Weight > bestTest.Weight)
                {
                    bestTest = testResult;
                }
            }

            return bestTest;
        }

        /// <summary>
        /// Moves each action's cast time out to when the whole case becomes affordable, then drops
        /// cases whose first cast is too late. Example: cost 7, magic 3 and manaRate 2 give 2
        /// seconds. With simTime 10 and SpawnDuration 1, a case is dropped once its first cast time
        /// reaches 9.
        /// </summary>
        public void AdjustTimesToCost(float magic, float manaRate, float simTime)
        {
            foreach (SimTestCase testCase in m_testCases)
            {
                float size = _timeTillAbleCast(testCase.Actions, magic, manaRate);

                foreach (SimAction action in testCase.Actions)
                {
                    action.CastTime = Mathf.Max(action.CastTime, size);
                }
            }

            // Walks backwards so that RemoveAt does not shift the cases still to be checked.
            for (int i = m_testCases.Count - 1; i >= 0; i--)
            {
                SimTestCase testCase = m_testCases[i];

                if (testCase.Actions[0].CastTime >= simTime - m_tactics.Data.SpawnDuration)
                    m_testCases.RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns the seconds until the magic pool covers the total cost, or 0 if it already does.
        /// A manaRate of 0 with a shortfall yields infinity, which makes AdjustTimesToCost drop the
        /// case.
        /// </summary>
        private float _timeTillAbleCast(List<SimAction> actions, float magic, float manaRate)
        {
            float cost = _getActionsCost(actions);
            if (cost <= magic)
                return 0;
            cost -= magic;

            return cost / manaRate;
        }


        /// <summary>
        /// Because of the Conditional attribute, calls to this method only take effect in builds
        /// that define FILE_LOG.
        /// </summary>
        [System.Diagnostics.Conditional("FILE_LOG")]
        private void _log(object o)
        {
            var log = AIBrain.Log;
        }
    }
}
