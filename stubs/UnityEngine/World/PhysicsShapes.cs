// Stand-in for the Unity engine's physics (PhysX): the world-space shapes of colliders and the exact
// geometric tests (ray, sphere sweep, box sweep, overlap) that Physics and Collider run on them.
using System;

namespace UnityEngine
{
    internal enum PhysicsShapeKind
    {
        Box,
        Sphere,
        Capsule
    }

    // One collider's shape in world space. Box: an oriented box (centre, rotation, half extents).
    // Sphere: centre and radius. Capsule: the segment PointA-PointB swept by Radius.
    internal struct PhysicsShape
    {
        public PhysicsShapeKind Kind;
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 HalfExtents;
        public float Radius;
        public Vector3 PointA;
        public Vector3 PointB;

        private const float Epsilon = 1e-6f;

        public static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 halfExtents)
        {
            PhysicsShape s = new PhysicsShape();
            s.Kind = PhysicsShapeKind.Box;
            s.Center = center;
            s.Rotation = rotation;
            s.HalfExtents = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z));
            return s;
        }

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.Kind = PhysicsShapeKind.Sphere;
            s.Center = center;
            s.Rotation = Quaternion.identity;
            s.Radius = Mathf.Abs(radius);
            return s;
        }

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.Kind = PhysicsShapeKind.Capsule;
            s.PointA = a;
            s.PointB = b;
            s.Center = (a + b) * 0.5f;
            s.Rotation = Quaternion.identity;
            s.Radius = Mathf.Abs(radius);
            return s;
        }

        // Radius of a sphere around Center that holds the whole shape.
        public float BoundingRadius
        {
            get
            {
                switch (Kind)
                {
                    case PhysicsShapeKind.Box: return HalfExtents.magnitude;
                    case PhysicsShapeKind.Sphere: return Radius;
                    default: return (PointB - PointA).magnitude * 0.5f + Radius;
                }
            }
        }

        public Bounds WorldBounds
        {
            get
            {
                switch (Kind)
                {
                    case PhysicsShapeKind.Box:
                    {
                        Vector3 ax = Rotation * new Vector3(HalfExtents.x, 0f, 0f);
                        Vector3 ay = Rotation * new Vector3(0f, HalfExtents.y, 0f);
                        Vector3 az = Rotation * new Vector3(0f, 0f, HalfExtents.z);
                        Vector3 ext = new Vector3(
                            Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                            Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                            Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                        return new Bounds(Center, ext * 2f);
                    }
                    case PhysicsShapeKind.Sphere:
                        return new Bounds(Center, Vector3.one * (Radius * 2f));
                    default:
                    {
                        Vector3 r = Vector3.one * Radius;
                        Bounds b = new Bounds(PointA, r * 2f);
                        b.Encapsulate(new Bounds(PointB, r * 2f));
                        return b;
                    }
                }
            }
        }

        // The point of the shape nearest to p (p itself when p is inside).
        public Vector3 ClosestPoint(Vector3 p)
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Box:
                {
                    Quaternion inv = Quaternion.Inverse(Rotation);
                    Vector3 local = inv * (p - Center);
                    Vector3 clamped = new Vector3(
                        Mathf.Clamp(local.x, -HalfExtents.x, HalfExtents.x),
                        Mathf.Clamp(local.y, -HalfExtents.y, HalfExtents.y),
                        Mathf.Clamp(local.z, -HalfExtents.z, HalfExtents.z));
                    return Center + Rotation * clamped;
                }
                case PhysicsShapeKind.Sphere:
                    return ClosestOnSphere(Center, Radius, p);
                default:
                    return ClosestOnSphere(ClosestOnSegment(PointA, PointB, p), Radius, p);
            }
        }

        public float DistanceTo(Vector3 p)
        {
            return (ClosestPoint(p) - p).magnitude;
        }

        public bool Contains(Vector3 p)
        {
            return DistanceTo(p) <= Epsilon;
        }

        // Outward surface normal at (or nearest to) a surface point p.
        public Vector3 NormalAt(Vector3 p)
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Box:
                {
                    Vector3 local = Quaternion.Inverse(Rotation) * (p - Center);
                    float dx = Mathf.Abs(Mathf.Abs(local.x) - HalfExtents.x);
                    float dy = Mathf.Abs(Mathf.Abs(local.y) - HalfExtents.y);
                    float dz = Mathf.Abs(Mathf.Abs(local.z) - HalfExtents.z);
                    Vector3 n;
                    if (dx <= dy && dx <= dz)
                        n = new Vector3(Mathf.Sign(local.x), 0f, 0f);
                    else if (dy <= dz)
                        n = new Vector3(0f, Mathf.Sign(local.y), 0f);
                    else
                        n = new Vector3(0f, 0f, Mathf.Sign(local.z));
                    return Rotation * n;
                }
                case PhysicsShapeKind.Sphere:
                    return SafeNormal(p - Center);
                default:
                    return SafeNormal(p - ClosestOnSegment(PointA, PointB, p));
            }
        }

        // Ray test: origin, normalized direction. A ray starting inside the shape does not hit it (as in Unity).
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (Contains(origin))
                return false;

            bool hit;
            switch (Kind)
            {
                case PhysicsShapeKind.Box:
                    hit = RayBox(origin, dir, out distance, out normal);
                    break;
                case PhysicsShapeKind.Sphere:
                    hit = RaySphere(origin, dir, Center, Radius, out distance);
                    if (hit)
                        normal = SafeNormal(origin + dir * distance - Center);
                    break;
                default:
                    hit = RayCapsule(origin, dir, out distance, out normal);
                    break;
            }
            return hit && distance >= 0f && distance <= maxDistance;
        }

        private bool RayBox(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(Rotation);
            Vector3 o = inv * (origin - Center);
            Vector3 d = inv * dir;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = -1;
            float axisSign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i];
                float di = d[i];
                float hi = HalfExtents[i];
                if (Mathf.Abs(di) < Epsilon)
                {
                    if (oi < -hi || oi > hi)
                        return false;
                    continue;
                }
                float t1 = (-hi - oi) / di;
                float t2 = (hi - oi) / di;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    axisSign = sign;
                }
                if (t2 < tMax)
                    tMax = t2;
                if (tMin > tMax)
                    return false;
            }
            if (axis < 0 || tMin < 0f)
                return false;
            Vector3 n = Vector3.zero;
            n[axis] = axisSign;
            normal = Rotation * n;
            distance = tMin;
            return true;
        }

        private bool RayCapsule(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            bool any = false;
            float t;
            if (RaySphere(origin, dir, PointA, Radius, out t) && t < distance)
            {
                distance = t;
                any = true;
            }
            if (RaySphere(origin, dir, PointB, Radius, out t) && t < distance)
            {
                distance = t;
                any = true;
            }

            // The cylinder between the two ends.
            Vector3 ba = PointB - PointA;
            float baba = Vector3.Dot(ba, ba);
            if (baba > Epsilon)
            {
                Vector3 oa = origin - PointA;
                float bard = Vector3.Dot(ba, dir);
                float baoa = Vector3.Dot(ba, oa);
                float rdoa = Vector3.Dot(dir, oa);
                float oaoa = Vector3.Dot(oa, oa);
                float a = baba - bard * bard;
                float b = baba * rdoa - baoa * bard;
                float c = baba * oaoa - baoa * baoa - Radius * Radius * baba;
                if (a > Epsilon)
                {
                    float h = b * b - a * c;
                    if (h >= 0f)
                    {
                        t = (-b - Mathf.Sqrt(h)) / a;
                        float y = baoa + t * bard;
                        if (t >= 0f && y > 0f && y < baba && t < distance)
                        {
                            distance = t;
                            any = true;
                        }
                    }
                }
            }
            if (any)
                normal = NormalAt(origin + dir * distance);
            return any;
        }

        // Does this shape overlap the given oriented box?
        // True when this shape and the other share a point.
        public bool Overlaps(PhysicsShape other)
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Sphere:
                    return other.DistanceTo(Center) <= Radius;
                case PhysicsShapeKind.Capsule:
                    return SegmentDistanceTo(other, PointA, PointB) <= Radius;
                default:
                    return other.OverlapsBox(Center, Rotation, HalfExtents);
            }
        }

        public bool OverlapsBox(Vector3 center, Quaternion rotation, Vector3 halfExtents)
        {
            PhysicsShape box = Box(center, rotation, halfExtents);
            switch (Kind)
            {
                case PhysicsShapeKind.Box:
                    return BoxesOverlap(this, box);
                case PhysicsShapeKind.Sphere:
                    return box.DistanceTo(Center) <= Radius;
                default:
                    return SegmentDistanceTo(box, PointA, PointB) <= Radius;
            }
        }

        // Smallest distance from the segment a-b to the shape (the distance is convex along the segment).
        private static float SegmentDistanceTo(PhysicsShape shape, Vector3 a, Vector3 b)
        {
            float lo = 0f;
            float hi = 1f;
            // Unity's physics gets the distance from a capsule segment to a box directly. Here a
            // ternary search over the segment finds it, with the end points checked as well, so
            // the overlap test near contact is only as precise as the 60 steps allow.
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3f;
                float m2 = hi - (hi - lo) / 3f;
                if (shape.DistanceTo(Vector3.Lerp(a, b, m1)) <= shape.DistanceTo(Vector3.Lerp(a, b, m2)))
                    hi = m2;
                else
                    lo = m1;
            }
            float best = shape.DistanceTo(Vector3.Lerp(a, b, (lo + hi) * 0.5f));
            return Mathf.Min(best, Mathf.Min(shape.DistanceTo(a), shape.DistanceTo(b)));
        }

        // Separating-axis test of two oriented boxes.
        private static bool BoxesOverlap(PhysicsShape a, PhysicsShape b)
        {
            Vector3[] axesA = { a.Rotation * Vector3.right, a.Rotation * Vector3.up, a.Rotation * Vector3.forward };
            Vector3[] axesB = { b.Rotation * Vector3.right, b.Rotation * Vector3.up, b.Rotation * Vector3.forward };
            Vector3 d = b.Center - a.Center;
            for (int i = 0; i < 3; i++)
            {
                if (Separated(axesA[i], d, a, axesA, b, axesB))
                    return false;
                if (Separated(axesB[i], d, a, axesA, b, axesB))
                    return false;
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 axis = Vector3.Cross(axesA[i], axesB[j]);
                    if (axis.sqrMagnitude < Epsilon)
                        continue;
                    if (Separated(axis.normalized, d, a, axesA, b, axesB))
                        return false;
                }
            }
            return true;
        }

        private static bool Separated(Vector3 axis, Vector3 d, PhysicsShape a, Vector3[] axesA, PhysicsShape b, Vector3[] axesB)
        {
            float ra = 0f;
            float rb = 0f;
            for (int i = 0; i < 3; i++)
            {
                ra += a.HalfExtents[i] * Mathf.Abs(Vector3.Dot(axesA[i], axis));
                rb += b.HalfExtents[i] * Mathf.Abs(Vector3.Dot(axesB[i], axis));
            }
            return Mathf.Abs(Vector3.Dot(d, axis)) > ra + rb;
        }

        // Sweeps a sphere from origin along dir (normalized). Returns false when the sphere overlaps the shape at
        // the start (startsInside set) or never touches it within maxDistance.
        public bool SphereCast(Vector3 origin, float radius, Vector3 dir, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool startsInside)
        {
            distance = 0f;
            point = Vector3.zero;
            normal = Vector3.zero;
            startsInside = DistanceTo(origin) <= radius;
            if (startsInside)
                return false;

            float lo;
            float hi;
            if (!SweepRange(origin, dir, maxDistance, radius, out lo, out hi))
                return false;

            // The distance from the moving centre to the shape is convex in t: find its minimum, then the first
            // crossing of the radius before it.
            float a = lo;
            float b = hi;
            // Unity's sphere sweep computes the contact distance directly. Here a ternary search
            // finds the nearest approach, and a bisection then finds the first crossing of the
            // radius, so the reported distance carries the small error these iteration counts
            // leave.
            for (int i = 0; i < 80; i++)
            {
                float m1 = a + (b - a) / 3f;
                float m2 = b - (b - a) / 3f;
                if (DistanceTo(origin + dir * m1) <= DistanceTo(origin + dir * m2))
                    b = m2;
                else
                    a = m1;
            }
            float tBest = (a + b) * 0.5f;
            if (DistanceTo(origin + dir * tBest) > radius)
                return false;

            float outside = lo;
            float inside = tBest;
            if (DistanceTo(origin + dir * outside) <= radius)
                inside = outside;
            else
            {
                for (int i = 0; i < 60; i++)
                {
                    float mid = (outside + inside) * 0.5f;
                    if (DistanceTo(origin + dir * mid) <= radius)
                        inside = mid;
                    else
                        outside = mid;
                }
            }
            distance = inside;
            Vector3 centre = origin + dir * distance;
            point = ClosestPoint(centre);
            normal = SafeNormal(centre - point);
            if (normal == Vector3.zero)
                normal = -dir;
            return true;
        }

        // Sweeps an oriented box from center along dir (normalized).
        public bool BoxCast(Vector3 center, Vector3 halfExtents, Quaternion orientation, Vector3 dir, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool startsInside)
        {
            distance = 0f;
            point = Vector3.zero;
            normal = Vector3.zero;
            startsInside = OverlapsBox(center, orientation, halfExtents);
            if (startsInside)
                return false;

            float lo;
            float hi;
            if (!SweepRange(center, dir, maxDistance, halfExtents.magnitude, out lo, out hi))
                return false;

            // Boxes placed one thickness apart along the direction cover the whole swept volume.
            float thickness = 0f;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = Vector3.zero;
                axis[i] = 1f;
                thickness += 2f * Mathf.Abs(halfExtents[i]) * Mathf.Abs(Vector3.Dot(orientation * axis, dir));
            }
            float step = thickness * 0.99f;
            float span = hi - lo;
            if (step <= 1e-4f || span / step > 20000f)
                step = Mathf.Max(span / 20000f, 1e-4f);

            float previous = lo;
            float found = -1f;
            // Unity sweeps the box in one query. Here copies of the box are tested at steps of
            // just under its thickness along dir, with at most 20000 steps over the span, and the
            // first overlapping step is then refined by 50 bisections. The distance is therefore
            // approximate.
            for (float t = lo; ; t += step)
            {
                float tt = Mathf.Min(t, hi);
                if (OverlapsBox(center + dir * tt, orientation, halfExtents))
                {
                    found = tt;
                    break;
                }
                previous = tt;
                if (tt >= hi)
                    break;
            }
            if (found < 0f)
                return false;
            float outside = previous;
            float inside = found;
            if (inside > outside)
            {
                for (int i = 0; i < 50; i++)
                {
                    float mid = (outside + inside) * 0.5f;
                    if (OverlapsBox(center + dir * mid, orientation, halfExtents))
                        inside = mid;
                    else
                        outside = mid;
                }
            }
            distance = inside;
            Vector3 c = center + dir * distance;
            point = ClosestPoint(c);
            normal = SafeNormal(NormalAt(point));
            if (Vector3.Dot(normal, dir) > 0f)
                normal = -dir;
            return true;
        }

        // The part [lo, hi] of [0, maxDistance] where a body of the given radius moving along dir can reach the shape.
        private bool SweepRange(Vector3 origin, Vector3 dir, float maxDistance, float radius, out float lo, out float hi)
        {
            float reach = BoundingRadius + radius;
            float along = Vector3.Dot(Center - origin, dir);
            Vector3 closest = origin + dir * along;
            if ((Center - closest).sqrMagnitude > reach * reach)
            {
                lo = hi = 0f;
                return false;
            }
            lo = Mathf.Max(0f, along - reach);
            hi = along + reach;
            if (!float.IsInfinity(maxDistance))
                hi = Mathf.Min(hi, maxDistance);
            return hi >= lo;
        }

        private static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float distance)
        {
            distance = 0f;
            Vector3 oc = origin - center;
            float b = Vector3.Dot(oc, dir);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float disc = b * b - c;
            if (disc < 0f)
                return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f)
                return false;
            distance = t;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < Epsilon)
                return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        private static Vector3 ClosestOnSphere(Vector3 center, float radius, Vector3 p)
        {
            Vector3 d = p - center;
            float len = d.magnitude;
            if (len <= radius)
                return p;
            return center + d * (radius / len);
        }

        private static Vector3 SafeNormal(Vector3 v)
        {
            float len = v.magnitude;
            if (len < Epsilon)
                return Vector3.zero;
            return v / len;
        }
    }
}
