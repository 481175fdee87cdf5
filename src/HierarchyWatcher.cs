/*
 * Registers at editor load and, after every hierarchy change, adds a CachedState component to each
 * object under the scene's ModelManager that does not yet have one, inactive children included;
 * with no ModelManager present nothing happens.
 */
using BriraDor.Unity.Elements.Runtime.Course;
using BriraDor.Unity.Elements.Runtime.Tools;
using System;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    [InitializeOnLoadAttribute]
    public static class HierarchyWatcher
    {
        static HierarchyWatcher()
        {
            EditorApplication.hierarchyChanged += OnHierarchyChanged;
        }

        static void OnHierarchyChanged()
        {
            var modelManager = UnityEngine.Object.FindObjectOfType<ModelManager>();
            if (modelManager == null) return;
            var objects = modelManager.gameObject
                .GetComponentsInChildren<Transform>(true);
            // Comparing to false uses Unity's object truth test, so an object without the
            // component is selected.
            var remainingObjects = objects?.Where(t => t.gameObject.GetComponent<CachedState>() == false);

            if (remainingObjects == null) return;
            foreach (var o in remainingObjects)
            {
                o.gameObject.AddComponent<CachedState>();
            }
        }
    }
}
