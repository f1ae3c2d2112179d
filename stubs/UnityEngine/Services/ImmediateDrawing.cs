// Stand-in for Unity's immediate-mode drawing (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, Gizmos, GL): there
// is no screen here, so nothing is drawn. State that callers set (GUI.color, Gizmos.color, Gizmos.matrix…) is kept
// and read back; GUI buttons are never pressed; GUIStyle.CalcSize estimates a size from the text.
using System;

namespace UnityEngine
{
    public class GUIContent
    {
        public static GUIContent none = new GUIContent(string.Empty);

        public GUIContent()
        {
            text = string.Empty;
            tooltip = string.Empty;
        }

        public GUIContent(string text) : this(text, null, string.Empty)
        {
        }

        public GUIContent(Texture image) : this(string.Empty, image, string.Empty)
        {
        }

        public GUIContent(string text, Texture image) : this(text, image, string.Empty)
        {
        }

        public GUIContent(string text, string tooltip) : this(text, null, tooltip)
        {
        }

        public GUIContent(Texture image, string tooltip) : this(string.Empty, image, tooltip)
        {
        }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text ?? string.Empty;
            this.image = image;
            this.tooltip = tooltip ?? string.Empty;
        }

        public GUIContent(GUIContent src)
        {
            text = src.text;
            image = src.image;
            tooltip = src.tooltip;
        }

        public string text { get; set; }

        public Texture image { get; set; }

        public string tooltip { get; set; }
    }

    public class GUIStyle
    {
        private const int k_DefaultFontSize = 13;

        public static GUIStyle none
        {
            get { return new GUIStyle(); }
        }

        public GUIStyle()
        {
            name = string.Empty;
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
            font = other.font;
        }

        public string name { get; set; }

        public int fontSize { get; set; }

        public Font font { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        /// <summary>The size of the content's text in a plain font: 0.6 of the font size a character, 1.2 of
        /// it a line (no font is rendered here).</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content != null ? content.text ?? string.Empty : string.Empty;
            float size = fontSize > 0 ? fontSize : k_DefaultFontSize;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            float width = fixedWidth > 0f ? fixedWidth : longest * size * 0.6f;
            float height = fixedHeight > 0f ? fixedHeight : lines.Length * size * 1.2f;
            return new Vector2(width, height);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            return CalcSize(content).y;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        private GUIStyle m_label = new GUIStyle { name = "label" };
        private GUIStyle m_button = new GUIStyle { name = "button" };
        private GUIStyle m_box = new GUIStyle { name = "box" };
        private GUIStyle m_textField = new GUIStyle { name = "textfield" };
        private GUIStyle m_textArea = new GUIStyle { name = "textarea" };
        private GUIStyle m_toggle = new GUIStyle { name = "toggle" };
        private GUIStyle m_window = new GUIStyle { name = "window" };

        public Font font { get; set; }

        public GUIStyle label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        public GUIStyle button
        {
            get { return m_button; }
            set { m_button = value; }
        }

        public GUIStyle box
        {
            get { return m_box; }
            set { m_box = value; }
        }

        public GUIStyle textField
        {
            get { return m_textField; }
            set { m_textField = value; }
        }

        public GUIStyle textArea
        {
            get { return m_textArea; }
            set { m_textArea = value; }
        }

        public GUIStyle toggle
        {
            get { return m_toggle; }
            set { m_toggle = value; }
        }

        public GUIStyle window
        {
            get { return m_window; }
            set { m_window = value; }
        }
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2,
    }

    public class GUI
    {
        private static GUISkin s_skin;

        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        public static Color contentColor { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        public static bool changed { get; set; }

        public static int depth { get; set; }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static string tooltip { get; set; } = string.Empty;

        public static GUISkin skin
        {
            get
            {
                if (s_skin == null)
                {
                    s_skin = ScriptableObject.CreateInstance<GUISkin>();
                }
                return s_skin;
            }
            set { s_skin = value; }
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, GUIContent content)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static void Box(Rect position, GUIContent content)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
        }

        /// <summary>Never pressed: no one clicks here.</summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static bool Button(Rect position, GUIContent content)
        {
            return false;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(GUIContent content, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }

        public static bool Button(GUIContent content, params GUILayoutOption[] options)
        {
            return false;
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return value;
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption();
        }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawRay(Ray r)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawMesh(Mesh mesh)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }

        public static void DrawMesh(Mesh mesh, int submeshIndex, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }

        public static void DrawWireMesh(Mesh mesh)
        {
        }

        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }

        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect)
        {
        }

        public static void DrawGUITexture(Rect screenRect, Texture texture)
        {
        }
    }

    public sealed class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int QUADS = 7;

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Color(Color c)
        {
        }
    }
}
