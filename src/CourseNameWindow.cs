/*
 * Asks for a name before a new course is built. The typed name is trimmed and stored in
 * PlayerPrefs under the course-name key. It is then handed to NewCourse by setting
 * NewCourse.hasTriggered and calling New_Course, which asks for confirmation and builds the
 * course. An empty name shows an error dialog and leaves the window open.
 */
using BriraDor.Unity.Elements.Runtime.Core.Models;
using UnityEngine;
using UnityEditor;
using System;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using System.IO;

namespace BriraDor.Unity.Elements.Editor
{
    [ExecuteInEditMode]
    public class CourseNameWindow : EditorWindow
    {
        string courseName;

        public static Rect contentRect = new Rect(5, 25, 440, 190);

        [MenuItem("BriraDor/Course/File/New", false, 0)]
        public static void New_Course()
        {
            Init();
        }

        public static void Init()
        {
            // GetWindowWithRect gives a fixed 450 by 200 window and returns the already open
            // instance if there is one, so calling Init again does not stack windows.
            CourseNameWindow window = (CourseNameWindow)GetWindowWithRect(typeof(CourseNameWindow), new Rect(0, 0, 450, 200));
            GUIContent titleContent = new GUIContent("Course", "");
            window.titleContent = titleContent;
            window.Show();
        }

        void OnGUI()
        {
            using (var scope = new GUI.GroupScope(contentRect))
            {
                courseName = EditorGUILayout.TextField("Course Name", courseName, GUILayout.MaxWidth(420));

                // Centres a 100-wide group in the content area: 440 / 2 - 50 = 170 across and 190
                // - 100 = 90 down.
                GUI.BeginGroup(new Rect((contentRect.size.x / 2) - 50, contentRect.size.y - 100, 100, 100));

                GUILayoutOption[] controlSize = { GUILayout.MaxWidth(75) };

                if (GUILayout.Button("OK", controlSize))
                {
                    OnClickSaveCourse();
                    // Ends this GUI pass at once, because OnClickSaveCourse may have shown dialogs
                    // or closed the window in the middle of the layout.
                    GUIUtility.ExitGUI();
                }
            
                GUI.EndGroup();
            }
        }

        void OnClickSaveCourse()
        {
            courseName = courseName?.Trim();

            if (String.IsNullOrEmpty(courseName))
            {
                EditorUtility.DisplayDialog("Unable to save Course", "Please specify a valid course name.", "Close");
                PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, null);
            }
            else
            {
                PlayerPrefs.SetString(PlayerPrefKeys.COURSE_NAME, courseName);
                NewCourse.hasTriggered = true;
                NewCourse.New_Course();
                Close();
            }
        }
    }
}
