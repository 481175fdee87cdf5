// Stand-in part, not in Unity: the editor's MonoBehaviour/ScriptableObject messages (Awake, OnEnable, OnValidate, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string method)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, method), out var m))
                    return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return Cache[(type, method)] = m;
            }
        }

        /// <summary>Invokes a parameterless instance method by name (public or not), if the target has one; exceptions are logged as Unity does.</summary>
        public static void Send(Object target, string method)
        {
            if (target == null)
                return;
            var m = Find(target.GetType(), method);
            if (m == null)
                return;
            try
            {
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e) when (!(e.InnerException is ExitGUIException))
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>True for scripts that run in edit mode ([ExecuteInEditMode]/[ExecuteAlways]).</summary>
        public static bool RunsInEditMode(Object o) =>
            o is MonoBehaviour && (o.GetType().IsDefined(typeof(ExecuteInEditMode), true) || o.GetType().IsDefined(typeof(ExecuteAlways), true));

        static void Wake(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
            }
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb))
                return;
            if (RunsInEditMode(mb) && mb.gameObject.activeInHierarchy && mb.gameObject.scene.IsValid())
            {
                Wake(mb);
                if (mb.enabled)
                    Send(mb, "OnEnable");
            }
            Send(mb, "Reset");
            Send(mb, "OnValidate");
        }

        /// <summary>The messages after a scene or prefab load: OnValidate for every script, then Awake/OnEnable for edit-mode ones.</summary>
        public static void Loaded(IEnumerable<Object> objects)
        {
            var list = objects.ToList();
            var behaviours = list.OfType<GameObject>().SelectMany(g => g.transform.Walk())
                .SelectMany(t => t.gameObject.m_Components.OfType<MonoBehaviour>()).ToList();
            foreach (var so in list.OfType<ScriptableObject>())
            {
                Send(so, "Awake");
                Send(so, "OnEnable");
            }
            foreach (var b in behaviours)
                Send(b, "OnValidate");
            foreach (var b in behaviours.Where(b => !b.m_Destroyed && RunsInEditMode(b) && b.gameObject.activeInHierarchy))
            {
                Wake(b);
                if (b.enabled && !b.m_Destroyed)
                    Send(b, "OnEnable");
            }
        }

        internal static void ActiveChanged(Behaviour b, bool nowActive)
        {
            if (!RunsInEditMode(b) || !b.gameObject.scene.IsValid())
                return;
            if (nowActive)
                Wake(b);
            if (b.enabled)
                Send(b, nowActive ? "OnEnable" : "OnDisable");
        }

        /// <summary>
        /// This method sends OnEnable or OnDisable whether or not the GameObject is active in the
        /// hierarchy, since it never checks activeInHierarchy. Unity sends them for a change of a
        /// component's enabled flag only while its GameObject is active in the hierarchy.
        /// </summary>
        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!RunsInEditMode(b) || !b.gameObject.scene.IsValid())
                return;
            if (enabled)
                Wake(b);
            Send(b, enabled ? "OnEnable" : "OnDisable");
        }

        internal static void Destroying(Behaviour b)
        {
            if (!RunsInEditMode(b) || !b.m_Awoken)
                return;
            if (b.enabled && b.gameObject.activeInHierarchy)
                Send(b, "OnDisable");
            Send(b, "OnDestroy");
        }

        internal static void Destroying(ScriptableObject so)
        {
            Send(so, "OnDisable");
            Send(so, "OnDestroy");
        }
    }
}
