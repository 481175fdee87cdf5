/*
 * Builds the paths of a course's folder, scene, prefabs, module, media, bundles and heatmaps by
 * putting a GUID into path templates. The GUID is the one passed in or, when that is null or
 * empty, the course GUID stored in PlayerPrefs. Each getter returns null when the built path is
 * neither an existing folder nor an existing file. Passing skipValidation true returns the path
 * anyway, which callers need for paths they are about to create.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
	[ExecuteInEditMode]
	public static class CoursePathHelper
	{
		public const string DEFAULT_EDITOR_SCENE_PATH = "Assets/Scenes/Editor.unity";

		/// <summary>
		/// Replace swaps every [GUID], so GUID abc gives
		/// Assets/Resources/Courses/abc/Prefabs/abc.unity, with the GUID both as folder and scene
		/// name.
		/// </summary>
		public const string COURSE_SCENE_PATH = @"Assets/Resources/Courses/[GUID]/Prefabs/[GUID].unity";
		public const string COURSE_PATH = @"Assets/Resources/Courses/[GUID]";
		public const string COURSE_PREFABS_PATH = @"Assets/Resources/Courses/[GUID]/Prefabs";
		public const string COURSE_MEDIA_PATH = @"Assets/Resources/Courses/[GUID]/Media";
		public const string COURSE_MODULE_PATH = @"Assets/Resources/Courses/[GUID]/Prefabs/Module.prefab";
		public const string LEGACY_COURSE_MODULE_PATH = @"Assets/Resources/Courses/[GUID]/Prefabs/Overview.prefab";
		public const string COURSE_BUNDLES_PATH = @"Assets/Resources/Courses/[GUID]/Bundles";

		/// <summary>
		/// With no GUID passed and none stored, this becomes Assets/Resources/Courses/. That folder
		/// exists once CourseDirectorySetup has run, so validation still returns a path.
		/// </summary>
		public static string CoursePath(string guidOverride, bool skipValidation = false)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string coursePath = CoursePathHelper.PathWithKeyByGUID(COURSE_PATH, null);
				if (skipValidation) { return coursePath; }
				return CoursePathHelper.ValidPath(coursePath) == false ? null : coursePath;
			}
			else
			{
				string coursePath = CoursePathHelper.PathWithKeyByGUID(COURSE_PATH, guidOverride);
				if (skipValidation) { return coursePath; }
				return CoursePathHelper.ValidPath(coursePath) == false ? null : coursePath;
			}
		}

		/// <summary>
		/// The .Heatmaps folder is appended after substitution, so it lies inside the course
		/// folder. Validation checks that subfolder, not the course folder.
		/// </summary>
		public static string CourseHeatmapsPath(string guidOverride, bool skipValidation)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string coursePath = CoursePathHelper.PathWithKeyByGUID(COURSE_PATH, null);
				coursePath += "/.Heatmaps";
				if (skipValidation) { return coursePath; }
				return CoursePathHelper.ValidPath(coursePath) == false ? null : coursePath;
			}
			else
			{
				string coursePath = CoursePathHelper.PathWithKeyByGUID(COURSE_PATH, guidOverride);
				coursePath += "/.Heatmaps";
				if (skipValidation) { return coursePath; }
				return CoursePathHelper.ValidPath(coursePath) == false ? null : coursePath;
			}
		}

		public static string CoursePrefabsPath(string guidOverride, bool skipValidation = false)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string prefabsPath = CoursePathHelper.PathWithKeyByGUID(COURSE_PREFABS_PATH, null);
				if (skipValidation) { return prefabsPath; }
				return CoursePathHelper.ValidPath(prefabsPath) == false ? null : prefabsPath;
			}
			else
			{
				string prefabsPath = CoursePathHelper.PathWithKeyByGUID(COURSE_PREFABS_PATH, guidOverride);
				if (skipValidation) { return prefabsPath; }
				return CoursePathHelper.ValidPath(prefabsPath) == false ? null : prefabsPath;
			}
		}

		public static string CourseMediaPath(string guidOverride, bool skipValidation)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string mediaPath = CoursePathHelper.PathWithKeyByGUID(COURSE_MEDIA_PATH, null);
				if (skipValidation) { return mediaPath; }
				return CoursePathHelper.ValidPath(mediaPath) == false ? null : mediaPath;
			}
			else
			{
				string mediaPath = CoursePathHelper.PathWithKeyByGUID(COURSE_MEDIA_PATH, guidOverride);
				if (skipValidation) { return mediaPath; }
				return CoursePathHelper.ValidPath(mediaPath) == false ? null : mediaPath;
			}
		}

		public static string CourseBundlesPath(string guidOverride, bool skipValidation)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string bundlesPath = CoursePathHelper.PathWithKeyByGUID(COURSE_BUNDLES_PATH, null);
				if (skipValidation) { return bundlesPath; }
				return CoursePathHelper.ValidPath(bundlesPath) == false ? null : bundlesPath;
			}
			else
			{
				string bundlesPath = CoursePathHelper.PathWithKeyByGUID(COURSE_BUNDLES_PATH, guidOverride);
				if (skipValidation) { return bundlesPath; }
				return CoursePathHelper.ValidPath(bundlesPath) == false ? null : bundlesPath;
			}
		}

		/// <summary>
		/// Saving a new scene needs skipValidation true, since validation returns null for a file
		/// not yet written.
		/// </summary>
		public static string CourseScenePath(string guidOverride, bool skipValidation = false)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string scenePath = CoursePathHelper.PathWithKeyByGUID(COURSE_SCENE_PATH, null);
				if (skipValidation) { return scenePath; }
				return CoursePathHelper.ValidPath(scenePath) == false ? null : scenePath;
			}
			else
			{
				string scenePath = CoursePathHelper.PathWithKeyByGUID(COURSE_SCENE_PATH, guidOverride);
				if (skipValidation) { return scenePath; }
				return CoursePathHelper.ValidPath(scenePath) == false ? null : scenePath;
			}
		}

		public static string CourseModulePath(string guidOverride, bool skipValidation = false)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string prefabPath = CoursePathHelper.PathWithKeyByGUID(COURSE_MODULE_PATH, null);
				if (skipValidation) { return prefabPath; }
				return CoursePathHelper.ValidPath(prefabPath) == false ? null : prefabPath;
			}
			else
			{
				string prefabPath = CoursePathHelper.PathWithKeyByGUID(COURSE_MODULE_PATH, guidOverride);
				if (skipValidation) { return prefabPath; }
				return CoursePathHelper.ValidPath(prefabPath) == false ? null : prefabPath;
			}
		}

		public static string LegacyCourseOverviewPath(string guidOverride, bool skipValidation = false)
		{
			if (string.IsNullOrEmpty(guidOverride))
			{
				string prefabPath = CoursePathHelper.PathWithKeyByGUID(LEGACY_COURSE_MODULE_PATH, null);
				if (skipValidation) { return prefabPath; }
				return CoursePathHelper.ValidPath(prefabPath) == false ? null : prefabPath;
			}
			else
			{
				string prefabPath = CoursePathHelper.PathWithKeyByGUID(LEGACY_COURSE_MODULE_PATH, guidOverride);
				if (skipValidation) { return prefabPath; }
				return CoursePathHelper.ValidPath(prefabPath) == false ? null : prefabPath;
			}
		}


		/// <summary>
		/// Falls back to the stored course GUID itself, so the empty-GUID branches in the getters
		/// reach the same result. With nothing stored, [GUID] becomes an empty segment.
		/// </summary>
		private static string PathWithKeyByGUID(string path, string customGuid)
		{
			if (string.IsNullOrEmpty(customGuid))
			{
				return path.Replace("[GUID]", PlayerPrefs.GetString(PlayerPrefKeys.COURSE_GUID));
			}
			else
			{
				return path.Replace("[GUID]", customGuid);
			}
		}

		/// <summary>
		/// Relative paths resolve against the working directory, which in the Unity editor is the
		/// project folder, so Assets/... paths work as given.
		/// </summary>
		public static bool ValidPath(string assetPath)
		{
			return Directory.Exists(assetPath) || File.Exists(assetPath);
		}
	}
}
