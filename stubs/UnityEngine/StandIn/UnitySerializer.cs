// Stand-in part, not in Unity: Unity's serializer as JSON (scenes, prefabs, .asset and .guiskin files, Instantiate copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// File layout: {"objects":[entry...]}; a GameObject entry is {"id","type":"GameObject","name","tag","layer","active",
    /// "isStatic","hideFlags","components":[{"id","type","fields"}...],"children":[entry...]} (the first component is its
    /// Transform); any other object is {"id","type","name","hideFlags","fields"}. Fields follow Unity's rule (public or
    /// [SerializeField], serializable types). An Object reference is {"ref":id} inside the file, {"asset":"Assets/..."}
    /// for an asset (AssetPathOf), else null. Objects without an asset path that are not scene objects (meshes,
    /// materials, ScriptableObjects made at run time) are written into the file.
    /// </summary>
    public static class UnitySerializer
    {
        /// <summary>Loads the asset at a project-relative path ("Assets/..."); the editor stand-in may replace it with its AssetDatabase.</summary>
        public static Func<string, Object> ResolveAsset = AssetFiles.Load;

        /// <summary>The project-relative path of an asset, or null for objects that are not assets (set by the editor stand-in).</summary>
        public static Func<Object, string> AssetPathOf;

        public static string Write(IEnumerable<Object> roots) => new Writer(null, true).WriteAll(roots).ToString(Formatting.Indented);

        /// <summary>Reads a file's objects as assets (in no scene); ScriptableObjects get Awake/OnEnable.</summary>
        public static List<Object> Read(string json)
        {
            var objects = SceneStore.CreatingIn(0, () => ReadObjects(json));
            Messages.Loaded(objects.OfType<ScriptableObject>());
            return objects;
        }

        internal static List<Object> ReadObjects(string json) => new Reader(null).ReadAll(JObject.Parse(json));

        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        /// <summary>A type by assembly-qualified or full name (or short name), searched across loaded assemblies.</summary>
        public static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (Types)
            {
                if (Types.TryGetValue(name, out var t))
                    return t;
                try { t = Type.GetType(name, false); } catch (Exception) { }
                var full = name.Split(',')[0].Trim();
                var all = AppDomain.CurrentDomain.GetAssemblies();
                t ??= all.Select(a => a.GetType(full, false)).FirstOrDefault(x => x != null);
                t ??= all.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .FirstOrDefault(x => x.Name == full && typeof(Object).IsAssignableFrom(x));
                if (t != null)
                    Types[name] = t;
                return t;
            }
        }

        internal static string TypeName(Type t) => t.FullName + ", " + t.Assembly.GetName().Name;

        static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity would serialize for this type (base classes first).</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var cached))
                    return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    chain.Insert(0, t);
                var names = new HashSet<string>();
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var byRef = f.IsDefined(typeof(SerializeReference), false);
                        // When a field has the same name as a field already taken from a base
                        // class, this stub silently skips it and keeps the base class field. Unity
                        // reports the same field name serialized multiple times as an error.
                        if ((f.IsPublic || byRef || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly
                            && (byRef || IsSerializable(f.FieldType)) && names.Add(f.Name))
                            list.Add(f);
                    }
                return FieldCache[type] = list.ToArray();
            }
        }

        static Type ElementType(Type t) =>
            t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        public static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            var e = ElementType(t);
            if (e != null)
                return ElementType(e) == null && IsSerializable(e);
            if (t.IsArray || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System"))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal sealed class Writer
        {
            public readonly Dictionary<Object, int> Ids = new Dictionary<Object, int>();
            readonly List<Object> m_Extras = new List<Object>();
            readonly Func<Object, JToken> m_External;
            readonly bool m_SkipDontSave;

            public Writer(Func<Object, JToken> external, bool skipDontSave) { m_External = external; m_SkipDontSave = skipDontSave; }

            bool Skip(Object o) => Object.IsDead(o) || m_SkipDontSave && (o.hideFlags & HideFlags.DontSaveInEditor) != 0;

            public JObject WriteAll(IEnumerable<Object> roots)
            {
                var all = roots.Where(r => !Skip(r)).Distinct().ToList();
                var list = all.Where(r => !(r is GameObject g) || !all.Any(o => o != g && o is GameObject p && g.transform.IsChildOf(p.transform))).ToList();
                foreach (var r in list)
                    Assign(r);
                var entries = new JArray(list.Select(Entry));
                for (int i = 0; i < m_Extras.Count; i++)
                    entries.Add(Entry(m_Extras[i]));
                return new JObject { ["objects"] = entries };
            }

            void Assign(Object o)
            {
                Ids[o] = Ids.Count + 1;
                if (!(o is GameObject go))
                    return;
                foreach (var c in go.m_Components.Where(c => !c.m_Destroyed))
                    Ids[c] = Ids.Count + 1;
                foreach (var child in go.transform.m_Children.Where(c => !Skip(c.gameObject)))
                    Assign(child.gameObject);
            }

            JObject Entry(Object o)
            {
                if (o is GameObject go)
                    return new JObject
                    {
                        ["id"] = Ids[go], ["type"] = "GameObject", ["name"] = go.name, ["tag"] = go.tag, ["layer"] = go.layer,
                        ["active"] = go.activeSelf, ["isStatic"] = go.isStatic, ["hideFlags"] = (int)go.hideFlags,
                        ["components"] = new JArray(go.m_Components.Where(c => !c.m_Destroyed).Select(c =>
                            new JObject { ["id"] = Ids[c], ["type"] = TypeName(c.GetType()), ["fields"] = Fields(c, 0) })),
                        ["children"] = new JArray(go.transform.m_Children.Where(c => !Skip(c.gameObject)).Select(c => Entry(c.gameObject)))
                    };
                return new JObject
                {
                    ["id"] = Ids[o], ["type"] = TypeName(o.GetType()), ["name"] = o.name, ["hideFlags"] = (int)o.hideFlags, ["fields"] = Fields(o, 0)
                };
            }

            JObject Fields(object obj, int depth)
            {
                var j = new JObject();
                foreach (var f in SerializedFields(obj.GetType()))
                    j[f.Name] = Value(f.GetValue(obj), f.IsDefined(typeof(SerializeReference), false), depth);
                return j;
            }

            JToken Value(object v, bool byRef, int depth)
            {
                if (v == null || depth > 10)
                    return JValue.CreateNull();
                if (v is Object o)
                    return Ref(o);
                var t = v.GetType();
                if (t.IsEnum)
                    return new JValue(v.ToString());
                if (t.IsPrimitive || v is string)
                    return new JValue(v);
                if (v is IList list && ElementType(t) != null)
                    return new JArray(list.Cast<object>().Select(x => Value(x, byRef, depth + 1)));
                var fields = Fields(v, depth + 1);
                // Each occurrence of a [SerializeReference] value is written as its own object,
                // and ToValue builds a new instance for each one. Two fields that share one
                // instance come back as separate copies, and a cycle is cut to null below depth
                // 10. Unity keeps such shared references within one host object.
                if (byRef)
                    fields.AddFirst(new JProperty("$type", TypeName(t)));
                return fields;
            }

            JToken Ref(Object o)
            {
                if (Object.IsDead(o))
                    return JValue.CreateNull();
                if (Ids.TryGetValue(o, out var id))
                    return new JObject { ["ref"] = id };
                if (m_External != null)
                    return m_External(o);
                var path = AssetPathOf?.Invoke(o);
                if (!string.IsNullOrEmpty(path))
                    return new JObject { ["asset"] = path };
                if (o is GameObject || o is Component || Skip(o))
                    return JValue.CreateNull();
                Ids[o] = Ids.Count + 1;
                m_Extras.Add(o);
                return new JObject { ["ref"] = Ids[o] };
            }
        }

        internal sealed class Reader
        {
            public readonly Dictionary<int, Object> ById = new Dictionary<int, Object>();
            readonly List<(object target, JObject fields)> m_Pending = new List<(object, JObject)>();
            readonly Func<JToken, Object> m_External;

            public Reader(Func<JToken, Object> external) { m_External = external; }

            public List<Object> ReadAll(JObject file)
            {
                var result = new List<Object>();
                foreach (JObject entry in (JArray)file["objects"] ?? new JArray())
                {
                    var o = Create(entry, null);
                    if (o != null)
                        result.Add(o);
                }
                foreach (var (target, fields) in m_Pending)
                    Fill(target, fields);
                return result;
            }

            void Register(JObject e, Object o)
            {
                if (e["id"] != null)
                    ById[(int)e["id"]] = o;
            }

            Object Create(JObject e, Transform parent)
            {
                var typeName = (string)e["type"];
                if (typeName == "GameObject")
                {
                    var go = new GameObject((string)e["name"] ?? "");
                    go.tag = (string)e["tag"];
                    go.layer = (int?)e["layer"] ?? 0;
                    go.isStatic = (bool?)e["isStatic"] ?? false;
                    go.hideFlags = (HideFlags)((int?)e["hideFlags"] ?? 0);
                    go.m_Active = (bool?)e["active"] ?? true;
                    if (parent != null)
                    {
                        go.transform.m_Parent = parent;
                        parent.m_Children.Add(go.transform);
                    }
                    var first = true;
                    foreach (JObject c in (JArray)e["components"] ?? new JArray())
                    {
                        var type = FindType((string)c["type"]);
                        Component comp = null;
                        // A component whose type cannot be found is dropped from the GameObject
                        // after the warning, so its fields are lost the next time the object is
                        // written. Unity keeps a missing-script entry in that component's place
                        // and keeps its data.
                        if (type == null)
                            Debug.LogWarning($"The referenced script ({c["type"]}) on '{go.name}' is missing.");
                        else if (first && typeof(Transform).IsAssignableFrom(type))
                            comp = go.AddComponent(type, false);
                        else if (!typeof(Transform).IsAssignableFrom(type))
                            comp = go.AddComponent(type, false);
                        first = false;
                        if (comp == null)
                            continue;
                        Register(c, comp);
                        m_Pending.Add((comp, c["fields"] as JObject));
                    }
                    foreach (var comp in go.m_Components.ToList())
                        go.AddRequired(comp.GetType(), false);
                    Register(e, go);
                    foreach (JObject child in (JArray)e["children"] ?? new JArray())
                        Create(child, go.transform);
                    return go;
                }
                var t = FindType(typeName);
                if (t == null || t.IsAbstract || !typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t))
                {
                    Debug.LogWarning($"Cannot read an object of type '{typeName}'.");
                    return null;
                }
                var o = (Object)Activator.CreateInstance(t, true);
                o.name = (string)e["name"] ?? "";
                o.hideFlags = (HideFlags)((int?)e["hideFlags"] ?? 0);
                Register(e, o);
                m_Pending.Add((o, e["fields"] as JObject));
                return o;
            }

            void Fill(object target, JObject fields)
            {
                if (fields == null)
                    return;
                foreach (var f in SerializedFields(target.GetType()))
                    if (fields.TryGetValue(f.Name, out var tok))
                    {
                        try
                        {
                            f.SetValue(target, ToValue(tok, f.FieldType, f.GetValue(target), f.IsDefined(typeof(SerializeReference), false)));
                        }
                        catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is JsonException || ex is InvalidCastException || ex is OverflowException)
                        {
                            Debug.LogWarning($"Cannot read field {target.GetType().Name}.{f.Name}: {ex.Message}");
                        }
                    }
            }

            Object Resolve(JToken tok, Type t)
            {
                Object o = null;
                if (tok is JObject j)
                {
                    if (j["ref"] != null)
                        ById.TryGetValue((int)j["ref"], out o);
                    else if (j["asset"] != null)
                        o = ResolveAsset?.Invoke((string)j["asset"]);
                    else if (m_External != null)
                        o = m_External(j);
                }
                if (o is GameObject go && typeof(Component).IsAssignableFrom(t))
                    o = go.GetComponent(t);
                return t.IsInstanceOfType(o) ? o : null;
            }

            object ToValue(JToken tok, Type t, object existing, bool byRef)
            {
                if (typeof(Object).IsAssignableFrom(t))
                    return Resolve(tok, t);
                if (tok == null || tok.Type == JTokenType.Null)
                {
                    if (t == typeof(string))
                        return "";
                    if (byRef || t.IsPrimitive || t.IsEnum || t.IsAbstract)
                        return t.IsValueType ? Activator.CreateInstance(t) : null;
                    return existing ?? CreateInstance(t);
                }
                if (t.IsEnum)
                    return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok) : Enum.ToObject(t, (long)tok);
                if (t.IsPrimitive || t == typeof(string))
                    return tok.ToObject(t);
                var e = ElementType(t);
                if (e != null)
                {
                    var items = ((JArray)tok).Select(x => ToValue(x, e, null, byRef)).ToList();
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(e, items.Count);
                        for (int i = 0; i < items.Count; i++)
                            arr.SetValue(items[i], i);
                        return arr;
                    }
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var x in items)
                        list.Add(x);
                    return list;
                }
                var obj = (JObject)tok;
                if (byRef)
                {
                    var rt = FindType((string)obj["$type"]);
                    if (rt == null)
                        return null;
                    existing = null;
                    t = rt;
                }
                var instance = existing != null && existing.GetType() == t && !t.IsValueType ? existing : CreateInstance(t);
                Fill(instance, obj);
                return instance;
            }

            static object CreateInstance(Type t) =>
                t.IsValueType ? Activator.CreateInstance(t) : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
