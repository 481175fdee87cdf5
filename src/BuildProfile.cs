using System.IO;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using Sirenix.OdinInspector;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.SceneManagement;

namespace BriraDor.Unity.Elements.Editor
{
    [ExecuteInEditMode]
    [InitializeOnLoad]
    public class BuildProfile : ScriptableObject
    {
        public AssetBundleBuild[] moduleBuildMap
        {
            get
            {
                var map = new AssetBundleBuild[1];
                ref AssetBundleBuild buildBundle = ref map[0];
                buildBundle.assetBundleName = idString + "_" + EditorUserBuildSettings.activeBuildTarget.ToString() + ".bundle";
                buildBundle.assetNames = new []
                {
                    ConfigPaths.GetAssetsCoursePath(idString, "Prefabs", idString + ".unity")
                };
                return map;
            }
        }
        public AssetBundleBuild[] overviewBuildMap
        {
            get
            {
                var map = new AssetBundleBuild[1];
                map[0].assetBundleName = ConfigPaths.EDITOR_OVERVIEW_FILE_NAME;
                map[0].assetNames = new[]
                {
                    ConfigPaths.GetAssetsCoursePath(idString, "Prefabs", "Overview.prefab")
                };
                return map;
            }
        }

        public string iosFolderPath;
        public string androidFolderPath;
        public string standaloneMacFolderPath;
        public string standaloneWinFolderPath;

        public string idString;

        public static BuildProfile BuildProfileForStringID (string IdString)
        {
            if (!Directory.Exists(ConfigPaths.GetFullCouresDirPath(IdString)))
            {
                EditorUtility.DisplayDialog("Error", "Course " + IdString + " does not exist in Asset/Resources.", "close");
                return null;
            }
            var bundlePath = ConfigPaths.GetFullCourseBundlePath(IdString);
            if (!string.IsNullOrEmpty(bundlePath))
            {
                Directory.CreateDirectory(bundlePath);
            }
            
            var profile = CreateInstance<BuildProfile>();
            profile.idString = IdString;
            profile.iosFolderPath = ConfigPaths.GetAssetsCourseBundlePath(IdString, ConfigPaths.BUNDLE_IOS_DIR_NAME);
            profile.androidFolderPath = ConfigPaths.GetAssetsCourseBundlePath(IdString, ConfigPaths.BUNDLE_ANDROID_DIR_NAME);
            profile.standaloneMacFolderPath = ConfigPaths.GetAssetsCourseBundlePath(IdString, ConfigPaths.BUNDLE_STANDALONE_MAC_DIR_NAME); 
            profile.standaloneWinFolderPath = ConfigPaths.GetAssetsCourseBundlePath(IdString, ConfigPaths.BUNDLE_STANDALONE_WIN_DIR_NAME);
            
            return profile;
        }
    }
}
