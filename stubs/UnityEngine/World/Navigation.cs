// Stand-in for the Unity engine's navigation (UnityEngine.AI, Recast/Detour): the walkable ground is the set of
// registered NavMesh surfaces, each a flat horizontal rectangle (the x/z extent of its bounds at the height of
// its centre) of one area. Points are sampled onto the nearest surface, rays walk across the surfaces, paths are
// straight lines between the two ends, and agents move straight toward their destination at their speed.
// With no surface registered, every point counts as on the mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        private int m_areaMask;
        private bool m_areaMaskSet;

        public int agentTypeID { get; set; }

        // All areas unless set.
        public int areaMask
        {
            get { return m_areaMaskSet ? m_areaMask : NavMesh.AllAreas; }
            set
            {
                m_areaMask = value;
                m_areaMaskSet = true;
            }
        }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
    }

    // Navigation data: a walkable surface. Stand-in: the surface is the flat top of sourceBounds at its centre height.
    public class NavMeshData : Object
    {
        public NavMeshData()
        {
        }

        // Stand-in only: a surface covering the given bounds, of the given area (0 = Walkable).
        public NavMeshData(Bounds sourceBounds, int area = 0)
        {
            this.sourceBounds = sourceBounds;
            this.area = area;
        }

        public Bounds sourceBounds { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }

        // Stand-in only: the navigation area index of the whole surface.
        public int area { get; set; }
    }

    public struct NavMeshDataInstance
    {
        internal NavMesh.Surface Surface;

        public Object owner { get; set; }
    }

    public class NavMeshPath
    {
        private Vector3[] m_corners = new Vector3[0];

        public NavMeshPath()
        {
            status = NavMeshPathStatus.PathInvalid;
        }

        public Vector3[] corners
        {
            get { return (Vector3[])m_corners.Clone(); }
        }

        public NavMeshPathStatus status { get; internal set; }

        internal Vector3[] CornersNoCopy
        {
            get { return m_corners; }
        }

        internal void Set(Vector3[] corners, NavMeshPathStatus pathStatus)
        {
            m_corners = corners ?? new Vector3[0];
            status = pathStatus;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // A registered walkable surface: a horizontal rectangle at height Y.
        internal class Surface
        {
            public float MinX;
            public float MaxX;
            public float MinZ;
            public float MaxZ;
            public float Y;
            public int Area;

            public bool ContainsXZ(Vector3 p)
            {
                const float eps = 1e-4f;
                return p.x >= MinX - eps && p.x <= MaxX + eps && p.z >= MinZ - eps && p.z <= MaxZ + eps;
            }

            public Vector3 Closest(Vector3 p)
            {
                return new Vector3(Mathf.Clamp(p.x, MinX, MaxX), Y, Mathf.Clamp(p.z, MinZ, MaxZ));
            }
        }

        private static readonly List<Surface> s_surfaces = new List<Surface>();
        private static readonly string[] s_areaNames = CreateDefaultAreaNames();
        private static readonly List<KeyValuePair<int, string>> s_agentTypes = new List<KeyValuePair<int, string>>
        {
            new KeyValuePair<int, string>(0, "Humanoid")
        };

        private static string[] CreateDefaultAreaNames()
        {
            string[] names = new string[32];
            names[0] = "Walkable";
            names[1] = "Not Walkable";
            names[2] = "Jump";
            return names;
        }

        // ---- Surfaces ----

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (navMeshData == null)
                return new NavMeshDataInstance();
            return AddNavMeshData(navMeshData, navMeshData.position, navMeshData.rotation);
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData, Vector3 position, Quaternion rotation)
        {
            NavMeshDataInstance instance = new NavMeshDataInstance();
            if (navMeshData == null)
                return instance;
            Bounds b = navMeshData.sourceBounds;
            // The rotation argument and NavMeshData.rotation are ignored here, unlike Unity, which
            // applies the rotation to the navigation data; a rotated instance is still an
            // axis-aligned rectangle in this stub.
            Vector3 centre = b.center + position;
            Surface s = new Surface();
            s.MinX = centre.x - b.extents.x;
            s.MaxX = centre.x + b.extents.x;
            s.MinZ = centre.z - b.extents.z;
            s.MaxZ = centre.z + b.extents.z;
            s.Y = centre.y;
            s.Area = navMeshData.area;
            s_surfaces.Add(s);
            instance.Surface = s;
            instance.owner = navMeshData;
            return instance;
        }

        public static void RemoveAllNavMeshData()
        {
            s_surfaces.Clear();
        }

        // ---- Areas and agent types ----

        public static int GetAreaFromName(string areaName)
        {
            for (int i = 0; i < s_areaNames.Length; i++)
            {
                if (s_areaNames[i] != null && s_areaNames[i] == areaName)
                    return i;
            }
            return -1;
        }

        // Stand-in only: names a navigation area (the project's navigation settings).
        public static void SetAreaName(int areaIndex, string areaName)
        {
            if (areaIndex >= 0 && areaIndex < s_areaNames.Length)
                s_areaNames[areaIndex] = areaName;
        }

        public static int GetSettingsCount()
        {
            return s_agentTypes.Count;
        }

        public static NavMeshBuildSettings GetSettingsByIndex(int index)
        {
            NavMeshBuildSettings settings = new NavMeshBuildSettings();
            if (index < 0 || index >= s_agentTypes.Count)
            {
                settings.agentTypeID = -1;
                return settings;
            }
            return MakeSettings(s_agentTypes[index].Key);
        }

        public static string GetSettingsNameFromID(int agentTypeID)
        {
            foreach (KeyValuePair<int, string> pair in s_agentTypes)
            {
                if (pair.Key == agentTypeID)
                    return pair.Value;
            }
            return null;
        }

        // Stand-in only: declares an agent type (the project's navigation settings), or renames it.
        public static void SetAgentType(int agentTypeID, string agentTypeName)
        {
            for (int i = 0; i < s_agentTypes.Count; i++)
            {
                if (s_agentTypes[i].Key == agentTypeID)
                {
                    s_agentTypes[i] = new KeyValuePair<int, string>(agentTypeID, agentTypeName);
                    return;
                }
            }
            s_agentTypes.Add(new KeyValuePair<int, string>(agentTypeID, agentTypeName));
        }

        private static NavMeshBuildSettings MakeSettings(int agentTypeID)
        {
            NavMeshBuildSettings settings = new NavMeshBuildSettings();
            settings.agentTypeID = agentTypeID;
            // Every agent type gets these same fixed values, which match Unity's default Humanoid
            // settings; Unity instead returns the radius, height, slope and climb configured for
            // each agent type.
            settings.agentRadius = 0.5f;
            settings.agentHeight = 2f;
            settings.agentSlope = 45f;
            settings.agentClimb = 0.75f;
            return settings;
        }

        // ---- Queries ----

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            // With no surface registered, this stub reports a hit at the source itself and returns
            // true; Unity returns false when there is no navigation mesh to sample.
            if (s_surfaces.Count == 0)
            {
                hit = MakeHit(sourcePosition, 0f, 1, true);
                return true;
            }
            Surface surface;
            Vector3 point;
            if (!Nearest(sourcePosition, areaMask, out surface, out point))
            {
                hit = MakeHit(new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), float.PositiveInfinity, 0, false);
                return false;
            }
            float distance = (point - sourcePosition).magnitude;
            if (distance > maxDistance)
            {
                hit = MakeHit(new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), float.PositiveInfinity, 0, false);
                return false;
            }
            hit = MakeHit(point, distance, 1 << surface.Area, true);
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            return SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);
        }

        // Walks from source toward target over the surfaces; true when an edge stops the walk before the target.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            if (s_surfaces.Count == 0)
            {
                hit = MakeHit(targetPosition, (targetPosition - sourcePosition).magnitude, 1, false);
                return false;
            }
            Surface current;
            Vector3 start;
            if (!Nearest(sourcePosition, areaMask, out current, out start))
            {
                hit = MakeHit(sourcePosition, 0f, 0, true);
                return true;
            }
            if (!current.ContainsXZ(sourcePosition))
            {
                // The source is off the mesh.
                hit = MakeHit(start, 0f, 1 << current.Area, true);
                return true;
            }

            Vector3 from = new Vector3(sourcePosition.x, current.Y, sourcePosition.z);
            Vector3 delta = new Vector3(targetPosition.x - from.x, 0f, targetPosition.z - from.z);
            float t = 0f;
            float travelled = 0f;
            Vector3 pos = from;
            for (int guard = 0; guard < 64; guard++)
            {
                float exitT;
                Vector3 outward;
                ExitOf(current, from, delta, t, out exitT, out outward);
                if (exitT >= 1f)
                {
                    Vector3 end = new Vector3(targetPosition.x, current.Y, targetPosition.z);
                    travelled += (end - pos).magnitude;
                    hit = MakeHit(end, travelled, 1 << current.Area, false);
                    return false;
                }
                Vector3 exit = from + delta * exitT;
                exit.y = current.Y;
                travelled += (exit - pos).magnitude;
                pos = exit;

                // Continue on a neighbouring surface that holds a point just past the edge.
                Vector3 beyond = from + delta * Mathf.Min(1f, exitT + 1e-4f);
                Surface next = null;
                foreach (Surface s in s_surfaces)
                {
                    if (s != current && (areaMask & (1 << s.Area)) != 0 && s.ContainsXZ(beyond))
                    {
                        next = s;
                        break;
                    }
                }
                if (next == null)
                {
                    hit = MakeHit(exit, travelled, 1 << current.Area, true);
                    NavMeshHit h = hit;
                    h.normal = -outward;
                    hit = h;
                    return true;
                }
                current = next;
                t = exitT;
            }
            hit = MakeHit(pos, travelled, 1 << current.Area, true);
            return true;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, NavMeshQueryFilter filter)
        {
            return Raycast(sourcePosition, targetPosition, out hit, filter.areaMask);
        }

        // The nearest point on the boundary of the surface under (or nearest to) the source.
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit();
            Surface surface;
            Vector3 point;
            if (!Nearest(sourcePosition, areaMask, out surface, out point))
                return false;
            float dxMin = point.x - surface.MinX;
            float dxMax = surface.MaxX - point.x;
            float dzMin = point.z - surface.MinZ;
            float dzMax = surface.MaxZ - point.z;
            float best = Mathf.Min(Mathf.Min(dxMin, dxMax), Mathf.Min(dzMin, dzMax));
            Vector3 edge = point;
            Vector3 normal;
            if (best == dxMin)
            {
                edge.x = surface.MinX;
                normal = Vector3.right;
            }
            else if (best == dxMax)
            {
                edge.x = surface.MaxX;
                normal = Vector3.left;
            }
            else if (best == dzMin)
            {
                edge.z = surface.MinZ;
                normal = Vector3.forward;
            }
            else
            {
                edge.z = surface.MaxZ;
                normal = Vector3.back;
            }
            hit = MakeHit(edge, (edge - sourcePosition).magnitude, 1 << surface.Area, true);
            NavMeshHit h = hit;
            h.normal = normal;
            hit = h;
            return true;
        }

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, NavMeshQueryFilter filter)
        {
            return FindClosestEdge(sourcePosition, out hit, filter.areaMask);
        }

        // A straight two-corner path between the two ends placed on the mesh; partial when the target is off it.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null)
                return false;
            // With no surface registered, this stub returns a complete straight path; Unity
            // returns false and leaves the path invalid when no navigation mesh is loaded.
            if (s_surfaces.Count == 0)
            {
                path.Set(new Vector3[] { sourcePosition, targetPosition }, NavMeshPathStatus.PathComplete);
                return true;
            }
            Surface startSurface;
            Vector3 start;
            Surface endSurface;
            Vector3 end;
            if (!Nearest(sourcePosition, areaMask, out startSurface, out start)
                || !Nearest(targetPosition, areaMask, out endSurface, out end))
            {
                path.Set(new Vector3[0], NavMeshPathStatus.PathInvalid);
                return false;
            }
            // Unlike Unity, which routes around unwalkable gaps and corners, the path here is only
            // ever the two sampled ends, even when they lie on separate, unconnected surfaces. Its
            // single segment can therefore cross ground that Raycast would report as blocked.
            NavMeshPathStatus status = endSurface.ContainsXZ(targetPosition) ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            path.Set(new Vector3[] { start, end }, status);
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
        {
            return CalculatePath(sourcePosition, targetPosition, filter.areaMask, path);
        }

        // ---- Helpers ----

        private static NavMeshHit MakeHit(Vector3 position, float distance, int mask, bool hit)
        {
            NavMeshHit h = new NavMeshHit();
            h.position = position;
            h.normal = Vector3.up;
            h.distance = distance;
            h.mask = mask;
            h.hit = hit;
            return h;
        }

        private static bool Nearest(Vector3 p, int areaMask, out Surface surface, out Vector3 point)
        {
            surface = null;
            point = p;
            float best = float.PositiveInfinity;
            foreach (Surface s in s_surfaces)
            {
                if ((areaMask & (1 << s.Area)) == 0)
                    continue;
                Vector3 q = s.Closest(p);
                float d = (q - p).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    surface = s;
                    point = q;
                }
            }
            return surface != null;
        }

        // Where (as a fraction of delta, after tStart) the segment from + delta*t leaves the surface's rectangle.
        private static void ExitOf(Surface s, Vector3 from, Vector3 delta, float tStart, out float exitT, out Vector3 outward)
        {
            exitT = float.PositiveInfinity;
            outward = Vector3.zero;
            if (delta.x > 0f)
            {
                float t = (s.MaxX - from.x) / delta.x;
                if (t < exitT) { exitT = t; outward = Vector3.right; }
            }
            else if (delta.x < 0f)
            {
                float t = (s.MinX - from.x) / delta.x;
                if (t < exitT) { exitT = t; outward = Vector3.left; }
            }
            if (delta.z > 0f)
            {
                float t = (s.MaxZ - from.z) / delta.z;
                if (t < exitT) { exitT = t; outward = Vector3.forward; }
            }
            else if (delta.z < 0f)
            {
                float t = (s.MinZ - from.z) / delta.z;
                if (t < exitT) { exitT = t; outward = Vector3.back; }
            }
            if (exitT < tStart)
                exitT = tStart;
        }
    }

    // An agent moves straight along its path's corners at its speed (its Update is called each frame),
    // stops within stoppingDistance of the end, and turns toward its motion when updateRotation is set.
    public class NavMeshAgent : Behaviour
    {
        private float m_speed = 3.5f;
        private float m_angularSpeed = 120f;
        private float m_radius = 0.5f;
        private int m_areaMask = NavMesh.AllAreas;
        private int m_avoidancePriority = 50;
        private bool m_updatePosition = true;
        private bool m_updateRotation = true;
        private bool m_isStopped;
        private NavMeshPath m_path = new NavMeshPath();
        private int m_nextCorner;
        private bool m_hasPath;
        private Vector3 m_destination;
        private Vector3 m_velocity;
        private Vector3 m_nextPosition;
        private bool m_nextPositionSet;

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public float angularSpeed
        {
            get { return m_angularSpeed; }
            set { m_angularSpeed = value; }
        }

        public float stoppingDistance { get; set; }

        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        public int agentTypeID { get; set; }

        public int areaMask
        {
            get { return m_areaMask; }
            set { m_areaMask = value; }
        }

        public int avoidancePriority
        {
            get { return m_avoidancePriority; }
            set { m_avoidancePriority = value; }
        }

        public bool updatePosition
        {
            get { return m_updatePosition; }
            set
            {
                if (value && !m_updatePosition)
                    transform.position = nextPosition;
                m_updatePosition = value;
            }
        }

        public bool updateRotation
        {
            get { return m_updateRotation; }
            set { m_updateRotation = value; }
        }

        public bool isStopped
        {
            get { return m_isStopped; }
            set { m_isStopped = value; }
        }

        // Paths are computed at once.
        public bool pathPending
        {
            // Unity may compute a path over later frames and report true here until the path is
            // ready; in this stub SetDestination finishes at once, so a wait for pathPending to
            // clear ends immediately.
            get { return false; }
        }

        public bool hasPath
        {
            get { return m_hasPath; }
        }

        public Vector3 nextPosition
        {
            get { return m_nextPositionSet ? m_nextPosition : transform.position; }
            set
            {
                m_nextPosition = value;
                m_nextPositionSet = true;
                if (m_updatePosition)
                    transform.position = value;
            }
        }

        public Vector3 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        public Vector3 steeringTarget
        {
            get
            {
                Vector3[] corners = m_path.CornersNoCopy;
                if (!m_hasPath || corners.Length == 0)
                    return nextPosition;
                return corners[Mathf.Min(m_nextCorner, corners.Length - 1)];
            }
        }

        public float remainingDistance
        {
            get
            {
                if (!m_hasPath)
                    return 0f;
                Vector3[] corners = m_path.CornersNoCopy;
                float total = 0f;
                Vector3 from = nextPosition;
                for (int i = m_nextCorner; i < corners.Length; i++)
                {
                    total += (corners[i] - from).magnitude;
                    from = corners[i];
                }
                return total;
            }
        }

        public NavMeshPath path
        {
            get
            {
                NavMeshPath copy = new NavMeshPath();
                if (m_hasPath)
                {
                    Vector3[] corners = m_path.CornersNoCopy;
                    List<Vector3> rest = new List<Vector3>();
                    rest.Add(nextPosition);
                    for (int i = m_nextCorner; i < corners.Length; i++)
                        rest.Add(corners[i]);
                    copy.Set(rest.ToArray(), m_path.status);
                }
                return copy;
            }
            set { SetPath(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            NavMeshPath p = new NavMeshPath();
            if (!NavMesh.CalculatePath(nextPosition, target, m_areaMask, p))
                return false;
            return SetPath(p);
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(nextPosition, targetPosition, m_areaMask, path);
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.CornersNoCopy.Length == 0)
            {
                ResetPath();
                return false;
            }
            Vector3[] corners = path.corners;
            m_path = new NavMeshPath();
            m_path.Set(corners, path.status);
            m_destination = corners[corners.Length - 1];
            m_nextCorner = corners.Length > 1 ? 1 : 0;
            m_hasPath = true;
            // A path assigned successfully resumes the agent's movement.
            m_isStopped = false;
            return true;
        }

        public void ResetPath()
        {
            m_path = new NavMeshPath();
            m_hasPath = false;
            m_nextCorner = 0;
            m_velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            ResetPath();
            m_nextPosition = newPosition;
            m_nextPositionSet = true;
            transform.position = newPosition;
            // Unity's Warp returns false when the new position is not near the navigation mesh;
            // this stub never checks the mesh, always returns true, and leaves the agent wherever
            // it is put.
            return true;
        }

        // Called each frame by the engine's frame loop, like a MonoBehaviour's Update.
        private void Update()
        {
            Step(Time.deltaTime);
        }

        internal void Step(float deltaTime)
        {
            if (!m_hasPath || m_isStopped || deltaTime <= 0f)
            {
                m_velocity = Vector3.zero;
                return;
            }
            Vector3[] corners = m_path.CornersNoCopy;
            Vector3 pos = nextPosition;
            // The agent moves at full speed from its first step and halts at once at the end.
            // Unity accelerates and brakes by the agent's acceleration and steers around other
            // agents by avoidance priority; this stub models neither.
            float budget = m_speed * deltaTime;
            Vector3 start = pos;

            if (remainingDistance <= stoppingDistance)
            {
                Arrive(pos);
                return;
            }
            while (budget > 0f && m_nextCorner < corners.Length)
            {
                Vector3 corner = corners[m_nextCorner];
                Vector3 to = corner - pos;
                float d = to.magnitude;
                // Do not go past the point at stoppingDistance from the end.
                float leftAfterCorner = 0f;
                for (int i = m_nextCorner + 1; i < corners.Length; i++)
                    leftAfterCorner += (corners[i] - corners[i - 1]).magnitude;
                float limit = Mathf.Max(0f, d + leftAfterCorner - stoppingDistance);
                float move = Mathf.Min(budget, Mathf.Min(d, limit));
                if (d > 1e-6f)
                    pos += to * (move / d);
                budget -= move;
                if (move >= d - 1e-6f)
                    m_nextCorner++;
                if (limit <= move + 1e-6f)
                    break;
                if (move <= 0f)
                    break;
            }

            Vector3 travelled = pos - start;
            m_velocity = travelled / deltaTime;
            m_nextPosition = pos;
            m_nextPositionSet = true;
            if (m_updatePosition)
                transform.position = pos;
            if (m_updateRotation)
            {
                Vector3 flat = new Vector3(travelled.x, 0f, travelled.z);
                if (flat.sqrMagnitude > 1e-10f)
                {
                    Quaternion want = Quaternion.LookRotation(flat.normalized, Vector3.up);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, want, m_angularSpeed * deltaTime);
                }
            }
            if (remainingDistance <= stoppingDistance + 1e-5f)
                Arrive(pos);
        }

        // At the end: stays on the path (as Unity keeps hasPath) but no longer moves.
        private void Arrive(Vector3 pos)
        {
            m_velocity = Vector3.zero;
            Vector3[] corners = m_path.CornersNoCopy;
            if (stoppingDistance <= 0f || (corners.Length > 0 && (corners[corners.Length - 1] - pos).magnitude <= 1e-4f))
                m_nextCorner = corners.Length;
        }
    }
}

namespace UnityEngine.Experimental.AI
{
}
