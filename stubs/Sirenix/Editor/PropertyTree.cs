// Stand-in for Odin Inspector's property tree: draws an object's members by reflection as text lines, honouring Odin's attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.StandIn;

namespace Sirenix.OdinInspector.Editor
{
    /// <summary>
    /// The inspector of one object: its members (fields by Unity's rule or [ShowInInspector], [ShowInInspector]
    /// properties, [Button]/[OnInspectorGUI] methods), base class members first, in PropertyOrder then declaration
    /// order, laid out in their groups. One tree per object, so OnInspectorInit runs once per object.
    /// </summary>
    public class PropertyTree
    {
        static readonly ConditionalWeakTable<object, PropertyTree> Trees = new ConditionalWeakTable<object, PropertyTree>();
        static readonly Dictionary<Type, List<MemberInfo>> MemberCache = new Dictionary<Type, List<MemberInfo>>();
        static readonly HashSet<object> Drawing = new HashSet<object>(ReferenceEqualityComparer.Instance);
        static readonly string[] HostAssemblies = { "UnityEngine", "UnityEditor", "Sirenix.OdinInspector" };

        /// <summary>Appended to the labels drawn inside a list element ("Name [2]"), so each element's controls can be told apart.</summary>
        internal static string LabelSuffix = "";

        readonly List<InspectorProperty> properties;
        readonly Group root = new Group();
        internal bool Changed;

        public object Target { get; }
        public IReadOnlyList<InspectorProperty> Properties => properties;

        /// <summary>The tree of an object (the same one for the same object, so its drawers and init state persist).</summary>
        public static PropertyTree Create(object target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            return target.GetType().IsValueType ? new PropertyTree(target) : Trees.GetValue(target, t => new PropertyTree(t));
        }

        PropertyTree(object target)
        {
            Target = target;
            properties = Members(target.GetType()).Select(m => new InspectorProperty(this, m)).ToList();
            BuildGroups();
            foreach (var property in properties)
                property.RunInit();
        }

        /// <summary>Draws the members; after a change, a Unity object is marked dirty and gets OnValidate, and GUI.changed is set.</summary>
        public void Draw(bool applyUndo = true)
        {
            if (DrawMembers())
                GUI.changed = true;
        }

        internal bool DrawMembers()
        {
            Changed = false;
            Drawing.Add(Target);
            try
            {
                DrawItems(root.Items);
            }
            finally
            {
                Drawing.Remove(Target);
            }
            if (Changed && Target is UnityEngine.Object o)
            {
                UnityEditor.EditorUtility.SetDirty(o);
                Messages.Send(o, "OnValidate");
            }
            return Changed;
        }

        internal static bool IsDrawing(object value) => value != null && !value.GetType().IsValueType && Drawing.Contains(value);

