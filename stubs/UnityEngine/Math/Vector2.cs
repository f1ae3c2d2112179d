// Stand-in for the Unity engine: UnityEngine.Vector2, a 2D vector of floats, as Unity documents it.
using System;
using Newtonsoft.Json;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 2D float vector with arithmetic, normalization, formatting, and implicit conversion to and
    /// from Vector3, which drops z or sets it to 0. Unlike Unity's Vector2, it declares no == or !=
    /// operator (Unity's treats vectors under 1e-5 apart as equal), no unary minus and no
    /// float-times-vector multiply, so such expressions don't compile against it. Lerp, Distance
    /// and Angle are not defined either.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Vector2 : IEquatable<Vector2>, IFormattable
    {
        public const float kEpsilon = 0.00001F;

        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Scale(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        public void Scale(Vector2 scale)
        {
            x *= scale.x;
            y *= scale.y;
        }

        public void Normalize()
        {
            float mag = magnitude;
            if (mag > kEpsilon)
            {
                this = this / mag;
            }
            else
            {
                this = zero;
            }
        }

        public Vector2 normalized
        {
            get
            {
                Vector2 v = new Vector2(x, y);
                v.Normalize();
                return v;
            }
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
            return string.Format("({0}, {1})", x.ToString(format, formatProvider), y.ToString(format, formatProvider));
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2);
        }

        public override bool Equals(object other)
        {
            if (!(other is Vector2))
            {
                return false;
            }
            return Equals((Vector2)other);
        }

        public bool Equals(Vector2 other)
        {
            return x == other.x && y == other.y;
        }

        public static float Dot(Vector2 lhs, Vector2 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y); }
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y; }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        private static readonly Vector2 s_zero = new Vector2(0F, 0F);
        private static readonly Vector2 s_one = new Vector2(1F, 1F);
        private static readonly Vector2 s_up = new Vector2(0F, 1F);
        private static readonly Vector2 s_down = new Vector2(0F, -1F);
        private static readonly Vector2 s_left = new Vector2(-1F, 0F);
        private static readonly Vector2 s_right = new Vector2(1F, 0F);

        public static Vector2 zero { get { return s_zero; } }
        public static Vector2 one { get { return s_one; } }
        public static Vector2 up { get { return s_up; } }
        public static Vector2 down { get { return s_down; } }
        public static Vector2 left { get { return s_left; } }
        public static Vector2 right { get { return s_right; } }
    }
}
