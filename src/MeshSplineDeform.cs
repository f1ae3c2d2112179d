/*
 * Bends a mesh along a spline. Each vertex's x position across the mesh's bounding box picks a
 * point along the spline, its height offsets it along the spline normal, and z is dropped. The
 * deform runs in Start and again in every Update while Morph is true.
 */
using UnityEngine;
using Dreamteck.Splines;

public abstract class MeshAdapter : MonoBehaviour {
    /// <summary>
    /// Implementations expose a mesh's vertex array for reading and writing.
    /// </summary>
    public abstract Vector3[] vertices { get; set;}
}

public class MeshSplineDeform : MonoBehaviour {
    
    public MeshAdapter Mesh;
    public SplineTracer Tracer;
    public bool Morph = true;

    public bool DrawMesh = false;
    
    void Start() {
        _update();
    }

    void _update() {
        if (Morph) {
            _morph();
        }
    }

    void _morph() {
        Vector3[] vs = Mesh.vertices;
        Vector3 origin, end;
        MathUtil.GetBounds (vs, out origin, out end);

        float deltaHeight = end.y - origin.y;
        for (int i = 0; i < vs.Length; ++i) {
            Vector3 v = vs[i];

            // The leftmost vertices map to the spline start and the rightmost to its end.
            float x = MathUtil.MapToRange(v.x, origin.x, end.x, 0f, 1f);
            float y = MathUtil.MapToRange(v.y, origin.y, end.y, -.5f, .5f);

            SplineResult result = new SplineResult();
            Tracer.Evaluate(result, x);

            v = result.position;
            // A vertex at the top of the box ends up half the mesh height above the spline along
            // its normal; one at the bottom ends up half below.
            v += y*deltaHeight * result.normal;

            vs[i] = v;
        }
        // Cleared so the transform adds no offset or turn to the written vertices.
        Mesh.transform.position=Vector3.zero;
        Mesh.transform.rotation = Quaternion.identity;
        Mesh.vertices = vs;
    }

    void Update() {
        if(DrawMesh){
            _drawMesh(Color.white);
        }
        _update();   
    }

    void _drawMesh(Color color) {
    }
}
