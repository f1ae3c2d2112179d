// Stand-in for the Unity engine: UnityEngine.Quaternion, rotations, as Unity documents them. Euler angles are in
// degrees and applied in Unity's order: z about the z axis, then x about the x axis, then y about the y axis.
using System;
using Newtonsoft.Json;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001F;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        private static readonly Quaternion s_identity = new Quaternion(0F, 0F, 0F, 1F);

        public static Quaternion identity
        {
            get { return s_identity; }
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        // Rotates the point by the rotation.
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2F;
            float y2 = rotation.y * 2F;
            float z2 = rotation.z * 2F;
            float xx = rotation.x * x2;
            float yy = rotation.y * y2;
            float zz = rotation.z * z2;
            float xy = rotation.x * y2;
            float xz = rotation.x * z2;
            float yz = rotation.y * z2;
            float wx = rotation.w * x2;
            float wy = rotation.w * y2;
            float wz = rotation.w * z2;

            Vector3 res;
            res.x = (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
            res.y = (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z;
            res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z;
            return res;
        }

        private static bool IsEqualUsingDot(float dot)
        {
            return dot > 1.0f - kEpsilon;
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        // The angle in degrees between two rotations.
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1.0F);
            return IsEqualUsingDot(dot) ? 0.0f : (float)Math.Acos(dot) * 2.0F * Mathf.Rad2Deg;
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return FromEulerRadians(x * Mathf.Deg2Rad, y * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        private static Quaternion FromEulerRadians(float ex, float ey, float ez)
        {
            float hx = ex * 0.5f;
            float hy = ey * 0.5f;
            float hz = ez * 0.5f;
            Quaternion qx = new Quaternion((float)Math.Sin(hx), 0F, 0F, (float)Math.Cos(hx));
            Quaternion qy = new Quaternion(0F, (float)Math.Sin(hy), 0F, (float)Math.Cos(hy));
            Quaternion qz = new Quaternion(0F, 0F, (float)Math.Sin(hz), (float)Math.Cos(hz));
            // z first, then x, then y (each about the fixed axes).
            return qy * qx * qz;
        }

        public Vector3 eulerAngles
        {
            get { return MakePositive(ToEulerRadians(this) * Mathf.Rad2Deg); }
            set { this = Euler(value); }
        }

        private static Vector3 ToEulerRadians(Quaternion q)
        {
            // Elements of the rotation matrix R = Ry * Rx * Rz.
            float xx = q.x * q.x;
            float yy = q.y * q.y;
            float zz = q.z * q.z;
            float xy = q.x * q.y;
            float xz = q.x * q.z;
            float yz = q.y * q.z;
            float wx = q.w * q.x;
            float wy = q.w * q.y;
            float wz = q.w * q.z;
            float sqrLen = xx + yy + zz + q.w * q.w;
            float s = sqrLen > 0F ? 2F / sqrLen : 0F;

            float m00 = 1F - s * (yy + zz);
            float m02 = s * (xz + wy);
            float m10 = s * (xy + wz);
            float m11 = 1F - s * (xx + zz);
            float m12 = s * (yz - wx);
            float m20 = s * (xz - wy);
            float m22 = 1F - s * (xx + yy);

            double cosX = Math.Sqrt((double)m10 * m10 + (double)m11 * m11);
            float ex = (float)Math.Atan2(-m12, cosX);
            float ey;
            float ez;
            if (cosX > 0.00001)
            {
                ey = (float)Math.Atan2(m02, m22);
                ez = (float)Math.Atan2(m10, m11);
            }
            else
            {
                // Looking straight up or down: the y and z rotations share an axis; put it all on y.
                ey = (float)Math.Atan2(-m20, m00);
                ez = 0F;
            }
            return new Vector3(ex, ey, ez);
        }

        private static float MakePositive(float degrees)
        {
            const float negativeFlip = -0.0001F * Mathf.Rad2Deg;
            const float positiveFlip = 360.0F + negativeFlip;
            if (degrees < negativeFlip)
            {
                degrees += 360.0F;
            }
            else if (degrees > positiveFlip)
            {
                degrees -= 360.0F;
            }
            return degrees;
        }

        private static Vector3 MakePositive(Vector3 euler)
        {
            return new Vector3(MakePositive(euler.x), MakePositive(euler.y), MakePositive(euler.z));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag <= 0.000001F)
            {
                return identity;
            }
            float half = angle * Mathf.Deg2Rad * 0.5F;
            float s = (float)Math.Sin(half) / mag;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float fromMag = fromDirection.magnitude;
            float toMag = toDirection.magnitude;
            if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon)
            {
                return identity;
            }
            float[,] m = FromToMatrix(fromDirection / fromMag, toDirection / toMag);
            return FromMatrix(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
        }

        // Möller and Hughes, "Efficiently building a matrix to rotate one vector to another" (1999).
        private static float[,] FromToMatrix(Vector3 from, Vector3 to)
        {
            float[,] m = new float[3, 3];
            float e = Vector3.Dot(from, to);
            float f = Math.Abs(e);
            if (f > 1.0F - 0.000001F)
            {
                // Parallel or opposite: reflect twice through the axis most perpendicular to from.
                Vector3 ax = new Vector3(Math.Abs(from.x), Math.Abs(from.y), Math.Abs(from.z));
                Vector3 xAxis;
                if (ax.x < ax.y)
                {
                    xAxis = ax.x < ax.z ? new Vector3(1F, 0F, 0F) : new Vector3(0F, 0F, 1F);
                }
                else
                {
                    xAxis = ax.y < ax.z ? new Vector3(0F, 1F, 0F) : new Vector3(0F, 0F, 1F);
                }
                Vector3 u = xAxis - from;
                Vector3 v = xAxis - to;
                float c1 = 2.0F / Vector3.Dot(u, u);
                float c2 = 2.0F / Vector3.Dot(v, v);
                float c3 = c1 * c2 * Vector3.Dot(u, v);
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m[i, j] = -c1 * u[i] * u[j] - c2 * v[i] * v[j] + c3 * v[i] * u[j];
                    }
                    m[i, i] += 1.0F;
                }
            }
            else
            {
                Vector3 v = Vector3.Cross(from, to);
                float h = 1.0F / (1.0F + e);
                float hvx = h * v.x;
                float hvz = h * v.z;
                float hvxy = hvx * v.y;
                float hvxz = hvx * v.z;
                float hvyz = hvz * v.y;
                m[0, 0] = e + hvx * v.x;
                m[0, 1] = hvxy - v.z;
                m[0, 2] = hvxz + v.y;
                m[1, 0] = hvxy + v.z;
                m[1, 1] = e + h * v.y * v.y;
                m[1, 2] = hvyz - v.x;
                m[2, 0] = hvxz - v.y;
                m[2, 1] = hvyz + v.x;
                m[2, 2] = e + hvz * v.z;
            }
            return m;
        }

        // The rotation of an orthonormal 3x3 matrix given by rows.
        internal static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            Quaternion q;
            float trace = m00 + m11 + m22;
            if (trace > 0.0f)
            {
                float root = (float)Math.Sqrt(trace + 1.0f);
                q.w = 0.5f * root;
                root = 0.5f / root;
                q.x = (m21 - m12) * root;
                q.y = (m02 - m20) * root;
                q.z = (m10 - m01) * root;
            }
            else if (m00 >= m11 && m00 >= m22)
            {
                float root = (float)Math.Sqrt(1.0f + m00 - m11 - m22);
                q.x = 0.5f * root;
                root = 0.5f / root;
                q.y = (m01 + m10) * root;
                q.z = (m02 + m20) * root;
                q.w = (m21 - m12) * root;
            }
            else if (m11 > m22)
            {
                float root = (float)Math.Sqrt(1.0f + m11 - m00 - m22);
                q.y = 0.5f * root;
                root = 0.5f / root;
                q.x = (m01 + m10) * root;
                q.z = (m12 + m21) * root;
                q.w = (m02 - m20) * root;
            }
            else
            {
                float root = (float)Math.Sqrt(1.0f + m22 - m00 - m11);
                q.z = 0.5f * root;
                root = 0.5f / root;
                q.x = (m02 + m20) * root;
                q.y = (m12 + m21) * root;
                q.w = (m10 - m01) * root;
            }
            return Normalize(q);
        }

        // A rotation whose z axis looks along forward and whose y axis is as close to upwards as it can be.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float forwardMag = forward.magnitude;
            // Unlike Unity, this stub logs nothing for a zero forward vector and only returns the
            // identity.
            if (forwardMag < Vector3.kEpsilon)
            {
                // Unity logs "Look rotation viewing vector is zero" and returns the identity.
                return identity;
            }
            Vector3 zAxis = forward / forwardMag;
            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            float xMag = xAxis.magnitude;
            if (xMag < Vector3.kEpsilon)
            {
                // Forward and up are parallel: the shortest rotation from +z to forward.
                return FromToRotation(Vector3.forward, zAxis);
            }
            xAxis /= xMag;
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return FromMatrix(xAxis.x, yAxis.x, zAxis.x, xAxis.y, yAxis.y, zAxis.y, xAxis.z, yAxis.z, zAxis.z);
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return SlerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            Quaternion to = b;
            // Take the shorter way round.
            if (dot < 0.0f)
            {
                dot = -dot;
                to = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            if (dot < 0.95f)
            {
                float angle = (float)Math.Acos(dot);
                float sinAngle = (float)Math.Sin(angle);
                float wa = (float)Math.Sin(angle * (1F - t)) / sinAngle;
                float wb = (float)Math.Sin(angle * t) / sinAngle;
                return new Quaternion(a.x * wa + to.x * wb, a.y * wa + to.y * wb, a.z * wa + to.z * wb, a.w * wa + to.w * wb);
            }
            // Nearly the same rotation: a normalized linear blend is accurate enough.
            return LerpUnclamped(a, to, t);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            return LerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            Quaternion r;
            if (Dot(a, b) < 0.0F)
            {
                r = new Quaternion(a.x + t * (-b.x - a.x), a.y + t * (-b.y - a.y), a.z + t * (-b.z - a.z), a.w + t * (-b.w - a.w));
            }
            else
            {
                r = new Quaternion(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.w + t * (b.w - a.w));
            }
            return Normalize(r);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0.0f)
            {
                return to;
            }
            return SlerpUnclamped(from, to, Math.Min(1.0f, maxDegreesDelta / angle));
        }

        // The inverse of a unit rotation (its conjugate).
        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon)
            {
                return identity;
            }
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public Quaternion normalized
        {
            get { return Normalize(this); }
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override bool Equals(object other)
        {
            if (!(other is Quaternion))
            {
                return false;
            }
            return Equals((Quaternion)other);
        }

        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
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
                format = "F5";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            return string.Format("({0}, {1}, {2}, {3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
                z.ToString(format, formatProvider), w.ToString(format, formatProvider));
        }
    }
}
