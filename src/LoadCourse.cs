/*
 * Loads a chosen course into the editor. LoadCourseWindow sets the static hasSelected and
 * courseLoad before calling Load_Course; with no selection, Load_Course only opens that window.
 * LoadCaseNamed opens the course's saved scene if its file exists. Otherwise it builds a fresh
 * scene from the module prefab loaded through Resources, adding an overview prefab for courses
 * whose metadata version contains 1.0.0. It saves that scene to the scene path so later loads take
 * the open branch, and it then closes every LoadCourseWindow.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Newtonsoft.Json;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using CourseLoad = BriraDor.Unity.Elements.Editor.LoadCourseWindow.CourseLoad;
using Object = UnityEngine.Object;

namespace BriraDor.Unity.Elements.Editor
{
    [ExecuteInEditMode]
    public class LoadCourse : UnityEditor.Editor
    {
        /// <summary>
        /// When true, Load_Course asks for confirmation and loads courseLoad instead of opening the
        /// picker window.
        /// </summary>
        public static bool hasSelected;
        public static CourseLoad courseLoad;

        public static void Load_Course()
        {
            if (!hasSelected)
            {
                LoadCourseWindow.Init();
            }
            else
            {
                var choice = EditorUtility.DisplayDialog("Warning!",
                    "Loading another course will clear your current scene. Please remember to save.",
                    "Yes", "No");
                if (choice)
                {
                    LoadCaseNamed(courseLoad);
                }
            }
        }

        public static void LoadCaseNamed(CourseLoad courseLoad)
        {
            // The load stops with an error before any scene change when no prefabs path comes back
            // for the GUID.
            if (string.IsNullOrEmpty(CoursePathHelper.CoursePrefabsPath(courseLoad.courseGUID)))
            {
                Debug.Log("Failed to load "+ courseLoad.courseName +" make sure the course is valid or exists.");
                EditorUtility.DisplayDialog("Error", "Failed to load course, check log for more information.", "Close");
                
                return;
            }
            
            string path = CoursePathHelper.CourseScenePath(courseLoad.courseGUID, true);
            string module = CoursePathHelper.CourseModulePath(courseLoad.courseGUID);
            string overview = CoursePathHelper.LegacyCourseOverviewPath(courseLoad.courseGUID);
                
            // Both paths are put into Resources.Load form here; a null or empty path comes back as
            // null, which the overview check below relies on.
            module = CleanResourcePath(module);
            overview = CleanResourcePath(overview);
            
            CourseHelper.SetCourseNotBuilding();

            if (!File.Exists(path))
            {
                // Single mode replaces every open scene, and the new scene takes the course GUID
                // as its name.
                var scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Single);
                scene.name = courseLoad.courseGUID;
                SceneManager.SetActiveScene(scene);
                
                var moduleObject = Resources.Load<GameObject>(module);
                
                // If the module prefab is missing or fails to spawn, the method returns with the
                // new empty scene unsaved and LoadCourseWindow still open.
                if (moduleObject != null)
                {
                    var spawn = Instantiate(moduleObject);
                    if (spawn == null)
                    {
                        ModuleFailedLoadingPrompt(courseLoad);
                        
                        return;
                    }

                    spawn.name = CleanNameOfClone(spawn.name);
                }
                else
                {
                    ModuleMissingPrompt(courseLoad);

                    return;
                }

                var course = CourseHelper.GetNodeWithGUID(courseLoad.courseGUID);

                // Only metadata whose EditorVersion contains 1.0.0 gets the legacy overview
                // prefab; a missing course node or any other version skips it with no prompt.
                if (course != null && !string.IsNullOrEmpty(course.MetaData.EditorVersion) &&
                    course.MetaData.EditorVersion.Contains("1.0.0"))
                {
                    if (!string.IsNullOrEmpty(overview))
                    {
                        var overviewObject = Resources.Load<GameObject>(overview);
                        if (overviewObject != null)
                        {
                            var spawn = Instantiate(overviewObject);
                            if (spawn != null)
                            {
                                spawn.name = CleanNameOfClone(spawn.name);
                            }
                        }
                        else
                        {
                            OverviewMissingPrompt(courseLoad);
                        }
                    }
                    else
                    {
                        OverviewMissingPrompt(courseLoad);
                    }
                }
                
                // Saving to the scene path makes the File.Exists check true on the next load, so
                // the course then opens from disk.
                if (scene.IsValid())
                {
                    EditorSceneManager.SaveScene(scene, path);
                }
            }
            else
            {
                // An existing scene is opened as saved; the module and overview prefabs are not
                // spawned again.
                EditorSceneManager.OpenScene(path);
            }

            // Runs after both branches, so the picker window closes once a scene is in place.
            var windows = Resources.FindObjectsOfTypeAll<LoadCourseWindow>();

            foreach (var win in windows)
            {
                win.Close();
            }
        }

        /// <summary>
        /// Each prompt logs the detail with the course name and shows a short dialog that points to
        /// the log.
        /// </summary>
        static void ModuleMissingPrompt(CourseLoad courseLoad)
        {
            Debug.Log("Failed to load " + courseLoad.courseName + " legacy module, please validate it exists.");
            EditorUtility.DisplayDialog("Error", "Failed to load course module, check log for more information.",
                "Close");
        }
        
        static void ModuleFailedLoadingPrompt(CourseLoad courseLoad)
        {
            Debug.Log("Failed to load " + courseLoad.courseName + " legacy module object, please verify module prefab is error free.");
            EditorUtility.DisplayDialog("Error", "Failed to load course module resource, check log for more information.",
                "Close");
        }
        
        static void OverviewFailedLoadingPrompt(CourseLoad courseLoad)
        {
            Debug.Log("Failed to load " + courseLoad.courseName + " legacy overview object, please verify overview prefab is error free.");
            EditorUtility.DisplayDialog("Error", "Failed to load course overview, check log for more information.", "Close");
        }

        static void OverviewMissingPrompt(CourseLoad courseLoad)
        {
            Debug.Log("Failed to load " + courseLoad.courseName + " legacy overview, please validate it exists.");
            EditorUtility.DisplayDialog("Error", "Failed to load course overview, check log for more information.",
                "Close");
        }
        
        /// <summary>
        /// Removes every (Clone) occurrence, e.g. Module(Clone) becomes Module.
        /// </summary>
        static string CleanNameOfClone(string name)
        {
            return name.Replace("(Clone)", "");
        }

        static string CleanResourcePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // Both removals ignore case and match anywhere in the path, e.g.
            // Assets/Resources/Courses/abc/Module.prefab becomes Courses/abc/Module; Regex.Escape
            // makes the dot literal.
            return Regex.Replace(Regex.Replace(path, Regex.Escape("Assets/Resources/"), "", RegexOptions.IgnoreCase), Regex.Escape(".Prefab"), "", RegexOptions.IgnoreCase);
        }
    }
}
