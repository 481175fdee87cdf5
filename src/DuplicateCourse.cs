/*
 * Lets the user copy the loaded course under a new name. The menu command checks for a loaded
 * course folder, keeps it in the static previousCourseFolder, and opens a fixed 450 by 200 window.
 * OK stores the trimmed name in the COURSE_NAME pref, sets NewDuplicateCourse.hasTriggered and
 * leaves the copying to New_Course.
 */
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BriraDor.Unity.Elements.Editor
{
	[ExecuteInEditMode]
	public class DuplicateCourse : EditorWindow
	{
		public static Rect contentRect = new Rect(5, 25, 440, 190);

		public static string previousCourseFolder;
		private string courseName;

		[MenuItem("BriraDor/Course/Utilities/Duplicate Current Course", false, 4)]
		public static void Duplicate_Current_Case()
		{
			// With no course GUID stored, CoursePath(null) names the Courses folder itself, which is
			// no course.
			previousCourseFolder = string.IsNullOrEmpty(CourseHelper.CourseGUID()) ? null : CoursePathHelper.CoursePath(null, false);
			if (previousCourseFolder == null || !Directory.Exists(previousCourseFolder))
			{
				EditorUtility.DisplayDialog("Failed", "Please load a valid course before attempting to duplicate.", "Close");
				return;
			}

			Init();
		}

		public static void Init()
		{
			DuplicateCourse window = (DuplicateCourse)EditorWindow.GetWindowWithRect(typeof(DuplicateCourse), new Rect(0, 0, 450, 200));
			GUIContent titleContent = new GUIContent("Duplicate Course", "Duplicates currently loaded case.");
			window.titleContent = titleContent;
			window.Show();
		}

		void OnGUI()
		{
			using (var scope = new GUI.GroupScope(contentRect))
			{
				this.courseName = EditorGUILayout.TextField("Course Name", this.courseName, GUILayout.MaxWidth(420));
				// Centres the 100-wide button group in the 440 by 190 content area: x = 220 - 50 =
				// 170, y = 190 - 100 = 90.
				GUI.BeginGroup(new Rect((contentRect.size.x / 2) - 50, contentRect.size.y - 100, 100, 100));
				GUILayoutOption[] options = { GUILayout.MaxWidth(75) };
				if (GUILayout.Button("OK", options))
				{
					// Statics reset when Unity reloads scripts, so an open window can lose the
					// folder. The group is ended before returning to keep Begin and End paired.
					if (string.IsNullOrEmpty(previousCourseFolder))
					{
						EditorUtility.DisplayDialog("Failed", "Please load a valid course before attempting to duplicate.", "Close");
						GUI.EndGroup();
						return;
					}
					else
					{
						this.OnClickSaveCourse();
						// Stops the rest of this GUI pass once the window has been closed.
						GUIUtility.ExitGUI();
					}
				}
				GUI.EndGroup();
			}
		}

		/// <summary>
		/// Saves the duplicated course name to PlayerPrefs, and offloads new course file
		/// and scene creation to NewDuplicateCourse.
		/// </summary>
		private void OnClickSaveCourse()
		{
			courseName = courseName.Trim();
			if (string.IsNullOrEmpty(courseName))
			{
				EditorUtility.DisplayDialog("Unable to save Course", "Please specify a valid course name.", "Close");
				// A blank or whitespace-only name clears the stored course name and keeps the
				// window open.
				PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, null);
				return;
			}

			PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, courseName);

			NewDuplicateCourse.hasTriggered = true;
			NewDuplicateCourse.New_Course();

			this.Close();
		}
	}
}
