using System;
using UnityEngine;
using UnityEditor;
using BriraDor.Unity.Elements.Runtime.Tools;

namespace BriraDor.Unity.Elements.Editor.Utilities
{
    [CustomEditor (typeof(VRStepPosition))]
    public class VRStepPositionEditor : UnityEditor.Editor
    {
        SerializedProperty teleportParameters;

        /// <summary>
        /// Caches the current step when the inspector opens, before OnInspectorGUI looks up that
        /// step's index.
        /// </summary>
        void OnEnable()
        {
            teleportParameters = serializedObject.FindProperty("teleportParameters");
            ((VRStepPosition)target).SaveStepCache(CachedStateSystem.currentStepId);
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            // The index into teleportParameters is the position of the current step id in stepIDs;
            // the two lists are read as parallel. A step not cached yet (the current step changed
            // while this inspector was open) has no parameters to draw.
            var index = ((VRStepPosition)target).stepIDs.IndexOf(CachedStateSystem.currentStepId);
            if (index >= 0) EditorGUILayout.PropertyField(teleportParameters.GetArrayElementAtIndex(index));

            serializedObject.ApplyModifiedProperties();
        }

    }
}
