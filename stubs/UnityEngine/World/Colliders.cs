// Stand-in for the Unity engine's collider components: each gives its shape in world space from its
// transform (position, rotation, lossy scale), which Physics queries test exactly.
using System;

namespace UnityEngine
{
    public partial class Collider
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isTrigger { get; set; }

        // World-space axis-aligned bounds of the shape.
        public Bounds bounds
        {
            get
            {
                PhysicsShape shape;
                if (TryGetShape(out shape))
                    return shape.WorldBounds;
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            PhysicsShape shape;
            if (!TryGetShape(out shape))
                return false;
            Vector3 dir = ray.direction.normalized;
            float distance;
            Vector3 normal;
            if (!shape.Raycast(ray.origin, dir, maxDistance, out distance, out normal))
                return false;
            hitInfo = RaycastHit.Make(this, ray.origin + dir * distance, normal, distance);
            return true;
        }

        // True when the collider takes part in queries: enabled, on an active GameObject.
        internal bool IsQueryable
        {
            get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// A collider whose type does not override this has no shape here, so bounds gives a
        /// zero-size box at its position and Raycast never reports a hit on it. In Unity, each
        /// built-in collider type, such as a TerrainCollider, has geometry of its own.
        /// </summary>
        internal virtual bool TryGetShape(out PhysicsShape shape)
        {
            shape = PhysicsShape.Sphere(transform.position, 0f);
            return false;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }

    public partial class BoxCollider
    {
        private Vector3 m_size = Vector3.one;

        public Vector3 center { get; set; }

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Transform t = transform;
            shape = PhysicsShape.Box(t.TransformPoint(center), t.rotation, Scale(m_size * 0.5f, t.lossyScale));
            return true;
        }
    }

    public partial class SphereCollider
    {
        private float m_radius = 0.5f;

        public Vector3 center { get; set; }

        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Transform t = transform;
            shape = PhysicsShape.Sphere(t.TransformPoint(center), m_radius * MaxAbs(t.lossyScale));
            return true;
        }
    }

    public partial class CapsuleCollider
    {
        private float m_radius = 0.5f;
        private float m_height = 2f;
        private int m_direction = 1;

        public Vector3 center { get; set; }

        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        public float height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        // The axis of the capsule: 0 = X, 1 = Y, 2 = Z (local).
        public int direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            int dir = Mathf.Clamp(m_direction, 0, 2);
            Vector3 localAxis = Vector3.zero;
            localAxis[dir] = 1f;
            float axisScale = Mathf.Abs(scale[dir]);
            float radiusScale = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (i != dir)
                    radiusScale = Mathf.Max(radiusScale, Mathf.Abs(scale[i]));
            }
            float worldRadius = m_radius * radiusScale;
            float half = Mathf.Max(0f, m_height * axisScale * 0.5f - worldRadius);
            Vector3 worldCenter = t.TransformPoint(center);
            Vector3 axis = t.rotation * localAxis;
            shape = PhysicsShape.Capsule(worldCenter - axis * half, worldCenter + axis * half, worldRadius);
            return true;
        }
    }

    public partial class MeshCollider
    {
        public Mesh sharedMesh { get; set; }

        // Tested by the mesh's bounds, as an oriented box in the collider's transform.
        internal override bool TryGetShape(out PhysicsShape shape)
        {
            Transform t = transform;
            if (sharedMesh == null)
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    shape = PhysicsShape.Box(t.position, t.rotation, Vector3.zero);
                    return false;
                }
                sharedMesh = filter.sharedMesh;
            }
            Bounds b = sharedMesh.bounds;
            // Unity's MeshCollider tests the mesh's triangles, or their convex hull when convex is
            // set. Here only the oriented bounds box counts, so a ray can hit empty space inside a
            // hollow or concave mesh.
            shape = PhysicsShape.Box(t.TransformPoint(b.center), t.rotation, Scale(b.extents, t.lossyScale));
            return true;
        }
    }
}
