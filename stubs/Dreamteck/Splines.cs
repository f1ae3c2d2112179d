// Stand-in for Dreamteck Splines: SplineComputer (points, Catmull-Rom evaluation), SplineResult, and the spline
// users the game references (SplineTracer, PathGenerator). Evaluation is done for real along the computer's
// points; nothing is rendered and no mesh is generated.
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 normal;
        public float size;
        public Color color;
    }

    /// <summary>The result of evaluating a spline at a percent: position, normal, direction, size, colour.</summary>
    public class SplineResult
    {
        public Vector3 position = Vector3.zero;
        public Vector3 normal = Vector3.up;
        public Vector3 direction = Vector3.forward;
        public Color color = Color.white;
        public float size = 1f;
        public double percent;
    }

    public class SplineComputer : MonoBehaviour
    {
        public SplinePoint[] points = new SplinePoint[0];
        public bool isClosed;

        /// <summary>Evaluates the spline (Catmull-Rom through the points, in world space) at percent 0..1.</summary>
        public void Evaluate(SplineResult result, double percent)
        {
            if (result == null)
            {
                return;
            }
            result.percent = percent < 0.0 ? 0.0 : (percent > 1.0 ? 1.0 : percent);
            int count = points == null ? 0 : points.Length;
            if (count == 0)
            {
                result.position = transform.position;
                return;
            }
            if (count == 1)
            {
                result.position = transform.TransformPoint(points[0].position);
                result.normal = points[0].normal;
                result.size = points[0].size;
                result.color = points[0].color;
                return;
            }

            int segments = isClosed ? count : count - 1;
            double scaled = result.percent * segments;
            int index = (int)scaled;
            if (index >= segments)
            {
                index = segments - 1;
            }
            float t = (float)(scaled - index);

            SplinePoint p0 = _point(index - 1, count);
            SplinePoint p1 = _point(index, count);
            SplinePoint p2 = _point(index + 1, count);
            SplinePoint p3 = _point(index + 2, count);

            // Every spline is evaluated as Catmull-Rom in this stub, whereas Dreamteck's
            // SplineComputer can also be set to B-spline, Bezier or linear interpolation.
            Vector3 local = _catmullRom(p0.position, p1.position, p2.position, p3.position, t);
            Vector3 tangent = _catmullRomTangent(p0.position, p1.position, p2.position, p3.position, t);
            result.position = transform.TransformPoint(local);
            Vector3 direction = transform.TransformDirection(tangent);
            result.direction = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.forward;
            Vector3 normal = Vector3.Lerp(p1.normal, p2.normal, t);
            result.normal = normal.sqrMagnitude > 0f ? normal.normalized : Vector3.up;
            result.size = Mathf.Lerp(p1.size, p2.size, t);
            result.color = Color.Lerp(p1.color, p2.color, t);
        }

        private SplinePoint _point(int index, int count)
        {
            if (isClosed)
            {
                return points[((index % count) + count) % count];
            }
            return points[Mathf.Clamp(index, 0, count - 1)];
        }

        private static Vector3 _catmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        private static Vector3 _catmullRomTangent(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            return 0.5f * ((-p0 + p2) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t + 3f * (-p0 + 3f * p1 - 3f * p2 + p3) * t2);
        }
    }

    public class SplineUser : MonoBehaviour
    {
        public SplineComputer computer;

        /// <summary>Evaluates the user's spline at percent into result (left unchanged when no spline is set).</summary>
        public virtual void Evaluate(SplineResult result, double percent)
        {
            if (computer != null)
            {
                computer.Evaluate(result, percent);
            }
        }
    }

    public class SplineTracer : SplineUser
    {
    }

    public class MeshGenerator : SplineUser
    {
    }

    /// <summary>
    /// Builds no mesh in this stub, unlike Dreamteck's PathGenerator, which generates a mesh along
    /// its spline.
    /// </summary>
    public class PathGenerator : MeshGenerator
    {
    }
}
