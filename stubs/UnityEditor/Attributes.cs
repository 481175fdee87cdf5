// Stand-in for Unity's editor attributes (menu items, load hooks, custom editors and drawers) and small editor enums.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;
        public MenuItem(string itemName) : this(itemName, false) { }
        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority)
        {
            menuItem = itemName;
            validate = isValidateFunction;
            this.priority = priority;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEditor : Attribute
    {
        public Type inspectedType;
        public bool editorForChildClasses;
        public CustomEditor(Type inspectedType) : this(inspectedType, false) { }
        public CustomEditor(Type inspectedType, bool editorForChildClasses)
        {
            this.inspectedType = inspectedType;
            this.editorForChildClasses = editorForChildClasses;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CanEditMultipleObjects : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        public Type type;
        public bool useForChildren;
        public CustomPropertyDrawer(Type type) : this(type, false) { }
        public CustomPropertyDrawer(Type type, bool useForChildren)
        {
            this.type = type;
            this.useForChildren = useForChildren;
        }
    }

    /// <summary>Unity's build targets (Unity's numbers); bundle names use their lower-case names.</summary>
    public enum BuildTarget
    {
        /// <summary>
        /// Only these targets exist in this stub; Unity's enum has many more.
        /// </summary>
        StandaloneOSX = 2, StandaloneWindows = 5, iOS = 9, Android = 13, StandaloneWindows64 = 19, WebGL = 20,
        StandaloneLinux64 = 24, NoTarget = -2
    }

    public struct AssetBundleBuild
    {
        public string assetBundleName;
        public string[] assetNames;
    }

    public static class EditorUserBuildSettings
    {
        /// <summary>
        /// This is settable here, but Unity's is read-only and changes only through a target
        /// switch.
        /// </summary>
        public static BuildTarget activeBuildTarget { get; set; } = BuildTarget.StandaloneWindows64;
    }

    [Flags]
    public enum ExportPackageOptions { Default = 0, Interactive = 1, Recurse = 2, IncludeDependencies = 4, IncludeLibraryAssets = 8 }

    public enum Tool { View = 0, Move = 1, Rotate = 2, Scale = 3, Rect = 5, Transform = 6, Custom = 7, None = -1 }

    public static class Tools
    {
        public static Tool current { get; set; } = Tool.Move;
    }
}

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DidReloadScripts : Attribute
    {
        public DidReloadScripts() { }
        /// <summary>
        /// The order is dropped here, whereas Unity keeps it to sort the callbacks.
        /// </summary>
        public DidReloadScripts(int callbackOrder) { }
    }
}

namespace UnityEditor.Build.Reporting
{
    public enum BuildResult { Unknown = 0, Succeeded = 1, Failed = 2, Cancelled = 3 }
}

namespace UnityEditor.IMGUI.Controls
{
    /// <summary>Unity's joint angular limit handle; the code only holds one (nothing is drawn).</summary>
    public class JointAngularLimitHandle
    {
        public float radius = 1f;
    }
}
