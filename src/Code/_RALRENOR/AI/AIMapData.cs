/*
 * Defines a square grid on the XZ plane with cell size GridSize, origin GridOffset and indices
 * from -GridCount to GridCount on each axis. It converts between grid indices and world positions
 * and builds cached lists of the nodes a ground tester can place. Awake and OnValidate derive
 * m_invGridSize and MaxPosError through _init, and WorldToGrid and WorldToGridF read that
 * reciprocal.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using RALRENOR.Pathfinding;
using UnityEngine;

namespace RALRENOR.AI
{
    public class AIMapData : ScriptableObject
    {
        public Faction Faction;
        public bool AlwaysUpdateGrid = false;

        /// <summary>
        /// Must be positive, since _init takes its reciprocal.
        /// </summary>
        [ValidateInput(nameof(_greaterThanZero))]
        public float GridSize = 0.5f;

        public Vector2 GridOffset = Vector2.zero;
        /// <summary>
        /// Half-width in cells: GridCount 15 spans indices -15 to 15, which is 31 per axis and up
        /// to 961 points.
        /// </summary>
        public int GridCount = 15;

        public AIMapCommonData CommonData;
        public AIMapTestData TestData;

        public StatusEffect MapStatusEffect;

        /// <summary>
        /// Grid count of the last build, used to tell whether the caches are stale; NonSerialized,
        /// so it and the lists below are not saved in the asset.
        /// </summary>
        [NonSerialized]
        private int m_lastCount = 0;

        [NonSerialized]
        private List<Vector3> m_worldPoints = new List<Vector3>();

        [NonSerialized]
        private List<VectorI2> m_gridPoints = new List<VectorI2>();

        /// <summary>
        /// Reciprocal of GridSize cached by _init; the initial 2 matches the default GridSize 0.5.
        /// </summary>
        [NonSerialized]
        private float m_invGridSize = 2;

        private bool _greaterThanZero(float value)
        {
            return value > 0;
        }

        /// <summary>
        /// Half the cell diagonal, the largest XZ distance between a position and the node
        /// WorldToGrid rounds it to; GridSize 0.5 gives about 0.354.
        /// </summary>
        public float MaxPosError { get; private set; }

        public string MapDataID
        {
            get
            {
                if (Faction == Faction.Demon)
                    return "DemonMapAIData";
                else if (Faction == Faction.Human)
                    return "HumanMapAIData";
                else if (Faction == Faction.Undead)
                    return "UndeadMapAIData";

                return null;
            }
        }

        public string FilePathAndName
        {
            get { return "Assets/_RALRENOR/AI/Resources/" + MapDataID + ".txt"; }
        }

        public void Awake()
        {
            _init();
        }

        private void _init()
        {
            // Called from both Awake and OnValidate so the derived values follow GridSize after
            // load or inspector edits.
            m_invGridSize = 1 / GridSize;
            MaxPosError = new Vector2(GridSize * 0.5f, GridSize * 0.5f).magnitude;
        }

        public void OnValidate()
        {
            _init();
        }

        /// <summary>
        /// Utility function, will return all the world grid points surrounding the map with a radii of GridCount.
        /// </summary>
        public List<Vector3> GetAllWorldGridPoints(IGroundTester groundTester)
        {
            // Rebuilds only when GridCount changed since the last build or AlwaysUpdateGrid is
            // set; the groundTester is not part of this check, so a different tester later gets
            // the earlier result.
            if (m_lastCount != GridCount || AlwaysUpdateGrid)
            {
                m_lastCount = GridCount;
                m_worldPoints = new List<Vector3>();
                m_gridPoints = new List<VectorI2>();

                Vector3 gridO = new Vector3(GridOffset.x, 0, GridOffset.y);
                for (int i = -GridCount; i <= GridCount; i++)
                {
                    for (int j = -GridCount; j <= GridCount; j++)
                    {
                        var point = _gridToWorld(i, j, gridO);
                        var pointOrNull = groundTester.ToGround(point);

                        // Points the tester cannot ground are skipped, so m_worldPoints and
                        // m_gridPoints stay the same length with matching indices.
                        if (pointOrNull.HasValue)
                        {
                            point = pointOrNull.Value;

                            m_worldPoints.Add(point);
                            m_gridPoints.Add(new VectorI2(i, j));
                        }
                    }
                }
            }

            return m_worldPoints;
        }

        /// <summary>
        /// Utility function, will return all the world grid points surrounding the map with a radii of GridCount.
        /// </summary>
        public List<VectorI2> GetAllGridPoints(IGroundTester groundTester)
        {
            // Zeroing m_lastCount forces the rebuild below whenever GridCount is nonzero.
            if (m_gridPoints == null || m_gridPoints.Count == 0 || AlwaysUpdateGrid)
            {
                m_lastCount = 0;
                GetAllWorldGridPoints(groundTester);
            }

            return m_gridPoints;
        }

        public Vector3 GridToWorld(VectorI2 worldPos)
        {
            return GridToWorld(worldPos.X, worldPos.Y);
        }

        /// <summary>
        /// Converts grid position to world position
        /// </summary>
        public Vector3 GridToWorld(int i, int j)
        {
            var gridO = new Vector3(GridOffset.x, 0, GridOffset.y);
            return new Vector3(i * GridSize, 0f, j * GridSize) + gridO;
        }

        public float GridToWorldX(int i)
        {
            return GridOffset.x + i * GridSize;
        }

        public float GridToWorldZ(int j)
        {
            return GridOffset.y + j * GridSize;
        }

        /// <summary>
        /// Converts grid position to world position
        /// </summary>
        private Vector3 _gridToWorld(int i, int j, Vector3 gridO)
        {
            return new Vector3(i * GridSize, 0f, j * GridSize) + gridO;
        }

        /// <summary>
        /// Takes any world position and converts it to a grid position which is then converted back to a world position.
        /// </summary>
        public Vector3 RoundToWorld(Vector3 worldPos)
        {
            // Snaps to the nearest node and drops height: with GridSize 0.5 and no offset, (1.3,
            // 5, -0.2) maps to cell (3, 0) and returns (1.5, 0, 0).
            var gridPos = WorldToGrid(worldPos);
            worldPos = GridToWorld(gridPos);

            return worldPos;
        }

        /// <summary>
        /// Converts a world position to a grid position
        /// </summary>
        public VectorI2 WorldToGrid(Vector3 worldPos)
        {
            worldPos.x -= GridOffset.x;
            worldPos.z -= GridOffset.y;
            // Adding ±0.5 before the truncating cast rounds half away from zero: 1.3 gives 2.6 +
            // 0.5 = 3.1, so 3, and -1.3 gives -3.1, so -3.
            int x = (int) (worldPos.x * m_invGridSize + (worldPos.x >= 0 ? 0.5f : -0.5f));
            int y = (int) (worldPos.z * m_invGridSize + (worldPos.z >= 0 ? 0.5f : -0.5f));

            return new VectorI2(x, y);
        }

        /// <summary>
        /// Converts a world position to a grid position
        /// </summary>
        public VectorI2 WorldToGrid(Vector3 worldPos, float gridSize)
        {
            worldPos.x -= GridOffset.x;
            worldPos.z -= GridOffset.y;
            // Same rounding with a caller-supplied cell size but the asset's GridOffset; gridSize
            // 2 maps x = 3 to 1.5 + 0.5 = 2.
            float invGrid = 1 / gridSize;
            int x = (int) (worldPos.x * invGrid + (worldPos.x >= 0 ? 0.5f : -0.5f));
            int y = (int) (worldPos.z * invGrid + (worldPos.z >= 0 ? 0.5f : -0.5f));

            return new VectorI2(x, y);
        }

        /// <summary>
        /// Converts a world position to a grid position, but without rounding into a float
        /// </summary>
        public Vector2 WorldToGridF(Vector3 worldPos)
        {
            worldPos.x -= GridOffset.x;
            worldPos.z -= GridOffset.y;
            // Fractional cell coordinates, for example x = 1.3 with GridSize 0.5 gives 2.6.
            float x = worldPos.x * m_invGridSize;
            float y = worldPos.z * m_invGridSize;

            return new Vector2(x, y);
        }
    }
}
