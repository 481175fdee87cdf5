// Stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject (edit-mode messages included).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GameObject, Component, Behaviour and ScriptableObject: each GameObject
    /// keeps its components in a list whose first entry is the transform, lookups skip destroyed
    /// components, and adding, enabling, activating and destroying pass lifecycle messages through
    /// Messages.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal int m_SceneHandle;
        internal bool m_Active = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_SceneHandle = SceneStore.CreationHandle();
            SceneStore.MarkDirty(m_SceneHandle);
            var t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            foreach (var c in components)
                AddComponent(c);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.m_SceneHandle);
        /// <summary>
        /// Any non-empty string is accepted here; Unity logs an error for a tag not defined in the
        /// project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        /// <summary>
        /// Any integer is kept here; Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => m_Tag == t;

        public void SetActive(bool value)
        {
            if (value == m_Active)
                return;
            var before = transform.Walk().Select(x => x.gameObject.activeInHierarchy).ToList();
            m_Active = value;
            var all = transform.Walk().ToList();
            for (int i = 0; i < all.Count; i++)
                if (before[i] != all[i].gameObject.activeInHierarchy)
                    foreach (var b in all[i].gameObject.m_Components.OfType<Behaviour>().ToList())
                        Messages.ActiveChanged(b, !before[i]);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponent(type, true);

        internal Component AddComponent(Type type, bool sendMessages)
        {
            if (type == typeof(Transform))
                return transform;
            if (type == typeof(RectTransform))
                return transform as RectTransform ?? ReplaceTransform();
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"Cannot add component of type {type.Name}");
                return null;
            }
            if (sendMessages)
                AddRequired(type, true);
            // DisallowMultipleComponent is not checked, so a second copy is added here; Unity
            // refuses it.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (sendMessages)
                Messages.Added(c);
            return c;
        }

        /// <summary>Adds the components that [RequireComponent] on this type asks for and that are missing.</summary>
        internal void AddRequired(Type type, bool sendMessages)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null)
                        AddComponent(req, sendMessages);
        }

        RectTransform ReplaceTransform()
        {
            var old = transform;
            var rt = new RectTransform { m_GameObject = this };
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children)
                child.m_Parent = rt;
            m_Components[0] = rt;
            old.MarkDead();
            return rt;
        }

        internal void RemoveComponent(Component c)
        {
            if (!m_Components.Contains(c))
                return;
            if (c is Behaviour b)
                Messages.Destroying(b);
            m_Components.Remove(c);
            c.MarkDead();
        }

        internal void DestroyHierarchy()
        {
            foreach (var child in transform.m_Children.ToList())
                child.gameObject.DestroyHierarchy();
            foreach (var c in m_Components.Skip(1).Reverse().ToList())
                RemoveComponent(c);
            transform.m_Parent?.m_Children.Remove(transform);
            SceneStore.MarkDirty(scene.handle);
            transform.MarkDead();
            MarkDead();
        }

        internal IEnumerable<Component> Alive(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Alive(type).FirstOrDefault();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => Alive(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => Alive(type).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => InParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive) =>
            transform.Walk().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.Alive(type));

        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.Alive(type))
                        yield return c;
        }

        static IEnumerable<GameObject> SceneObjects() =>
            Snapshot().OfType<GameObject>().Where(g => !g.m_Destroyed && g.scene.isLoaded);

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var path = name.TrimStart('/');
                var first = path.Split('/')[0];
                foreach (var root in SceneObjects().Where(g => g.transform.parent == null && g.name == first && g.activeInHierarchy))
                {
                    var t = path == first ? root.transform : root.transform.Find(path.Substring(first.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            return SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            SceneObjects().Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            // Every primitive gets a BoxCollider here; Unity gives spheres a SphereCollider,
            // capsules and cylinders a CapsuleCollider, and planes and quads a MeshCollider.
            go.AddComponent<BoxCollider>().size = type == PrimitiveType.Quad || type == PrimitiveType.Plane ? filter.sharedMesh.bounds.size : Vector3.one;
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => gameObject.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        internal bool m_Awoken;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                    Messages.EnabledChanged(this, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(UnitySerializer.FindType(className));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract)
                return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
