/*
 * Odin drawer for string members marked PasswordAttribute: it draws a masked password field and
 * writes whatever is typed back to the value.
 */
using Sirenix.OdinInspector.Editor;
using UnityEditor;
using UnityEngine;
using BriraDor.Unity.Elements.Editor.CustomAttributes;

namespace BriraDor.Unity.Elements.Editor.CustomDrawers
{
    public sealed class PasswordDrawer : OdinAttributeDrawer<PasswordAttribute, string>
    {
        protected override void DrawPropertyLayout(GUIContent label)
        {
            ValueEntry.SmartValue = EditorGUILayout.PasswordField(label, ValueEntry.SmartValue);
        }
    }
}
