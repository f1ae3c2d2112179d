// Stand-in for the "Arc Reactor" asset: ArcReactor_Arc, an arc/beam drawn through shape points. Nothing is
// drawn. The arc's time (elapsedTime) advances each frame unless frozen; FillResultingShape computes the
// interpolated points (ResultingShape) from shapePoints with the chosen interpolation.
using UnityEngine;

public class ArcReactor_Arc : MonoBehaviour
{
    public enum InterpolationType
    {
        CatmullRom_Splines,
        Linear
    }

    public Vector3[] shapePoints = new Vector3[0];
    public InterpolationType interpolation = InterpolationType.CatmullRom_Splines;
    public bool freeze;
    public float lifetime = 1f;
    public float elapsedTime;
    public Transform currentCameraTranform;
    public int pointsPerSegment = 8;

    private Vector3[] m_resultingShape = new Vector3[0];

    /// <summary>Computes the arc's points from shapePoints (Catmull-Rom or straight segments).</summary>
    public void FillResultingShape()
    {
        Vector3[] shape = shapePoints ?? new Vector3[0];
        if (shape.Length < 2 || interpolation == InterpolationType.Linear)
        {
            m_resultingShape = (Vector3[])shape.Clone();
            return;
        }
        int steps = Mathf.Max(1, pointsPerSegment);
        int segments = shape.Length - 1;
        m_resultingShape = new Vector3[segments * steps + 1];
        for (int s = 0; s < segments; s++)
        {
            Vector3 p0 = shape[Mathf.Max(s - 1, 0)];
            Vector3 p1 = shape[s];
            Vector3 p2 = shape[s + 1];
            Vector3 p3 = shape[Mathf.Min(s + 2, shape.Length - 1)];
            for (int i = 0; i < steps; i++)
            {
                float t = (float)i / steps;
                float t2 = t * t;
                float t3 = t2 * t;
                m_resultingShape[s * steps + i] = 0.5f * ((2f * p1) + (-p0 + p2) * t +
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
            }
        }
        m_resultingShape[m_resultingShape.Length - 1] = shape[shape.Length - 1];
    }

    protected virtual void Update()
    {
        if (!freeze)
        {
            elapsedTime += Time.deltaTime;
        }
    }
}
