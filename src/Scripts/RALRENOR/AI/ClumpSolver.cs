/*
 * Finds where entities of one or two gods cluster most, using a 40 by 40 grid of scores centred on
 * grid cell (0,0). Reset gathers the matching entities and adds each one's capped health to every
 * cell within the radius. GetClumpPos returns the world position of the highest-scoring cell,
 * optionally reweighted. Solve also returns that cell's score scaled by 1/400. Reset must run
 * first, since the other methods read the grid and map it fills.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR.AI
{
    public class ClumpSolver
    {
        /// <summary>
        /// Scales a cell score so that 400 points give a weight of 1. For example, four entities
        /// that each add the 100 cap reach 400.
        /// </summary>
        private const float NORMALIZE_HP_COUNT = 1 / 400f;
        private const int MAP_SIZE = 40;
        private AITactics m_tactics;
        private EntityType m_entityType;
        private Func<TestEntity, bool> m_filter;
        private VectorI2Comparer m_vectorI2Comparer;
        private AIMapData m_aiMap;

        /// <summary>
        /// A null entity filter is replaced by one that accepts every entity. god2 is optional, and
        /// its entities score into the same grid.
        /// </summary>
        public void Reset(AITactics tactics, float radius, EntityType entityType, Func<TestEntity, bool> entityFilter,
            [NotNull] IGod god1, IGod god2 = null)
        {
            if (tactics == null)
            {
                throw new ArgumentNullException("tactics");
            }

            if (god1 == null)
            {
                throw new ArgumentNullException("god1");
            }
            m_tactics = tactics;

            m_aiMap = m_tactics.GetAIMap();
            m_entityType = entityType;
            m_filter = entityFilter ?? (entity => true);

            m_gods.Clear();
            m_gods.Add(god1);

            if (god2 != null)
            {
                m_gods.Add(god2);
            }

            _solve(radius);
        }

        public void Solve(out Vector3 pos, out float weight)
        {
            pos = GetClumpPos();
            VectorI2 gridPos = _getGridPos(pos);
            // Converts the chosen world position back to a grid cell, and shifts it by half the
            // map to index the score array.
            weight = _weight(gridPos + new VectorI2(MAP_SIZE / 2, MAP_SIZE / 2));
        }

        private float _weight(VectorI2 key)
        {
            return _weight(key.X, key.Y);
        }

        private float _weight(int x, int y)
        {
            return m_counts[x + y * MAP_SIZE] * NORMALIZE_HP_COUNT;
        }

        /// <summary>
        /// Keeps the first cell with the highest score, scanning x-major, so ties go to the lowest
        /// x and then the lowest y. Because scores start from float.MinValue, a cell is returned
        /// even when every score is zero: array cell (0,0), which is grid cell (-20,-20). weightMod
        /// multiplies each score by a factor taken from the cell's world position.
        /// </summary>
        public Vector3 GetClumpPos(Func<Vector3, float> weightMod = null)
        {
            float mostWeight = float.MinValue;
            int bestX = 0;
            int bestY = 0;

            for (int x = 0; x < MAP_SIZE; x++)
            {
                for (int y = 0; y < MAP_SIZE; y++)
                {
                    float weight = _weight(x, y);

                    if (weightMod != null)
                    {
                        Vector3 pos = _getWorldPos(x - MAP_SIZE / 2, y - MAP_SIZE / 2);
                        weight *= weightMod(pos);
                    }

                    if (weight > mostWeight)
                    {
                        mostWeight = weight;
                        bestX = x;
                        bestY = y;
                    }
                }
            }

            return _getWorldPos(bestX - MAP_SIZE / 2, bestY - MAP_SIZE / 2);
        }

        private void _solve(float radius)
        {
            float[] counts = m_counts;
            Array.Clear(counts, 0, counts.Length);

            m_tactics.GetEntities(m_gods[0], m_entityType, m_filter, ref m_entityList);

            if (m_gods.Count > 1)
            {
                m_tactics.AddEntities(m_gods[1], m_entityType, m_filter, ref m_entityList);
            }

            for (int i = 0; i < m_entityList.Count; i++)
            {
                TestEntity entity = m_entityList[i];
                VectorI2 origGrid = _getGridPos(entity.GetPos());

                // The loop treats the truncated radius as a count of cells around the entity's
                // cell, so radius 2.5 visits offsets -2 to 2. The distance test then keeps only
                // cells whose world position lies within radius on the XZ plane.
                for (int xMod = (int)-radius; xMod <= radius; xMod++)
                {
                    for (int yMod = (int)-radius; yMod <= radius; yMod++)
                    {
                        VectorI2 grid = origGrid + new VectorI2(xMod, yMod);
                        Vector3 gridWorldPos = m_aiMap.GridToWorld(grid);

                        if (entity.GetPos().WithinDistanceXZ(gridWorldPos, radius))
                        {
                            int gridIdx = grid.X + MAP_SIZE / 2;
                            int gridIdy = grid.Y + MAP_SIZE / 2;

                            if (gridIdx >= 0 && gridIdx < MAP_SIZE &&
                                gridIdy >= 0 && gridIdy < MAP_SIZE)
                            {
                                // Each entity adds its health plus 10, capped at 100, so 50 health
                                // adds 60. Cells outside the 40 by 40 grid are skipped.
                                counts[gridIdx + gridIdy * MAP_SIZE] += Mathf.Min(entity.Health + 10, 100);
                            }
                        }
                    }
                }
            }
        }

        private VectorI2 _getGridPos(Vector3 pos)
        {
            return m_aiMap.WorldToGrid(pos);
        }

        private Vector3 _getWorldPos(int x, int y)
        {
            return m_aiMap.GridToWorld(x, y);
        }

        /// <summary>
        /// A flat array indexed x + y * MAP_SIZE, with both coordinates offset by MAP_SIZE / 2 from
        /// grid coordinates.
        /// </summary>
        private float[] m_counts = new float[MAP_SIZE * MAP_SIZE];
        private List<IGod> m_gods = new List<IGod>(2);
        private List<TestEntity> m_entityList = new List<TestEntity>(128);
    }
}
