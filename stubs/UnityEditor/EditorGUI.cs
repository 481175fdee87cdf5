// Stand-in for Unity's EditorGUI, EditorGUILayout, EditorStyles and EditorGUIUtility: IMGUI as text, one line per
// control through HostIO.Line, input taken from the host's queue by the control's label (else "#N", its place).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorGUI
    {
        static readonly Stack<bool> s_Changes = new Stack<bool>();
        static int s_Indent;

        public static int indentLevel
        {
            get => s_Indent;
            set
            {
                HostIO.Indent += value - s_Indent;
                s_Indent = value;
            }
        }

        internal static void Reset()
        {
            s_Indent = 0;
            s_Changes.Clear();
        }

        public static void BeginChangeCheck()
        {
            s_Changes.Push(GUI.changed);
            GUI.changed = false;
        }

        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed = (s_Changes.Count > 0 && s_Changes.Pop()) || changed;
            return changed;
        }

        /// <summary>
        /// This draws nothing and prints no line, unlike Unity, which fills the rect with the
        /// colour.
        /// </summary>
        public static void DrawRect(Rect rect, Color color) { }
        public static void DrawPreviewTexture(Rect position, Texture image) =>
            HostIO.Line($"[Preview {(image == null ? "none" : image.name)} {position.width:0}x{position.height:0}]");

        // The controls, shared by EditorGUILayout and PropertyField.

        static string Disabled => GUI.enabled ? "" : " (disabled)";

        internal static void Label(string label, string label2 = null) => HostIO.Line(label2 == null ? label ?? "" : $"{label}: {label2}");

        internal static string Text(string label, string text, bool password) => Controls.TextField(label, text, password);

        internal static T Number<T>(string label, T value, string range = "") where T : IConvertible
        {
            var name = HostIO.ControlName(label, null);
            if (GUI.enabled && HostIO.TakeText(name, out var typed))
            {
                try
                {
                    var parsed = (T)Convert.ChangeType(typed, typeof(T), CultureInfo.InvariantCulture);
                    GUI.changed |= !parsed.Equals(value);
                    value = parsed;
                }
                catch (Exception)
                {
                    HostIO.Print($"(not a number for {name}: {typed})");
                }
            }
            HostIO.Line($"{name}: {Convert.ToString(value, CultureInfo.InvariantCulture)}{range}{Disabled}");
            return value;
        }

        internal static bool Toggle(string label, bool value, bool foldout = false)
        {
            if (!foldout)
                return Controls.Toggle(label, value);
            var name = HostIO.ControlName(label, null);
            value ^= HostIO.TakeToggle(name);
            HostIO.Line($"{(value ? "v" : ">")} {name}");
            return value;
        }

        /// <summary>"Label: value (a | b | c)"; a queued choice (an option's text) selects it and sets GUI.changed.</summary>
        internal static int Popup(string label, int selected, string[] options, GUIStyle style)
        {
            options = options ?? new string[0];
            var name = HostIO.ControlName(label, style);
            if (GUI.enabled && HostIO.TakeChoice(name, out var choice))
            {
                int i = Array.FindIndex(options, o => string.Equals(o?.Trim(), choice?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (i >= 0)
                {
                    selected = i;
                    GUI.changed = true;
                }
                else
                    HostIO.Print($"(no option '{choice}' in {name})");
            }
            var value = selected >= 0 && selected < options.Length ? options[selected] : "";
            HostIO.Line($"{name}: {value} ({string.Join(" | ", options)}){Disabled}");
            return selected;
        }

        /// <summary>"Label: name (Type)"; the text typed is an asset path or a scene object's name ("None" clears).</summary>
        internal static Object ObjectField(string label, Object obj, Type type, bool allowSceneObjects)
        {
            var name = HostIO.ControlName(label, null);
            if (GUI.enabled && HostIO.TakeText(name, out var typed))
            {
                var found = typed == "" || typed == "None" ? null : typed.StartsWith("Assets/") ? AssetDatabase.LoadAssetAtPath(typed, type)
                    : !allowSceneObjects ? null : Object.FindObjectsOfType(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? type : typeof(Object), true)
                        .FirstOrDefault(o => o.name == typed);
                if (found == null && typed != "" && typed != "None")
                    HostIO.Print($"(no {type.Name} '{typed}' for {name})");
                else
                {
                    GUI.changed |= found != obj;
                    obj = found;
                }
            }
            HostIO.Line($"{name}: {(obj == null ? "None" : obj.name)} ({type.Name}){Disabled}");
            return obj;
        }

        /// <summary>
        /// This returns a fixed 400 by 20 rect stacked by control index rather than using Unity's
        /// layout. The Begin/End group calls below return this rect and group nothing.
        /// </summary>
        internal static Rect Row() => new Rect(0, HostIO.ControlIndex * 20f, 400, 20);
    }

    public static class EditorGUILayout
    {
        public static Rect BeginHorizontal(params GUILayoutOption[] options) => EditorGUI.Row();
        public static Rect BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => EditorGUI.Row();
        public static void EndHorizontal() { }
        public static Rect BeginVertical(params GUILayoutOption[] options) => EditorGUI.Row();
        public static Rect BeginVertical(GUIStyle style, params GUILayoutOption[] options) => EditorGUI.Row();
        public static void EndVertical() { }
        /// <summary>
        /// This returns the position unchanged, whereas Unity returns the position after the user
        /// scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }

        public static void LabelField(string label, params GUILayoutOption[] options) => EditorGUI.Label(label);
        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) => EditorGUI.Label(label);
        public static void LabelField(string label, string label2, params GUILayoutOption[] options) => EditorGUI.Label(label, label2);
        public static string TextField(string label, string text, params GUILayoutOption[] options) => EditorGUI.Text(label, text, false);
        public static string PasswordField(string label, string password, params GUILayoutOption[] options) => EditorGUI.Text(label, password, true);
        public static string PasswordField(GUIContent label, string password, params GUILayoutOption[] options) => EditorGUI.Text(label?.text, password, true);
        public static float Slider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => Slider(null, value, leftValue, rightValue);
        public static float Slider(string label, float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            Mathf.Clamp(EditorGUI.Number(label, value, $" ({leftValue}..{rightValue})"), leftValue, rightValue);
        public static bool Toggle(string label, bool value, params GUILayoutOption[] options) => EditorGUI.Toggle(label, value);
        public static bool Foldout(bool foldout, string content) => EditorGUI.Toggle(content, foldout, true);
        public static int Popup(int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => EditorGUI.Popup(null, selectedIndex, displayedOptions, null);
        public static int Popup(string label, int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => EditorGUI.Popup(label, selectedIndex, displayedOptions, null);
        public static Object ObjectField(string label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) =>
            EditorGUI.ObjectField(label, obj, objType, allowSceneObjects);

        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) => PropertyField(property, null, true);
        public static bool PropertyField(SerializedProperty property, bool includeChildren, params GUILayoutOption[] options) => PropertyField(property, null, includeChildren);

        /// <summary>Draws a serialized value through the [CustomPropertyDrawer] drawer for its type if there is one, else
        /// as the plain control for its type (nested objects and lists: their fields, indented).</summary>
        public static bool PropertyField(SerializedProperty property, GUIContent label, bool includeChildren, params GUILayoutOption[] options)
        {
            var text = label?.text ?? property.displayName;
            var drawer = DrawerFor(property.valueType);
            if (drawer != null)
            {
                EditorGUI.Label(text);
                HostIO.Indent++;
                try { drawer.OnGUI(EditorGUI.Row(), property, new GUIContent(text)); }
                finally { HostIO.Indent--; }
                return false;
            }
            var value = property.Value;
            object next = value;
            var type = property.valueType;
            if (type == typeof(bool))
                next = EditorGUI.Toggle(text, (bool)value);
            else if (type == typeof(string))
                next = EditorGUI.Text(text, (string)value, false);
            else if (type == typeof(float))
                next = EditorGUI.Number(text, (float)value);
            else if (type == typeof(double))
                next = EditorGUI.Number(text, (double)value);
            else if (type.IsPrimitive)
                next = Convert.ChangeType(EditorGUI.Number(text, Convert.ToInt64(value)), type);
            else if (type.IsEnum)
                next = Enum.GetValues(type).GetValue(Math.Max(0, EditorGUI.Popup(text, property.enumValueIndex, property.enumNames, null)));
            else if (typeof(Object).IsAssignableFrom(type))
                next = EditorGUI.ObjectField(text, value as Object, type, true);
            else if (property.isArray)
            {
                EditorGUI.Label($"{text} ({property.arraySize} items)");
                if (includeChildren)
                    Children(Enumerable.Range(0, property.arraySize).Select(property.GetArrayElementAtIndex));
            }
            else if (property.IsNested && value != null)
            {
                EditorGUI.Label(text);
                if (includeChildren)
                    Children(property.Children());
            }
            else
                EditorGUI.Label(text, value == null ? "None" : Convert.ToString(value, CultureInfo.InvariantCulture));
            if (!Equals(next, value))
                property.Value = next;
            // This always returns false. Unity returns true when the property has children, is
            // expanded and includeChildren is false.
            return false;
        }

        static void Children(IEnumerable<SerializedProperty> children)
        {
            HostIO.Indent++;
            try
            {
                foreach (var child in children.ToList())
                    PropertyField(child, null, true);
            }
            finally { HostIO.Indent--; }
        }

        static PropertyDrawer DrawerFor(Type type)
        {
            var drawer = EditorHooks.Registered<PropertyDrawer, CustomPropertyDrawer>(type, a => a.type, a => a.useForChildren);
            return drawer == null ? null : (PropertyDrawer)Activator.CreateInstance(drawer);
        }
    }

    public static class EditorStyles
    {
        static GUIStyle s_Label, s_Bold, s_Wrapped;
        /// <summary>
        /// These are plain new styles, not the editor skin's styles that Unity returns.
        /// </summary>
        public static GUIStyle label => s_Label ?? (s_Label = new GUIStyle());
        public static GUIStyle boldLabel => s_Bold ?? (s_Bold = new GUIStyle { fontStyle = FontStyle.Bold });
        public static GUIStyle wordWrappedLabel => s_Wrapped ?? (s_Wrapped = new GUIStyle { wordWrap = true });
    }

    public static class EditorGUIUtility
    {
        /// <summary>
        /// This is fixed at true; Unity gives true only with the dark editor skin.
        /// </summary>
        public static bool isProSkin => true;
    }
}
