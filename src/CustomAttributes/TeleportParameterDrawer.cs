/*
 * Draws TeleportParameters in the inspector as its fade, fadein and fadeout fields, stacked with
 * automatic layout rather than placed in the given position.
 */
using UnityEngine;
using UnityEditor;
using BriraDor.Unity.Elements.Runtime.Tools;

namespace BriraDor.Unity.Elements.Editor.CustomAttributes
{
    [CustomPropertyDrawer(typeof(TeleportParameters))]
    public class TeleportParameterDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            int indent = EditorGUI.indentLevel;
            // Indent is zeroed while the three fields are drawn and put back afterwards, so later
            // properties keep the caller's indent.
            EditorGUI.indentLevel = 0;
            EditorGUILayout.PropertyField(property.FindPropertyRelative("fade"));
            EditorGUILayout.PropertyField(property.FindPropertyRelative("fadein"));
            EditorGUILayout.PropertyField(property.FindPropertyRelative("fadeout"));
            EditorGUI.indentLevel = indent;
        }
    }
}
