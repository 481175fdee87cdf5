/*
 * Lists the courses found on disk in a dropdown and writes the pick back to the open
 * LoadCourseWindow. OnOpen scans Assets/Resources/Courses for node_data~ files that have a
 * top-level folder of the same name, and maps each course's display name to its GUID. OnGUI shows
 * the names, and when the choice changes it fills the window's courseLoad and flags the popup to
 * close on the next GUI pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Newtonsoft.Json;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class LoadCoursePopup : PopupWindowContent
    {
        Dictionary<string, string> courses;
        private int _choiceIndex;
        private bool shouldClose;

        public override Vector2 GetWindowSize()
        {
            return new Vector2(200, 150);
        }

        public override void OnGUI(Rect rect)
        {
            // Closing waits for the GUI pass after a choice; the index and list are cleared before
            // the popup closes.
            if (shouldClose)
            {
                _choiceIndex = 0;
                courses = null;
                editorWindow.Close();
                
                return;
            }

            GUILayout.Label("Courses", EditorStyles.boldLabel);
            _choiceIndex = EditorGUILayout.Popup(_choiceIndex, courses.Keys.ToArray());

            if (GUI.changed)
            {
                // Keys and Values of the same unchanged dictionary enumerate in matching order, so
                // one index pairs a display name with its GUID.
                var key = courses.Keys.ElementAt(_choiceIndex);
                var value = courses.Values.ElementAt(_choiceIndex);
                var window = EditorWindow.GetWindow<LoadCourseWindow>();
                
                if (window != null)
                {
                    window.courseLoad = new LoadCourseWindow.CourseLoad
                    {
                        courseName = Path.GetFileName(key),
                        courseGUID = Path.GetFileName(value)
                    };
                    shouldClose = true;
                }
            }
        }

        public override void OnOpen()
        {
            shouldClose = false;

            var files = Directory.GetFiles("Assets/Resources/Courses", "*.node_data~", SearchOption.AllDirectories);
            
            courses = new Dictionary<string, string>();

            foreach (var file in files)
            {
                try
                {
                    var filePath = file.Replace("\\", "/");
                    // E.g. Assets/Resources/Courses/abc.node_data~ gives abc, and the file counts
                    // only if Assets/Resources/Courses/abc exists; files found in subfolders are
                    // still checked against a folder at this top level.
                    var folderName = Path.GetFileNameWithoutExtension(filePath);
                    var folderPath = "Assets/Resources/Courses/" + folderName;

                    if (File.Exists(filePath) && Directory.Exists(folderPath))
                    {
                        var reader = new StreamReader(filePath);
                        var jsonString = reader.ReadToEnd();
                        reader.Close();

                        var node = JsonConvert.DeserializeObject<Node>(jsonString);
                        if (node != null)
                        {
                            // A name already listed gets its GUID added, so courses that share a
                            // name are each listed and can be picked.
                            courses.Add(courses.ContainsKey(node.Name) ? node.Name + " (" + node.MetaData.IdString + ")" : node.Name, node.MetaData.IdString);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any read or parse failure is logged and rethrown, which ends the scan for
                    // the remaining files.
                    Console.WriteLine(e);
                    throw;
                }
            }
        }
    }
}
