// Stand-in for Unity's EditorApplication, Selection, Undo and EditorUtility (dialogs, file panels).
using System;

using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        /// <summary>Run once on the next editor tick (the host runs them after each command and during <c>wait</c>).</summary>
        public static CallbackFunction delayCall;
        public static CallbackFunction update;
        public static event Action quitting;
        public static event Action hierarchyChanged;

        /// <summary>The executable that plays the Unity builder (the host's native apphost); set by the host or a test.</summary>
        public static string applicationPath { get; set; } = "";
        public static bool isPlaying { get; set; }

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseHierarchyChanged() => hierarchyChanged?.Invoke();

        public static void RepaintHierarchyWindow() { }
        public static void DirtyHierarchyWindowSorting() { }

        public static bool ExecuteMenuItem(string menuItemPath)
        {
            var method = EditorHooks.FindMenuItem(menuItemPath);
            if (method == null)
                return false;
            try
            {
                method.Invoke(null, method.GetParameters().Length == 0 ? null : new object[] { null });
            }
            catch (System.Reflection.TargetInvocationException e) when (!(e.InnerException is ExitGUIException))
            {
                Debug.LogException(e.InnerException);
            }
            catch (System.Reflection.TargetInvocationException) { }
            return true;
        }
    }

    public static class Selection
    {
        static Object[] s_Objects = new Object[0];
        public static Action selectionChanged;

        public static Object[] objects
        {
            get => s_Objects.Where(o => o != null).ToArray();
            set
            {
                var next = (value ?? new Object[0]).Where(o => o != null).ToArray();
                if (next.SequenceEqual(objects))
                    return;
                s_Objects = next;
                selectionChanged?.Invoke();
            }
        }

        public static Object activeObject
        {
            get => objects.FirstOrDefault();
            set => objects = value == null ? new Object[0] : new[] { value };
        }

        public static GameObject activeGameObject
        {
            get => activeObject as GameObject ?? (activeObject as Component)?.gameObject;
            set => activeObject = value;
        }

        public static GameObject[] gameObjects => objects.Select(o => o as GameObject ?? (o as Component)?.gameObject).Where(g => g != null).Distinct().ToArray();
    }

    public static class Undo
    {
        public delegate void UndoRedoCallback();
        public static UndoRedoCallback undoRedoPerformed;

        /// <summary>No undo history here: recording an object marks it (or its scene) modified, as a change would.</summary>
        public static void RecordObject(Object objectToUndo, string name) => EditorUtility.SetDirty(objectToUndo);
    }

    public static class EditorUtility
    {
        /// <summary>Prints "[Dialog] Title: message" and answers from the host's queue: none → the first button.</summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            var answer = HostIO.NextDialogAnswer();
            bool yes = answer == null || !(Is(answer, "no") || Is(answer, "cancel") || Is(answer, cancel)) || Is(answer, ok);
            var buttons = string.IsNullOrEmpty(cancel) ? $"[{ok}]" : $"[{ok}] [{cancel}]";
            HostIO.Print($"[Dialog] {title}: {message}  {buttons} -> {(yes ? ok : cancel)}");
            return yes;
        }

        /// <summary>0: ok, 1: cancel, 2: alt (answer "no"/"cancel" or a button's text; none → ok).</summary>
        public static int DisplayDialogComplex(string title, string message, string ok, string cancel, string alt)
        {
            var answer = HostIO.NextDialogAnswer();
            int choice = answer == null || Is(answer, ok) || Is(answer, "yes") || Is(answer, "ok") ? 0
                : Is(answer, alt) ? 2 : 1;
            HostIO.Print($"[Dialog] {title}: {message}  [{ok}] [{cancel}] [{alt}] -> {new[] { ok, cancel, alt }[choice]}");
            return choice;
        }

        static bool Is(string answer, string button) => !string.IsNullOrEmpty(button) && string.Equals(answer.Trim(), button.Trim(), StringComparison.OrdinalIgnoreCase);

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Panel("Save File", title);

        /// <summary>A file panel's answer is the text typed for its title (<c>type "title" path</c>); none: cancelled ("").</summary>
        static string Panel(string kind, string title)
        {
            var path = HostIO.TakeText(title, out var text) ? text ?? "" : "";
            HostIO.Print($"[{kind}] {title}: {(path == "" ? "(cancelled)" : path)}");
            return path;
        }

        public static void SetDirty(Object target)
        {
            if (target == null)
                return;
            if (AssetDatabase.Contains(target))
            {
                AssetDatabase.s_Dirty.Add(target);
                return;
            }
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null && go.scene.IsValid())
                SceneStore.SetDirty(go.scene, true);
        }
    }
}
