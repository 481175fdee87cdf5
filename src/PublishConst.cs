/*
 * Titles for the inspector groups and the help text used in the publishing layout.
 */
namespace BriraDor.Unity.Elements.Editor
{
    public static class PublishConst
    {
        public const string kFirstBoxGroup     = "Publishing";
        public const string kFirstStepMessage  = "Please select a course local to your system. If prompted, select which category you'd like to assign the course to.";

        public const string kPlatformBox       = "Platforms";
        /// <summary>
        /// Slashes nest the groups, following Odin's group-path convention: each platform group
        /// sits inside Platforms/Builds, which in turn sits inside Platforms. Renaming a parent
        /// group therefore means updating every child path that starts with it.
        /// </summary>
        public const string kPlatformBuildGroup  = "Platforms/Builds";

        public const string kWindowsBuildGroup = "Platforms/Builds/Windows";
        public const string kMacBuildGroup  = "Platforms/Builds/Mac";
        public const string kIOSBuildGroup  = "Platforms/Builds/IOS";
        public const string kAndroidBuildGroup  = "Platforms/Builds/Android";

        /// <summary>
        /// Title for the group that holds the publish actions, separate from the Platforms tree.
        /// </summary>
        public const string kPublishSettingsGroup = "Actions";

        public const string kHeatmapInfo = "Please select any steps you would like Heatmap collections enabled for.";
        public const string kBuildInfo  = "Please select any/all platforms you want to build for on this publish.";
    }
}
