// Stand-in part, not in Unity: what the editor host (example/) needs to play the Unity Editor's loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEditor.StandIn
{
    public static class EditorHooks
    {
        static readonly List<Task> s_Tasks = new List<Task>();

        public static List<EditorWindow> OpenWindows() => EditorWindow.s_Open.Where(w => w != null).ToList();

        /// <summary>Invokes a parameterless instance method by name (public or not, on the type or a base); false if none.</summary>
        public static bool Call(object target, string method)
        {
            for (var t = target?.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(target, null);
                    return true;
                }
            }
            return false;
        }

        public static void ResetGUI()
        {
            EditorGUI.Reset();
            GUI.color = GUI.backgroundColor = GUI.contentColor = Color.white;
            GUI.enabled = true;
            GUI.changed = false;
        }

        public static void RaiseQuitting() => EditorApplication.RaiseQuitting();
        public static void RaiseHierarchyChanged() => EditorApplication.RaiseHierarchyChanged();

        /// <summary>Runs the queued delayCall callbacks (and those they queue) and one update; true if any ran.</summary>
        public static bool RunDelayCalls()
        {
            bool any = false;
            for (int i = 0; i < 100 && EditorApplication.delayCall != null; i++)
            {
                var calls = EditorApplication.delayCall;
                EditorApplication.delayCall = null;
                foreach (EditorApplication.CallbackFunction call in calls.GetInvocationList())
                {
                    try { call(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                any = true;
            }
            try { EditorApplication.update?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            return any;
        }

        /// <summary>Registers work started and not awaited (e.g. an async button) so the host's <c>wait</c> waits for it.</summary>
        public static void Track(Task task)
        {
            lock (s_Tasks)
                s_Tasks.Add(task);
        }

        static readonly Dictionary<Type, Dictionary<Type, (Type type, bool children)>> s_Registered = new Dictionary<Type, Dictionary<Type, (Type, bool)>>();

        /// <summary>The editor type that attribute A on a TBase subclass registers for a type: exact, else for a base class when A covers children.</summary>
        public static Type Registered<TBase, A>(Type target, Func<A, Type> forType, Func<A, bool> children) where A : Attribute
        {
            if (!s_Registered.TryGetValue(typeof(A), out var map))
            {
                s_Registered[typeof(A)] = map = new Dictionary<Type, (Type, bool)>();
                foreach (var t in EditorTypes().Where(t => typeof(TBase).IsAssignableFrom(t) && !t.IsAbstract))
                    foreach (var a in t.GetCustomAttributes<A>(false))
                        map[forType(a)] = (t, children(a));
            }
            for (var t = target; t != null; t = t.BaseType)
                if (map.TryGetValue(t, out var e) && (t == target || e.children))
                    return e.type;
            return null;
        }

        public static bool HasPendingTasks
        {
            get { lock (s_Tasks) { s_Tasks.RemoveAll(t => t.IsCompleted); return s_Tasks.Count > 0; } }
        }

        public static IEnumerable<Assembly> EditorAssemblies()
        {
            var self = typeof(EditorHooks).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic &&
                (a == self || a.GetReferencedAssemblies().Any(r => r.Name == self.GetName().Name)));
        }

        public static IEnumerable<Type> EditorTypes() => EditorAssemblies().SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        public static MethodInfo FindMenuItem(string path) => EditorTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .FirstOrDefault(m => m.GetCustomAttributes<MenuItem>().Any(a => !a.validate && string.Equals(a.menuItem, path, StringComparison.OrdinalIgnoreCase)));

        /// <summary>The loaded scenes' trees, one line an object: indented by depth, with components and state.</summary>
        public static List<string> HierarchyLines()
        {
            var lines = new List<string>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                lines.Add($"Scene {(scene.name == "" ? "Untitled" : scene.name)}{(scene.path == "" ? "" : " (" + scene.path + ")")}{(scene.isDirty ? " *" : "")}");
                foreach (var root in scene.GetRootGameObjects())
                    AddTree(root.transform, 1, lines);
            }
            return lines;
        }

        static void AddTree(Transform t, int depth, List<string> lines)
        {
            var go = t.gameObject;
            if ((go.hideFlags & HideFlags.HideInHierarchy) != 0)
                return;
            var comps = go.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Select(c => c.GetType().Name);
            var list = string.Join(", ", comps);
            lines.Add(new string(' ', depth * 2) + go.name + (list == "" ? "" : " [" + list + "]") + (go.activeSelf ? "" : " (inactive)"));
            for (int i = 0; i < t.childCount; i++)
                AddTree(t.GetChild(i), depth + 1, lines);
        }
    }
}
