// Stand-in for the Unity engine: UnityEngine.AnimationCurve with Keyframe, WrapMode and WeightedMode, as Unity
// documents them: a curve through keys, cubic between neighbours using their tangents (and weights, when weighted).
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3,
    }

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Keyframe
    {
        [JsonProperty("time")]
        private float m_Time;
        [JsonProperty("value")]
        private float m_Value;
        [JsonProperty("inSlope")]
        private float m_InTangent;
        [JsonProperty("outSlope")]
        private float m_OutTangent;
        [JsonProperty("tangentMode")]
        private int m_TangentMode;
        [JsonProperty("weightedMode")]
        private int m_WeightedMode;
        [JsonProperty("inWeight")]
        private float m_InWeight;
        [JsonProperty("outWeight")]
        private float m_OutWeight;

        public Keyframe(float time, float value)
            : this(time, value, 0F, 0F)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
            m_TangentMode = 0;
            m_WeightedMode = 0;
            m_InWeight = 0F;
            m_OutWeight = 0F;
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public float inTangent
        {
            get { return m_InTangent; }
            set { m_InTangent = value; }
        }

        public float outTangent
        {
            get { return m_OutTangent; }
            set { m_OutTangent = value; }
        }

        public float inWeight
        {
            get { return m_InWeight; }
            set { m_InWeight = value; }
        }

        public float outWeight
        {
            get { return m_OutWeight; }
            set { m_OutWeight = value; }
        }

        public WeightedMode weightedMode
        {
            get { return (WeightedMode)m_WeightedMode; }
            set { m_WeightedMode = (int)value; }
        }
    }

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private const float kDefaultWeight = 1F / 3F;

        [JsonProperty("m_Curve")]
        private List<Keyframe> m_keys = new List<Keyframe>();
        [JsonProperty("m_PreInfinity")]
        private WrapMode m_preWrapMode = WrapMode.ClampForever;
        [JsonProperty("m_PostInfinity")]
        private WrapMode m_postWrapMode = WrapMode.ClampForever;

        public AnimationCurve(params Keyframe[] keys)
        {
            SetKeys(keys);
        }

        public AnimationCurve()
        {
        }

        // A copy of the keys, in time order. Setting replaces them all.
        public Keyframe[] keys
        {
            get { return m_keys.ToArray(); }
            set { SetKeys(value); }
        }

        public int length
        {
            get { return m_keys.Count; }
        }

        private void SetKeys(Keyframe[] keys)
        {
            m_keys = new List<Keyframe>();
            if (keys == null)
            {
                return;
            }
            m_keys.AddRange(keys);
            SortKeys();
        }

        private void SortKeys()
        {
            // A stable sort by time.
            Keyframe[] sorted = m_keys.ToArray();
            int[] order = new int[sorted.Length];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            float[] times = new float[sorted.Length];
            for (int i = 0; i < sorted.Length; i++)
            {
                times[i] = sorted[i].time;
            }
            Array.Sort(order, (a, b) =>
            {
                int c = times[a].CompareTo(times[b]);
                return c != 0 ? c : a.CompareTo(b);
            });
            m_keys.Clear();
            for (int i = 0; i < order.Length; i++)
            {
                m_keys.Add(sorted[order[i]]);
            }
        }

        public float Evaluate(float time)
        {
            int count = m_keys.Count;
            if (count == 0)
            {
                return 0F;
            }
            if (count == 1)
            {
                return m_keys[0].value;
            }
            Keyframe first = m_keys[0];
            Keyframe last = m_keys[count - 1];
            float duration = last.time - first.time;
            if (time < first.time)
            {
                time = Wrap(time, first.time, duration, m_preWrapMode);
                if (time <= first.time)
                {
                    return first.value;
                }
            }
            else if (time > last.time)
            {
                time = Wrap(time, first.time, duration, m_postWrapMode);
                if (time >= last.time)
                {
                    return last.value;
                }
            }
            int segment = FindSegment(time);
            return EvaluateSegment(m_keys[segment], m_keys[segment + 1], time);
        }

        // Brings a time outside the keys back into their span for Loop and PingPong; other modes hold the end value.
        private static float Wrap(float time, float start, float duration, WrapMode mode)
        {
            if (duration <= 0F)
            {
                return time;
            }
            if (mode == WrapMode.Loop)
            {
                return start + Mathf.Repeat(time - start, duration);
            }
            if (mode == WrapMode.PingPong)
            {
                return start + Mathf.PingPong(time - start, duration);
            }
            return time;
        }

        // The index of the key that starts the segment holding time.
        private int FindSegment(float time)
        {
            int lo = 0;
            int hi = m_keys.Count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_keys[mid].time <= time)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0F || time >= k1.time)
            {
                return k1.value;
            }
            float m0 = k0.outTangent;
            float m1 = k1.inTangent;
            // An infinite tangent makes a step: the value holds until the next key.
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            bool outWeighted = (k0.weightedMode & WeightedMode.Out) != 0;
            bool inWeighted = (k1.weightedMode & WeightedMode.In) != 0;
            if (!outWeighted && !inWeighted)
            {
                // Cubic Hermite.
                float t2 = t * t;
                float t3 = t2 * t;
                float h00 = 2F * t3 - 3F * t2 + 1F;
                float h10 = t3 - 2F * t2 + t;
                float h01 = -2F * t3 + 3F * t2;
                float h11 = t3 - t2;
                return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
            }

            // Weighted: a cubic Bezier whose inner control points lie along the tangents at the weights' distances.
            float w0 = outWeighted ? Mathf.Clamp01(k0.outWeight) : kDefaultWeight;
            float w1 = inWeighted ? Mathf.Clamp01(k1.inWeight) : kDefaultWeight;
            float u = SolveBezierX(w0, 1F - w1, t);
            float y1 = k0.value + w0 * dt * m0;
            float y2 = k1.value - w1 * dt * m1;
            float mu = 1F - u;
            return mu * mu * mu * k0.value + 3F * mu * mu * u * y1 + 3F * mu * u * u * y2 + u * u * u * k1.value;
        }

        // The parameter u where x(u) = 3(1-u)^2 u a + 3(1-u) u^2 b + u^3 equals x (x and the result in 0..1).
        private static float SolveBezierX(float a, float b, float x)
        {
            double lo = 0.0;
            double hi = 1.0;
            double u = x;
            for (int i = 0; i < 40; i++)
            {
                double mu = 1.0 - u;
                double fx = 3.0 * mu * mu * u * a + 3.0 * mu * u * u * b + u * u * u - x;
                if (Math.Abs(fx) < 1e-7)
                {
                    break;
                }
                if (fx > 0.0)
                {
                    hi = u;
                }
                else
                {
                    lo = u;
                }
                double dx = 3.0 * mu * mu * a + 6.0 * mu * u * (b - a) + 3.0 * u * u * (1.0 - b);
                double next = dx > 1e-9 ? u - fx / dx : (lo + hi) * 0.5;
                if (next <= lo || next >= hi)
                {
                    next = (lo + hi) * 0.5;
                }
                u = next;
            }
            return (float)u;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return Linear(timeStart, value, timeEnd, value);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0F, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0.0F));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0F, 0.0F), new Keyframe(timeEnd, valueEnd, 0.0F, 0.0F));
        }

        public override bool Equals(object o)
        {
            return Equals(o as AnimationCurve);
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (m_preWrapMode != other.m_preWrapMode || m_postWrapMode != other.m_postWrapMode || m_keys.Count != other.m_keys.Count)
            {
                return false;
            }
            for (int i = 0; i < m_keys.Count; i++)
            {
                Keyframe a = m_keys[i];
                Keyframe b = other.m_keys[i];
                if (a.time != b.time || a.value != b.value || a.inTangent != b.inTangent || a.outTangent != b.outTangent
                    || a.inWeight != b.inWeight || a.outWeight != b.outWeight || a.weightedMode != b.weightedMode)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unity hashes its native curve handle, so equal curves held in separate objects usually
        /// hash differently there; this stub hashes only the time and value of each key, so curves
        /// that differ only in tangents, weights or wrap modes share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < m_keys.Count; i++)
            {
                hash = hash * 31 + m_keys[i].time.GetHashCode();
                hash = hash * 31 + m_keys[i].value.GetHashCode();
            }
            return hash;
        }
    }
}
