/*
 * Shows the currently picked course and two buttons. Courses opens LoadCoursePopup anchored at
 * that button, and the popup fills courseLoad. Load hands a courseLoad that has a GUID to
 * LoadCourse by setting its static selection and calling Load_Course, which asks for confirmation
 * before replacing the scene.
 */
using System.IO;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using UnityEditor;
using UnityEngine;
using Newtonsoft.Json;

namespace BriraDor.Unity.Elements.Editor
{
    public class LoadCourseWindow : EditorWindow
    {
        static Rect windowRect = new Rect(0, 0, 400, 200);
        /// <summary>
        /// Filled by LoadCoursePopup; an empty name shows No Course Selected, and an empty GUID
        /// makes the Load button do nothing.
        /// </summary>
        public CourseLoad courseLoad;
        Rect buttonRect = new Rect();

        [MenuItem("BriraDor/Course/File/Load", false, 1)]
        public static void Load()
        {
            Init();
        }

        public static void Init()
        {
            // Uses the fixed 400 by 200 size from windowRect and reuses an already open window.
            LoadCourseWindow window = (LoadCourseWindow)GetWindowWithRect(typeof(LoadCourseWindow), windowRect);
            GUIContent titleContent = new GUIContent("Load Course", "");
            window.titleContent = titleContent;
            window.Show();
        }

        public struct CourseLoad
        {
            public string courseName;
            public string courseGUID;
        }

        void OnGUI()
        {
            Color c = new Color(0.7058824f, 0.7058824f, 0.7058824f);
            GUILayout.BeginVertical(); //title
            GUILayout.Space(20);
            GUIStyle _titleLabelStyle = new GUIStyle
            {
                alignment = TextAnchor.MiddleCenter,
                fontStyle = FontStyle.Bold
            };
            _titleLabelStyle.normal.textColor = c;
            GUILayout.Label("Select Course To Load", _titleLabelStyle);
            if (!string.IsNullOrEmpty(courseLoad.courseName))
            {
                GUILayout.Space(10);
                string title = courseLoad.courseName;
                GUIStyle _showingLabelStyle = new GUIStyle
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Normal
                };
                _showingLabelStyle.normal.textColor = Color.white;
                GUILayout.Label(title, _showingLabelStyle);
            }
            else
            {
                GUILayout.Space(10);
                GUIStyle _showingLabelStyle = new GUIStyle
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Normal
                };
                _showingLabelStyle.normal.textColor = c;
                GUILayout.Label("No Course Selected", _showingLabelStyle);
            }

            GUILayout.Space(50);
            // A fixed group starting 119.5 across holds the two 75-wide buttons side by side.
            var contentRect = new Rect(119.5f, 15, 175, 185);
            GUI.BeginGroup(contentRect);
            GUILayout.BeginHorizontal(); //bottom two buttons
            if (GUILayout.Button("Courses", GUILayout.Width(75)))
            {
                PopupWindow.Show(buttonRect, new LoadCoursePopup());
            }

            // Layout rects are valid only during Repaint, so the Courses button's rect is kept
            // then and used as the popup anchor on a later click.
            if (Event.current.type == EventType.Repaint)
                buttonRect = GUILayoutUtility.GetLastRect();

            if (GUILayout.Button("Load", GUILayout.Width(75)))
            {
                if (!string.IsNullOrEmpty(courseLoad.courseGUID))
                {
                    // Setting hasSelected first makes Load_Course take its confirm-and-load branch
                    // instead of opening this window again.
                    LoadCourse.hasSelected = true;
                    LoadCourse.courseLoad = courseLoad;

                    LoadCourse.Load_Course();
                }
            }

            GUILayout.EndHorizontal(); //bottom two buttons

            GUILayout.EndVertical(); //title
            GUI.EndGroup();
        }
    }
}
