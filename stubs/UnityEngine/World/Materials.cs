// Stand-in for the Unity engine's materials and shaders: nothing is drawn; property values set on a material
// or a property block are kept in dictionaries by property id and read back. Shader.PropertyToID gives a stable
// id per name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Property values by id, shared by Material and MaterialPropertyBlock.
    internal class ShaderPropertyValues
    {
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Matrix4x4> Matrices = new Dictionary<int, Matrix4x4>();
        public readonly Dictionary<int, Vector2> TextureOffsets = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, Vector2> TextureScales = new Dictionary<int, Vector2>();

        public void Clear()
        {
            Floats.Clear();
            Ints.Clear();
            Colors.Clear();
            Vectors.Clear();
            Textures.Clear();
            Matrices.Clear();
            TextureOffsets.Clear();
            TextureScales.Clear();
        }

        public void CopyFrom(ShaderPropertyValues other)
        {
            Clear();
            Merge(other);
        }

        public void Merge(ShaderPropertyValues other)
        {
            foreach (KeyValuePair<int, float> p in other.Floats) Floats[p.Key] = p.Value;
            foreach (KeyValuePair<int, int> p in other.Ints) Ints[p.Key] = p.Value;
            foreach (KeyValuePair<int, Color> p in other.Colors) Colors[p.Key] = p.Value;
            foreach (KeyValuePair<int, Vector4> p in other.Vectors) Vectors[p.Key] = p.Value;
            foreach (KeyValuePair<int, Texture> p in other.Textures) Textures[p.Key] = p.Value;
            foreach (KeyValuePair<int, Matrix4x4> p in other.Matrices) Matrices[p.Key] = p.Value;
            foreach (KeyValuePair<int, Vector2> p in other.TextureOffsets) TextureOffsets[p.Key] = p.Value;
            foreach (KeyValuePair<int, Vector2> p in other.TextureScales) TextureScales[p.Key] = p.Value;
        }

        public float GetFloat(int id)
        {
            float f;
            if (Floats.TryGetValue(id, out f))
                return f;
            int i;
            if (Ints.TryGetValue(id, out i))
                return i;
            return 0f;
        }

        public Color GetColor(int id)
        {
            Color c;
            if (Colors.TryGetValue(id, out c))
                return c;
            Vector4 v;
            if (Vectors.TryGetValue(id, out v))
                return new Color(v.x, v.y, v.z, v.w);
            return new Color(0f, 0f, 0f, 0f);
        }
    }

    public partial class Shader
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_propertyNames = new List<string>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public Shader()
        {
        }

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public int renderQueue
        {
            // Always 2000 in this stub, whatever the shader, unlike Unity, where the value comes
            // from the shader's own queue (transparent shaders, for example, give 3000).
            // Material.renderQueue falls back to this value whenever its own stored queue is
            // negative.
            get { return 2000; }
        }

        // The shader of that name; the same object for the same name.
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            Shader shader;
            // Any name, even one no shader has, gives a new Shader in this stub, which is then
            // cached under that name. Unity's Shader.Find instead returns null for an unknown
            // name, so a caller's null check after Find is reached here only for a null name.
            if (!s_shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (name == null)
                name = "";
            int id;
            if (!s_propertyIds.TryGetValue(name, out id))
            {
                id = s_propertyNames.Count + 1;
                s_propertyIds[name] = id;
                s_propertyNames.Add(name);
            }
            return id;
        }
    }

    public partial class Material
    {
        private Shader m_shader;
        private int m_renderQueue = -1;
        private readonly ShaderPropertyValues m_values = new ShaderPropertyValues();
        private readonly HashSet<string> m_keywords = new HashSet<string>();
        private readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();
        internal Renderer m_instanceOwner;

        private static readonly int s_color = Shader.PropertyToID("_Color");

        private Material()
        {
        }

        public Material(Shader shader)
        {
            m_shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            name = source != null ? source.name : "";
            if (source != null)
                CopyAll(source);
        }

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        public Color color
        {
            get { return GetColor(s_color); }
            set { SetColor(s_color, value); }
        }

        // -1 means "the shader's queue".
        public int renderQueue
        {
            get
            {
                if (m_renderQueue >= 0)
                    return m_renderQueue;
                return m_shader != null ? m_shader.renderQueue : 2000;
            }
            set { m_renderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_values.Floats[nameID] = value; m_values.Ints.Remove(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_values.GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_values.Colors[nameID] = value; m_values.Vectors.Remove(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_values.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_values.Vectors[nameID] = value; m_values.Colors.Remove(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_values.Textures[nameID] = value; }

        private void CopyAll(Material source)
        {
            m_shader = source.m_shader;
            m_renderQueue = source.m_renderQueue;
            m_values.CopyFrom(source.m_values);
            foreach (string k in source.m_keywords)
                m_keywords.Add(k);
            foreach (KeyValuePair<string, string> t in source.m_tags)
                m_tags[t.Key] = t.Value;
            enableInstancing = source.enableInstancing;
        }
    }
}
