// Stand-in for Unity's immediate-mode drawing (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, Gizmos, GL): there
// is no screen here, so nothing is drawn. State that callers set (GUI.color, Gizmos.color, Gizmos.matrix…) is kept
// and read back; GUI buttons are never pressed; GUIStyle.CalcSize estimates a size from the text.
using System;

namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent()
        {
            text = string.Empty;
            tooltip = string.Empty;
        }

        public GUIContent(string text) : this(text, null, string.Empty)
        {
        }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text ?? string.Empty;
            this.image = image;
            this.tooltip = tooltip ?? string.Empty;
        }

        public string text { get; set; }

        public Texture image { get; set; }

        public string tooltip { get; set; }
    }

    public class GUIStyle
    {
        private const int k_DefaultFontSize = 13;

        public GUIStyle()
        {
            name = string.Empty;
        }

        public string name { get; set; }

        public int fontSize { get; set; }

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
    }

    public sealed class GUISkin : ScriptableObject
    {
        private GUIStyle m_label = new GUIStyle { name = "label" };

        public GUIStyle label
        {
            get { return m_label; }
            set { m_label = value; }
        }
    }

    public class GUI
    {
        private static GUISkin s_skin;

        public static Color color { get; set; } = Color.white;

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

        public static void DrawTexture(Rect position, Texture image)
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

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            // Always false, so code guarded by the button never runs. Unity's GUILayout.Button
            // returns true in the frame the user clicks it.
            return false;
        }

        public static bool Button(GUIContent content, params GUILayoutOption[] options)
        {
            return false;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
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

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }

    public sealed class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
        }

        public static void Begin(int mode)
        {
        }
    }
}
