/*
 * Shows an Odin inspector for one object passed in by the caller, tied to the GameObject that was
 * selected when the window opened. It closes as soon as the selection changes. Its DELETE button
 * runs the caller's delete action, clears the selection and closes, and each close runs the
 * caller's close action from OnDestroy.
 */
using System;
using BriraDor.Unity.Elements.Runtime.Tools;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class ObjectDataWindow : OdinEditorWindow
    {
        object genericObject;
        Action deleteObject;
        Action closeAction;
        GameObject selectedObject;
        private bool closeOnLostFocus = false;

        public static void ShowWindow(string titleWindow, object targetObject, Action RemoveObject, Action CloseAction, bool closeonlostfocus)
        {
            var window = CreateWindow<ObjectDataWindow>(titleWindow);

            window.genericObject = targetObject;
            window.deleteObject = RemoveObject;
            window.closeAction = CloseAction;
            // Centres a 300 by 200 window on the scene view being drawn, so ShowWindow must be
            // called while a scene view is drawing, e.g. from scene GUI.
            window.position = new Rect(SceneView.currentDrawingSceneView.position.center.x - 150,
                SceneView.currentDrawingSceneView.position.center.y - 100, 300, 200);
            window.minSize = new Vector2(300, 200);
            window.closeOnLostFocus = closeonlostfocus;
            window.selectedObject = Selection.activeGameObject;
        }

        protected override void OnGUI()
        {
            base.OnGUI();

            EditorGUILayout.BeginHorizontal();
            // currentStepIndex starts at zero, so index 0 shows Step number: 1.
            EditorGUILayout.LabelField("Step number: " + (CachedStateSystem.currentStepIndex + 1));
            if (Selection.activeGameObject != selectedObject)
            {
                Close();
            }

            if (GUILayout.Button("DELETE"))
            {
                deleteObject();
                Selection.activeObject = null;
                Close();
            }

            EditorGUILayout.EndHorizontal();
        }

        protected override object GetTarget()
        {
            // Returning null once the selection has moved stops Odin from drawing the old object
            // in the pass before Close takes effect.
            if (genericObject != null && Selection.activeGameObject == selectedObject)
            {
                return genericObject;
            }
            else
            {
                return null;
            }
        }

        private void OnLostFocus()
        {
            // Windows opened with closeOnLostFocus go away once another window takes the focus.
            if (closeOnLostFocus) Close();
        }

        protected override void OnDestroy()
        {
            // Runs on every close, including DELETE and selection changes, so the CloseAction
            // passed to ShowWindow must not be null.
            closeAction();
        }
    }
}
