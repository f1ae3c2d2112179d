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

        public bool IsEmpty
        {
            get
            {
                return Floats.Count == 0 && Ints.Count == 0 && Colors.Count == 0 && Vectors.Count == 0
                    && Textures.Count == 0 && Matrices.Count == 0;
            }
        }

        public bool Has(int id)
        {
            return Floats.ContainsKey(id) || Ints.ContainsKey(id) || Colors.ContainsKey(id) || Vectors.ContainsKey(id)
                || Textures.ContainsKey(id) || Matrices.ContainsKey(id);
        }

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

        public int GetInt(int id)
        {
            int i;
            if (Ints.TryGetValue(id, out i))
                return i;
            float f;
            if (Floats.TryGetValue(id, out f))
                return (int)f;
            return 0;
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

        public Vector4 GetVector(int id)
        {
            Vector4 v;
            if (Vectors.TryGetValue(id, out v))
                return v;
            Color c;
            if (Colors.TryGetValue(id, out c))
                return new Vector4(c.r, c.g, c.b, c.a);
            return Vector4.zero;
        }

        public Texture GetTexture(int id)
        {
            Texture t;
            return Textures.TryGetValue(id, out t) ? t : null;
        }

        public Matrix4x4 GetMatrix(int id)
        {
            Matrix4x4 m;
            return Matrices.TryGetValue(id, out m) ? m : Matrix4x4.identity;
        }
    }

    public partial class Shader
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_propertyNames = new List<string>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();
        private static readonly ShaderPropertyValues s_globals = new ShaderPropertyValues();

        public Shader()
        {
        }

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public int renderQueue
        {
            get { return 2000; }
        }

        public bool isSupported
        {
            get { return true; }
        }

        public int maximumLOD { get; set; }

        // The shader of that name; the same object for the same name.
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            Shader shader;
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

        internal static string IdToName(int id)
        {
            return id >= 1 && id <= s_propertyNames.Count ? s_propertyNames[id - 1] : null;
        }

        public static void EnableKeyword(string keyword)
        {
            s_globalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_globalKeywords.Remove(keyword);
        }

        public static bool IsKeywordEnabled(string keyword)
        {
            return s_globalKeywords.Contains(keyword);
        }

        public static void SetGlobalFloat(string name, float value)
        {
            s_globals.Floats[PropertyToID(name)] = value;
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            s_globals.Floats[nameID] = value;
        }

        public static float GetGlobalFloat(string name)
        {
            return s_globals.GetFloat(PropertyToID(name));
        }

        public static void SetGlobalColor(string name, Color value)
        {
            s_globals.Colors[PropertyToID(name)] = value;
        }

        public static Color GetGlobalColor(string name)
        {
            return s_globals.GetColor(PropertyToID(name));
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            s_globals.Vectors[PropertyToID(name)] = value;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            return s_globals.GetVector(PropertyToID(name));
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            s_globals.Textures[PropertyToID(name)] = value;
        }

        public static Texture GetGlobalTexture(string name)
        {
            return s_globals.GetTexture(PropertyToID(name));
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
        private static readonly int s_mainTex = Shader.PropertyToID("_MainTex");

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

        public Material(string contents)
        {
            name = "";
            m_shader = Shader.Find(contents);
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

        public Texture mainTexture
        {
            get { return GetTexture(s_mainTex); }
            set { SetTexture(s_mainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(s_mainTex); }
            set { SetTextureOffset(s_mainTex, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(s_mainTex); }
            set { SetTextureScale(s_mainTex, value); }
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

        public string[] shaderKeywords
        {
            get { return new List<string>(m_keywords).ToArray(); }
            set
            {
                m_keywords.Clear();
                if (value != null)
                {
                    foreach (string k in value)
                        m_keywords.Add(k);
                }
            }
        }

        public bool enableInstancing { get; set; }

        public int passCount
        {
            get { return 1; }
        }

        public void EnableKeyword(string keyword)
        {
            m_keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_keywords.Contains(keyword);
        }

        // A property is known once a value was set for it (the stand-in has no shader source to read).
        public bool HasProperty(string name)
        {
            return m_values.Has(Shader.PropertyToID(name));
        }

        public bool HasProperty(int nameID)
        {
            return m_values.Has(nameID);
        }

        public void SetOverrideTag(string tag, string val)
        {
            m_tags[tag] = val;
        }

        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "")
        {
            string v;
            return m_tags.TryGetValue(tag, out v) ? v : defaultValue;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
                return;
            m_values.CopyFrom(mat.m_values);
            m_keywords.Clear();
            foreach (string k in mat.m_keywords)
                m_keywords.Add(k);
        }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (KeyValuePair<int, float> p in end.m_values.Floats)
                m_values.Floats[p.Key] = Mathf.Lerp(start.m_values.GetFloat(p.Key), p.Value, t);
            foreach (KeyValuePair<int, Color> p in end.m_values.Colors)
                m_values.Colors[p.Key] = Color.Lerp(start.m_values.GetColor(p.Key), p.Value, t);
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_values.Floats[nameID] = value; m_values.Ints.Remove(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_values.GetFloat(nameID); }

        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { m_values.Ints[nameID] = value; m_values.Floats.Remove(nameID); }
        public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return m_values.GetInt(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_values.Colors[nameID] = value; m_values.Vectors.Remove(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_values.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_values.Vectors[nameID] = value; m_values.Colors.Remove(nameID); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_values.GetVector(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_values.Textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_values.GetTexture(nameID); }

        public void SetMatrix(string name, Matrix4x4 value) { m_values.Matrices[Shader.PropertyToID(name)] = value; }
        public Matrix4x4 GetMatrix(string name) { return m_values.GetMatrix(Shader.PropertyToID(name)); }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { m_values.TextureOffsets[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }

        public Vector2 GetTextureOffset(int nameID)
        {
            Vector2 v;
            return m_values.TextureOffsets.TryGetValue(nameID, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { m_values.TextureScales[nameID] = value; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }

        public Vector2 GetTextureScale(int nameID)
        {
            Vector2 v;
            return m_values.TextureScales.TryGetValue(nameID, out v) ? v : Vector2.one;
        }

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

    // Per-renderer property overrides.
    public class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyValues m_values = new ShaderPropertyValues();

        public bool isEmpty
        {
            get { return m_values.IsEmpty; }
        }

        public void Clear()
        {
            m_values.Clear();
        }

        public void SetFloat(string name, float value) { m_values.Floats[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_values.Floats[nameID] = value; }
        public float GetFloat(string name) { return m_values.GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_values.GetFloat(nameID); }

        public void SetInt(string name, int value) { m_values.Ints[Shader.PropertyToID(name)] = value; }
        public void SetInt(int nameID, int value) { m_values.Ints[nameID] = value; }
        public int GetInt(string name) { return m_values.GetInt(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return m_values.GetInt(nameID); }

        public void SetColor(string name, Color value) { m_values.Colors[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_values.Colors[nameID] = value; }
        public Color GetColor(string name) { return m_values.GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_values.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { m_values.Vectors[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_values.Vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return m_values.GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_values.GetVector(nameID); }

        public void SetTexture(string name, Texture value) { m_values.Textures[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_values.Textures[nameID] = value; }
        public Texture GetTexture(string name) { return m_values.GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_values.GetTexture(nameID); }
    }
}
