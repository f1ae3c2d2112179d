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

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public partial class Renderer
    {
        private bool m_enabled = true;
        private Material[] m_materials = new Material[0];
        private LightProbeUsage m_lightProbeUsage = LightProbeUsage.BlendProbes;
        private ReflectionProbeUsage m_reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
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

        private Material OwnInstance(Material m)
        {
            if (m == null || m.m_instanceOwner == this)
                return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.m_instanceOwner = this;
            return copy;
        }
    }

    public partial class MeshRenderer
    {
    }

    public partial class SkinnedMeshRenderer
    {
        private Transform[] m_bones = new Transform[0];

        public Mesh sharedMesh { get; set; }

        public Transform[] bones
        {
            get { return m_bones; }
            set { m_bones = value ?? new Transform[0]; }
        }
    }

    public partial class SpriteRenderer
    {
        private Color m_color = Color.white;
        private Vector2 m_size = Vector2.one;

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public Vector2 size
        {
            get { return m_size; }
            set { m_size = value; }
        }
    }

    public partial class LineRenderer
    {
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Nothing happens here because this stub records no trail points. In Unity, Clear removes
        /// every point the trail has built up.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class Projector : Behaviour
    {
        private float m_orthographicSize = 10f;

        public Material material { get; set; }

        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }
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
                // This stub stores the indices without checking them. Unity reports an error and
                // rejects the array when an index points past the vertex array.
                m_subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
            }
        }

        public Bounds bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored here. Unity uses it to decide whether the vertex attribute
        /// layout survives the clear.
        /// </summary>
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

        public void MarkDynamic()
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

        public int anisoLevel
        {
            get { return m_anisoLevel; }
            set { m_anisoLevel = value; }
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

        /// <summary>
        /// The linear flag is dropped here. Unity uses it to sample the texture without sRGB
        /// conversion when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
            m_format = textureFormat;
            m_mipChain = mipChain;
        }

        private void Allocate(int w, int h)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            m_pixels = new Color[width * height];
        }
    }

    public struct RenderTextureDescriptor
    {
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

        public void Release()
        {
            m_created = false;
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

        // pivot is relative to the rect (0..1), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        /// <summary>
        /// extrude and meshType are dropped here. Unity uses them to build the sprite's outline
        /// mesh.
        /// </summary>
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
    }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is copied here, so dest keeps its contents. Unity draws source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// This does nothing here. In Unity it updates the ambient lighting and reflection from the
        /// current environment settings.
        /// </summary>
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
            // The mesh gets only bounds, with no vertices or triangles. Unity's primitives come
            // with full geometry, so reading vertices from these meshes gives empty arrays here.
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
