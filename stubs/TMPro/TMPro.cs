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

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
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
        protected FontStyles m_fontStyle = FontStyles.Normal;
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

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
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

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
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

        /// <summary>
        /// Only raises the change flag; in TMP this also queues the component for a graphic rebuild
        /// of its mesh, which this stub never builds.
        /// </summary>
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
    }

    public partial class TextMeshProUGUI
    {
    }

    public partial class TextMeshPro
    {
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

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        private void SetText(string value, bool sendCallback)
        {
            // Assigned text is only null-coalesced and cut to the character limit. TMP also
            // filters it by the content type's validation, so a letter set on an IntegerNumber
            // field stays here but is dropped in TMP.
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

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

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
            // Escape only ends editing and keeps what was typed; TMP by default cancels and
            // restores the text the field had when it gained focus.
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
                    // Any number of '.' or ',' is taken here. TMP's decimal validation accepts a
                    // separator only while the text has none, so "1.2.3" can be typed here but not
                    // in TMP.
                    return char.IsDigit(c) || c == '.' || c == ',' || (c == '-' && m_CaretPosition == 0);
                case ContentType.Alphanumeric:
                    // Takes any Unicode letter or digit, such as 'é'; TMP's alphanumeric
                    // validation keeps only ASCII A-Z, a-z and 0-9.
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

        /// <summary>
        /// Empty here: TMP reads the focused field's key events in this handler, while this stub
        /// reads Input.inputString in LateUpdate instead.
        /// </summary>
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
