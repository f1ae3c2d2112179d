// Stand-in for TextMesh Pro (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField, TMP_FontAsset and
// the enums the game uses. Text and its settings are kept and read back; SetText formats its {n} / {n:d}
// placeholders with the float arguments as TMP does; textInfo counts the characters of the text without
// rich-text tags. Nothing is meshed or drawn. The input field takes the typed characters from Input while
// focused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200
    }

    public enum FontWeight
    {
        Thin = 100,
        ExtraLight = 200,
        Light = 300,
        Regular = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        Heavy = 800,
        Black = 900
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        TopFlush = 272,
        TopGeoAligned = 288,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        Flush = 528,
        CenterGeoAligned = 544,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BottomJustified = 1032,
        BottomFlush = 1040,
        BottomGeoAligned = 1056,
        BaselineLeft = 2049,
        Baseline = 2050,
        BaselineRight = 2052,
        BaselineJustified = 2056,
        BaselineFlush = 2064,
        BaselineGeoAligned = 2080,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
        MidlineJustified = 4104,
        MidlineFlush = 4112,
        MidlineGeoAligned = 4128,
        CaplineLeft = 8193,
        Capline = 8194,
        CaplineRight = 8196,
        CaplineJustified = 8200,
        CaplineFlush = 8208,
        CaplineGeoAligned = 8224
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public enum TextureMappingOptions
    {
        Character = 0,
        Line = 1,
        Paragraph = 2,
        MatchAspect = 3
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
        public int lineNumber;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];

        public TMP_TextInfo()
        {
        }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }

        public void Clear()
        {
            characterCount = 0;
            spriteCount = 0;
            spaceCount = 0;
            wordCount = 0;
            linkCount = 0;
            lineCount = 0;
            pageCount = 0;
        }
    }

    public abstract partial class TMP_Text
    {
        [SerializeField]
        protected string m_text = string.Empty;
        [SerializeField]
        protected TMP_FontAsset m_fontAsset;
        [SerializeField]
        protected Material m_sharedMaterial;
        [SerializeField]
        protected float m_fontSize = 36f;
        [SerializeField]
        protected float m_fontSizeMin;
        [SerializeField]
        protected float m_fontSizeMax;
        [SerializeField]
        protected bool m_enableAutoSizing;
        [SerializeField]
        protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField]
        protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField]
        protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField]
        protected bool m_enableWordWrapping = true;
        [SerializeField]
        protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField]
        protected Vector4 m_margin;
        [SerializeField]
        protected bool m_isRichText = true;
        [SerializeField]
        protected float m_characterSpacing;
        [SerializeField]
        protected float m_wordSpacing;
        [SerializeField]
        protected float m_lineSpacing;
        [SerializeField]
        protected float m_paragraphSpacing;
        [SerializeField]
        protected int m_maxVisibleCharacters = 99999;
        [SerializeField]
        protected int m_maxVisibleWords = 99999;
        [SerializeField]
        protected int m_maxVisibleLines = 99999;
        [SerializeField]
        protected int m_firstVisibleCharacter;
        [SerializeField]
        protected int m_pageToDisplay = 1;
        [SerializeField]
        protected bool m_isRightToLeft;
        [SerializeField]
        protected bool m_enableKerning = true;
        [SerializeField]
        protected bool m_enableExtraPadding;
        [SerializeField]
        protected bool m_parseCtrlCharacters = true;
        [SerializeField]
        protected bool m_autoSizeTextContainer;
        [SerializeField]
        protected Color m_outlineColor = Color.black;
        [SerializeField]
        protected float m_outlineWidth;
        [SerializeField]
        protected Color m_faceColor = Color.white;

        protected TMP_TextInfo m_textInfo;
        protected bool m_havePropertiesChanged;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                m_havePropertiesChanged = true;
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_sharedMaterial = value; }
        }

        public virtual Material fontMaterial
        {
            get { return fontSharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public override Material material
        {
            get { return fontSharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                color = new Color(c.r, c.g, c.b, value);
            }
        }

        public Color faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; }
        }

        public Color outlineColor
        {
            get { return m_outlineColor; }
            set { m_outlineColor = value; }
        }

        public float outlineWidth
        {
            get { return m_outlineWidth; }
            set { m_outlineWidth = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public float fontSizeMin
        {
            get { return m_fontSizeMin; }
            set { m_fontSizeMin = value; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public FontWeight fontWeight
        {
            get { return m_fontWeight; }
            set { m_fontWeight = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set { m_enableWordWrapping = value; }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; }
        }

        public virtual Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set { m_isRichText = value; }
        }

        public float characterSpacing
        {
            get { return m_characterSpacing; }
            set { m_characterSpacing = value; }
        }

        public float wordSpacing
        {
            get { return m_wordSpacing; }
            set { m_wordSpacing = value; }
        }

        public float lineSpacing
        {
            get { return m_lineSpacing; }
            set { m_lineSpacing = value; }
        }

        public float paragraphSpacing
        {
            get { return m_paragraphSpacing; }
            set { m_paragraphSpacing = value; }
        }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; }
        }

        public int maxVisibleWords
        {
            get { return m_maxVisibleWords; }
            set { m_maxVisibleWords = value; }
        }

        public int maxVisibleLines
        {
            get { return m_maxVisibleLines; }
            set { m_maxVisibleLines = value; }
        }

        public int firstVisibleCharacter
        {
            get { return m_firstVisibleCharacter; }
            set { m_firstVisibleCharacter = value; }
        }

        public int pageToDisplay
        {
            get { return m_pageToDisplay; }
            set { m_pageToDisplay = value; }
        }

        public bool isRightToLeftText
        {
            get { return m_isRightToLeft; }
            set { m_isRightToLeft = value; }
        }

        public bool enableKerning
        {
            get { return m_enableKerning; }
            set { m_enableKerning = value; }
        }

        public bool extraPadding
        {
            get { return m_enableExtraPadding; }
            set { m_enableExtraPadding = value; }
        }

        public bool parseCtrlCharacters
        {
            get { return m_parseCtrlCharacters; }
            set { m_parseCtrlCharacters = value; }
        }

        public bool autoSizeTextContainer
        {
            get { return m_autoSizeTextContainer; }
            set { m_autoSizeTextContainer = value; }
        }

        public bool havePropertiesChanged
        {
            get { return m_havePropertiesChanged; }
            set { m_havePropertiesChanged = value; }
        }

        public bool isTextOverflowing
        {
            get { return false; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_havePropertiesChanged)
                {
                    ForceMeshUpdate();
                }
                return m_textInfo;
            }
        }

        // Placeholders {n} or {n:d} (d decimal places) are replaced by the float arguments.
        public void SetText(string sourceText)
        {
            SetText(sourceText, true);
        }

        public void SetText(string sourceText, bool syncTextInputBox)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, float arg0)
        {
            text = FormatFloats(sourceText, new[] { arg0 });
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1, arg2 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1, arg2, arg3 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1, arg2, arg3, arg4 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1, arg2, arg3, arg4, arg5 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1, arg2, arg3, arg4, arg5, arg6 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6, float arg7)
        {
            text = FormatFloats(sourceText, new[] { arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7 });
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText == null ? string.Empty : sourceText.ToString();
        }

        public void SetText(char[] sourceText)
        {
            SetCharArray(sourceText);
        }

        public void SetText(char[] sourceText, int start, int length)
        {
            SetCharArray(sourceText, start, length);
        }

        // The characters up to the first '\0'.
        public void SetCharArray(char[] sourceText)
        {
            if (sourceText == null)
            {
                text = string.Empty;
                return;
            }
            SetCharArray(sourceText, 0, sourceText.Length);
        }

        public void SetCharArray(char[] sourceText, int start, int length)
        {
            if (sourceText == null || length <= 0)
            {
                text = string.Empty;
                return;
            }
            int end = Math.Min(sourceText.Length, start + length);
            StringBuilder builder = new StringBuilder(end - start);
            for (int i = start; i < end; ++i)
            {
                if (sourceText[i] == '\0')
                {
                    break;
                }
                builder.Append(sourceText[i]);
            }
            text = builder.ToString();
        }

        private static string FormatFloats(string format, float[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(format.Length + 16);
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                if (c == '{')
                {
                    int close = format.IndexOf('}', i + 1);
                    if (close > i + 1)
                    {
                        string inner = format.Substring(i + 1, close - i - 1);
                        string indexPart = inner;
                        string precisionPart = null;
                        int colon = inner.IndexOf(':');
                        if (colon >= 0)
                        {
                            indexPart = inner.Substring(0, colon);
                            precisionPart = inner.Substring(colon + 1);
                        }
                        int argIndex;
                        if (int.TryParse(indexPart, NumberStyles.None, CultureInfo.InvariantCulture, out argIndex) &&
                            argIndex >= 0 && argIndex < args.Length)
                        {
                            builder.Append(FormatFloat(args[argIndex], precisionPart));
                            i = close + 1;
                            continue;
                        }
                    }
                }
                builder.Append(c);
                ++i;
            }
            return builder.ToString();
        }

        private static string FormatFloat(float value, string precisionPart)
        {
            int decimals;
            if (!string.IsNullOrEmpty(precisionPart) &&
                int.TryParse(precisionPart, NumberStyles.None, CultureInfo.InvariantCulture, out decimals))
            {
                return FormatFixed(value, decimals);
            }
            if (!string.IsNullOrEmpty(precisionPart))
            {
                return value.ToString(precisionPart, CultureInfo.InvariantCulture);
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // Rounds half away from zero in float arithmetic, as TMP does (6.345f with 2 places gives 6.35).
        private static string FormatFixed(float value, int decimals)
        {
            decimals = Math.Min(decimals, 9);
            float pow = 1f;
            for (int i = 0; i < decimals; ++i)
            {
                pow *= 10f;
            }
            float scaled = (float)(Math.Abs(value) * pow);
            double rounded = Math.Floor((double)(float)(scaled + 0.5f));
            string digits = rounded.ToString("F0", CultureInfo.InvariantCulture);
            if (decimals > 0)
            {
                digits = digits.PadLeft(decimals + 1, '0');
                digits = digits.Substring(0, digits.Length - decimals) + "." + digits.Substring(digits.Length - decimals);
            }
            return (value < 0f && rounded != 0) ? "-" + digits : digits;
        }

        // The text without rich-text tags, as it would be shown.
        public string GetParsedText()
        {
            string source = m_text ?? string.Empty;
            if (!m_isRichText)
            {
                return source;
            }
            StringBuilder builder = new StringBuilder(source.Length);
            int i = 0;
            while (i < source.Length)
            {
                if (source[i] == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(source.Substring(i + 1, close - i - 1)))
                    {
                        i = close + 1;
                        continue;
                    }
                }
                builder.Append(source[i]);
                ++i;
            }
            string parsed = builder.ToString();
            if ((m_fontStyle & FontStyles.UpperCase) != 0 || (m_fontStyle & FontStyles.SmallCaps) != 0)
            {
                parsed = parsed.ToUpperInvariant();
            }
            else if ((m_fontStyle & FontStyles.LowerCase) != 0)
            {
                parsed = parsed.ToLowerInvariant();
            }
            return parsed;
        }

        private static bool IsTag(string inner)
        {
            if (inner.Length == 0 || inner.IndexOf('<') >= 0)
            {
                return false;
            }
            char first = inner[0];
            return char.IsLetter(first) || first == '/' || first == '#';
        }

        public void ForceMeshUpdate()
        {
            ForceMeshUpdate(false, false);
        }

        public void ForceMeshUpdate(bool ignoreActiveState)
        {
            ForceMeshUpdate(ignoreActiveState, false);
        }

        // Nothing is meshed; the text info is rebuilt from the parsed text.
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing)
        {
            if (m_textInfo == null)
            {
                m_textInfo = new TMP_TextInfo(this);
            }
            m_textInfo.Clear();
            string parsed = GetParsedText();
            if (m_textInfo.characterInfo.Length < parsed.Length)
            {
                m_textInfo.characterInfo = new TMP_CharacterInfo[Math.Max(parsed.Length, m_textInfo.characterInfo.Length * 2)];
            }
            int line = 0;
            bool inWord = false;
            for (int i = 0; i < parsed.Length; ++i)
            {
                char c = parsed[i];
                TMP_CharacterInfo info = new TMP_CharacterInfo();
                info.character = c;
                info.index = i;
                info.isVisible = !char.IsWhiteSpace(c) && !char.IsControl(c);
                info.lineNumber = line;
                m_textInfo.characterInfo[i] = info;
                if (c == '\n')
                {
                    ++line;
                }
                if (c == ' ')
                {
                    m_textInfo.spaceCount++;
                }
                if (char.IsLetterOrDigit(c))
                {
                    if (!inWord)
                    {
                        m_textInfo.wordCount++;
                    }
                    inWord = true;
                }
                else
                {
                    inWord = false;
                }
            }
            m_textInfo.characterCount = parsed.Length;
            m_textInfo.lineCount = parsed.Length == 0 ? 0 : line + 1;
            m_textInfo.pageCount = parsed.Length == 0 ? 0 : 1;
            m_havePropertiesChanged = false;
        }

        public virtual void UpdateMeshPadding()
        {
        }

        public void UpdateVertexData()
        {
        }

        public override void SetVerticesDirty()
        {
            m_havePropertiesChanged = true;
        }

        public override void SetLayoutDirty()
        {
            m_havePropertiesChanged = true;
        }

        public override void SetAllDirty()
        {
            m_havePropertiesChanged = true;
        }

        // Estimates: each character advances half the font size, each line is 1.2 font sizes high.
        public Vector2 GetPreferredValues()
        {
            return GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return GetPreferredValues(m_text, width, height);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string source = text ?? string.Empty;
            float advance = m_fontSize * 0.5f;
            float lineHeight = m_fontSize * 1.2f;
            string[] lines = source.Split('\n');
            float maxWidth = 0f;
            int lineCount = 0;
            for (int i = 0; i < lines.Length; ++i)
            {
                float lineWidth = lines[i].Length * advance;
                if (m_enableWordWrapping && !float.IsInfinity(width) && width > 0f && lineWidth > width)
                {
                    lineCount += (int)Math.Ceiling(lineWidth / width);
                    maxWidth = Math.Max(maxWidth, width);
                }
                else
                {
                    lineCount += 1;
                    maxWidth = Math.Max(maxWidth, lineWidth);
                }
            }
            return new Vector2(maxWidth + m_margin.x + m_margin.z, lineCount * lineHeight + m_margin.y + m_margin.w);
        }

        public virtual float preferredWidth
        {
            get { return GetPreferredValues().x; }
        }

        public virtual float preferredHeight
        {
            get { return GetPreferredValues().y; }
        }

        public Vector2 GetRenderedValues()
        {
            return GetPreferredValues();
        }

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            return GetPreferredValues();
        }

        public float renderedWidth
        {
            get { return GetRenderedValues().x; }
        }

        public float renderedHeight
        {
            get { return GetRenderedValues().y; }
        }
    }

    public partial class TextMeshProUGUI
    {
    }

    public partial class TextMeshPro
    {
        [SerializeField]
        private int m_sortingOrder;
        [SerializeField]
        private int m_sortingLayerID;

        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }

        public int sortingLayerID
        {
            get { return m_sortingLayerID; }
            set { m_sortingLayerID = value; }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }
    }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected TMP_Text m_TextComponent;
        [SerializeField]
        protected Graphic m_Placeholder;
        [SerializeField]
        protected string m_Text = string.Empty;
        [SerializeField]
        private int m_CharacterLimit;
        [SerializeField]
        private ContentType m_ContentType = ContentType.Standard;
        [SerializeField]
        private LineType m_LineType = LineType.SingleLine;
        [SerializeField]
        private bool m_ReadOnly;
        [SerializeField]
        private bool m_RichText = true;
        [SerializeField]
        private bool m_ResetOnDeActivation = true;
        [SerializeField]
        private bool m_OnFocusSelectAll = true;
        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField]
        private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField]
        private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField]
        private SelectionEvent m_OnDeselect = new SelectionEvent();

        private bool m_AllowInput;
        private bool m_ShouldActivateNextUpdate;
        private int m_CaretPosition;

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            string input = value ?? string.Empty;
            if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit)
            {
                input = input.Substring(0, m_CharacterLimit);
            }
            if (m_Text == input)
            {
                return;
            }
            m_Text = input;
            m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        public bool multiLine
        {
            get { return m_LineType != LineType.SingleLine; }
        }

        public bool readOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public bool richText
        {
            get { return m_RichText; }
            set { m_RichText = value; }
        }

        public bool resetOnDeActivation
        {
            get { return m_ResetOnDeActivation; }
            set { m_ResetOnDeActivation = value; }
        }

        public bool onFocusSelectAll
        {
            get { return m_OnFocusSelectAll; }
            set { m_OnFocusSelectAll = value; }
        }

        public int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string('*', m_Text.Length)
                    : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        // Focus arrives on the next frame, as in TMP.
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (m_AllowInput)
            {
                return;
            }
            m_ShouldActivateNextUpdate = true;
        }

        public void DeactivateInputField()
        {
            DeactivateInputField(false);
        }

        public void DeactivateInputField(bool clearSelection)
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (isActiveAndEnabled && IsInteractable())
                {
                    m_AllowInput = true;
                    m_CaretPosition = m_Text.Length;
                    if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject &&
                        !EventSystem.current.alreadySelecting)
                    {
                        EventSystem.current.SetSelectedGameObject(gameObject);
                    }
                }
                return;
            }
            if (!m_AllowInput)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                DeactivateInputField();
                return;
            }
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed))
            {
                return;
            }
            for (int i = 0; i < typed.Length; ++i)
            {
                char c = typed[i];
                if (c == '\b')
                {
                    if (!m_ReadOnly && m_Text.Length > 0 && m_CaretPosition > 0)
                    {
                        int at = m_CaretPosition - 1;
                        m_CaretPosition = at;
                        SetText(m_Text.Remove(at, 1), true);
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    if (m_LineType == LineType.MultiLineNewline)
                    {
                        Append('\n');
                    }
                    else
                    {
                        m_OnSubmit.Invoke(m_Text);
                        DeactivateInputField();
                        return;
                    }
                }
                else if (!char.IsControl(c))
                {
                    Append(c);
                }
            }
        }

        private void Append(char c)
        {
            if (m_ReadOnly || !IsValidChar(c))
            {
                return;
            }
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
            {
                return;
            }
            int at = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            string next = m_Text.Insert(at, c.ToString());
            m_CaretPosition = at + 1;
            SetText(next, true);
        }

        private bool IsValidChar(char c)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                case ContentType.Pin:
                    return char.IsDigit(c) || (c == '-' && m_CaretPosition == 0 && m_ContentType == ContentType.IntegerNumber);
                case ContentType.DecimalNumber:
                    return char.IsDigit(c) || c == '.' || c == ',' || (c == '-' && m_CaretPosition == 0);
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c);
                default:
                    return true;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            m_AllowInput = false;
            m_ShouldActivateNextUpdate = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_ShouldActivateNextUpdate = false;
            m_AllowInput = false;
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (!isFocused)
            {
                m_ShouldActivateNextUpdate = true;
            }
        }

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }
    }
}
