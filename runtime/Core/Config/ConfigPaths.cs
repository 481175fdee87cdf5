using System;
using System.IO;
using System.Linq;
using BriraDor.Unity.Elements.Runtime.Core.Models;

namespace BriraDor.Unity.Elements.Runtime.Core.Config
{
    /// <summary>
    /// Where a course's files live: the full paths under a project's Assets folder and the
    /// project-relative "Assets/..." paths Unity's asset APIs take.
    /// </summary>
    [Serializable]
    public class ConfigPaths
    {
        public const string COURSES_DIR = "Resources/Courses";
        public const string BUNDLES_DIR_NAME = "Bundles";
        public const string BUNDLE_IOS_DIR_NAME = "iOS";
        public const string BUNDLE_ANDROID_DIR_NAME = "Android";
        public const string BUNDLE_STANDALONE_MAC_DIR_NAME = "StandaloneOSX";
        public const string BUNDLE_STANDALONE_WIN_DIR_NAME = "StandaloneWindows";
        public const string EDITOR_OVERVIEW_FILE_NAME = "overview";
        public const string PREFABS_FILE_NAME = "Prefabs.zip";
        public const string MEDIA_FILE_NAME = "Media.zip";

        public string DataPath;
        public string IdString;

        public ConfigPaths(string dataPath, Node courseNode)
        {
            DataPath = dataPath;
            IdString = courseNode?.MetaData?.IdString;
        }

        public string FullCourseDirPath => CourseDir(DataPath, IdString);

        /// <summary>
        /// The course's prefab archive (asset type COURSE_PREFABS), unpacked into the course folder.
        /// </summary>
        public string FullPrefabsFilePath => FullCourseDirPath + "/" + PREFABS_FILE_NAME;

        /// <summary>
        /// The course's media archive (asset type COURSE_MEDIA), unpacked into the course folder.
        /// </summary>
        public string FullMediaFilePath => FullCourseDirPath + "/" + MEDIA_FILE_NAME;

        public bool PrefabFileExists => File.Exists(FullPrefabsFilePath);

        public bool MediaFileExists => File.Exists(FullMediaFilePath);

        /// <summary>
        /// The full path of the courses folder, or of one course's folder when an id is given.
        /// </summary>
        public static string GetFullCouresDirPath(string idString = null)
        {
            return CourseDir(Config.DataPath, idString);
        }

        /// <summary>
        /// The full path of a course's bundles folder; null without an id.
        /// </summary>
        public static string GetFullCourseBundlePath(string idString)
        {
            if (string.IsNullOrEmpty(idString))
            {
                return null;
            }

            return GetFullCouresDirPath(idString) + "/" + BUNDLES_DIR_NAME;
        }

        /// <summary>
        /// "Assets/Resources/Courses/id/part/part..."
        /// </summary>
        public static string GetAssetsCoursePath(string idString, params string[] parts)
        {
            return string.Join("/", new[] { "Assets", COURSES_DIR, idString }.Concat(parts));
        }

        public static string GetAssetsCourseBundlePath(string idString, string bundleDirName)
        {
            return GetAssetsCoursePath(idString, BUNDLES_DIR_NAME, bundleDirName);
        }

        private static string CourseDir(string dataPath, string idString)
        {
            var dir = dataPath.TrimEnd('/', '\\') + "/" + COURSES_DIR;
            return string.IsNullOrEmpty(idString) ? dir : dir + "/" + idString;
        }
    }
}
