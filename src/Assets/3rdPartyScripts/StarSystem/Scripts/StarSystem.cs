/*
 * Builds a procedural star field as one mesh of quads scattered over a spherical dome, drawn with
 * a material made from a star shader found by name. Because of ExecuteInEditMode, Awake also runs
 * in the editor. Awake creates the mesh and the material, copies the inspector settings into the
 * material, then calls ActualUpdate. ActualUpdate reseeds Unity's Random with starSeed and fills
 * the vertices, triangles, UVs and colours, taking four corners per star from
 * GetStarVertsSphereCap. The first animatedStars stars get cells of a 2x4 texture atlas; the rest
 * share one fixed cell.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class StarSystem : MonoBehaviour {

    [Tooltip("Texture Should be 2x4 RGBA Grey Packed")]
    public Texture2D starTexture;

    /// <summary>
    /// Each star costs 4 vertices and 6 indices. A new Mesh uses 16-bit indices, which can address
    /// at most 65535 vertices, or 16383 stars.
    /// </summary>
    public int starCount = 100;
    public float starSizeMin = 0.25f, starSizeMax = 0.5f;

    /// <summary>
    /// Scales the z of each star centre before the dome is turned upright, so it stretches or
    /// flattens the dome's height.
    /// </summary>
    public float fieldHight = 1f;

    public int starSeed;

    public bool showGuide = true;
    public bool showHorizonalBounds = true;

    /// <summary>
    /// Multiplies every vertex, so it acts as the dome radius. It is also the radius of the red
    /// guide sphere and the side of the horizontal bounds square.
    /// </summary>
    public float drawArea = 1f;
    /// <summary>
    /// Each star's angle from the dome's top is picked uniformly between topAngle and domeAngle
    /// degrees. With 0 and 90, stars cover a hemisphere.
    /// </summary>
    public float topAngle = 0f;
    public float domeAngle = 90f;

    /// <summary>
    /// Like starTint, vertexColour and alpha, this is copied into the material only in Awake, so
    /// later edits don't reach it until Awake runs again.
    /// </summary>
    public float twinkleSpeed = 1f;

    /// <summary>
    /// The number of stars, counted in creation order, that use animated atlas cells. ActualUpdate
    /// clamps it to starCount and writes the clamped value back to this field.
    /// </summary>
    public int animatedStars = 20;

    public Color starTint = Color.white;
    [Range(0f, 1f)]
    public float vertexColour = 1f;
    [Range(0f, 1f)]
    public float alpha = 1f;

    /// <summary>
    /// Created in Awake and given to the MeshFilter; ActualUpdate clears and refills it.
    /// </summary>
    Mesh starMesh;
    /// <summary>
    /// Replaced in Awake by a new material instance, so each star system keeps its own shader
    /// values.
    /// </summary>
    public Material starMat;
    // Use this for initialization
    void Start () {
	}

    public Color guideColor = Color.yellow;

    private void OnDrawGizmos()
    {
        //viz icon for system
        Gizmos.DrawIcon(new Vector3(transform.localPosition.x - drawArea, transform.localPosition.y + drawArea / 2, transform.localPosition.z), "StarIcon.png",true);
        // The icon above is always drawn; showGuide only controls the red sphere.
        if (!showGuide)
        {           
            return;
        }
        Vector3 sphereCenter = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(sphereCenter, drawArea);        
    }

    void Awake()
    {
        // Seeding here and again in ActualUpdate makes the layout repeat for a given starSeed. It
        // also resets the global Random state that other scripts share.
        Random.seed = starSeed;
        // HideAndDontSave keeps these components hidden in the editor and out of saved scenes, so
        // the generated mesh is not serialized.
        GetComponent<MeshRenderer>().hideFlags = HideFlags.HideAndDontSave;
        GetComponent<MeshFilter>().hideFlags = HideFlags.HideAndDontSave;
        // A fresh mesh is assigned in every Awake, so starMesh exists before ActualUpdate uses it.
        GetComponent<MeshFilter>().mesh = starMesh = new Mesh();
        starMesh.name = "Star Mesh";

        // A new material per component, so shader properties set here don't affect other star
        // systems.
        starMat = new Material(Shader.Find("RALRENOR/Sky/Stars"));

        GetComponent<MeshRenderer>().sharedMaterial = starMat;
        starMat.name = "starMaterial";

        starMat.SetTexture("_StarTexture", starTexture);
        starMat.SetFloat("_TwinkleSpeed", twinkleSpeed);
        starMat.SetColor("_StarTint", starTint);
        starMat.SetFloat("_VertexColour", vertexColour);
        starMat.SetFloat("_Alpha", alpha);

        // This is the only call of ActualUpdate in this class, so the geometry is built once per
        // Awake.
        ActualUpdate();
    }

    /// <summary>
    /// Returns the corners BL, BR, TL, TR of one star quad. A random direction on the unit circle,
    /// scaled by the sine of a random angle, gives x and y; the cosine gives z. For example, 90°
    /// yields a point on the equator with z 0. The quad is turned to face along that radius and
    /// sized by a random half-extent between starSizeMin and starSizeMax. Each corner is then
    /// rotated by targetDirection and scaled by drawArea.
    /// </summary>
    List<Vector3> GetStarVertsSphereCap(Quaternion targetDirection, float angle)
    {
        List<Vector3> localList = new List<Vector3>();
        float actualAngle = Random.Range(topAngle, angle) * Mathf.Deg2Rad;
        // Normalizing moves the random point inside the circle onto its edge; the sine below then
        // sets the radius.
        Vector2 positionOnCircle = Random.insideUnitCircle.normalized;
        positionOnCircle *= Mathf.Sin(actualAngle);
        Vector3 center = new Vector3(positionOnCircle.x, positionOnCircle.y, Mathf.Cos(actualAngle));
        Quaternion newRotation = Quaternion.FromToRotation(Vector3.back, center.normalized) * Quaternion.Euler(0, 0, actualAngle);
        float starSize = Random.Range(starSizeMin, starSizeMax);
        Vector3 TopEdge = newRotation * Vector3.up * starSize;
        Vector3 LeftEdge = newRotation * Vector3.left * starSize;
        // The stretch is applied after the edges are computed, so fieldHight moves star centres
        // without deforming the quads.
        center = Vector3.Scale(center, new Vector3( 1, 1, fieldHight));

        Vector3 BL = center - TopEdge - LeftEdge; //Bottom Left
        Vector3 BR = center - TopEdge + LeftEdge; //Bottom Right
        Vector3 TL = center + TopEdge - LeftEdge; //Top Left
        Vector3 TR = center + TopEdge + LeftEdge; //Top Right

        // The order BL, BR, TL, TR matches the offsets 0 to 3 used by ActualUpdate's triangles,
        // UVs and colours.
        localList.Add(targetDirection * BL * drawArea);
        localList.Add(targetDirection * BR * drawArea);
        localList.Add(targetDirection * TL * drawArea);
        localList.Add(targetDirection * TR * drawArea);

        return localList;
    }

    /// <summary>
    /// Reseeding first makes every rebuild reproduce the same stars for the same starSeed and
    /// settings.
    /// </summary>
    void ActualUpdate()
    {
        Random.seed = starSeed;

        starMat.hideFlags = HideFlags.HideAndDontSave;

        // The square has side drawArea, is centred on the object's x and z, and sits at half its
        // y. Debug.DrawLine lines last one frame.
        if (showHorizonalBounds)
        {
            
            Vector3 ForwardVector = transform.localPosition;

            float maxX = transform.localPosition.x + drawArea / 2;
            float minX = transform.localPosition.x - drawArea / 2;

            float maxZ = transform.localPosition.z + drawArea / 2;
            float minZ = transform.localPosition.z - drawArea / 2;

            Vector3 TopLeft = new Vector3(maxX, transform.localPosition.y / 2, maxZ);
            Vector3 TopRight = new Vector3(minX, transform.localPosition.y / 2, maxZ);
            Vector3 BottomLeft = new Vector3(maxX, transform.localPosition.y / 2, minZ);
            Vector3 BotomRight = new Vector3(minX, transform.localPosition.y / 2, minZ);

            //Draw debug lines
            Debug.DrawLine(TopRight, TopLeft, guideColor);
            Debug.DrawLine(BotomRight, BottomLeft, guideColor);
            Debug.DrawLine(TopRight, BotomRight, guideColor);
            Debug.DrawLine(TopLeft, BottomLeft, guideColor);                 
        }

        

        // Four vertices, UVs and colours and six indices per star, so starCount 100 gives 400
        // vertices and 600 indices.
        Vector3[] verts = new Vector3[starCount * 4];
        int[] tris = new int[starCount * 6];
        Vector2[] uv = new Vector2[starCount * 4];
        Color[] sustainedColours = new Color[starCount * 4];
        // uvX (0 to 1) and uvY (0 to 3) walk the atlas cells. selector counts animated stars
        // assigned so far, starting at 1.
        int uvX = 0, uvY =0, selector = 1;

        for (int i = 0; i < starCount; i++)
        {
            // verts
            if(animatedStars > starCount)
            {
                // Clamping writes to the public field, so the inspector value is lowered for good.
                animatedStars = starCount;
            }

            // Euler(-90,0,0) turns the dome's +z axis to world +y, so the dome opens upward.
            List<Vector3> newList = GetStarVertsSphereCap(Quaternion.Euler(-90,0,0), domeAngle);
            verts[i * 4] = newList[0];
            verts[1 + (i * 4)] = newList[1];
            verts[2 + (i * 4)] = newList[2];
            verts[3 + (i * 4)] = newList[3];

            //tris
            tris[i * 6] = 3 + (i * 4);
            // Two triangles per star, (3,0,2) and (3,1,0), offset by i*4, share the TR to BL
            // diagonal. For star 1 they are 7,4,6 and 7,5,4.
            tris[1 + (i * 6)] = (i * 4);
            tris[2 + (i * 6)] = 2 + (i * 4);
            tris[3 + (i * 6)] = 3 + (i * 4);
            tris[4 + (i * 6)] = 1 + (i * 4);
            tris[5 + (i * 6)] = (i * 4);

            // uvX and uvY advance for every star, animated or not. They cycle through seven cells:
            // (0,0),(1,0),(0,1),(1,1),(0,2),(1,2),(0,3), then the reset below returns to (0,0).
            // Cell (1,3) is never reached by this cycle.
            if(uvX == 2)
            {
                uvY++;
                uvX = 0;
            }

            // Any hue, saturation up to 0.7, value at least 0.5. All four corners share it, so
            // each star has one flat vertex colour.
            Color randomTint = Random.ColorHSV(0f, 1f, 0f, 0.7f, 0.5f, 1f);
            sustainedColours[i * 4] = randomTint;
            sustainedColours[1 + (i * 4)] = randomTint;
            sustainedColours[2 + (i * 4)] = randomTint;
            sustainedColours[3 + (i * 4)] = randomTint;

            int animatedOrStatic = 0;
            // selector starts at 1 and grows only here, so the first animatedStars stars animate.
            // With 20, stars 0 to 19 animate.
            if (selector <= animatedStars)
            {
                animatedOrStatic = 1;
                selector++;
            }
            else
            {
                animatedOrStatic = 0;
            }

            Vector2 BL = new Vector2(0,0);
            Vector2 BR = new Vector2(0,0);
            Vector2 TL = new Vector2(0,0);
            Vector2 TR = new Vector2(0,0);

            switch (animatedOrStatic)
            {
                case 0:
                    // Static stars all use cell (1,3): u 0.5 to 1, v 0.75 to 1. This is the cell
                    // the animated cycle skips.
                    BL = new Vector2(0.5f,0.75f);
                    BR = new Vector2(1f,0.75f);
                    TL = new Vector2(0.5f,1f);
                    TR = new Vector2(1f,1f);
                    break;
                case 1:
                    // Cell (uvX, uvY) spans u from 0.5*uvX to +0.5 and v from 0.25*uvY to +0.25.
                    // For (1,2) that is u 0.5 to 1, v 0.5 to 0.75.
                    BL = new Vector2(0.5f * uvX, 0.25f * uvY);
                    BR = new Vector2(0.5f * uvX + 0.5f, 0.25f * uvY);
                    TL = new Vector2(0.5f * uvX, 0.25f * uvY + 0.25f);
                    TR = new Vector2(0.5f * uvX + 0.5f, 0.25f * uvY + 0.25f);
                    break;
            }
            //uv - 0.5 width, 0.25 height
            uv[i * 4] = BL;
            uv[1 + (i * 4)] = BR;
            uv[2 + (i * 4)] = TL;
            uv[3 + (i * 4)] = TR;
            uvX++;
            // This runs after uvX++, so the row-3 cell at column 0 is used once before the cycle
            // restarts.
            if(uvY == 3)
            {
                uvX = 0;
                uvY = 0;
            }
            
        }

        // Clearing first means the new index array is never checked against the previous vertex
        // array when the star count changes.
        starMesh.Clear();
        starMesh.vertices = verts;
        starMesh.triangles = tris;
        starMesh.uv = uv;
        starMesh.colors = sustainedColours;
    }


}
