// Stand-in for the Unity engine's physics queries (PhysX): rays, sphere and box sweeps and overlaps, tested
// exactly against the world-space shapes of every enabled collider on an active GameObject, honouring layer
// masks and trigger interaction; hits come nearest first. Each step sends the trigger messages of overlapping
// trigger colliders. Rigidbody keeps its values (no simulation).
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
    }

    public partial class Rigidbody
    {
        private float m_mass = 1f;
        private float m_maxAngularVelocity = 7f;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public float drag { get; set; }

        public float maxAngularVelocity
        {
            get { return m_maxAngularVelocity; }
            set { m_maxAngularVelocity = value; }
        }

        public bool isKinematic { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        // Changes the velocity as one physics step of the force would.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            // The velocity changes at once here, without waiting for a step; Unity stores added
            // forces and applies them when the next physics step runs.
            velocity += VelocityChange(force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic)
                return;
            // Torque goes through the same conversion as a linear force and is divided by mass.
            // Unity instead divides it by the body's inertia tensor, so the same torque can give a
            // different spin here.
            Vector3 change = VelocityChange(torque, mode);
            Vector3 w = angularVelocity + change;
            if (w.magnitude > m_maxAngularVelocity)
                w = w.normalized * m_maxAngularVelocity;
            angularVelocity = w;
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

        public ContactPoint[] contacts
        {
            get { return m_contacts; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);
        private static bool s_queriesHitTriggers = true;

        public static Vector3 gravity
        {
            get { return s_gravity; }
            set { s_gravity = value; }
        }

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

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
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

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastHits(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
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

        // ---- Trigger messages ----

        private static readonly HashSet<KeyValuePair<Collider, Collider>> s_triggerContacts = new HashSet<KeyValuePair<Collider, Collider>>();

        // One physics step's trigger messages, as PhysX sends them: a trigger collider and another collider that
        // overlap, one of the two with a Rigidbody, send OnTriggerEnter to the scripts of both GameObjects (each
        // given the other collider), OnTriggerStay on each later step, and OnTriggerExit once they part.
        internal static void SimulateTriggers()
        {
            var touching = new HashSet<KeyValuePair<Collider, Collider>>();
            List<Candidate> all = Candidates(~0, QueryTriggerInteraction.Collide);
            foreach (Candidate trigger in all)
            {
                if (!trigger.Collider.isTrigger)
                    continue;
                foreach (Candidate other in all)
                {
                    if (other.Collider == trigger.Collider || (other.Collider.isTrigger && touching.Contains(new KeyValuePair<Collider, Collider>(other.Collider, trigger.Collider))))
                        continue;
                    if (trigger.Collider.GetComponentInParent<Rigidbody>() == null && other.Collider.GetComponentInParent<Rigidbody>() == null)
                        continue;
                    if (trigger.Shape.Overlaps(other.Shape))
                        touching.Add(new KeyValuePair<Collider, Collider>(trigger.Collider, other.Collider));
                }
            }
            foreach (var pair in touching)
                TriggerMessage(pair, s_triggerContacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in s_triggerContacts)
            {
                if (!touching.Contains(pair))
                    TriggerMessage(pair, "OnTriggerExit");
            }
            s_triggerContacts.Clear();
            s_triggerContacts.UnionWith(touching);
        }

        private static void TriggerMessage(KeyValuePair<Collider, Collider> pair, string message)
        {
            if (pair.Key != null && pair.Value != null)
                pair.Key.gameObject.SendMessage(message, pair.Value, SendMessageOptions.DontRequireReceiver);
            if (pair.Key != null && pair.Value != null)
                pair.Value.gameObject.SendMessage(message, pair.Key, SendMessageOptions.DontRequireReceiver);
        }

        internal static void ResetTriggers()
        {
            s_triggerContacts.Clear();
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

        private static List<RaycastHit> SortHits(List<RaycastHit> hits, bool nearestOnly)
        {
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            if (nearestOnly && hits.Count > 1)
                hits.RemoveRange(1, hits.Count - 1);
            return hits;
        }
    }
}
