/*
 * Wraps an AIMapData asset in a scene component: grid-to-world conversion, world-to-grid
 * conversion and grid-point lists are forwarded to that asset. It adds navmesh-edge detection and
 * an editor test-point setup. The static EditorTactics is set through SetTactics and shared by
 * every instance and by the nested ITestPointGetter classes. TestData.TestPointType picks one of
 * those getters to produce points, and some getters locate a scene AIMap with FindObjectOfType.
 * CommonData is loaded from Resources when unassigned, and OnValidate also loads AIMapData by ID.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace RALRENOR.AI
{
    /// <summary>
    /// This makes up the grid over heightmapdata and also contains functions related to obtaining specific points
    /// on the grid.
    /// </summary>
    public class AIMap : MonoBehaviour
    {
        /// <summary>
        /// ! Be careful about using this ONLY if it is in the editor.
        /// </summary>
        public static AITactics EditorTactics;

        /// <summary>
        /// Every grid conversion and grid-point query below is forwarded to this asset, so it must
        /// be assigned, or found by OnValidate, before they are called.
        /// </summary>
        public AIMapData AIMapData;
        public IGod God;

        public int GridCount => AIMapData.GridCount;

        public AIMapCommonData CommonData;

        [InlineEditor]
        public AIMapTestData TestData;

        public string ID="Undead";
        public IAIActionList ActionList { get; set; }

        public AITacticsData TacticsData
        {
            get
            {
                if (!CommonData)
                    return null;
                return CommonData.TacticsData;
            }
        }

        public Vector3[] DebugPath;

        /// <summary>
        /// Convert world point to grid point
        /// </summary>
        [InlineButton(nameof(_convertToGrid))]
        public Vector3 WorldPoint;

        public VectorI2 GridPoint;

        /// <summary>
        /// Run by the Odin inline button beside WorldPoint; with GridSize 0.5 and no offset, a
        /// WorldPoint of (1.3, 0, -1.3) becomes GridPoint (3, -3).
        /// </summary>
        private void _convertToGrid()
        {
            GridPoint = WorldToGrid(WorldPoint);
        }

        public void Awake()
        {
            // Load CommonData (Sirenix doesn't save this in AIMapData.assets)
            if (CommonData == null)
            {
                CommonData = Resources.Load<AIMapCommonData>("AIMapCommonData");
            }
        }

        /// <summary>
        /// The static field means the last call wins for every AIMap and all nested point getters;
        /// a null argument throws before the shared field changes.
        /// </summary>
        public void SetTactics([NotNull] AITactics tactics)
        {
            if (tactics == null)
            {
                throw new System.ArgumentNullException(nameof(tactics));
            }
            EditorTactics = tactics;
        }

        public void OnValidate()
        {
            // Load CommonData (Sirenix doesn't save this in AIMapData.assets)
            if (CommonData == null)
            {
                CommonData = Resources.Load<AIMapCommonData>("AIMapCommonData");
            }
            // With the default ID this loads the Resources asset named UndeadMapData; if none
            // exists, AIMapData stays null.
            if (!AIMapData)
            {
                var aitacticsData = Resources.Load<AIMapData>(ID + "MapData");
                AIMapData = aitacticsData;
            }
        }

        [Button]
        private void ClearCache()
        {
            EditorTactics.ClearAllCaches();
        }

        /// <summary>
        /// Gets all the test points specific to the current ITestPointGetter type.
        /// </summary>
        [NotNull]
        private List<Vector3> _getTestPoints(IGod god)
        {
            // NumPoints records the getter's count before the spawn filter below, so the inspector
            // can show more points than are returned.
            if (TestData.TestPointType != null)
            {
                var points = TestData.TestPointType.GetPoints(god);

                TestData.NumPoints = points.Count;

                if (TestData.DrawBothSidesPoints)
                {
                    return points;
                }
                else
                {
                    // When only one side is drawn, points are kept only where
                    // EditorTactics.CanSpawnAtPos accepts them for the given god.
                    return points.Where(p => EditorTactics.CanSpawnAtPos(god, p)).ToList();
                }
            }

            return new List<Vector3>();
        }

        /// <summary>
        /// Get the points base on navmesh edges
        /// </summary>
        public List<Vector3> GetNavEdgePoints(IGroundTester groundTester)
        {
            // Casts a one-unit navmesh ray from each grounded grid point along +X, -X, +Z and -Z.
            // NavMesh.Raycast returns true when the ray meets a navmesh boundary before its end,
            // and hit.position is that boundary point.
            var points = GetAllWorldGridPoints(groundTester);
            var navEdgePoints = new List<Vector3>();

            var allDoubleGridDir = new[] {Vector3.right, Vector3.left, Vector3.forward, Vector3.back};

            foreach (var point in points)
            { 
                for (var d = 0; d < allDoubleGridDir.Length; d++)
                {
                    var dir = allDoubleGridDir[d];

                    var pathingMask = PathUtil.FilterSmallWalkable;
                    // Hits within 0.1 units of an already kept point are dropped; the Exists scan
                    // is linear, so total cost grows with the square of the edge-point count.
                    if (NavMesh.Raycast(point, point + dir, out var hit, pathingMask) && !navEdgePoints.Exists(p2 => Vector3.Distance(hit.position, p2) < 0.1f)) // maintain unique edges
                        navEdgePoints.Add(hit.position);
                }
            }

            return navEdgePoints;
        }

        /// <summary>
        /// Utility function, will return all the world grid points surrounding the map with a radii of GridCount.
        /// </summary>
        public List<Vector3> GetAllWorldGridPoints(IGroundTester groundTester)
        {
            // Returns AIMapData's cached list itself, so a caller that changes it changes what
            // later calls get.
            return AIMapData.GetAllWorldGridPoints(groundTester);
        }

        /// <summary>
        /// Utility function, will return all the world grid points surrounding the map with a radii of GridCount.
        /// </summary>
        public List<VectorI2> GetAllGridPoints(IGroundTester groundTester)
        {
            return AIMapData.GetAllGridPoints(groundTester);
        }

        public Vector3 GridToWorld(VectorI2 gridPos)
        {
            return GridToWorld(gridPos.X, gridPos.Y);
        }

        /// <summary>
        /// Converts grid position to world position
        /// </summary>
        public Vector3 GridToWorld(int i, int j)
        {
            return AIMapData.GridToWorld(i, j);
        }

        /// <summary>
        /// Converts a world position to a grid position
        /// </summary>
        public VectorI2 WorldToGrid(Vector3 worldPos)
        {
            return AIMapData.WorldToGrid(worldPos);
        }

        /// <summary>
        /// Each getter below reads the static EditorTactics, so SetTactics must have run first.
        /// </summary>
        public class SpawnableFlmpPointGetter : ITestPointGetter
        {
            public List<Vector3> GetPoints(IGod god)
            {
                return EditorTactics.GetAllSpawnableFlmp(god);
            }
        }

        public class FlmpPointGetter : ITestPointGetter
        {
            public List<Vector3> GetPoints(IGod god)
            {
                return EditorTactics.GetAllFlmp(god);
            }
        }

        public class AllPointGetter : ITestPointGetter
        {
            public List<Vector3> GetPoints(IGod god)
            {
                // EditorTactics serves as the ground tester; FindObjectOfType picks an active
                // AIMap in the scene, not necessarily the one whose TestData holds this getter.
                return Object.FindObjectOfType<AIMap>().GetAllWorldGridPoints(EditorTactics);
            }
        }

        public class DebugListPointGetter : ITestPointGetter
        {
            [ValueDropdown(nameof(m_pointTypes))]
            public string PointType;

            private string[] m_pointTypes
            {
                get
                {
                    // Fills the inspector dropdown with the DebugStore keys that hold
                    // List<Vector3> values, adding a placeholder entry when there are none.
                    var keys = AITactics.DebugStore.GetKeys<List<Vector3>>();
                    if (keys.Count == 0)
                        keys.Add("<empty>");

                    return keys.ToArray();
                }
            }

            public List<Vector3> GetPoints(IGod god)
            {
                // When the store returns null for PointType, an empty list is returned instead.
                return AITactics.DebugStore.GetObject<List<Vector3>>(PointType) ?? new List<Vector3>();
            }
        }

        public class SafeDistPointGetter : ITestPointGetter
        {
            public float Distance;

            public List<Vector3> GetPoints(IGod god)
            {
                return EditorTactics.GetAllNecroPoints(god);
            }
        }

        public class NavEdgePointGetter : ITestPointGetter
        {
            public List<Vector3> GetPoints(IGod god)
            {
                return Object.FindObjectOfType<AIMap>().GetNavEdgePoints(EditorTactics);
            }
        }

        public class SinglePointGetter : ITestPointGetter
        {
            public Vector2 TestPoint;

            public List<Vector3> GetPoints(IGod god)
            {
                // The float components are truncated toward zero, so TestPoint (2.7, -1.7) selects
                // grid cell (2, -1); the world point then goes through ToGroundOrInitial.
                var pos = Object.FindObjectOfType<AIMap>().GridToWorld((int) TestPoint.x, (int) TestPoint.y);
                pos = EditorTactics.ToGroundOrInitial(pos);
                return new List<Vector3> {pos};
            }
        }
    }
}
