/*
 * Keeps the editor's current course in PlayerPrefs: its GUID, name, editor version and
 * organization id, plus 1-or-0 flags for loaded, building, duplicating and suppressed dialogues.
 * It reads course metadata from a JSON node file. LoadCourseData fills these prefs from a node,
 * and UnloadCourse clears them.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using BriraDor.Unity.Elements.Runtime.Core.Models;

namespace BriraDor.Unity.Elements.Editor
{
	public static class CourseHelper
	{
		/// <summary>
		/// Appended to the validated course folder path, so GUID abc gives
		/// Assets/Resources/Courses/abc.node_data~, a file next to the folder rather than inside
		/// it.
		/// </summary>
		private const string NODE_EXT = ".node_data~";

		public static string Name() { return PlayerPrefs.GetString(PlayerPrefKeys.COURSE_NAME); }
		public static void SetName(string name) { PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, name); }

		public static string CourseGUID() { return PlayerPrefs.GetString(PlayerPrefKeys.COURSE_GUID); }
		public static void SetCourseGUID(string guid) { PlayerPrefs.SetString(PlayerPrefKeys.COURSE_GUID, guid); }

		public static string OrganizationID() { return PlayerPrefs.GetString(PlayerPrefKeys.COURSE_ORGANIZATION_ID); }
		/// <summary>
		/// When no course is marked loaded, or its node file is missing or unreadable, nothing is
		/// written and the previous id stays.
		/// </summary>
		public static void SetCourseOrganizationID()
		{
			var node = CourseHelper.GetLoadedNode();
			if (node != null)
			{
				if (!string.IsNullOrEmpty(node.OrganizationId.ToString()))
				{
					PlayerPrefs.SetString(PlayerPrefKeys.COURSE_ORGANIZATION_ID, node.OrganizationId.ToString());
				} else
				{
					PlayerPrefs.SetString(PlayerPrefKeys.COURSE_ORGANIZATION_ID, null);
				}
			}
		}

		/// <summary>
		/// Prefers the loaded node's metadata version; otherwise falls back to the first line of
		/// the version file, which throws if that file can't be read.
		/// </summary>
		public static string GetCourseEditorVersion()
		{
			var node = CourseHelper.GetLoadedNode();
			if (node != null)
			{
				var dataTypeVersion = node.MetaData.EditorVersion;
				if (!string.IsNullOrEmpty(dataTypeVersion))
				{
					return dataTypeVersion;
				}
			}

			return BaseEditorVersion();
		}

		public static void SetCourseEditorVersion(string version) { PlayerPrefs.SetString(PlayerPrefKeys.COURSE_EDITOR_VERSION, version); }

		/// <summary>
		/// Flags are read by comparing with 1, so a key never written reads as false.
		/// </summary>
		public static bool IsCourseLoaded() { return PlayerPrefs.GetInt(PlayerPrefKeys.COURSE_LOADED) == 1; }
		public static void SetCourseLoaded() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_LOADED, 1); }
		public static void SetCourseUnloaded() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_LOADED, 0); }

		public static bool IsCourseBuilding() { return PlayerPrefs.GetInt(PlayerPrefKeys.COURSE_IS_BUILDING) == 1; }
		public static void SetCourseIsBuilding() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_IS_BUILDING, 1); }
		public static void SetCourseNotBuilding() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_IS_BUILDING, 0); }

		public static bool IsLoadDialogueSuppressed() { return PlayerPrefs.GetInt(PlayerPrefKeys.COURSE_SUPRESS_LOAD_DIALOGUE) == 1; }
		public static void SetLoadDialogueUnsuppressed() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_SUPRESS_LOAD_DIALOGUE, 0); }
		public static void SetLoadDialogueSuppressed() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_SUPRESS_LOAD_DIALOGUE, 1); }

		public static bool IsSaveDialogueSuppressed() { return PlayerPrefs.GetInt(PlayerPrefKeys.COURSE_SUPRESS_SAVE_DIALOGUE) == 1; }
		public static void SetSaveDialogueUnsuppressed() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_SUPRESS_SAVE_DIALOGUE, 0); }
		public static void SetSaveDialogueSuppressed() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_SUPRESS_SAVE_DIALOGUE, 1); }

		public static bool IsCourseDuplicating() { return PlayerPrefs.GetInt(PlayerPrefKeys.COURSE_IS_DUPLICATING) == 1; }
		public static void SetCourseIsDuplicating() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_IS_DUPLICATING, 1); }
		public static void SetCourseNotDuplicating() { PlayerPrefs.SetInt(PlayerPrefKeys.COURSE_IS_DUPLICATING, 0); }

		/// <summary>
		/// The node is read before any pref is touched, so a missing or unparsable node returns
		/// false and leaves the current course state unchanged.
		/// </summary>
		public static bool LoadCourseData(string courseGUID)
		{
			var node = CourseHelper.GetNodeWithGUID(courseGUID);
			if (node == null)
			{
				EditorUtility.DisplayDialog("Error!", "Unable to load node data, appears to be missing or is damaged.", "Close");
				return false;
			}

			// GUID and loaded flag must be stored before SetCourseOrganizationID below, because it
			// finds the node through GetLoadedNode, which needs both.
			CourseHelper.SetCourseGUID(courseGUID);
			CourseHelper.SetCourseLoaded();
			CourseHelper.SetSaveDialogueUnsuppressed();

			var dataTypeVersion = node.MetaData.EditorVersion;
			if (!string.IsNullOrEmpty(dataTypeVersion))
			{
				CourseHelper.SetCourseEditorVersion(dataTypeVersion);
			}
			else
			{
				CourseHelper.SetCourseEditorVersion(BaseEditorVersion());
			}

			CourseHelper.SetName(node.Name);
			CourseHelper.SetCourseOrganizationID();

			return true;
		}

		public static Node GetNodeWithGUID(string guid)
		{
			var filePath = CoursePathHelper.CoursePath(guid, false) + NODE_EXT;
			if (File.Exists(filePath))
			{
				return NodeAtPath(filePath);
			}
			return null;
		}

		/// <summary>
		/// Uses the stored GUID and returns null unless the loaded flag is set, even if the file
		/// exists.
		/// </summary>
		public static Node GetLoadedNode()
		{
			var filePath = CoursePathHelper.CoursePath(null, false) + NODE_EXT;
			if (IsCourseLoaded() && File.Exists(filePath))
			{
				return NodeAtPath(filePath);
			}
			return null;
		}

		/// <summary>
		/// Any read or JSON error is logged and turned into null.
		/// </summary>
		private static Node NodeAtPath(string nodePath)
		{
			try
			{
				StreamReader reader = new StreamReader(nodePath);
				string json = reader.ReadToEnd();
				reader.Close();

				var node = JsonConvert.DeserializeObject<Node>(json);
				return node;
			}
			catch (Exception e)
			{
				Debug.Log("Unable to read local node data!");
				Debug.Log("Exception: " + e.Message);
				return null;
			}
		}

		public static string BaseEditorVersion()
		{
			try
			{
				var editorVersionArray = File.ReadAllLines("Assets/Editor/EditorCourseVersion.txt");
				return string.IsNullOrEmpty(editorVersionArray.FirstOrDefault()) ? "1.0.0" : editorVersionArray.FirstOrDefault();
			}
			catch (Exception e)
			{
				Debug.Log("Failed to Read Editor Version!");
				Debug.Log("Exception: " + e.Message);
				throw;
			}
		}

		public static string LatestEditorVersion()
		{
			try
			{
				var editorVersionArray = File.ReadAllLines("Assets/Editor/EditorCourseVersion.txt");
				return string.IsNullOrEmpty(editorVersionArray.LastOrDefault()) ? "1.0.0" : editorVersionArray.LastOrDefault();
			}
			catch (Exception e)
			{
				Debug.Log("Failed to Read Editor Version!");
				Debug.Log("Exception: " + e.Message);
				throw;
			}
		}

		public static void CreateCourseDirectories(string coursePath)
		{
			if (!Directory.Exists(coursePath))
			{
				Directory.CreateDirectory(coursePath);
			}

			if (!Directory.Exists(coursePath + "/Prefabs"))
			{
				Directory.CreateDirectory(coursePath + "/Prefabs");
			}

			if (!Directory.Exists(coursePath + "/Media"))
			{
				Directory.CreateDirectory(coursePath + "/Media");
			}

			AssetDatabase.Refresh();
		}

		/// <summary>
		/// The duplicating flag is cleared only after the copy saves and opens, so a failed save
		/// leaves it set. The new scene path skips validation because the file doesn't exist yet.
		/// </summary>
		public static void CreateNewCourseSceneWithContentsOfScene(string caseGuid, Scene originalScene, System.Diagnostics.Stopwatch stopWatch)
		{
			if (!originalScene.IsValid())
			{
				return;
			}

			CourseHelper.SetCourseIsDuplicating();

			// Save the contents of current scene to new Course Scene Path
			if (UnityEditor.SceneManagement.EditorSceneManager.SaveScene(originalScene, CoursePathHelper.CourseScenePath(caseGuid, true), true))
			{
				UnityEditor.SceneManagement.EditorSceneManager.OpenScene(CoursePathHelper.CourseScenePath(caseGuid, true), UnityEditor.SceneManagement.OpenSceneMode.Single);

				CourseHelper.SetCourseNotDuplicating();

				string warning = @"Please remember to run BriraDor/Course/Utilities/Correct Asset References!";
				EditorUtility.DisplayDialog("Assets", warning, "OK");

			}
		}

		/// <summary>
		/// The load and save dialogue suppression flags are left as they are.
		/// </summary>
		public static void UnloadCourse()
		{
			CourseHelper.SetCourseUnloaded();
			CourseHelper.SetName(null);
			CourseHelper.SetCourseEditorVersion(null);
			CourseHelper.SetCourseGUID(null);
			CourseHelper.SetCourseNotBuilding();
			CourseHelper.SetCourseNotDuplicating();
			PlayerPrefs.SetString(PlayerPrefKeys.COURSE_ORGANIZATION_ID, null);
		}

		public static void CloseElriVanWindows()
		{
			TELRAFENWindow.CloseAllWindows();
		}
	}
}
