// Stand-in for the Unity engine: UnityEngine.Vector3, a 3D vector of floats, as Unity documents it.
using System;
using Newtonsoft.Json;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 3D float vector with component arithmetic, dot and cross products, lengths and angles, and
    /// normalization that gives zero for lengths up to 1e-5. It also moves a vector stepwise toward
    /// a target, where RotateTowards falls back to MoveTowards for nearly parallel or near-zero
    /// vectors. Unlike Unity's Vector3, it defines no Slerp, LerpUnclamped, SmoothDamp, Project,
    /// ProjectOnPlane, Reflect or ClampMagnitude, so calls to them don't compile against it.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Vector3 : IEquatable<Vector3>, IFormattable
    {
        public const float kEpsilon = 0.00001F;
        public const float kEpsilonNormalSqrt = 1e-15F;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
                }
            }
        }

        public void Set(float newX, float newY, float newZ)
        {
            x = newX;
            y = newY;
            z = newZ;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float toX = target.x - current.x;
            float toY = target.y - current.y;
            float toZ = target.z - current.z;
            float sqdist = toX * toX + toY * toY + toZ * toZ;
            if (sqdist == 0 || (maxDistanceDelta >= 0 && sqdist <= maxDistanceDelta * maxDistanceDelta))
            {
                return target;
            }
            float dist = (float)Math.Sqrt(sqdist);
            return new Vector3(current.x + toX / dist * maxDistanceDelta,
                current.y + toY / dist * maxDistanceDelta,
                current.z + toZ / dist * maxDistanceDelta);
        }

        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float currentMag = current.magnitude;
            float targetMag = target.magnitude;
            if (currentMag > kEpsilon && targetMag > kEpsilon)
            {
                Vector3 currentNorm = current / currentMag;
                Vector3 targetNorm = target / targetMag;
                float dot = Dot(currentNorm, targetNorm);
                if (dot > 1F - kEpsilon)
                {
                    return MoveTowards(current, target, maxMagnitudeDelta);
                }
                if (dot < -1F + kEpsilon)
                {
                    Vector3 axis = OrthoNormalVector(currentNorm);
                    Vector3 rotatedOpposite = RotateAround(currentNorm, axis, maxRadiansDelta);
                    return rotatedOpposite * ClampedMove(currentMag, targetMag, maxMagnitudeDelta);
                }
                float angle = (float)Math.Acos(Mathf.Clamp(dot, -1F, 1F));
                Vector3 rotAxis = Normalize(Cross(currentNorm, targetNorm));
                Vector3 rotated = RotateAround(currentNorm, rotAxis, Math.Min(maxRadiansDelta, angle));
                return rotated * ClampedMove(currentMag, targetMag, maxMagnitudeDelta);
            }
            return MoveTowards(current, target, maxMagnitudeDelta);
        }

        private static float ClampedMove(float lhs, float rhs, float clampedDelta)
        {
            float delta = rhs - lhs;
            if (delta > 0.0F)
            {
                return lhs + Math.Min(delta, clampedDelta);
            }
            return lhs - Math.Min(-delta, clampedDelta);
        }

        // Rodrigues' rotation of v about the unit axis by angle radians.
        private static Vector3 RotateAround(Vector3 v, Vector3 axis, float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            return v * c + Cross(axis, v) * s + axis * (Dot(axis, v) * (1F - c));
        }

        // A unit vector perpendicular to n.
        internal static Vector3 OrthoNormalVector(Vector3 n)
        {
            const float k1OverSqrt2 = 0.7071067811865475244008443621048490F;
            Vector3 res;
            if (Math.Abs(n.z) > k1OverSqrt2)
            {
                float a = n.y * n.y + n.z * n.z;
                float k = 1.0F / (float)Math.Sqrt(a);
                res = new Vector3(0, -n.z * k, n.y * k);
            }
            else
            {
                float a = n.x * n.x + n.y * n.y;
                float k = 1.0F / (float)Math.Sqrt(a);
                res = new Vector3(-n.y * k, n.x * k, 0);
            }
            return res;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public void Scale(Vector3 scale)
        {
            x *= scale.x;
            y *= scale.y;
            z *= scale.z;
        }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(
                lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.x * rhs.y - lhs.y * rhs.x);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        }

        public override bool Equals(object other)
        {
            if (!(other is Vector3))
            {
                return false;
            }
            return Equals((Vector3)other);
        }

        public bool Equals(Vector3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public static Vector3 Normalize(Vector3 value)
        {
            float mag = Magnitude(value);
            if (mag > kEpsilon)
            {
                return value / mag;
            }
            return zero;
        }

        public void Normalize()
        {
            float mag = Magnitude(this);
            if (mag > kEpsilon)
            {
                this = this / mag;
            }
            else
            {
                this = zero;
            }
        }

        public Vector3 normalized
        {
            get { return Normalize(this); }
        }

        public static float Dot(Vector3 lhs, Vector3 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        }

        // The unsigned angle in degrees between from and to.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (denominator < kEpsilonNormalSqrt)
            {
                return 0F;
            }
            float dot = Mathf.Clamp(Dot(from, to) / denominator, -1F, 1F);
            return (float)Math.Acos(dot) * Mathf.Rad2Deg;
        }

        // The angle in degrees from from to to, signed by the side of axis.
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float unsignedAngle = Angle(from, to);
            float crossX = from.y * to.z - from.z * to.y;
            float crossY = from.z * to.x - from.x * to.z;
            float crossZ = from.x * to.y - from.y * to.x;
            float sign = Mathf.Sign(axis.x * crossX + axis.y * crossY + axis.z * crossZ);
            return unsignedAngle * sign;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float diffX = a.x - b.x;
            float diffY = a.y - b.y;
            float diffZ = a.z - b.z;
            return (float)Math.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
        }

        public static float Magnitude(Vector3 vector)
        {
            return (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public static float SqrMagnitude(Vector3 vector)
        {
            return vector.x * vector.x + vector.y * vector.y + vector.z * vector.z;
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public static Vector3 Min(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(Mathf.Min(lhs.x, rhs.x), Mathf.Min(lhs.y, rhs.y), Mathf.Min(lhs.z, rhs.z));
        }

        public static Vector3 Max(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(Mathf.Max(lhs.x, rhs.x), Mathf.Max(lhs.y, rhs.y), Mathf.Max(lhs.z, rhs.z));
        }

        private static readonly Vector3 s_zero = new Vector3(0F, 0F, 0F);
        private static readonly Vector3 s_one = new Vector3(1F, 1F, 1F);
        private static readonly Vector3 s_up = new Vector3(0F, 1F, 0F);
        private static readonly Vector3 s_down = new Vector3(0F, -1F, 0F);
        private static readonly Vector3 s_left = new Vector3(-1F, 0F, 0F);
        private static readonly Vector3 s_right = new Vector3(1F, 0F, 0F);
        private static readonly Vector3 s_forward = new Vector3(0F, 0F, 1F);
        private static readonly Vector3 s_back = new Vector3(0F, 0F, -1F);

        public static Vector3 zero { get { return s_zero; } }
        public static Vector3 one { get { return s_one; } }
        public static Vector3 forward { get { return s_forward; } }
        public static Vector3 back { get { return s_back; } }
        public static Vector3 up { get { return s_up; } }
        public static Vector3 down { get { return s_down; } }
        public static Vector3 left { get { return s_left; } }
        public static Vector3 right { get { return s_right; } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        // Equal when the vectors are closer than 1e-5 apart.
        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            float diffX = lhs.x - rhs.x;
            float diffY = lhs.y - rhs.y;
            float diffZ = lhs.z - rhs.z;
            float sqrmag = diffX * diffX + diffY * diffY + diffZ * diffZ;
            return sqrmag < kEpsilon * kEpsilon;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return string.Format("({0}, {1}, {2})", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider));
        }
    }
}
