// Stand-in for the Unity engine's physics queries (PhysX): rays, sphere and box sweeps and overlaps, tested
// exactly against the world-space shapes of every enabled collider on an active GameObject, honouring layer
// masks and trigger interaction; hits come nearest first. Rigidbody keeps its values (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public partial struct RaycastHit
    {
        private Vector3 m_point;
        private Vector3 m_normal;
        private float m_distance;
        private Collider m_collider;

        public Vector3 point
        {
            get { return m_point; }
            set { m_point = value; }
        }

        public Vector3 normal
        {
            get { return m_normal; }
            set { m_normal = value; }
        }

        public float distance
        {
            get { return m_distance; }
            set { m_distance = value; }
        }

        public Collider collider
        {
            get { return m_collider; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                    return body.transform;
                return m_collider != null ? m_collider.transform : null;
            }
        }

        public Rigidbody rigidbody
        {
            get { return m_collider != null ? m_collider.attachedRigidbody : null; }
        }

        internal static RaycastHit Make(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            RaycastHit hit = new RaycastHit();
            hit.m_collider = collider;
            hit.m_point = point;
            hit.m_normal = normal;
            hit.m_distance = distance;
            return hit;
        }
    }

    public partial struct LayerMask
    {
        private int m_Mask;

        // Layer names by index (32 layers). The start may name the project's layers with SetLayerName.
        private static readonly string[] s_layerNames = CreateDefaultLayerNames();

        private static string[] CreateDefaultLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
                return -1;
            for (int i = 0; i < s_layerNames.Length; i++)
            {
                if (s_layerNames[i] == layerName)
                    return i;
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_layerNames.Length)
                return "";
            return s_layerNames[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null)
                return 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }

        // Stand-in only: names a layer (the project's tag manager), so that NameToLayer and GetMask find it.
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer < 0 || layer >= s_layerNames.Length)
                return;
            s_layerNames[layer] = layerName;
        }
    }

    public partial class Rigidbody
    {
        private float m_mass = 1f;
        private bool m_useGravity = true;
        private float m_angularDrag = 0.05f;
        private float m_maxAngularVelocity = 7f;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public float mass
        {
            get { return m_mass; }
            set { m_mass = value; }
        }

        public float drag { get; set; }

        public float angularDrag
        {
            get { return m_angularDrag; }
            set { m_angularDrag = value; }
        }

        public float maxAngularVelocity
        {
            get { return m_maxAngularVelocity; }
            set { m_maxAngularVelocity = value; }
        }

        public bool useGravity
        {
            get { return m_useGravity; }
            set { m_useGravity = value; }
        }

        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        // Changes the velocity as one physics step of the force would.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            velocity += VelocityChange(force, mode);
        }

        public void AddForce(float x, float y, float z)
        {
            AddForce(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddTorque(Vector3 torque)
        {
            AddTorque(torque, ForceMode.Force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic)
                return;
            Vector3 change = VelocityChange(torque, mode);
            Vector3 w = angularVelocity + change;
            if (w.magnitude > m_maxAngularVelocity)
                w = w.normalized * m_maxAngularVelocity;
            angularVelocity = w;
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }

        // A push away from the explosion (its centre lowered by upwardsModifier), fading linearly to the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 pos = transform.position;
            Vector3 centre = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 away = pos - centre;
            float distance = (pos - explosionPosition).magnitude;
            float falloff = 1f;
            if (explosionRadius > 0f)
            {
                if (distance > explosionRadius)
                    return;
                falloff = 1f - distance / explosionRadius;
            }
            Vector3 dir = away.sqrMagnitude > 1e-8f ? away.normalized : Vector3.up;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        public void Sleep()
        {
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public void WakeUp()
        {
        }

        private Vector3 VelocityChange(Vector3 amount, ForceMode mode)
        {
            float m = m_mass > 0f ? m_mass : 1f;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Impulse: return amount / m;
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Acceleration: return amount * dt;
                default: return amount * (dt / m);
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float separation { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }

        internal ContactPoint(Vector3 point, Vector3 normal, float separation, Collider thisCollider, Collider otherCollider)
            : this()
        {
            this.point = point;
            this.normal = normal;
            this.separation = separation;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }
    }

    // What OnCollisionEnter/Stay/Exit receive: the other collider and the contacts.
    public class Collision
    {
        private ContactPoint[] m_contacts;

        public Collision()
        {
            m_contacts = new ContactPoint[0];
        }

        public Collision(Collider other, Vector3 relativeVelocity, ContactPoint[] contacts)
        {
            collider = other;
            this.relativeVelocity = relativeVelocity;
            m_contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get; private set; }
        public Vector3 relativeVelocity { get; private set; }
        public Vector3 impulse { get; private set; }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public ContactPoint[] contacts
        {
            get { return m_contacts; }
        }

        public int contactCount
        {
            get { return m_contacts.Length; }
        }

        public ContactPoint GetContact(int index)
        {
            return m_contacts[index];
        }

        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_contacts.Length);
            Array.Copy(m_contacts, contacts, n);
            return n;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);
        private static bool s_queriesHitTriggers = true;
        private static readonly HashSet<long> s_ignoredLayerPairs = new HashSet<long>();

        public static Vector3 gravity
        {
            get { return s_gravity; }
            set { s_gravity = value; }
        }

        public static bool queriesHitTriggers
        {
            get { return s_queriesHitTriggers; }
            set { s_queriesHitTriggers = value; }
        }

        public static bool queriesHitBackfaces { get; set; }

        // ---- Raycast ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = RaycastHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction, true);
            if (hits.Count == 0)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyHits(RaycastHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction, false), results);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        // ---- SphereCast ----

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = SphereCastHits(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false);
            if (hits.Count == 0)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastHits(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyHits(SphereCastHits(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        }

        // ---- BoxCast ----

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = BoxCastHits(center, halfExtents, direction, orientation, maxDistance, layerMask, queryTriggerInteraction, false);
            if (hits.Count == 0)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo)
        {
            return BoxCast(center, halfExtents, direction, out hitInfo, Quaternion.identity);
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return BoxCast(center, halfExtents, direction, out hit, orientation, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction)
        {
            RaycastHit hit;
            return BoxCast(center, halfExtents, direction, out hit, Quaternion.identity);
        }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return BoxCastHits(center, halfExtents, direction, orientation, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        // ---- Overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphereList(position, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyColliders(OverlapSphereList(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphereList(position, radius, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapBoxList(center, halfExtents, orientation, layerMask, queryTriggerInteraction).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return OverlapBox(center, halfExtents, Quaternion.identity);
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CopyColliders(OverlapBoxList(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapBoxList(center, halfExtents, orientation, layerMask, queryTriggerInteraction).Count > 0;
        }

        // ---- Collision settings (kept; there is no simulation) ----

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            long key = LayerPairKey(layer1, layer2);
            if (ignore)
                s_ignoredLayerPairs.Add(key);
            else
                s_ignoredLayerPairs.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return s_ignoredLayerPairs.Contains(LayerPairKey(layer1, layer2));
        }

        private static long LayerPairKey(int a, int b)
        {
            int lo = Math.Min(a, b);
            int hi = Math.Max(a, b);
            return ((long)lo << 32) | (uint)hi;
        }

        // ---- Shared machinery ----

        private struct Candidate
        {
            public Collider Collider;
            public PhysicsShape Shape;
        }

        private static List<Candidate> Candidates(int layerMask, QueryTriggerInteraction qti)
        {
            bool hitTriggers = qti == QueryTriggerInteraction.Collide
                || (qti == QueryTriggerInteraction.UseGlobal && s_queriesHitTriggers);
            List<Candidate> list = new List<Candidate>();
            Collider[] colliders = Object.FindObjectsOfType<Collider>();
            foreach (Collider c in colliders)
            {
                if (c == null || !c.IsQueryable)
                    continue;
                if (c.isTrigger && !hitTriggers)
                    continue;
                int layer = c.gameObject.layer;
                if (((1 << layer) & layerMask) == 0)
                    continue;
                PhysicsShape shape;
                if (!c.TryGetShape(out shape))
                    continue;
                Candidate cand = new Candidate();
                cand.Collider = c;
                cand.Shape = shape;
                list.Add(cand);
            }
            return list;
        }

        private static List<RaycastHit> RaycastHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti, bool nearestOnly)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f)
                return hits;
            Vector3 dir = direction.normalized;
            foreach (Candidate c in Candidates(layerMask, qti))
            {
                float distance;
                Vector3 normal;
                if (c.Shape.Raycast(origin, dir, maxDistance, out distance, out normal))
                    hits.Add(RaycastHit.Make(c.Collider, origin + dir * distance, normal, distance));
            }
            return SortHits(hits, nearestOnly);
        }

        private static List<RaycastHit> SphereCastHits(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti, bool all)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f)
                return hits;
            Vector3 dir = direction.normalized;
            foreach (Candidate c in Candidates(layerMask, qti))
            {
                float distance;
                Vector3 point;
                Vector3 normal;
                bool startsInside;
                if (c.Shape.SphereCast(origin, radius, dir, maxDistance, out distance, out point, out normal, out startsInside))
                    hits.Add(RaycastHit.Make(c.Collider, point, normal, distance));
                else if (startsInside && all)
                    hits.Add(RaycastHit.Make(c.Collider, Vector3.zero, -dir, 0f));
            }
            return SortHits(hits, !all);
        }

        private static List<RaycastHit> BoxCastHits(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask, QueryTriggerInteraction qti, bool all)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f)
                return hits;
            Vector3 dir = direction.normalized;
            foreach (Candidate c in Candidates(layerMask, qti))
            {
                float distance;
                Vector3 point;
                Vector3 normal;
                bool startsInside;
                if (c.Shape.BoxCast(center, halfExtents, orientation, dir, maxDistance, out distance, out point, out normal, out startsInside))
                    hits.Add(RaycastHit.Make(c.Collider, point, normal, distance));
                else if (startsInside && all)
                    hits.Add(RaycastHit.Make(c.Collider, Vector3.zero, -dir, 0f));
            }
            return SortHits(hits, !all);
        }

        private static List<Collider> OverlapSphereList(Vector3 position, float radius, int layerMask, QueryTriggerInteraction qti)
        {
            List<Collider> result = new List<Collider>();
            foreach (Candidate c in Candidates(layerMask, qti))
            {
                if (c.Shape.OverlapsSphere(position, radius))
                    result.Add(c.Collider);
            }
            result.Sort((a, b) => (a.ClosestPoint(position) - position).sqrMagnitude.CompareTo((b.ClosestPoint(position) - position).sqrMagnitude));
            return result;
        }

        private static List<Collider> OverlapBoxList(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction qti)
        {
            List<Collider> result = new List<Collider>();
            foreach (Candidate c in Candidates(layerMask, qti))
            {
                if (c.Shape.OverlapsBox(center, orientation, halfExtents))
                    result.Add(c.Collider);
            }
            return result;
        }

        private static List<RaycastHit> SortHits(List<RaycastHit> hits, bool nearestOnly)
        {
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            if (nearestOnly && hits.Count > 1)
                hits.RemoveRange(1, hits.Count - 1);
            return hits;
        }

        private static int CopyHits(List<RaycastHit> hits, RaycastHit[] results)
        {
            if (results == null)
                return 0;
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++)
                results[i] = hits[i];
            return n;
        }

        private static int CopyColliders(List<Collider> colliders, Collider[] results)
        {
            if (results == null)
                return 0;
            int n = Math.Min(colliders.Count, results.Length);
            for (int i = 0; i < n; i++)
                results[i] = colliders[i];
            return n;
        }
    }
}
