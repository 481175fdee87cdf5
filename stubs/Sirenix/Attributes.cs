// Stand-in for Odin Inspector's attributes (Sirenix.OdinInspector); the reflection inspector reads them.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small = 0, Medium = 22, Large = 31, Gigantic = 62 }
    public enum InfoMessageType { None, Info, Warning, Error }
    public enum InlineEditorModes { GUIAndHeader, GUIOnly, GUIAndPreview, SmallPreview, LargePreview, FullEditor }
    public enum InlineEditorObjectFieldModes { Boxed, Foldout, Hidden, CompletelyHidden }

    public class ShowInInspectorAttribute : Attribute { }

    public class PropertyOrderAttribute : Attribute
    {
        public float Order;
        public PropertyOrderAttribute(float order = 0) { Order = order; }
    }

    public class LabelTextAttribute : Attribute
    {
        public string Text;
        public LabelTextAttribute(string text) { Text = text; }
    }

    public class LabelWidthAttribute : Attribute
    {
        public float Width;
        public LabelWidthAttribute(float width) { Width = width; }
    }

    public class HideLabelAttribute : Attribute { }

    public class HideReferenceObjectPickerAttribute : Attribute { }

    public class HideMonoScriptAttribute : Attribute { }

    public class DisplayAsStringAttribute : Attribute { }

    public class ReadOnlyAttribute : Attribute { }

    public class FilePathAttribute : Attribute { }

    /// <summary>Base of ShowIf/HideIf/EnableIf/DisableIf: a member name or an "@" expression.</summary>
    public abstract class ConditionAttribute : Attribute
    {
        public string Condition;
        public bool Animate;
        protected ConditionAttribute(string condition, bool animate) { Condition = condition; Animate = animate; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : ConditionAttribute
    {
        public ShowIfAttribute(string condition, bool animate = true) : base(condition, animate) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideIfAttribute : ConditionAttribute
    {
        public HideIfAttribute(string condition, bool animate = true) : base(condition, animate) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class EnableIfAttribute : ConditionAttribute
    {
        public EnableIfAttribute(string condition) : base(condition, false) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DisableIfAttribute : ConditionAttribute
    {
        public DisableIfAttribute(string condition) : base(condition, false) { }
    }

    public class PropertySpaceAttribute : Attribute
    {
        public float SpaceBefore;
        public float SpaceAfter;
        public PropertySpaceAttribute() { SpaceBefore = 8; }
        public PropertySpaceAttribute(float spaceBefore) { SpaceBefore = spaceBefore; }
        public PropertySpaceAttribute(float spaceBefore, float spaceAfter) { SpaceBefore = spaceBefore; SpaceAfter = spaceAfter; }
    }

    public class ProgressBarAttribute : Attribute
    {
        public double Min;
        public double Max;
        public float R, G, B;
        public ProgressBarAttribute(double min, double max, float r = 0.15f, float g = 0.47f, float b = 0.74f)
        {
            Min = min;
            Max = max;
            R = r;
            G = g;
            B = b;
        }
    }

    public class GUIColorAttribute : Attribute
    {
        public UnityEngine.Color Color;
        public GUIColorAttribute(float r, float g, float b, float a = 1f) { Color = new UnityEngine.Color(r, g, b, a); }
    }

    public class ButtonAttribute : Attribute
    {
        public string Name;
        public int ButtonHeight;
        public bool DrawResult = true;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
        public ButtonAttribute(ButtonSizes size) { ButtonHeight = (int)size; }
        public ButtonAttribute(string name, ButtonSizes size) { Name = name; ButtonHeight = (int)size; }
    }

    public class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter;
        public ValueDropdownAttribute(string valuesGetter) { ValuesGetter = valuesGetter; }
    }

    public class OnValueChangedAttribute : Attribute
    {
        public string Action;
        public OnValueChangedAttribute(string action) { Action = action; }
    }

    /// <summary>On a method: the method runs once per target; on a member: the named method runs.</summary>
    public class OnInspectorInitAttribute : Attribute
    {
        public string Action;
        public OnInspectorInitAttribute() { }
        public OnInspectorInitAttribute(string action) { Action = action; }
    }

    /// <summary>On a method: the method runs every draw, in its place among the members.</summary>
    public class OnInspectorGUIAttribute : Attribute { }

    public class InlineEditorAttribute : Attribute
    {
        public InlineEditorObjectFieldModes ObjectFieldMode;
        public bool Expanded;
        /// <summary>
        /// The mode argument is ignored in this stub, whereas Odin's attribute uses it to choose
        /// whether the header, the editor GUI and a preview are drawn.
        /// </summary>
        public InlineEditorAttribute(InlineEditorModes mode = InlineEditorModes.GUIAndHeader) { }
    }

    public class TableListAttribute : Attribute
    {
        public bool AlwaysExpanded;
        public bool IsReadOnly;
    }

    /// <summary>List options: HideAddButton/IsReadOnly drop the add button; ListElementLabelName names each element by that member.</summary>
    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool HideAddButton;
        public bool HideRemoveButton;
        public bool DraggableItems = true;
        public bool IsReadOnly;
        public bool ShowIndexLabels;
        public string ListElementLabelName;
    }

    public class TableColumnWidthAttribute : Attribute
    {
        public int Width;
        /// <summary>
        /// The resizable argument is dropped here; Odin's attribute keeps it to decide whether the
        /// user can drag the column's width.
        /// </summary>
        public TableColumnWidthAttribute(int width, bool resizable = true) { Width = width; }
    }

    public class InfoBoxAttribute : Attribute
    {
        public string Message;
        public InfoMessageType InfoMessageType;
        public string VisibleIf;
        public InfoBoxAttribute(string message, InfoMessageType type = InfoMessageType.Info, string visibleIfMemberName = null)
        {
            Message = message;
            InfoMessageType = type;
            VisibleIf = visibleIfMemberName;
        }
    }

    /// <summary>Base of the groups: a path ("A/B") whose last part is the group's name.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID;
        public string GroupName;
        public float Order;
        protected PropertyGroupAttribute(string groupId, float order)
        {
            GroupID = groupId;
            GroupName = groupId.Substring(groupId.LastIndexOf('/') + 1);
            Order = order;
        }
    }

    public class BoxGroupAttribute : PropertyGroupAttribute
    {
        public bool ShowLabel;
        /// <summary>
        /// The centerLabel argument is ignored in this stub, whereas Odin's attribute keeps it and
        /// centres the box's title when it is true.
        /// </summary>
        public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, float order = 0) : base(group, order)
        {
            ShowLabel = showLabel;
        }
    }

    public class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0) : base(groupName, order) { }
    }

    public class HorizontalGroupAttribute : PropertyGroupAttribute
    {
        public float Width;
        public int MarginLeft;
        /// <summary>
        /// The marginRight argument is dropped here; Odin's attribute keeps it as the space to the
        /// right of the member in the row.
        /// </summary>
        public HorizontalGroupAttribute(string group, float width = 0, int marginLeft = 0, int marginRight = 0, float order = 0) : base(group, order)
        {
            Width = width;
            MarginLeft = marginLeft;
        }
    }

    public class ResponsiveButtonGroupAttribute : PropertyGroupAttribute
    {
        public ResponsiveButtonGroupAttribute(string group = "_DefaultResponsiveButtonGroup") : base(group, 0) { }
    }

    /// <summary>A group shown while Condition (default: the group's name) is true.</summary>
    public class ShowIfGroupAttribute : PropertyGroupAttribute
    {
        public string Condition;
        public bool Animate;
        public ShowIfGroupAttribute(string path, bool animate = true) : base(path, 0) { Animate = animate; }
    }

    /// <summary>Items for a ValueDropdown: a text and its value.</summary>
    public interface IValueDropdownItem
    {
        string GetText();
        object GetValue();
    }

    public struct ValueDropdownItem<T> : IValueDropdownItem
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
        public string GetText() => Text;
        public object GetValue() => Value;
        public override string ToString() => Text ?? Value?.ToString() ?? string.Empty;
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
        public void Add(T value) => Add(new ValueDropdownItem<T>(value?.ToString() ?? "null", value));
    }
}

namespace Sirenix.Serialization
{
    /// <summary>Marks a member for Odin's serializer; the stand-in treats it like [SerializeField].</summary>
    public class OdinSerializeAttribute : Attribute { }
}
