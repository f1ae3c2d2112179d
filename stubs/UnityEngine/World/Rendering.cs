// Stand-in for the Unity engine's renderers, meshes, textures, sprites and lights: nothing is drawn; values set
// are kept and read back. A renderer's `material` gives it its own copy of the shared material (as in Unity),
// and its bounds are its mesh's (or sprite's) bounds placed by the transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        BGRA32 = 14
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public partial class Renderer
    {
        private bool m_enabled = true;
        private Material[] m_materials = new Material[0];
        private ShadowCastingMode m_shadowCastingMode = ShadowCastingMode.On;
        private bool m_receiveShadows = true;
        private LightProbeUsage m_lightProbeUsage = LightProbeUsage.BlendProbes;
        private ReflectionProbeUsage m_reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        private MaterialPropertyBlock m_propertyBlock;
        private string m_sortingLayerName = "Default";

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        // Visible to a camera: the stand-in counts every enabled renderer on an active GameObject.
        public bool isVisible
        {
            get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                    m_materials = new Material[1];
                m_materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // This renderer's own copy of its first material, made on first use.
        public Material material
        {
            get
            {
                if (m_materials.Length == 0)
                    return null;
                m_materials[0] = OwnInstance(m_materials[0]);
                return m_materials[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                    m_materials[i] = OwnInstance(m_materials[i]);
                return (Material[])m_materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        public ShadowCastingMode shadowCastingMode
        {
            get { return m_shadowCastingMode; }
            set { m_shadowCastingMode = value; }
        }

        public bool receiveShadows
        {
            get { return m_receiveShadows; }
            set { m_receiveShadows = value; }
        }

        public LightProbeUsage lightProbeUsage
        {
            get { return m_lightProbeUsage; }
            set { m_lightProbeUsage = value; }
        }

        public ReflectionProbeUsage reflectionProbeUsage
        {
            get { return m_reflectionProbeUsage; }
            set { m_reflectionProbeUsage = value; }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get { return m_sortingLayerName; }
            set { m_sortingLayerName = value; }
        }

        public int sortingLayerID { get; set; }

        public Transform probeAnchor { get; set; }

        // World-space bounds: the local bounds placed by the transform.
        public Bounds bounds
        {
            get { return TransformBounds(transform, LocalBounds); }
        }

        public bool HasPropertyBlock()
        {
            return m_propertyBlock != null && !m_propertyBlock.isEmpty;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_propertyBlock = null;
                return;
            }
            m_propertyBlock = new MaterialPropertyBlock();
            m_propertyBlock.m_values.CopyFrom(properties.m_values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null)
                return;
            if (m_propertyBlock == null)
                dest.Clear();
            else
                dest.m_values.CopyFrom(m_propertyBlock.m_values);
        }

        internal virtual Bounds LocalBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                    return filter.sharedMesh.bounds;
                return new Bounds(Vector3.zero, Vector3.zero);
            }
        }

        private Material OwnInstance(Material m)
        {
            if (m == null || m.m_instanceOwner == this)
                return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.m_instanceOwner = this;
            return copy;
        }

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 c = local.center;
            Vector3 e = local.extents;
            Bounds result = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? c.x - e.x : c.x + e.x,
                    (i & 2) == 0 ? c.y - e.y : c.y + e.y,
                    (i & 4) == 0 ? c.z - e.z : c.z + e.z);
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public partial class MeshRenderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public partial class SkinnedMeshRenderer
    {
        private Transform[] m_bones = new Transform[0];
        private Bounds m_localBounds;
        private bool m_localBoundsSet;

        public Mesh sharedMesh { get; set; }

        public Transform[] bones
        {
            get { return m_bones; }
            set { m_bones = value ?? new Transform[0]; }
        }

        public Transform rootBone { get; set; }

        public bool updateWhenOffscreen { get; set; }

        public Bounds localBounds
        {
            get { return m_localBoundsSet ? m_localBounds : (sharedMesh != null ? sharedMesh.bounds : new Bounds()); }
            set
            {
                m_localBounds = value;
                m_localBoundsSet = true;
            }
        }

        public void BakeMesh(Mesh mesh)
        {
            if (mesh != null && sharedMesh != null)
                mesh.CopyFrom(sharedMesh);
        }

        internal override Bounds LocalBounds
        {
            get { return localBounds; }
        }
    }

    public partial class SpriteRenderer
    {
        private Color m_color = Color.white;
        private Vector2 m_size = Vector2.one;

        public Sprite sprite { get; set; }

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }

        public Vector2 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        internal override Bounds LocalBounds
        {
            get { return sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero); }
        }
    }

    public partial class LineRenderer
    {
        private Vector3[] m_positions = new Vector3[0];
        private float m_startWidth = 1f;
        private float m_endWidth = 1f;
        private float m_widthMultiplier = 1f;
        private Color m_startColor = Color.white;
        private Color m_endColor = Color.white;
        private bool m_useWorldSpace = true;

        public int positionCount
        {
            get { return m_positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(m_positions, resized, Math.Min(m_positions.Length, resized.Length));
                m_positions = resized;
            }
        }

        public int numPositions
        {
            get { return positionCount; }
            set { positionCount = value; }
        }

        public float startWidth
        {
            get { return m_startWidth; }
            set { m_startWidth = value; }
        }

        public float endWidth
        {
            get { return m_endWidth; }
            set { m_endWidth = value; }
        }

        public float widthMultiplier
        {
            get { return m_widthMultiplier; }
            set { m_widthMultiplier = value; }
        }

        public Color startColor
        {
            get { return m_startColor; }
            set { m_startColor = value; }
        }

        public Color endColor
        {
            get { return m_endColor; }
            set { m_endColor = value; }
        }

        public bool useWorldSpace
        {
            get { return m_useWorldSpace; }
            set { m_useWorldSpace = value; }
        }

        public bool loop { get; set; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_positions.Length)
                m_positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_positions.Length ? m_positions[index] : Vector3.zero;
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null)
                return;
            int n = Math.Min(positions.Length, m_positions.Length);
            Array.Copy(positions, m_positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null)
                return 0;
            int n = Math.Min(positions.Length, m_positions.Length);
            Array.Copy(m_positions, positions, n);
            return n;
        }

        public void SetWidth(float start, float end)
        {
            m_startWidth = start;
            m_endWidth = end;
        }

        public void SetColors(Color start, Color end)
        {
            m_startColor = start;
            m_endColor = end;
        }

        internal override Bounds LocalBounds
        {
            get
            {
                if (m_positions.Length == 0)
                    return new Bounds(Vector3.zero, Vector3.zero);
                Bounds b = new Bounds(m_positions[0], Vector3.zero);
                foreach (Vector3 p in m_positions)
                    b.Encapsulate(p);
                return b;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        private float m_time = 5f;
        private float m_startWidth = 1f;
        private float m_endWidth = 1f;
        private float m_minVertexDistance = 0.1f;
        private bool m_emitting = true;
        private Color m_startColor = Color.white;
        private Color m_endColor = Color.white;

        public float time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public float startWidth
        {
            get { return m_startWidth; }
            set { m_startWidth = value; }
        }

        public float endWidth
        {
            get { return m_endWidth; }
            set { m_endWidth = value; }
        }

        public float minVertexDistance
        {
            get { return m_minVertexDistance; }
            set { m_minVertexDistance = value; }
        }

        public bool emitting
        {
            get { return m_emitting; }
            set { m_emitting = value; }
        }

        public Color startColor
        {
            get { return m_startColor; }
            set { m_startColor = value; }
        }

        public Color endColor
        {
            get { return m_endColor; }
            set { m_endColor = value; }
        }

        public bool autodestruct { get; set; }

        // The stand-in keeps no trail points.
        public int positionCount
        {
            get { return 0; }
        }

        public void Clear()
        {
        }
    }

    public class Projector : Behaviour
    {
        private float m_nearClipPlane = 0.1f;
        private float m_farClipPlane = 100f;
        private float m_fieldOfView = 60f;
        private float m_aspectRatio = 1f;
        private float m_orthographicSize = 10f;

        public Material material { get; set; }

        public float nearClipPlane
        {
            get { return m_nearClipPlane; }
            set { m_nearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_farClipPlane; }
            set { m_farClipPlane = value; }
        }

        public float fieldOfView
        {
            get { return m_fieldOfView; }
            set { m_fieldOfView = value; }
        }

        public float aspectRatio
        {
            get { return m_aspectRatio; }
            set { m_aspectRatio = value; }
        }

        public bool orthographic { get; set; }

        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }

        public int ignoreLayers { get; set; }
    }

    public class MeshFilter : Component
    {
        private Mesh m_mesh;
        private bool m_ownsMesh;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set
            {
                m_mesh = value;
                m_ownsMesh = false;
            }
        }

        // This filter's own copy of the shared mesh, made on first use (as in Unity).
        public Mesh mesh
        {
            get
            {
                if (m_mesh != null && !m_ownsMesh)
                {
                    Mesh copy = new Mesh();
                    copy.CopyFrom(m_mesh);
                    copy.name = m_mesh.name + " Instance";
                    m_mesh = copy;
                    m_ownsMesh = true;
                }
                else if (m_mesh == null)
                {
                    m_mesh = new Mesh();
                    m_ownsMesh = true;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_ownsMesh = true;
            }
        }
    }

    public partial class Mesh
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector4[] m_tangents = new Vector4[0];
        private Vector2[] m_uv = new Vector2[0];
        private Vector2[] m_uv2 = new Vector2[0];
        private Vector2[] m_uv3 = new Vector2[0];
        private Vector2[] m_uv4 = new Vector2[0];
        private Color[] m_colors = new Color[0];
        private List<int[]> m_subMeshes = new List<int[]> { new int[0] };
        private Bounds m_bounds;
        private Matrix4x4[] m_bindposes = new Matrix4x4[0];

        public Mesh()
        {
            name = "";
        }

        public bool isReadable
        {
            get { return true; }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_bindposes.Clone(); }
            set { m_bindposes = value != null ? (Matrix4x4[])value.Clone() : new Matrix4x4[0]; }
        }

        public int vertexCount
        {
            get { return m_vertices.Length; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_tangents.Clone(); }
            set { m_tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_uv2.Clone(); }
            set { m_uv2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector2[] uv3
        {
            get { return (Vector2[])m_uv3.Clone(); }
            set { m_uv3 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector2[] uv4
        {
            get { return (Vector2[])m_uv4.Clone(); }
            set { m_uv4 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])m_colors.Clone(); }
            set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_colors.Length];
                for (int i = 0; i < m_colors.Length; i++)
                    result[i] = m_colors[i];
                return result;
            }
            set
            {
                if (value == null)
                {
                    m_colors = new Color[0];
                    return;
                }
                m_colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++)
                    m_colors[i] = value[i];
            }
        }

        // All sub-meshes' triangles together.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in m_subMeshes)
                    all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                m_subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
            }
        }

        public int subMeshCount
        {
            get { return m_subMeshes.Count; }
            set
            {
                int n = Math.Max(0, value);
                while (m_subMeshes.Count < n)
                    m_subMeshes.Add(new int[0]);
                if (m_subMeshes.Count > n)
                    m_subMeshes.RemoveRange(n, m_subMeshes.Count - n);
            }
        }

        public Bounds bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public int[] GetTriangles(int submesh)
        {
            return submesh >= 0 && submesh < m_subMeshes.Count ? (int[])m_subMeshes[submesh].Clone() : new int[0];
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0)
                return;
            if (submesh >= m_subMeshes.Count)
                subMeshCount = submesh + 1;
            m_subMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles != null ? triangles.ToArray() : null, submesh);
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices != null ? inVertices.ToArray() : null;
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            normals = inNormals != null ? inNormals.ToArray() : null;
        }

        public void SetColors(List<Color> inColors)
        {
            colors = inColors != null ? inColors.ToArray() : null;
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs != null ? uvs.ToArray() : null;
            switch (channel)
            {
                case 0: uv = a; break;
                case 1: uv2 = a; break;
                case 2: uv3 = a; break;
                case 3: uv4 = a; break;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool keepVertexLayout)
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_tangents = new Vector4[0];
            m_uv = new Vector2[0];
            m_uv2 = new Vector2[0];
            m_uv3 = new Vector2[0];
            m_uv4 = new Vector2[0];
            m_colors = new Color[0];
            m_subMeshes = new List<int[]> { new int[0] };
            m_bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            for (int i = 1; i < m_vertices.Length; i++)
                b.Encapsulate(m_vertices[i]);
            m_bounds = b;
        }

        // Vertex normals as the normalized sum of the normals of the triangles that use each vertex.
        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_vertices.Length];
            foreach (int[] sub in m_subMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i];
                    int b = sub[i + 1];
                    int c = sub[i + 2];
                    if (a >= normals.Length || b >= normals.Length || c >= normals.Length)
                        continue;
                    Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                    normals[a] += n;
                    normals[b] += n;
                    normals[c] += n;
                }
            }
            for (int i = 0; i < normals.Length; i++)
                normals[i] = normals[i].normalized;
            m_normals = normals;
        }

        public void RecalculateTangents()
        {
        }

        public void MarkDynamic()
        {
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        internal void CopyFrom(Mesh source)
        {
            m_vertices = (Vector3[])source.m_vertices.Clone();
            m_normals = (Vector3[])source.m_normals.Clone();
            m_tangents = (Vector4[])source.m_tangents.Clone();
            m_uv = (Vector2[])source.m_uv.Clone();
            m_uv2 = (Vector2[])source.m_uv2.Clone();
            m_uv3 = (Vector2[])source.m_uv3.Clone();
            m_uv4 = (Vector2[])source.m_uv4.Clone();
            m_colors = (Color[])source.m_colors.Clone();
            m_subMeshes = new List<int[]>();
            foreach (int[] sub in source.m_subMeshes)
                m_subMeshes.Add((int[])sub.Clone());
            m_bounds = source.m_bounds;
            m_bindposes = (Matrix4x4[])source.m_bindposes.Clone();
        }
    }

    public partial class Texture
    {
        private int m_width;
        private int m_height;
        private FilterMode m_filterMode = FilterMode.Bilinear;
        private int m_anisoLevel = 1;

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public FilterMode filterMode
        {
            get { return m_filterMode; }
            set { m_filterMode = value; }
        }

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel
        {
            get { return m_anisoLevel; }
            set { m_anisoLevel = value; }
        }

        public float mipMapBias { get; set; }

        public Vector2 texelSize
        {
            get { return new Vector2(m_width > 0 ? 1f / m_width : 0f, m_height > 0 ? 1f / m_height : 0f); }
        }
    }

    public partial class Texture2D
    {
        private Color[] m_pixels = new Color[0];
        private TextureFormat m_format = TextureFormat.RGBA32;
        private bool m_mipChain = true;

        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
            m_format = textureFormat;
            m_mipChain = mipChain;
        }

        public TextureFormat format
        {
            get { return m_format; }
        }

        public int mipmapCount
        {
            get { return m_mipChain ? 1 + (int)Mathf.Log(Mathf.Max(1, Mathf.Max(width, height)), 2) : 1; }
        }

        public static Texture2D whiteTexture
        {
            get { return Filled(Color.white); }
        }

        public static Texture2D blackTexture
        {
            get { return Filled(Color.black); }
        }

        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0)
                return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            m_pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])m_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null)
                return;
            Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length));
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_pixels.Length];
            for (int i = 0; i < m_pixels.Length; i++)
                result[i] = m_pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null)
                return;
            int n = Math.Min(colors.Length, m_pixels.Length);
            for (int i = 0; i < n; i++)
                m_pixels[i] = colors[i];
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        private void Allocate(int w, int h)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            m_pixels = new Color[width * height];
        }

        private static Texture2D Filled(Color c)
        {
            Texture2D t = new Texture2D(4, 4);
            for (int i = 0; i < t.m_pixels.Length; i++)
                t.m_pixels[i] = c;
            return t;
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height)
            : this(width, height, RenderTextureFormat.Default, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat)
            : this(width, height, colorFormat, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
            : this()
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            autoGenerateMips = true;
        }

        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }
    }

    public partial class RenderTexture
    {
        private RenderTextureDescriptor m_descriptor;
        private bool m_created;

        private RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(new RenderTextureDescriptor(width, height, format, depth))
        {
            m_descriptor.sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            m_descriptor = desc;
            base.width = desc.width;
            base.height = desc.height;
        }

        public RenderTexture(RenderTexture textureToCopy)
            : this(textureToCopy.descriptor)
        {
        }

        public static RenderTexture active { get; set; }

        public override int width
        {
            get { return m_descriptor.width; }
            set
            {
                m_descriptor.width = value;
                base.width = value;
            }
        }

        public override int height
        {
            get { return m_descriptor.height; }
            set
            {
                m_descriptor.height = value;
                base.height = value;
            }
        }

        public RenderTextureDescriptor descriptor
        {
            get { return m_descriptor; }
            set { m_descriptor = value; }
        }

        public int depth
        {
            get { return m_descriptor.depthBufferBits; }
            set { m_descriptor.depthBufferBits = value; }
        }

        public RenderTextureFormat format
        {
            get { return m_descriptor.colorFormat; }
            set { m_descriptor.colorFormat = value; }
        }

        public bool useMipMap
        {
            get { return m_descriptor.useMipMap; }
            set { m_descriptor.useMipMap = value; }
        }

        public bool autoGenerateMips
        {
            get { return m_descriptor.autoGenerateMips; }
            set { m_descriptor.autoGenerateMips = value; }
        }

        public int antiAliasing
        {
            get { return m_descriptor.msaaSamples; }
            set { m_descriptor.msaaSamples = value; }
        }

        public bool sRGB
        {
            get { return m_descriptor.sRGB; }
        }

        public bool Create()
        {
            m_created = true;
            return true;
        }

        public void Release()
        {
            m_created = false;
        }

        public bool IsCreated()
        {
            return m_created;
        }

        public void DiscardContents()
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            RenderTexture rt = new RenderTexture(desc);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
                temp.Release();
        }
    }

    public partial class Sprite
    {
        private Rect m_rect;
        private Vector2 m_pivot;
        private float m_pixelsPerUnit = 100f;
        private Vector4 m_border;

        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect
        {
            get { return m_rect; }
        }

        public Rect textureRect
        {
            get { return m_rect; }
        }

        // The pivot in pixels from the rect's bottom-left corner.
        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_pixelsPerUnit; }
        }

        public Vector4 border
        {
            get { return m_border; }
        }

        public bool packed
        {
            get { return false; }
        }

        // Local bounds in world units, around the pivot.
        public Bounds bounds
        {
            get
            {
                float ppu = m_pixelsPerUnit > 0f ? m_pixelsPerUnit : 100f;
                Vector3 size = new Vector3(m_rect.width / ppu, m_rect.height / ppu, 0f);
                Vector3 center = new Vector3((m_rect.width * 0.5f - m_pivot.x) / ppu, (m_rect.height * 0.5f - m_pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }

        // pivot is relative to the rect (0..1), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.m_rect = rect;
            sprite.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_pixelsPerUnit = pixelsPerUnit;
            sprite.m_border = border;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public partial class Light
    {
        private LightType m_type = LightType.Point;
        private Color m_color = Color.white;
        private float m_intensity = 1f;
        private float m_range = 10f;
        private float m_spotAngle = 30f;
        private float m_shadowStrength = 1f;
        private float m_bounceIntensity = 1f;
        private int m_cullingMask = -1;

        public LightType type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public float intensity
        {
            get { return m_intensity; }
            set { m_intensity = value; }
        }

        public float range
        {
            get { return m_range; }
            set { m_range = value; }
        }

        public float spotAngle
        {
            get { return m_spotAngle; }
            set { m_spotAngle = value; }
        }

        public LightShadows shadows { get; set; }

        public float shadowStrength
        {
            get { return m_shadowStrength; }
            set { m_shadowStrength = value; }
        }

        public float bounceIntensity
        {
            get { return m_bounceIntensity; }
            set { m_bounceIntensity = value; }
        }

        public int cullingMask
        {
            get { return m_cullingMask; }
            set { m_cullingMask = value; }
        }

        public float colorTemperature { get; set; }

        public Texture cookie { get; set; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }

        public static void Blit(Texture source, Material mat, int pass = -1)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }
    }

    public static class RenderSettings
    {
        private static FogMode s_fogMode = FogMode.ExponentialSquared;
        private static Color s_fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        private static float s_fogDensity = 0.01f;
        private static float s_fogEndDistance = 300f;
        private static Color s_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        private static float s_ambientIntensity = 1f;
        private static float s_reflectionIntensity = 1f;

        public static Material skybox { get; set; }
        public static bool fog { get; set; }

        public static FogMode fogMode
        {
            get { return s_fogMode; }
            set { s_fogMode = value; }
        }

        public static Color fogColor
        {
            get { return s_fogColor; }
            set { s_fogColor = value; }
        }

        public static float fogDensity
        {
            get { return s_fogDensity; }
            set { s_fogDensity = value; }
        }

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance
        {
            get { return s_fogEndDistance; }
            set { s_fogEndDistance = value; }
        }

        public static Color ambientLight
        {
            get { return s_ambientLight; }
            set { s_ambientLight = value; }
        }

        public static Color ambientSkyColor
        {
            get { return s_ambientLight; }
            set { s_ambientLight = value; }
        }

        public static float ambientIntensity
        {
            get { return s_ambientIntensity; }
            set { s_ambientIntensity = value; }
        }

        public static float reflectionIntensity
        {
            get { return s_reflectionIntensity; }
            set { s_reflectionIntensity = value; }
        }

        public static Light sun { get; set; }
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }

    public partial class GameObject
    {
        // A GameObject with the primitive's mesh (a unit-sized mesh of the right bounds), a MeshRenderer and the
        // matching collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
                    break;
                case PrimitiveType.Capsule:
                    mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
                    break;
                case PrimitiveType.Cylinder:
                    mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
                    break;
                case PrimitiveType.Cube:
                    mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
                    break;
                case PrimitiveType.Plane:
                    mesh.bounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f));
                    break;
                default:
                    mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
                    break;
            }
            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cylinder:
                {
                    // Unity gives a cylinder a capsule collider.
                    go.AddComponent<CapsuleCollider>();
                    break;
                }
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                default:
                {
                    MeshCollider collider = go.AddComponent<MeshCollider>();
                    collider.sharedMesh = mesh;
                    break;
                }
            }
            return go;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        BlendProbesAndSkybox = 2,
        Simple = 3
    }
}
