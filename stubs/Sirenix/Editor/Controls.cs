// Stand-in for Odin Inspector's default field drawers: each goes through the Unity stand-in's text controls (one line, queued input).
using System;
using System.Globalization;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.StandIn;

namespace Sirenix.OdinInspector.Editor
{
    /// <summary>The controls the reflection inspector draws; a disabled control prints "(disabled)" and takes no input.</summary>
    public static class OdinControls
    {
        /// <summary>A text line (none for empty text).</summary>
        public static void Label(string text)
        {
            if (!string.IsNullOrEmpty(text))
                HostIO.Line(GUI.enabled ? text : text + " (disabled)");
        }

        public static bool Button(string label) => Controls.Button(label, null);

        /// <summary>A field: a toggle for bools, a popup for enums, else "Label: value" whose typed text is parsed into the type.</summary>
        public static object Field(string label, object value, Type type)
        {
            if (type == typeof(bool))
                return EditorGUILayout.Toggle(label, value is bool b && b);
            if (type == typeof(string))
                return EditorGUILayout.TextField(label, (string)value);
            if (type.IsEnum)
                return Popup(label, value, Enum.GetValues(type).Cast<object>().ToArray(), Enum.GetNames(type));
            // Numbers, vectors and colours are all edited as one line of text here. Odin's default
            // drawers use Unity's numeric and per-component fields instead. Text that cannot be
            // read is only printed, and the old value is returned.
            var shown = Show(value);
            var typed = EditorGUILayout.TextField(label, shown);
            if (typed == shown)
                return value;
            try
            {
                return Parse(typed, type);
            }
            catch (FormatException)
            {
                HostIO.Print($"(cannot read '{typed}' as {type.Name} for {label})");
                return value;
            }
        }

        /// <summary>"Label: current (a | b | c)"; the host's "choose Label b" picks by option text.</summary>
        public static object Popup(string label, object value, object[] values, string[] names)
        {
            var index = Array.FindIndex(values, v => Equals(v, value));
            if (index < 0 && value != null)
                index = Array.IndexOf(names, Show(value));
            var chosen = EditorGUILayout.Popup(label, index, names);
            return chosen == index || chosen < 0 || chosen >= values.Length ? value : values[chosen];
        }

        public static string Show(object value)
        {
            switch (value)
            {
                case null: return "";
                case UnityEngine.Object o: return o == null ? "None" : $"{o.name} ({o.GetType().Name})";
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case Color c: return Join(c.r, c.g, c.b, c.a);
                case Vector2 v: return Join(v.x, v.y);
                case Vector3 v: return Join(v.x, v.y, v.z);
                case Quaternion q: return Join(q.x, q.y, q.z, q.w);
                default: return value.ToString();
            }
        }

        static string Join(params float[] numbers) => string.Join(",", numbers.Select(n => n.ToString(CultureInfo.InvariantCulture)));

        static object Parse(string text, Type type)
        {
            text = text ?? "";
            float[] Numbers(int count)
            {
                // A colour may leave out its alpha (1); a quaternion is x,y,z,w.
                var parts = text.Trim('(', ')').Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                if (parts.Length < count && !(count == 4 && parts.Length == 3))
                    throw new FormatException();
                return parts.Concat(new[] { 1f }).Take(count).ToArray();
            }
            if (type == typeof(Color))
            {
                var n = Numbers(4);
                return new Color(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Vector2))
            {
                var n = Numbers(2);
                return new Vector2(n[0], n[1]);
            }
            if (type == typeof(Vector3))
            {
                var n = Numbers(3);
                return new Vector3(n[0], n[1], n[2]);
            }
            if (type == typeof(Quaternion))
            {
                var n = Numbers(4);
                return new Quaternion(n[0], n[1], n[2], n[3]);
            }
            try
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is OverflowException)
            {
                throw new FormatException(e.Message);
            }
        }

        /// <summary>Types drawn as one field line.</summary>
        public static bool IsLeaf(Type type) =>
            type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
            || type == typeof(Color) || type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Quaternion);
    }
}
