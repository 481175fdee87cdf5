// Stand-in for Unity's Editor (inspectors), SerializedObject/SerializedProperty (reflection over the target's
// serialized fields, read and written live) and PropertyDrawer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
        [ThreadStatic] static Object[] s_NextTargets;
        Object[] m_Targets = new Object[0];
        SerializedObject m_SerializedObject;

        public Editor()
        {
            if (s_NextTargets != null)
                m_Targets = s_NextTargets;
            s_NextTargets = null;
            DefaultReferences.Apply(this);
        }

        public Object target
        {
            get => m_Targets.Length > 0 ? m_Targets[0] : null;
            set { m_Targets = new[] { value }; m_SerializedObject = null; }
        }

        public Object[] targets => m_Targets;
        public SerializedObject serializedObject => m_SerializedObject ?? (m_SerializedObject = new SerializedObject(target));

        public virtual void OnInspectorGUI() => DrawDefaultInspector();

        public bool DrawDefaultInspector()
        {
            EditorGUI.BeginChangeCheck();
            // Unity first draws the disabled Script reference; no such row appears here.
            foreach (var property in serializedObject.Fields(target.GetType(), null))
                EditorGUILayout.PropertyField(property, true);
            serializedObject.ApplyModifiedProperties();
            return EditorGUI.EndChangeCheck();
        }

        /// <summary>
        /// This does nothing, unlike Unity, which redraws the inspector.
        /// </summary>
        public void Repaint() { }

        public static Editor CreateEditor(Object targetObject) => CreateEditor(targetObject, null);

        /// <summary>Makes the editor for the target (the [CustomEditor] one unless given; else Odin's, as with Odin
        /// installed; else this default one), its target set before OnEnable.</summary>
        public static Editor CreateEditor(Object targetObject, Type editorType)
        {
            if (targetObject == null)
                return null;
            editorType = editorType ?? CustomEditorType(targetObject.GetType())
                ?? UnitySerializer.FindType("Sirenix.OdinInspector.Editor.OdinEditor") ?? typeof(Editor);
            s_NextTargets = new[] { targetObject };
            try { return (Editor)CreateInstance(editorType); }
            finally { s_NextTargets = null; }
        }

        /// <summary>The [CustomEditor] type for an inspected type (exact, else one for a base class with editorForChildClasses).</summary>
        internal static Type CustomEditorType(Type inspected)
        {
            return EditorHooks.Registered<Editor, CustomEditor>(inspected, a => a.inspectedType, a => a.editorForChildClasses);
        }
    }

    public class SerializedObject
    {
        internal bool m_Modified;

        public SerializedObject(Object obj)
        {
            targetObject = obj ?? throw new ArgumentException("Object at index 0 is null");
        }

        public Object targetObject { get; }

        /// <summary>A serialized field by name, or a dotted path into nested fields ("a.b"); null if there is none.</summary>
        public SerializedProperty FindProperty(string propertyPath)
        {
            // Only field names are followed, so a Unity element path such as "list.Array.data[0]"
            // gives null here. Unity resolves such paths.
            var parts = propertyPath.Split('.');
            var field = UnitySerializer.SerializedFields(targetObject.GetType()).FirstOrDefault(f => f.Name == parts[0]);
            var property = field == null ? null : new SerializedProperty(this, null, field, -1);
            return parts.Length == 1 || property == null ? property : property.FindPropertyRelative(string.Join(".", parts.Skip(1)));
        }

        internal IEnumerable<SerializedProperty> Fields(Type type, SerializedProperty parent) => UnitySerializer.SerializedFields(type)
            .Where(f => !f.IsDefined(typeof(HideInInspector), true) && f.Name != "m_Enabled").Select(f => new SerializedProperty(this, parent, f, -1));

        /// <summary>Values are written live; this tells whether any changed, and marks the target modified (OnValidate).</summary>
        public bool ApplyModifiedProperties()
        {
            if (!m_Modified)
                return false;
            m_Modified = false;
            EditorUtility.SetDirty(targetObject);
            Messages.Send(targetObject, "OnValidate");
            return true;
        }

        /// <summary>
        /// This is a no-op. Unity rereads the target here, but in this stub each property already
        /// reads the target's fields every time it is used.
        /// </summary>
        public void Update() { }
    }

    /// <summary>A path to one serialized value of the target: a field, a nested field or a list element.</summary>
    public class SerializedProperty
    {
        readonly SerializedObject m_Object;
        readonly SerializedProperty m_Parent;
        readonly FieldInfo m_Field;
        readonly int m_Index;

        internal SerializedProperty(SerializedObject obj, SerializedProperty parent, FieldInfo field, int index)
        {
            m_Object = obj;
            m_Parent = parent;
            m_Field = field;
            m_Index = index;
        }

        public SerializedObject serializedObject => m_Object;
        public string name => m_Index >= 0 ? "data" : m_Field.Name;
        public string propertyPath => m_Index >= 0 ? $"{m_Parent.propertyPath}.Array.data[{m_Index}]" : (m_Parent == null ? "" : m_Parent.propertyPath + ".") + m_Field.Name;
        public string displayName => m_Index >= 0 ? "Element " + m_Index : Nicify(m_Field.Name);

        internal Type valueType => m_Index < 0 ? m_Field.FieldType : m_Parent.valueType.IsArray ? m_Parent.valueType.GetElementType() : m_Parent.valueType.GetGenericArguments()[0];
        internal bool IsNested => !valueType.IsPrimitive && !valueType.IsEnum && valueType != typeof(string) && UnitySerializer.SerializedFields(valueType).Length > 0;

        internal object Value
        {
            get
            {
                var holder = m_Parent == null ? m_Object.targetObject : m_Parent.Value;
                if (holder == null)
                    return null;
                if (m_Index >= 0)
                    return holder is IList list && m_Index < list.Count ? list[m_Index] : null;
                return m_Field.GetValue(holder);
            }
            set
            {
                var holder = m_Parent == null ? m_Object.targetObject : m_Parent.Value;
                if (holder == null)
                    return;
                if (m_Index >= 0)
                    ((IList)holder)[m_Index] = value;
                else
                    m_Field.SetValue(holder, value);
                if (m_Parent != null && holder.GetType().IsValueType)
                    m_Parent.Value = holder;
                m_Object.m_Modified = true;
            }
        }

        public bool isArray => valueType != typeof(string) && typeof(IList).IsAssignableFrom(valueType);
        public int arraySize => (Value as IList)?.Count ?? 0;

        public SerializedProperty GetArrayElementAtIndex(int index) =>
            index < 0 || index >= arraySize ? null : new SerializedProperty(m_Object, this, null, index);

        public SerializedProperty FindPropertyRelative(string relativePropertyPath)
        {
            var property = this;
            foreach (var part in relativePropertyPath.Split('.'))
            {
                var f = property == null ? null : UnitySerializer.SerializedFields(property.valueType).FirstOrDefault(x => x.Name == part);
                property = f == null ? null : new SerializedProperty(m_Object, property, f, -1);
            }
            return property;
        }

        internal IEnumerable<SerializedProperty> Children() => m_Object.Fields(valueType, this);

        public string[] enumNames => valueType.IsEnum ? Enum.GetNames(valueType) : new string[0];
        public int enumValueIndex
        {
            get => Array.IndexOf(Enum.GetValues(valueType), Value);
            set => Value = Enum.GetValues(valueType).GetValue(value);
        }

        /// <summary>Unity's ObjectNames.NicifyVariableName: "m_loopRadius" → "Loop Radius".</summary>
        internal static string Nicify(string name)
        {
            // A space is inserted only where a capital follows a non-capital, so "URLPath" stays
            // "URLPath", where Unity gives "URL Path".
            name = (name.StartsWith("m_") ? name.Substring(2) : name).TrimStart('_');
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                    sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(name[i]) : name[i]);
            }
            return sb.ToString();
        }
    }

    public abstract class PropertyDrawer
    {
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) => EditorGUI.Label(label?.text, "No GUI Implemented");
    }
}