        /// <summary>A task that a button or callback started and nobody awaits: the host's `wait` waits for it; its failure is logged.</summary>
        internal static void WatchTask(object result)
        {
            if (!(result is Task task))
                return;
            UnityEditor.StandIn.EditorHooks.Track(task);
            task.ContinueWith(t => Debug.LogException(t.Exception.InnerException ?? t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        // ---- members ----

        static List<MemberInfo> Members(Type type)
        {
            lock (MemberCache)
            {
                if (MemberCache.TryGetValue(type, out var cached))
                    return cached;
                var chain = new List<Type>();
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (t == type || !IsHostType(t))
                        chain.Insert(0, t);
                }
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var members = new List<MemberInfo>();
                foreach (var t in chain)
                {
                    members.AddRange(t.GetFields(flags).Where(ShowsField).OrderBy(f => f.MetadataToken));
                    members.AddRange(t.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && Has<ShowInInspectorAttribute>(p) && !Has<HideInInspector>(p)).OrderBy(p => p.MetadataToken));
                    members.AddRange(t.GetMethods(flags).Where(m => !m.IsSpecialName && (Has<ButtonAttribute>(m) || Has<OnInspectorGUIAttribute>(m) || Has<OnInspectorInitAttribute>(m))).OrderBy(m => m.MetadataToken));
                }
                // OrderBy is stable, so declaration order stays within one PropertyOrder.
                cached = members.OrderBy(m => m.GetCustomAttribute<PropertyOrderAttribute>()?.Order ?? 0f).ToList();
                return MemberCache[type] = cached;
            }
        }

        static bool IsHostType(Type t)
        {
            var name = t.Assembly.GetName().Name;
            return t.Assembly == typeof(object).Assembly || HostAssemblies.Contains(name) || name.StartsWith("System", StringComparison.Ordinal);
        }

        static bool Has<T>(MemberInfo m) where T : Attribute => m.IsDefined(typeof(T), true);

        /// <summary>Unity's field rule (public or [SerializeField], not [HideInInspector]/[NonSerialized], not static/readonly/const), plus [ShowInInspector].</summary>
        static bool ShowsField(FieldInfo f)
        {
            if (Has<HideInInspector>(f) || f.Name.Contains('<'))
                return false;
            if (Has<ShowInInspectorAttribute>(f))
                return true;
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                return false;
            return f.IsPublic || Has<SerializeField>(f) || Has<SerializeReference>(f) || Has<OdinSerializeAttribute>(f);
        }

        // ---- groups ----

        class Group
        {
            public string Path = "";
            public PropertyGroupAttribute Attribute;
            public readonly List<object> Items = new List<object>();
        }

        /// <summary>Each member goes into its deepest group; a group sits where its first member comes.</summary>
        void BuildGroups()
        {
            var definitions = new Dictionary<string, PropertyGroupAttribute>();
            foreach (var attribute in properties.SelectMany(p => p.Attributes.OfType<PropertyGroupAttribute>()))
            {
                if (!definitions.TryGetValue(attribute.GroupID, out var known) || known is ShowIfGroupAttribute s && s.Condition == null)
                    definitions[attribute.GroupID] = attribute;
            }
            var groups = new Dictionary<string, Group> { [""] = root };
            foreach (var property in properties)
            {
                var path = property.Attributes.OfType<PropertyGroupAttribute>().Select(a => a.GroupID)
                    .OrderBy(id => id.Count(c => c == '/')).LastOrDefault() ?? "";
                var parent = root;
                var parts = path.Length == 0 ? new string[0] : path.Split('/');
                for (var i = 0; i < parts.Length; i++)
                {
                    var sub = string.Join("/", parts, 0, i + 1);
                    if (!groups.TryGetValue(sub, out var group))
                    {
                        group = groups[sub] = new Group { Path = sub };
                        definitions.TryGetValue(sub, out group.Attribute);
                        parent.Items.Add(group);
                    }
                    parent = group;
                }
                parent.Items.Add(property);
            }
        }

        void DrawItems(List<object> items)
        {
            foreach (var item in items)
            {
                if (item is InspectorProperty property)
                    property.Draw();
                else
                    DrawGroup((Group)item);
            }
        }

        bool GroupShown(Group group)
        {
            if (group.Attribute is ShowIfGroupAttribute showIf && !Condition(showIf.Condition ?? showIf.GroupName))
                return false;
            return group.Items.Any(i => i is InspectorProperty p ? p.IsVisible() : GroupShown((Group)i));
        }

        void DrawGroup(Group group)
        {
            if (!GroupShown(group))
                return;
            var title = group.Attribute?.GroupName ?? group.Path.Substring(group.Path.LastIndexOf('/') + 1);
            if (title.StartsWith("$", StringComparison.Ordinal))
                title = OdinControls.Show(Resolve(title, typeof(string)));
            string header = null;
            if (group.Attribute is BoxGroupAttribute box && box.ShowLabel)
                header = $"-- {title} --";
            else if (group.Attribute is FoldoutGroupAttribute)
                header = $"v {title}";
            if (header != null)
            {
                OdinControls.Label(header);
                HostIO.Indent++;
            }
            try
            {
                DrawItems(group.Items);
            }
            finally
            {
                if (header != null)
                    HostIO.Indent--;
            }
        }

        // ---- conditions ----

        readonly HashSet<string> reported = new HashSet<string>();

        internal object Resolve(string text, Type wanted) => MemberAccess.Resolve(Target, text, wanted);

        /// <summary>The truth of a member name or "@" expression; a failing one counts as false and is logged once.</summary>
        internal bool Condition(string text)
        {
            try
            {
                return MemberAccess.Truth(Resolve(text, typeof(bool)));
            }
            catch (Exception e)
            {
                Report(text, e);
                return false;
            }
        }

        /// <summary>Logs a failing member reference or expression once per tree.</summary>
        internal void Report(string text, Exception e)
        {
            if (reported.Add(text))
                Debug.LogError($"Odin: '{text}' on {Target.GetType().Name} failed: {e.GetType().Name}: {e.Message}");
        }
    }
}
