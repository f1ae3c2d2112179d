/*
 * Draws every registered health bar as part of one dynamic mesh that is rebuilt each frame.
 * AddHealthBar hands out HealthBar objects that track a transform. Each frame, Update first lets
 * every bar copy its position and distance-based scale, then _rebuildMesh turns each visible bar
 * into a camera-facing quad. A bar with a level above zero also gets a star quad above it. Vertex
 * arrays are preallocated for 256 bars at two quads each, and a second builder throws in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR
{
public class HealthBarBuilder : MonoBehaviour
{
  /// <summary>
  /// When true, bars copy the camera's full rotation; when false they only turn about the vertical
  /// axis. VR forces false in Awake.
  /// </summary>
  public bool FullBillboard = true;

  public static HealthBarBuilder Instance { get; private set; }

  private Mesh m_mesh;
  private List<HealthBar> m_healthBars = new List<HealthBar>();

  /// <summary>
  /// Sized for 256 bars times two quads of four vertices, 2048 entries; slots past the last visible
  /// quad keep old data and are never indexed.
  /// </summary>
  private Color32[] m_colors = new Color32[MAX_HEALTH_BARS * 8];
  private Vector3[] m_verts = new Vector3[MAX_HEALTH_BARS * 8];
  private Vector2[] m_uvs = new Vector2[MAX_HEALTH_BARS * 8];
  private Vector2[] m_uvs2 = new Vector2[MAX_HEALTH_BARS * 8];
  /// <summary>
  /// Replaced in _rebuildMesh by an array of exactly the needed index count.
  /// </summary>
  private int[] m_tris = new int[1536];

  private Vector3[] m_healthBarVerts = new Vector3[4];
  private Vector2[] m_healthBarUVs = new Vector2[4];
  /// <summary>
  /// Horizontal position of each template vertex across the bar, 0 at the left edge and 1 at the
  /// right, written to the first UV channel.
  /// </summary>
  private float[] m_healthBarExtents = new float[4];

  private Vector3[] m_starsVerts = new Vector3[4];
  private Vector2[] m_oneStarUVs = new Vector2[4];
  private Vector2[] m_twoStarUVs = new Vector2[4];
  private Vector2[] m_threeStarUVs = new Vector2[4];
  private float[] m_starsExtents = new float[4];

  const int MAX_HEALTH_BARS = 256;
  const float HEALTH_BAR_HEIGHT = 0.05f;
  const float HEALTH_BAR_WIDTH = 0.2f;
  const float STAR_WIDTH = 0.065f;
  const float STAR_HEIGHT = 0.065f;

  /// <summary>
  /// Pixel size of the texture atlas, used to turn pixel rectangles into UVs in the range 0 to 1.
  /// </summary>
  const float ATLAS_WIDTH = 512f;
  const float ATLAS_HEIGHT = 512f;

  void Awake()
  {
    if (Instance != null)
      throw new Exception("HealthBarBuilder already exists. As Sean Connery said, there can be only one");

    Instance = this;

    if (BootstrapMainUI.Instance.isVRMode)
    {
      FullBillboard = false;
    }
  }

  /// <summary>
  /// Template quads are in local units, with vertices in the order bottom-left, bottom-right,
  /// top-left, top-right. The bar is 0.2 by 0.05, centred on the origin. The star strip spans the
  /// same width and rises 0.065 from the bar's top edge.
  /// </summary>
  void Start()
  {
    MeshFilter meshFilter = this.GetComponent<MeshFilter>();
    m_mesh = new Mesh();
    m_mesh.MarkDynamic();
    meshFilter.mesh = m_mesh;

    //mesh and extents for healthbar backing
    Rect healthBarRect = new Rect(0, 0, 128, 32);
    m_healthBarVerts[0] = new Vector3(-HEALTH_BAR_WIDTH / 2f, -HEALTH_BAR_HEIGHT / 2f, 0);
    m_healthBarVerts[1] = new Vector3(HEALTH_BAR_WIDTH / 2f, -HEALTH_BAR_HEIGHT / 2f, 0);
    m_healthBarVerts[2] = new Vector3(-HEALTH_BAR_WIDTH / 2f, HEALTH_BAR_HEIGHT / 2f, 0);
    m_healthBarVerts[3] = new Vector3(HEALTH_BAR_WIDTH / 2f, HEALTH_BAR_HEIGHT / 2f, 0);
    // With the 128 by 32 pixel rect at the atlas corner, the bar UVs run from (0, 0) to (0.25,
    // 0.0625).
    _rectToUVs(healthBarRect, m_healthBarUVs, 0);

    //these show how progressed the health bar is
    m_healthBarExtents[0] = 0f;
    m_healthBarExtents[1] = 1f;
    m_healthBarExtents[2] = 0f;
    m_healthBarExtents[3] = 1f;

    //mesh and extents for stars
    m_starsVerts[0] = new Vector3(-HEALTH_BAR_WIDTH / 2f, HEALTH_BAR_HEIGHT / 2f, 0);
    m_starsVerts[1] = new Vector3(HEALTH_BAR_WIDTH / 2f, HEALTH_BAR_HEIGHT / 2f, 0);
    m_starsVerts[2] = new Vector3(-HEALTH_BAR_WIDTH / 2f, HEALTH_BAR_HEIGHT / 2f + STAR_HEIGHT, 0);
    m_starsVerts[3] = new Vector3(HEALTH_BAR_WIDTH / 2f, HEALTH_BAR_HEIGHT / 2f + STAR_HEIGHT, 0);
    m_starsExtents[0] = 0f;
    m_starsExtents[1] = 1f;
    m_starsExtents[2] = 0f;
    m_starsExtents[3] = 1f;

    //star atlas UVs
    Rect oneStar = new Rect(0, 64, 384, 128);
    Rect twoStar = new Rect(0, 224, 384, 128);
    Rect threeStar = new Rect(0, 384, 384, 128);

    _rectToUVs(oneStar, m_oneStarUVs, 0);
    _rectToUVs(twoStar, m_twoStarUVs, 0);
    _rectToUVs(threeStar, m_threeStarUVs, 0);
  }

  /// <summary>
  /// Writes four UVs from baseIdx in the template vertex order; for the one-star rect at y 64 with
  /// height 128, v runs from 0.125 to 0.375.
  /// </summary>
  void _rectToUVs(Rect r, Vector2[] uvs, int baseIdx)
  {
    uvs[baseIdx] = new Vector2(r.x / ATLAS_WIDTH, r.y / ATLAS_HEIGHT);
    uvs[baseIdx + 1] = new Vector2((r.x + r.width) / ATLAS_WIDTH, r.y / ATLAS_HEIGHT);
    uvs[baseIdx + 2] = new Vector2(r.x / ATLAS_WIDTH, (r.y + r.height) / ATLAS_HEIGHT);
    uvs[baseIdx + 3] = new Vector2((r.x + r.width) / ATLAS_WIDTH, (r.y + r.height) / ATLAS_HEIGHT);
  }

  void Update()
  {
    Vector3 camPos = Camera.main.transform.position;
    Quaternion camRot = Camera.main.transform.rotation;

    for (int i = 0; i < m_healthBars.Count; i++)
    {
      m_healthBars[i].Update(camPos);
    }

    _rebuildMesh(camPos, camRot);
  }

  /// <summary>
  /// Throws once 256 bars exist, the capacity of the preallocated vertex arrays. A new bar starts
  /// visible at level 0.
  /// </summary>
  public HealthBar AddHealthBar(Transform transformToTrack)
  {
    if (m_healthBars.Count >= MAX_HEALTH_BARS)
      throw new Exception("Too many healthbars - increase maximum");

    HealthBar hb = new HealthBar(transformToTrack);
    m_healthBars.Add(hb);
    return hb;
  }

  /// <summary>
  /// Removing a bar that is not registered does nothing.
  /// </summary>
  public void RemoveHealthBar(HealthBar hb)
  {
    m_healthBars.Remove(hb);
  }

  /// <summary>
  /// Six indices per visible bar, and six more when it shows stars; hidden bars add none.
  /// </summary>
  int _countNeededIndices()
  {
    int result = 0;
    for (int i = 0; i < m_healthBars.Count; i++)
    {
      HealthBar hb = m_healthBars[i];
      if (hb.Visible)
      {
        result += 6;
        if (hb.Level > 0)
          result += 6;
      }
    }
    return result;
  }

  void _rebuildMesh(Vector3 refPoint, Quaternion refRot)
  {
    //Used for full-sphere billboarding
    Vector3 billboardUp = Vector3.up;
    Vector3 billboardForward = Vector3.forward;

    if (FullBillboard)
    {
      billboardUp = refRot * Vector3.up;
      billboardForward = refRot * Vector3.forward;
    }

    //ensure the index buffer is the right size
    int neededIndices = _countNeededIndices();
    // Reallocated only when the count changes, so a steady scene keeps reusing one array.
    if (m_tris.Length != neededIndices)
      m_tris = new int[neededIndices];

    int nextIdx = 0;
    int tstart = 0;
    for (int i = 0; i < m_healthBars.Count; i++)
    {
      HealthBar hb = m_healthBars[i];
      if (!hb.Visible)
        continue;

      Matrix4x4 mat;
      if (FullBillboard)
      {
        // Puts the quad at the bar's position with the camera's forward and up, then applies the
        // bar's distance scale.
        mat = Matrix4x4.LookAt(hb.Position, hb.Position + billboardForward, billboardUp) * Matrix4x4.Scale(hb.Scale);
      }
      else
      {
        // Builds the basis from columns: a horizontal side axis, world up, the flattened direction
        // to the camera, and the position. The third column is not normalized, which has no effect
        // because every template vertex has a z of 0.
        Vector3 p = hb.Position;
        Vector3 dirToCam = refPoint - p;
        dirToCam.y = 0;
        Vector3 side = Vector3.Cross(dirToCam.normalized, Vector3.up);
        mat = new Matrix4x4(new Vector4(side.x, side.y, side.z, 0),
                           new Vector4(0, 1, 0, 0),
                           new Vector4(dirToCam.x, dirToCam.y, dirToCam.z, 0),
                           new Vector4(p.x, p.y, p.z, 1)) * Matrix4x4.Scale(hb.Scale);
      }


      ////////HEALTH BAR (GREENY BIT)//////////
      //build the mesh literally so that it is billboarded
      for (int j = 0; j < 4; j++)
      {
        m_verts[tstart + j] = mat.MultiplyPoint3x4(m_healthBarVerts[j]);
        // Every vertex of one bar carries the same Value in y, while x holds its extents entry.
        m_uvs[tstart + j] = new Vector2(m_healthBarExtents[j], hb.Value); //yes, this is right. we use the uv for the "progress" in X and Y
        m_uvs2[tstart + j] = m_healthBarUVs[j];
        m_colors[tstart + j] = hb.Color;
      }

      //Build indices for the healthbar bits
      m_tris[nextIdx + 0] = tstart + 0;
      m_tris[nextIdx + 1] = tstart + 2;
      m_tris[nextIdx + 2] = tstart + 1;
      m_tris[nextIdx + 3] = tstart + 2;
      m_tris[nextIdx + 4] = tstart + 3;
      m_tris[nextIdx + 5] = tstart + 1;

      // Each quad uses the two triangles 0-2-1 and 2-3-1, which share the edge between vertices 1
      // and 2. The cursors then advance by four vertices and six indices.
      tstart += 4;
      nextIdx += 6;

      ////////STARS//////////
      //only do stars if you need them
      if (hb.Level > 0)
      {
        Vector2[] starUVs = null;
        // Levels 1 to 3 pick their own star strip; any other level falls back to the one-star
        // strip.
        switch (hb.Level)
        {
          case 1: starUVs = m_oneStarUVs; break;
          case 2: starUVs = m_twoStarUVs; break;
          case 3: starUVs = m_threeStarUVs; break;
          default: starUVs = m_oneStarUVs; break;
        }

        for (int j = 0; j < 4; j++)
        {
          m_verts[tstart + j] = mat.MultiplyPoint3x4(m_starsVerts[j]);
          // Star vertices pass 1 as the value and use opaque white.
          m_uvs[tstart + j] = new Vector2(m_starsExtents[j], 1f);
          m_uvs2[tstart + j] = starUVs[j];
          m_colors[tstart + j] = new Color32(255, 255, 255, 255);
        }

        m_tris[nextIdx + 0] = tstart + 0;
        m_tris[nextIdx + 1] = tstart + 2;
        m_tris[nextIdx + 2] = tstart + 1;
        m_tris[nextIdx + 3] = tstart + 2;
        m_tris[nextIdx + 4] = tstart + 3;
        m_tris[nextIdx + 5] = tstart + 1;

        tstart += 4;
        nextIdx += 6;
      }
    }

    m_mesh.vertices = m_verts;
    m_mesh.colors32 = m_colors;
    m_mesh.uv = m_uvs;
    m_mesh.uv2 = m_uvs2;

    m_mesh.triangles = m_tris;
    // A 1000-unit box around the origin keeps the mesh from being culled, since its vertices are
    // built from the tracked transforms' world positions.
    m_mesh.bounds = new Bounds(Vector3.zero, new Vector3(1000f, 1000f, 1000f));
  }

  /////////////////////////////////////////////////////////////
  /// \class HealthBar
  /// \details Represents one healthbar
  /////////////////////////////////////////////////////////////
  public class HealthBar
  {
    public Vector3 Position;
    /// <summary>
    /// Setting Scale also resets the base scale that Update multiplies by the distance factor each
    /// frame.
    /// </summary>
    public Vector3 Scale
    {
      get { return m_currScale; }
      set { m_currScale = m_originalScale = value; }
    }
    public float Value;
    public Color32 Color
    {
      get { return m_color; }
      // Raises each channel, alpha included, to the power 2.2 before storing, so 0.5 becomes about
      // 0.218. The getter returns the stored, converted value.
      set
      {
        Color c = value;
        c.r = Mathf.Pow(c.r, 2.2f);
        c.g = Mathf.Pow(c.g, 2.2f);
        c.b = Mathf.Pow(c.b, 2.2f);
        c.a = Mathf.Pow(c.a, 2.2f);
        m_color = c;
      }
    }
    public bool Visible;
    public int Level;

    Vector3 m_originalScale;
    Transform m_transformToTrack;
    Color32 m_color;
    Vector3 m_currScale;

    float m_inc = 0.1f;
    float m_scaleMin = 1f;
    float m_scaleMinDist = 8f;
    float m_scaleMax = 2f;
    float m_scaleMaxDist = 24.5f;

    /////////////////////////////////////////////////////////////
    /// \method HealthBar
    /// \param transformToTrack  The transform to track
    /// \details Makes a new healthbar
    /////////////////////////////////////////////////////////////
    public HealthBar(Transform transformToTrack)
    {
      Visible = true;
      Scale = m_originalScale = Vector3.one;
      m_transformToTrack = transformToTrack;
      Level = 0;
    }

    /////////////////////////////////////////////////////////////
    /// \method Hide
    /// \details Hides the health bar
    /////////////////////////////////////////////////////////////
    public void Hide()
    {
      Visible = false;
    }

    /////////////////////////////////////////////////////////////
    /// \method Show
    /// \details Shows the health bar
    /////////////////////////////////////////////////////////////
    public void Show()
    {
      Visible = true;
    }

    /////////////////////////////////////////////////////////////
    /// \method Update
    /// \param camPos  Current camera position
    /// \details Per-frame update
    /////////////////////////////////////////////////////////////
    public void Update(Vector3 camPos)
    {
      // Copies the tracked transform's position, then rescales from the base scale while keeping z
      // at 1.
      Position = m_transformToTrack.position;

      float dist = Vector3.Distance(camPos, Position);
      m_currScale = m_originalScale * _getScale(dist);
      m_currScale.z = 1;
    }

	/////////////////////////////////////////////////////////////
	/// \method _getScale
	/// \param distanceFromCamera  Distance from camera
	/// \details Gets the scale based on distance
	/////////////////////////////////////////////////////////////
	public float _getScale(float distanceFromCamera)
	{
		// Maps distance linearly from scale 1 at distance 8 to scale 2 at distance 24.5, clamped
		// at both ends. The slope is 1/16.5 and the intercept about 0.515, so distance 16.25 gives
		// 1.5. In VR the clamped result is multiplied by 1.2, up to 2.4.
		float slope = (m_scaleMax - m_scaleMin) / (m_scaleMaxDist - m_scaleMinDist);
		float intercept = m_scaleMax - (slope * m_scaleMaxDist);
		float result = Mathf.Clamp((float)((slope * distanceFromCamera) + intercept), m_scaleMin, m_scaleMax);

    if (BootstrapMainUI.Instance.isVRMode)
    {
      result *= 1.2f;
    }

		return result;
	}
  }
}
}
