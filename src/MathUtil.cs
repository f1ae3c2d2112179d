/*
 * Static helpers for distance and range tests, which mostly compare squared values so no square
 * root is taken, with XZ variants that ignore y. Also covers random directions,
 * frame-rate-independent lerping, segment, circle and polygon geometry, bounds gathering and
 * weighted random picks. Most methods are pure and share no state. The random ones draw from
 * UnityEngine.Random, and MovingAverage returns a closure that keeps its own queue between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public static class MathUtil {
    
	[Flags]
	public enum Operation {
		Translation = 1 << 0,
		Rotation = 1 << 1,
		Scale = 1 << 2,
		All = Translation | Rotation | Scale,
	};

	/// <summary>
	/// Returns the component-wise mean; an empty list divides by a zero count and gives NaN
	/// components.
	/// </summary>
	public static Vector3 Average(IList<Vector3> vs) {
		Vector3 sum = Vector3.zero;
		for (int i = 0; i < vs.Count; ++i) {
			Vector3 v = vs[i];
			sum += v;
		}
		sum /= vs.Count;
		return sum;
	}

    public static float Distance(Vector3 v1, Vector3 v2)
    {
        return (v1 - v2).magnitude;
    }

	public static float DistanceXZ(Vector3 v1, Vector3 v2) {
		return Mathf.Sqrt(DistanceSqXZ(v1, v2));
	}

	/// <summary>
	/// Squared distance in the horizontal plane; y plays no part.
	/// </summary>
	public static float DistanceSqXZ(Vector3 v1, Vector3 v2) {
		return (v1.x-v2.x)*(v1.x-v2.x) + (v1.z-v2.z)*(v1.z-v2.z);
	}

    public static float DistanceSq(Vector3 v1, Vector3 v2) {
        return (v1.x - v2.x) * (v1.x - v2.x) + (v1.y - v2.y) * (v1.y - v2.y) + (v1.z - v2.z) * (v1.z - v2.z);
    }
    
    public static float DistanceSq(Vector2 v1, Vector2 v2)
    {
        return (v1.x - v2.x) * (v1.x - v2.x) + (v1.y - v2.y) * (v1.y - v2.y);
    }

    /// <summary>
    /// Squares the radius instead of taking the root of the distance; a point exactly at radius
    /// counts as within.
    /// </summary>
    public static bool WithinDistanceXZ(Vector3 v1, Vector3 v2, float radius) {
		return DistanceSqXZ(v1, v2) <= radius*radius;
	}

    public static bool WithinDistance(Vector3 v1, Vector3 v2, float radius) {
        return DistanceSq(v1, v2) <= radius * radius;
    }
    
    public static bool WithinDistance(Vector2 v1, Vector2 v2, float radius)
    {
        return DistanceSq(v1, v2) <= radius * radius;
    }

    public static bool WithinDistanceSq(Vector3 v1, Vector3 v2, float radiusSq) {
        return DistanceSq(v1, v2) <= radiusSq;
    }

	/// <summary>
	/// Inclusive at both ends.
	/// </summary>
	public static bool WithinRange(float x, float min, float max) {
		return x >= min && x <= max;
	}

    /// <summary>
    /// Inclusive band test in XZ: with min 2 and max 5, a distance of 3 passes (9 lies between 4
    /// and 25), while 1 and 6 fail.
    /// </summary>
    public static bool WithinRangeXZ(Vector3 v1, Vector3 v2, float rangeMin, float rangeMax) {
        float distSq = DistanceSqXZ(v1, v2);
        return distSq <= rangeMax * rangeMax && distSq >= rangeMin * rangeMin;
    }

    public static bool WithinRange(Vector3 v1, Vector3 v2, float rangeMin, float rangeMax) {
        float distSq = DistanceSq(v1, v2);
        return distSq <= rangeMax * rangeMax && distSq >= rangeMin * rangeMin;
    }

    /// <summary>
    /// The points are circle centres on the XZ plane; circles that only touch count as overlapping.
    /// </summary>
    public static bool OverlappingCircleCheck(Vector3 point1, float radius1, Vector3 point2, float radius2) {
        return WithinDistanceXZ(point1, point2, radius1 + radius2);
    }

    /// <summary>
    /// The direction is horizontal, so the result keeps pos.y and lies on a circle of radius dist
    /// around pos.
    /// </summary>
    public static Vector3 RandomPointAtDist(Vector3 pos, float dist) {
        Vector3 dir = UnitVXZFromRadian(RandomRadian());
        return pos + dir * dist;
    }

    /// <summary>
    /// 0 gives +x and PI/2 gives +z.
    /// </summary>
    public static Vector3 UnitVXZFromRadian(float rad) {
        return new Vector3(Mathf.Cos(rad), 0.0f, Mathf.Sin(rad));
    }

    /// <summary>
    /// Only an exactly zero vector takes the random branch; each random component lies in [0.5,
    /// 1.5], so the fallback always points into the all-positive octant.
    /// </summary>
    public static Vector3 NormalizeOrRandomNormal(Vector3 value) {
        if (value.x == 0.0f && value.y == 0.0f && value.z == 0.0f) {
            // NOTE: 0.5 offset to avoid generating a zero vector by accident
            Vector3 n = new Vector3(UnityEngine.Random.value + 0.5f, UnityEngine.Random.value + 0.5f, UnityEngine.Random.value + 0.5f);
            return n.normalized;
        }
        else {
            return value.normalized;
        }
    }

    public static float RandomRadian() {
        return UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t, float deltaTime) {
        t = LerpFactor(t, deltaTime);
        return Vector3.Lerp(a, b, t);
    }

    /// <summary>
    /// t is the fraction of the gap left after one unit of time, so the factor is 1 - t^deltaTime.
    /// With t 0.1, half a second gives about 0.68, and two such steps leave 0.316 squared, about
    /// 0.1, of the gap, the same as one full second.
    /// </summary>
    public static float LerpFactor(float t, float deltaTime) {
        t = 1.0f - Mathf.Pow(t, deltaTime);
        return t;
    }

    public static void SmoothLerp(Transform outTransform, Vector3 startPos, Vector3 endPos, Quaternion startRot, Quaternion endRot, float time, Operation operations) {
        // Half a sine wave: time 0 maps to 0, 0.5 to 0.5, and 1 or more to 1, so motion eases in
        // and out; only the upper end is clamped.
        float smoothLerpValue = Mathf.Sin(Mathf.PI * Mathf.Min(1.0f, time) - Mathf.PI / 2.0f)*0.5f+0.5f;
        if (_operationSet(operations, Operation.Translation)) {
            outTransform.position = Vector3.Lerp(startPos, endPos, smoothLerpValue);
        }
        if (_operationSet(operations, Operation.Rotation)) {
            outTransform.rotation = Quaternion.Lerp(startRot, endRot, smoothLerpValue);
        }
    }
    
    /// <summary>
    /// Returns whichever value has the smaller magnitude; on a tie, f1.
    /// </summary>
    public static float ClosestToZero(float f1, float f2) {
        if (Mathf.Abs(f1) > Mathf.Abs(f2)) {
            return f2;
        }
        return f1;
    }

    /// <summary>
    /// Clamps each axis to the box on its own and writes back into pos.
    /// </summary>
    public static void ClampToBounds(Bounds bounds, ref Vector3 pos) {
        for (int i = 0; i < 3; ++i) {
            pos[i] = Mathf.Clamp(pos[i], bounds.min[i], bounds.max[i]);
        }
    }

    /// <summary>
    /// Uses full 3D distance with a strict test, so a segment that only touches the circle's edge
    /// does not count.
    /// </summary>
    public static bool LineSegmentCircleIntersects(Vector3 lv, Vector3 lw, Vector3 circlePos, float circleRadius) {
        return LineSegmentPointDistance(lv, lw, circlePos) < circleRadius;
    }

    //From: http://stackoverflow.com/a/1501725
    //Return minimum distance between line segment vw and point p
    public static float LineSegmentPointDistance(Vector3 lv, Vector3 lw, Vector3 p) {
        // Return minimum distance between line segment vw and point p
        float l2 = DistanceSq(lv, lw);  // i.e. |w-v|^2 -  avoid a sqrt
        // The cutoff is on squared length, so segments shorter than about 0.316 units are treated
        // as the single point lv.
        if (Mathf.Abs(l2) < 0.1f) {
            // v == w case
            return Distance(p, lv);
        }
        // Consider the line extending the segment, parameterized as v + t (w - v).
        // We find projection of point p onto the line.
        // It falls where t = [(p-v) . (w-v)] / |w-v|^2
        // We clamp t from [0,1] to handle points outside the segment.
        float t = Mathf.Max(0f, Mathf.Min(1f, Vector3.Dot(p - lv, lw - lv) / l2));
        Vector3 projection = lv + t * (lw - lv);  // Projection falls on the segment
        return Distance(p, projection);
    }

    //Check if 2d point of pos in BoxRange with 2 points: corner1, corner2
    public static bool WithinBoxRange(Vector2 corner1, Vector2 corner2, Vector2 pos, float range) {
        // The corners may come in any order; min and max are sorted out per axis.
        Vector2 start = corner1, end = corner2;
        float xmin = Mathf.Min(start.x, end.x);
        float xmax = Mathf.Max(start.x, end.x);
        float ymin = Mathf.Min(start.y, end.y);
        float ymax = Mathf.Max(start.y, end.y);

        // Tests pos against the rectangle grown by range on every side: corners (0,0) and (4,2)
        // with range 1 accept x from -1 to 5 and y from -1 to 3, edges included.
        return (pos.y - range <= ymax && pos.y + range >= ymin) && (pos.x + range >= xmin && pos.x - range <= xmax);
    }

    /// <summary>
    /// Splits a global fraction over len points into a segment index and a local fraction within
    /// that segment.
    /// </summary>
    public static void GetT(float t, int len, out float tout, out int index) {
        t = Mathf.Clamp01(t);
        if (len == 1) {
            tout = t;
            index = 0;
            return;
        }
        // For len 3 and t 0.6, index is 1 and the local t is (0.6 - 0.5) * 2 = 0.2. The cap at
        // len-2 makes t 1 land on index 1 with local t 1, rather than past the last segment.
        index = Mathf.Min((int)(t*(float)(len-1)), len-2);
        t -= (float)index / (float)(len-1);
        t *= (float)(len-1);
        tout = t;
    }

    //http://stackoverflow.com/questions/4243042/c-sharp-point-in-polygon
        //https://en.wikipedia.org/wiki/Point_in_polygon#Ray_casting_algorithm   
    public static bool IsPointInPolygon(Vector2[] polygon, Vector2 testPoint)
    {
        // Even-odd rule: counts the edges whose crossing with the horizontal line through
        // testPoint lies to its left; an odd count means inside, and an empty array gives false.
        bool result = false;
        // j trails i and starts at the last vertex, so the closing edge from the last vertex to
        // the first is also tested.
        var j = polygon.Length - 1;
        for (var i = 0; i < polygon.Length; i++)
        {
            // Needs one end strictly below testPoint.y and the other at or above it. A vertex on
            // the line is then counted for only one of its edges, and the two y values differ, so
            // the division below is never by zero.
            if (polygon[i].y < testPoint.y && polygon[j].y >= testPoint.y
            || polygon[j].y < testPoint.y && polygon[i].y >= testPoint.y)
            {
                // x where the edge crosses y = testPoint.y.
                if (polygon[i].x + (testPoint.y - polygon[i].y) / (polygon[j].y - polygon[i].y) * (polygon[j].x - polygon[i].x) < testPoint.x)
                {
                    result = !result;
                }
            }
            j = i;
        }
        return result;
    }

    //Check dir between: (point1 - mid) & (point2 - mid)
    public static bool IsOrder(Vector2 p1, Vector2 mid, Vector2 p2) 
    {
        // True when the angle at mid is about 89.4 degrees or more. If either point equals mid,
        // its normalized direction is zero, the dot product is 0, and the result is also true.
        return Vector2.Dot((p1 - mid).normalized, (p2 - mid).normalized) < .01f;
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T temp = lhs;
        lhs = rhs;
        rhs = temp;
    }

    /// <summary>
    /// Each returned function owns a queue of the last p inputs and returns their mean: with p 3,
    /// feeding 1, 2, 3, 4 gives 1, 1.5, 2, 3.
    /// </summary>
    public static System.Func<float, float> MovingAverage(int p) {
        Queue<float> s = new Queue<float>(p);
        return delegate(float x)
        {
            if (s.Count >= p) s.Dequeue();
            s.Enqueue(x);
            return s.Average();
        };
    }


    /// <summary>
    /// Solves A t^2 + B t + C = 0 for points p1 + t(p2 - p1) on the infinite line through p1 and
    /// p2, so hits outside the segment are returned too. Unfilled slots are NaN, and the return
    /// value counts the real hits.
    /// </summary>
    static public int FindLineCircleIntersections(float cx, float cy, float radius, Vector2 p1, Vector2 p2, out Vector2 intersection1, out Vector2 intersection2) {

        float dx, dy, A, B, C, det, t;
        
        dx = p2.x - p1.x;
        dy = p2.y - p1.y;
        A = dx * dx + dy * dy;
        B = 2 * (dx * (p1.x - cx) + dy * (p1.y - cy));
        C = (p1.x - cx) * (p1.x - cx) + (p1.y - cy) * (p1.y - cy) - radius * radius;
        det = B * B - 4 * A * C;
        // A near zero means p1 and p2 coincide, leaving no direction; a negative det means the
        // line misses the circle.
        if (A <= 0.0000001 || det < 0f) {
            intersection1 = new Vector2(float.NaN, float.NaN);
            intersection2 = new Vector2(float.NaN, float.NaN);
            return 0;
        } else if (det == 0f) {
            t = -B / (2 * A);
            intersection1 = new Vector2(p1.x + t * dx, p1.y + t * dy);
            intersection2 = new Vector2(float.NaN, float.NaN);
            return 1;
        } else {
            // Centre (0,0), radius 1, p1 (-2,0), p2 (2,0) give A 16, B -16, C 3 and det 64; t 0.75
            // yields (1,0) as intersection1 and t 0.25 yields (-1,0) as intersection2.
            t = (float)((-B + Math.Sqrt(det)) / (2 * A));
            intersection1 = new Vector2(p1.x + t * dx, p1.y + t * dy);
            t = (float)((-B - Math.Sqrt(det)) / (2 * A));
            intersection2 = new Vector2(p1.x + t * dx, p1.y + t * dy);
            return 2;
        }
    }

    /// <summary>
    /// Maps from one range to another.
    /// </summary>
    /// <param name="input">the value to map</param>
    /// <param name="input_start">input range lower bound</param>
    /// <param name="input_end">input range upper bound</param>
    /// <param name="output_start">output range lower bound</param>
    /// <param name="output_end">output range upper bound</param>
    /// <returns></returns>
    public static float MapToRange(float input, float input_start, float input_end,
        float output_start, float output_end, bool clamped = false)
    {
        // Maps 5 in [0,10] to [100,200] with slope 10, giving 150. Inputs outside the range
        // extrapolate unless clamped, and equal input bounds divide by zero.
        float slope = (output_end - output_start) / (input_end - input_start);
        float output = output_start + slope * (input - input_start);
        if (clamped) output = Mathf.Clamp(output, output_start, output_end);
        return output;
    }

    /// <summary>
    /// An empty array leaves min at float.MaxValue and max at float.MinValue; axis must be 0, 1 or
    /// 2.
    /// </summary>
    public static void GetMinMax(Vector3[] v, int axis, out float min, out float max) {
        min = float.MaxValue;
        max = float.MinValue;
        for (int i = 0; i < v.Length; ++i) {
            min = Mathf.Min(min, v[i][axis]);
            max = Mathf.Max(max, v[i][axis]);
        }
    }

    /// <summary>
    /// Same sentinel starting values as GetMinMax, applied to all three axes in one pass.
    /// </summary>
    public static void GetBounds(Vector3[] v, out Vector3 min, out Vector3 max) {
        min = Vector3.one*float.MaxValue;
        max = Vector3.one *float.MinValue;
        for (int i = 0; i < v.Length; ++i) {
            for (int j = 0; j < 3; ++j) {
                min[j] = Mathf.Min(min[j], v[i][j]);
                max[j] = Mathf.Max(max[j], v[i][j]);
            }
        }
    }

    /// <summary>
    /// True if any bit of bit is set in field.
    /// </summary>
    static bool _operationSet(Operation field, Operation bit) {
        return (field & bit) != 0;
    }
    
    /// <summary>
    /// Snapshot of a Transform's world position, rotation and lossy scale at the time FromTransform
    /// is called.
    /// </summary>
    public class RALRENORTransform {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 lossyScale;
        public static RALRENORTransform FromTransform(Transform t) 
            => new RALRENORTransform {position = t.position, rotation = t.rotation, lossyScale = t.lossyScale};
    }
    
    /// <summary>
    /// Picks index i with probability weights[i] / sum by walking r down through the weights: for
    /// {1, 3}, r 2.5 exceeds 1, drops to 1.5 and lands on index 1.
    /// </summary>
    public static int WeightedRandom(float[] weights) {
        float sum = weights.Sum(w => w);
        float r = UnityEngine.Random.Range(0, sum);
        for (int i = 0; i < weights.Length; ++i) {
            if (r <= weights[i]) {
                return i;
            }
            r -= weights[i];
        }
        Debug.LogError("can rarely happen at best of times... so ok?");
        // Fallback after the loop, for example when rounding leaves r just above the last weight;
        // an empty array yields -1.
        return weights.Length - 1;
    }
    
}
