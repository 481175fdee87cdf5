// Stand-in for Odin Inspector's OdinEditorWindow, OdinEditor and OdinGettingStartedWindow: they draw their target with a PropertyTree.
using UnityEditor;
using UnityEngine;

namespace Sirenix.OdinInspector.Editor
{
    /// <summary>An editor window that draws GetTarget() (itself by default) with the reflection inspector.</summary>
    public class OdinEditorWindow : EditorWindow
    {
        bool initialized;

        public Vector4 WindowPadding { get; set; } = new Vector4(4, 4, 4, 4);

        /// <summary>Runs once, when the window is enabled (before its first OnGUI).</summary>
        protected virtual void Initialize()
        {
        }

        protected virtual void OnEnable()
        {
            EnsureInitialized();
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnGUI()
        {
            EnsureInitialized();
            DrawEditors();
        }

        protected virtual void DrawEditors()
        {
            var target = GetTarget();
            if (target != null)
                PropertyTree.Create(target).Draw();
        }

        protected virtual object GetTarget() => this;

        void EnsureInitialized()
        {
            if (initialized)
                return;
            initialized = true;
            Initialize();
        }
    }

    /// <summary>A custom inspector that draws its target with the reflection inspector.</summary>
    public class OdinEditor : UnityEditor.Editor
    {
        public PropertyTree Tree => target == null ? null : PropertyTree.Create(target);

        public override void OnInspectorGUI()
        {
            Tree?.Draw();
        }
    }

    /// <summary>Odin's welcome window (Tutorial/Show Odin opens it).</summary>
    public class OdinGettingStartedWindow : OdinEditorWindow
    {
        public static void ShowWindow()
        {
            var window = GetWindow<OdinGettingStartedWindow>("Getting Started");
            window.Show();
        }

        protected override void OnGUI()
        {
            GUILayout.Label("Odin Inspector - Getting Started");
            GUILayout.Label("Odin draws the inspectors and windows of this project from the attributes on their members.");
            GUILayout.Label("Open BriraDor/Editor for the course tools.");
        }
    }
}
