/*
 * Opens an Odin editor window whose inspector GUI draws one fixed text label inside a 300 by 300
 * pixel area anchored at the window's top-left corner.
 */
using BriraDor.Unity.Elements.Runtime.Core.Config;
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
using UnityEditor.Build.Reporting;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class ActivityIndicator : OdinEditorWindow
    {
        public static ActivityIndicator ShowIndicator()
        {
            // GetWindow reuses an already open instance of this window if one exists, otherwise it
            // creates one.
            var window = GetWindow<ActivityIndicator>();
            window.Show();
            return window;
        }
        
        [OnInspectorGUI]
        void UpdateGUI()
        {
            GUILayout.BeginArea(new Rect(0,0,300,300));
        
            GUILayout.Label("Testing a very long string");
        
            GUILayout.EndArea();
        }
    }
}
