// Stand-in for the Unity engine: UnityEngine.Random, the engine's seedable random generator (xorshift128), as Unity
// documents it: value and float Range include both ends, int Range excludes the maximum.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object s_lock = new object();
        private static uint s_x;
        private static uint s_y;
        private static uint s_z;
        private static uint s_w;
        private static int s_seed;

        static Random()
        {
            // Like the engine, a different sequence every run until a seed is given.
            InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
        }

        public static void InitState(int seed)
        {
            lock (s_lock)
            {
                s_seed = seed;
                s_x = (uint)seed;
                s_y = s_x * 1812433253u + 1u;
                s_z = s_y * 1812433253u + 1u;
                s_w = s_z * 1812433253u + 1u;
            }
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { return s_seed; }
            set { InitState(value); }
        }

        private static uint NextUInt()
        {
            lock (s_lock)
            {
                uint t = s_x ^ (s_x << 11);
                s_x = s_y;
                s_y = s_z;
                s_z = s_w;
                s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
                return s_w;
            }
        }

        // 0..1, both ends included.
        private static float NextFloat()
        {
            return (NextUInt() & 0x007FFFFFu) * (1.0f / 8388607.0f);
        }

        public static float value
        {
            get { return NextFloat(); }
        }

        // min..max, both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // min..max-1; when max is below min, a value in (max, min]; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint dif = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % dif));
            }
            if (minInclusive > maxExclusive)
            {
                uint dif = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % dif));
            }
            return minInclusive;
        }

        // A point inside or on the sphere of radius 1, uniformly spread.
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float r = (float)Math.Pow(NextFloat(), 1.0 / 3.0);
                return dir * r;
            }
        }

        // A point on the sphere of radius 1, uniformly spread.
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1F, 1F);
                float angle = Range(0F, 2F * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0F, 1F - z * z));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        // A point inside or on the circle of radius 1, uniformly spread.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0F, 2F * Mathf.PI);
                float r = (float)Math.Sqrt(NextFloat());
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }

        // A uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u1 = NextFloat();
                float u2 = Range(0F, 2F * Mathf.PI);
                float u3 = Range(0F, 2F * Mathf.PI);
                float a = (float)Math.Sqrt(1F - u1);
                float b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }

        // Each component is picked between its bounds; the colour is made from hue, saturation and value.
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color result = Color.HSVToRGB(h, s, v, true);
            result.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return result;
        }
    }
}
