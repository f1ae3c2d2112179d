// Stand-in for Sirenix Odin Inspector (namespace Sirenix.OdinInspector): the base classes whose members Odin
// serializes (SerializedMonoBehaviour, SerializedScriptableObject; here plain engine classes: the engine
// stand-in copies their fields) and the inspector attributes, which only describe how the Unity editor shows
// a member; they hold what they are given and do nothing.
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Unlike Odin's, these bases add no serializer of their own, so fields Unity cannot serialize,
    /// such as dictionaries or interface-typed fields, get no extra handling from them.
    /// </summary>
    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }

    public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject
    {
    }

    public enum InfoMessageType
    {
        None,
        Info,
        Warning,
        Error
    }

    public enum InlineEditorModes
    {
        GUIOnly,
        GUIAndHeader,
        GUIAndPreview,
        SmallPreview,
        LargePreview,
        FullEditor
    }

    public enum DictionaryDisplayOptions
    {
        OneLine,
        Foldout,
        CollapsedFoldout,
        ExpandedFoldout
    }

    public enum TitleAlignments
    {
        Left,
        Centered,
        Right,
        Split
    }

    // Base of the attributes that put members into a named group.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID;
        public string GroupName;
        public float Order;

        protected PropertyGroupAttribute(string groupId, float order = 0f)
        {
            GroupID = groupId;
            Order = order;
            int slash = groupId == null ? -1 : groupId.LastIndexOf('/');
            GroupName = slash >= 0 ? groupId.Substring(slash + 1) : groupId;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ButtonAttribute : Attribute
    {
        public string Name;

        public ButtonAttribute()
        {
        }

        public ButtonAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class RequiredAttribute : Attribute
    {
        public RequiredAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class TitleAttribute : Attribute
    {
        public string Title;
        public string Subtitle;
        public bool Bold;
        public bool HorizontalLine;
        public TitleAlignments TitleAlignment;

        public TitleAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true)
        {
            Title = title;
            Subtitle = subtitle;
            TitleAlignment = titleAlignment;
            HorizontalLine = horizontalLine;
            Bold = bold;
        }
    }

    public sealed class TitleGroupAttribute : PropertyGroupAttribute
    {
        public string Subtitle;
        public TitleAlignments Alignment;
        public bool HorizontalLine;
        public bool BoldTitle;
        public bool Indent;

        public TitleGroupAttribute(string title, string subtitle = null, TitleAlignments alignment = TitleAlignments.Left, bool horizontalLine = true, bool boldTitle = true, bool indent = false, float order = 0f)
            : base(title, order)
        {
            Subtitle = subtitle;
            Alignment = alignment;
            HorizontalLine = horizontalLine;
            BoldTitle = boldTitle;
            Indent = indent;
        }
    }

    public sealed class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0f) : base(groupName, order)
        {
        }
    }

    public sealed class TabGroupAttribute : PropertyGroupAttribute
    {
        public const string DEFAULT_NAME = "_DefaultTabGroup";

        public string TabName;
        public bool UseFixedHeight;

        public TabGroupAttribute(string tab, bool useFixedHeight = false, float order = 0f) : this(DEFAULT_NAME, tab, useFixedHeight, order)
        {
        }

        public TabGroupAttribute(string group, string tab, bool useFixedHeight = false, float order = 0f) : base(group, order)
        {
            TabName = tab;
            UseFixedHeight = useFixedHeight;
        }
    }

    public sealed class HorizontalGroupAttribute : PropertyGroupAttribute
    {
        public float Width;
        public int MarginLeft;
        public int MarginRight;

        public HorizontalGroupAttribute(string group = "_DefaultHorizontalGroup", float width = 0f, int marginLeft = 0, int marginRight = 0, float order = 0f) : base(group, order)
        {
            Width = width;
            MarginLeft = marginLeft;
            MarginRight = marginRight;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class HideIfAttribute : Attribute
    {
        public string MemberName;
        public bool Animate;

        public HideIfAttribute(string memberName, bool animate = true)
        {
            MemberName = memberName;
            Animate = animate;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public string MemberName;
        public bool Animate;

        public ShowIfAttribute(string memberName, bool animate = true)
        {
            MemberName = memberName;
            Animate = animate;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class InfoBoxAttribute : Attribute
    {
        public string Message;
        public InfoMessageType InfoMessageType;
        public string VisibleIf;

        public InfoBoxAttribute(string message, InfoMessageType infoMessageType = InfoMessageType.Info, string visibleIfMemberName = null)
        {
            Message = message;
            InfoMessageType = infoMessageType;
            VisibleIf = visibleIfMemberName;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class DetailedInfoBoxAttribute : Attribute
    {
        public string Message;
        public string Details;
        public InfoMessageType InfoMessageType;
        public string VisibleIf;

        public DetailedInfoBoxAttribute(string message, string details, InfoMessageType infoMessageType = InfoMessageType.Info, string visibleIf = null)
        {
            Message = message;
            Details = details;
            InfoMessageType = infoMessageType;
            VisibleIf = visibleIf;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class TableListAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class TableColumnWidthAttribute : Attribute
    {
        public int Width;
        public bool Resizable = true;

        public TableColumnWidthAttribute(int width, bool resizable = true)
        {
            Width = width;
            Resizable = resizable;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class TableMatrixAttribute : Attribute
    {
        public string DrawElementMethod;
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ValueDropdownAttribute : Attribute
    {
        public string MemberName;

        public ValueDropdownAttribute(string memberName)
        {
            MemberName = memberName;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ListDrawerSettingsAttribute : Attribute
    {
        public string ListElementLabelName;
        public string OnBeginListElementGUI;
        public string OnEndListElementGUI;
        public bool ShowIndexLabels;
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class LabelTextAttribute : Attribute
    {
        public string Text;

        public LabelTextAttribute(string text)
        {
            Text = text;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class LabelWidthAttribute : Attribute
    {
        public float Width;

        public LabelWidthAttribute(float width)
        {
            Width = width;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class InlineButtonAttribute : Attribute
    {
        public string MemberMethod;
        public string Label;

        public InlineButtonAttribute(string memberMethod, string label = null)
        {
            MemberMethod = memberMethod;
            Label = label;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class EnumToggleButtonsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class InlineEditorAttribute : Attribute
    {
        public InlineEditorModes Mode;
        public bool DrawHeader;
        public bool DrawGUI;
        public bool DrawPreview;

        public InlineEditorAttribute(InlineEditorModes inlineEditorMode = InlineEditorModes.GUIOnly)
        {
            Mode = inlineEditorMode;
            DrawGUI = true;
            DrawHeader = inlineEditorMode == InlineEditorModes.GUIAndHeader || inlineEditorMode == InlineEditorModes.FullEditor;
            DrawPreview = inlineEditorMode == InlineEditorModes.GUIAndPreview || inlineEditorMode == InlineEditorModes.SmallPreview
                || inlineEditorMode == InlineEditorModes.LargePreview || inlineEditorMode == InlineEditorModes.FullEditor;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class HideLabelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ValidateInputAttribute : Attribute
    {
        public string Condition;
        public string DefaultMessage;
        public InfoMessageType MessageType;

        public ValidateInputAttribute(string condition, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error)
        {
            Condition = condition;
            DefaultMessage = defaultMessage;
            MessageType = messageType;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class DictionaryDrawerSettingsAttribute : Attribute
    {
        public DictionaryDisplayOptions DisplayMode;
    }
}

namespace Sirenix.Serialization
{
    // Marks a member for Odin's serializer (which keeps it where Unity's would not).
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}
