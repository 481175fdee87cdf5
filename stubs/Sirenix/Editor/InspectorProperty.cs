// Stand-in for Odin Inspector's InspectorProperty: one member of an inspected object, its drawer chain and its default drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace Sirenix.OdinInspector.Editor
{
    /// <summary>
    /// Nested members are not child properties of one tree here: DrawNested builds a new
    /// PropertyTree for each nested value. Values are read and written by reflection through
    /// GetValue and SetValue. Odin's InspectorProperty instead exposes Children and a ValueEntry.
    /// </summary>
    public class InspectorProperty
    {
        readonly List<OdinDrawer> drawers;

        public PropertyTree Tree { get; }
        public MemberInfo Info { get; }
        public string Name => Info.Name;
        public string NiceName { get; }
        /// <summary>The member's declared type (null for methods).</summary>
        public Type ValueType { get; }
        /// <summary>The object that holds the member (Odin expressions and resolvers run against it).</summary>
        public object ParentValue => Tree.Target;
        public IReadOnlyList<Attribute> Attributes { get; }

        /// <summary>The label: LabelText, else Button's name for buttons, else the nice member name; null under HideLabel.</summary>
        public GUIContent Label => Has<HideLabelAttribute>() && !(Info is MethodInfo) ? null : new GUIContent(Text());

        internal InspectorProperty(PropertyTree tree, MemberInfo info)
        {
            Tree = tree;
            Info = info;
            NiceName = Nicify(info.Name);
            ValueType = info is FieldInfo f ? f.FieldType : (info as PropertyInfo)?.PropertyType;
            // As in Odin, Odin attributes on the member's type (e.g. [HideLabel] on a class) apply to the member too.
            var typeAttributes = ValueType?.GetCustomAttributes(true).OfType<Attribute>()
                .Where(a => a.GetType().Assembly == typeof(InspectorProperty).Assembly && !(a is PropertyGroupAttribute));
            Attributes = info.GetCustomAttributes(true).OfType<Attribute>().Concat(typeAttributes ?? Enumerable.Empty<Attribute>()).ToList();
            drawers = OdinDrawer.For(this);
        }

        public T GetAttribute<T>() where T : Attribute => Attributes.OfType<T>().FirstOrDefault();

        bool Has<T>() where T : Attribute => Attributes.OfType<T>().Any();

        string Text()
        {
            var text = (Info is MethodInfo ? GetAttribute<ButtonAttribute>()?.Name : null) ?? GetAttribute<LabelTextAttribute>()?.Text ?? NiceName;
            if (text.StartsWith("$", StringComparison.Ordinal) || text.StartsWith("@", StringComparison.Ordinal))
                text = OdinControls.Show(Tree.Resolve(text, typeof(string)));
            return text + PropertyTree.LabelSuffix;
        }

        /// <summary>"_courseNode" → "Course Node", "AddCategory" → "Add Category", "IOSBuilt" → "IOS Built".</summary>
        public static string Nicify(string name)
        {
            if (name.StartsWith("m_", StringComparison.Ordinal))
                name = name.Substring(2);
            name = name.TrimStart('_');
            var sb = new StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                var c = name[i];
                if (c == '_')
                {
                    sb.Append(' ');
                    continue;
                }
                var prev = i > 0 ? name[i - 1] : ' ';
                var next = i + 1 < name.Length ? name[i + 1] : ' ';
                if (i > 0 && char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev) || char.IsUpper(prev) && char.IsLower(next)) && sb[sb.Length - 1] != ' ')
                    sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }

        // ---- value ----

        public bool CanWrite => Info is FieldInfo f ? !f.IsLiteral && !f.IsInitOnly : Info is PropertyInfo p && p.SetMethod != null;

        public object GetValue()
        {
            switch (Info)
            {
                case FieldInfo f: return f.GetValue(f.IsStatic ? null : ParentValue);
                case PropertyInfo p:
                    try
                    {
                        return p.GetValue(p.GetMethod.IsStatic ? null : ParentValue);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException ?? e;
                    }
                default: return null;
            }
        }

        /// <summary>Writes the member when the value differs (always for structs), sets GUI.changed and runs OnValueChanged.</summary>
        public void SetValue(object value)
        {
            if (!CanWrite)
                return;
            var old = GetValue();
            if (Equals(old, value) && !(value != null && value.GetType().IsValueType && !OdinControls.IsLeaf(value.GetType())))
                return;
            try
            {
                if (Info is FieldInfo f)
                    f.SetValue(f.IsStatic ? null : ParentValue, value);
                else
                    ((PropertyInfo)Info).SetValue(((PropertyInfo)Info).SetMethod.IsStatic ? null : ParentValue, value);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            GUI.changed = true;
            Tree.Changed = true;
            foreach (var changed in Attributes.OfType<OnValueChangedAttribute>())
                Run(() => MemberAccess.Call(ParentValue, changed.Action, value));
        }

        /// <summary>Runs the project's callback; its exception is logged (the GUI goes on), except Unity's ExitGUI.</summary>
        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (!((e.InnerException ?? e) is ExitGUIException))
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        /// <summary>OnInspectorInit: a method carrying it runs, or the member names the method to run; once per object.</summary>
        internal void RunInit()
        {
            var init = GetAttribute<OnInspectorInitAttribute>();
            if (init == null)
                return;
            if (init.Action != null)
                Run(() => MemberAccess.Call(ParentValue, init.Action));
            else if (Info is MethodInfo m)
                Run(() => Invoke(m));
        }

        void Invoke(MethodInfo m)
        {
            // Each parameter gets its default value, else zero or null, and the method is called
            // at once. Odin's Button draws fields for a method's parameters so they can be filled
            // in before the call.
            var args = m.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            PropertyTree.WatchTask(m.Invoke(m.IsStatic ? null : ParentValue, args));
        }

        // ---- drawing ----

        public bool IsVisible() =>
            Attributes.OfType<ShowIfAttribute>().All(a => Tree.Condition(a.Condition))
            && !Attributes.OfType<HideIfAttribute>().Any(a => Tree.Condition(a.Condition));

        bool IsEnabled() =>
            !Has<ReadOnlyAttribute>()
            && Attributes.OfType<EnableIfAttribute>().All(a => Tree.Condition(a.Condition))
            && !Attributes.OfType<DisableIfAttribute>().Any(a => Tree.Condition(a.Condition));

        internal void Draw()
        {
            if (!IsVisible())
                return;
            var enabled = GUI.enabled;
            var color = GUI.color;
            GUI.enabled = enabled && IsEnabled();
            try
            {
                // Every box is printed with "(i)" whatever its message type; Odin draws info,
                // warning and error boxes differently. The message is printed as written, so "$"
                // or "@" text is not resolved.
                foreach (var info in Attributes.OfType<InfoBoxAttribute>())
                {
                    if (info.VisibleIf == null || Tree.Condition(info.VisibleIf))
                        OdinControls.Label($"(i) {info.Message}");
                }
                var tint = GetAttribute<GUIColorAttribute>();
                if (tint != null)
                    GUI.color = tint.Color;
                if (Info is MethodInfo m && !Has<ButtonAttribute>())
                {
                    if (Has<OnInspectorGUIAttribute>())
                        Run(() => Invoke(m));
                }
                else
                    DrawChain(0, Label);
            }
            catch (Exception e) when (!(e is ExitGUIException))
            {
                Debug.LogException(e);
            }
            finally
            {
                GUI.color = color;
                GUI.enabled = enabled;
            }
        }

        /// <summary>Runs the drawer at this place in the chain; past the last drawer, the default control.</summary>
        internal void DrawChain(int index, GUIContent label)
        {
            if (index < drawers.Count)
            {
                drawers[index].ChainIndex = index;
                drawers[index].Draw(label);
                return;
            }
            try
            {
                DrawDefault(label);
            }
            catch (ExitGUIException)
            {
                throw;
            }
            catch (Exception e)
            {
                OdinControls.Label($"{Text()}: ({e.GetType().Name}: {e.Message})");
            }
        }

        void DrawDefault(GUIContent label)
        {
            var shown = label != null && !string.IsNullOrEmpty(label.text);
            var text = shown ? label.text : Text();
            if (Info is MethodInfo method)
            {
                if (OdinControls.Button(text))
                    Run(() => Invoke(method));
                return;
            }
            var value = GetValue();
            var bar = GetAttribute<ProgressBarAttribute>();
            // The bar is read-only text of ten cells and a percentage. Odin draws a coloured bar
            // that can also be clicked to change the value.
            if (bar != null)
            {
                var fraction = bar.Max > bar.Min ? (Convert.ToDouble(value ?? 0) - bar.Min) / (bar.Max - bar.Min) : 0;
                fraction = Math.Max(0, Math.Min(1, fraction));
                var filled = (int)Math.Round(fraction * 10);
                OdinControls.Label($"{(shown ? text + ": " : "")}[{new string('#', filled)}{new string('-', 10 - filled)}] {Math.Round(fraction * 100)}%");
                return;
            }
            if (Has<DisplayAsStringAttribute>())
            {
                OdinControls.Label(shown ? $"{text}: {OdinControls.Show(value)}" : OdinControls.Show(value));
                return;
            }
            var dropdown = GetAttribute<ValueDropdownAttribute>();
            if (dropdown != null)
            {
                var items = new List<object>();
                try
                {
                    if (Tree.Resolve(dropdown.ValuesGetter, typeof(IEnumerable)) is IEnumerable source)
                        items = source.Cast<object>().ToList();
                }
                catch (Exception e)
                {
                    Tree.Report(dropdown.ValuesGetter, e);
                }
                var values = items.Select(i => i is IValueDropdownItem d ? d.GetValue() : i).ToArray();
                var names = items.Select(i => i is IValueDropdownItem d ? d.GetText() : OdinControls.Show(i)).ToArray();
                SetValue(OdinControls.Popup(text, value, values, names));
                return;
            }
            var type = ValueType == typeof(object) && value != null ? value.GetType() : ValueType;
            var wasEnabled = GUI.enabled;
            var leaf = OdinControls.IsLeaf(type);
            if (leaf || typeof(UnityEngine.Object).IsAssignableFrom(type) && !Has<InlineEditorAttribute>())
                GUI.enabled = wasEnabled && CanWrite;
            try
            {
                // Dictionaries are only counted and delegates only named. Odin draws dictionary
                // entries as editable rows.
                if (leaf)
                    SetValue(OdinControls.Field(text, value, type));
                else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    DrawObject(text, shown, (UnityEngine.Object)value);
                else if (value is IList list)
                    DrawList(text, list);
                else if (value is IDictionary dictionary)
                    OdinControls.Label($"{text}: {dictionary.Count} entries");
                else if (value == null || value is Delegate)
                    OdinControls.Label($"{text}: {(value == null ? "null" : value.GetType().Name)}");
                else
                {
                    if (shown)
                        OdinControls.Label(text);
                    DrawNested(value, shown, v => SetValue(v));
                }
            }
            finally
            {
                GUI.enabled = wasEnabled;
            }
        }

        void DrawObject(string text, bool shown, UnityEngine.Object value)
        {
            var inline = GetAttribute<InlineEditorAttribute>();
            if (inline == null || value == null)
            {
                SetValue(UnityEditor.EditorGUILayout.ObjectField(text, value, ValueType, true));
                return;
            }
            var header = shown && inline.ObjectFieldMode != InlineEditorObjectFieldModes.Hidden && inline.ObjectFieldMode != InlineEditorObjectFieldModes.CompletelyHidden;
            if (header)
                OdinControls.Label($"{text}: {OdinControls.Show(value)}");
            DrawNested(value, header, null);
        }

        /// <summary>An object's members, indented under its header; a changed struct is written back.</summary>
        void DrawNested(object value, bool indent, Action<object> writeBack)
        {
            if (PropertyTree.IsDrawing(value))
            {
                OdinControls.Label("(drawn above)");
                return;
            }
            if (indent)
                HostIO.Indent++;
            try
            {
                if (PropertyTree.Create(value).DrawMembers() && writeBack != null && !(value is UnityEngine.Object))
                {
                    Tree.Changed = true;
                    if (value.GetType().IsValueType)
                        writeBack(value);
                }
            }
            finally
            {
                if (indent)
                    HostIO.Indent--;
            }
        }

        /// <summary>A list or array: "Label (n)", its elements ("Label [i]"), and "[+ Label]" adding one (not for read-only table/list settings).</summary>
        void DrawList(string text, IList list)
        {
            var elementType = ValueType.IsArray ? ValueType.GetElementType()
                : ValueType.GetInterfaces().Concat(new[] { ValueType }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0] ?? typeof(object);
            var settings = GetAttribute<ListDrawerSettingsAttribute>();
            OdinControls.Label($"{text} ({list.Count})");
            HostIO.Indent++;
            var suffix = PropertyTree.LabelSuffix;
            try
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    var itemLabel = $"{text} [{i}]";
                    var type = item?.GetType() ?? elementType;
                    if (OdinControls.IsLeaf(type))
                    {
                        var changed = OdinControls.Field(itemLabel, item, type);
                        if (!Equals(changed, item))
                        {
                            list[i] = changed;
                            MarkChanged();
                        }
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    {
                        var changed = UnityEditor.EditorGUILayout.ObjectField(itemLabel, (UnityEngine.Object)item, typeof(UnityEngine.Object).IsAssignableFrom(elementType) ? elementType : type, true);
                        if (changed != (UnityEngine.Object)item)
                        {
                            list[i] = changed;
                            MarkChanged();
                        }
                    }
                    else if (item == null)
                        OdinControls.Label($"{itemLabel}: null");
                    else
                    {
                        var named = settings?.ListElementLabelName;
                        OdinControls.Label(named == null ? itemLabel : $"{itemLabel}: {OdinControls.Show(MemberAccess.Resolve(item, named, typeof(string)))}");
                        PropertyTree.LabelSuffix = $"{suffix} [{i}]";
                        var index = i;
                        DrawNested(item, true, v => list[index] = v);
                        PropertyTree.LabelSuffix = suffix;
                    }
                }
            }
            finally
            {
                PropertyTree.LabelSuffix = suffix;
                HostIO.Indent--;
            }
            if (GetAttribute<TableListAttribute>()?.IsReadOnly == true || settings != null && (settings.HideAddButton || settings.IsReadOnly) || list.IsFixedSize && !CanWrite)
                return;
            // Adding is the only list edit offered. Odin's list drawer also removes and reorders
            // elements.
            if (OdinControls.Button("+ " + text))
            {
                var item = NewElement(elementType);
                if (list.IsFixedSize)
                {
                    var array = Array.CreateInstance(elementType, list.Count + 1);
                    list.CopyTo(array, 0);
                    array.SetValue(item, list.Count);
                    SetValue(array);
                }
                else
                {
                    list.Add(item);
                    MarkChanged();
                }
            }
        }

        void MarkChanged()
        {
            GUI.changed = true;
            Tree.Changed = true;
            foreach (var changed in Attributes.OfType<OnValueChangedAttribute>())
                Run(() => MemberAccess.Call(ParentValue, changed.Action, GetValue()));
        }

        static object NewElement(Type type)
        {
            if (type == typeof(string))
                return "";
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            return Activator.CreateInstance(type, true);
        }
    }
}
